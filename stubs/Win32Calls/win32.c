/*
 * Stand-in for the Windows calls that BrandingHelper, BrandingHelperUI and Dazzle.Install make
 * (kernel32's LoadLibrary and GetProcAddress, user32's SendMessage, shell32's SHChangeNotify), for
 * Mono on Linux, where their dllmaps point here. LoadLibrary and GetProcAddress are the dynamic
 * loader's dlopen and dlsym. SendMessage has no Windows window to send to: Mono's Windows Forms
 * windows are not Win32 windows, so the message (WM_SETICON) is not delivered and 0 is returned.
 * SHChangeNotify has no Windows shell to tell of changed file associations.
 */
#include <dlfcn.h>
#include <stddef.h>
#include <stdint.h>

void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *procName)
{
    return module ? dlsym(module, procName) : NULL;
}

intptr_t SendMessage(void *hwnd, uint32_t msg, int wParam, void *lParam)
{
    return 0;
}

void SHChangeNotify(int eventId, unsigned int flags, void *item1, void *item2)
{
}
