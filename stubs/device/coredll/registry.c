/* Stand-in for the device (coredll): the registry, kept in registry.txt in the device folder and shared by
 * every process (each change is written through under a lock; a change by another process is read back).
 * registry.txt holds "[key]" lines, each followed by its values as "name"=type:hex bytes. */
#define _GNU_SOURCE
#include "device.h"
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>

struct value { char *name; DWORD type, len; unsigned char *data; };
struct key { char *path; struct value *values; size_t count; };

static struct key *keys;
static size_t nkeys;
static struct stat loaded;
static pthread_mutex_t reg_mutex = PTHREAD_MUTEX_INITIALIZER;
static int lock_fd = -1;

static const char *roots[] = { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS" };

static void file_path(char *out, size_t size) { snprintf(out, size, "%s/registry.txt", dev_root()); }

static struct key *find_key(const char *path)
{
    for (size_t i = 0; i < nkeys; i++)
        if (strcasecmp(keys[i].path, path) == 0) return &keys[i];
    return NULL;
}

static struct key *add_key(const char *path)
{
    struct key *k = find_key(path);
    if (k) return k;
    /* the keys above it exist too */
    char *parent = strdup(path), *slash = strrchr(parent, '\\');
    if (slash) { *slash = 0; add_key(parent); }
    free(parent);
    keys = realloc(keys, (nkeys + 1) * sizeof *keys);
    keys[nkeys] = (struct key){ strdup(path), NULL, 0 };
    return &keys[nkeys++];
}

static struct value *find_value(struct key *k, const char *name)
{
    for (size_t i = 0; i < k->count; i++)
        if (strcasecmp(k->values[i].name, name) == 0) return &k->values[i];
    return NULL;
}

static void set_value(struct key *k, const char *name, DWORD type, const void *data, DWORD len)
{
    struct value *v = find_value(k, name);
    if (!v) {
        k->values = realloc(k->values, (k->count + 1) * sizeof *k->values);
        v = &k->values[k->count++];
        v->name = strdup(name);
    } else {
        free(v->data);
    }
    v->type = type;
    v->len = len;
    v->data = malloc(len ? len : 1);
    if (len) memcpy(v->data, data, len);
}

static void free_key(struct key *k)
{
    for (size_t i = 0; i < k->count; i++) { free(k->values[i].name); free(k->values[i].data); }
    free(k->values);
    free(k->path);
}

/* What the device's registry holds from the start, where it has no other value: the built-in browser opens web
 * addresses, and the installed product has its key and its folder (AppPath). */
static void defaults(void)
{
    static const char *browser[] = { "HKEY_CLASSES_ROOT\\http\\Shell\\Open\\Command", "HKEY_CLASSES_ROOT\\https\\Shell\\Open\\Command" };
    WCHAR command[64];
    size_t n = dev_put_utf16(command, 64, "\"\\Windows\\iexplore.exe\" %1") + 1;
    for (int i = 0; i < 2; i++)
        if (!find_key(browser[i])) set_value(add_key(browser[i]), "", 1, command, (DWORD)(n * sizeof(WCHAR)));
    add_key("HKEY_LOCAL_MACHINE\\Software\\JalviBex\\Mobile Security");
    struct key *app = add_key("HKEY_LOCAL_MACHINE\\Software\\JalviBex\\Applications\\0");
    if (!find_value(app, "AppPath")) {
        char folder[PATH_MAX];
        WCHAR path[PATH_MAX];
        snprintf(folder, sizeof folder, "%s/" DEV_INSTALL_FOLDER, dev_root());
        set_value(app, "AppPath", 1, path, (DWORD)((dev_put_utf16(path, PATH_MAX, folder) + 1) * sizeof(WCHAR)));
    }
}

static void load(void)
{
    char path[PATH_MAX + 16];
    file_path(path, sizeof path);
    struct stat st;
    if (stat(path, &st) != 0) memset(&st, 0, sizeof st);
    if (keys && st.st_ino == loaded.st_ino && st.st_size == loaded.st_size &&
        st.st_mtim.tv_sec == loaded.st_mtim.tv_sec && st.st_mtim.tv_nsec == loaded.st_mtim.tv_nsec)
        return;
    for (size_t i = 0; i < nkeys; i++) free_key(&keys[i]);
    free(keys);
    keys = NULL;
    nkeys = 0;
    loaded = st;
    FILE *f = fopen(path, "r");
    char *line = NULL;
    size_t cap = 0;
    ssize_t n;
    struct key *k = NULL;
    while (f && (n = getline(&line, &cap, f)) > 0) {
        while (n > 0 && (line[n - 1] == '\n' || line[n - 1] == '\r')) line[--n] = 0;
        if (line[0] == '[' && n > 1 && line[n - 1] == ']') {
            line[n - 1] = 0;
            k = add_key(line + 1);
            continue;
        }
        char *eq = strstr(line, "\"=");
        if (!k || line[0] != '"' || !eq) continue;
        size_t index = (size_t)(k - keys);
        *eq = 0;
        DWORD type = (DWORD)strtoul(eq + 2, &eq, 10);
        if (*eq == ':') eq++;
        size_t len = strlen(eq) / 2;
        unsigned char *data = malloc(len + 1);
        for (size_t i = 0; i < len; i++) sscanf(eq + 2 * i, "%2hhx", &data[i]);
        set_value(&keys[index], line + 1, type, data, (DWORD)len);
        free(data);
        k = &keys[index];
    }
    free(line);
    if (f) fclose(f);
    defaults();
}

static void save(void)
{
    char path[PATH_MAX + 16], tmp[PATH_MAX + 32];
    file_path(path, sizeof path);
    snprintf(tmp, sizeof tmp, "%s.%d", path, (int)getpid());
    FILE *f = fopen(tmp, "w");
    if (!f) return;
    for (size_t i = 0; i < nkeys; i++) {
        fprintf(f, "[%s]\n", keys[i].path);
        for (size_t j = 0; j < keys[i].count; j++) {
            struct value *v = &keys[i].values[j];
            fprintf(f, "\"%s\"=%u:", v->name, v->type);
            for (DWORD b = 0; b < v->len; b++) fprintf(f, "%02x", v->data[b]);
            fputc('\n', f);
        }
    }
    fclose(f);
    rename(tmp, path);
    stat(path, &loaded);
}

static void begin(void)
{
    pthread_mutex_lock(&reg_mutex);
    if (lock_fd < 0) {
        char path[PATH_MAX + 32];
        snprintf(path, sizeof path, "%s/.kernel/registry.lock", dev_root());
        lock_fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0644);
    }
    flock(lock_fd, LOCK_EX);
    load();
}

