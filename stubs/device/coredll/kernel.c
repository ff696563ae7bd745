/* Stand-in for the device (coredll): the kernel. Named events are shared by every process on this device
 * through files in the device folder's .kernel folder (a second CreateEvent of a name gives error 183); waits,
 * processes (the project's own programs start for real under Mono), memory status and CloseHandle. */
#define _GNU_SOURCE
#include "device.h"
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/sysinfo.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

extern char **environ;
int dev_queue_readable(void *queue);

/* ---- named objects ---- */

static int global_lock(void)
{
    char path[PATH_MAX + 16];
    snprintf(path, sizeof path, "%s/.kernel/lock", dev_root());
    int lock = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0644);
    flock(lock, LOCK_EX);
    return lock;
}

/* Lets go of a named object; the last handle of all removes its files (path, and path + suffix if given). */
void dev_named_close(int fd, const char *path, const char *suffix)
{
    int lock = global_lock();
    if (flock(fd, LOCK_EX | LOCK_NB) == 0) {
        char other[PATH_MAX + 16];
        snprintf(other, sizeof other, "%s%s", path, suffix ? suffix : "");
        if (suffix) unlink(other);
        unlink(path);
    }
    close(fd);
    close(lock);
}

/* Opens the file of a named object in .kernel (its path into path, PATH_MAX long) and holds it; *existed
 * tells whether a live handle of any process held it already. A new object is first reset by reset(fd, path, arg). */
int dev_named_open(const char *kind, const char *name, int *existed, char *path,
                   void (*reset)(int fd, const char *path, void *arg), void *arg)
{
    char *p;
    int n = snprintf(path, PATH_MAX, "%s/.kernel/%s-", dev_root(), kind);
    p = path + n;
    for (const unsigned char *c = (const unsigned char *)name; *c && p < path + PATH_MAX - 4; c++) {
        if ((*c >= '0' && *c <= '9') || (*c >= 'A' && *c <= 'Z') || (*c >= 'a' && *c <= 'z') || *c == '-' || *c == '_')
            *p++ = (char)*c;
        else
            p += sprintf(p, "%%%02X", *c);
    }
    *p = 0;
    /* one lock for every creation, so "exists" and "hold" are one step for all processes */
    int lock = global_lock();
    int fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0644);
    /* a live handle anywhere holds a shared lock on the file */
    *existed = flock(fd, LOCK_EX | LOCK_NB) != 0;
    if (!*existed && reset) reset(fd, path, arg);
    flock(fd, LOCK_SH);
    close(lock);
    return fd;
}

/* ---- events ---- */

struct ev_state { int32_t signaled, manual; uint32_t data; };
struct event { struct ev_state *st; int fd; char path[PATH_MAX]; };

static void event_close(void *obj)
{
    struct event *ev = obj;
    if (ev->fd >= 0) { munmap(ev->st, sizeof *ev->st); dev_named_close(ev->fd, ev->path, NULL); } else free(ev->st);
    free(ev);
}

static void event_reset(int fd, const char *path, void *init)
{
    ftruncate(fd, 0);
    pwrite(fd, init, sizeof(struct ev_state), 0);
}

/* A named event is a file mapped by every handle to it, in this process or another. */
HANDLE CreateEvent(void *attributes, BOOL manualReset, BOOL initialState, const WCHAR *name)
{
    struct event *ev = calloc(1, sizeof *ev);
    int existed = 0;
    ev->fd = -1;
    if (name && name[0]) {
        char *n = dev_utf8(name);
        struct ev_state init = { initialState != 0, manualReset != 0, 0 };
        ev->fd = dev_named_open("event", n, &existed, ev->path, event_reset, &init);
        free(n);
        ev->st = mmap(NULL, sizeof *ev->st, PROT_READ | PROT_WRITE, MAP_SHARED, ev->fd, 0);
    } else {
        ev->st = calloc(1, sizeof *ev->st);
        *ev->st = (struct ev_state){ initialState != 0, manualReset != 0, 0 };
    }
    HANDLE h = dev_handle_new(H_EVENT, ev, event_close);
    dev_error(existed ? ERROR_ALREADY_EXISTS : 0);
    return h;
}

