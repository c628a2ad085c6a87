/*
 * Stand-in for the session manager behind CCMSDK.dll (Linux build: libCCMSDK.so, mapped by the
 * dllmaps of Dazzle.LaunchUtils.dll.config and Obrotro.Settings.Library's config). It keeps the
 * sessions that the session-engine stand-in (engine.c) opens, as files under <state dir>/sessions
 * (see ccmstate.h), answers enumerations, attributes and ICA profile strings from them, carries out
 * disconnect / log-off / terminate on them, and reports their changes to the subscribed callbacks
 * from a watcher thread: a new session file gives Created, Connecting, Connected, LogOn and an
 * application Launch (plus ReadyForAADSSOnInfo when the ICA file asked for Azure AD logon); a
 * removed one gives Terminated and an application Terminate. A launch by connection lease looks
 * for a lease file <CL_CLSYNCFOLDER>/<CL_RESOURCEKEY>.lease: present, it opens a session from it
 * (VSR_ALLOW); absent, the launch fails with LeaseLaunchFailed, error 3001 (no lease).
 * Result codes: 0 success, 65522 already initialized, 1 not found, 2 invalid argument, 3 not
 * initialized. Returned memory is malloc'ed (freed by the caller with FreeCoTaskMem / CCMFree*).
 */
#include <stdint.h>
#include <pthread.h>
#include <dirent.h>
#include <unistd.h>
#include <time.h>
#include <fcntl.h>
#include "ccmstate.h"

#define EXPORT __attribute__((visibility("default")))
enum { CCM_OK = 0, CCM_NOT_FOUND = 1, CCM_INVALID_ARG = 2, CCM_NOT_INITIALIZED = 3, CCM_ALREADY = 65522 };
/* event ids, as the managed enums in Dazzle.LaunchUtils number them */
enum { SE_Created = 0, SE_Initialized = 1, SE_Connecting = 2, SE_Connected = 3, SE_LogOn = 4, SE_Terminated = 5 };
enum { AE_Launch = 0, AE_Terminate = 1 };
enum { CE_Connect = 0, CE_Disconnect = 1 };
enum { CL_Invalid = 0, CL_LeaseLaunchFailed = 1, CL_VSR_ALLOW = 2, CL_VSR_ALLOWTARGET = 3, CL_VSR_DENY = 4, CL_Telemetry_Succeeded = 5, CL_Telemetry_Failed = 6 };
enum { AAD_Ready = 0, AAD_Unsupported = 1 };
enum { ATTR_AADPublicKeyJwkThumbprint = 1 };

typedef void (*session_cb)(void *ctx, int32_t session, int32_t ev);
typedef void (*app_cb)(void *ctx, int32_t session, int32_t app, int32_t ev);
typedef void (*conn_cb)(void *ctx, int32_t conn, int32_t ev);
typedef void (*sharing_cb)(void *ctx, const char *transaction, int32_t s1, int32_t s2, int32_t ev);
typedef void (*lease_cb)(void *ctx, int32_t clSession, int32_t session, const char *resourceId, const char *correlationId, int32_t launchBox, int32_t error, int32_t ev);
typedef void (*aad_cb)(void *ctx, int32_t clSession, int32_t session, uint32_t ev, int32_t error, const char *deviceId);

typedef struct { int32_t ApplicationId; int32_t SessionId; char *FriendlyName; char *Title; } ica_application;
typedef struct { int32_t SessionId; char *ServerName; char *ApplicationName; char *UserName; char *Domain; int32_t State; } ica_session;
typedef struct { uint16_t *Name; uint16_t *Value; } name_value;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int initialized;
static pthread_t watcher;
static int watcher_running;
static long watcher_gen; /* a watcher thread ends when a newer one is started */
static session_cb on_session; static void *on_session_ctx;
static app_cb on_app; static void *on_app_ctx;
static conn_cb on_conn; static void *on_conn_ctx;
static sharing_cb on_sharing; static void *on_sharing_ctx;
static lease_cb on_lease; static void *on_lease_ctx;
static aad_cb on_aad; static void *on_aad_ctx;

#define MAX_SESSIONS 256
static int known[MAX_SESSIONS]; static int nknown;
static int aad_ready[MAX_SESSIONS]; static int naad; /* new Azure AD sessions, announced on the next round */
typedef struct { int clSession, session, launchBox, error, ev; char resourceId[256], correlationId[256]; } lease_event;
static lease_event pending[64]; static int npending;
static int next_cl_session = 1;

