/* Stand-in for the car's system library (coredll.dll): a key event is printed as the key pressed
 * or released. */
#include "carfile.h"

#define KEYEVENTF_KEYUP 2

void keybd_event(uint8_t bVk, uint8_t bScan, uint32_t dwFlags, uint32_t dwExtraInfo)
{
    car_print("[key] 0x%02X %s", bVk, (dwFlags & KEYEVENTF_KEYUP) ? "up" : "down");
}
