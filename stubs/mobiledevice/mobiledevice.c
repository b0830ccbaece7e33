/*
 * Stand-in for Apple's mobile-device library (iTunesMobileDevice.dll) and the part of
 * CoreFoundation.dll that 002_IPhoneConnector calls. It is not Apple's code and talks to no device.
 *
 * Each subfolder of the folder named by the environment variable MOBILEDEVICE_STANDIN_ROOT is one
 * connected device, its name the device identifier (UDID):
 *   lockdown.plist  XML plist dict: the lockdown values of the default domain; a key naming a
 *                   domain (e.g. "com.apple.disk_usage") holds that domain's dict
 *   afc/            the media partition, served as "com.apple.afc"
 *   afc2/           optional root file system, served as "com.apple.afc2"
 *   apps.plist      the installed apps (bundle id -> Info.plist values), apps/<bundle id>/ their
 *                   containers; served by the installation proxy, house_arrest and springboard services
 *   relay/<source>/ the files the file relay hands out for that source, as cpio.gz
 *   records.plist   the mobilesync records (data class -> record id -> record)
 * Message services answer each property list the computer sends at once; Debian's 7z unpacks and
 * packs app archives. Any other service is refused. Subscribing to notifications reports every
 * folder present, then a poll thread reports folders that appear or disappear.
 *
 * The program keeps native handles in 32-bit ints, so every handle given out here (CF values,
 * devices, service connections, sockets, AFC connections) is a small number from one table, never
 * a heap address. Plain C, no architecture-specific code.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <dirent.h>
#include <errno.h>
#include <unistd.h>
#include <pthread.h>
#include <sys/stat.h>

enum { T_FREE, T_STRING, T_NUMBER, T_REAL, T_BOOL, T_DATA, T_DATE, T_DICT, T_ARRAY,
       T_DEVICE, T_CONN, T_AFC, T_DIR, T_INFO, T_FILE, T_NOTIFY };
enum { S_AFC, S_PROXY, S_HOUSE, S_SPRING, S_RELAY, S_SYNC };   /* services */

typedef struct { char *b; long n, cap; } buf;

typedef struct obj {
    int type, refs;
    char *s;              /* string text, number text, date text, device udid, connection root */
    unsigned char *b;     /* data bytes */
    long len;             /* data length; bool value; device gone flag */
    uint32_t *items;      /* dict: key,value pairs; array: values; dir: name offsets */
    int n;
    FILE *f;              /* open AFC file */
    uint32_t dev;         /* owning device / connection */
    uint32_t self;        /* own handle */
    int svc;              /* connection: the service */
    buf in, out;          /* connection: bytes from the computer not yet read, replies not yet received */
    long outpos;
} obj;

#define HBASE 0x10000u
#define HSTEP 16u
#define CHUNK 1024
static obj *chunks[1024];          /* never moved, so an obj pointer stays valid */
static int nobj, hint = 3;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* two fixed entries, so that the constants need no initialisation code */
void *kCFBooleanTrue = (void *)(uintptr_t)(HBASE + 1 * HSTEP);
void *kCFBooleanFalse = (void *)(uintptr_t)(HBASE + 2 * HSTEP);

static obj *slot(int i) { return &chunks[i / CHUNK][i % CHUNK]; }

static void ensure_table(void)
{
    if (nobj) return;
    chunks[0] = calloc(CHUNK, sizeof(obj));
    nobj = CHUNK;
    slot(0)->type = T_NUMBER; slot(0)->refs = 1 << 30;   /* never handed out */
    slot(1)->type = T_BOOL; slot(1)->len = 1; slot(1)->refs = 1 << 30;
    slot(2)->type = T_BOOL; slot(2)->len = 0; slot(2)->refs = 1 << 30;
}

static uint32_t hnew(int type)
{
    int i;
    pthread_mutex_lock(&lock);
    ensure_table();
    for (i = hint; i < nobj && slot(i)->type != T_FREE; i++) ;
    if (i == nobj) {
        chunks[nobj / CHUNK] = calloc(CHUNK, sizeof(obj));   /* 1M objects at most */
        nobj += CHUNK;
    }
    memset(slot(i), 0, sizeof(obj));
    slot(i)->type = type;
    slot(i)->refs = 1;
    slot(i)->self = HBASE + (uint32_t)i * HSTEP;
    hint = i + 1;
    pthread_mutex_unlock(&lock);
    return slot(i)->self;
}

/* Handles may arrive as 32-bit ints in 64-bit registers: only the low 32 bits count. */
static obj *get(const void *h)
{
    uint32_t v = (uint32_t)(uintptr_t)h;
    obj *o = NULL;
    if (v < HBASE || (v - HBASE) % HSTEP) return NULL;
    pthread_mutex_lock(&lock);
    ensure_table();
    if ((v - HBASE) / HSTEP < (uint32_t)nobj) o = slot((v - HBASE) / HSTEP);
    pthread_mutex_unlock(&lock);
    return o && o->type != T_FREE ? o : NULL;
}
#define H(x) ((void *)(uintptr_t)(x))
#define O(h) slot(((h) - HBASE) / HSTEP)

void CFRelease(void *h)
{
    obj *o = get(h);
    int i;
    if (!o || --o->refs > 0) return;
    if (o->type == T_DICT || o->type == T_ARRAY)
        for (i = 0; i < o->n; i++) CFRelease(H(o->items[i]));
    if (o->f) fclose(o->f);
    free(o->s); free(o->b); free(o->items); free(o->in.b); free(o->out.b);
    pthread_mutex_lock(&lock);
    o->type = T_FREE;
    if ((int)((o->self - HBASE) / HSTEP) < hint) hint = (o->self - HBASE) / HSTEP;
    pthread_mutex_unlock(&lock);
}

void *CFRetain(void *h) { obj *o = get(h); if (o) o->refs++; return h; }

static uint32_t mkstr(int type, const char *s, long n)
{
    uint32_t h = hnew(type);
    O(h)->s = malloc(n + 1);
    memcpy(O(h)->s, s, n);
    O(h)->s[n] = 0;
    return h;
}

static void add_item(obj *o, uint32_t h)
{
    o->items = realloc(o->items, (o->n + 1) * sizeof(uint32_t));
    o->items[o->n++] = h;
}

/* ---- CoreFoundation: strings and data ---- */

void *CFStringCreateWithCString(void *alloc, const char *s, unsigned enc)
{
    return s ? H(mkstr(T_STRING, s, strlen(s))) : NULL;
}

