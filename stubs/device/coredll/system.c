/* Stand-in for the device (coredll): SystemParametersInfo, for the platform type (SPI_GETPLATFORMTYPE) that the
 * programs and the subscription plug-in ask. The stand-in is a Pocket PC (a touch screen, no Smartphone keys). */
#include "device.h"

#define SPI_GETPLATFORMTYPE 257

BOOL SystemParametersInfo(DWORD action, DWORD param, WCHAR *value, DWORD winIni)
{
    if (action != SPI_GETPLATFORMTYPE) {
        dev_error(ERROR_NOT_SUPPORTED);
        return 0;
    }
    dev_put_utf16(value, param, "PocketPC");
    return 1;
}
