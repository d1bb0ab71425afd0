/* Stand-in for the agent's secure store (UEMSAgentCryptoHandler.dll), for the tests on Linux.
 * Values are kept by data space and id, one file an entry, in the folder UEMSSecureStore beside
 * this library, so that they last from one call to the next. Nothing is encrypted.
 * Every export returns 0 for success and non-zero for an entry that is missing. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static void entry_path(const char *space, const char *id, char *path, size_t size)
{
    Dl_info info;
    char library[4096];
    dladdr((void *)entry_path, &info);
    snprintf(library, sizeof library, "%s", info.dli_fname);
    snprintf(path, size, "%s/UEMSSecureStore", dirname(library));
    mkdir(path, 0700);
    snprintf(path + strlen(path), size - strlen(path), "/%s.%s", space, id);
}

unsigned int _DLL_StoreSecureData(const char *space, const char *id, const char *data)
{
    char path[4096];
    FILE *file;
    entry_path(space, id, path, sizeof path);
    file = fopen(path, "wb");
    if (file == NULL)
        return 1;
    fputs(data, file);
    fclose(file);
    return 0;
}

/* The value is left in memory the caller never frees, so it stays valid after the call. */
unsigned int _DLL_RetrieveSecureData(const char *space, const char *id, char **data)
{
    char path[4096];
    FILE *file;
    long length;
    entry_path(space, id, path, sizeof path);
    file = fopen(path, "rb");
    if (file == NULL)
        return 2;
    fseek(file, 0, SEEK_END);
    length = ftell(file);
    rewind(file);
    *data = calloc(length + 1, 1);
    fread(*data, 1, length, file);
    fclose(file);
    return 0;
}

unsigned int _DLL_ClearStoredData(const char *space, const char *id)
{
    char path[4096];
    entry_path(space, id, path, sizeof path);
    return remove(path) == 0 ? 0 : 2;
}
