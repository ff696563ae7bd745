/* Stand-in for the device (coredll): files and folders. Device paths (\Windows\...) lie in the device folder;
 * the special folders are the device folder's own. */
#define _GNU_SOURCE
#include "device.h"
#include <dirent.h>
#include <fnmatch.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>

#define FILE_ATTRIBUTE_READONLY 0x1
#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_NORMAL 0x80

static DWORD attributes_of(const struct stat *st)
{
    DWORD a = S_ISDIR(st->st_mode) ? FILE_ATTRIBUTE_DIRECTORY : 0;
    if (!(st->st_mode & S_IWUSR)) a |= FILE_ATTRIBUTE_READONLY;
    return a ? a : FILE_ATTRIBUTE_NORMAL;
}

DWORD GetFileAttributes(const WCHAR *name)
{
    char *path = dev_host_path(name);
    struct stat st;
    int ok = stat(path, &st) == 0;
    free(path);
    if (!ok) { dev_error(ERROR_FILE_NOT_FOUND); return 0xFFFFFFFFu; }
    return attributes_of(&st);
}

/* The device's WIN32_FIND_DATA: attributes, 3 times, size high/low, object id, then the UTF-16 name at 40. */
struct find { DIR *dir; char *folder, *pattern; };

static void find_close(void *obj)
{
    struct find *f = obj;
    closedir(f->dir);
    free(f->folder);
    free(f->pattern);
    free(f);
}

static int find_next(struct find *f, unsigned char *data)
{
    struct dirent *e;
    while ((e = readdir(f->dir))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..") || !strcmp(e->d_name, ".kernel")) continue;
        /* "*.*" finds every name on the device, with a dot or without */
        if (strcmp(f->pattern, "*.*") && fnmatch(f->pattern, e->d_name, FNM_CASEFOLD)) continue;
        char path[PATH_MAX];
        snprintf(path, sizeof path, "%s/%s", f->folder, e->d_name);
        struct stat st;
        if (stat(path, &st) != 0) continue;
        memset(data, 0, 560);
        DWORD a = attributes_of(&st);
        uint64_t t = ((uint64_t)st.st_mtime + 11644473600ull) * 10000000ull;
        DWORD size[2] = { (DWORD)((uint64_t)st.st_size >> 32), (DWORD)st.st_size };
        memcpy(data, &a, 4);
        for (int i = 0; i < 3; i++) memcpy(data + 4 + 8 * i, &t, 8);
        memcpy(data + 28, size, 8);
        WCHAR name[260] = { 0 };
        dev_put_utf16(name, 260, e->d_name);
        memcpy(data + 40, name, sizeof name);
        return 1;
    }
    return 0;
}

HANDLE FindFirstFile(const WCHAR *spec, unsigned char *data)
{
    char *path = dev_host_path(spec), *slash = strrchr(path, '/');
    struct find *f = calloc(1, sizeof *f);
    f->pattern = strdup(slash ? slash + 1 : path);
    if (slash) *slash = 0;
    f->folder = path;
    f->dir = opendir(*path ? path : "/");
    if (!f->dir) { free(f->pattern); free(path); free(f); dev_error(ERROR_FILE_NOT_FOUND); return INVALID_HANDLE; }
    if (!find_next(f, data)) { find_close(f); dev_error(ERROR_FILE_NOT_FOUND); return INVALID_HANDLE; }
    dev_error(0);
    return dev_handle_new(H_FIND, f, find_close);
}

BOOL FindNextFile(HANDLE h, unsigned char *data)
{
    struct find *f = dev_handle_get(h, H_FIND);
    if (!f) return 0;
    if (!find_next(f, data)) { dev_error(ERROR_NO_MORE_FILES); return 0; }
    return 1;
}

BOOL FindClose(HANDLE h)
{
    return dev_handle_get(h, H_FIND) && dev_handle_close(h);
}

BOOL GetDiskFreeSpaceEx(const WCHAR *folder, uint64_t *available, uint64_t *total, uint64_t *free_bytes)
{
    char *path = folder ? dev_host_path(folder) : strdup(dev_root());
    struct statvfs st;
    int ok = statvfs(path, &st) == 0 || statvfs(dev_root(), &st) == 0;
    free(path);
    if (!ok) { dev_error(ERROR_FILE_NOT_FOUND); return 0; }
    if (available) *available = (uint64_t)st.f_bavail * st.f_frsize;
    if (total) *total = (uint64_t)st.f_blocks * st.f_frsize;
    if (free_bytes) *free_bytes = (uint64_t)st.f_bfree * st.f_frsize;
    return 1;
}

/* CSIDL values the device knows, and where they lie in the device folder. */
static const struct { int csidl; const char *folder; } special[] = {
    { 0x02, "Windows/Start Menu/Programs" }, { 0x05, "My Documents" }, { 0x07, "Windows/StartUp" },
    { 0x0B, "Windows/Start Menu" }, { 0x10, "Windows/Desktop" }, { 0x14, "Windows/Fonts" },
    { 0x1A, "Application Data" }, { 0x24, "Windows" }, { 0x26, "Program Files" },
};

BOOL SHGetSpecialFolderPath(HANDLE owner, WCHAR *path, int csidl, BOOL create)
{
    for (size_t i = 0; i < sizeof special / sizeof *special; i++) {
        if (special[i].csidl != (csidl & 0xFF)) continue;
        char host[PATH_MAX];
        snprintf(host, sizeof host, "%s/%s", dev_root(), special[i].folder);
        if (create) mkdir(host, 0755);
        dev_put_utf16(path, 260, host);
        return 1;
    }
    return 0;
}