#define EVENT_PULSE 1
#define EVENT_RESET 2
#define EVENT_SET 3

BOOL EventModify(HANDLE h, DWORD function)
{
    struct event *ev = dev_handle_get(h, H_EVENT);
    if (!ev) return 0;
    if (function == EVENT_SET || function == EVENT_PULSE)
        __atomic_store_n(&ev->st->signaled, 1, __ATOMIC_SEQ_CST);
    if (function == EVENT_PULSE) usleep(20000); /* let the waiters, which poll, see it */
    if (function == EVENT_RESET || function == EVENT_PULSE)
        __atomic_store_n(&ev->st->signaled, 0, __ATOMIC_SEQ_CST);
    return function >= EVENT_PULSE && function <= EVENT_SET;
}

BOOL SetEventData(HANDLE h, DWORD data)
{
    struct event *ev = dev_handle_get(h, H_EVENT);
    if (!ev) return 0;
    __atomic_store_n(&ev->st->data, data, __ATOMIC_SEQ_CST);
    return 1;
}

/* ---- processes ---- */

struct proc { pid_t pid; int child, done, refs; DWORD code; };
static pthread_mutex_t procs_lock = PTHREAD_MUTEX_INITIALIZER;
static struct { pid_t pid; DWORD code; } terminated[16]; /* the exit codes TerminateProcess gave */
static int next_terminated;

static void proc_release(void *obj)
{
    struct proc *p = obj;
    pthread_mutex_lock(&procs_lock);
    int last = --p->refs == 0;
    pthread_mutex_unlock(&procs_lock);
    if (last) free(p);
}

static int proc_done(struct proc *p)
{
    pthread_mutex_lock(&procs_lock);
    if (!p->done) {
        int status;
        pid_t r = p->child ? waitpid(p->pid, &status, WNOHANG) : 0;
        if (r == p->pid) {
            p->done = 1;
            if (WIFEXITED(status)) p->code = (DWORD)WEXITSTATUS(status);
            for (int i = 0; !WIFEXITED(status) && i < 16; i++)
                if (terminated[i].pid == p->pid) p->code = terminated[i].code;
        } else if (r == 0 || !p->child) {
            /* not ours to reap: it has ended when it is gone or a zombie */
            char path[64], state = 0;
            snprintf(path, sizeof path, "/proc/%d/stat", (int)p->pid);
            FILE *f = fopen(path, "r");
            if (f) { fscanf(f, "%*d %*s %c", &state); fclose(f); }
            if (!f || state == 'Z' || state == 'X') {
                if (!p->child) p->done = 1;
            }
        } else {
            p->done = 1; /* reaped elsewhere */
        }
        if (p->done && p->code == 0x103) p->code = 0;
    }
    int done = p->done;
    pthread_mutex_unlock(&procs_lock);
    return done;
}

static struct proc *proc_new(pid_t pid, int child, int refs)
{
    struct proc *p = calloc(1, sizeof *p);
    p->pid = pid;
    p->child = child;
    p->refs = refs;
    p->code = 0x103; /* STILL_ACTIVE */
    return p;
}

/* Finds the program on the device, or beside the exes for the project's own programs. */
static char *find_program(const char *image)
{
    char *host = dev_host_path8(image);
    struct stat st;
    if (stat(host, &st) == 0 && S_ISREG(st.st_mode)) return host;
    const char *base = strrchr(host, '/');
    base = base ? base + 1 : host;
    char path[PATH_MAX];
    snprintf(path, sizeof path, "%s/Windows/%s", dev_root(), base);
    char *dev = dev_host_path8(path);
    if (stat(dev, &st) == 0 && S_ISREG(st.st_mode)) { free(host); return dev; }
    free(dev);
    snprintf(path, sizeof path, "%s/%s", dev_bin_dir(), base);
    free(host);
    return stat(path, &st) == 0 && S_ISREG(st.st_mode) ? strdup(path) : NULL;
}

