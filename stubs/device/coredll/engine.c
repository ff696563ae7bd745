/* Stand-in for the antivirus engine (the "FSS0:" driver/service of the device): FSS_IOControl answers the
 * engine functions that Common's DeviceControl and the main program's NativeApi send (function number =
 * bits 2..13 of the IOCTL code; the layouts are the C# message classes, mirrored below). It keeps its state
 * in the device folder (engine/store: settings, infected items, firewall rules and its own values), shared
 * by every process through a file lock. Scanning finds the standard antivirus test file; infected files are
 * quarantined under quarantine/, released or deleted for real. Events go to the notification queue as
 * {int code; uint v1; uint v2}. Licence and activation queries answer "no licence, not activated". */
#define _GNU_SOURCE
#include <dirent.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include "device.h"

#define QUEUE "75A47EEB-9BAF-4068-974D-6C26DEBC43E0"
#define THREAT "EICAR-Test-File"
static const char test_string[] = "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

/* Notification codes (the main program's ProtectionMonitor.EventCode). */
enum { EV_THREAT_FOUND = 0, EV_FILE_SCANNED = 1, EV_ITEM_REMOVED = 2, EV_SCAN_STARTED = 3, EV_SCAN_FINISHED = 4,
       EV_ITEM_QUARANTINED = 5, EV_UPDATE_FINISHED = 8 };
/* Item states and the actions of SetPriority/SetFlags. */
enum { ST_INFECTED = 0, ST_QUARANTINED = 1 };
enum { ACT_DELETE = 0, ACT_RELEASE = 1, ACT_QUARANTINE = 2 };
/* StartSession/NativeScan answers. */
enum { RUN_STARTED = 0, RUN_REJECTED = 1, RUN_BUSY = 3 };
/* Keys of the engine's own entries in the store; the programs' settings use their own keys. */
#define K_ENGINE 0xFFFFFF00u
#define K_ITEM 0xFFFFFF01u
#define K_RULES 0xFFFFFF02u
#define K_LEVEL 38u   /* the programs' firewall level setting (Common's KeyCode.Product, the main program's Revision) */
/* The program's settings (its StatusCode keys) that the service keeps when it is told to change them. */
enum { P_MUTED = 42, P_COMPACT, P_ROUNDED, P_SHADOWED, P_NICKNAME, P_TRACKED = 51, P_SYNCED };
#define P_LAST_SCAN 4   /* the program's last scan date (its StatusCode.Expiry), kept when a scan completes */
#define RULE_SIZE 152   /* a firewall rule record, followed by its UTF-16 name */

/* ---- the store: typed values by (key, name), persisted in engine/store ---- */
struct entry { uint32_t key; char *name; char type; int32_t num; unsigned char *data; uint32_t len; };
static struct entry *ents;
static size_t nents;
static int dirty, lockfd = -1;
static pthread_mutex_t mutex = PTHREAD_MUTEX_INITIALIZER;

static void store_path(char *out, size_t size, const char *file)
{
    snprintf(out, size, "%s/engine", dev_root());
    mkdir(out, 0755);
    snprintf(out + strlen(out), size - strlen(out), "/%s", file);
}

static char *hex(const unsigned char *p, size_t n)
{
    char *s = malloc(2 * n + 2);
    for (size_t i = 0; i < n; i++) sprintf(s + 2 * i, "%02x", p[i]);
    if (!n) strcpy(s, "-");
    return s;
}

static unsigned char *unhex(const char *s, uint32_t *n)
{
    size_t l = strcmp(s, "-") ? strlen(s) / 2 : 0;
    unsigned char *p = malloc(l + 1);
    for (size_t i = 0; i < l; i++) sscanf(s + 2 * i, "%2hhx", &p[i]);
    p[l] = 0;
    *n = (uint32_t)l;
    return p;
}

static void clear_entry(struct entry *e) { free(e->name); free(e->data); }

static struct entry *put(uint32_t key, const char *name, char type);

/* A new store starts with the installed product's configuration (product.conf beside the programs). */
static void seed_product(void)
{
    char path[4096], *line = NULL;
    size_t cap = 0;
    snprintf(path, sizeof path, "%s/product.conf", dev_bin_dir());
    FILE *f = fopen(path, "r");
    while (f && getline(&line, &cap, f) > 0) {
        char type, *value;
        unsigned key;
        int at = 0;
        line[strcspn(line, "\n")] = 0;
        if (line[0] == '#' || sscanf(line, "%u %c %n", &key, &type, &at) < 2 || !at) continue;
        value = line + at;
        if (type == 'n') {
            put(key, "", 'n')->num = (int32_t)strtol(value, NULL, 10);
        } else {
            struct entry *e = put(key, "", 't');
            e->data = (unsigned char *)strdup(value);
            e->len = (uint32_t)strlen(value);
        }
    }
    free(line);
    if (f) fclose(f);
}

