/* Part of the native stand-ins: reads what the car's devices hold from the plain text file named
 * by the AUTOMOTIVE_CAR_FILE environment variable, afresh on every call. */
#ifndef CARFILE_H
#define CARFILE_H

#include <stdint.h>

/* Calls fn with the rest of every line whose first word is key, in file order; returns the count. */
int car_each(const char *key, void (*fn)(const char *rest, void *ctx), void *ctx);

/* Copies UTF-8 text into at most max UTF-16 units, always NUL-terminated; returns the units written. */
int car_utf16(const char *text, uint16_t *out, int max);

/* Prints one line of what the car shows or does on standard output, at once. */
void car_print(const char *format, ...);

#endif
