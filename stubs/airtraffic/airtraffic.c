/*
 * Stand-in for Apple's AirTrafficHost library (AirTrafficHost.dll, the iOS 5+ sync host) and the
 * part of CoreFoundation.dll that GarviVo's iTunesAPI calls (strings, numbers, data, mutable
 * dictionaries and arrays). It is not Apple's code and talks to no device.
 *
 * A connection answers the sync handshake in order, one queued message per step:
 *   host info        -> SyncAllowed
 *   sync request     -> ReadyForSync (Params: DataclassAnchors, DeviceInfo.Grappa), or SyncFailed
 *                       when the device is locked with a passcode (PasswordProtected in its lockdown.plist)
 *   metadata done    -> AssetManifest (Params.AssetManifest.<dataclass>: the assets sent)
 *   every asset done -> SyncFinished (right after AssetManifest when it lists none)
 *   device gone      -> ConnectionInvalid (once, when its folder has left the devices folder)
 * The assets sent are the "insert_track" pids of the sync plist the host wrote for the new anchor,
 * read as XML from <MOBILEDEVICE_STANDIN_ROOT>/<device id>/afc/iTunes_Control/Sync/Media/; for the
 * Photo dataclass they are the photos that the binary afc/Photos/Sync/PhotoLibrary.plist names (the
 * uuid of each entry of its "updates" that is not an album).
 * Like a device, it keeps in its folder (<root>/<device id>/) what the host sent: "anchors" holds
 * the last anchor of each dataclass, so a later connection goes on from that revision (the sync
 * plists stay), and "airtraffic.log" has one line for each thing the host told it: its host info,
 * each operation of a sync plist (name and pid: inserts, removals, playlist changes), each asset
 * completed or refused, a failed sync.
 * Messages are dictionaries {Command, Params}. Every handle is a small number from one table, never
 * a heap address, because the program keeps them in 32-bit ints. Plain C.
 */
#include <stdio.h>
#include <stdarg.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <pthread.h>
#include <sys/stat.h>

/* Mono loads native libraries RTLD_GLOBAL, and the mobile-device stand-in exports CFString/CFData/CFRelease
 * too: this library's own calls bind to its own functions, as inside a Windows DLL. */
#pragma GCC visibility push(protected)

enum { T_FREE, T_STRING, T_NUMBER, T_BOOL, T_DATA, T_DICT, T_ARRAY, T_CONN };

typedef struct {
    int type;
    char *s;             /* string text; connection: device id */
    unsigned char *b;    /* data bytes */
    long len;            /* data length, number value, bool value */
    uint32_t *items;     /* dict: key,value pairs; array: values; connection: queued messages */
    int n;
    uint32_t anchors;    /* connection: dictionary of the device's anchors */
    int pending;         /* connection: assets still expected */
    int gone;            /* connection: ConnectionInvalid was posted */
} obj;

#define HBASE 0x20000u
#define HSTEP 16u
#define MAXOBJ 65536
static obj table[MAXOBJ] = { [1] = { T_BOOL, 0, 0, 1 }, [2] = { T_BOOL, 0, 0, 0 } };
static int nobj = 3;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* kCFBooleanTrue/False are table entries 1 and 2; the callbacks are only passed back to us */
void *kCFBooleanTrue = (void *)(uintptr_t)(HBASE + 1 * HSTEP);
void *kCFBooleanFalse = (void *)(uintptr_t)(HBASE + 2 * HSTEP);
char kCFTypeDictionaryKeyCallBacks[48], kCFTypeDictionaryValueCallBacks[48], kCFTypeArrayCallBacks[48];

#define H(x) ((void *)(uintptr_t)(x))

static uint32_t hnew(int type)
{
    int i;
    pthread_mutex_lock(&lock);
    for (i = 3; i < nobj && table[i].type != T_FREE; i++) ;
    if (i == MAXOBJ) { pthread_mutex_unlock(&lock); return 0; }
    if (i == nobj) nobj++;
    memset(&table[i], 0, sizeof(obj));
    table[i].type = type;
    pthread_mutex_unlock(&lock);
    return HBASE + (uint32_t)i * HSTEP;
}

