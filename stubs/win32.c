/*
 * Stand-in for the Win32 functions that Mono lacks off Windows (user32: GetScrollInfo,
 * SetScrollInfo, SendMessage, ExitWindowsEx; advapi32: OpenProcessToken, LookupPrivilegeValue,
 * AdjustTokenPrivileges). The build compiles this file into libuser32.so and libadvapi32.so
 * beside the program. It powers nothing off: ExitWindowsEx only appends a line to
 * ExitWindowsEx.log in the working directory.
 */
#include <stdio.h>
#include <string.h>

typedef struct {
    unsigned int cbSize, fMask;
    int nMin, nMax;
    unsigned int nPage;
    int nPos, nTrackPos;
} SCROLLINFO;

#define SLOTS 64
static struct { void *hwnd; int bar; SCROLLINFO info; } stored[SLOTS];
static int used;

static int find(void *hwnd, int bar)
{
    for (int i = 0; i < used; i++)
        if (stored[i].hwnd == hwnd && stored[i].bar == bar)
            return i;
    return -1;
}

int GetScrollInfo(void *hwnd, int bar, SCROLLINFO *info)
{
    int i = find(hwnd, bar);
    unsigned int size = info->cbSize, mask = info->fMask;
    if (i < 0)
        memset(info, 0, sizeof *info);
    else
        *info = stored[i].info;
    info->cbSize = size;
    info->fMask = mask;
    return 1;
}

int SetScrollInfo(void *hwnd, int bar, SCROLLINFO *info, int redraw)
{
    int i = find(hwnd, bar);
    if (i < 0) {
        i = used < SLOTS ? used++ : SLOTS - 1;
        stored[i].hwnd = hwnd;
        stored[i].bar = bar;
    }
    stored[i].info = *info;
    return info->nPos;
}

void *SendMessage(void *hwnd, int msg, void *wParam, void *lParam)
{
    return 0;
}

int ExitWindowsEx(int flags, int reason)
{
    FILE *log = fopen("ExitWindowsEx.log", "a");
    if (!log)
        return 0;
    fprintf(log, "ExitWindowsEx %d\n", flags);
    fclose(log);
    return 1;
}

int OpenProcessToken(void *process, int access, void **token)
{
    *token = process;
    return 1;
}

int LookupPrivilegeValue(const char *system, const char *name, long long *luid)
{
    *luid = 19; /* the LUID Windows gives SeShutdownPrivilege */
    return 1;
}

int AdjustTokenPrivileges(void *token, int disableAll, void *newState, int length, void *previous, void *returnLength)
{
    return 1;
}
