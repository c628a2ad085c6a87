/*
 * Stand-in for the three Windows calls that BrandingHelper and BrandingHelperUI make (kernel32's
 * LoadLibrary and GetProcAddress, user32's SendMessage), for Mono on Linux, where their dllmaps
 * point here. LoadLibrary and GetProcAddress are the dynamic loader's dlopen and dlsym.
 * SendMessage has no Windows window to send to: Mono's Windows Forms windows are not Win32
 * windows, so the message (WM_SETICON) is not delivered and 0 is returned.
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