/* only the low 32 bits of a handle count: the program passes ints */
static obj *get(const void *h, int type)
{
    uint32_t v = (uint32_t)(uintptr_t)h, i;
    if (v < HBASE || (v - HBASE) % HSTEP) return NULL;
    i = (v - HBASE) / HSTEP;
    return i < MAXOBJ && table[i].type != T_FREE && (!type || table[i].type == type) ? &table[i] : NULL;
}

static void add_item(obj *o, uint32_t h)
{
    pthread_mutex_lock(&lock);
    o->items = realloc(o->items, (o->n + 1) * sizeof(uint32_t));
    o->items[o->n++] = h;
    pthread_mutex_unlock(&lock);
}

/* ---- CoreFoundation ---- */

void CFRelease(void *h)
{
    obj *o = get(h, 0);
    if (!o || o == &table[1] || o == &table[2]) return;
    free(o->s); free(o->b); free(o->items);
    o->type = T_FREE;
}

void *CFStringCreateWithCString(void *alloc, const char *s, unsigned enc)
{
    uint32_t h;
    if (!s || !(h = hnew(T_STRING))) return NULL;
    get(H(h), 0)->s = strdup(s);
    return H(h);
}

long CFStringGetLength(void *h)
{
    obj *o = get(h, T_STRING);
    long n = 0;
    unsigned char *p;
    if (!o) return 0;
    for (p = (unsigned char *)o->s; *p; p++)
        if ((*p & 0xC0) != 0x80) n += *p >= 0xF0 ? 2 : 1;
    return n;
}

int CFStringGetCString(void *h, char *buf, int size, unsigned enc)
{
    obj *o = get(h, T_STRING);
    if (!o || (long)strlen(o->s) >= size) return 0;
    strcpy(buf, o->s);
    return 1;
}

void *CFNumberCreate(void *alloc, int type, const void *value)
{
    uint32_t h = hnew(T_NUMBER);
    /* kCFNumberSInt8/16/32/64 = 1..4, then float types; ints are what the program sends */
    long v = type == 1 ? *(const int8_t *)value : type == 2 ? *(const int16_t *)value :
             type == 4 ? (long)*(const int64_t *)value : *(const int32_t *)value;
    if (h) get(H(h), 0)->len = v;
    return H(h);
}

void *CFDataCreate(void *alloc, const unsigned char *bytes, long len)
{
    uint32_t h = hnew(T_DATA);
    obj *o = get(H(h), 0);
    if (!o) return NULL;
    o->b = malloc(len + 1);
    memcpy(o->b, bytes, len);
    o->len = len;
    return H(h);
}

const unsigned char *CFDataGetBytePtr(void *h) { obj *o = get(h, T_DATA); return o ? o->b : NULL; }

void *CFDictionaryCreateMutable(void *alloc, long capacity, const void *keyCallBacks, const void *valueCallBacks)
{
    return H(hnew(T_DICT));
}

void *CFArrayCreateMutable(void *alloc, long capacity, const void *callBacks) { return H(hnew(T_ARRAY)); }

/* keys compare by their text, as CFEqual does for strings */
static int find_text(obj *d, const char *key)
{
    obj *o;
    int i;
    for (i = 0; d && key && i + 1 < d->n; i += 2)
        if ((o = get(H(d->items[i]), T_STRING)) && !strcmp(o->s, key)) return i;
    return -1;
}

static int dict_find(obj *d, const void *key)
{
    obj *k = get(key, T_STRING);
    return k ? find_text(d, k->s) : -1;
}

static void *value_of(void *dict, const char *key)
{
    obj *d = get(dict, T_DICT);
    int i = find_text(d, key);
    return i < 0 ? NULL : H(d->items[i + 1]);
}

void *CFDictionaryGetValue(void *dict, const void *key)
{
    obj *d = get(dict, T_DICT);
    int i = dict_find(d, key);
    return i < 0 ? NULL : H(d->items[i + 1]);
}

int CFDictionaryContainsKey(void *dict, const void *key) { return dict_find(get(dict, T_DICT), key) >= 0; }

