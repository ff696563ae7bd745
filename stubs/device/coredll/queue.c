/* Stand-in for the device (coredll): point-to-point message queues (CreateMsgQueue, ReadMsgQueue,
 * WriteMsgQueue, GetMsgQueueInfo, CloseMsgQueue), shared by threads and processes through a file per queue
 * in the device folder's .kernel folder. A queue lives while some handle to it is open. */
#define _GNU_SOURCE
#include "device.h"
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

int dev_named_open(const char *kind, const char *name, int *existed, char *path,
                   void (*reset)(int fd, const char *path, void *arg), void *arg);
void dev_named_close(int fd, const char *path, const char *suffix);

typedef struct { DWORD size, flags, maxMessages, maxMessage; BOOL readAccess; } MSGQUEUEOPTIONS;
typedef struct {
    DWORD size, flags, maxMessages, maxMessage, currentMessages, maxQueueMessages;
    uint16_t readers, writers;
} MSGQUEUEINFO;

/* The file: this header, then records {DWORD length; DWORD flags; bytes} from readOffset on. */
struct header { DWORD flags, maxMessages, maxMessage, readOffset, count, peak, readers, writers; };
struct queue { int ref, data, read; char path[PATH_MAX]; };

#define DEFAULT_MAX_MESSAGE 4096
#define MSGQUEUE_MSGALERT 1

static void lock_data(struct queue *q, struct header *h)
{
    flock(q->data, LOCK_EX);
    if (pread(q->data, h, sizeof *h, 0) != sizeof *h) memset(h, 0, sizeof *h);
}

static void unlock_data(struct queue *q, const struct header *h)
{
    if (h) pwrite(q->data, h, sizeof *h, 0);
    flock(q->data, LOCK_UN);
}

static void queue_close(void *obj)
{
    struct queue *q = obj;
    struct header h;
    lock_data(q, &h);
    if (q->read) { if (h.readers) h.readers--; } else if (h.writers) h.writers--;
    unlock_data(q, &h);
    close(q->data);
    dev_named_close(q->ref, q->path, ".data");
    free(q);
}

/* A new queue: nobody held the old one, so its messages are gone. */
static void queue_reset(int fd, const char *path, void *arg)
{
    const MSGQUEUEOPTIONS *options = arg;
    char data[PATH_MAX + 8];
    snprintf(data, sizeof data, "%s.data", path);
    struct header h = { options->flags, options->maxMessages,
                        options->maxMessage ? options->maxMessage : DEFAULT_MAX_MESSAGE, sizeof h, 0, 0, 0, 0 };
    int d = open(data, O_RDWR | O_CREAT | O_TRUNC | O_CLOEXEC, 0644);
    pwrite(d, &h, sizeof h, 0);
    close(d);
}

static struct queue *queue_open(const char *name, const MSGQUEUEOPTIONS *options, int *existed)
{
    char path[PATH_MAX + 8];
    struct queue *q = calloc(1, sizeof *q);
    q->ref = dev_named_open("queue", name, existed, q->path, queue_reset, (void *)options);
    snprintf(path, sizeof path, "%s.data", q->path);
    q->data = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0644);
    q->read = options->readAccess != 0;
    struct header h;
    lock_data(q, &h);
    if (q->read) h.readers++; else h.writers++;
    unlock_data(q, &h);
    return q;
}

HANDLE CreateMsgQueue(const WCHAR *name, const MSGQUEUEOPTIONS *options)
{
    static int anonymous;
    char *n = name && name[0] ? dev_utf8(name) : NULL;
    if (!n) {
        n = malloc(48);
        snprintf(n, 48, "anonymous-%d-%d", (int)getpid(), __atomic_add_fetch(&anonymous, 1, __ATOMIC_SEQ_CST));
    }
    if (!options || options->size < sizeof *options) { free(n); dev_error(ERROR_INVALID_PARAMETER); return 0; }
    int existed;
    struct queue *q = queue_open(n, options, &existed);
    free(n);
    HANDLE h = dev_handle_new(H_QUEUE, q, queue_close);
    dev_error(existed ? ERROR_ALREADY_EXISTS : 0);
    return h;
}

BOOL CloseMsgQueue(HANDLE h)
{
    if (!dev_handle_get(h, H_QUEUE)) return 0;
    dev_handle_close(h);
    dev_error(0);
    return 1;
}

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

