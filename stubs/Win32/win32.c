/* Stand-in for the Windows calls that AgentWindow makes through User32 and winmm, which are not
   here: FindWindow finds no window, and the others do nothing and report failure. Built by
   AgentFacade's build as libwin32stub.so; the program's config maps User32 and winmm.dll to it. */

void *FindWindow(const char *className, const char *windowName) { return 0; }
int GetWindowPlacement(void *hWnd, void *lpwndpl) { return 0; }
int SetWindowPlacement(void *hWnd, void *lpwndpl) { return 0; }
int SetForegroundWindow(void *hWnd) { return 0; }
int PlaySound(const char *filename, void *hmodule, int dword) { return 0; }