void CFDictionarySetValue(void *dict, const void *key, const void *value)
{
    obj *d = get(dict, T_DICT);
    int i = dict_find(d, key);
    if (!d) return;
    if (i >= 0) { d->items[i + 1] = (uint32_t)(uintptr_t)value; return; }
    add_item(d, (uint32_t)(uintptr_t)key);
    add_item(d, (uint32_t)(uintptr_t)value);
}

void CFDictionaryAddValue(void *dict, const void *key, const void *value)
{
    if (!CFDictionaryContainsKey(dict, key)) CFDictionarySetValue(dict, key, value);
}

void CFArrayAppendValue(void *array, const void *value)
{
    obj *a = get(array, T_ARRAY);
    if (a) add_item(a, (uint32_t)(uintptr_t)value);
}

long CFArrayGetCount(void *array) { obj *a = get(array, T_ARRAY); return a ? a->n : 0; }

void *CFArrayGetValueAtIndex(void *array, int i)
{
    obj *a = get(array, T_ARRAY);
    return a && i >= 0 && i < a->n ? H(a->items[i]) : NULL;
}

/* ---- the sync host ---- */

static void *str(const char *s) { return CFStringCreateWithCString(NULL, s, 0); }

static void *message(const char *command, void *params)
{
    void *m = CFDictionaryCreateMutable(NULL, 0, NULL, NULL);
    CFDictionarySetValue(m, str("Command"), str(command));
    CFDictionarySetValue(m, str("Params"), params ? params : CFDictionaryCreateMutable(NULL, 0, NULL, NULL));
    return m;
}

static void post(obj *c, void *msg) { add_item(c, (uint32_t)(uintptr_t)msg); }

/* <root>/<device id>/<name> */
static void device_file(char *path, size_t size, obj *c, const char *name)
{
    const char *root = getenv("MOBILEDEVICE_STANDIN_ROOT");
    snprintf(path, size, "%s/%s/%s", root ? root : ".", c->s, name);
}

/* one line of the device's record of what the host sent */
static void keep(obj *c, const char *format, ...)
{
    char path[4096];
    va_list args;
    FILE *f;
    device_file(path, sizeof path, c, "airtraffic.log");
    if (!(f = fopen(path, "a"))) return;
    va_start(args, format);
    vfprintf(f, format, args);
    va_end(args);
    fputc('\n', f);
    fclose(f);
}

static const char *text_of(void *h) { obj *o = get(h, T_STRING); return o ? o->s : ""; }

static void load_anchors(obj *c)
{
    char path[4096], name[256], value[64];
    FILE *f;
    device_file(path, sizeof path, c, "anchors");
    if (!(f = fopen(path, "r"))) return;
    while (fscanf(f, "%255s %63s", name, value) == 2)
        CFDictionarySetValue(H(c->anchors), str(name), str(value));
    fclose(f);
}

static void save_anchors(obj *c)
{
    char path[4096];
    obj *a = get(H(c->anchors), T_DICT);
    FILE *f;
    int i;
    device_file(path, sizeof path, c, "anchors");
    if (!a || !(f = fopen(path, "w"))) return;
    for (i = 0; i + 1 < a->n; i += 2)
        fprintf(f, "%s %s\n", text_of(H(a->items[i])), text_of(H(a->items[i + 1])));
    fclose(f);
}

int ATHostConnectionCreateWithLibrary(void *libraryId, void *deviceId, int options)
{
    obj *id = get(deviceId, T_STRING);
    uint32_t h = hnew(T_CONN);
    obj *c = get(H(h), 0);
    if (!c) return 0;
    c->s = strdup(id ? id->s : "");
    c->anchors = (uint32_t)(uintptr_t)CFDictionaryCreateMutable(NULL, 0, NULL, NULL);
    load_anchors(c);
    return (int)h;
}

int ATHostConnectionRetain(int conn) { return get(H(conn), T_CONN) ? 0 : 1; }
int ATHostConnectionSendPowerAssertion(int conn, void *value) { return get(H(conn), T_CONN) ? 0 : 1; }

