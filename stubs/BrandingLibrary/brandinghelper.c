/*
 * Stand-in for the branding library ObrotroBrandingHelper.dll that BrandingHelper and
 * BrandingHelperUI load from the install folder (InstallFolder\Receiver). Built as a Linux shared
 * object under the DLL's name. The brand comes from the registry: the values BrandName, HelpURL
 * (strings) and RebrandingType (DWORD: 0 muted, 1 co-branding, 2 none) of
 * Software\Obrotro\Install\ICA Client, in HKLM first and then HKCU, read from Mono's file-backed
 * registry ($MONO_REGISTRY_PATH or /etc/mono/registry for HKLM, ~/.mono/registry for HKCU).
 * GetImage makes a square icon (a libgdiplus bitmap, which is what an HICON is under Mono) in
 * the colour of the DWORD value BrandColor (0xRRGGBB); UpdatePinProperty has no taskbar to pin to.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define BRAND_KEY "software/obrotro/install/ica client"

static int read_file(const char *path, char *buf, size_t size)
{
    FILE *f = fopen(path, "rb");
    if (f == NULL)
        return 0;
    size_t n = fread(buf, 1, size - 1, f);
    buf[n] = 0;
    fclose(f);
    return 1;
}

/* Finds <value name="NAME" ... type="TYPE">TEXT</value> in one values.xml. */
static int find_value(const char *xml, const char *name, char *out, size_t size)
{
    char pattern[128];
    snprintf(pattern, sizeof pattern, "<value name=\"%s\"", name);
    const char *p = strstr(xml, pattern);
    if (p == NULL)
        return 0;
    p = strchr(p, '>');
    if (p == NULL)
        return 0;
    if (p[-1] == '/') {
        /* <value name="NAME" type="string"/>: empty */
        out[0] = 0;
        return 1;
    }
    p++;
    const char *end = strstr(p, "</value>");
    if (end == NULL)
        return 0;
    size_t n = 0;
    while (p < end && n + 1 < size) {
        if (strncmp(p, "&amp;", 5) == 0) { out[n++] = '&'; p += 5; }
        else if (strncmp(p, "&lt;", 4) == 0) { out[n++] = '<'; p += 4; }
        else if (strncmp(p, "&gt;", 4) == 0) { out[n++] = '>'; p += 4; }
        else if (strncmp(p, "&quot;", 6) == 0) { out[n++] = '"'; p += 6; }
        else out[n++] = *p++;
    }
    out[n] = 0;
    return 1;
}

static int read_registry(const char *name, char *out, size_t size)
{
    static char xml[65536];
    char path[4096];
    const char *machine = getenv("MONO_REGISTRY_PATH");
    snprintf(path, sizeof path, "%s/LocalMachine/" BRAND_KEY "/values.xml", machine ? machine : "/etc/mono/registry");
    if (read_file(path, xml, sizeof xml) && find_value(xml, name, out, size))
        return 1;
    const char *home = getenv("HOME");
    snprintf(path, sizeof path, "%s/.mono/registry/CurrentUser/" BRAND_KEY "/values.xml", home ? home : "");
    return read_file(path, xml, sizeof xml) && find_value(xml, name, out, size);
}

/* Copies UTF-8 text into a UTF-16 buffer of size characters (ASCII and two-byte UTF-8 only). */
static int to_wide(const char *text, uint16_t *buf, int size)
{
    if (buf == NULL || size <= 0)
        return 0;
    int n = 0;
    const unsigned char *p = (const unsigned char *)text;
    while (*p && n + 1 < size) {
        if (*p < 0x80) buf[n++] = *p++;
        else if ((*p & 0xE0) == 0xC0 && p[1]) { buf[n++] = ((p[0] & 0x1F) << 6) | (p[1] & 0x3F); p += 2; }
        else p++;
    }
    buf[n] = 0;
    return n > 0;
}

int GetBrandName(uint16_t *name, int size, int module)
{
    char value[1024];
    return read_registry("BrandName", value, sizeof value) && to_wide(value, name, size);
}

int GetHelpURL(uint16_t *url, int size)
{
    char value[2048];
    return read_registry("HelpURL", value, sizeof value) && to_wide(value, url, size);
}

int GetRebrandingType(void)
{
    char value[32];
    return read_registry("RebrandingType", value, sizeof value) ? atoi(value) : 0;
}

/* libgdiplus */
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
extern int GdipBitmapSetPixel(void *bitmap, int x, int y, uint32_t argb);
#define PixelFormat32bppARGB 0x26200A

void *GetImage(int imageType, int cx, int cy)
{
    char value[32];
    uint32_t rgb = read_registry("BrandColor", value, sizeof value) ? (uint32_t)strtoul(value, NULL, 10) : 0x1F6FB2;
    if (cx <= 0) cx = 32;
    if (cy <= 0) cy = cx;
    void *bitmap = NULL;
    if (GdipCreateBitmapFromScan0(cx, cy, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
        return NULL;
    for (int y = 0; y < cy; y++)
        for (int x = 0; x < cx; x++)
            GdipBitmapSetPixel(bitmap, x, y, 0xFF000000u | (rgb & 0xFFFFFF));
    return bitmap;
}

int UpdatePinProperty(void *hwnd, const uint16_t *appUserModelId)
{
    return 0;
}
