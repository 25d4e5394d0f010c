/* Stand-in for the car's Bluetooth pairing store (BTPairApi.dll): it answers from the "device"
 * and "profile" lines of the car's text file, writing records in the layouts that
 * PairDeviceInfo.FromBuffer and ProfileInfo.FromBuffer read. */
#include "carfile.h"

#include <stdio.h>
#include <string.h>

#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NOT_FOUND 1168

#define DEVICE_RECORD 544      /* the size the caller allots for each device */
#define PROFILE_RECORD 16

struct query {
    uint16_t profile;
    int only_active;
    uint64_t address;
    int count;
    uint8_t *buffer;
};

static uint64_t address_of(const char *rest)
{
    unsigned long long address = 0;
    sscanf(rest, "%llx", &address);
    return address;
}

static void match_profile(const char *rest, void *ctx)
{
    struct query *q = ctx;
    unsigned long long address = 0;
    unsigned int uuid = 0, channel = 0, port = 0;
    int active = 0;

    if (sscanf(rest, "%llx %x %u %d %u", &address, &uuid, &channel, &active, &port) < 2 || address != q->address)
        return;
    if (q->profile && uuid != q->profile)
        return;
    if (q->buffer) {
        uint8_t *record = q->buffer + q->count * PROFILE_RECORD;
        uint16_t id = (uint16_t)uuid;
        int32_t flag = active, number = (int32_t)port;
        memcpy(record, &id, 2);
        memcpy(record + 4, &channel, 4);
        memcpy(record + 8, &flag, 4);
        memcpy(record + 12, &number, 4);
    }
    q->count++;
}

static int profile_count(uint64_t address, uint16_t profile)
{
    struct query q = { profile, 0, address, 0, NULL };
    car_each("profile", match_profile, &q);
    return q.count;
}

static void match_device(const char *rest, void *ctx)
{
    struct query *q = ctx;
    unsigned long long address = 0;
    int active = 0, used = 0;
    unsigned int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
    char key[33] = "";

    if (sscanf(rest, "%llx %d %u-%u-%uT%u:%u:%u %32s %n", &address, &active, &year, &month, &day,
               &hour, &minute, &second, key, &used) < 9)
        return;
    if ((q->only_active && !active) || (q->profile && profile_count(address, q->profile) == 0))
        return;
    if (q->buffer) {
        uint8_t *record = q->buffer + q->count * DEVICE_RECORD;
        uint16_t time[8] = { (uint16_t)year, (uint16_t)month, 0, (uint16_t)day,
                             (uint16_t)hour, (uint16_t)minute, (uint16_t)second, 0 };
        uint16_t name[248] = { 0 };
        uint32_t profiles = (uint32_t)profile_count(address, 0);
        uint64_t addr = address;
        int i;
        memcpy(record, &addr, 8);
        memcpy(record + 8, time, 16);
        car_utf16(rest + used, name, 248);
        memcpy(record + 24, name, sizeof name);
        for (i = 0; i < 16 && key[2 * i] && key[2 * i + 1]; i++) {
            unsigned int byte = 0;
            sscanf(key + 2 * i, "%2x", &byte);
            record[520 + i] = (uint8_t)byte;
        }
        memcpy(record + 538, &profiles, 4);
    }
    q->count++;
}

int GetBTDeviceCount(uint16_t nProfileID, int32_t bOnlyActive, uint32_t *pdwPaired)
{
    struct query q = { nProfileID, bOnlyActive, 0, 0, NULL };
    if (!pdwPaired)
        return ERROR_INVALID_PARAMETER;
    car_each("device", match_device, &q);
    *pdwPaired = (uint32_t)q.count;
    return 0;
}

/* Writes the records into a buffer large enough for need bytes, or says how large it must be. */
static int fill(const char *key, void (*match)(const char *, void *), struct query *q,
                uint32_t need, uint8_t *buffer, uint32_t *size)
{
    if (!buffer || *size < need) {
        *size = need;
        return ERROR_INSUFFICIENT_BUFFER;
    }
    memset(buffer, 0, *size);
    q->count = 0;
    q->buffer = buffer;
    car_each(key, match, q);
    *size = need;
    return 0;
}

int GetBTDeviceList(uint16_t nProfileID, int32_t bOnlyActive, uint8_t *pPairInfo, uint32_t *pdwBufSize)
{
    struct query q = { nProfileID, bOnlyActive, 0, 0, NULL };
    if (!pdwBufSize)
        return ERROR_INVALID_PARAMETER;
    car_each("device", match_device, &q);
    return fill("device", match_device, &q, (uint32_t)q.count * DEVICE_RECORD, pPairInfo, pdwBufSize);
}

static void find_device(const char *rest, void *ctx)
{
    struct query *q = ctx;
    if (address_of(rest) == q->address)
        q->count++;
}

int GetBTDeviceProfileList(uint64_t btDevice, uint8_t *pProfileInfo, uint32_t *pdwBufSize)
{
    struct query q = { 0, 0, btDevice, 0, NULL };
    if (!pdwBufSize)
        return ERROR_INVALID_PARAMETER;
    car_each("device", find_device, &q);
    if (q.count == 0)
        return ERROR_NOT_FOUND;
    return fill("profile", match_profile, &q, (uint32_t)profile_count(btDevice, 0) * PROFILE_RECORD, pProfileInfo, pdwBufSize);
}