int ATHostConnectionSendHostInfo(int conn, void *info)
{
    obj *c = get(H(conn), T_CONN);
    if (!c || !get(info, T_DICT)) return 1;
    keep(c, "HostInfo LibraryID=%s SyncHostName=%s Version=%s", text_of(value_of(info, "LibraryID")),
         text_of(value_of(info, "SyncHostName")), text_of(value_of(info, "Version")));
    post(c, message("SyncAllowed", NULL));
    return 0;
}

/* PasswordProtected is true in the device's lockdown values */
static int locked(obj *c)
{
    char path[4096], text[65536], *p;
    size_t len;
    FILE *f;
    device_file(path, sizeof path, c, "lockdown.plist");
    if (!(f = fopen(path, "rb"))) return 0;
    len = fread(text, 1, sizeof text - 1, f);
    fclose(f);
    text[len] = 0;
    if (!(p = strstr(text, "<key>PasswordProtected</key>"))) return 0;
    for (p += 28; *p == ' ' || *p == '\t' || *p == '\r' || *p == '\n'; p++) ;
    return !strncmp(p, "<true/>", 7);
}

/* The device answers with its anchor for each dataclass asked for and a Grappa nonce; a locked
 * device refuses to sync. */
int ATHostConnectionSendSyncRequest(int conn, void *dataclasses, void *anchors, void *hostInfo)
{
    obj *c = get(H(conn), T_CONN);
    void *params, *mine, *info;
    unsigned char grappa[83];
    long i, n = CFArrayGetCount(dataclasses);
    if (!c || n == 0) return 1;
    if (locked(c)) {
        post(c, message("SyncFailed", NULL));
        return 0;
    }
    mine = CFDictionaryCreateMutable(NULL, 0, NULL, NULL);
    for (i = 0; i < n; i++) {
        void *name = CFArrayGetValueAtIndex(dataclasses, i), *a = CFDictionaryGetValue(H(c->anchors), name);
        CFDictionarySetValue(mine, name, a ? a : str("0"));
    }
    for (i = 0; i < 83; i++) grappa[i] = (unsigned char)rand();
    info = CFDictionaryCreateMutable(NULL, 0, NULL, NULL);
    CFDictionarySetValue(info, str("Grappa"), CFDataCreate(NULL, grappa, sizeof grappa));
    params = CFDictionaryCreateMutable(NULL, 0, NULL, NULL);
    CFDictionarySetValue(params, str("DataclassAnchors"), mine);
    CFDictionarySetValue(params, str("DeviceInfo"), info);
    post(c, message("ReadyForSync", params));
    return 0;
}

/* The operations of the host's XML sync plist for this anchor are kept; the pids of its
 * insert_track operations are the assets asked for. */
static void *assets_of(obj *c, const char *anchor)
{
    void *list = CFArrayCreateMutable(NULL, 0, NULL);
    char path[4096], name[64], *text, *p, *next, *q;
    FILE *f;
    long len;
    snprintf(name, sizeof name, "afc/iTunes_Control/Sync/Media/Sync_%08ld.plist", strtol(anchor, NULL, 10));
    device_file(path, sizeof path, c, name);
    if (!(f = fopen(path, "rb"))) return list;
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    rewind(f);
    text = calloc(len + 1, 1);
    len = (long)fread(text, 1, len, f);
    fclose(f);
    for (p = strstr(text, "<key>operation</key>"); p; p = next) {
        char op[64] = "", id[32] = "";
        next = strstr(p + 1, "<key>operation</key>");
        if ((q = strstr(p, "<string>")) != NULL) sscanf(q + 8, "%63[^<]", op);
        if ((q = strstr(p, "<key>pid</key>")) && (!next || q < next) && (q = strstr(q, "<integer>")) != NULL)
            snprintf(id, sizeof id, "%lld", strtoll(q + 9, NULL, 10));
        keep(c, "%s %s", op, id);
        if (!strcmp(op, "insert_track") && *id) {
            void *asset = CFDictionaryCreateMutable(NULL, 0, NULL, NULL);
            CFDictionarySetValue(asset, str("AssetID"), str(id));
            CFArrayAppendValue(list, asset);
        }
    }
    free(text);
    return list;
}

