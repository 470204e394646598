/* Stand-in for the Windows CE system library coredll.dll: the three calls the program makes.
   Mono maps coredll.dll to this library (MobileEconomist.exe.config). */
#include <errno.h>

#define SPI_GETFONTSMOOTHING 74
#define SPI_SETFONTSMOOTHING 75
#define ERROR_NOT_SUPPORTED 50

static int font_smoothing = 1;

/* Font smoothing of the system: read it into *pvParam, or set it to uiParam. */
int SystemParametersInfo(unsigned int uiAction, unsigned int uiParam, int *pvParam, unsigned int fWinIni)
{
    switch (uiAction)
    {
    case SPI_GETFONTSMOOTHING:
        *pvParam = font_smoothing;
        return 1;
    case SPI_SETFONTSMOOTHING:
        font_smoothing = (int)uiParam;
        return 1;
    }
    errno = ERROR_NOT_SUPPORTED;
    return 0;
}

/* The window manager's show command; the window was visible before it. */
int ShowWindow(void *hWnd, int nCmdShow)
{
    return 1;
}

/* This host has no device id: the request fails with ERROR_NOT_SUPPORTED, which Mono reads
   from errno for SetLastError. */
int KernelIoControl(int dwIoControlCode, void *lpInBuf, int nInBufSize, unsigned char *lpOutBuf,
                    int nOutBufSize, int *lpBytesReturned)
{
    errno = ERROR_NOT_SUPPORTED;
    return 0;
}