static void store_load(void)
{
    for (size_t i = 0; i < nents; i++) clear_entry(&ents[i]);
    nents = 0;
    char path[4096], *line = NULL, *save, *name, *value;
    size_t cap = 0;
    store_path(path, sizeof path, "store");
    FILE *f = fopen(path, "r");
    while (f && getline(&line, &cap, f) > 0) {
        struct entry e = {0};
        uint32_t n;
        char *key = strtok_r(line, " \n", &save), *type = strtok_r(NULL, " \n", &save);
        if (!key || !type || !(name = strtok_r(NULL, " \n", &save)) || !(value = strtok_r(NULL, " \n", &save))) continue;
        e.key = (uint32_t)strtoul(key, NULL, 10);
        e.type = type[0];
        e.name = (char *)unhex(name, &n);
        if (e.type == 'n') e.num = (int32_t)strtol(value, NULL, 10);
        else e.data = unhex(value, &e.len);
        ents = realloc(ents, (nents + 1) * sizeof *ents);
        ents[nents++] = e;
    }
    free(line);
    if (f) fclose(f);
    else seed_product();
}

static void store_save(void)
{
    char path[4096], tmp[4200];
    store_path(path, sizeof path, "store");
    snprintf(tmp, sizeof tmp, "%s.%d", path, (int)getpid());
    FILE *f = fopen(tmp, "w");
    if (!f) return;
    for (size_t i = 0; i < nents; i++) {
        struct entry *e = &ents[i];
        char *n = hex((unsigned char *)e->name, strlen(e->name));
        char *v = e->type == 'n' ? NULL : hex(e->data, e->len);
        if (v) fprintf(f, "%u %c %s %s\n", e->key, e->type, n, v);
        else fprintf(f, "%u %c %s %d\n", e->key, e->type, n, e->num);
        free(n);
        free(v);
    }
    fclose(f);
    rename(tmp, path);
}

/* Every call works on the store under the process mutex and the file lock, reloaded first, saved if changed. */
static void begin(void)
{
    pthread_mutex_lock(&mutex);
    if (lockfd < 0) {
        char path[4096];
        store_path(path, sizeof path, "lock");
        lockfd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0644);
    }
    if (lockfd >= 0) flock(lockfd, LOCK_EX);
    store_load();
    dirty = 0;
}

static void end(void)
{
    if (dirty) store_save();
    if (lockfd >= 0) flock(lockfd, LOCK_UN);
    pthread_mutex_unlock(&mutex);
}

static struct entry *find(uint32_t key, const char *name)
{
    for (size_t i = 0; i < nents; i++)
        if (ents[i].key == key && strcmp(ents[i].name, name ? name : "") == 0) return &ents[i];
    return NULL;
}

static struct entry *put(uint32_t key, const char *name, char type)
{
    struct entry *e = find(key, name);
    if (!e) {
        ents = realloc(ents, (nents + 1) * sizeof *ents);
        e = &ents[nents++];
        memset(e, 0, sizeof *e);
        e->key = key;
        e->name = strdup(name ? name : "");
    }
    free(e->data);
    e->data = NULL;
    e->len = 0;
    e->type = type;
    dirty = 1;
    return e;
}

static void remove_entry(uint32_t key, const char *name)
{
    struct entry *e = find(key, name);
    if (!e) return;
    clear_entry(e);
    *e = ents[--nents];
    dirty = 1;
}

static void put_num(uint32_t key, const char *name, int32_t v) { put(key, name, 'n')->num = v; }

static void put_data(uint32_t key, const char *name, char type, const void *p, uint32_t n)
{
    struct entry *e = put(key, name, type);
    e->data = malloc(n + 1);
    memcpy(e->data, p, n);
    e->data[n] = 0;
    e->len = n;
}

static void put_text(uint32_t key, const char *name, const char *s) { put_data(key, name, 't', s ? s : "", (uint32_t)strlen(s ? s : "")); }

static int32_t num(const char *name, int32_t fallback)
{
    struct entry *e = find(K_ENGINE, name);
    return e && e->type == 'n' ? e->num : fallback;
}

static const char *text(const char *name, const char *fallback)
{
    struct entry *e = find(K_ENGINE, name);
    return e && e->type == 't' ? (const char *)e->data : fallback;
}

static void count(const char *name) { put_num(K_ENGINE, name, num(name, 0) + 1); }

/* A name sent as UTF-16 (may be NULL), as UTF-8 for the store. */
static char *utf8(const WCHAR *s) { return s ? dev_utf8(s) : strdup(""); }

/* ---- notifications ---- */
static void notify(int32_t code, uint32_t v1, uint32_t v2)
{
    struct { int32_t code; uint32_t v1, v2; } m = { code, v1, v2 };
    dev_queue_write(QUEUE, &m, sizeof m);
}

/* ---- infected items: K_ITEM entries named by id, text "status\tpath" ---- */
struct item { uint32_t id, status; char *path; };

static int item_get(uint32_t id, struct item *it)
{
    char name[16];
    snprintf(name, sizeof name, "%u", id);
    struct entry *e = find(K_ITEM, name);
    if (!e || e->type != 't') return 0;
    char *tab = strchr((char *)e->data, '\t');
    it->id = id;
    it->status = (uint32_t)strtoul((char *)e->data, NULL, 10);
    it->path = strdup(tab ? tab + 1 : "");
    return 1;
}

static void item_put(const struct item *it)
{
    char name[16], *s = malloc(strlen(it->path) + 16);
    snprintf(name, sizeof name, "%u", it->id);
    sprintf(s, "%u\t%s", it->status, it->path);
    put_text(K_ITEM, name, s);
    free(s);
}

