/*
 * Stand-in for LetsGoogleAnalytics.dll, the vendor's native analytics library that
 * NorviLio/src/PelvaNia/GA4Analytics/GA4AnalyticsDll.cs imports. A plain stand-in: it sends nothing.
 * Each GA4_* call answers {"success":true,"Description":"..."} naming what it received and passes
 * the same line to the logger callback given to GA4_InitGA4 (level 4, info); GA4_CrashIt only logs
 * its line. The API secret is never repeated. The build compiles it with gcc into
 * a file named LetsGoogleAnalytics.dll. Strings are GoString {p, n} by value; a returned one is
 * malloc'd and given back through Free_nstring.
 */
#define _GNU_SOURCE
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { const char *p; int32_t n; } GoString;

static void (*on_log)(int, GoString);

/* The managed side never frees what StrToNstr gives and passes it to its next call: each thread
   keeps its last 16. */
static __thread char *ring[16];
static __thread unsigned ring_i;

GoString StrToNstr(const char *s)
{
    char **slot = &ring[ring_i++ % 16];
    free(*slot);
    *slot = strdup(s ? s : "");
    return (GoString){*slot, (int32_t)strlen(*slot)};
}

void Free_nstring(GoString s) { free((void *)s.p); }

/* Logs what a call received and answers it. */
static GoString answer(const char *fmt, ...)
{
    char *line = NULL, *out = NULL;
    size_t n = 0;
    va_list ap;
    va_start(ap, fmt);
    if (vasprintf(&line, fmt, ap) < 0) line = strdup("");
    va_end(ap);
    if (on_log) on_log(4, (GoString){line, (int32_t)strlen(line)});
    FILE *f = open_memstream(&out, &n);
    fputs("{\"success\":true,\"Description\":\"", f);
    for (const char *s = line; *s; s++)
        if (*s == '"' || *s == '\\') fprintf(f, "\\%c", *s);
        else if ((unsigned char)*s < 0x20) fprintf(f, "\\u%04x", *s);
        else fputc(*s, f);
    fputs("\"}", f);
    fclose(f);
    free(line);
    return (GoString){out, (int32_t)n};
}

/* The value of "key" in the flat config JSON: a string's text or a number's. */
static char *field(GoString json, const char *key)
{
    char pattern[64], *text = strndup(json.p, json.n), *p, *end;
    snprintf(pattern, sizeof pattern, "\"%s\"", key);
    p = strstr(text, pattern);
    p = p ? p + strlen(pattern) + strspn(p + strlen(pattern), " :\t\r\n") : text + strlen(text);
    if (*p == '"') p++;
    end = p + strcspn(p, "\",}");
    char *v = strndup(p, end - p);
    free(text);
    return v;
}

GoString GA4_InitGA4(GoString config, void *logger, void *crash)
{
    on_log = logger;
    char *id = field(config, "measurementId"), *level = field(config, "logLevel");
    GoString r = answer("GA4 InitGA4 measurementId=%s logLevel=%s", id, level);
    free(id);
    free(level);
    return r;
}

GoString GA4_TraceEvent(GoString name, GoString params)
{
    return answer("GA4 TraceEvent %.*s %.*s", name.n, name.p, params.n, params.p);
}

GoString GA4_UserIdSet(GoString userId) { return answer("GA4 UserIdSet %.*s", userId.n, userId.p); }
GoString GA4_DebugModeSet(int debugMode) { return answer("GA4 DebugModeSet %d", debugMode); }
GoString GA4_LogLevelSet(int logLevel) { return answer("GA4 LogLevelSet %d", logLevel); }
GoString GA4_HandlerEvent(GoString eventName) { return answer("GA4 HandlerEvent %.*s", eventName.n, eventName.p); }

GoString GA4_ConsentSet(int adUserData, int adPersonalization)
{
    return answer("GA4 ConsentSet adUserData=%d adPersonalization=%d", adUserData, adPersonalization);
}

GoString GA4_UserPropertySet(GoString key, GoString value)
{
    return answer("GA4 UserPropertySet %.*s=%.*s", key.n, key.p, value.n, value.p);
}

void GA4_CrashIt(int type) { Free_nstring(answer("GA4 CrashIt %d", type)); }
