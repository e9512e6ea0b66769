/*
 * Stand-in for the kernel32.dll functions that ConfigTool calls, for running it under Mono on
 * Linux (mapped to this library by ConfigTool.exe.config).
 * LoadLibraryW, GetProcAddress and FreeLibrary go to dlopen, dlsym and dlclose. LoadLibraryExW
 * with LOAD_LIBRARY_AS_DATAFILE reads a PE file into memory, and FindResourceEx, SizeofResource,
 * LoadResource and LockResource read its resource directory. Errors are set both for GetLastError
 * and, as errno, for a SetLastError import.
 */
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "utf16.h"

#define LOAD_LIBRARY_AS_DATAFILE 0x00000002
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_BAD_FORMAT 11
#define ERROR_INVALID_PARAMETER 87
#define ERROR_RESOURCE_DATA_NOT_FOUND 1812
#define ERROR_RESOURCE_TYPE_NOT_FOUND 1813
#define ERROR_RESOURCE_NAME_NOT_FOUND 1814
#define ERROR_RESOURCE_LANG_NOT_FOUND 1815

static __thread int last_error = 0;

/* A PE file loaded as data. */
typedef struct data_file {
    unsigned char *data;
    size_t size;
    struct data_file *next;
} data_file;

static data_file *data_files = NULL;

int GetLastError(void)
{
    return last_error;
}

void *LoadLibraryW(const uint16_t *fileName)
{
    char path[4096];
    utf16_to_utf8(fileName, path, sizeof(path));
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    void *lib = dlopen(path, RTLD_NOW);
    if (!lib) {
        fprintf(stderr, "LoadLibraryW: %s\n", dlerror());
        errno = last_error = ERROR_FILE_NOT_FOUND;
    }
    return lib;
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    for (data_file **p = &data_files; *p; p = &(*p)->next) {
        if (*p == module) {
            data_file *file = *p;
            *p = file->next;
            free(file->data);
            free(file);
            return 1;
        }
    }
    return dlclose(module) == 0;
}

void *LoadLibraryExW(const uint16_t *fileName, void *file, uint32_t flags)
{
    (void)file;
    if (!(flags & LOAD_LIBRARY_AS_DATAFILE)) {
        errno = last_error = ERROR_INVALID_PARAMETER;
        return NULL;
    }
    char path[4096];
    utf16_to_utf8(fileName, path, sizeof(path));
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    FILE *f = fopen(path, "rb");
    if (!f) {
        errno = last_error = ERROR_FILE_NOT_FOUND;
        return NULL;
    }
    data_file *df = calloc(1, sizeof(data_file));
    fseek(f, 0, SEEK_END);
    df->size = (size_t)ftell(f);
    fseek(f, 0, SEEK_SET);
    df->data = malloc(df->size ? df->size : 1);
    if (fread(df->data, 1, df->size, f) != df->size || df->size < 0x40 || memcmp(df->data, "MZ", 2) != 0) {
        fclose(f);
        free(df->data);
        free(df);
        errno = last_error = ERROR_BAD_FORMAT;
        return NULL;
    }
    fclose(f);
    df->next = data_files;
    data_files = df;
    return df;
}

static uint16_t get16(const data_file *df, size_t offset)
{
    return offset + 2 <= df->size ? (uint16_t)(df->data[offset] | df->data[offset + 1] << 8) : 0;
}

static uint32_t get32(const data_file *df, size_t offset)
{
    return offset + 4 <= df->size ? (uint32_t)get16(df, offset) | (uint32_t)get16(df, offset + 2) << 16 : 0;
}

/* File offset of a relative virtual address, through the section table; 0 when outside. */
static size_t rva_to_offset(const data_file *df, uint32_t rva)
{
    size_t pe = get32(df, 0x3C);
    uint16_t sections = get16(df, pe + 6);
    size_t section = pe + 24 + get16(df, pe + 20);
    for (uint16_t i = 0; i < sections; i++, section += 40) {
        uint32_t address = get32(df, section + 12);
        uint32_t size = get32(df, section + 8);
        if (size == 0)
            size = get32(df, section + 16);
        if (rva >= address && rva < address + size)
            return get32(df, section + 20) + (rva - address);
    }
    return 0;
}

/*
 * Looks for the entry with the given id in the resource directory at dir (a file offset); id 0
 * at the language level takes the first entry. Returns the entry's OffsetToData, or -1.
 */
static int64_t find_entry(const data_file *df, size_t dir, uint32_t id, int any)
{
    uint16_t named = get16(df, dir + 12);
    uint16_t ids = get16(df, dir + 14);
    for (uint32_t i = 0; i < (uint32_t)named + ids; i++) {
        size_t entry = dir + 16 + 8 * i;
        if (any || (!(get32(df, entry) & 0x80000000) && get32(df, entry) == id))
            return get32(df, entry + 4);
    }
    return -1;
}

void *FindResourceEx(void *module, uint32_t type, uint32_t name, uint16_t language)
{
    data_file *df = module;
    size_t pe = get32(df, 0x3C);
    if (get32(df, pe) != 0x4550) {
        errno = last_error = ERROR_BAD_FORMAT;
        return NULL;
    }
    size_t optional = pe + 24;
    size_t directories = optional + (get16(df, optional) == 0x20B ? 112 : 96);
    size_t root = rva_to_offset(df, get32(df, directories + 2 * 8));
    if (root == 0) {
        errno = last_error = ERROR_RESOURCE_DATA_NOT_FOUND;
        return NULL;
    }
    int64_t entry = find_entry(df, root, type, 0);
    if (entry < 0 || !(entry & 0x80000000)) {
        errno = last_error = ERROR_RESOURCE_TYPE_NOT_FOUND;
        return NULL;
    }
    entry = find_entry(df, root + (entry & 0x7FFFFFFF), name, 0);
    if (entry < 0 || !(entry & 0x80000000)) {
        errno = last_error = ERROR_RESOURCE_NAME_NOT_FOUND;
        return NULL;
    }
    entry = find_entry(df, root + (entry & 0x7FFFFFFF), language, language == 0);
    if (entry < 0 || (entry & 0x80000000) || root + entry + 16 > df->size) {
        errno = last_error = ERROR_RESOURCE_LANG_NOT_FOUND;
        return NULL;
    }
    return df->data + root + entry;
}

uint32_t SizeofResource(void *module, void *resInfo)
{
    return get32(module, (unsigned char *)resInfo - ((data_file *)module)->data + 4);
}

void *LoadResource(void *module, void *resInfo)
{
    data_file *df = module;
    size_t offset = rva_to_offset(df, get32(df, (unsigned char *)resInfo - df->data));
    if (offset == 0 || offset + SizeofResource(module, resInfo) > df->size) {
        errno = last_error = ERROR_RESOURCE_DATA_NOT_FOUND;
        return NULL;
    }
    return df->data + offset;
}

void *LockResource(void *resData)
{
    return resData;
}