static long end(long result, int changed)
{
    if (changed) save();
    flock(lock_fd, LOCK_UN);
    pthread_mutex_unlock(&reg_mutex);
    dev_error((DWORD)result);
    return result;
}

/* The full path of hKey\subKey (malloc'd), or NULL when hKey is no key. */
static char *key_path(uintptr_t hKey, const WCHAR *subKey)
{
    const char *base;
    if (hKey >= 0x80000000u && hKey <= 0x80000003u) base = roots[hKey - 0x80000000u];
    else if (!(base = dev_handle_get(hKey, H_REGKEY))) return NULL;
    char *sub = dev_utf8(subKey);
    char *s = sub ? sub : "";
    while (*s == '\\') s++;
    size_t n = strlen(s);
    while (n > 0 && s[n - 1] == '\\') s[--n] = 0;
    char *path = malloc(strlen(base) + n + 2);
    sprintf(path, n ? "%s\\%s" : "%s", base, s);
    free(sub);
    return path;
}

static int is_root(const char *path)
{
    for (int i = 0; i < 4; i++) if (strcasecmp(path, roots[i]) == 0) return 1;
    return 0;
}

long RegCreateKeyEx(uintptr_t hKey, const WCHAR *subKey, DWORD reserved, void *keyClass, DWORD options, DWORD sam,
                    void *security, uintptr_t *result, DWORD *disposition)
{
    char *path = key_path(hKey, subKey);
    if (!path) { dev_error(ERROR_INVALID_HANDLE); return ERROR_INVALID_HANDLE; }
    begin();
    int existed = is_root(path) || find_key(path);
    if (!existed) add_key(path);
    if (disposition) *disposition = existed ? 2 : 1; /* REG_OPENED_EXISTING_KEY, REG_CREATED_NEW_KEY */
    *result = dev_handle_new(H_REGKEY, path, free);
    return end(0, !existed);
}

