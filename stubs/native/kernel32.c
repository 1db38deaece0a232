/*
 * Stand-in for Windows' kernel32.dll: the three calls WebBkAccess's UnmanagedLink makes
 * (LoadLibrary, GetProcAddress, FreeLibrary), done with dlopen/dlsym/dlclose.
 * Mono loads it for DllImport("kernel32.dll") as libkernel32.dll.so from the exe's folder.
 * For a SetLastError import Mono reports errno as Marshal.GetLastWin32Error(), so a failure
 * leaves the Win32 error code in errno.
 */
#include <dlfcn.h>
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_MOD_NOT_FOUND 126
#define ERROR_PROC_NOT_FOUND 127
#define ERROR_BAD_EXE_FORMAT 193

/* The path's '\' is taken as '/'. A module that is not there fails with 126; a file that is
 * there but does not load fails with 193. */
void *LoadLibrary(const char *lpFileName)
{
    char *path = strdup(lpFileName), *p;
    void *module;

    if (path == NULL) {
        errno = ERROR_NOT_ENOUGH_MEMORY;
        return NULL;
    }
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    module = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    if (module == NULL)
        errno = strchr(path, '/') != NULL && access(path, F_OK) == 0 ? ERROR_BAD_EXE_FORMAT : ERROR_MOD_NOT_FOUND;
    free(path);
    return module;
}

void *GetProcAddress(void *hModule, const char *lpProcName)
{
    void *proc = dlsym(hModule, lpProcName);

    if (proc == NULL)
        errno = ERROR_PROC_NOT_FOUND;
    return proc;
}

/* Returns non-zero (TRUE) when the module is released. */
int FreeLibrary(void *hModule)
{
    return dlclose(hModule) == 0;
}
