/* Stand-in for the car's proxi configuration store (proxi.dll): the configuration bytes come from
 * the "proxi" line of the car's text file, as index=hex pairs; every byte not named is zero. */
#include "carfile.h"

#include <stdio.h>
#include <string.h>

struct proxi {
    uint8_t *buffer;
    long length;
};

static void read_proxi(const char *rest, void *ctx)
{
    struct proxi *p = ctx;
    int index, used;
    unsigned int value;

    while (sscanf(rest, " %d=%x%n", &index, &value, &used) == 2) {
        if (index >= 0 && index < p->length)
            p->buffer[index] = (uint8_t)value;
        rest += used;
    }
}

int GetProxiData(uint8_t *buffer, intptr_t *bufferLen)
{
    struct proxi p = { buffer, bufferLen ? (long)*bufferLen : 0 };
    if (!buffer || p.length <= 0)
        return 0;
    memset(buffer, 0, (size_t)p.length);
    if (car_each("proxi", read_proxi, &p) == 0) {
        *bufferLen = 0;
        return 0;
    }
    return 1;
}