long CFStringGetLength(void *h)
{
    obj *o = get(h);
    long n = 0;
    unsigned char *p;
    if (!o || o->type != T_STRING) return 0;
    for (p = (unsigned char *)o->s; *p; p++)
        if ((*p & 0xC0) != 0x80) n += *p >= 0xF0 ? 2 : 1;
    return n;
}

int CFStringGetCString(void *h, char *buf, int size, unsigned enc)
{
    obj *o = get(h);
    if (!o || o->type != T_STRING || (long)strlen(o->s) >= size) return 0;
    strcpy(buf, o->s);
    return 1;
}

void *CFDataCreate(void *alloc, const unsigned char *bytes, int len)
{
    uint32_t h = hnew(T_DATA);
    O(h)->b = malloc(len + 1);
    memcpy(O(h)->b, bytes, len);
    O(h)->len = len;
    return H(h);
}

long CFDataGetLength(void *h) { obj *o = get(h); return o && o->type == T_DATA ? o->len : 0; }
const unsigned char *CFDataGetBytePtr(void *h) { obj *o = get(h); return o && o->type == T_DATA ? o->b : NULL; }

/* ---- XML property lists ---- */

typedef struct { const char *p, *end; } rd;

static void skip_misc(rd *r)
{
    for (;;) {
        while (r->p < r->end && strchr(" \t\r\n", *r->p)) r->p++;
        if (r->end - r->p > 1 && r->p[0] == '<' && (r->p[1] == '?' || r->p[1] == '!')) {
            const char *close = r->p[1] == '!' && r->end - r->p > 3 && r->p[2] == '-' ? "-->" : ">";
            const char *q = strstr(r->p, close);
            r->p = q ? q + strlen(close) : r->end;
        } else return;
    }
}

/* reads "<name ...>" or "<name/>"; returns 0 at a closing tag or the end */
static int open_tag(rd *r, char *name, int *empty)
{
    int i = 0;
    skip_misc(r);
    if (r->p >= r->end || *r->p != '<' || r->p[1] == '/') return 0;
    r->p++;
    while (r->p < r->end && !strchr(" />", *r->p) && i < 31) name[i++] = *r->p++;
    name[i] = 0;
    while (r->p < r->end && *r->p != '>') r->p++;
    *empty = r->p[-1] == '/';
    r->p++;
    return 1;
}

static void close_tag(rd *r)
{
    skip_misc(r);
    if (r->p < r->end && r->p[0] == '<' && r->p[1] == '/')
        while (r->p < r->end && *r->p++ != '>') ;
}

/* element text up to its closing tag, entities decoded, CDATA sections copied as they are */
static char *text(rd *r, long *n)
{
    const char *q = r->p, *cdata_end = NULL;
    char *out, *o;
    while (q < r->end && (*q != '<' || !strncmp(q, "<![CDATA[", 9))) {
        if (*q == '<' && (cdata_end = strstr(q, "]]>")) != NULL) q = cdata_end + 3;
        else q++;
    }
    out = o = malloc(q - r->p + 1);
    while (r->p < q) {
        const char *e;
        if (!strncmp(r->p, "<![CDATA[", 9) && (e = strstr(r->p, "]]>")) != NULL) {
            memcpy(o, r->p + 9, e - r->p - 9);
            o += e - r->p - 9;
            r->p = e + 3;
        } else if (*r->p == '&') {
            const char *semi = memchr(r->p, ';', q - r->p);
            unsigned long c = 0;
            if (!semi) { *o++ = *r->p++; continue; }
            if (!strncmp(r->p, "&lt;", 4)) c = '<';
            else if (!strncmp(r->p, "&gt;", 4)) c = '>';
            else if (!strncmp(r->p, "&amp;", 5)) c = '&';
            else if (!strncmp(r->p, "&quot;", 6)) c = '"';
            else if (!strncmp(r->p, "&apos;", 6)) c = '\'';
            else if (r->p[1] == '#') c = r->p[2] == 'x' ? strtoul(r->p + 3, NULL, 16) : strtoul(r->p + 2, NULL, 10);
            if (c < 0x80) *o++ = (char)c;
            else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 63); }
            else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
            else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 63); *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
            r->p = semi + 1;
        } else *o++ = *r->p++;
    }
    *o = 0;
    *n = o - out;
    return out;
}

static const char b64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

static uint32_t parse_value(rd *r);

static uint32_t parse_element(rd *r, const char *name, int empty)
{
    uint32_t h = 0, child;
    long n = 0;
    char *t;
    if (!strcmp(name, "true") || !strcmp(name, "false")) {
        h = name[0] == 't' ? 1 : 2;
        if (!empty) close_tag(r);
        return HBASE + h * HSTEP;
    }
    if (!strcmp(name, "dict") || !strcmp(name, "array")) {
        h = hnew(name[0] == 'd' ? T_DICT : T_ARRAY);
        if (empty) return h;
        while ((child = parse_value(r)) != 0) add_item(O(h), child);
        close_tag(r);
        return h;
    }
    t = empty ? strdup("") : text(r, &n);
    if (!empty) close_tag(r);
    if (!strcmp(name, "data")) {
        unsigned long acc = 0;
        int bits = 0;
        char *p, *q;
        h = hnew(T_DATA);
        O(h)->b = malloc(n + 1);
        for (p = t; *p; p++) {
            if (!(q = strchr(b64, *p))) continue;
            acc = acc << 6 | (unsigned long)(q - b64);
            if ((bits += 6) >= 8) { bits -= 8; O(h)->b[O(h)->len++] = (unsigned char)(acc >> bits); }
        }
        free(t);
        return h;
    }
    h = hnew(!strcmp(name, "integer") ? T_NUMBER : !strcmp(name, "real") ? T_REAL :
             !strcmp(name, "date") ? T_DATE : T_STRING);   /* string and key */
    O(h)->s = t;
    return h;
}

static uint32_t parse_value(rd *r)
{
    char name[32];
    int empty;
    if (!open_tag(r, name, &empty)) return 0;
    if (!strcmp(name, "plist")) {
        uint32_t h = parse_value(r);
        close_tag(r);
        return h;
    }
    return parse_element(r, name, empty);
}

void *CFPropertyListCreateFromXMLData(void *alloc, void *data, unsigned options, void **error)
{
    obj *o = get(data);
    rd r;
    if (!o || o->type != T_DATA) return NULL;
    r.p = (const char *)o->b;
    r.end = r.p + o->len;
    o->b[o->len] = 0;
    return H(parse_value(&r));
}

static void put(buf *w, const char *s, long n)
{
    if (w->n + n + 1 > w->cap) { w->cap = 2 * (w->n + n + 1); w->b = realloc(w->b, w->cap); }
    memcpy(w->b + w->n, s, n);
    w->n += n;
}
#define PUTS(w, s) put(w, s, strlen(s))

