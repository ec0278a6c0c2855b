/*
 * Stand-in for libwin.dll, the vendor's native SDK (tunnel device and API agent) that
 * NorviLio/src/Helpers/DLLInterface.cs imports. A plain stand-in: it makes no tunnel and
 * reaches no server. Written from DLLInterface's imports and what its callers read; the build
 * compiles it with gcc into a file named libwin.dll, which Mono loads from beside the assembly.
 *
 * Strings are GoString {p, n}, by value. StrToNstr copies a NUL-terminated buffer; a string this
 * library returns is malloc'd and given back through Free; strings handed to callbacks stay its own.
 *
 * Kept in files beside this library (its folder found with dladdr), so they survive a restart:
 * libwin.storage.json (the app's cache), libwin.nodes.json (the node list), libwin.dns (DNS policy).
 *
 * API: CallAPI(request, refnum) reads "method" and "path" from {"classify","method","path","body"}.
 * Replies are set only by the test-only export StubAPI_SetReply("METHOD /path", code, body). Rule: a
 * request matches when its method (any case) and its whole path (query included) equal the key's;
 * a reply stays until set again, and code 0 removes it. A request that matches none completes as an
 * unreachable server does: code 0, empty body, error "network". Each call completes on its own
 * thread: IsDone turns 1, then async(refnum, code). A reply's only header is
 * Content-Type: application/json.
 *
 * Tunnel: OpenVPN/UpdateConfig read the node from the config's "node" ("00" = auto); a config with
 * none returns 1 (invalid config). A named node is available when its country is in the kept node
 * list; auto takes the list's first, and with no list kept still connects (remote country and ip
 * empty), as the SDK picks a node itself. Operations run on their own thread, one at a time in call
 * order (the blocking CloseVPNSync waits for its turn). Open: state connecting<-disconnected,
 * dealSucceed("OK", {"status":"connected","location":{"country":"","ip":""},"remote":{"country","ip"
 * of the node}}), state connected<-connecting. An unavailable node: connecting, dealFailed("failed",
 * {"errno":103,...}), back. UpdateConfig while connected goes the same way from connected, else does
 * nothing. Close: disconnecting<-connected, disconnected<-disconnecting.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { const char *p; int32_t n; } GoString;
typedef void (*str2_cb)(GoString, GoString);

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static void (*on_async)(int, int);
static str2_cb on_failed, on_succeed, on_state;

/* ---- strings ---- */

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

void Free(GoString s) { free((void *)s.p); }

static GoString own(char *s) { return (GoString){s, (int32_t)strlen(s)}; }
static GoString gs(const char *s) { return (GoString){s, (int32_t)strlen(s)}; }

static char *dup(GoString s)
{
    char *d = malloc(s.n + 1);
    memcpy(d, s.p, s.n);
    d[s.n] = 0;
    return d;
}

static void putq(FILE *f, const char *s) /* a JSON string */
{
    fputc('"', f);
    for (; *s; s++)
        if (*s == '"' || *s == '\\') fprintf(f, "\\%c", *s);
        else if ((unsigned char)*s < 0x20) fprintf(f, "\\u%04x", *s);
        else fputc(*s, f);
    fputc('"', f);
}

/* ---- just enough JSON reading for the members this library looks at ---- */

