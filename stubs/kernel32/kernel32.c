/* STAND-IN for the few kernel32.dll functions that the programs call and Mono does not provide
 * outside Windows. Mono finds it as libkernel32.so through LD_LIBRARY_PATH.
 * LoadLibrary loads a native library the way Mono resolves a DllImport: the path as given
 * (backslashes turned into slashes), else, for a bare "Name.dll", libName.so on the library path.
 * It returns the library's handle, or NULL when it cannot be loaded. AttachConsole: see below. */
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *name)
{
    char path[4096], alt[4096];
    size_t i, n = strlen(name);
    void *handle;

    if (n >= sizeof(path))
        return NULL;
    for (i = 0; i <= n; i++)
        path[i] = name[i] == '\\' ? '/' : name[i];
    handle = dlopen(path, RTLD_NOW);
    if (handle == NULL && strchr(path, '/') == NULL && n > 4 && strcasecmp(path + n - 4, ".dll") == 0) {
        snprintf(alt, sizeof(alt), "lib%.*s.so", (int)(n - 4), path);
        handle = dlopen(alt, RTLD_NOW);
    }
    return handle;
}

/* A process here already shares its parent's terminal (standard streams are inherited), so
 * attaching to the parent's console has nothing left to do. */
int AttachConsole(int process_id)
{
    return 1;
}