static void put_text(buf *w, const char *s)
{
    for (; *s; s++)
        if (*s == '<') PUTS(w, "&lt;"); else if (*s == '>') PUTS(w, "&gt;");
        else if (*s == '&') PUTS(w, "&amp;"); else put(w, s, 1);
}

static void write_value(buf *w, uint32_t h, int is_key)
{
    static const char *tags[] = { "", "string", "integer", "real", "", "data", "date" };
    obj *o = get(H(h));
    int i;
    if (!o) return;
    if (o->type == T_BOOL) { PUTS(w, o->len ? "<true/>" : "<false/>"); return; }
    if (o->type == T_DICT || o->type == T_ARRAY) {
        PUTS(w, o->type == T_DICT ? "<dict>\n" : "<array>\n");
        for (i = 0; i < o->n; i++) write_value(w, o->items[i], o->type == T_DICT && i % 2 == 0);
        PUTS(w, o->type == T_DICT ? "</dict>\n" : "</array>\n");
        return;
    }
    if (o->type > T_DATE) return;
    put(w, "<", 1); PUTS(w, is_key ? "key" : tags[o->type]); put(w, ">", 1);
    if (o->type == T_DATA) {
        for (i = 0; i < o->len; i += 3) {
            unsigned long v = (unsigned long)o->b[i] << 16 | (i + 1 < o->len ? o->b[i + 1] << 8 : 0) | (i + 2 < o->len ? o->b[i + 2] : 0);
            char q[4] = { b64[v >> 18], b64[v >> 12 & 63], i + 1 < o->len ? b64[v >> 6 & 63] : '=', i + 2 < o->len ? b64[v & 63] : '=' };
            put(w, q, 4);
        }
    } else put_text(w, o->s);
    put(w, "</", 2); PUTS(w, is_key ? "key" : tags[o->type]); PUTS(w, ">\n");
}

void *CFPropertyListCreateXMLData(void *alloc, void *plist)
{
    buf w = { 0 };
    void *d;
    if (!get(plist)) return NULL;
    PUTS(&w, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" "
             "\"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">\n<plist version=\"1.0\">\n");
    write_value(&w, (uint32_t)(uintptr_t)plist, 0);
    PUTS(&w, "</plist>\n");
    d = CFDataCreate(NULL, (unsigned char *)w.b, w.n);
    free(w.b);
    return d;
}

/* dict slot of key, or -1 */
static int dict_find(obj *d, const char *key)
{
    int i;
    for (i = 0; d && d->type == T_DICT && i + 1 < d->n; i += 2)
        if (!strcmp(O(d->items[i])->s, key)) return i;
    return -1;
}

/* sets (or replaces) a dict value; the dict takes over the value */
static void put_key(obj *d, const char *key, uint32_t v)
{
    int i = dict_find(d, key);
    if (i >= 0) { CFRelease(H(d->items[i + 1])); d->items[i + 1] = v; }
    else { add_item(d, mkstr(T_STRING, key, strlen(key))); add_item(d, v); }
}

/* ---- devices and notifications ---- */

static char *devpath(obj *dev, const char *tail)
{
    const char *root = getenv("MOBILEDEVICE_STANDIN_ROOT");
    char *p = malloc(strlen(root ? root : "") + strlen(dev->s) + strlen(tail) + 3);
    sprintf(p, "%s/%s/%s", root ? root : "", dev->s, tail);
    return p;
}

static int dev_present(obj *dev)
{
    struct stat st;
    char *p = devpath(dev, "");
    int ok = dev->type == T_DEVICE && !dev->len && stat(p, &st) == 0 && S_ISDIR(st.st_mode);
    free(p);
    return ok;
}

typedef struct { void *dev; unsigned int msg; void *subscription; } cb_info;
typedef void (*notify_cb)(cb_info *);

typedef struct { notify_cb cb; int stop; pthread_t thread; uint32_t self; uint32_t *devs; int ndev; } subscription;

static void *poll_devices(void *arg)
{
    subscription *s = arg;
    while (!s->stop) {
        const char *root = getenv("MOBILEDEVICE_STANDIN_ROOT");
        DIR *d = root ? opendir(root) : NULL;
        struct dirent *e;
        int i;
        cb_info info;
        info.subscription = H(s->self);
        for (i = 0; i < s->ndev; i++)       /* gone folders */
            if (!dev_present(O(s->devs[i]))) {
                O(s->devs[i])->len = 1;
                info.dev = H(s->devs[i]); info.msg = 2;
                s->cb(&info);
                s->devs[i--] = s->devs[--s->ndev];
            }
        while (d && (e = readdir(d)) != NULL) {   /* new folders */
            char *p;
            struct stat st;
            if (e->d_name[0] == '.') continue;
            for (i = 0; i < s->ndev && strcmp(O(s->devs[i])->s, e->d_name); i++) ;
            if (i < s->ndev) continue;
            p = malloc(strlen(root) + strlen(e->d_name) + 2);
            sprintf(p, "%s/%s", root, e->d_name);
            if (stat(p, &st) == 0 && S_ISDIR(st.st_mode)) {
                uint32_t h = mkstr(T_DEVICE, e->d_name, strlen(e->d_name));
                s->devs = realloc(s->devs, (s->ndev + 1) * sizeof(uint32_t));
                s->devs[s->ndev++] = h;
                info.dev = H(h); info.msg = 1;
                s->cb(&info);
            }
            free(p);
        }
        if (d) closedir(d);
        usleep(100000);
    }
    return NULL;
}

int AMDeviceNotificationSubscribe(notify_cb cb, unsigned u1, unsigned u2, void *u3, void **notification)
{
    uint32_t h;
    subscription *s;
    struct stat st;
    const char *root = getenv("MOBILEDEVICE_STANDIN_ROOT");
    if (!root || stat(root, &st) != 0 || !S_ISDIR(st.st_mode)) return (int)0xE8000001;  /* no service */
    h = hnew(T_NOTIFY);
    s = calloc(1, sizeof(subscription));
    s->cb = cb;
    s->self = h;
    O(h)->b = (unsigned char *)s;
    *notification = H(h);
    pthread_create(&s->thread, NULL, poll_devices, s);
    return 0;
}

int AMDeviceNotificationUnsubscribe(void *notification)
{
    obj *o = get(notification);
    subscription *s;
    if (!o || o->type != T_NOTIFY) return 1;
    s = (subscription *)o->b;
    s->stop = 1;
    if (!pthread_equal(pthread_self(), s->thread)) pthread_join(s->thread, NULL);
    else pthread_detach(s->thread);
    return 0;
}

