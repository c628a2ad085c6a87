/* Stand-in for FeatureFlagHelper.dll, the native module that answers feature flag queries from the
 * flags that CWAFeatureFlagUpdater (030) writes to HKCU\SOFTWARE\Obrotro\Receiver\Feature.
 * Reads Mono's file-backed registry (~/.mono/registry/CurrentUser/software/obrotro/receiver/feature/
 * values.xml). Exports the one query the program calls: isSentryCrashReportingEnabled, from the
 * flag SentryCrashReportingEnabled (DWORD: nonzero is on; string: "true"/"false"); a missing flag
 * is on, as in the managed wrapper. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static int read_flag(const char *name, int defaultValue)
{
    char path[4096], buffer[65536], pattern[512];
    const char *home = getenv("HOME");
    snprintf(path, sizeof path, "%s/.mono/registry/CurrentUser/software/obrotro/receiver/feature/values.xml", home ? home : "");
    FILE *file = fopen(path, "r");
    if (!file)
        return defaultValue;
    size_t length = fread(buffer, 1, sizeof buffer - 1, file);
    fclose(file);
    buffer[length] = 0;

    /* <value name="NAME" type="int">1</value> or type="string">true</value> */
    snprintf(pattern, sizeof pattern, "name=\"%s\"", name);
    char *entry = strstr(buffer, pattern);
    if (!entry)
        return defaultValue;
    char *text = strchr(entry, '>');
    if (!text)
        return defaultValue;
    text++;
    if (strstr(entry, "type=\"int\"") && strstr(entry, "type=\"int\"") < text)
        return atoi(text) != 0;
    if (strncasecmp(text, "true<", 5) == 0)
        return 1;
    if (strncasecmp(text, "false<", 6) == 0)
        return 0;
    return defaultValue;
}

int isSentryCrashReportingEnabled(int isProcessImpersonationNeeded)
{
    (void)isProcessImpersonationNeeded;
    return read_flag("SentryCrashReportingEnabled", 1);
}
