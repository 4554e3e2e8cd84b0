/*
 * Stand-in for the two kernel32 calls of SqlAssist.Utils.WIN on Linux: LoadLibrary is dlopen and
 * GetProcAddress is dlsym. Loaded with LD_PRELOAD, because Mono maps kernel32.dll into its own
 * process; Mono passes the names as UTF-8.
 */
#include <dlfcn.h>

void *LoadLibrary(const char *name)
{
  return dlopen(name, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *name)
{
  return dlsym(module, name);
}
