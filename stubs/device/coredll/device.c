/* Stand-in for the device (coredll): the device folder, paths, UTF-16 strings, records and the handle table. */
#define _GNU_SOURCE
#include "device.h"
#include <dirent.h>
#include <dlfcn.h>
#include <limits.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

static char root[PATH_MAX];
static pthread_once_t root_once = PTHREAD_ONCE_INIT;

static void make_dirs(const char *path)
{
    char buf[PATH_MAX];
    snprintf(buf, sizeof buf, "%s", path);
    for (char *p = buf + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(buf, 0755); *p = '/'; }
    mkdir(buf, 0755);
}

const char *dev_bin_dir(void)
{
    static char dir[PATH_MAX];
    if (!dir[0]) {
        Dl_info info;
        char real[PATH_MAX];
        dladdr((void *)dev_bin_dir, &info);
        snprintf(dir, sizeof dir, "%s", realpath(info.dli_fname, real) ? real : info.dli_fname);
        char *slash = strrchr(dir, '/');
        if (slash) *slash = 0; else strcpy(dir, ".");
    }
    return dir;
}

static void init_root(void)
{
    const char *env = getenv("CE_ROOT");
    if (env && *env) snprintf(root, sizeof root, "%s", env);
    else snprintf(root, sizeof root, "%s/device", dev_bin_dir());
    char real[PATH_MAX];
    make_dirs(root);
    if (realpath(root, real)) snprintf(root, sizeof root, "%s", real);
    /* the folders every device has */
    static const char *folders[] = { "Windows", "Windows/Start Menu/Programs", "Windows/StartUp", "My Documents",
                                     "Program Files", DEV_INSTALL_FOLDER, "Temp", "Application Data", ".kernel" };
    for (size_t i = 0; i < sizeof folders / sizeof *folders; i++) {
        char path[PATH_MAX + 32];
        snprintf(path, sizeof path, "%s/%s", root, folders[i]);
        make_dirs(path);
    }
    /* the installed product's folder (its AppPath) holds the files it ships beside its programs */
    static const char *installed[] = { "Disclaimer.txt" };
    for (size_t i = 0; i < sizeof installed / sizeof *installed; i++) {
        char from[PATH_MAX + 32], to[PATH_MAX + 64];
        snprintf(from, sizeof from, "%s/%s", dev_bin_dir(), installed[i]);
        snprintf(to, sizeof to, "%s/" DEV_INSTALL_FOLDER "/%s", root, installed[i]);
        FILE *in = fopen(from, "rb"), *out = in && access(to, F_OK) != 0 ? fopen(to, "wb") : NULL;
        char buf[4096];
        size_t n;
        while (out && (n = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, n, out);
        if (out) fclose(out);
        if (in) fclose(in);
    }
}

const char *dev_root(void)
{
    pthread_once(&root_once, init_root);
    return root;
}

const char *dev_setting(const char *name, const char *fallback)
{
    const char *v = getenv(name);
    return v && *v ? v : fallback;
}

size_t dev_wlen(const WCHAR *s)
{
    size_t n = 0;
    if (s) while (s[n]) n++;
    return n;
}

char *dev_utf8n(const WCHAR *s, size_t max)
{
    if (!s) return NULL;
    size_t n = 0;
    while (n < max && s[n]) n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = (char)(0xC0 | c >> 6); *o++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { *o++ = (char)(0xE0 | c >> 12); *o++ = (char)(0x80 | (c >> 6 & 0x3F)); *o++ = (char)(0x80 | (c & 0x3F)); }
        else { *o++ = (char)(0xF0 | c >> 18); *o++ = (char)(0x80 | (c >> 12 & 0x3F)); *o++ = (char)(0x80 | (c >> 6 & 0x3F)); *o++ = (char)(0x80 | (c & 0x3F)); }
    }
    *o = 0;
    return out;
}

char *dev_utf8(const WCHAR *s)
{
    return dev_utf8n(s, (size_t)-1);
}

size_t dev_put_utf16(WCHAR *dst, size_t cap, const char *utf8)
{
    const unsigned char *p = (const unsigned char *)utf8;
    size_t n = 0;
    if (cap == 0) return 0;
    while (*p && n + 1 < cap) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = (c & 7) << 18; c |= (*p++ & 0x3F) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xE0) { c = (c & 15) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xC0) { c = (c & 31) << 6; c |= *p++ & 0x3F; }
        if (c >= 0x10000) {
            if (n + 2 >= cap) break;
            c -= 0x10000;
            dst[n++] = (WCHAR)(0xD800 + (c >> 10));
            dst[n++] = (WCHAR)(0xDC00 + (c & 0x3FF));
        } else {
            dst[n++] = (WCHAR)c;
        }
    }
    dst[n] = 0;
    return n;
}

