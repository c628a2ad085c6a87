/*
 * Stand-in for Windows' ole32 CoCreateInstance, for Mono on Linux: creates the one COM class that
 * 029's InternetSecurityManager asks for, the URL security zone manager (urlmon), with the
 * IUnknown methods and MapUrlToZone. Zones follow the zone manager's default rules with no zone
 * map: file URLs are the local machine zone, a host name without a dot is the local intranet zone,
 * every other host is the internet zone. Built by Ole32.csproj (gcc) and copied beside the exe of
 * the projects referencing it. mscorlib makes the call, so no assembly's dllmap applies: Mono finds
 * libole32.so through LD_LIBRARY_PATH (the exe's folder).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2; uint16_t d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_POINTER ((HRESULT)0x80004003)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)

enum { URLZONE_LOCAL_MACHINE = 0, URLZONE_INTRANET = 1, URLZONE_INTERNET = 3 };

static const GUID CLSID_InternetSecurityManager = { 0x7b8a2d94, 0x0ac9, 0x11d1, { 0x89, 0x6c, 0x00, 0xc0, 0x4f, 0xb6, 0xbf, 0xc4 } };
static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xc0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 } };
static const GUID IID_IInternetSecurityManager = { 0x79eac9ee, 0xbaf9, 0x11ce, { 0x8c, 0x82, 0x00, 0xaa, 0x00, 0x4b, 0xa9, 0x0b } };

typedef struct SecurityManager SecurityManager;
typedef struct {
    HRESULT (*QueryInterface)(SecurityManager *self, const GUID *iid, void **ppv);
    uint32_t (*AddRef)(SecurityManager *self);
    uint32_t (*Release)(SecurityManager *self);
    HRESULT (*SetSecuritySite)(SecurityManager *self, void *site);
    HRESULT (*GetSecuritySite)(SecurityManager *self, void **site);
    HRESULT (*MapUrlToZone)(SecurityManager *self, const uint16_t *url, uint32_t *zone, uint32_t flags);
} SecurityManagerVtbl;
struct SecurityManager { const SecurityManagerVtbl *vtbl; uint32_t refs; };

static int same_guid(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }

static HRESULT sm_query_interface(SecurityManager *self, const GUID *iid, void **ppv)
{
    if (ppv == NULL)
        return E_POINTER;
    if (!same_guid(iid, &IID_IUnknown) && !same_guid(iid, &IID_IInternetSecurityManager)) {
        *ppv = NULL;
        return E_NOINTERFACE;
    }
    self->refs++;
    *ppv = self;
    return S_OK;
}

static uint32_t sm_add_ref(SecurityManager *self) { return ++self->refs; }

static uint32_t sm_release(SecurityManager *self)
{
    uint32_t refs = --self->refs;
    if (refs == 0)
        free(self);
    return refs;
}

static HRESULT sm_set_security_site(SecurityManager *self, void *site) { return E_NOTIMPL; }
static HRESULT sm_get_security_site(SecurityManager *self, void **site) { return E_NOTIMPL; }

static int lower(uint16_t c) { return (c >= 'A' && c <= 'Z') ? c + 32 : c; }

static HRESULT sm_map_url_to_zone(SecurityManager *self, const uint16_t *url, uint32_t *zone, uint32_t flags)
{
    if (url == NULL || zone == NULL)
        return E_INVALIDARG;

    /* scheme: up to ':' */
    size_t i = 0;
    while (url[i] && url[i] != ':')
        i++;
    if (!url[i])
        return E_INVALIDARG;
    if (i == 4 && lower(url[0]) == 'f' && lower(url[1]) == 'i' && lower(url[2]) == 'l' && lower(url[3]) == 'e') {
        *zone = URLZONE_LOCAL_MACHINE;
        return S_OK;
    }

    /* host: after "//", up to ':', '/', '?' or '#' */
    i++;
    if (url[i] == '/' && url[i + 1] == '/')
        i += 2;
    int dotted = 0;
    for (; url[i] && url[i] != ':' && url[i] != '/' && url[i] != '?' && url[i] != '#'; i++)
        if (url[i] == '.')
            dotted = 1;
    *zone = dotted ? URLZONE_INTERNET : URLZONE_INTRANET;
    return S_OK;
}

static const SecurityManagerVtbl security_manager_vtbl = {
    sm_query_interface, sm_add_ref, sm_release, sm_set_security_site, sm_get_security_site, sm_map_url_to_zone
};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **ppv)
{
    if (ppv == NULL)
        return E_POINTER;
    *ppv = NULL;
    if (!same_guid(clsid, &CLSID_InternetSecurityManager))
        return REGDB_E_CLASSNOTREG;

    SecurityManager *sm = calloc(1, sizeof(SecurityManager));
    sm->vtbl = &security_manager_vtbl;
    sm->refs = 1;
    HRESULT hr = sm_query_interface(sm, iid, ppv);
    sm_release(sm);
    return hr;
}