/* ---- the binary plist (bplist00) PhotoSync writes, read as far as its photo list needs ---- */

typedef struct { const unsigned char *b; long len; int refsize; long count; long *offsets; } bplist;

static uint64_t be(const unsigned char *p, int n)
{
    uint64_t v = 0;
    while (n-- > 0) v = v << 8 | *p++;
    return v;
}

/* where the contents of object i start; its type, and its length or number of entries */
static const unsigned char *bp_object(bplist *bp, uint64_t i, int *type, long *n)
{
    const unsigned char *p;
    if (i >= (uint64_t)bp->count || bp->offsets[i] < 8 || bp->offsets[i] >= bp->len - 32) return NULL;
    p = bp->b + bp->offsets[i];
    *type = p[0] >> 4;
    *n = p[0] & 15;
    p++;
    if (*n == 15 && *type >= 4) {
        int size = 1 << (p[0] & 15);
        *n = (long)be(p + 1, size);
        p += 1 + size;
    }
    return p + *n * (*type == 6 ? 2 : *type == 13 ? 2 * bp->refsize : *type == 10 ? bp->refsize : 1) <= bp->b + bp->len ? p : NULL;
}

/* object i as text: an ASCII or UTF-16 string (other characters become '?') */
static void bp_text(bplist *bp, uint64_t i, char *out, int size)
{
    int type, k;
    long n;
    const unsigned char *p = bp_object(bp, i, &type, &n);
    for (k = 0; p && (type == 5 || type == 6) && k < n && k < size - 1; k++)
        out[k] = type == 5 ? p[k] : p[2 * k] ? '?' : p[2 * k + 1];
    out[k] = 0;
}

/* the value of key in dictionary i, or an index past the end */
static uint64_t bp_get(bplist *bp, uint64_t i, const char *key)
{
    int type;
    long n, k;
    char name[256];
    const unsigned char *p = bp_object(bp, i, &type, &n);
    for (k = 0; p && type == 13 && k < n; k++) {
        bp_text(bp, be(p + k * bp->refsize, bp->refsize), name, sizeof name);
        if (!strcmp(name, key)) return be(p + (n + k) * bp->refsize, bp->refsize);
    }
    return (uint64_t)-1;
}

static void *photos_of(obj *c)
{
    void *list = CFArrayCreateMutable(NULL, 0, NULL);
    char path[4096], kind[64], id[128];
    unsigned char *data;
    const unsigned char *t, *p;
    bplist bp;
    long i, n;
    int type, offsize;
    uint64_t table, item;
    FILE *f;
    device_file(path, sizeof path, c, "afc/Photos/Sync/PhotoLibrary.plist");
    if (!(f = fopen(path, "rb"))) return list;
    fseek(f, 0, SEEK_END);
    bp.len = ftell(f);
    rewind(f);
    data = malloc(bp.len + 1);
    bp.len = (long)fread(data, 1, bp.len, f);
    fclose(f);
    bp.b = data;
    bp.offsets = NULL;
    t = data + bp.len - 32;
    if (bp.len > 40 && !memcmp(data, "bplist00", 8)) {
        offsize = t[6];
        bp.refsize = t[7];
        bp.count = (long)be(t + 8, 8);
        table = be(t + 24, 8);
        if (bp.count > 0 && table + (uint64_t)bp.count * offsize <= (uint64_t)bp.len) {
            bp.offsets = malloc(bp.count * sizeof(long));
            for (i = 0; i < bp.count; i++) bp.offsets[i] = (long)be(data + table + i * offsize, offsize);
            p = bp_object(&bp, bp_get(&bp, be(t + 16, 8), "updates"), &type, &n);
            for (i = 0; p && type == 10 && i < n; i++) {
                item = be(p + i * bp.refsize, bp.refsize);
                bp_text(&bp, bp_get(&bp, item, "itemType"), kind, sizeof kind);
                bp_text(&bp, bp_get(&bp, item, "uuid"), id, sizeof id);
                if (strcmp(kind, "Album") && *id) {
                    void *asset = CFDictionaryCreateMutable(NULL, 0, NULL, NULL);
                    CFDictionarySetValue(asset, str("AssetID"), str(id));
                    CFArrayAppendValue(list, asset);
                }
            }
        }
    }
    free(bp.offsets);
    free(data);
    return list;
}

