/* Stand-in for the device's fsirdll.dll (the infrared/SMS component the Updater calls by ordinal when it
 * activates): records what was asked in the device folder. */
#include "device.h"
#include <stdlib.h>

/* #2: ValidateUpdateFile(path) */
BOOL ValidateUpdateFile(const WCHAR *path) __asm__("\"#2\"");
BOOL ValidateUpdateFile(const WCHAR *path)
{
    char *p = dev_utf8(path);
    dev_record("device.log", "fsirdll #2 %s", p ? p : "");
    free(p);
    return 1;
}

/* #3: ValidateUpdatePackage(path, text, flag) */
BOOL ValidateUpdatePackage(const WCHAR *path, const WCHAR *text, BOOL flag) __asm__("\"#3\"");
BOOL ValidateUpdatePackage(const WCHAR *path, const WCHAR *text, BOOL flag)
{
    char *p = dev_utf8(path), *t = dev_utf8(text);
    dev_record("device.log", "fsirdll #3 %s\t%s\t%d", p ? p : "", t ? t : "", flag);
    free(p); free(t);
    return 1;
}
