/* Stand-in for the Windows loader (kernel32's LoadLibrary, GetProcAddress and FreeLibrary),
 * over dlopen, dlsym and dlclose, for the tests under Mono. Mono looks kernel32 functions up
 * inside its own process, so the test host gets this library through LD_PRELOAD. */
#include <dlfcn.h>

void *LoadLibrary(const char *path)
{
    return dlopen(path, RTLD_NOW);
}

void *GetProcAddress(void *handle, const char *name)
{
    return dlsym(handle, name);
}

int FreeLibrary(void *handle)
{
    return dlclose(handle) == 0;
}
