/* Stand-in for the device (coredll): SystemParametersInfo's platform type and OEM info (setting CE_OEMINFO). */
#include "device.h"

#define SPI_GETPLATFORMTYPE 257
#define SPI_GETOEMINFO 258

BOOL SystemParametersInfo(DWORD action, DWORD param, WCHAR *value, DWORD winIni)
{
    const char *text = action == SPI_GETPLATFORMTYPE ? "PocketPC"
                     : action == SPI_GETOEMINFO ? dev_setting("CE_OEMINFO", "Windows Mobile stand-in") : NULL;
    if (!text || !value) {
        dev_error(ERROR_NOT_SUPPORTED);
        return 0;
    }
    dev_put_utf16(value, param, text);
    dev_error(0);
    return 1;
}
