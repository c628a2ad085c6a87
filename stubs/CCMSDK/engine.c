/*
 * Stand-in for the session engine that receives an ICA file (the program Config.ObrotroICAPath
 * names). Usage: wfica <file.ica> [more args are recorded]. It records the file it was given
 * under <state dir>/received/<session id>.ica, opens a session for the file's first published
 * application with the session-manager stand-in (a session file in <state dir>/sessions, see
 * ccmstate.h), prints the session id and exits 0; 2 when the file is missing or not an ICA file.
 */
#include <unistd.h>
#include "ccmstate.h"

int main(int argc, char **argv)
{
    if (argc < 2) { fprintf(stderr, "usage: %s <file.ica>\n", argv[0]); return 2; }
    const char *ica = argv[1];
    char app[256] = "", title[256] = "", address[256] = "", program[256] = "", logon[64] = "";
    FILE *in = fopen(ica, "r");
    if (!in) { fprintf(stderr, "cannot read %s\n", ica); return 2; }
    /* first key of [ApplicationServers] is the application */
    char line[2048]; int inServers = 0;
    while (fgets(line, sizeof line, in)) {
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '[') { inServers = !strncasecmp(line, "[ApplicationServers]", 20); continue; }
        if (inServers && line[0] && strchr(line, '=')) { *strchr(line, '=') = 0; snprintf(app, sizeof app, "%s", line); break; }
    }
    fclose(in);
    if (!app[0]) { fprintf(stderr, "%s is not an ICA file (no [ApplicationServers] entry)\n", ica); return 2; }
    ccm_read_value(ica, app, "Title", title, sizeof title);
    ccm_read_value(ica, app, "Address", address, sizeof address);
    ccm_read_value(ica, app, "InitialProgram", program, sizeof program);
    ccm_read_value(ica, app, "LogonType", logon, sizeof logon);

    int id = (int)getpid();
    char dir[1024], path[1100], copy[1100];
    ccm_state_dir(dir, sizeof dir, "received");
    snprintf(copy, sizeof copy, "%s/%d.ica", dir, id);
    FILE *src = fopen(ica, "rb"), *dst = fopen(copy, "wb");
    if (!src || !dst) { fprintf(stderr, "cannot record %s\n", ica); return 2; }
    size_t n; char buf[4096];
    while ((n = fread(buf, 1, sizeof buf, src)) > 0) fwrite(buf, 1, n, dst);
    fclose(src); fclose(dst);

    ccm_state_dir(dir, sizeof dir, "sessions");
    snprintf(path, sizeof path, "%s/%d.tmp", dir, id);
    FILE *s = fopen(path, "w");
    if (!s) { fprintf(stderr, "cannot open session file\n"); return 2; }
    fprintf(s, "Id=%d\nState=Active\nApp=%s\nTitle=%s\nServer=%s\nInitialProgram=%s\nUser=%s\nDomain=%s\nIcaFile=%s\nAzureAD=%d\nArgs=",
            id, app, title[0] ? title : app, address, program, getenv("USER") ? getenv("USER") : "user", "local", copy,
            !strcasecmp(logon, "AzureAD"));
    for (int i = 2; i < argc; i++) fprintf(s, "%s%s", i > 2 ? " " : "", argv[i]);
    fprintf(s, "\n");
    fclose(s);
    char final[1100];
    snprintf(final, sizeof final, "%s/%d.session", dir, id);
    rename(path, final);
    printf("Session %d started for %s (%s)\n", id, title[0] ? title : app, copy);
    return 0;
}
