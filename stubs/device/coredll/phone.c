/* Stand-in for the device (coredll): the phone. TAPI opens the one cellular line; the identity (IMSI, IMEI,
 * device id) comes from the stand-in's settings. KernelIoControl answers the device id and records a reboot. */
#include "device.h"
#include <string.h>

const char *dev_imsi(void) { return dev_setting("CE_IMSI", "001010000000001"); }
const char *dev_imei(void) { return dev_setting("CE_IMEI", "004999010640000"); }
const char *dev_device_id(void) { return dev_setting("CE_DEVICEID", "STANDIN-DEVICE-0001"); }

#define TAPI_VERSION 0x00020002

int lineInitializeEx(HANDLE *lineApp, void *instance, void *callback, const WCHAR *appName, DWORD *numDevs,
                     DWORD *apiVersion, void *params)
{
    *lineApp = dev_handle_new(H_LINEAPP, (void *)1, NULL);
    *numDevs = 1;
    if (*apiVersion == 0 || *apiVersion > TAPI_VERSION) *apiVersion = TAPI_VERSION;
    return 0;
}

int lineNegotiateAPIVersion(HANDLE lineApp, DWORD device, DWORD low, DWORD high, DWORD *version, void *extensionId)
{
    if (!dev_handle_get(lineApp, H_LINEAPP)) return (int)0x80000015; /* LINEERR_INVALAPPHANDLE */
    if (device != 0) return (int)0x80000002;                          /* LINEERR_BADDEVICEID */
    if (low > TAPI_VERSION) return (int)0x8000004C;                   /* LINEERR_INCOMPATIBLEAPIVERSION */
    *version = high < TAPI_VERSION ? high : TAPI_VERSION;
    return 0;
}

int lineOpen(HANDLE lineApp, DWORD device, HANDLE *line, DWORD apiVersion, DWORD extVersion, DWORD callbackInstance,
             DWORD privileges, DWORD mediaModes, void *callParams)
{
    if (!dev_handle_get(lineApp, H_LINEAPP)) return (int)0x80000015;
    if (device != 0) return (int)0x80000002;
    *line = dev_handle_new(H_LINE, (void *)1, NULL);
    return 0;
}

int lineClose(HANDLE line)
{
    return dev_handle_get(line, H_LINE) && dev_handle_close(line) ? 0 : (int)0x80000030;
}

int lineShutdown(HANDLE lineApp)
{
    return dev_handle_get(lineApp, H_LINEAPP) && dev_handle_close(lineApp) ? 0 : (int)0x80000015;
}

#define IOCTL_HAL_GET_DEVICEID 0x01010054
#define IOCTL_HAL_REBOOT 0x0101003C

BOOL KernelIoControl(DWORD code, uint32_t in, DWORD inSize, void *out, DWORD outSize, DWORD *returned)
{
    if (returned) *returned = 0;
    if (code == IOCTL_HAL_REBOOT) {
        dev_record("device.log", "reboot");
        dev_error(0);
        return 1;
    }
    if (code != IOCTL_HAL_GET_DEVICEID) { dev_error(ERROR_NOT_SUPPORTED); return 0; }
    /* DEVICE_ID: dwSize, preset id (offset, bytes), platform id (offset, bytes), then the ids */
    const char *preset = dev_device_id(), *platform = "Stand-in";
    DWORD p = (DWORD)strlen(preset), q = (DWORD)strlen(platform), need = 20 + p + q;
    DWORD head[5] = { need, 20, p, 20 + p, q };
    if (!out || outSize < need) {
        if (out && outSize >= 4) memcpy(out, &need, 4);
        dev_error(ERROR_INSUFFICIENT_BUFFER);
        return 0;
    }
    memcpy(out, head, 20);
    memcpy((char *)out + 20, preset, p);
    memcpy((char *)out + 20 + p, platform, q);
    if (returned) *returned = need;
    dev_error(0);
    return 1;
}