void *AMDeviceRetain(void *dev) { return CFRetain(dev); }
void AMDeviceRelease(void *dev) { obj *o = get(dev); if (o && o->refs > 1) o->refs--; }   /* devices stay in the table */
void *AMDeviceCopyDeviceIdentifier(void *dev) { obj *o = get(dev); return o ? CFStringCreateWithCString(NULL, o->s, 0) : NULL; }
int AMDeviceGetInterfaceType(void *dev) { obj *o = get(dev); return o && dev_present(o) ? 1 : -1; }   /* USB */
int AMDeviceConnect(void *dev) { obj *o = get(dev); return o && dev_present(o) ? 0 : (int)0xE8000084; }
int AMDeviceDisconnect(void *dev) { return 0; }
int AMDeviceIsPaired(void *dev) { return AMDeviceConnect(dev) == 0; }
int AMDeviceValidatePairing(void *dev) { return AMDeviceConnect(dev); }
int AMDeviceStartSession(void *dev) { return AMDeviceConnect(dev); }
int AMDeviceStopSession(void *dev) { return 0; }

static int read_file(const char *path, buf *w)
{
    FILE *f = fopen(path, "rb");
    char chunk[4096];
    size_t n;
    if (!f) return 0;
    while ((n = fread(chunk, 1, sizeof chunk, f)) > 0) put(w, chunk, n);
    fclose(f);
    return 1;
}

/* an XML plist file, or 0 */
static uint32_t read_plist(const char *path)
{
    buf w = { 0 };
    uint32_t h = 0;
    if (read_file(path, &w)) {
        void *data = CFDataCreate(NULL, (unsigned char *)w.b, w.n);
        h = (uint32_t)(uintptr_t)CFPropertyListCreateFromXMLData(NULL, data, 0, NULL);
        CFRelease(data);
    }
    free(w.b);
    return h;
}

static int write_plist(const char *path, uint32_t h)
{
    void *xml = CFPropertyListCreateXMLData(NULL, H(h));
    FILE *f = fopen(path, "wb");
    if (f) { fwrite(CFDataGetBytePtr(xml), 1, CFDataGetLength(xml), f); fclose(f); }
    CFRelease(xml);
    return f != NULL;
}

static uint32_t read_lockdown(obj *dev)
{
    char *p = devpath(dev, "lockdown.plist");
    uint32_t h = read_plist(p);
    free(p);
    return h ? h : hnew(T_DICT);
}

/* the domain's dict inside the lockdown tree (created when asked to) */
static obj *domain_dict(uint32_t root, void *domain, int create)
{
    obj *d = get(domain);
    int i;
    if (!d) return O(root);
    i = dict_find(O(root), d->s);
    if (i >= 0) return get(H(O(root)->items[i + 1]));
    if (!create) return NULL;
    add_item(O(root), mkstr(T_STRING, d->s, strlen(d->s)));
    add_item(O(root), hnew(T_DICT));
    return O(O(root)->items[O(root)->n - 1]);
}

void *AMDeviceCopyValue(void *dev, void *domain, void *key)
{
    obj *o = get(dev), *d, *k = get(key);
    uint32_t root, h = 0;
    int i;
    if (!o || !dev_present(o)) return NULL;
    root = read_lockdown(o);
    d = domain_dict(root, domain, 0);
    if (d && !k) h = d->self;
    else if (d && (i = dict_find(d, k->s)) >= 0) h = d->items[i + 1];
    if (h) CFRetain(H(h));
    CFRelease(H(root));
    return h ? H(h) : NULL;
}

int AMDeviceSetValue(void *dev, void *domain, void *key, void *value)
{
    obj *o = get(dev), *d, *k = get(key);
    uint32_t root;
    int i;
    char *p;
    if (!o || !dev_present(o) || !k || !get(value)) return (int)0xE8000007;
    root = read_lockdown(o);
    d = domain_dict(root, domain, 1);
    put_key(d, k->s, (uint32_t)(uintptr_t)CFRetain(value));
    p = devpath(o, "lockdown.plist");
    i = write_plist(p, root);
    free(p);
    CFRelease(H(root));
    return i ? 0 : (int)0xE8000001;
}

/* ---- services ---- */

static uint32_t str(const char *s) { return mkstr(T_STRING, s, strlen(s)); }
static uint32_t num(long long v) { char t[24]; sprintf(t, "%lld", v); return mkstr(T_NUMBER, t, strlen(t)); }
static obj *val(obj *d, const char *key) { int i = dict_find(d, key); return i < 0 ? NULL : get(H(d->items[i + 1])); }
static const char *sval(obj *d, const char *key) { obj *v = val(d, key); return v && v->type == T_STRING ? v->s : NULL; }
static const char *item(obj *a, int i) { obj *v = a && a->type == T_ARRAY && i < a->n ? O(a->items[i]) : NULL; return v && v->type == T_STRING ? v->s : NULL; }

static char *cat(const char *dir, const char *name)
{
    char *p = malloc(strlen(dir) + strlen(name) + 2);
    sprintf(p, "%s/%s", dir, name);
    return p;
}

static char *archive(const char *afc, const char *id)
{
    char *p = malloc(strlen(afc) + strlen(id) + 26);
    sprintf(p, "%s/ApplicationArchives/%s.zip", afc, id);
    return p;
}

static char *container(obj *dev, const char *id) { char *t = cat("apps", id), *p = devpath(dev, t); free(t); return p; }

/* runs a shell script (no single quotes in it) with up to three arguments as $1.. $3 */
static int sh(const char *script, const char *a1, const char *a2, const char *a3)
{
    const char *args[3] = { a1, a2, a3 }, *p;
    buf w = { 0 };
    int i, rc;
    PUTS(&w, "sh -c '"); PUTS(&w, script); PUTS(&w, "' sh");
    for (i = 0; i < 3 && args[i]; i++) {
        PUTS(&w, " '");
        for (p = args[i]; *p; p++) if (*p == '\'') PUTS(&w, "'\\''"); else put(&w, p, 1);
        PUTS(&w, "'");
    }
    put(&w, "", 1);
    rc = system(w.b);
    free(w.b);
    return rc;
}

static long long du(const char *path)
{
    struct stat st;
    long long n = 0;
    DIR *d;
    struct dirent *e;
    if (lstat(path, &st) != 0) return 0;
    if (!S_ISDIR(st.st_mode)) return st.st_size;
    for (d = opendir(path); d && (e = readdir(d)) != NULL; ) {
        char *p = cat(path, e->d_name);
        if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..")) n += du(p);
        free(p);
    }
    if (d) closedir(d);
    return n;
}

