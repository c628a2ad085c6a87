/* Stand-in for the two kernel32 calls that FeatureFlagHelper (017) makes to load its native module:
 * LoadLibrary and GetProcAddress, done with dlopen and dlsym. Mapped for Mono by
 * Obrotro.FeatureFlagsWrapper.dll.config (kernel32 -> libkernel32.so). */
#include <dlfcn.h>

void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *procName)
{
    return module ? dlsym(module, procName) : 0;
}
