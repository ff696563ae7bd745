/* Stand-in for the device (coredll): services and the device manager. "FSS0:" is the antivirus engine's
 * driver, always loaded on this device; its DeviceIoControl calls go to FSS_IOControl (coredll/engine.c). */
#include "device.h"
#include <string.h>
#include <stdlib.h>
#include <strings.h>

__attribute__((weak)) int FSS_IOControl(unsigned code, const void *in, unsigned inSize, void *out, unsigned outSize,
                                        unsigned *returned)
{
    (void)code; (void)in; (void)inSize; (void)out; (void)outSize;
    if (returned) *returned = 0;
    dev_error(ERROR_NOT_SUPPORTED);
    return 0;
}

static int is_engine(const WCHAR *name)
{
    char *u = dev_utf8(name);
    int yes = u && strcasecmp(u, "FSS0:") == 0;
    free(u);
    return yes;
}

HANDLE GetServiceHandle(const WCHAR *prefix, void *dllName, DWORD flags)
{
    (void)dllName; (void)flags;
    if (!is_engine(prefix)) { dev_error(ERROR_FILE_NOT_FOUND); return INVALID_HANDLE; }
    return dev_handle_new(H_SERVICE, (void *)1, NULL);
}

HANDLE RegisterService(const WCHAR *prefix, DWORD index, const WCHAR *dllName, DWORD info)
{
    char *p = dev_utf8(prefix), *d = dev_utf8(dllName);
    dev_record("device.log", "RegisterService %s%u %s %u", p ? p : "", index, d ? d : "", info);
    free(p); free(d);
    return dev_handle_new(H_SERVICE, (void *)1, NULL);
}

HANDLE CreateFile(const WCHAR *name, DWORD access, DWORD share, void *security, DWORD disposition, DWORD flags,
                  HANDLE templ)
{
    (void)access; (void)share; (void)security; (void)disposition; (void)flags; (void)templ;
    if (!is_engine(name)) { dev_error(ERROR_FILE_NOT_FOUND); return INVALID_HANDLE; }
    HANDLE h = dev_handle_new(H_DEVICE, (void *)1, NULL);
    dev_error(0);
    return h;
}

BOOL DeviceIoControl(HANDLE device, DWORD code, void *in, DWORD inSize, void *out, DWORD outSize, DWORD *returned,
                     void *overlapped)
{
    (void)overlapped;
    unsigned ret = 0;
    if (!dev_handle_get(device, H_DEVICE)) return 0;
    dev_error(0);
    int ok = FSS_IOControl(code, in, inSize, out, outSize, &ret);
    if (returned) *returned = ret;
    if (ok) dev_error(0);
    return ok != 0;
}
