/* Stand-in for the RadioNav's DriveMe driver (DriveMeDrv.dll): a destination sent to the RadioNav
 * is printed. */
#include "carfile.h"

int32_t SendDriveMeMsg(int32_t Lat, int32_t Lon, uint8_t DriveMeUse, const char *infoString, int32_t len, int32_t languageId)
{
    car_print("[driveme] lat %d lon %d use %u info \"%.*s\" language %d", Lat, Lon, DriveMeUse, len, infoString, languageId);
    return 0;
}
