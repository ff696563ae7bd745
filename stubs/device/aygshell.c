/* Stand-in for the device's aygshell.dll: the shell's notifications and provisioning are recorded in the device
 * folder (notifications.log, provisioning.log); there is no gesture to recognize and no application to close. */
#include "device.h"
#include <stdlib.h>
#include <string.h>

typedef struct { DWORD data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct { WCHAR *title; DWORD cmd, flags; } SOFTKEYNOTIFY;
typedef struct {
    DWORD cbStruct, dwID;
    int32_t priority;
    DWORD duration;
    void *icon;
    DWORD flags;
    GUID clsid;
    void *sink;
    WCHAR *html, *title;
    int32_t lParam;
    SOFTKEYNOTIFY softKey1, softKey2;
    WCHAR *todaySK, *todayExec;
} SHNOTIFICATIONDATA;

BOOL SHCloseApps(DWORD memSought)
{
    return 1;
}

static void record_notification(const char *what, const SHNOTIFICATIONDATA *n)
{
    /* the callers' strings are not always NUL-terminated: read a bounded length */
    char *title = dev_utf8n(n->title, 256), *html = dev_utf8n(n->html, 4096);
    for (char *p = html; p && *p; p++) if (*p == '\n' || *p == '\r' || *p == '\t') *p = ' ';
    dev_record("notifications.log", "%s\t%08x-%04x-%04x\t%u\t%s\t%s", what, n->clsid.data1, n->clsid.data2,
               n->clsid.data3, n->dwID, title ? title : "", html ? html : "");
    free(title); free(html);
}

/* #155 SHNotificationAdd */
int SHNotificationAdd(const SHNOTIFICATIONDATA *n) __asm__("\"#155\"");
int SHNotificationAdd(const SHNOTIFICATIONDATA *n)
{
    record_notification("add", n);
    return 0;
}

/* #158 SHNotificationUpdate */
int SHNotificationUpdate(DWORD mask, const SHNOTIFICATIONDATA *n) __asm__("\"#158\"");
int SHNotificationUpdate(DWORD mask, const SHNOTIFICATIONDATA *n)
{
    record_notification("update", n);
    return 0;
}

/* #157 SHNotificationRemove */
int SHNotificationRemove(const GUID *clsid, DWORD id) __asm__("\"#157\"");
int SHNotificationRemove(const GUID *clsid, DWORD id)
{
    dev_record("notifications.log", "remove\t%08x-%04x-%04x\t%u", clsid->data1, clsid->data2, clsid->data3, id);
    return 0;
}

/* Records the provisioning document and answers it back, as the device returns the processed document. */
DWORD DMProcessConfigXML(const WCHAR *xml, DWORD flags, WCHAR **output)
{
    char *doc = dev_utf8(xml);
    dev_record("provisioning.log", "%u\t%s", flags, doc ? doc : "");
    free(doc);
    size_t n = dev_wlen(xml);
    *output = malloc((n + 1) * sizeof(WCHAR));
    memcpy(*output, xml, (n + 1) * sizeof(WCHAR));
    return 0;
}

DWORD SHRecognizeGesture(const void *info)
{
    return 0;
}