static char *sdup(const char *s) { return strdup(s ? s : ""); }
static void session_file(int id, char *out, size_t max) { char dir[1024]; ccm_state_dir(dir, sizeof dir, "sessions"); snprintf(out, max, "%s/%d.session", dir, id); }
static int session_value(int id, const char *key, char *out, size_t max) { char f[1100]; session_file(id, f, sizeof f); return ccm_read_value(f, NULL, key, out, max); }
static int session_exists(int id) { char f[1100]; session_file(id, f, sizeof f); return access(f, F_OK) == 0; }

/* ids of the session files now present */
static int list_sessions(int *ids, int max)
{
    char dir[1024]; ccm_state_dir(dir, sizeof dir, "sessions");
    DIR *d = opendir(dir); int n = 0; struct dirent *e;
    if (!d) return 0;
    while ((e = readdir(d)) && n < max) {
        size_t l = strlen(e->d_name);
        if (l > 8 && !strcmp(e->d_name + l - 8, ".session")) ids[n++] = atoi(e->d_name);
    }
    closedir(d);
    return n;
}

static void set_session_value(int id, const char *key, const char *value)
{
    char f[1100], tmp[1200], line[2048]; session_file(id, f, sizeof f); snprintf(tmp, sizeof tmp, "%s.tmp", f);
    FILE *in = fopen(f, "r"), *out = fopen(tmp, "w"); int done = 0; size_t kl = strlen(key);
    if (!in || !out) { if (in) fclose(in); if (out) fclose(out); return; }
    while (fgets(line, sizeof line, in)) {
        if (!strncmp(line, key, kl) && line[kl] == '=') { fprintf(out, "%s=%s\n", key, value); done = 1; }
        else fputs(line, out);
    }
    if (!done) fprintf(out, "%s=%s\n", key, value);
    fclose(in); fclose(out); rename(tmp, f);
}

static void *watch(void *arg)
{
    long gen = (long)arg;
    while (1) {
        pthread_mutex_lock(&lock);
        if (!watcher_running || gen != watcher_gen) { pthread_mutex_unlock(&lock); break; }
        int ids[MAX_SESSIONS]; int n = list_sessions(ids, MAX_SESSIONS);
        int added[MAX_SESSIONS], nadded = 0, removed[MAX_SESSIONS], nremoved = 0;
        for (int i = 0; i < n; i++) { int k = 0; for (; k < nknown && known[k] != ids[i]; k++); if (k == nknown) added[nadded++] = ids[i]; }
        for (int k = 0; k < nknown; k++) { int i = 0; for (; i < n && ids[i] != known[k]; i++); if (i == n) removed[nremoved++] = known[k]; }
        memcpy(known, ids, sizeof(int) * n); nknown = n;
        int ready[MAX_SESSIONS]; int nready = naad; memcpy(ready, aad_ready, sizeof(int) * naad); naad = 0;
        lease_event evs[64]; int nevs = npending; memcpy(evs, pending, sizeof(lease_event) * npending); npending = 0;
        session_cb s = on_session; void *sc = on_session_ctx; app_cb a = on_app; void *ac = on_app_ctx;
        conn_cb c = on_conn; void *cc = on_conn_ctx; lease_cb l = on_lease; void *lc = on_lease_ctx; aad_cb z = on_aad; void *zc = on_aad_ctx;
        pthread_mutex_unlock(&lock);

        for (int i = 0; i < nadded; i++) {
            int id = added[i]; char aad[8] = "0";
            if (c) c(cc, id, CE_Connect);
            if (s) { s(sc, id, SE_Created); s(sc, id, SE_Connecting); s(sc, id, SE_Connected); s(sc, id, SE_LogOn); }
            if (a) a(ac, id, id, AE_Launch);
            session_value(id, "AzureAD", aad, sizeof aad);
            if (!strcmp(aad, "1") && naad < MAX_SESSIONS) aad_ready[naad++] = id;
        }
        /* a session asks for its Azure AD sign-on once it is set up: on the watcher's next round */
        for (int i = 0; i < nready; i++) {
            char device[64];
            snprintf(device, sizeof device, "device-%ld", (long)gethostid());
            if (z) z(zc, 0, ready[i], AAD_Ready, 0, device);
        }
        for (int i = 0; i < nremoved; i++) {
            if (a) a(ac, removed[i], removed[i], AE_Terminate);
            if (s) s(sc, removed[i], SE_Terminated);
            if (c) c(cc, removed[i], CE_Disconnect);
        }
        for (int i = 0; i < nevs; i++)
            if (l) l(lc, evs[i].clSession, evs[i].session, evs[i].resourceId, evs[i].correlationId, evs[i].launchBox, evs[i].error, evs[i].ev);
        usleep(100 * 1000);
    }
    return NULL;
}

