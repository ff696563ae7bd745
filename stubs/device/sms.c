/* Stand-in for the device's sms.dll: no network here; each message sent is appended to outbox.txt in the
 * device folder ("<address>\t<text>"). */
#include "device.h"
#include <stdlib.h>

typedef struct { DWORD type; WCHAR address[256]; } SMS_ADDRESS;

int SmsOpen(const WCHAR *protocol, DWORD access, HANDLE *handle, HANDLE *event)
{
    *handle = dev_handle_new(H_SMS, (void *)1, NULL);
    if (event) *event = 0;
    return 0;
}

int SmsSendMessage(HANDLE sms, const SMS_ADDRESS *smsc, const SMS_ADDRESS *dest, const void *validity,
                   const WCHAR *data, DWORD dataSize, const void *providerData, DWORD providerSize,
                   DWORD encoding, DWORD options, DWORD *messageId)
{
    static DWORD last;
    if (!dev_handle_get(sms, H_SMS) || !dest) return (int)0x80070006; /* E_HANDLE */
    char *to = dev_utf8n(dest->address, 256), *text = dev_utf8n(data, dataSize / sizeof(WCHAR));
    dev_record("outbox.txt", "%s\t%s", to, text ? text : "");
    free(to); free(text);
    if (messageId) *messageId = ++last;
    return 0;
}

int SmsClose(HANDLE sms)
{
    return dev_handle_close(sms) ? 0 : (int)0x80070006;
}
