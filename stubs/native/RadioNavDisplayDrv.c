/* Stand-in for the RadioNav display driver (RadioNavDisplayDrv.dll): a write is printed as its
 * layout and text, each line break shown as " | ". */
#include "carfile.h"

#include <stdio.h>

int32_t RadioNavWriteInfoMessage(int32_t nLayoutIndex, const uint16_t *wszMessage)
{
    char text[1024];
    int n = 0;

    for (; wszMessage && *wszMessage && n < (int)sizeof text - 8; wszMessage++) {
        unsigned int c = *wszMessage;
        if (c == '\n') {
            n += snprintf(text + n, sizeof text - n, " | ");
        } else if (c < 0x80) {
            text[n++] = (char)c;
        } else if (c < 0x800) {
            text[n++] = (char)(0xC0 | (c >> 6));
            text[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            text[n++] = (char)(0xE0 | (c >> 12));
            text[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            text[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    text[n] = '\0';
    car_print("[display] layout %d: %s", nLayoutIndex, text);
    return 0;
}
