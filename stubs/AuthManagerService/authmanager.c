/*
 * Stand-in for the AuthManager sign-in service behind ObrotroAuthManagerApi.dll (Linux build:
 * libObrotroAuthManagerApi.so, mapped by the dllmap in Obrotro.DeliveryServices.Clients.AuthManager.dll.config).
 * A plain sign-in stand-in: preparing a request context signs the connection in to the URL's
 * origin (no prompt), the headers carry a bearer token naming the connection, a 401 reported back
 * signs that origin out, and cookies added to a connection are kept per connection.
 * Strings are UTF-16 (LPWStr), result codes as in AuthManagerError (0 = success).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>

typedef uint16_t wchar16;
typedef void (*status_cb)(uint32_t handle, void *ctx, uint32_t status, int32_t window);

enum { OK = 0, INVALID_PARAMETER = 1, INVALID_HANDLE = 2, NOT_INITIALIZED = 3 };
#define MAX_ITEMS 256

typedef struct { wchar16 *name, *value, *domain, *path; int16_t secure, httponly, session; int32_t samesite; int64_t expiry; } am_cookie;

typedef struct {
    int used; char name[128]; status_cb cb; void *ctx;
    char origins[32][256]; int norigins;
    am_cookie cookies[64]; int ncookies;
} connection;

typedef struct { int used; uint32_t conn; char url[1024]; char origin[256]; } context;

static int initialized;
static connection conns[MAX_ITEMS];
static context contexts[MAX_ITEMS];
static int requests[MAX_ITEMS];

static size_t wlen(const wchar16 *s) { size_t n = 0; if (s) while (s[n]) n++; return n; }
static wchar16 *wdup(const wchar16 *s) { size_t n = wlen(s); wchar16 *d = malloc((n + 1) * 2); if (s) memcpy(d, s, n * 2); d[n] = 0; return d; }
static void to_ascii(const wchar16 *s, char *out, size_t max) { size_t i = 0; if (s) for (; s[i] && i + 1 < max; i++) out[i] = s[i] < 128 ? (char)s[i] : '?'; out[i] = 0; }
static wchar16 *from_ascii(const char *s) { size_t n = strlen(s); wchar16 *d = malloc((n + 1) * 2); for (size_t i = 0; i <= n; i++) d[i] = (unsigned char)s[i]; return d; }

/* scheme://host[:port] of a URL, lower-cased */
static void origin_of(const char *url, char *out, size_t max) {
    const char *p = strstr(url, "://"); size_t n = strlen(url);
    if (p) { const char *slash = strchr(p + 3, '/'); n = slash ? (size_t)(slash - url) : strlen(url); }
    if (n >= max) n = max - 1;
    for (size_t i = 0; i < n; i++) out[i] = (url[i] >= 'A' && url[i] <= 'Z') ? url[i] + 32 : url[i];
    out[n] = 0;
}
static void host_of(const char *url, char *out, size_t max) {
    char o[256]; origin_of(url, o, sizeof o); const char *p = strstr(o, "://"); p = p ? p + 3 : o;
    snprintf(out, max, "%s", p); char *c = strchr(out, ':'); if (c) *c = 0;
}
static connection *conn(uint32_t h) { return (h > 0 && h < MAX_ITEMS && conns[h].used) ? &conns[h] : NULL; }
static context *ctxt(uint32_t h) { return (h > 0 && h < MAX_ITEMS && contexts[h].used) ? &contexts[h] : NULL; }
static int logged_on(connection *c, const char *origin) { for (int i = 0; i < c->norigins; i++) if (!strcmp(c->origins[i], origin)) return 1; return 0; }
static void log_on(connection *c, const char *origin) { if (!logged_on(c, origin) && c->norigins < 32) snprintf(c->origins[c->norigins++], 256, "%s", origin); }
static void log_off(connection *c, const char *origin) {
    for (int i = 0; i < c->norigins; i++) if (!strcmp(c->origins[i], origin)) { memmove(c->origins[i], c->origins[i + 1], (size_t)(c->norigins - i - 1) * 256); c->norigins--; i--; }
}
static void free_cookie(am_cookie *k) { free(k->name); free(k->value); free(k->domain); free(k->path); }

uint32_t ObrotroAuthManager_Initialize(void) { initialized = 1; return OK; }
uint32_t ObrotroAuthManager_Uninitialize(void) { initialized = 0; return OK; }

