/*
 * Stand-in for FeatureFlagHelper.dll (the native feature flag module that Obrotro.FeatureFlagsWrapper
 * loads) for Mono on Linux: libFeatureFlagHelper.so. It also stands in for the two kernel32 calls
 * the wrapper loads it with (LoadLibrary, GetProcAddress = dlopen, dlsym), which the dllmap in
 * Obrotro.FeatureFlagsWrapper.dll.config points here.
 * A flag query answers from the flags that CWAFeatureFlagUpdater wrote for the user
 * (HKCU\SOFTWARE\Obrotro\Receiver\Feature, value named like the query): the text "true" or a nonzero
 * number is on; anything else, or no value, is off. Mono keeps that key in
 * $HOME/.mono/registry/CurrentUser/software/obrotro/receiver/feature/values.xml.
 * Only the queries that the built code calls are exported.
 */
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *procName)
{
    return module ? dlsym(module, procName) : NULL;
}

/* Reads the value `name` of the user's feature key: 1 when on, 0 otherwise. */
static int flag(const char *name)
{
    const char *home = getenv("HOME");
    char path[4096];
    snprintf(path, sizeof path, "%s/.mono/registry/CurrentUser/software/obrotro/receiver/feature/values.xml", home ? home : "");
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    static char text[1 << 16];
    size_t n = fread(text, 1, sizeof text - 1, f);
    fclose(f);
    text[n] = 0;

    char pattern[512];
    snprintf(pattern, sizeof pattern, "<value name=\"%s\"", name);
    char *value = strstr(text, pattern);
    if (!value) return 0;
    char *end = strstr(value, "</value>");
    char *content = strchr(value, '>');
    if (!end || !content || content > end) return 0;
    content++;
    int isInt = strstr(value, "type=\"int\"") && strstr(value, "type=\"int\"") < content;
    *end = 0;
    return isInt ? atoi(content) != 0 : strcasecmp(content, "true") == 0;
}

int isNewSettingsUIEnabled(void) { return flag("isNewSettingsUIEnabled"); }
int isConnectionStrengthIndicatorEnabled(void) { return flag("isConnectionStrengthIndicatorEnabled"); }
int isInSessionReconnectEnabled(void) { return flag("isInSessionReconnectEnabled"); }
int isSentryCrashReportingEnabled(int isProcessImpersonationNeeded) { return flag("isSentryCrashReportingEnabled"); }
