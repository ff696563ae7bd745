/* Stand-in for the device's local authentication (coredll's VerifyUser): the password prompt of an
 * authentication event. The device's password is the one the antivirus engine keeps for anti-theft; while none is
 * set there is nothing to ask. What the owner types at the prompt is the setting CE_PASSWORD; an empty or wrong
 * answer is refused. Each prompt is recorded in device.log. */
#include "device.h"

#define AT_CHECK_PASSWORD 2117

static int is_password(const char *password)
{
    WCHAR text[256];
    const WCHAR *name = text;
    int32_t same = 0;
    unsigned returned;
    dev_put_utf16(text, 256, password);
    return FSS_IOControl(AT_CHECK_PASSWORD << 2, &name, sizeof name, &same, sizeof same, &returned) && same;
}

BOOL VerifyUser(const void *event, const WCHAR *text, HANDLE parent, DWORD options, void *reserved)
{
    if (is_password("")) return 1;
    const char *typed = dev_setting("CE_PASSWORD", "");
    BOOL ok = typed[0] && is_password(typed);
    dev_record("device.log", "password prompt: %s", ok ? "verified" : "refused");
    return ok;
}
