/* Stand-in for the car's hands-free phone stack (HFPApi.dll): the phone book comes from the
 * "contact" lines of the car's text file, the phone's caps from its "caps" line and the caller ID
 * from its "caller" line. */
#include "carfile.h"

#include <stdio.h>
#include <string.h>

#define S_OK 0
#define E_NOTFOUND ((int32_t)0x80070490)
#define E_INVALIDARG ((int32_t)0x80070057)
#define E_FAIL ((int32_t)0x80004005)
#define E_INSUFFICIENT_BUFFER ((int32_t)0x8007007A)

#define PHONE_BLUETOOTH 1
#define PHONE_GSM_MODULE 2

struct search {
    const char *number;
    uint32_t index;
    int position;
    int found;
    uint32_t location;
    char name[256];
};

static void match_contact(const char *rest, void *ctx)
{
    struct search *s = ctx;
    char number[64] = "", where[16] = "";
    int used = 0;

    if (sscanf(rest, "%63s %15s %n", number, where, &used) >= 2 && !s->found) {
        if (s->number ? strcmp(number, s->number) == 0 : (uint32_t)s->position == s->index) {
            s->found = 1;
            s->index = (uint32_t)s->position;
            s->location = strcmp(where, "mobile") == 0 ? 1 : strcmp(where, "home") == 0 ? 2
                        : strcmp(where, "work") == 0 ? 4 : 0;
            snprintf(s->name, sizeof s->name, "%s", rest + used);
        }
    }
    s->position++;
}

int32_t HFPGetPhoneHandle(void **phPhone, uint32_t dwFlags)
{
    if (!phPhone || (dwFlags != PHONE_BLUETOOTH && dwFlags != PHONE_GSM_MODULE))
        return E_INVALIDARG;
    *phPhone = (void *)(uintptr_t)dwFlags;
    return S_OK;
}

int32_t HFPFindPhoneBookEntry(void *hPhone, const char *pwzNumber, int32_t *pdwIndex, uint32_t *pdwLocType)
{
    struct search s = { pwzNumber, 0, 0, 0, 0, "" };
    if (!hPhone || !pwzNumber)
        return E_INVALIDARG;
    car_each("contact", match_contact, &s);
    if (!s.found)
        return E_NOTFOUND;
    *pdwIndex = (int32_t)s.index;
    *pdwLocType = s.location;
    return S_OK;
}

int32_t HFPGetPhoneBookName(void *hPhone, uint32_t dwIndex, uint16_t *pName, uint32_t cchLen)
{
    struct search s = { NULL, dwIndex, 0, 0, 0, "" };
    if (!hPhone || !pName || cchLen == 0)
        return E_INVALIDARG;
    car_each("contact", match_contact, &s);
    if (!s.found)
        return E_INVALIDARG;
    car_utf16(s.name, pName, (int)cchLen);
    return S_OK;
}

struct caps_read {
    int32_t *caps;
    int read;
};

static void read_caps(const char *rest, void *ctx)
{
    struct caps_read *c = ctx;
    c->read = sscanf(rest, "%d %d %d %d %d %d %d %d", &c->caps[0], &c->caps[1], &c->caps[2],
                     &c->caps[3], &c->caps[4], &c->caps[5], &c->caps[6], &c->caps[7]);
}

int32_t HFPGetPhoneCaps(void *hPhone, int32_t *pPhoneCaps)
{
    struct caps_read c = { pPhoneCaps, 0 };
    if (!hPhone || !pPhoneCaps)
        return E_INVALIDARG;
    memset(pPhoneCaps, 0, 8 * sizeof(int32_t));
    car_each("caps", read_caps, &c);
    return c.read == 8 ? S_OK : E_FAIL;
}

static void read_caller(const char *rest, void *ctx)
{
    sscanf(rest, "%63s", (char *)ctx);
}

/* The caller ID of the call in progress is the car file's "caller" line: copied with its
 * terminator into a buffer of *pcch characters, *pcch then holding its length. */
int32_t HFPGetCallerID(void *hPhone, char *wszNumber, uint32_t *pcch)
{
    char number[64] = "";
    size_t length;
    if (!hPhone || !wszNumber || !pcch)
        return E_INVALIDARG;
    car_each("caller", read_caller, number);
    length = strlen(number);
    if (length == 0)
        return E_NOTFOUND;
    if (length >= *pcch)
        return E_INSUFFICIENT_BUFFER;
    memcpy(wszNumber, number, length + 1);
    *pcch = (uint32_t)length;
    return S_OK;
}
