/*
 * Stand-in for Bridge.dll, the tuner library of the source (a device this machine lacks), built
 * as a shared object named Bridge.dll. What is on the air is listed in Air.txt beside it, one
 * program a line:
 *   physical channel|modulation constant|virtual number|sub number|name|description|audio PID|video PID|PCR|PMT
 * Lines starting with '#' are comments.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "utf16.h"

#define TUNER_MONIKER "@device:pnp:\\\\?\\stub#tuner#0"

static void air_file_path(char *path, size_t size)
{
    Dl_info info;
    dladdr((void *)air_file_path, &info);
    snprintf(path, size, "%s", info.dli_fname);
    char *slash = strrchr(path, '/');
    snprintf(slash ? slash + 1 : path, size - (slash ? (size_t)(slash + 1 - path) : 0), "Air.txt");
}

static FILE *open_air_file(uint16_t *errorMsg, int errorMsgCapacity)
{
    char path[4096], error[4200];
    air_file_path(path, sizeof(path));
    FILE *f = fopen(path, "r");
    if (!f) {
        snprintf(error, sizeof(error), "Unable to read %s", path);
        utf8_to_utf16(error, errorMsg, errorMsgCapacity);
    }
    return f;
}

void DTB_GetDigitalTunerMonikerList(const uint16_t *sourceType, uint16_t *monikerList, int monikerListCapacity)
{
    (void)sourceType;
    utf8_to_utf16(TUNER_MONIKER, monikerList, monikerListCapacity);
}

int DTB_ScanBdaChannel(const uint16_t *sourceType, uint32_t physicalChannel, uint32_t frequency, uint32_t modulationType,
                       uint32_t waitTime, uint16_t *channelList, int channelListCapacity, uint16_t *errorMsg, int errorMsgCapacity)
{
    (void)sourceType;
    (void)frequency;
    (void)waitTime;
    FILE *f = open_air_file(errorMsg, errorMsgCapacity);
    if (!f)
        return 0;

    char line[1024];
    size_t size = 1, used = 0;
    char *list = calloc(1, size);
    while (fgets(line, sizeof(line), f)) {
        line[strcspn(line, "\r\n")] = 0;
        unsigned int channel, modulation;
        int fields = 0;
        if (line[0] == '#' || sscanf(line, "%u|%u|%n", &channel, &modulation, &fields) < 2 || fields == 0)
            continue;
        if (channel != physicalChannel || modulation != modulationType)
            continue;
        size_t length = strlen(line + fields);
        list = realloc(list, size += length + 1);
        if (used)
            list[used++] = '|';
        memcpy(list + used, line + fields, length + 1);
        used += length;
    }
    fclose(f);

    int result = utf8_to_utf16(list, channelList, channelListCapacity);
    if (!result)
        utf8_to_utf16("Channel list buffer too small", errorMsg, errorMsgCapacity);
    free(list);
    return result;
}

int DTB_ShowHdpvrFilterProperties(const uint16_t *sourceTemplateType, void *hWnd, int filterCategory, const uint16_t *monikerName)
{
    char templateType[256], moniker[1024];
    (void)hWnd;
    printf("Bridge.dll: filter properties of %s, category %d, template %s\n",
           utf16_to_utf8(monikerName, moniker, sizeof(moniker)), filterCategory,
           utf16_to_utf8(sourceTemplateType, templateType, sizeof(templateType)));
    fflush(stdout);
    return 1;
}

int DTB_Test(const uint16_t *sourceType, uint16_t *errorMsg, int errorMsgCapacity)
{
    (void)sourceType;
    FILE *f = open_air_file(errorMsg, errorMsgCapacity);
    if (!f)
        return 0;
    fclose(f);
    return 1;
}