long RegOpenKeyEx(uintptr_t hKey, const WCHAR *subKey, DWORD options, DWORD sam, uintptr_t *result)
{
    char *path = key_path(hKey, subKey);
    if (!path) { dev_error(ERROR_INVALID_HANDLE); return ERROR_INVALID_HANDLE; }
    begin();
    if (!is_root(path) && !find_key(path)) { free(path); return end(ERROR_FILE_NOT_FOUND, 0); }
    *result = dev_handle_new(H_REGKEY, path, free);
    return end(0, 0);
}

long RegQueryValueEx(uintptr_t hKey, const WCHAR *name, DWORD *reserved, DWORD *type, unsigned char *data, DWORD *size)
{
    char *path = key_path(hKey, NULL);
    if (!path) { dev_error(ERROR_INVALID_HANDLE); return ERROR_INVALID_HANDLE; }
    char *n = name ? dev_utf8(name) : strdup("");
    begin();
    struct key *k = find_key(path);
    struct value *v = k ? find_value(k, n) : NULL;
    long result = 0;
    if (!v) {
        result = ERROR_FILE_NOT_FOUND;
    } else {
        if (type) *type = v->type;
        if (data && size && *size < v->len) result = ERROR_MORE_DATA;
        else if (data) memcpy(data, v->data, v->len);
        if (size) *size = v->len;
    }
    free(path);
    free(n);
    return end(result, 0);
}

long RegSetValueEx(uintptr_t hKey, const WCHAR *name, DWORD reserved, DWORD type, const unsigned char *data, DWORD size)
{
    char *path = key_path(hKey, NULL);
    if (!path) { dev_error(ERROR_INVALID_HANDLE); return ERROR_INVALID_HANDLE; }
    char *n = name ? dev_utf8(name) : strdup("");
    begin();
    set_value(add_key(path), n, type, data, data ? size : 0);
    free(path);
    free(n);
    return end(0, 1);
}

long RegDeleteValue(uintptr_t hKey, const WCHAR *name)
{
    char *path = key_path(hKey, NULL);
    if (!path) { dev_error(ERROR_INVALID_HANDLE); return ERROR_INVALID_HANDLE; }
    char *n = name ? dev_utf8(name) : strdup("");
    begin();
    struct key *k = find_key(path);
    struct value *v = k ? find_value(k, n) : NULL;
    if (v) {
        free(v->name);
        free(v->data);
        *v = k->values[--k->count];
    }
    free(path);
    free(n);
    return end(v ? 0 : ERROR_FILE_NOT_FOUND, v != NULL);
}

/* Deletes the key with all the keys under it. */
long RegDeleteKey(uintptr_t hKey, const WCHAR *subKey)
{
    char *path = key_path(hKey, subKey);
    if (!path) { dev_error(ERROR_INVALID_HANDLE); return ERROR_INVALID_HANDLE; }
    begin();
    size_t len = strlen(path), removed = 0;
    for (size_t i = 0; i < nkeys;) {
        if (strncasecmp(keys[i].path, path, len) == 0 && (keys[i].path[len] == 0 || keys[i].path[len] == '\\')) {
            free_key(&keys[i]);
            keys[i] = keys[--nkeys];
            removed++;
        } else {
            i++;
        }
    }
    free(path);
    return end(removed ? 0 : ERROR_FILE_NOT_FOUND, removed != 0);
}

long RegFlushKey(uintptr_t hKey)
{
    /* every change is written through */
    dev_error(0);
    return 0;
}

long RegCloseKey(uintptr_t hKey)
{
    if (hKey >= 0x80000000u && hKey <= 0x80000003u) { dev_error(0); return 0; }
    if (!dev_handle_get(hKey, H_REGKEY)) return ERROR_INVALID_HANDLE;
    dev_handle_close(hKey);
    dev_error(0);
    return 0;
}