/* The device keeps the host's new anchors and asks for the assets of the new revision. */
int ATHostConnectionSendMetadataSyncFinished(int conn, void *syncTypes, void *anchors)
{
    obj *c = get(H(conn), T_CONN), *a = get(anchors, T_DICT), *k;
    void *params, *manifest;
    int i, count = 0;
    if (!c || !a) return 1;
    manifest = CFDictionaryCreateMutable(NULL, 0, NULL, NULL);
    for (i = 0; i + 1 < a->n; i += 2) {
        obj *v = get(H(a->items[i + 1]), T_STRING);
        void *list;
        if (!(k = get(H(a->items[i]), T_STRING)) || !v) continue;
        CFDictionarySetValue(H(c->anchors), H(a->items[i]), H(a->items[i + 1]));
        list = !strcmp(k->s, "Media") ? assets_of(c, v->s) : !strcmp(k->s, "Photo") ? photos_of(c) : CFArrayCreateMutable(NULL, 0, NULL);
        count += (int)CFArrayGetCount(list);
        CFDictionarySetValue(manifest, H(a->items[i]), list);
    }
    params = CFDictionaryCreateMutable(NULL, 0, NULL, NULL);
    CFDictionarySetValue(params, str("AssetManifest"), manifest);
    save_anchors(c);
    c->pending = count;
    post(c, message("AssetManifest", params));
    if (count == 0) post(c, message("SyncFinished", NULL));
    return 0;
}

static int asset_done(int conn)
{
    obj *c = get(H(conn), T_CONN);
    if (!c) return 1;
    if (c->pending > 0 && --c->pending == 0) post(c, message("SyncFinished", NULL));
    return 0;
}

int ATHostConnectionSendAssetCompleted(int conn, void *assetId, void *dataclass, void *path)
{
    obj *c = get(H(conn), T_CONN);
    if (c) keep(c, "AssetCompleted %s %s %s", text_of(dataclass), text_of(assetId), text_of(path));
    return asset_done(conn);
}

int ATHostConnectionSendFileError(int conn, void *assetId, void *dataclass, int error)
{
    obj *c = get(H(conn), T_CONN);
    if (c) keep(c, "FileError %s %s %d", text_of(dataclass), text_of(assetId), error);
    return asset_done(conn);
}

/* the host gave up: nothing more is expected of this sync */
int ATHostConnectionSendSyncFailed(int conn, int error)
{
    obj *c = get(H(conn), T_CONN);
    if (c) {
        c->pending = 0;
        keep(c, "SyncFailed %d", error);
    }
    return c ? 0 : 1;
}

/* the next queued message, or 0 when there is none */
int ATHostConnectionReadMessage(int conn)
{
    obj *c = get(H(conn), T_CONN);
    uint32_t m = 0;
    char path[4096];
    struct stat st;
    const char *root = getenv("MOBILEDEVICE_STANDIN_ROOT");
    snprintf(path, sizeof path, "%s/%s", root ? root : ".", c ? c->s : "");
    if (c && !c->gone && stat(path, &st) != 0) {
        c->gone = 1;
        post(c, message("ConnectionInvalid", NULL));
    }
    pthread_mutex_lock(&lock);
    if (c && c->n > 0) {
        m = c->items[0];
        memmove(c->items, c->items + 1, --c->n * sizeof(uint32_t));
    }
    pthread_mutex_unlock(&lock);
    return (int)m;
}

void *ATCFMessageGetName(int msg) { return value_of(H(msg), "Command"); }
void *ATCFMessageGetParam(int msg, void *key) { return CFDictionaryGetValue(value_of(H(msg), "Params"), key); }

void ATHostConnectionInvalidate(int conn)
{
    obj *c = get(H(conn), T_CONN);
    if (c) c->n = 0;
}

void ATHostConnectionRelease(int conn) { CFRelease(H(conn)); }