/* Resolves each component under the device folder without regard to case, as the device's file system does. */
static void resolve_case(char *path, size_t start)
{
    char *p = path + start;
    while (*p == '/') p++;
    while (*p) {
        char *end = strchr(p, '/');
        if (end) *end = 0;
        struct stat st;
        if (stat(path, &st) != 0) {
            p[-1] = 0;
            DIR *d = opendir(p - 1 == path ? "/" : path);
            p[-1] = '/';
            if (d) {
                struct dirent *e;
                while ((e = readdir(d)))
                    if (strcasecmp(e->d_name, p) == 0) { memcpy(p, e->d_name, strlen(p)); break; }
                closedir(d);
            }
        }
        if (!end) break;
        *end = '/';
        p = end + 1;
    }
}

char *dev_host_path8(const char *in)
{
    const char *r = dev_root();
    size_t rl = strlen(r);
    char *s = strdup(in ? in : "");
    for (char *p = s; *p; p++) if (*p == '\\') *p = '/';
    if (strncmp(s, r, rl) == 0 && (s[rl] == '/' || s[rl] == 0)) {
        resolve_case(s, rl);
        return s;
    }
    if (s[0] == '/') {
        /* a host path when its first folder exists on the host (/work, /tmp, ...), else a device path */
        char first[PATH_MAX];
        const char *slash = strchr(s + 1, '/');
        size_t fl = slash ? (size_t)(slash - s) : strlen(s);
        snprintf(first, sizeof first, "%.*s", (int)fl, s);
        struct stat st;
        if (fl > 1 && stat(first, &st) == 0) return s;
    }
    char *out = malloc(rl + strlen(s) + 2);
    sprintf(out, "%s%s%s", r, s[0] == '/' ? "" : "/", s);
    free(s);
    size_t len = strlen(out);
    while (len > rl + 1 && out[len - 1] == '/') out[--len] = 0;
    resolve_case(out, rl);
    return out;
}

char *dev_host_path(const WCHAR *path)
{
    char *u = dev_utf8(path);
    char *h = dev_host_path8(u);
    free(u);
    return h;
}

void dev_record(const char *file, const char *fmt, ...)
{
    char path[PATH_MAX + 64];
    snprintf(path, sizeof path, "%s/%s", dev_root(), file);
    FILE *f = fopen(path, "a");
    if (!f) return;
    time_t t = time(NULL);
    struct tm tm;
    char stamp[32];
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", gmtime_r(&t, &tm));
    fprintf(f, "%s\t", stamp);
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

/* The handle table. Values are 0x10000 + 4 * slot, so they fit the 32-bit handles some callers keep. */
struct slot { int type; void *obj; void (*close)(void *); };
static struct slot *slots;
static size_t nslots;
static pthread_mutex_t table_lock = PTHREAD_MUTEX_INITIALIZER;
#define HANDLE_BASE 0x10000

HANDLE dev_handle_new(int type, void *obj, void (*close)(void *))
{
    pthread_mutex_lock(&table_lock);
    size_t i = 0;
    while (i < nslots && slots[i].type != H_FREE) i++;
    if (i == nslots) {
        size_t n = nslots ? nslots * 2 : 64;
        slots = realloc(slots, n * sizeof *slots);
        memset(slots + nslots, 0, (n - nslots) * sizeof *slots);
        nslots = n;
    }
    slots[i] = (struct slot){ type, obj, close };
    pthread_mutex_unlock(&table_lock);
    return HANDLE_BASE + 4 * i;
}

static struct slot *find_slot(HANDLE h)
{
    if (h < HANDLE_BASE || (h - HANDLE_BASE) % 4) return NULL;
    size_t i = (h - HANDLE_BASE) / 4;
    return i < nslots && slots[i].type != H_FREE ? &slots[i] : NULL;
}

void *dev_handle_get(HANDLE h, int type)
{
    pthread_mutex_lock(&table_lock);
    struct slot *s = find_slot(h);
    void *obj = s && s->type == type ? s->obj : NULL;
    pthread_mutex_unlock(&table_lock);
    if (!obj) dev_error(ERROR_INVALID_HANDLE);
    return obj;
}

int dev_handle_type(HANDLE h)
{
    pthread_mutex_lock(&table_lock);
    struct slot *s = find_slot(h);
    int type = s ? s->type : H_FREE;
    pthread_mutex_unlock(&table_lock);
    return type;
}

int dev_handle_close(HANDLE h)
{
    pthread_mutex_lock(&table_lock);
    struct slot *s = find_slot(h);
    struct slot copy = s ? *s : (struct slot){ 0 };
    if (s) s->type = H_FREE;
    pthread_mutex_unlock(&table_lock);
    if (!s) { dev_error(ERROR_INVALID_HANDLE); return 0; }
    if (copy.close) copy.close(copy.obj);
    return 1;
}

/* LocalFree: memory the stand-in hands out (DMProcessConfigXML's answer) comes from malloc. */
void *LocalFree(void *mem)
{
    free(mem);
    return NULL;
}