uint32_t ObrotroAuthManager_CreateConnection(const wchar16 *name, status_cb cb, void *cbctx, uint32_t *handle) {
    if (!initialized) return NOT_INITIALIZED;
    for (uint32_t h = 1; h < MAX_ITEMS; h++) if (!conns[h].used) {
        memset(&conns[h], 0, sizeof conns[h]); conns[h].used = 1; conns[h].cb = cb; conns[h].ctx = cbctx;
        to_ascii(name, conns[h].name, sizeof conns[h].name); *handle = h; return OK;
    }
    return INVALID_PARAMETER;
}
uint32_t ObrotroAuthManager_DestroyConnection(uint32_t h) {
    connection *c = conn(h); if (!c) return INVALID_HANDLE;
    for (int i = 0; i < c->ncookies; i++) free_cookie(&c->cookies[i]);
    c->used = 0; return OK;
}
uint32_t ObrotroAuthManager_ClearAllCredentials(uint32_t h) {
    connection *c = conn(h); if (!c) return INVALID_HANDLE;
    for (int i = 0; i < c->ncookies; i++) free_cookie(&c->cookies[i]);
    c->ncookies = 0; c->norigins = 0; return OK;
}
uint32_t ObrotroAuthManager_CancelAllCalls(uint32_t h) { return conn(h) ? OK : INVALID_HANDLE; }
uint32_t ObrotroAuthManager_LogOff(uint32_t h) { connection *c = conn(h); if (!c) return INVALID_HANDLE; c->norigins = 0; return OK; }
uint32_t ObrotroAuthManager_LogOffAuthService(uint32_t h, const wchar16 *url) {
    connection *c = conn(h); char u[1024], o[256]; if (!c) return INVALID_HANDLE;
    to_ascii(url, u, sizeof u); origin_of(u, o, sizeof o); log_off(c, o); return OK;
}
uint32_t ObrotroAuthManager_GetLogonStatus(uint32_t h, const wchar16 *url, uint32_t *status) {
    connection *c = conn(h); char u[1024], o[256]; if (!c) return INVALID_HANDLE;
    to_ascii(url, u, sizeof u); origin_of(u, o, sizeof o); *status = logged_on(c, o) ? 1 : 0; return OK;
}
uint32_t ObrotroAuthManager_SetClientWindow(uint32_t h, void *window) { return conn(h) ? OK : INVALID_HANDLE; }

uint32_t ObrotroAuthManager_CreateRequestContext(uint32_t h, const wchar16 *url, uint32_t flags, uint32_t *out) {
    if (!conn(h) || !url) return !url ? INVALID_PARAMETER : INVALID_HANDLE;
    for (uint32_t i = 1; i < MAX_ITEMS; i++) if (!contexts[i].used) {
        contexts[i].used = 1; contexts[i].conn = h; to_ascii(url, contexts[i].url, sizeof contexts[i].url);
        origin_of(contexts[i].url, contexts[i].origin, sizeof contexts[i].origin); *out = i; return OK;
    }
    return INVALID_PARAMETER;
}
uint32_t ObrotroAuthManager_DestroyContext(uint32_t h) { context *x = ctxt(h); if (!x) return INVALID_HANDLE; x->used = 0; return OK; }

/* Signing in: the stand-in accepts every origin without a prompt. */
uint32_t ObrotroAuthManager_Prepare2(uint32_t h, uint32_t *result) {
    context *x = ctxt(h); connection *c; if (!x || !(c = conn(x->conn))) return INVALID_HANDLE;
    log_on(c, x->origin); *result = 0; return OK;
}
uint32_t ObrotroAuthManager_Prepare(uint32_t h, void *challenges, uint32_t *result) { return ObrotroAuthManager_Prepare2(h, result); }

uint32_t ObrotroAuthManager_GetHeaders(uint32_t h, wchar16 **headers) {
    context *x = ctxt(h); connection *c; char line[512]; if (!x || !(c = conn(x->conn))) return INVALID_HANDLE;
    if (logged_on(c, x->origin)) snprintf(line, sizeof line, "Authorization: Bearer am-%u-%s", x->conn, c->name); else line[0] = 0;
    size_t n = strlen(line); wchar16 *block = calloc(n + 2, 2);
    for (size_t i = 0; i < n; i++) block[i] = (unsigned char)line[i];
    *headers = block; return OK;
}
uint32_t ObrotroAuthManager_FreeHeaders(void *headers) { free(headers); return OK; }
uint32_t ObrotroAuthManager_GetTranslatedUrl(uint32_t h, wchar16 **url) { context *x = ctxt(h); if (!x) return INVALID_HANDLE; *url = from_ascii(x->url); return OK; }
uint32_t ObrotroAuthManager_FreeTranslatedUrl(void *url) { free(url); return OK; }
uint32_t ObrotroAuthManager_FreeString(void *s) { free(s); return OK; }