/* the first "*.app" folder in dir, or NULL */
static char *app_folder(const char *dir)
{
    DIR *d = dir ? opendir(dir) : NULL;
    struct dirent *e;
    char *p = NULL;
    while (d && !p && (e = readdir(d)) != NULL)
        if (strlen(e->d_name) > 4 && !strcmp(e->d_name + strlen(e->d_name) - 4, ".app")) p = cat(dir, e->d_name);
    if (d) closedir(d);
    return p;
}

/* queues one message for the computer (4-byte big-endian length, XML plist) and releases it */
static void reply(obj *c, uint32_t msg)
{
    void *xml = CFPropertyListCreateXMLData(NULL, H(msg));
    long n = CFDataGetLength(xml);
    char len[4] = { (char)(n >> 24), (char)(n >> 16), (char)(n >> 8), (char)n };
    put(&c->out, len, 4);
    put(&c->out, (const char *)CFDataGetBytePtr(xml), n);
    CFRelease(xml);
    CFRelease(H(msg));
}

static void status(obj *c, const char *key, const char *text, int percent)
{
    uint32_t d = hnew(T_DICT);
    put_key(O(d), key, str(text));
    if (percent >= 0) put_key(O(d), "PercentComplete", num(percent));
    reply(c, d);
}

/* com.apple.mobile.installation_proxy over apps.plist (bundle id -> Info.plist values) and the
 * containers apps/<bundle id>/ (<name>.app, iTunesMetadata.plist, Documents, Library, tmp) */
static void installation_proxy(obj *c, obj *msg)
{
    obj *dev = O(c->dev), *apps;
    const char *cmd = sval(msg, "Command"), *id = sval(msg, "ApplicationIdentifier"), *type;
    char *list = devpath(dev, "apps.plist"), *home = id ? container(dev, id) : NULL, *afc = devpath(dev, "afc"), *p, *a;
    uint32_t h = read_plist(list), d, l;
    int i, j, known;
    if (!h) h = hnew(T_DICT);
    apps = O(h);
    known = id && dict_find(apps, id) >= 0;
    if (!cmd) cmd = "";
    if (!strcmp(cmd, "Browse")) {
        for (l = hnew(T_ARRAY), i = 0; i + 1 < apps->n; i += 2) {
            obj *app = O(apps->items[i + 1]);
            char *dir = container(dev, O(apps->items[i])->s);
            long long size = (a = app_folder(dir)) ? du(a) : 0;
            add_item(O(l), d = hnew(T_DICT));
            for (j = 0; app->type == T_DICT && j < app->n; j++) add_item(O(d), (uint32_t)(uintptr_t)CFRetain(H(app->items[j])));
            put_key(O(d), "CFBundleIdentifier", str(O(apps->items[i])->s));
            put_key(O(d), "StaticDiskUsage", num(size));
            put_key(O(d), "DynamicDiskUsage", num(du(dir) - size));
            free(dir); free(a);
        }
        put_key(O(d = hnew(T_DICT)), "CurrentList", l);
        put_key(O(d), "Status", str("BrowsingApplications"));
        reply(c, d);
        status(c, "Status", "Complete", -1);
    } else if (!strcmp(cmd, "Install") && sval(msg, "PackagePath")) {
        char *pkg = cat(afc, sval(msg, "PackagePath")), *stage = devpath(dev, "staging"), *payload = cat(stage, "Payload"), *info;
        status(c, "Status", "ExtractingPackage", 15);
        sh("rm -rf \"$2\" && mkdir -p \"$2\" && 7z x -y -o\"$2\" \"$1\" >/dev/null", pkg, stage, NULL);
        info = (a = app_folder(payload)) ? cat(a, "Info.plist") : NULL;
        d = info ? read_plist(info) : 0;
        if (!d || !sval(O(d), "CFBundleIdentifier")) status(c, "Error", "PackageInspectionFailed", -1);
        else {
            status(c, "Status", "InstallingApplication", 60);
            home = container(dev, sval(O(d), "CFBundleIdentifier"));
            sh("mkdir -p \"$1/Documents\" \"$1/Library\" \"$1/tmp\" && rm -rf \"$1\"/*.app && mv \"$2\" \"$1\"/ && "
               "if [ -f \"$3/iTunesMetadata.plist\" ]; then cp \"$3/iTunesMetadata.plist\" \"$1\"/; fi", home, a, stage);
            put_key(apps, sval(O(d), "CFBundleIdentifier"), (uint32_t)(uintptr_t)CFRetain(H(d)));
            write_plist(list, h);
            status(c, "Status", "Complete", -1);
        }
        sh("rm -rf \"$1\"", stage, NULL, NULL);
        if (d) CFRelease(H(d));
        free(pkg); free(stage); free(payload); free(info); free(a);
    } else if (!strcmp(cmd, "Uninstall") && known) {
        status(c, "Status", "RemovingApplication", 50);
        sh("rm -rf \"$1\"", home, NULL, NULL);
        i = dict_find(apps, id);
        CFRelease(H(apps->items[i])); CFRelease(H(apps->items[i + 1]));
        memmove(apps->items + i, apps->items + i + 2, (apps->n - i - 2) * sizeof(uint32_t));
        apps->n -= 2;
        write_plist(list, h);
        status(c, "Status", "Complete", -1);
    } else if (!strcmp(cmd, "Archive") && known) {
        type = sval(val(msg, "ClientOptions"), "ArchiveType");
        p = archive(afc, id);
        status(c, "Status", "ArchivingApplication", 50);
        i = sh("set -e; t=$(mktemp -d); cd \"$t\"; "
               "if [ \"$3\" != DocumentsOnly ]; then mkdir Payload; cp -R \"$1\"/*.app Payload/; "
               "if [ -f \"$1/iTunesMetadata.plist\" ]; then cp \"$1/iTunesMetadata.plist\" .; fi; fi; "
               "if [ \"$3\" != ApplicationOnly ]; then mkdir Container; "
               "for d in Documents Library tmp; do if [ -d \"$1/$d\" ]; then cp -R \"$1/$d\" Container/; fi; done; fi; "
               "rm -f \"$2\"; 7z a -tzip \"$2\" * >/dev/null; cd /; rm -rf \"$t\"", home, p, type ? type : "All");
        status(c, i ? "Error" : "Status", i ? "ArchiveFailed" : "Complete", -1);
        free(p);
    } else if (!strcmp(cmd, "RemoveArchive") && id) {
        i = remove(p = archive(afc, id));
        status(c, i ? "Error" : "Status", i ? "ArchiveNotFound" : "Complete", -1);
        free(p);
    } else status(c, "Error", known || !id ? "UnknownCommand" : "ApplicationNotFound", -1);
    CFRelease(H(h));
    free(list); free(home); free(afc);
}

