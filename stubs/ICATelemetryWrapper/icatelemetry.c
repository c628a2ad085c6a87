/*
 * Stand-in for the telemetry service behind ICATelemetryWrapper.dll (Linux build:
 * libICATelemetryWrapper.so, mapped by the dllmap in Obrotro.EngineUI.App.dll.config).
 * A context collects the properties of one event; attaching the sink opens the event log, the file
 * named by $ICATELEMETRY_SINK (default /tmp/ICATelemetry.jsonl); sending appends the event as
 * one JSON line {"domain":...,"type":...,"properties":{name:value,...}}.
 * Status codes as in TelemetryError (0 = success, 1 = failure). Strings are char* (UTF-8).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { SUCCESS = 0, FAILURE = 1 };

typedef struct property { char *name, *value; struct property *next; } property;
typedef struct { char *domain; char *sink; property *first, *last; } context;

static char *copy(const char *s) { return s ? strdup(s) : strdup(""); }

int WrapperTelemetryContextCreate(const char *domain, context **out)
{
    if (!out) return FAILURE;
    context *c = calloc(1, sizeof *c);
    if (!c) return FAILURE;
    c->domain = copy(domain);
    *out = c;
    return SUCCESS;
}

int WrapperTelemetryContextAttachSink(context *c)
{
    if (!c) return FAILURE;
    const char *path = getenv("ICATELEMETRY_SINK");
    if (!path || !*path) path = "/tmp/ICATelemetry.jsonl";
    FILE *f = fopen(path, "a");
    if (!f) return FAILURE;
    fclose(f);
    free(c->sink);
    c->sink = copy(path);
    return SUCCESS;
}

int WrapperTelemetryContextAddProperty(context *c, const char *name, const char *value)
{
    if (!c || !name) return FAILURE;
    property *p = calloc(1, sizeof *p);
    if (!p) return FAILURE;
    p->name = copy(name);
    p->value = copy(value);
    if (c->last) c->last->next = p; else c->first = p;
    c->last = p;
    return SUCCESS;
}

static void write_json(FILE *f, const char *s)
{
    fputc('"', f);
    for (; *s; s++) {
        unsigned char ch = (unsigned char)*s;
        if (ch == '"' || ch == '\\') fprintf(f, "\\%c", ch);
        else if (ch < 0x20) fprintf(f, "\\u%04x", ch);
        else fputc(ch, f);
    }
    fputc('"', f);
}

int WrapperTelemetryContextSend(context *c, const char *messageType)
{
    if (!c || !c->sink) return FAILURE;
    FILE *f = fopen(c->sink, "a");
    if (!f) return FAILURE;
    fputs("{\"domain\":", f); write_json(f, c->domain);
    fputs(",\"type\":", f); write_json(f, messageType ? messageType : "");
    fputs(",\"properties\":{", f);
    for (property *p = c->first; p; p = p->next) {
        write_json(f, p->name); fputc(':', f); write_json(f, p->value);
        if (p->next) fputc(',', f);
    }
    fputs("}}\n", f);
    fclose(f);
    return SUCCESS;
}

void WrapperTelemetryContextDestroy(context *c)
{
    if (!c) return;
    for (property *p = c->first, *n; p; p = n) { n = p->next; free(p->name); free(p->value); free(p); }
    free(c->domain);
    free(c->sink);
    free(c);
}
