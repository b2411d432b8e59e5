/*
 * Stand-in for the Windows user32.dll window-list functions used by
 * frmMdiBase.cs (EnumWindows, IsWindowVisible, GetWindowText,
 * GetWindowThreadProcessId, SendMessage), so that PrinterCalibration runs
 * under Mono on Linux; it is not the original.
 *
 * There is no Windows window list here: EnumWindows reports no window, and
 * the others, which are only called for windows EnumWindows reports, return
 * 0 or an empty text.
 */
#include <stdint.h>

typedef int (*enum_windows_proc)(void *hWnd, int lParam);

int EnumWindows(enum_windows_proc lpEnumFunc, int lParam)
{
	(void)lpEnumFunc;
	(void)lParam;
	return 1;
}

int IsWindowVisible(void *hWnd)
{
	(void)hWnd;
	return 0;
}

int GetWindowText(void *hWnd, char *lpString, int nMaxCount)
{
	(void)hWnd;
	if (lpString && nMaxCount > 0)
		lpString[0] = '\0';
	return 0;
}

unsigned int GetWindowThreadProcessId(void *hWnd, uint32_t *lpdwProcessId)
{
	(void)hWnd;
	if (lpdwProcessId)
		*lpdwProcessId = 0;
	return 0;
}

int SendMessage(void *hWnd, int Msg, intptr_t wParam, intptr_t lParam)
{
	(void)hWnd;
	(void)Msg;
	(void)wParam;
	(void)lParam;
	return 0;
}