/* Splits a command line the way the device's programs read it: spaces separate, quotes group. */
static int split_args(const char *line, char **argv, int max)
{
    int n = 0;
    const char *p = line;
    while (p && *p && n < max) {
        while (*p == ' ' || *p == '\t') p++;
        if (!*p) break;
        char *arg = malloc(strlen(p) + 1), *a = arg;
        int quoted = 0;
        while (*p && (quoted || (*p != ' ' && *p != '\t'))) {
            if (*p == '"') quoted = !quoted; else *a++ = *p;
            p++;
        }
        *a = 0;
        argv[n++] = arg;
    }
    return n;
}

/* Starts a program under Mono; 0 with error 2 when the device has no such program. */
static pid_t start_program(const char *image, const char *args)
{
    char *program = find_program(image);
    if (!program) {
        dev_record("device.log", "start %s %s: not on this device", image, args ? args : "");
        dev_error(ERROR_FILE_NOT_FOUND);
        return 0;
    }
    char mono[PATH_MAX];
    ssize_t len = readlink("/proc/self/exe", mono, sizeof mono - 1);
    mono[len > 0 ? len : 0] = 0;
    char *argv[66] = { mono, program };
    int argc = 2 + split_args(args, argv + 2, 63);
    argv[argc] = NULL;
    pid_t pid = 0;
    int err = posix_spawn(&pid, mono, NULL, NULL, argv, environ);
    for (int i = 2; i < argc; i++) free(argv[i]);
    free(program);
    if (err) { dev_error(ERROR_FILE_NOT_FOUND); return 0; }
    dev_error(0);
    return pid;
}

typedef struct { HANDLE process, thread; DWORD processId, threadId; } PROCESS_INFORMATION;

BOOL CreateProcess(const WCHAR *image, const WCHAR *commandLine, void *pa, void *ta, BOOL inherit, DWORD flags,
                   void *env, void *dir, void *startup, PROCESS_INFORMATION *info)
{
    char *i = dev_utf8(image), *c = dev_utf8(commandLine);
    pid_t pid = i ? start_program(i, c) : 0;
    free(i); free(c);
    if (!pid) return 0;
    struct proc *p = proc_new(pid, 1, 2);
    info->process = dev_handle_new(H_PROCESS, p, proc_release);
    info->thread = dev_handle_new(H_PROCESS, p, proc_release);
    info->processId = info->threadId = (DWORD)pid;
    return 1;
}

typedef struct {
    DWORD size, mask;
    HANDLE hwnd;
    WCHAR *verb, *file, *parameters, *directory;
    int32_t show;
    HANDLE instApp;
    void *idList;
    WCHAR *className;
    HANDLE classKey;
    DWORD hotKey;
    HANDLE icon, process;
} SHELLEXECUTEINFO;

#define SEE_MASK_NOCLOSEPROCESS 0x40

/* Programs start as with CreateProcess; a document or address would open in the device's viewer: recorded. */
int ShellExecuteEx(SHELLEXECUTEINFO *info)
{
    char *file = dev_utf8(info->file), *params = dev_utf8(info->parameters);
    size_t n = file ? strlen(file) : 0;
    int ok = 1;
    info->process = 0;
    if (n > 4 && strcasecmp(file + n - 4, ".exe") == 0) {
        pid_t pid = start_program(file, params);
        ok = pid != 0;
        if (ok && (info->mask & SEE_MASK_NOCLOSEPROCESS))
            info->process = dev_handle_new(H_PROCESS, proc_new(pid, 1, 1), proc_release);
    } else {
        dev_record("device.log", "open %s %s", file ? file : "", params ? params : "");
    }
    info->instApp = ok ? 33 : ERROR_FILE_NOT_FOUND;
    free(file); free(params);
    return ok;
}

HANDLE OpenProcess(DWORD access, BOOL inherit, DWORD pid)
{
    if (pid == 0 || (kill((pid_t)pid, 0) != 0 && errno != EPERM)) { dev_error(ERROR_INVALID_PARAMETER); return 0; }
    return dev_handle_new(H_PROCESS, proc_new((pid_t)pid, 0, 1), proc_release);
}

