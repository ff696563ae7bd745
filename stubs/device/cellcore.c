/* Stand-in for the device's cellcore.dll: the phone line's identity comes from the stand-in's settings
 * (CE_IMEI, CE_IMSI); the radio is on and the equipment fully working. */
#include "device.h"
#include <string.h>

typedef struct {
    DWORD totalSize, neededSize, usedSize;
    DWORD manufacturerSize, manufacturerOffset, modelSize, modelOffset, revisionSize, revisionOffset;
    DWORD serialNumberSize, serialNumberOffset, subscriberNumberSize, subscriberNumberOffset;
} LINEGENERALINFO;

int lineGetGeneralInfo(HANDLE line, LINEGENERALINFO *info)
{
    const char *fields[5] = { "Stand-in", "Windows Mobile device", "1.0", dev_imei(), dev_imsi() };
    DWORD *sizes[5] = { &info->manufacturerSize, &info->modelSize, &info->revisionSize, &info->serialNumberSize,
                        &info->subscriberNumberSize };
    DWORD needed = sizeof *info;
    for (int i = 0; i < 5; i++) needed += (DWORD)(strlen(fields[i]) + 1) * sizeof(WCHAR);
    if (!dev_handle_get(line, H_LINE)) return (int)0x80000030; /* LINEERR_INVALLINEHANDLE */
    if (info->totalSize < sizeof *info) return (int)0x8000004D; /* LINEERR_STRUCTURETOOSMALL */
    DWORD total = info->totalSize;
    memset(info, 0, sizeof *info);
    info->totalSize = total;
    info->neededSize = needed;
    info->usedSize = sizeof *info;
    if (total < needed) return 0;
    for (int i = 0; i < 5; i++) {
        WCHAR *dst = (WCHAR *)((char *)info + info->usedSize);
        DWORD size = (DWORD)(dev_put_utf16(dst, strlen(fields[i]) + 1, fields[i]) + 1) * sizeof(WCHAR);
        sizes[i][0] = size;
        sizes[i][1] = info->usedSize;
        info->usedSize += size;
    }
    return 0;
}

int lineGetEquipmentState(HANDLE line, DWORD *equipmentState, DWORD *radioSupport)
{
    if (!dev_handle_get(line, H_LINE)) return (int)0x80000030;
    *equipmentState = 5; /* LINEEQUIPSTATE_FULL */
    *radioSupport = 2;   /* LINERADIOSUPPORT_ON */
    return 0;
}

/* Connection Manager: the device is always online, so a connection is granted at once; the stand-in knows
 * no named access points. */
int ConnMgrEstablishConnectionSync(void *info, HANDLE *connection, DWORD timeout, DWORD *status)
{
    *connection = (HANDLE)1;
    *status = 0x10; /* CONNMGR_STATUS_CONNECTED */
    return 0;
}

int ConnMgrReleaseConnection(HANDLE connection, int cache) { return 0; }

int ConnMgrMapConRef(int type, const WCHAR *name, void *guid) { return (int)0x80004005; /* E_FAIL */ }