/* com.apple.mobile.house_arrest: VendContainer roots the connection's AFC at the app's container */
static void house_arrest(obj *c, obj *msg)
{
    const char *id = sval(msg, "Identifier");
    char *list = devpath(O(c->dev), "apps.plist"), *home = id ? container(O(c->dev), id) : NULL;
    uint32_t h = read_plist(list);
    struct stat st;
    if (h && id && dict_find(O(h), id) >= 0 && stat(home, &st) == 0 && S_ISDIR(st.st_mode)) {
        free(c->s);
        c->s = home;
        home = NULL;
        status(c, "Status", "Complete", -1);
    } else status(c, "Error", "InstallationLookupFailed", -1);
    if (h) CFRelease(H(h));
    free(list); free(home);
}

/* com.apple.springboardservices: getIconPNGData answers the icon file named by the app's
 * CFBundleIconFile (else Icon.png) */
static void springboard(obj *c, obj *msg)
{
    const char *id = sval(msg, "bundleId");
    char *home = id ? container(O(c->dev), id) : NULL, *app = app_folder(home), *info = app ? cat(app, "Info.plist") : NULL, *icon;
    uint32_t d = hnew(T_DICT), plist = info ? read_plist(info) : 0;
    buf w = { 0 };
    if (app && sval(msg, "command") && !strcmp(sval(msg, "command"), "getIconPNGData")) {
        icon = cat(app, plist && sval(O(plist), "CFBundleIconFile") ? sval(O(plist), "CFBundleIconFile") : "Icon.png");
        if (read_file(icon, &w)) put_key(O(d), "pngData", (uint32_t)(uintptr_t)CFDataCreate(NULL, (unsigned char *)w.b, w.n));
        free(icon); free(w.b);
    }
    reply(c, d);
    if (plist) CFRelease(H(plist));
    free(home); free(app); free(info);
}

/* one cpio (newc) entry */
static void cpio_entry(buf *w, const char *name, const struct stat *st, const char *file)
{
    static const char zero[4];
    char h[120];
    long size = file && S_ISREG(st->st_mode) ? (long)st->st_size : 0, n = strlen(name) + 1;
    buf data = { 0 };
    sprintf(h, "070701%08X%08X%08X%08X%08X%08X%08X%08X%08X%08X%08X%08X%08X", (unsigned)st->st_ino, (unsigned)st->st_mode,
            0u, 0u, 1u, (unsigned)st->st_mtime, (unsigned)size, 0u, 0u, 0u, 0u, (unsigned)n, 0u);
    put(w, h, 110); put(w, name, n); put(w, zero, (4 - (110 + n) % 4) % 4);
    if (size && read_file(file, &data)) put(w, data.b, size);
    put(w, zero, (4 - size % 4) % 4);
    free(data.b);
}

static void cpio_dir(buf *w, const char *root, const char *rel)
{
    char *dir = *rel ? cat(root, rel) : strdup(root);
    DIR *d = opendir(dir);
    struct dirent *e;
    struct stat st;
    while (d && (e = readdir(d)) != NULL) {
        char *name = *rel ? cat(rel, e->d_name) : strdup(e->d_name), *file = cat(dir, e->d_name);
        if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..") && stat(file, &st) == 0) {
            cpio_entry(w, name, &st, file);
            if (S_ISDIR(st.st_mode)) cpio_dir(w, root, name);
        }
        free(name); free(file);
    }
    if (d) closedir(d);
    free(dir);
}

/* gzip of stored deflate blocks */
static void gzip(buf *w, const unsigned char *d, long n)
{
    static const char head[10] = { 0x1f, (char)0x8b, 8, 0, 0, 0, 0, 0, 0, 3 };
    unsigned long crc = 0xFFFFFFFFul;
    long i, k, off = 0;
    unsigned char t[8];
    put(w, head, 10);
    do {
        k = n - off > 65535 ? 65535 : n - off;
        t[0] = off + k == n; t[1] = k & 255; t[2] = k >> 8 & 255; t[3] = ~k & 255; t[4] = ~k >> 8 & 255;
        put(w, (char *)t, 5); put(w, (const char *)d + off, k);
        off += k;
    } while (off < n);
    for (i = 0; i < n; i++)
        for (crc ^= d[i], k = 0; k < 8; k++) crc = crc & 1 ? crc >> 1 ^ 0xEDB88320ul : crc >> 1;
    for (crc ^= 0xFFFFFFFFul, i = 0; i < 4; i++) { t[i] = crc >> 8 * i & 255; t[4 + i] = (unsigned long)n >> 8 * i & 255; }
    put(w, (char *)t, 8);
}

/* com.apple.mobile.file_relay: each requested source is the folder relay/<source>; after the
 * reply comes the cpio.gz stream of their files, then the connection ends */
static void file_relay(obj *c, obj *msg)
{
    obj *sources = val(msg, "Sources");
    buf cpio = { 0 }, gz = { 0 };
    struct stat st;
    int i;
    for (i = 0; item(sources, i); i++) {
        char *t = cat("relay", item(sources, i)), *dir = devpath(O(c->dev), t);
        int found = stat(dir, &st) == 0 && S_ISDIR(st.st_mode);
        if (found) cpio_dir(&cpio, dir, "");
        free(t); free(dir);
        if (!found) { status(c, "Error", "InvalidSource", -1); free(cpio.b); return; }
    }
    memset(&st, 0, sizeof st);
    cpio_entry(&cpio, "TRAILER!!!", &st, NULL);
    gzip(&gz, (unsigned char *)cpio.b, cpio.n);
    status(c, "Status", "Acknowledged", -1);
    put(&c->out, gz.b, gz.n);
    free(cpio.b); free(gz.b);
}

/* com.apple.mobilesync: the device-link exchange over records.plist (data class -> record id -> record).
 * The device's version exchange is queued at connect; each message then gets its answer, the
 * records of GetAllRecords, and the changes the computer sends (a record, or a string to delete)
 * are kept. */