/* A 401 from the server means the sign-in is no longer accepted there. */
uint32_t ObrotroAuthManager_ReportHttpResponse(uint32_t h, uint32_t status, const wchar16 *headers) {
    context *x = ctxt(h); connection *c; if (!x || !(c = conn(x->conn))) return INVALID_HANDLE;
    if (status == 401) log_off(c, x->origin);
    return OK;
}
uint32_t ObrotroAuthManager_ReportHttpFailure(uint32_t h, uint32_t reason) { return ctxt(h) ? OK : INVALID_HANDLE; }
uint32_t ObrotroAuthManager_SetReferenceUrl(uint32_t h, const wchar16 *url) { return ctxt(h) ? OK : INVALID_HANDLE; }

uint32_t ObrotroAuthManager_GenerateTrampolineUrl(uint32_t h, const wchar16 *service, uint32_t flags, const wchar16 *ref, wchar16 **url, uint32_t *result) {
    connection *c = conn(h); char u[1024], o[256]; if (!c || !service) return !c ? INVALID_HANDLE : INVALID_PARAMETER;
    to_ascii(service, u, sizeof u); origin_of(u, o, sizeof o); log_on(c, o);
    *url = wdup(service); *result = 0; return OK;
}

uint32_t ObrotroAuthManager_AddCookies(uint32_t h, const am_cookie *cookies, uint32_t count) {
    connection *c = conn(h); if (!c) return INVALID_HANDLE;
    for (uint32_t i = 0; i < count && c->ncookies < 64; i++) {
        am_cookie *k = &c->cookies[c->ncookies++]; *k = cookies[i];
        k->name = wdup(cookies[i].name); k->value = wdup(cookies[i].value); k->domain = wdup(cookies[i].domain); k->path = wdup(cookies[i].path);
    }
    return OK;
}
static int domain_matches(const wchar16 *cookieDomain, const char *host) {
    char d[256]; to_ascii(cookieDomain, d, sizeof d); const char *dd = d[0] == '.' ? d + 1 : d;
    size_t hl = strlen(host), dl = strlen(dd);
    return dl <= hl && !strcasecmp(host + hl - dl, dd) && (dl == hl || host[hl - dl - 1] == '.');
}
uint32_t ObrotroAuthManager_GetCookiesForDomain(uint32_t h, const wchar16 *domain, am_cookie **out, uint32_t *count) {
    connection *c = conn(h); char host[256]; if (!c) return INVALID_HANDLE;
    to_ascii(domain, host, sizeof host);
    am_cookie *arr = calloc((size_t)c->ncookies + 1, sizeof(am_cookie)); uint32_t n = 0;
    for (int i = 0; i < c->ncookies; i++) if (domain_matches(c->cookies[i].domain, host)) {
        arr[n] = c->cookies[i]; arr[n].name = wdup(c->cookies[i].name); arr[n].value = wdup(c->cookies[i].value);
        arr[n].domain = wdup(c->cookies[i].domain); arr[n].path = wdup(c->cookies[i].path); n++;
    }
    *out = arr; *count = n; return OK;
}
uint32_t ObrotroAuthManager_FreeAMCookieArray(am_cookie *cookies, uint32_t count) { for (uint32_t i = 0; i < count; i++) free_cookie(&cookies[i]); free(cookies); return OK; }

/* The session cookie of a URL is the first cookie kept for its host, as name=value. */
uint32_t ObrotroAuthManager_GetSessionCookie(uint32_t h, const wchar16 *url, wchar16 **cookie) {
    connection *c = conn(h); char u[1024], host[256], buf[1024] = ""; if (!c) return INVALID_HANDLE;
    to_ascii(url, u, sizeof u); host_of(u, host, sizeof host);
    for (int i = 0; i < c->ncookies; i++) if (domain_matches(c->cookies[i].domain, host)) {
        char n[256], v[700]; to_ascii(c->cookies[i].name, n, sizeof n); to_ascii(c->cookies[i].value, v, sizeof v);
        snprintf(buf, sizeof buf, "%s=%s", n, v); break;
    }
    *cookie = from_ascii(buf); return OK;
}

uint32_t ObrotroAuthManager_CreateAMHttpRequest(uint32_t h, uint32_t *out) {
    if (!conn(h)) return INVALID_HANDLE;
    for (uint32_t i = 1; i < MAX_ITEMS; i++) if (!requests[i]) { requests[i] = 1; *out = i; return OK; }
    return INVALID_PARAMETER;
}
uint32_t ObrotroAuthManager_DestroyAMHttpRequest(uint32_t h) { if (h == 0 || h >= MAX_ITEMS || !requests[h]) return INVALID_HANDLE; requests[h] = 0; return OK; }
uint32_t ObrotroAuthManager_GetApiLevel(uint32_t *level) { *level = 1; return OK; }
