/* Stand-in for the device (coredll): modules loaded as data and their resources. The image DLLs are not on
 * this device, so every resource is a blank placeholder image of the asked kind (a transparent 16x16 PNG,
 * a blank bitmap or icon). */
#include "device.h"
#include <stdlib.h>
#include <string.h>

HANDLE dev_gdi_image(int type, int width, int height, uint32_t fill);

static const unsigned char blank_png[] = {
    0x89, 0x50, 0x4e, 0x47, 0x0d, 0x0a, 0x1a, 0x0a, 0x00, 0x00, 0x00, 0x0d, 0x49, 0x48, 0x44, 0x52,
    0x00, 0x00, 0x00, 0x10, 0x00, 0x00, 0x00, 0x10, 0x08, 0x06, 0x00, 0x00, 0x00, 0x1f, 0xf3, 0xff,
    0x61, 0x00, 0x00, 0x00, 0x12, 0x49, 0x44, 0x41, 0x54, 0x78, 0xda, 0x63, 0x60, 0x18, 0x05, 0xa3,
    0x60, 0x14, 0x8c, 0x02, 0x08, 0x00, 0x00, 0x04, 0x10, 0x00, 0x01, 0xaf, 0x45, 0x88, 0x2c, 0x00,
    0x00, 0x00, 0x00, 0x49, 0x45, 0x4e, 0x44, 0xae, 0x42, 0x60, 0x82,
};

HANDLE LoadLibraryEx(const WCHAR *name, HANDLE file, DWORD flags)
{
    return dev_handle_new(H_MODULE, dev_utf8(name), free);
}

uintptr_t FreeLibrary(HANDLE module)
{
    return dev_handle_get(module, H_MODULE) && dev_handle_close(module);
}

HANDLE FindResource(HANDLE module, const WCHAR *name, const WCHAR *type)
{
    static HANDLE placeholder;
    if (!dev_handle_get(module, H_MODULE)) return 0;
    if (!placeholder) placeholder = dev_handle_new(H_RESOURCE, (void *)blank_png, NULL);
    return placeholder;
}

const void *LoadResource(HANDLE module, HANDLE resource)
{
    const void *data = dev_handle_get(resource, H_RESOURCE);
    if (data) dev_error(0);
    return data;
}

DWORD SizeofResource(HANDLE module, HANDLE resource)
{
    if (!dev_handle_get(resource, H_RESOURCE)) return 0;
    dev_error(0);
    return sizeof blank_png;
}

#define IMAGE_BITMAP 0

HANDLE LoadImage(HANDLE instance, const WCHAR *name, DWORD type, int width, int height, DWORD flags)
{
    return dev_gdi_image(type == IMAGE_BITMAP ? H_BITMAP : H_ICON, width ? width : 32, height ? height : 32, 0xFFFFFF);
}

BOOL DestroyIcon(HANDLE icon)
{
    return dev_handle_get(icon, H_ICON) && dev_handle_close(icon);
}

#define SHGFI_ICON 0x100
#define SHGFI_SMALLICON 0x1

/* SHFILEINFO starts with the icon handle; the shell's icon for any file is a blank one here. */
DWORD SHGetFileInfo(const WCHAR *path, DWORD attributes, void *info, DWORD size, DWORD flags)
{
    if (!(flags & SHGFI_ICON) || !info || size < sizeof(HANDLE)) return 0;
    int px = flags & SHGFI_SMALLICON ? 16 : 32;
    HANDLE icon = dev_gdi_image(H_ICON, px, px, 0xFFFFFF);
    memcpy(info, &icon, sizeof icon);
    return 1;
}
