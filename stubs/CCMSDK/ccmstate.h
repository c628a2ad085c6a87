/*
 * Stand-in shared by the session-manager library (ccmsdk.c, behind CCMSDK.dll) and the session
 * engine program (engine.c): where sessions live. Each session is one file
 * <state dir>/sessions/<id>.session of Key=Value lines, written by the engine when it is handed an
 * ICA file and read, changed and removed by the library. The state dir is $CCM_STATE_DIR, or
 * $HOME/.obrotro/ccm when that is unset.
 */
#ifndef CCMSTATE_H
#define CCMSTATE_H
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static void ccm_state_dir(char *out, size_t max, const char *sub)
{
    const char *dir = getenv("CCM_STATE_DIR");
    char base[900];
    if (dir && *dir) snprintf(base, sizeof base, "%s", dir);
    else snprintf(base, sizeof base, "%s/.obrotro/ccm", getenv("HOME") ? getenv("HOME") : "/tmp");
    char home[900];
    snprintf(home, sizeof home, "%s", base);
    for (char *p = home + 1; *p; p++) if (*p == '/') { *p = 0; mkdir(home, 0700); *p = '/'; }
    mkdir(home, 0700);
    if (sub) { snprintf(out, max, "%s/%s", base, sub); mkdir(out, 0700); }
    else snprintf(out, max, "%s", base);
}

/* Value of Key in a Key=Value file (first match, within [section] when section is given). */
static int ccm_read_value(const char *file, const char *section, const char *key, char *out, size_t max)
{
    FILE *f = fopen(file, "r");
    if (!f) return 0;
    char line[2048], cur[256] = "";
    int found = 0;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '[') { char *e = strchr(line, ']'); if (e) *e = 0; snprintf(cur, sizeof cur, "%s", line + 1); continue; }
        if (section && strcasecmp(cur, section)) continue;
        char *eq = strchr(line, '=');
        if (!eq) continue;
        *eq = 0;
        if (!strcasecmp(line, key)) { snprintf(out, max, "%s", eq + 1); found = 1; break; }
    }
    fclose(f);
    return found;
}
#endif