static void item_remove(uint32_t id)
{
    char name[16];
    snprintf(name, sizeof name, "%u", id);
    remove_entry(K_ITEM, name);
    notify(EV_ITEM_REMOVED, id, 0);
}

static uint32_t item_count(int infected_only)
{
    uint32_t n = 0;
    for (size_t i = 0; i < nents; i++)
        if (ents[i].key == K_ITEM && (!infected_only || strtoul((char *)ents[i].data, NULL, 10) == ST_INFECTED)) n++;
    return n;
}

/* An item's file in quarantine: quarantine/<id>/<its file name>. */
static void quarantine_path(char *out, size_t size, uint32_t id, const char *path)
{
    const char *name = strrchr(path, '\\'), *slash = strrchr(path, '/');
    if (!name || (slash && slash > name)) name = slash;
    snprintf(out, size, "%s/quarantine", dev_root());
    mkdir(out, 0755);
    snprintf(out + strlen(out), size - strlen(out), "/%u", id);
    mkdir(out, 0755);
    snprintf(out + strlen(out), size - strlen(out), "/%s", name ? name + 1 : path);
}

static int copy_file(const char *from, const char *to)
{
    FILE *in = fopen(from, "rb"), *out = in ? fopen(to, "wb") : NULL;
    char buf[65536];
    size_t n;
    int ok = out != NULL;
    while (ok && (n = fread(buf, 1, sizeof buf, in)) > 0) ok = fwrite(buf, 1, n, out) == n;
    if (in) fclose(in);
    if (out && fclose(out) != 0) ok = 0;
    if (!ok && out) unlink(to);
    return ok;
}

/* Moves a file, copying when rename cannot cross file systems. */
static int move_file(const char *from, const char *to)
{
    if (rename(from, to) == 0) return 1;
    if (!copy_file(from, to)) return 0;
    unlink(from);
    return 1;
}

/* ---- scanning ---- */
static volatile int aborted, walking, running_scan;

/* 0 clean, 1 infected, -1 unreadable. */
static int file_infected(const char *host)
{
    FILE *f = fopen(host, "rb");
    if (!f) return -1;
    size_t keep = sizeof test_string - 2, have = 0, n;
    char buf[65536 + sizeof test_string];
    int found = 0;
    while (!found && (n = fread(buf + have, 1, 65536, f)) > 0) {
        have += n;
        found = memmem(buf, have, test_string, sizeof test_string - 1) != NULL;
        if (have > keep) {
            memmove(buf, buf + have - keep, keep);
            have = keep;
        }
    }
    fclose(f);
    return found;
}

/* The quarantine keeps its files harmless: a scan does not report them again. */
static int in_quarantine(const char *host)
{
    char q[4096], *real = realpath(host, NULL), *root = realpath(dev_root(), NULL);
    snprintf(q, sizeof q, "%s/quarantine/", root ? root : dev_root());
    int in = real && strncmp(real, q, strlen(q)) == 0;
    free(real);
    free(root);
    return in;
}

/* Scans one file by its device path (UTF-8): 0 scanned, 1 aborted, 2 failed; *id and *status name the item when infected. */
static int scan_path(const char *path, uint32_t *id, uint32_t *status)
{
    *id = *status = 0;
    if (aborted) return 1;
    char *host = dev_host_path8(path);
    int r = in_quarantine(host) ? 0 : file_infected(host);
    free(host);
    count("scan.scanned");
    count("stat.scanned");
    if (r < 0) {
        count("stat.errors");
        return 2;
    }
    if (r == 0) return 0;
    struct item it = {0};
    for (size_t i = 0; i < nents && !it.id; i++) {
        struct item x;
        if (ents[i].key == K_ITEM && item_get((uint32_t)strtoul(ents[i].name, NULL, 10), &x)) {
            if (x.status == ST_INFECTED && strcmp(x.path, path) == 0) it = x;
            else free(x.path);
        }
    }
    count("scan.found");
    count("stat.infected");
    if (it.id) {
        notify(EV_FILE_SCANNED, it.id, it.status);
    } else {
        it.id = (uint32_t)num("item.next", 1);
        put_num(K_ENGINE, "item.next", (int32_t)it.id + 1);
        it.status = ST_INFECTED;
        it.path = strdup(path);
        item_put(&it);
        notify(EV_THREAT_FOUND, it.id, it.status);
    }
    *id = it.id;
    *status = it.status;
    free(it.path);
    return 0;
}

static void scan_finished(void)
{
    char stamp[32];
    time_t t = time(NULL);
    struct tm tm;
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", gmtime_r(&t, &tm));
    put_text(K_ENGINE, "last.time", stamp);
    put_text(P_LAST_SCAN, "", stamp);
    put_num(K_ENGINE, "last.scanned", num("scan.scanned", 0));
    put_num(K_ENGINE, "last.found", num("scan.found", 0));
}

static void scan_started(void)
{
    aborted = 0;
    put_num(K_ENGINE, "scan.scanned", 0);
    put_num(K_ENGINE, "scan.found", 0);
}

