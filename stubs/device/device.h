/* Stand-in for the device: shared helpers of the C stand-ins for Windows Mobile's native DLLs
 * (libcoredll.so, libaygshell.so, libcellcore.so, libcrypt32.so, libfsirdll.so, libsms.so).
 * All helpers live in libcoredll.so; the other libraries link against it. */
#ifndef DEVICE_H
#define DEVICE_H

#include <errno.h>
#include <stddef.h>
#include <stdint.h>

typedef uint16_t WCHAR;   /* a UTF-16 code unit: strings come as UTF-16, as on the Compact Framework */
typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef uintptr_t HANDLE; /* handles are pointer-sized; the stand-in's own stay below 2^31 */

#define INVALID_HANDLE ((HANDLE)-1)

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_NO_MORE_FILES 18
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183
#define ERROR_MORE_DATA 234
#define ERROR_TIMEOUT 1460

/* The last error: Mono reads errno after a call declared SetLastError=true. */
static inline void dev_error(DWORD code) { errno = (int)code; }

/* The device folder: $CE_ROOT, else the folder "device" beside libcoredll.so (bin/device). Made on first use. */
const char *dev_root(void);
/* Where the installed product lies in the device folder (the registry's AppPath). */
#define DEV_INSTALL_FOLDER "Program Files/JalviBex/Mobile Security"
/* The folder of libcoredll.so, where the project's programs stand (bin/). */
const char *dev_bin_dir(void);
/* A setting of the stand-in (an environment variable), or the default. */
const char *dev_setting(const char *name, const char *fallback);
/* Host path (malloc'd) of a device path such as \Windows\x.txt; paths already on the host stay as they are. */
char *dev_host_path(const WCHAR *path);
char *dev_host_path8(const char *path);
/* UTF-16 <-> UTF-8. dev_utf8n reads at most max units (or to the NUL); results are malloc'd. */
size_t dev_wlen(const WCHAR *s);
char *dev_utf8(const WCHAR *s);
char *dev_utf8n(const WCHAR *s, size_t max);
/* Writes utf8 as NUL-terminated UTF-16 into dst (cap units); returns the units written without the NUL. */
size_t dev_put_utf16(WCHAR *dst, size_t cap, const char *utf8);
/* The phone's identity: settings CE_IMSI, CE_IMEI, CE_DEVICEID, with the stand-in's defaults. */
const char *dev_imsi(void);
const char *dev_imei(void);
const char *dev_device_id(void);
/* Appends a time-stamped line to a file in the device folder (a record of what was asked). */
void dev_record(const char *file, const char *fmt, ...) __attribute__((format(printf, 2, 3)));

/* Handles: one table for kernel, registry, crypto and GDI objects. */
enum dev_type {
    H_FREE, H_EVENT, H_QUEUE, H_PROCESS, H_FIND, H_SERVICE, H_DEVICE, H_MODULE, H_RESOURCE,
    H_REGKEY, H_PROV, H_HASH, H_KEY, H_LINEAPP, H_LINE, H_DC, H_FONT, H_PEN, H_BRUSH, H_BITMAP, H_ICON, H_SMS
};
HANDLE dev_handle_new(int type, void *obj, void (*close)(void *obj));
void *dev_handle_get(HANDLE h, int type);   /* NULL (error 6) when h is not of that type */
int dev_handle_type(HANDLE h);              /* H_FREE when h is no handle */
int dev_handle_close(HANDLE h);             /* 1 when h was a handle */

/* Device message queues (CreateMsgQueue and friends): writes one message to the named queue.
 * Returns 1 on success; the message is dropped when nobody has the queue open, as on the device. */
int dev_queue_write(const char *name, const void *msg, DWORD size);

/* The engine driver behind CreateFile("FSS0:") / DeviceIoControl; defined in coredll/engine.c,
 * with a weak default here that fails with ERROR_NOT_SUPPORTED. Returns a BOOL; on failure set dev_error. */
int FSS_IOControl(unsigned code, const void *in, unsigned inSize, void *out, unsigned outSize, unsigned *returned);

/* Window messages: the managed MessageWindow stand-in registers its dispatcher here. It returns nonzero
 * when hwnd is one of its windows; wait is nonzero for SendMessage. */
typedef int (*dev_window_proc)(HANDLE hwnd, int msg, uintptr_t wParam, uintptr_t lParam, int wait);
void DeviceRegisterWindowProc(dev_window_proc proc);

#endif