static void mobilesync(obj *c, obj *msg)
{
    const char *name = item(msg, 0);
    char *file = devpath(O(c->dev), "records.plist");
    uint32_t all = read_plist(file), r = hnew(T_ARRAY), cls;
    obj *changes;
    int i;
    if (!all) all = hnew(T_DICT);
    if (!name) name = "";
    if (!strcmp(name, "SDMessageSyncDataClassWithDevice") && item(msg, 1)) { free(c->s); c->s = strdup(item(msg, 1)); }
    if (c->s && !val(O(all), c->s)) put_key(O(all), c->s, hnew(T_DICT));
    cls = c->s ? val(O(all), c->s)->self : 0;
    if (!strcmp(name, "DLMessageVersionExchange")) add_item(O(r), str("DLMessageDeviceReady"));
    else if (cls && !strcmp(name, "SDMessageSyncDataClassWithDevice")) {
        add_item(O(r), str("SDMessageSyncDataClassWithComputer")); add_item(O(r), str(c->s));
        add_item(O(r), str("SDSyncTypeSlow")); add_item(O(r), str("Device-Anchor"));
    } else if (cls && (!strcmp(name, "SDMessageGetAllRecordsFromDevice") || !strcmp(name, "SDMessageGetChangesFromDevice"))) {
        add_item(O(r), str("SDMessageProcessChanges")); add_item(O(r), str(c->s));
        add_item(O(r), strstr(name, "All") ? (uint32_t)(uintptr_t)CFRetain(H(cls)) : hnew(T_DICT));
        add_item(O(r), HBASE + 2 * HSTEP); add_item(O(r), str("___EmptyParameterString___"));   /* no more changes */
    } else if (cls && !strcmp(name, "SDMessageAcknowledgeChangesFromDevice")) add_item(O(r), str("SDMessageDeviceReadyToReceiveChanges"));
    else if (cls && !strcmp(name, "SDMessageProcessChanges") && msg->n > 2 && (changes = get(H(msg->items[2])))->type == T_DICT) {
        for (i = 0; i + 1 < changes->n; i += 2) {
            obj *rec = O(changes->items[i + 1]);
            int at = dict_find(O(cls), O(changes->items[i])->s);
            if (rec->type == T_DICT) put_key(O(cls), O(changes->items[i])->s, (uint32_t)(uintptr_t)CFRetain(H(rec->self)));
            else if (at >= 0) {
                CFRelease(H(O(cls)->items[at])); CFRelease(H(O(cls)->items[at + 1]));
                memmove(O(cls)->items + at, O(cls)->items + at + 2, (O(cls)->n - at - 2) * sizeof(uint32_t));
                O(cls)->n -= 2;
            }
        }
        write_plist(file, all);
        add_item(O(r), str("SDMessageRemapRecordIdentifiers")); add_item(O(r), str(c->s)); add_item(O(r), hnew(T_DICT));
    } else if (cls && !strcmp(name, "SDMessageFinishSessionOnDevice")) {
        add_item(O(r), str("SDMessageDeviceFinishedSession")); add_item(O(r), str(c->s));
    }
    if (O(r)->n) reply(c, r); else CFRelease(H(r));
    CFRelease(H(all));
    free(file);
}

int AMDeviceSecureStartService(void *dev, void *name, void *options, int *conn)
{
    static const char *names[] = { "com.apple.afc", "com.apple.mobile.installation_proxy", "com.apple.mobile.house_arrest",
                                   "com.apple.springboardservices", "com.apple.mobile.file_relay", "com.apple.mobilesync" };
    obj *o = get(dev), *n = get(name);
    char *p = NULL;
    struct stat st;
    uint32_t h;
    int svc;
    if (!o || !n || AMDeviceConnect(dev)) return (int)0xE8000084;
    for (svc = 0; svc <= S_SYNC && strcmp(n->s, names[svc]); svc++) ;
    if (!strcmp(n->s, "com.apple.afc2")) svc = S_AFC;
    if (svc > S_SYNC) return (int)0xE8000022;                 /* invalid service */
    if (svc == S_AFC) {
        p = devpath(o, n->s[13] ? "afc2" : "afc");
        if (stat(p, &st) != 0 || !S_ISDIR(st.st_mode)) { free(p); return (int)0xE8000022; }
    }
    h = hnew(T_CONN);
    O(h)->s = p;
    O(h)->svc = svc;
    O(h)->dev = (uint32_t)(uintptr_t)dev;
    if (svc == S_SYNC) {                                       /* the device speaks first */
        uint32_t r = hnew(T_ARRAY);
        add_item(O(r), str("DLMessageVersionExchange")); add_item(O(r), num(300)); add_item(O(r), num(100));
        reply(O(h), r);
    }
    *conn = (int)h;
    return 0;
}

/* a connection is its own socket */
int AMDServiceConnectionGetSocket(void *conn) { obj *o = get(conn); return o && o->type == T_CONN ? (int)(uintptr_t)conn : -1; }
int AMDServiceConnectionCreate(void *sock, void *u1, void *u2) { obj *o = get(sock); return o && o->type == T_CONN ? (int)(uintptr_t)CFRetain(sock) : 0; }
int AMDServiceConnectionInvalidate(void *conn) { obj *o = get(conn); if (!o || o->type != T_CONN) return 1; CFRelease(conn); return 0; }

/* the computer's bytes: each whole message (4-byte big-endian length, XML plist) is answered at once */
int AMDServiceConnectionSend(void *conn, const void *b, int len)
{
    static void (*const serve[])(obj *, obj *) = { NULL, installation_proxy, house_arrest, springboard, file_relay, mobilesync };
    obj *o = get(conn);
    if (!o || o->type != T_CONN || o->svc == S_AFC || !dev_present(O(o->dev))) return -1;
    put(&o->in, b, len);
    while (o->in.n >= 4) {
        unsigned char *q = (unsigned char *)o->in.b;
        long n = (long)q[0] << 24 | q[1] << 16 | q[2] << 8 | q[3];
        void *data, *msg;
        if (o->in.n < 4 + n) break;
        data = CFDataCreate(NULL, q + 4, (int)n);
        msg = CFPropertyListCreateFromXMLData(NULL, data, 0, NULL);
        if (get(msg)) serve[o->svc](o, get(msg));
        CFRelease(msg); CFRelease(data);
        memmove(o->in.b, o->in.b + 4 + n, o->in.n - 4 - n);
        o->in.n -= 4 + n;
    }
    return len;
}

/* what the device has to say; 0 once it has said all */
int AMDServiceConnectionReceive(void *conn, void *b, int len)
{
    obj *o = get(conn);
    long n;
    if (!o || o->type != T_CONN || o->svc == S_AFC) return -1;
    n = o->out.n - o->outpos < len ? o->out.n - o->outpos : len;
    memcpy(b, o->out.b + o->outpos, n);
    o->outpos += n;
    return (int)n;
}