/* The engine's own scan of a folder tree (StartSession/NativeScan), on a thread of its own. */
static void walk(const char *path)
{
    char *host = dev_host_path8(path);
    DIR *d = opendir(host);
    free(host);
    struct dirent *de;
    while (d && !aborted && (de = readdir(d))) {
        if (!strcmp(de->d_name, ".") || !strcmp(de->d_name, "..")) continue;
        char *child = malloc(strlen(path) + strlen(de->d_name) + 2);
        sprintf(child, "%s\\%s", path, de->d_name);
        char *h = dev_host_path8(child);
        struct stat st;
        int dir = stat(h, &st) == 0 && S_ISDIR(st.st_mode);
        free(h);
        for (int paused = 1; paused && !aborted; ) {   /* a suspended engine (OpenSession/Pause, from any program) waits */
            begin();
            paused = num("scan.paused", 0);
            end();
            if (paused) usleep(100000);
        }
        if (dir) {
            walk(child);
        } else {
            uint32_t id, status;
            begin();
            scan_path(child, &id, &status);
            end();
        }
        free(child);
    }
    if (d) closedir(d);
}

static void *scan_thread(void *arg)
{
    char *path = arg;
    notify(EV_SCAN_STARTED, 0, 0);
    walk(path);
    begin();
    if (!aborted) scan_finished();
    uint32_t scanned = (uint32_t)num("scan.scanned", 0), found = (uint32_t)num("scan.found", 0);
    end();
    running_scan = 0;
    notify(EV_SCAN_FINISHED, scanned, found);
    free(path);
    return NULL;
}

static int start_scan(const WCHAR *wpath)
{
    char *path = utf8(wpath), *host = dev_host_path8(path);
    struct stat st;
    int ok = stat(host, &st) == 0 && S_ISDIR(st.st_mode);
    free(host);
    if (!ok) {
        free(path);
        return RUN_REJECTED;
    }
    if (running_scan || walking) {
        free(path);
        return RUN_BUSY;
    }
    scan_started();
    running_scan = 1;
    pthread_t t;
    pthread_create(&t, NULL, scan_thread, path);
    pthread_detach(t);
    return RUN_STARTED;
}

/* SetPriority/SetFlags: delete, release or quarantine an item's file. */
static int item_action(uint32_t id, int action)
{
    struct item it;
    if (!item_get(id, &it)) return 0;
    char q[4096], *host = dev_host_path8(it.path);
    quarantine_path(q, sizeof q, id, it.path);
    const char *where = it.status == ST_QUARANTINED ? q : host;
    int ok = 0;
    if (action == ACT_DELETE) {
        ok = unlink(where) == 0 || access(where, F_OK) != 0;
        if (ok) {
            item_remove(id);
            count("stat.deleted");
        }
    } else if (action == ACT_QUARANTINE && it.status == ST_INFECTED) {
        ok = move_file(host, q);
        if (ok) {
            it.status = ST_QUARANTINED;
            count("stat.quarantined");
            notify(EV_FILE_SCANNED, id, it.status);
            notify(EV_ITEM_QUARANTINED, id, 0);
        }
    } else if (action == ACT_RELEASE && it.status == ST_QUARANTINED) {
        ok = move_file(q, host);
        if (ok) {
            it.status = ST_INFECTED;
            count("stat.released");
            notify(EV_FILE_SCANNED, id, it.status);
        }
    }
    if (ok && action != ACT_DELETE) item_put(&it);
    *strrchr(q, '/') = 0;
    rmdir(q);   /* the item's quarantine folder, once empty */
    free(host);
    free(it.path);
    return ok;
}

/* ---- firewall rules: K_RULES entries named by rule set, block = uint32 name size + records ---- */
/* The firewall's own rules, which every rule set starts with (and Reset brings back): predefined (Station 1),
 * enabled, outgoing; the two web rules are one group (Category 1). Record words: 0 enabled, 2 station,
 * 3 category, 6 number, 7 direction, 9 protocol, 15 port mode (1 one port), 16/17 first/last port. */
static void default_rules(const char *name)
{
    static const struct { const char *name; uint32_t category, protocol, port; } rules[] = {
        { "Web browsing", 1, 6, 80 }, { "Web browsing", 1, 6, 443 }, { "Name service", 0, 17, 53 } };
    const uint32_t n = sizeof rules / sizeof rules[0], nameSize = 64, stride = RULE_SIZE + nameSize;
    unsigned char block[4 + sizeof rules / sizeof rules[0] * (RULE_SIZE + 64)] = {0};
    memcpy(block, &nameSize, 4);
    for (uint32_t i = 0; i < n; i++) {
        uint32_t *r = (uint32_t *)(block + 4 + i * stride);
        r[0] = 1; r[2] = 1; r[3] = rules[i].category; r[6] = i + 1; r[9] = rules[i].protocol;
        r[15] = 1; r[16] = r[17] = rules[i].port;
        dev_put_utf16((WCHAR *)(r + RULE_SIZE / 4), nameSize / 2, rules[i].name);
    }
    put_data(K_RULES, name, 'b', block, sizeof block);
}

