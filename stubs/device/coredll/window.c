/* Stand-in for the device (coredll): window messages and window queries. Messages for the project's own
 * MessageWindow handles go to the managed stand-in (Microsoft.WindowsCE.Forms), which registers its dispatcher. */
#include "device.h"

static dev_window_proc window_proc;

void DeviceRegisterWindowProc(dev_window_proc proc)
{
    window_proc = proc;
}

BOOL PostMessage(HANDLE hwnd, DWORD msg, uintptr_t wParam, uintptr_t lParam)
{
    return window_proc && window_proc(hwnd, (int)msg, wParam, lParam, 0);
}

int SendMessage(HANDLE hwnd, DWORD msg, uintptr_t wParam, uintptr_t lParam)
{
    if (window_proc) window_proc(hwnd, (int)msg, wParam, lParam, 1);
    return 0;
}