static void start_watcher(void)
{
    if (!watcher_running) {
        nknown = list_sessions(known, MAX_SESSIONS); /* sessions opened before subscribing are not new */
        watcher_running = 1;
        pthread_create(&watcher, NULL, watch, (void *)++watcher_gen);
        pthread_detach(watcher);
    }
}

EXPORT int32_t CCMInitialize(const char *connectionName)
{
    pthread_mutex_lock(&lock);
    int r = initialized ? CCM_ALREADY : CCM_OK;
    initialized++;
    pthread_mutex_unlock(&lock);
    (void)connectionName;
    return r;
}

EXPORT int32_t CCMUninitialize(void)
{
    pthread_mutex_lock(&lock);
    int r = CCM_NOT_INITIALIZED;
    if (initialized > 0) {
        r = CCM_OK;
        if (--initialized == 0) {
            watcher_running = 0;
            on_session = NULL; on_app = NULL; on_conn = NULL; on_sharing = NULL; on_lease = NULL; on_aad = NULL;
        }
    }
    pthread_mutex_unlock(&lock);
    return r;
}

#define SUBSCRIBE(name, type, var) \
    EXPORT int32_t name(type cb, void *ctx) { \
        pthread_mutex_lock(&lock); \
        int r = CCM_NOT_INITIALIZED; \
        if (initialized) { var = cb; var##_ctx = ctx; start_watcher(); r = CCM_OK; } \
        pthread_mutex_unlock(&lock); return r; }
SUBSCRIBE(CCMSubscribeSessionStateEvents, session_cb, on_session)
SUBSCRIBE(CCMSubscribeApplicationEvents, app_cb, on_app)
SUBSCRIBE(CCMSubscribeConnectionEvents, conn_cb, on_conn)
SUBSCRIBE(CCMSubscribeSessionSharingEvents, sharing_cb, on_sharing)
SUBSCRIBE(CCMSubscribeConnectionLeaseEvents, lease_cb, on_lease)
SUBSCRIBE(CCMSubscribeAzureADSSOnEvents, aad_cb, on_aad)

static void fill_session(ica_session *s, int id)
{
    char v[1024], state[32] = "";
    s->SessionId = id;
    session_value(id, "Server", v, sizeof v); s->ServerName = sdup(v); v[0] = 0;
    session_value(id, "App", v, sizeof v); s->ApplicationName = sdup(v); v[0] = 0;
    session_value(id, "User", v, sizeof v); s->UserName = sdup(v); v[0] = 0;
    session_value(id, "Domain", v, sizeof v); s->Domain = sdup(v);
    session_value(id, "State", state, sizeof state);
    s->State = !strcmp(state, "Disconnected") ? 1 : 0;
}

static void fill_application(ica_application *a, int id)
{
    char v[1024] = "";
    a->ApplicationId = id; a->SessionId = id;
    session_value(id, "App", v, sizeof v); a->FriendlyName = sdup(v); v[0] = 0;
    session_value(id, "Title", v, sizeof v); a->Title = sdup(v);
}

EXPORT int32_t CCMEnumerateSessions(uint64_t *count, ica_session **sessions)
{
    int ids[MAX_SESSIONS]; int n = list_sessions(ids, MAX_SESSIONS);
    ica_session *arr = calloc(n ? n : 1, sizeof(ica_session));
    for (int i = 0; i < n; i++) fill_session(&arr[i], ids[i]);
    *count = (uint64_t)n; *sessions = arr;
    return CCM_OK;
}

EXPORT int32_t CCMEnumerateApplications(uint64_t *count, ica_application **apps)
{
    int ids[MAX_SESSIONS]; int n = list_sessions(ids, MAX_SESSIONS);
    ica_application *arr = calloc(n ? n : 1, sizeof(ica_application));
    for (int i = 0; i < n; i++) fill_application(&arr[i], ids[i]);
    *count = (uint64_t)n; *apps = arr;
    return CCM_OK;
}

EXPORT int32_t CCMGetApplicationInfo(int32_t appId, ica_application **app)
{
    *app = NULL;
    if (!session_exists(appId)) return CCM_NOT_FOUND;
    *app = calloc(1, sizeof(ica_application));
    fill_application(*app, appId);
    return CCM_OK;
}

EXPORT int32_t CCMFreeICAApplication(int32_t count, ica_application *apps)
{
    if (!apps) return CCM_INVALID_ARG;
    for (int i = 0; i < count; i++) { free(apps[i].FriendlyName); free(apps[i].Title); }
    free(apps);
    return CCM_OK;
}

EXPORT int32_t CCMFreeICASession(int32_t count, ica_session *sessions)
{
    if (!sessions) return CCM_INVALID_ARG;
    for (int i = 0; i < count; i++) { free(sessions[i].ServerName); free(sessions[i].ApplicationName); free(sessions[i].UserName); free(sessions[i].Domain); }
    free(sessions);
    return CCM_OK;
}

EXPORT int32_t CCMDisconnectSession(int64_t id)
{
    if (!session_exists((int)id)) return CCM_NOT_FOUND;
    set_session_value((int)id, "State", "Disconnected");
    return CCM_OK;
}

static int32_t end_session(int64_t id)
{
    char f[1100]; session_file((int)id, f, sizeof f);
    return unlink(f) == 0 ? CCM_OK : CCM_NOT_FOUND;
}
EXPORT int32_t CCMLogoffSession(int64_t id) { return end_session(id); }
EXPORT int32_t CCMTerminateApplication(int64_t id) { return end_session(id); }

EXPORT int32_t CCMTerminateConnectionLeaseSession(int64_t clSession)
{
    int ids[MAX_SESSIONS]; int n = list_sessions(ids, MAX_SESSIONS); char v[32];
    for (int i = 0; i < n; i++)
        if (session_value(ids[i], "ClSession", v, sizeof v) && atoll(v) == clSession) return end_session(ids[i]);
    return CCM_NOT_FOUND;
}

/* ICA profile string of a session's ICA file: 0 server (Address), 1 ConnectionBar, 2 InitialProgram;
   3 the session's unique id: its published application (desktop), the same for each of its sessions */
EXPORT int32_t CCMGetIcaProfileString(uint32_t id, uint32_t option, char **out)
{
    char ica[1024] = "", app[256] = "", v[1024] = "";
    *out = NULL;
    if (!session_value((int)id, "IcaFile", ica, sizeof ica) || !session_value((int)id, "App", app, sizeof app)) return CCM_NOT_FOUND;
    if (option == 3) { *out = sdup(app); return CCM_OK; }
    const char *key = option == 0 ? "Address" : option == 1 ? "ConnectionBar" : option == 2 ? "InitialProgram" : NULL;
    if (!key) return CCM_INVALID_ARG;
    if (!ccm_read_value(ica, app, key, v, sizeof v) && !ccm_read_value(ica, "WFClient", key, v, sizeof v)) return CCM_NOT_FOUND;
    *out = sdup(v);
    return CCM_OK;
}

/* The manager's Azure AD key thumbprint: made once from random bytes, kept in the state dir. */
static void aad_thumbprint(char *out, size_t max)
{
    char dir[1024], f[1100]; ccm_state_dir(dir, sizeof dir, NULL); snprintf(f, sizeof f, "%s/aad_thumbprint", dir);
    FILE *in = fopen(f, "r");
    if (in) { if (!fgets(out, (int)max, in)) out[0] = 0; fclose(in); out[strcspn(out, "\r\n")] = 0; if (out[0]) return; }
    unsigned char raw[32] = {0}; int fd = open("/dev/urandom", O_RDONLY);
    if (fd >= 0) { if (read(fd, raw, sizeof raw) < 0) raw[0] = (unsigned char)time(NULL); close(fd); }
    static const char b64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
    size_t o = 0;
    for (int i = 0; i < 32 && o + 1 < max; i++) out[o++] = b64[raw[i] & 63];
    out[o] = 0;
    FILE *w = fopen(f, "w"); if (w) { fprintf(w, "%s\n", out); fclose(w); }
}

EXPORT int32_t CCMGetSessionAttributes(int32_t attribute, int32_t *count, char ***keys, char ***values)
{
    *count = 0; *keys = NULL; *values = NULL;
    if (!initialized) return CCM_NOT_INITIALIZED;
    if (attribute != ATTR_AADPublicKeyJwkThumbprint) return CCM_NOT_FOUND;
    char thumb[128]; aad_thumbprint(thumb, sizeof thumb);
    *keys = malloc(sizeof(char *)); *values = malloc(sizeof(char *));
    (*keys)[0] = sdup("AADPublicKeyJwkThumbprint"); (*values)[0] = sdup(thumb);
    *count = 1;
    return CCM_OK;
}

/* Hands the Azure AD token (or the error JSON in its place) to the session that asked for it. */
EXPORT int32_t CCMSetAzureADSSOnInfo(int32_t session, const char *token, const char *nonce)
{
    if (!session_exists(session)) return CCM_NOT_FOUND;
    set_session_value(session, "AadToken", token ? token : "");
    set_session_value(session, "AadNonce", nonce ? nonce : "");
    return CCM_OK;
}

static void to_utf8(const uint16_t *s, char *out, size_t max)
{
    size_t o = 0;
    for (; s && *s && o + 4 < max; s++) {
        uint32_t c = *s;
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | (c >> 6)); out[o++] = (char)(0x80 | (c & 63)); }
        else { out[o++] = (char)(0xE0 | (c >> 12)); out[o++] = (char)(0x80 | ((c >> 6) & 63)); out[o++] = (char)(0x80 | (c & 63)); }
    }
    out[o] = 0;
}