static int list_rules(const WCHAR *wname, int reload, uint32_t nameLength, uint32_t *count_io, unsigned char *buffer)
{
    char *name = utf8(wname);
    if (reload) remove_entry(K_RULES, name);
    struct entry *e = find(K_RULES, name);
    if (!e) {
        default_rules(name);
        e = find(K_RULES, name);
    }
    free(name);
    uint32_t size = 0, n = 0;
    if (e && e->len >= 4) {
        memcpy(&size, e->data, 4);
        n = (e->len - 4) / (RULE_SIZE + size);
    }
    if (buffer) {
        uint32_t stride = RULE_SIZE + nameLength * 2, src = RULE_SIZE + size;
        n = n < *count_io ? n : *count_io;
        for (uint32_t i = 0; i < n; i++) {
            unsigned char *to = buffer + i * stride, *from = e->data + 4 + i * src;
            memset(to, 0, stride);
            memcpy(to, from, RULE_SIZE + (size < nameLength * 2 ? size : nameLength * 2));
            if (nameLength) memset(to + stride - 2, 0, 2);
        }
    }
    *count_io = n;
    return n > 0;
}

static void save_rules(const WCHAR *wname, uint32_t nameSize, uint32_t n, const unsigned char *rules)
{
    char *name = utf8(wname);
    uint32_t len = 4 + n * (RULE_SIZE + nameSize);
    unsigned char *block = malloc(len);
    memcpy(block, &nameSize, 4);
    if (n) memcpy(block + 4, rules, len - 4);
    put_data(K_RULES, name, 'b', block, len);
    free(block);
    free(name);
}

/* ---- the driver entry ---- */
/* Request layouts (C# classes with sequential layout; strings are UTF-16 pointers). */
struct flag { int32_t value; };
struct u32 { uint32_t value; };
struct pair { uint32_t first, second; };
struct scanfile { WCHAR *path; uint32_t found, detail; };
struct session { WCHAR *name; int32_t flags; WCHAR *user, *password; };
struct items { uint32_t capacity, count; uint32_t *buffer; };
struct nameq { uint32_t id, status, length; WCHAR *buffer; int32_t first, second; };
struct attrs { uint32_t id, status, size; int32_t flag; };
struct textq { uint32_t id, status, length; WCHAR *buffer; };
struct stamp { uint32_t length; WCHAR *buffer; uint32_t scanned, found; };
struct wname { WCHAR *name; };
struct rulelist { WCHAR *name; int32_t reload; uint32_t nameLength; };
struct rulelist_out { int32_t result; uint32_t count; unsigned char *buffer; };
struct rulesave { WCHAR *name; uint32_t nameSize, count; unsigned char *rules; };
struct buffer { uint32_t length; WCHAR *buffer; };
struct keyvalue { uint32_t key; int32_t value; };
struct keybuffer { uint32_t key, length; void *buffer; };
struct keytext { uint32_t key; WCHAR *value; };
struct keynamevalue { uint32_t key; WCHAR *name; int32_t value; };
struct keynamebuffer { uint32_t key; WCHAR *name; uint32_t length; void *buffer; };
struct flagtext { int32_t flag; WCHAR *text; };
struct stamps { uint32_t length; WCHAR *first, *second, *third; int32_t action; };
struct install { WCHAR *path; int32_t replace; WCHAR *key, *previousKey; };

enum {
    SET_ABORT = 2048, SCAN_FILE, START_SESSION, SET_MODE, QUERY_READY, IS_SCAN_ACTIVE, OPEN_SESSION, CLOSE_SESSION, SET_OPTION, GET_VERSION,
    GET_TOTAL = 2058, GET_UNRESOLVED, READ_ITEMS, QUERY_NAME, GET_ATTRIBUTES, READ_STRING, DETACH, SET_PRIORITY,
    QUERY_LICENSE = 2066, SET_BROWSING, SET_NETWORK, QUERY_TIMESTAMP, QUERY_ACTIVATED,
    FW_IS_RUNNING = 2077, FW_SELECT = 2080, FW_LIST, FW_SAVE, FW_VERSION, FW_STATISTICS, FW_REFRESH, FW_SET_LOG, FW_GET_LOG,
    SV_CONNECTED = 2088, SV_LEVEL, SV_RESTART, SV_PRESENT, SV_STATUS, SV_SECURE, SV_ENABLED, SV_SET_REALTIME, SV_SET_AUTOSTART,
    SV_INITIALIZE, SV_VERIFIED, SV_SHUTDOWN, SV_LOADED, SV_INSTALLED,
    PREF_BEGIN = 2102, PREF_END, GET_FLAG, GET_NUMBER, READ_TEXT, READ_BLOCK, SET_FLAG, SET_NUMBER, SET_TEXT, WRITE_BLOCK,
    GET_NAMED_FLAG, GET_NAMED_NUMBER, READ_NAMED_TEXT, READ_NAMED_BLOCK,
    AT_SET_PASSWORD = 2116, AT_CHECK_PASSWORD, AT_COMMAND, AT_FLAGS, AT_OPTION1, AT_OPTION2, AT_OPTION3, AT_OPTION_TEXT, AT_TIMESTAMPS,
    UPDATE_STATUS = 2125, UPDATE_INSTALL, UPDATE_RESULT, CLEAR_ACTIVATION, START_UPDATE,
};