/* ---- AFC over a folder ---- */

#define AFC_NOT_FOUND 8
#define AFC_BAD 7

static char *afcpath(void *afc, const char *path)
{
    obj *o = get(afc);
    char *p;
    if (!o || o->type != T_AFC || !path || !dev_present(O(o->dev))) return NULL;
    p = malloc(strlen(o->s) + strlen(path) + 2);
    sprintf(p, "%s/%s", o->s, path);
    return p;
}

int AFCConnectionOpen(void *sock, unsigned timeout, void **afc)
{
    obj *o = get(sock);
    uint32_t h;
    if (!o || o->type != T_CONN || !o->s) return AFC_BAD;
    h = hnew(T_AFC);
    O(h)->s = strdup(o->s);
    O(h)->dev = o->dev;
    *afc = H(h);
    return 0;
}

int AFCConnectionClose(void *afc) { obj *o = get(afc); if (!o || o->type != T_AFC) return AFC_BAD; CFRelease(afc); return 0; }

static int err(void) { return errno == ENOENT || errno == ENOTDIR ? AFC_NOT_FOUND : 1; }

int AFCDirectoryOpen(void *afc, const char *path, void **dir)
{
    char *p = afcpath(afc, path);
    DIR *d = p ? opendir(p) : NULL;
    struct dirent *e;
    uint32_t h;
    if (!d) { int rc = p ? err() : AFC_BAD; free(p); return rc; }
    free(p);
    h = hnew(T_DIR);
    { buf w = { 0 }; while ((e = readdir(d)) != NULL) put(&w, e->d_name, strlen(e->d_name) + 1);
      put(&w, "", 1); O(h)->s = w.b; }
    closedir(d);
    *dir = H(h);
    return 0;
}

int AFCDirectoryRead(void *afc, void *dir, char **name)
{
    obj *o = get(dir);
    if (!o || o->type != T_DIR) return AFC_BAD;
    *name = o->s[o->len] ? o->s + o->len : NULL;
    if (*name) o->len += strlen(*name) + 1;
    return 0;
}

int AFCDirectoryClose(void *afc, void *dir) { CFRelease(dir); return 0; }

int AFCFileInfoOpen(void *afc, const char *path, void **info)
{
    char *p = afcpath(afc, path), line[256];
    struct stat st;
    uint32_t h;
    buf w = { 0 };
    if (!p) return AFC_BAD;
    if (stat(p, &st) != 0) { int rc = err(); free(p); return rc; }
    free(p);
    h = hnew(T_INFO);
    sprintf(line, "st_size%c%lld%cst_blocks%c%lld%cst_nlink%c%lu%cst_ifmt%c%s%cst_mtime%c%lld%cst_birthtime%c%lld",
            0, (long long)st.st_size, 0, 0, (long long)st.st_blocks, 0, 0, (unsigned long)st.st_nlink, 0, 0,
            S_ISDIR(st.st_mode) ? "S_IFDIR" : S_ISREG(st.st_mode) ? "S_IFREG" : "S_IFLNK", 0, 0,
            (long long)st.st_mtime * 1000000000LL, 0, 0, (long long)st.st_ctime * 1000000000LL);
    put(&w, line, sizeof line);
    O(h)->s = w.b;
    *info = H(h);
    return 0;
}

int AFCKeyValueRead(void *info, char **key, char **value)
{
    obj *o = get(info);
    if (!o || o->type != T_INFO) return AFC_BAD;
    *key = *value = NULL;
    if (o->n >= 6) return 0;
    *key = o->s + o->len;
    *value = *key + strlen(*key) + 1;
    o->len = *value + strlen(*value) + 1 - o->s;
    o->n++;
    return 0;
}

int AFCKeyValueClose(void *info) { CFRelease(info); return 0; }

int AFCDirectoryCreate(void *afc, const char *path)
{
    char *p = afcpath(afc, path), *q;
    int rc = 0;
    if (!p) return AFC_BAD;
    for (q = p + strlen(p) - strlen(path) + 1; ; q++)   /* mkdir -p */
        if (*q == '/' || !*q) {
            char c = *q;
            *q = 0;
            if (mkdir(p, 0755) != 0 && errno != EEXIST) rc = err();
            if (!(*q = c)) break;
        }
    free(p);
    return rc;
}

int AFCRemovePath(void *afc, const char *path)
{
    char *p = afcpath(afc, path);
    int rc;
    if (!p) return AFC_BAD;
    rc = remove(p) == 0 ? 0 : err();
    free(p);
    return rc;
}

int AFCRenamePath(void *afc, const char *from, const char *to)
{
    char *a = afcpath(afc, from), *b = afcpath(afc, to);
    int rc = a && b ? (rename(a, b) == 0 ? 0 : err()) : AFC_BAD;
    free(a); free(b);
    return rc;
}

int AFCFileRefOpen(void *afc, const char *path, uint64_t mode, uint64_t *ref)
{
    char *p = afcpath(afc, path);
    FILE *f;
    uint32_t h;
    if (!p || mode < 1 || mode > 3) { free(p); return AFC_BAD; }
    f = fopen(p, mode == 1 ? "rb" : mode == 2 ? "r+b" : "w+b");
    if (!f) { int rc = err(); free(p); return rc; }
    free(p);
    h = hnew(T_FILE);
    O(h)->f = f;
    *ref = h;
    return 0;
}

static FILE *file(uint64_t ref) { obj *o = get(H((uint32_t)ref)); return o && o->type == T_FILE ? o->f : NULL; }

int AFCFileRefRead(void *afc, uint64_t ref, void *b, unsigned int *len)
{
    FILE *f = file(ref);
    if (!f) return AFC_BAD;
    *len = (unsigned int)fread(b, 1, *len, f);
    return ferror(f) ? 1 : 0;
}

int AFCFileRefWrite(void *afc, uint64_t ref, const void *b, unsigned int len)
{
    FILE *f = file(ref);
    if (!f) return AFC_BAD;
    return fwrite(b, 1, len, f) == len ? 0 : 1;
}

int AFCFileRefSeek(void *afc, uint64_t ref, int64_t offset, uint64_t whence)
{
    FILE *f = file(ref);
    if (!f) return AFC_BAD;
    return fseeko(f, (off_t)offset, whence == 1 ? SEEK_CUR : whence == 2 ? SEEK_END : SEEK_SET) ? 1 : 0;
}

int AFCFileRefClose(void *afc, uint64_t ref)
{
    if (!file(ref)) return AFC_BAD;
    CFRelease(H((uint32_t)ref));
    return 0;
}
