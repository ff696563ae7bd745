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

/* The project's windows are Windows Forms windows under Mono: the device knows none of them. */
HANDLE GetCapture(void) { return 0; }
HANDLE FindWindow(const WCHAR *className, const WCHAR *windowName) { return 0; }
HANDLE GetWindow(HANDLE hwnd, DWORD relation) { return 0; }
DWORD GetWindowThreadProcessId(HANDLE hwnd, DWORD *processId) { if (processId) *processId = 0; return 0; }
BOOL SetForegroundWindow(HANDLE hwnd) { return 1; }

/* No key is held and the touch screen has no points stored. */
int16_t GetKeyState(int key) { return 0; }
BOOL GetMouseMovePoints(void *points, DWORD size, DWORD *retrieved) { *retrieved = 0; return 1; }
void SystemIdleTimerReset(void) {}

#define SCREEN_WIDTH 480
#define SCREEN_HEIGHT 640

int GetSystemMetrics(int index)
{
    switch (index) {
    case 0: case 16: return SCREEN_WIDTH;    /* SM_CXSCREEN, SM_CXFULLSCREEN */
    case 1: return SCREEN_HEIGHT;            /* SM_CYSCREEN */
    case 17: return SCREEN_HEIGHT - 26;      /* SM_CYFULLSCREEN */
    case 2: case 3: case 20: case 21: return 13; /* scroll bars */
    case 4: case 15: return 26;              /* SM_CYCAPTION, SM_CYMENU */
    case 5: case 6: return 1;                /* SM_CXBORDER, SM_CYBORDER */
    case 7: case 8: return 3;                /* SM_CXDLGFRAME, SM_CYDLGFRAME */
    case 11: case 12: return 32;             /* SM_CXICON, SM_CYICON */
    case 49: case 50: return 16;             /* SM_CXSMICON, SM_CYSMICON */
    default: return 0;
    }
}