/* Sizes of the requests each function needs (0: none). */
static unsigned need(unsigned fn)
{
    switch (fn) {
    case SCAN_FILE: return sizeof(struct scanfile);
    case START_SESSION: return sizeof(struct session);
    case GET_VERSION: return 4 * sizeof(uint32_t);
    case READ_ITEMS: return sizeof(struct items);
    case QUERY_NAME: return sizeof(struct nameq);
    case GET_ATTRIBUTES: return sizeof(struct attrs);
    case READ_STRING: return sizeof(struct textq);
    case DETACH: case SET_PRIORITY: return sizeof(struct pair);
    case QUERY_TIMESTAMP: return sizeof(struct stamp);
    case FW_SELECT: case AT_SET_PASSWORD: case AT_CHECK_PASSWORD: return sizeof(struct wname);
    case FW_LIST: return sizeof(struct rulelist);
    case FW_SAVE: return sizeof(struct rulesave);
    case FW_VERSION: return 3 * sizeof(uint32_t);
    case FW_STATISTICS: return 8 * sizeof(uint32_t);
    case SV_LEVEL: return sizeof(struct buffer);
    case SV_STATUS: case SV_SET_AUTOSTART: return 2 * sizeof(int32_t);
    case GET_FLAG: case GET_NUMBER: case SET_FLAG: case SET_NUMBER: return sizeof(struct keyvalue);
    case READ_TEXT: case READ_BLOCK: case WRITE_BLOCK: return sizeof(struct keybuffer);
    case SET_TEXT: return sizeof(struct keytext);
    case GET_NAMED_FLAG: case GET_NAMED_NUMBER: return sizeof(struct keynamevalue);
    case READ_NAMED_TEXT: case READ_NAMED_BLOCK: return sizeof(struct keynamebuffer);
    case AT_OPTION_TEXT: return sizeof(struct flagtext);
    case AT_TIMESTAMPS: return sizeof(struct stamps);
    case UPDATE_STATUS: case UPDATE_RESULT: case START_UPDATE: return 3 * sizeof(int32_t);
    case UPDATE_INSTALL: return sizeof(struct install);
    case SET_ABORT: case SET_MODE: case SET_OPTION: case GET_TOTAL: case GET_UNRESOLVED: case SET_BROWSING: case SET_NETWORK:
    case FW_SET_LOG: case FW_GET_LOG: case SV_CONNECTED: case SV_SET_REALTIME: case AT_FLAGS: case AT_OPTION1: case AT_OPTION2:
    case AT_OPTION3:
        return sizeof(int32_t);
    default: return 0;
    }
}

/* Writes a UTF-8 text as UTF-16 into a caller's buffer of length characters (and a NUL). */
static void put_out(WCHAR *buffer, uint32_t length, const char *s)
{
    if (buffer) dev_put_utf16(buffer, length + 1, s ? s : "");
}

static int read_block(struct entry *e, void *buffer, uint32_t *length)
{
    if (!e || e->type != 'b' || !buffer) return 0;
    uint32_t n = e->len < *length ? e->len : *length;
    memcpy(buffer, e->data, n);
    int fits = e->len <= *length;
    *length = n;
    return fits;
}

static int32_t get_int(uint32_t key, const WCHAR *wname, int32_t *value)
{
    char *name = utf8(wname);
    struct entry *e = find(key, name);
    free(name);
    if (!e || e->type != 'n') return 0;
    *value = e->num;
    return 1;
}

static int32_t get_text(uint32_t key, const WCHAR *wname, WCHAR *buffer, uint32_t length)
{
    char *name = utf8(wname);
    struct entry *e = find(key, name);
    free(name);
    int found = e && e->type == 't';
    put_out(buffer, length, found ? (char *)e->data : "");
    return found;
}

