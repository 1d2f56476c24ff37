/* Stand-in for the Windows window functions (user32.dll) that part 021 (RhinoSplash) calls: there is
   no Windows window manager under Mono here. Built with gcc as libuser32.so next to the part, where
   Mono finds it for "user32.dll". No cursor resources: LoadCursor finds none. The splash's window is
   not reordered (SetWindowPos does nothing), no window is above the main window (GetWindow finds
   none), every window takes input (IsWindowEnabled), nothing holds the mouse capture, and messages
   sent go nowhere. Icons are the Shell32 stand-in's shared system icon: DestroyIcon leaves them. */
#include <stdint.h>

typedef intptr_t HANDLE;

HANDLE LoadCursor(HANDLE instance, int name) { return 0; }
HANDLE LoadCursorW(HANDLE instance, int name) { return 0; }
HANDLE GetWindow(HANDLE window, unsigned int command) { return 0; }
int SetWindowPos(HANDLE window, HANDLE insertAfter, int x, int y, int cx, int cy, unsigned int flags) { return 1; }
int IsWindowEnabled(HANDLE window) { return 1; }
int ReleaseCapture(void) { return 1; }
HANDLE SendMessage(HANDLE window, int message, int wParam, int lParam) { return 0; }
HANDLE SendMessageW(HANDLE window, int message, int wParam, int lParam) { return 0; }
int DestroyIcon(HANDLE icon) { return 1; }