static int queue_write(struct queue *q, const void *data, DWORD size, DWORD timeout, DWORD flags)
{
    long long end = now_ms() + timeout;
    struct header h;
    for (;;) {
        lock_data(q, &h);
        if (size > h.maxMessage) { unlock_data(q, NULL); dev_error(ERROR_INSUFFICIENT_BUFFER); return 0; }
        if (h.maxMessages == 0 || h.count < h.maxMessages) break;
        unlock_data(q, NULL);
        if (timeout != 0xFFFFFFFFu && now_ms() >= end) { dev_error(ERROR_TIMEOUT); return 0; }
        usleep(2000);
    }
    struct stat st;
    fstat(q->data, &st);
    off_t end_of = st.st_size < (off_t)sizeof h ? (off_t)sizeof h : st.st_size;
    DWORD rec[2] = { size, flags };
    pwrite(q->data, rec, sizeof rec, end_of);
    pwrite(q->data, data, size, end_of + sizeof rec);
    if (++h.count > h.peak) h.peak = h.count;
    unlock_data(q, &h);
    dev_error(0);
    return 1;
}

BOOL WriteMsgQueue(HANDLE handle, const void *data, DWORD size, DWORD timeout, DWORD flags)
{
    struct queue *q = dev_handle_get(handle, H_QUEUE);
    if (!q) return 0;
    if (q->read) { dev_error(ERROR_INVALID_HANDLE); return 0; }
    return queue_write(q, data, size, timeout, flags);
}

BOOL ReadMsgQueue(HANDLE handle, void *buffer, DWORD size, DWORD *read, DWORD timeout, DWORD *flags)
{
    struct queue *q = dev_handle_get(handle, H_QUEUE);
    if (!q) return 0;
    if (!q->read) { dev_error(ERROR_INVALID_HANDLE); return 0; }
    long long end = now_ms() + timeout;
    struct header h;
    for (;;) {
        lock_data(q, &h);
        if (h.count > 0) break;
        unlock_data(q, NULL);
        if (timeout != 0xFFFFFFFFu && now_ms() >= end) { dev_error(ERROR_TIMEOUT); return 0; }
        usleep(2000);
    }
    DWORD rec[2] = { 0, 0 };
    pread(q->data, rec, sizeof rec, h.readOffset);
    if (rec[0] > size) { unlock_data(q, NULL); dev_error(ERROR_INSUFFICIENT_BUFFER); return 0; }
    pread(q->data, buffer, rec[0], h.readOffset + sizeof rec);
    h.readOffset += sizeof rec + rec[0];
    if (--h.count == 0) { ftruncate(q->data, sizeof h); h.readOffset = sizeof h; }
    unlock_data(q, &h);
    if (read) *read = rec[0];
    if (flags) *flags = rec[1];
    dev_error(0);
    return 1;
}

BOOL GetMsgQueueInfo(HANDLE handle, MSGQUEUEINFO *info)
{
    struct queue *q = dev_handle_get(handle, H_QUEUE);
    if (!q) return 0;
    if (!info || info->size < sizeof *info) { dev_error(ERROR_INVALID_PARAMETER); return 0; }
    struct header h;
    lock_data(q, &h);
    unlock_data(q, NULL);
    info->flags = h.flags;
    info->maxMessages = h.maxMessages;
    info->maxMessage = h.maxMessage;
    info->currentMessages = h.count;
    info->maxQueueMessages = h.peak;
    info->readers = (uint16_t)h.readers;
    info->writers = (uint16_t)h.writers;
    dev_error(0);
    return 1;
}

/* A read handle is signaled while the queue holds a message. */
int dev_queue_readable(void *obj)
{
    struct queue *q = obj;
    if (!q->read) return 0;
    struct header h;
    lock_data(q, &h);
    unlock_data(q, NULL);
    return h.count > 0;
}

int dev_queue_write(const char *name, const void *msg, DWORD size)
{
    MSGQUEUEOPTIONS options = { sizeof options, 0, 0, size > DEFAULT_MAX_MESSAGE ? size : DEFAULT_MAX_MESSAGE, 0 };
    int existed;
    struct queue *q = queue_open(name, &options, &existed);
    int ok = queue_write(q, msg, size, 0, 0);
    queue_close(q);
    return ok;
}