static int32_t call(unsigned fn, void *in, void *out)
{
    struct item it;
    switch (fn) {
    case SET_ABORT:
        if (((struct flag *)in)->value) aborted = 1;
        else { scan_started(); walking = 1; }
        return 1;
    case SCAN_FILE: {
        struct scanfile *r = in;
        char *path = utf8(r->path);
        int32_t result = scan_path(path, &r->found, &r->detail);
        free(path);
        return result;
    }
    case START_SESSION: return start_scan(((struct session *)in)->name);
    case SET_MODE:
        if (((struct flag *)in)->value) scan_finished();
        walking = 0;
        return 1;
    case QUERY_READY: return 1;
    case IS_SCAN_ACTIVE: return walking || running_scan;
    case OPEN_SESSION: case CLOSE_SESSION: put_num(K_ENGINE, "scan.paused", fn == OPEN_SESSION); return 1;
    case SET_OPTION: put_num(K_ENGINE, "scan.option", ((struct flag *)in)->value != 0); return 1;
    case GET_VERSION: {
        uint32_t *v = in;
        v[0] = 6; v[1] = 1; v[2] = 16361;
        v[3] = (uint32_t)num("db.version", 1);
        return 1;
    }
    case GET_TOTAL: ((struct u32 *)in)->value = item_count(0); return 1;
    case GET_UNRESOLVED: ((struct u32 *)in)->value = item_count(1); return 1;
    case READ_ITEMS: {
        struct items *r = in;
        uint32_t n = 0;
        for (size_t i = 0; i < nents && n < r->capacity; i++)
            if (ents[i].key == K_ITEM && item_get((uint32_t)strtoul(ents[i].name, NULL, 10), &it)) {
                r->buffer[2 * n] = it.id;
                r->buffer[2 * n + 1] = it.status;
                n++;
                free(it.path);
            }
        r->count = n;
        return 1;
    }
    case QUERY_NAME: {
        struct nameq *r = in;
        if (!item_get(r->id, &it)) return 0;
        char q[4096];   /* where the file is now */
        if (it.status == ST_QUARANTINED) quarantine_path(q, sizeof q, r->id, it.path);
        put_out(r->buffer, r->length ? r->length - 1 : 0, it.status == ST_QUARANTINED ? q : it.path);
        r->first = it.status == ST_QUARANTINED;
        r->second = 1;
        free(it.path);
        return 1;
    }
    case GET_ATTRIBUTES: {
        struct attrs *r = in;
        if (!item_get(r->id, &it)) return 0;
        r->size = (uint32_t)strlen(THREAT);
        r->flag = it.status == ST_INFECTED;
        free(it.path);
        return 1;
    }
    case READ_STRING: {
        struct textq *r = in;
        if (!item_get(r->id, &it)) return 0;
        put_out(r->buffer, r->length ? r->length - 1 : 0, THREAT);
        free(it.path);
        return 1;
    }
    case DETACH: {
        /* Refresh: nonzero when the caller's state of the item is out of date; an infected file gone is dropped. */
        struct pair *r = in;
        if (!item_get(r->first, &it)) return 0;
        char *host = dev_host_path8(it.path);
        int gone = it.status == ST_INFECTED && access(host, F_OK) != 0, changed = gone || it.status != r->second;
        if (gone) item_remove(r->first);
        free(host);
        free(it.path);
        return changed;
    }
    case SET_PRIORITY: return item_action(((struct pair *)in)->first, (int)((struct pair *)in)->second);
    case QUERY_LICENSE: case QUERY_ACTIVATED: return 0;
    case SET_BROWSING: put_num(P_TRACKED, "", ((struct flag *)in)->value != 0); return 1;
    case SET_NETWORK: put_num(P_SYNCED, "", ((struct flag *)in)->value != 0); return 1;
    case QUERY_TIMESTAMP: {
        struct stamp *r = in;
        put_out(r->buffer, r->length, text("last.time", ""));
        r->scanned = (uint32_t)num("last.scanned", 0);
        r->found = (uint32_t)num("last.found", 0);
        return 1;
    }
    case FW_IS_RUNNING: return 1;
    case FW_SELECT: {
        char *name = utf8(((struct wname *)in)->name);
        put_text(K_ENGINE, "fw.level", name);
        free(name);
        return 1;
    }
    case FW_LIST: {
        struct rulelist *r = in;
        struct rulelist_out *o = out;
        if (!o) return 0;
        o->result = list_rules(r->name, r->reload, r->nameLength, &o->count, o->buffer);
        return o->result;
    }
    case FW_SAVE: {
        struct rulesave *r = in;
        save_rules(r->name, r->nameSize, r->count, r->rules);
        return 1;
    }
    case FW_VERSION: {
        uint32_t *v = in;
        v[0] = 1; v[1] = 0; v[2] = 0;
        return 1;
    }
    case FW_STATISTICS:
        /* The firewall's connection counts (opened, blocked, warned); the stand-in filters no traffic. */
        memset(in, 0, 8 * sizeof(uint32_t));
        return 1;
    case FW_REFRESH: return 1;
    case FW_SET_LOG: put_num(K_ENGINE, "fw.log", ((struct flag *)in)->value != 0); return 1;
    case FW_GET_LOG: ((struct flag *)in)->value = num("fw.log", 0); return 1;
    case SV_CONNECTED: ((struct flag *)in)->value = num("service.running", 1); return 1;
    case SV_LEVEL: {
        /* The firewall works at the level set; a rule set applied by name stands until a level is set. */
        struct entry *e = find(K_LEVEL, "");
        const char *level = e && e->type == 't' && e->len ? (const char *)e->data : text("fw.level", "Normal");
        put_out(((struct buffer *)in)->buffer, ((struct buffer *)in)->length, level);
        return 1;
    }
    case SV_RESTART: put_num(K_ENGINE, "service.running", 1); return 1;
    case SV_SHUTDOWN: put_num(K_ENGINE, "service.running", 0); return 1;
    case SV_PRESENT: case SV_SECURE: case SV_INITIALIZE: case SV_INSTALLED: return 1;
    case SV_STATUS: {
        int32_t *v = in;
        v[0] = num("service.running", 1);
        v[1] = num("realtime", 1);
        return 1;
    }
    case SV_ENABLED: return num("realtime", 1);
    case SV_SET_REALTIME: put_num(K_ENGINE, "realtime", ((struct flag *)in)->value != 0); return 1;
    case SV_SET_AUTOSTART: put_num(K_ENGINE, "autostart", ((struct flag *)in)->value != 0); return 1;
    case SV_VERIFIED: case SV_LOADED: return num("service.running", 1);
    case PREF_BEGIN: case PREF_END: return 1;
    case GET_FLAG: case GET_NUMBER: {
        struct keyvalue *r = in;
        int32_t v = 0, ok = get_int(r->key, NULL, &v);
        if (ok) r->value = fn == GET_FLAG ? v != 0 : v;
        return ok;
    }
    case GET_NAMED_FLAG: case GET_NAMED_NUMBER: {
        struct keynamevalue *r = in;
        int32_t v = 0, ok = get_int(r->key, r->name, &v);
        if (ok) r->value = fn == GET_NAMED_FLAG ? v != 0 : v;
        return ok;
    }
    case READ_TEXT: return get_text(((struct keybuffer *)in)->key, NULL, ((struct keybuffer *)in)->buffer, ((struct keybuffer *)in)->length);
    case READ_NAMED_TEXT: {
        struct keynamebuffer *r = in;
        return get_text(r->key, r->name, r->buffer, r->length);
    }
    case READ_BLOCK: {
        struct keybuffer *r = in;
        return read_block(find(r->key, ""), r->buffer, &r->length);
    }
    case READ_NAMED_BLOCK: {
        struct keynamebuffer *r = in;
        char *name = utf8(r->name);
        int ok = read_block(find(r->key, name), r->buffer, &r->length);
        free(name);
        return ok;
    }
    case SET_FLAG: put_num(((struct keyvalue *)in)->key, "", ((struct keyvalue *)in)->value != 0); return 1;
    case SET_NUMBER: put_num(((struct keyvalue *)in)->key, "", ((struct keyvalue *)in)->value); return 1;
    case SET_TEXT: {
        char *s = utf8(((struct keytext *)in)->value);
        put_text(((struct keytext *)in)->key, "", s);
        free(s);
        return 1;
    }
    case WRITE_BLOCK: {
        struct keybuffer *r = in;
        if (!r->buffer && r->length) return 0;
        put_data(r->key, "", 'b', r->buffer, r->length);
        return 1;
    }
    case AT_SET_PASSWORD: {
        char *s = utf8(((struct wname *)in)->name);
        put_text(K_ENGINE, "at.password", s);
        free(s);
        return 1;
    }
    case AT_CHECK_PASSWORD: {
        char *s = utf8(((struct wname *)in)->name);
        int same = strcmp(s, text("at.password", "")) == 0;
        free(s);
        return same;
    }
    case AT_COMMAND: return 1;
    case AT_FLAGS: put_num(K_ENGINE, "at.flags", ((struct flag *)in)->value); return 1;
    case AT_OPTION1: put_num(P_COMPACT, "", ((struct flag *)in)->value != 0); return 1;
    case AT_OPTION2: put_num(P_ROUNDED, "", ((struct flag *)in)->value != 0); return 1;
    case AT_OPTION3: put_num(P_MUTED, "", ((struct flag *)in)->value != 0); return 1;
    case AT_OPTION_TEXT: {
        struct flagtext *r = in;
        char *s = utf8(r->text);
        put_num(P_SHADOWED, "", r->flag != 0);
        put_text(P_NICKNAME, "", s);
        free(s);
        return 1;
    }
    case AT_TIMESTAMPS: {
        /* No remote command has run on this device: no times, no action. */
        struct stamps *r = in;
        put_out(r->first, r->length, "");
        put_out(r->second, r->length, "");
        put_out(r->third, r->length, "");
        r->action = 0;
        return 1;
    }
    case UPDATE_STATUS: {
        int32_t *v = in;
        v[0] = num("update.security", 0);
        v[1] = num("update.quiet", 0);
        v[2] = num("update.software", 0);
        return 1;
    }
    case START_UPDATE: {
        /* The main program starts the Updater: the modes UPDATE_STATUS then answers, until the run's result. */
        int32_t *v = in;
        put_num(K_ENGINE, "update.security", v[0] != 0);
        put_num(K_ENGINE, "update.quiet", v[1] != 0);
        put_num(K_ENGINE, "update.software", v[2] != 0);
        return 1;
    }
    case UPDATE_INSTALL: {
        /* A downloaded virus database: kept as engine/database, the definitions counter goes up. */
        struct install *r = in;
        char *path = utf8(r->path), *host = dev_host_path8(path), db[4096];
        store_path(db, sizeof db, "database");
        int ok = (r->replace || access(db, F_OK) != 0) && copy_file(host, db);
        free(path);
        free(host);
        if (ok) put_num(K_ENGINE, "db.version", num("db.version", 1) + 1);
        return ok;
    }
    case UPDATE_RESULT: {
        int32_t *v = in;
        put_num(K_ENGINE, "update.result", v[0]);
        put_num(K_ENGINE, "update.security", 0);
        put_num(K_ENGINE, "update.quiet", 0);
        put_num(K_ENGINE, "update.software", 0);
        notify(EV_UPDATE_FINISHED, (uint32_t)v[0], (uint32_t)v[2]);
        return 1;
    }
    case CLEAR_ACTIVATION: return 1;   /* never activated */
    }
    return -1;
}

int FSS_IOControl(unsigned code, const void *in, unsigned inSize, void *out, unsigned outSize, unsigned *returned)
{
    unsigned fn = (code >> 2) & 0xFFF;
    if (returned) *returned = 0;
    if (inSize < need(fn) || (need(fn) && !in) || (fn == FW_LIST && (!out || outSize < sizeof(struct rulelist_out)))) {
        dev_error(ERROR_INVALID_PARAMETER);
        return 0;
    }
    begin();
    int32_t result = call(fn, (void *)in, outSize >= sizeof(int32_t) ? out : NULL);
    end();
    if (result < 0) {
        dev_error(ERROR_NOT_SUPPORTED);
        return 0;
    }
    if (out && outSize >= sizeof(int32_t)) {
        *(int32_t *)out = result;
        if (returned) *returned = outSize;
    }
    dev_error(0);
    return 1;
}