static const char *ws(const char *p) { while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n') p++; return p; }

static const char *str_end(const char *p) /* p at '"' */
{
    for (p++; *p && *p != '"'; p++)
        if (*p == '\\' && p[1]) p++;
    return *p ? p + 1 : p;
}

static const char *value_end(const char *p)
{
    int depth = 0;
    if (*p == '"') return str_end(p);
    if (*p != '{' && *p != '[') { while (*p && *p != ',' && *p != '}' && *p != ']') p++; return p; }
    for (; *p; p++) {
        if (*p == '"') p = str_end(p) - 1;
        else if (*p == '{' || *p == '[') depth++;
        else if ((*p == '}' || *p == ']') && --depth == 0) return p + 1;
    }
    return p;
}

/* The value of obj's own member key (not a nested object's), or NULL. */
static const char *member(const char *obj, const char *key)
{
    const char *p = ws(obj ? obj : "");
    size_t k = strlen(key);
    if (*p != '{') return NULL;
    for (p = ws(p + 1); *p == '"'; p = ws(p + 1)) {
        const char *name = p + 1;
        int hit;
        p = str_end(p);
        hit = (size_t)(p - 1 - name) == k && !strncmp(name, key, k);
        p = ws(p);
        if (*p != ':') return NULL;
        p = ws(p + 1);
        if (hit) return p;
        p = ws(value_end(p));
        if (*p != ',') return NULL;
    }
    return NULL;
}

/* A string value, unescaped (\uXXXX kept as is); "" for anything else. Caller frees. */
static char *str_at(const char *v)
{
    char *out, *o;
    if (!v || *v != '"') return strdup("");
    out = o = malloc(str_end(v) - v);
    for (v++; *v && *v != '"'; v++) {
        if (*v == '\\' && v[1]) {
            v++;
            *o++ = *v == 'n' ? '\n' : *v == 't' ? '\t' : *v == 'u' ? (v--, '\\') : *v;
        } else *o++ = *v;
    }
    *o = 0;
    return out;
}

/* ---- files beside the library ---- */

static char *path_of(const char *name)
{
    Dl_info info;
    const char *lib = dladdr((void *)path_of, &info) && info.dli_fname ? info.dli_fname : "./x";
    const char *slash = strrchr(lib, '/');
    char *path;
    if (!slash) { lib = "./x"; slash = lib + 1; }
    if (asprintf(&path, "%.*s/%s", (int)(slash - lib), lib, name) < 0) return NULL;
    return path;
}

static char *load(const char *name) /* the file's text, or "" */
{
    char *path = path_of(name), *text = NULL;
    size_t n = 0;
    FILE *f = path ? fopen(path, "rb") : NULL;
    free(path);
    if (!f) return strdup("");
    FILE *m = open_memstream(&text, &n);
    for (int c; (c = fgetc(f)) != EOF;) fputc(c, m);
    fclose(m);
    fclose(f);
    return text;
}

static void save(const char *name, const char *text, size_t n)
{
    char *path = path_of(name);
    FILE *f = path ? fopen(path, "wb") : NULL;
    free(path);
    if (!f) return;
    fwrite(text, 1, n, f);
    fclose(f);
}

/* ---- the app's cache, node list, DNS policy ---- */

void WinDLL_SetCSharpStorage(GoString content)
{
    pthread_mutex_lock(&mu);
    save("libwin.storage.json", content.p, content.n);
    pthread_mutex_unlock(&mu);
}

GoString WinDLL_GetCSharpStorage(void)
{
    pthread_mutex_lock(&mu);
    char *text = load("libwin.storage.json");
    pthread_mutex_unlock(&mu);
    return own(text);
}

void WinDLL_SetNodeCountryList(GoString nodeJson, int fromAPI)
{
    pthread_mutex_lock(&mu);
    save("libwin.nodes.json", nodeJson.p, nodeJson.n);
    pthread_mutex_unlock(&mu);
}

/* The kept list's item for country (any case; NULL = the first), or NULL. */
static const char *find_node(const char *nodes, const char *country)
{
    const char *p = member(nodes, "list");
    if (!p || *p != '[') return NULL;
    for (p = ws(p + 1); *p == '{'; p = ws(ws(value_end(p)) + 1)) {
        char *c = str_at(member(p, "country"));
        int hit = !country || !strcasecmp(c, country);
        free(c);
        if (hit) return p;
        if (*ws(value_end(p)) != ',') break;
    }
    return NULL;
}

GoString WinDLL_GetNodeCountryList(void)
{
    pthread_mutex_lock(&mu);
    char *nodes = load("libwin.nodes.json"), *text = NULL, *version;
    pthread_mutex_unlock(&mu);
    size_t n = 0;
    FILE *f = open_memstream(&text, &n);
    const char *p = member(nodes, "list");
    fputs("{\"country\":[", f);
    for (p = p && *p == '[' ? ws(p + 1) : ""; *p == '{';) {
        char *c = str_at(member(p, "country"));
        putq(f, c);
        free(c);
        p = ws(value_end(p));
        if (*p != ',') break;
        p = ws(p + 1);
        fputc(',', f);
    }
    fputs("],\"version\":", f);
    putq(f, version = str_at(member(nodes, "version")));
    fputc('}', f);
    fclose(f);
    free(version);
    free(nodes);
    return own(text);
}

int WinDLL_GetDNSPolicy(void)
{
    pthread_mutex_lock(&mu);
    char *text = load("libwin.dns");
    pthread_mutex_unlock(&mu);
    int policy = atoi(text);
    free(text);
    return policy;
}

void WinDLL_SetDNSPolicy(int policy)
{
    char text[16];
    pthread_mutex_lock(&mu);
    save("libwin.dns", text, snprintf(text, sizeof text, "%d", policy));
    pthread_mutex_unlock(&mu);
}

/* ---- init and the calls this stand-in only accepts ---- */

int WinDLL_LowlevelInit(GoString config) { return 0; }

int WinDLL_LibInit(GoString config, void *async, void *crash, void *dealFailed, void *dealSucceed,
                   void *stateChanged, void *nodeChanged, void *traffic, void *sdkEvent)
{
    on_async = async;
    on_failed = dealFailed;
    on_succeed = dealSucceed;
    on_state = stateChanged;
    return 0;
}

int WinDLL_WarmAPI(GoString config) { return 1; }
int WinDLL_GetGID(void) { return 0; }
int WinDLL_GetRID(void) { return 0; }
void WinDLL_HandleWinMessage(GoString classify) {}
void WinDLL_SetLogLevel(GoString level) {}
void WinDLL_WriteLog(GoString level, GoString content) {}
int WinDLL_UploadLog(GoString requestJson) { return 0; }
void WinDLL_APIAgentResetData(GoString classify) {}
char WinDLL_IsNetIPv6(void) { return 0; }
void WinDLL_InternalPProfAllocMemoryOnStack(void) {}
void WinDLL_InternalPProfFreeMemoryAllocOnStack(void) {}
void WinDLL_InternalPProfAllocMemoryOnHeap(int bytes) {}
void WinDLL_InternalPProfFreeMemoryAllocOnHeap(void) {}
void WinDLL_CrashIt(int type) {}

/* ---- API ---- */

typedef struct result { int refnum, code; char done; char *body, *error, *msg, *headers; struct result *next; } result;
typedef struct reply { char *key; int code; char *body; struct reply *next; } reply;
static result *results;
static reply *replies;

static reply **find_reply(const char *key)
{
    reply **r = &replies;
    const char *sp = strchr(key, ' ');
    size_t m = sp ? (size_t)(sp - key) : strlen(key);
    for (; *r; r = &(*r)->next)
        if (!strncasecmp((*r)->key, key, m) && (*r)->key[m] == ' ' && sp && !strcmp((*r)->key + m, sp)) break;
    return r;
}

void StubAPI_SetReply(GoString methodAndPath, int code, GoString body)
{
    char *key = dup(methodAndPath);
    pthread_mutex_lock(&mu);
    reply **r = find_reply(key), *old = *r;
    if (old) { *r = old->next; free(old->key); free(old->body); free(old); }
    if (code) {
        reply *n = malloc(sizeof *n);
        *n = (reply){strdup(key), code, dup(body), replies};
        replies = n;
    }
    pthread_mutex_unlock(&mu);
    free(key);
}

static result **find_result(int refnum)
{
    result **r = &results;
    while (*r && (*r)->refnum != refnum) r = &(*r)->next;
    return r;
}

static void *complete(void *arg)
{
    int refnum = (int)(intptr_t)arg, code = 0;
    pthread_mutex_lock(&mu);
    result *r = *find_result(refnum);
    if (r) { r->done = 1; code = r->code; }
    pthread_mutex_unlock(&mu);
    if (r && on_async) on_async(refnum, code);
    return NULL;
}

int WinDLL_CallAPI(GoString request, int refnum)
{
    char *req = dup(request), *method = str_at(member(req, "method")), *path = str_at(member(req, "path")), *key;
    result *r = calloc(1, sizeof *r);
    pthread_t t;
    if (asprintf(&key, "%s %s", method, path) < 0) key = NULL;
    pthread_mutex_lock(&mu);
    reply *rep = key ? *find_reply(key) : NULL;
    r->refnum = refnum;
    r->code = rep ? rep->code : 0;
    r->body = strdup(rep ? rep->body : "");
    r->error = strdup(rep ? "" : "network");
    r->msg = strdup(rep ? "" : "server unreachable");
    r->headers = strdup(rep ? "{\"Content-Type\":\"application/json\"}" : "{}");
    r->next = results;
    results = r;
    pthread_mutex_unlock(&mu);
    free(req); free(method); free(path); free(key);
    if (pthread_create(&t, NULL, complete, (void *)(intptr_t)refnum) == 0) pthread_detach(t);
    else complete((void *)(intptr_t)refnum);
    return 0;
}

void WinDLL_APIResult_Destroy(int refnum)
{
    pthread_mutex_lock(&mu);
    result **p = find_result(refnum), *r = *p;
    if (r) { *p = r->next; free(r->body); free(r->error); free(r->msg); free(r->headers); free(r); }
    pthread_mutex_unlock(&mu);
}

static GoString result_text(int refnum, size_t field)
{
    pthread_mutex_lock(&mu);
    result *r = *find_result(refnum);
    char *text = strdup(r ? *(char **)((char *)r + field) : "");
    pthread_mutex_unlock(&mu);
    return own(text);
}

GoString WinDLL_APIResult_GetBody(int refnum) { return result_text(refnum, offsetof(result, body)); }
GoString WinDLL_APIResult_GetError(int refnum) { return result_text(refnum, offsetof(result, error)); }
GoString WinDLL_APIResult_GetErrorMsg(int refnum) { return result_text(refnum, offsetof(result, msg)); }
GoString WinDLL_APIResult_GetAllHeaders(int refnum) { return result_text(refnum, offsetof(result, headers)); }

int WinDLL_APIResult_GetCode(int refnum)
{
    pthread_mutex_lock(&mu);
    result *r = *find_result(refnum);
    int code = r ? r->code : 0;
    pthread_mutex_unlock(&mu);
    return code;
}

char WinDLL_APIResult_IsDone(int refnum)
{
    pthread_mutex_lock(&mu);
    result *r = *find_result(refnum);
    char done = r && r->done;
    pthread_mutex_unlock(&mu);
    return done;
}

/* ---- tunnel ---- */

enum { OPEN, UPDATE, CLOSE };
typedef struct { int op; unsigned ticket; char *node; } job;
static pthread_cond_t turn_cv = PTHREAD_COND_INITIALIZER;
static unsigned tickets, serving;
static char state[16] = "disconnected", *linked; /* the connected node's country */

static void set_state(const char *now)
{
    char old[16];
    strcpy(old, state);
    strcpy(state, now);
    if (on_state) on_state(gs(now), gs(old));
}

static void connect_node(const char *node, const char *from)
{
    pthread_mutex_lock(&mu);
    char *nodes = load("libwin.nodes.json");
    pthread_mutex_unlock(&mu);
    const char *item = find_node(nodes, strcmp(node, "00") ? node : NULL);
    int ok = item || !strcmp(node, "00"); /* auto connects with no list kept, as the SDK picks a node itself */
    char *country = str_at(member(item, "country")), *ip = str_at(member(item, "ip")), *ext = NULL;
    size_t n = 0;
    FILE *f = open_memstream(&ext, &n);
    if (ok) {
        fputs("{\"status\":\"connected\",\"location\":{\"country\":\"\",\"ip\":\"\"},\"remote\":{\"country\":", f);
        putq(f, country);
        fputs(",\"ip\":", f);
        putq(f, ip);
        fputs("}}", f);
    } else {
        fputs("{\"errno\":103,\"message\":\"node unavailable\",\"name\":", f);
        putq(f, node);
        fputc('}', f);
    }
    fclose(f);
    set_state("connecting");
    if (ok) {
        pthread_mutex_lock(&mu);
        free(linked);
        linked = strdup(country);
        pthread_mutex_unlock(&mu);
        if (on_succeed) on_succeed(gs("OK"), gs(ext));
        set_state("connected");
    } else {
        if (on_failed) on_failed(gs("failed"), gs(ext));
        set_state(from);
    }
    free(country); free(ip); free(ext); free(nodes);
}

static void run(job *j)
{
    pthread_mutex_lock(&mu);
    while (serving != j->ticket) pthread_cond_wait(&turn_cv, &mu);
    pthread_mutex_unlock(&mu);
    if (j->op == OPEN && strcmp(state, "connected")) connect_node(j->node, "disconnected");
    else if (j->op != CLOSE && !strcmp(state, "connected")) connect_node(j->node, "connected");
    else if (j->op == CLOSE && strcmp(state, "disconnected")) {
        set_state("disconnecting");
        pthread_mutex_lock(&mu);
        free(linked);
        linked = NULL;
        pthread_mutex_unlock(&mu);
        set_state("disconnected");
    }
    pthread_mutex_lock(&mu);
    serving++;
    pthread_cond_broadcast(&turn_cv);
    pthread_mutex_unlock(&mu);
    free(j->node);
    free(j);
}

static void *run_thread(void *j) { run(j); return NULL; }

static int submit(int op, GoString config, int wait)
{
    char *cfg = op == CLOSE ? NULL : dup(config), *node = op == CLOSE ? strdup("") : str_at(member(cfg, "node"));
    pthread_t t;
    free(cfg);
    if (op != CLOSE && !*node) { free(node); return 1; }
    job *j = malloc(sizeof *j);
    pthread_mutex_lock(&mu);
    *j = (job){op, tickets++, node};
    pthread_mutex_unlock(&mu);
    if (wait || pthread_create(&t, NULL, run_thread, j) != 0) run(j);
    else pthread_detach(t);
    return 0;
}

int WinDLL_OpenVPN(GoString config) { return submit(OPEN, config, 0); }
int WinDLL_UpdateConfig(GoString config) { return submit(UPDATE, config, 0); }
void WinDLL_CloseVPN(void) { submit(CLOSE, (GoString){"", 0}, 0); }
void WinDLL_CloseVPNSync(void) { submit(CLOSE, (GoString){"", 0}, 1); }

GoString WinDLL_GetNodeCountry(void)
{
    pthread_mutex_lock(&mu);
    char *c = strdup(linked ? linked : "");
    pthread_mutex_unlock(&mu);
    return own(c);
}
