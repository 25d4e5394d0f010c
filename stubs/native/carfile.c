/* Part of the native stand-ins: the text file reader they share (see carfile.h). */
#include "carfile.h"

#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int car_each(const char *key, void (*fn)(const char *rest, void *ctx), void *ctx)
{
    const char *path = getenv("AUTOMOTIVE_CAR_FILE");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[1024];
    size_t keylen = strlen(key);
    int count = 0;

    if (!file)
        return 0;
    while (fgets(line, sizeof line, file)) {
        char *start = line;
        line[strcspn(line, "\r\n")] = '\0';
        while (*start == ' ' || *start == '\t')
            start++;
        if (strncmp(start, key, keylen) != 0 || (start[keylen] != ' ' && start[keylen] != '\0'))
            continue;
        start += keylen;
        while (*start == ' ')
            start++;
        fn(start, ctx);
        count++;
    }
    fclose(file);
    return count;
}

int car_utf16(const char *text, uint16_t *out, int max)
{
    const unsigned char *s = (const unsigned char *)text;
    int n = 0;

    while (*s && n < max - 1) {
        unsigned int c = *s++;
        if (c >= 0xE0 && s[0] && s[1]) {
            c = ((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F);
            s += 2;
        } else if (c >= 0xC0 && s[0]) {
            c = ((c & 0x1F) << 6) | (s[0] & 0x3F);
            s += 1;
        }
        out[n++] = (uint16_t)c;
    }
    out[n] = 0;
    return n;
}

void car_print(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    vprintf(format, args);
    va_end(args);
    putchar('\n');
    fflush(stdout);
}