EXPORT int32_t CCMLaunchApplicationViaConnectionLeaseW(int32_t count, name_value *pairs, int64_t *sessionHandle)
{
    char folder[1024] = "", key[256] = "", rid[256] = "", corr[256] = "", box[32] = "0", name[256], value[2048];
    int telemetry = 0;
    if (!pairs || !sessionHandle) return CCM_INVALID_ARG;
    for (int i = 0; i < count; i++) {
        to_utf8(pairs[i].Name, name, sizeof name); to_utf8(pairs[i].Value, value, sizeof value);
        if (!strcmp(name, "CL_CLSYNCFOLDER")) snprintf(folder, sizeof folder, "%s", value);
        else if (!strcmp(name, "CL_RESOURCEKEY")) snprintf(key, sizeof key, "%s", value);
        else if (!strcmp(name, "CL_RESOURCEID")) snprintf(rid, sizeof rid, "%s", value);
        else if (!strcmp(name, "CL_CORRELATIONID")) snprintf(corr, sizeof corr, "%s", value);
        else if (!strcmp(name, "CL_LAUNCHBOXID")) snprintf(box, sizeof box, "%s", value);
        else if (!strcmp(name, "CL_TELEMETRY_LAUNCH")) telemetry = 1;
    }
    pthread_mutex_lock(&lock);
    if (!initialized) { pthread_mutex_unlock(&lock); return CCM_NOT_INITIALIZED; }
    if (next_cl_session == 1) next_cl_session = (int)(getpid() % 20000) * 1000 + 1; /* distinct across processes */
    int cl = next_cl_session++;
    char lease[1400]; snprintf(lease, sizeof lease, "%s/%s.lease", folder, key);
    int have = folder[0] && key[0] && access(lease, R_OK) == 0;
    lease_event *e = npending < 64 ? &pending[npending++] : NULL;
    if (e) {
        memset(e, 0, sizeof *e); e->clSession = cl; e->launchBox = atoi(box);
        snprintf(e->resourceId, sizeof e->resourceId, "%s", rid); snprintf(e->correlationId, sizeof e->correlationId, "%s", corr);
        if (telemetry) e->ev = have ? CL_Telemetry_Succeeded : CL_Telemetry_Failed, e->error = have ? 0 : 3001;
        else if (!have) { e->ev = CL_LeaseLaunchFailed; e->error = 3001; }
        else e->ev = CL_VSR_ALLOW;
    }
    if (have && !telemetry) {
        /* the lease opens a session like the engine would, tied to this lease session */
        int id = 100000000 + cl; char f[1100]; session_file(id, f, sizeof f);
        FILE *s = fopen(f, "w");
        if (s) { fprintf(s, "Id=%d\nState=Active\nApp=%s\nTitle=%s\nServer=lease\nUser=%s\nDomain=local\nIcaFile=%s\nAzureAD=0\nClSession=%d\n", id, key, key, getenv("USER") ? getenv("USER") : "user", lease, cl); fclose(s); }
        if (e) e->session = id;
    }
    start_watcher();
    pthread_mutex_unlock(&lock);
    *sessionHandle = cl;
    return CCM_OK;
}