BOOL TerminateProcess(HANDLE h, DWORD code)
{
    struct proc *p = dev_handle_get(h, H_PROCESS);
    if (!p) return 0;
    if (!proc_done(p)) {
        pthread_mutex_lock(&procs_lock);
        p->code = code;
        terminated[next_terminated % 16].pid = p->pid;
        terminated[next_terminated++ % 16].code = code;
        pthread_mutex_unlock(&procs_lock);
        kill(p->pid, SIGKILL);
    }
    return 1;
}

BOOL GetExitCodeProcess(HANDLE h, DWORD *code)
{
    struct proc *p = dev_handle_get(h, H_PROCESS);
    if (!p) return 0;
    int done = proc_done(p);
    *code = done ? p->code : 0x103;
    return 1;
}

/* ---- waits ---- */

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu

/* 1 when the object is signaled; an auto-reset event is taken. -1 when h is no waitable handle. */
static int try_signaled(HANDLE h)
{
    int type = dev_handle_type(h);
    void *obj = type == H_FREE ? NULL : dev_handle_get(h, type);
    if (!obj) return -1;
    if (type == H_EVENT) {
        struct ev_state *st = ((struct event *)obj)->st;
        if (st->manual) return __atomic_load_n(&st->signaled, __ATOMIC_SEQ_CST) != 0;
        int32_t one = 1;
        return __atomic_compare_exchange_n(&st->signaled, &one, 0, 0, __ATOMIC_SEQ_CST, __ATOMIC_SEQ_CST);
    }
    if (type == H_PROCESS) return proc_done(obj);
    if (type == H_QUEUE) return dev_queue_readable(obj);
    return -1;
}

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

static DWORD wait_any(DWORD count, const HANDLE *handles, DWORD ms)
{
    long long end = now_ms() + ms;
    for (;;) {
        for (DWORD i = 0; i < count; i++) {
            int s = try_signaled(handles[i]);
            if (s < 0) { dev_error(ERROR_INVALID_HANDLE); return WAIT_FAILED; }
            if (s) { dev_error(0); return WAIT_OBJECT_0 + i; }
        }
        if (ms != INFINITE && now_ms() >= end) { dev_error(0); return WAIT_TIMEOUT; }
        usleep(2000);
    }
}

DWORD WaitForSingleObject(HANDLE h, DWORD ms)
{
    return wait_any(1, &h, ms);
}

DWORD WaitForMultipleObjects(DWORD count, const HANDLE *handles, BOOL waitAll, DWORD ms)
{
    if (!waitAll || count == 1) return wait_any(count, handles, ms);
    /* all at once: poll until every one is signaled (events are taken one by one) */
    long long end = now_ms() + ms;
    DWORD got = 0;
    while (got < count) {
        int s = try_signaled(handles[got]);
        if (s < 0) { dev_error(ERROR_INVALID_HANDLE); return WAIT_FAILED; }
        if (s) { got++; continue; }
        if (ms != INFINITE && now_ms() >= end) { dev_error(0); return WAIT_TIMEOUT; }
        usleep(2000);
    }
    dev_error(0);
    return WAIT_OBJECT_0;
}

BOOL CloseHandle(HANDLE h)
{
    return dev_handle_close(h);
}

/* ---- memory ---- */

typedef struct {
    DWORD length, memoryLoad, totalPhys, availPhys, totalPageFile, availPageFile, totalVirtual, availVirtual;
} MEMORYSTATUS;

void GlobalMemoryStatus(MEMORYSTATUS *m)
{
    struct sysinfo si;
    sysinfo(&si);
    unsigned long long total = (unsigned long long)si.totalram * si.mem_unit;
    unsigned long long avail = (unsigned long long)(si.freeram + si.bufferram) * si.mem_unit;
    m->length = sizeof *m;
    m->memoryLoad = total ? (DWORD)(100 - avail * 100 / total) : 0;
    m->totalPhys = total > 0xFFFFFFFFull ? 0xFFFFFFFFu : (DWORD)total;
    m->availPhys = avail > 0xFFFFFFFFull ? 0xFFFFFFFFu : (DWORD)avail;
    m->totalPageFile = m->availPageFile = 0;
    m->totalVirtual = 32u << 20; /* a process slot of the device */
    m->availVirtual = 24u << 20;
}
