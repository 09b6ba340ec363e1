/* Stand-in for the Centrus GeoStan wrapper DLL (GeostanWrapper.dll) that the Geostan class
 * imports (the GeoStan engine and its national datasets cannot be had here). Initialize reads the
 * small data file geostan.txt in the dataset folder (CONFIG_SETTING CentrusDatasetPath): one line
 * per address, "postal code|city|state|country|address line|latitude|longitude", '#' for comments.
 * VerifyPostalCode and GetCityState answer the lines whose postal code starts with the given one;
 * GetValidatedAddress answers the lines of the country whose address line equals line 1 (case,
 * punctuation and spacing aside) and whose postal code, or else city and state, agrees: all of
 * them with upgradeToMostProbableMatch, else the first (match status 1, Matched). With no answer
 * the input is returned as the only item (match status 0, None). The licence password and file
 * are not checked. Built by scripts/start as libGeostanWrapper.so. */
#define _DEFAULT_SOURCE
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char PostalCode[12]; } PostalCodeList;
typedef struct { char CityName[50]; char StateName[50]; char PostalCode[12]; } CityState;
typedef struct {
    char FirmName[50]; char AddressLine1[1000]; char AddressLine2[1000]; char City[50]; char State[50];
    char PostalCode[12]; char Country[50]; char Latitude[20]; char Longitude[20];
} MatchedAddress;
typedef struct { MatchedAddress *AddressMatched; int MatchStatus; int NumberOfItems; } AddressTemporaryResult;

enum { POSTAL, CITY, STATE, COUNTRY, ADDRESS, LATITUDE, LONGITUDE, FIELDS };
enum { MAX_POSTAL = 100, MAX_CITY_STATE = 100, MAX_ADDRESSES = 30, MATCHED = 1 };

static char (*records)[FIELDS][1000];
static int record_count;
static char error_text[1024];

#define PUT(field, text) put(field, sizeof(field), text)
static void put(char *field, size_t size, const char *text)
{
    snprintf(field, size, "%s", text ? text : "");
}

/* Upper case, letters and digits only, single spaces. */
static void normalize(const char *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 1 < size; in++) {
        if (isalnum((unsigned char)*in)) out[n++] = (char)toupper((unsigned char)*in);
        else if (n > 0 && out[n - 1] != ' ') out[n++] = ' ';
    }
    while (n > 0 && out[n - 1] == ' ') n--;
    out[n] = '\0';
}

/* Postal codes are compared without spaces, so "K1A0B1" starts "K1A 0B1". */
static int starts_with(const char *field, const char *prefix)
{
    char f[1000], p[1000];
    size_t j = 0;
    normalize(field, f, sizeof f);
    normalize(prefix, p, sizeof p);
    for (size_t i = 0; p[i]; i++) {
        if (p[i] == ' ') continue;
        while (f[j] == ' ') j++;
        if (f[j++] != p[i]) return 0;
    }
    return 1;
}

static int same(const char *a, const char *b)
{
    char x[1000], y[1000];
    normalize(a, x, sizeof x);
    normalize(b, y, sizeof y);
    return strcmp(x, y) == 0;
}

static int not_ready(void)
{
    if (records) return 0;
    snprintf(error_text, sizeof error_text, "GeoStan is not initialized");
    return 1;
}

int VerifySetup(void) { return records != NULL; }

int Initialize(int password, const char *licenseFile, const char *datasetPath)
{
    char path[4096], line[4096];
    FILE *f;
    (void)password; (void)licenseFile;
    snprintf(path, sizeof path, "%s/geostan.txt", datasetPath ? datasetPath : "");
    if ((f = fopen(path, "r")) == NULL) {
        snprintf(error_text, sizeof error_text, "GeoStan: cannot read the dataset %s", path);
        return 0;
    }
    free(records);
    records = NULL;
    record_count = 0;
    while (fgets(line, sizeof line, f)) {
        char *rest = line;
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '#' || line[0] == '\0') continue;
        records = realloc(records, (record_count + 1) * sizeof *records);
        for (int i = 0; i < FIELDS; i++)
            PUT(records[record_count][i], rest ? strsep(&rest, "|") : NULL);
        record_count++;
    }
    fclose(f);
    if (records == NULL) records = calloc(1, sizeof *records);
    return 1;
}

int VerifyPostalCode(const char *postalCode, const char *country, PostalCodeList *list, int *numberOfRecords)
{
    int n = 0;
    if (not_ready()) return 0;
    for (int i = 0; i < record_count && n < MAX_POSTAL; i++)
        if (same(records[i][COUNTRY], country) && starts_with(records[i][POSTAL], postalCode))
            PUT(list[n++].PostalCode, records[i][POSTAL]);
    if (n == 0) PUT(list[n++].PostalCode, postalCode);
    *numberOfRecords = n;
    return 1;
}

int GetCityState(const char *postalCode, const char *country, CityState *list, int *numberOfRecords)
{
    int n = 0;
    if (not_ready()) return 0;
    for (int i = 0; i < record_count && n < MAX_CITY_STATE; i++)
        if (same(records[i][COUNTRY], country) && starts_with(records[i][POSTAL], postalCode)) {
            PUT(list[n].CityName, records[i][CITY]);
            PUT(list[n].StateName, records[i][STATE]);
            PUT(list[n++].PostalCode, records[i][POSTAL]);
        }
    if (n == 0) {
        PUT(list[0].CityName, "");
        PUT(list[0].StateName, "");
        PUT(list[n++].PostalCode, postalCode);
    }
    *numberOfRecords = n;
    return 1;
}

int GetValidatedAddress(const char *firmName, const char *addressLine1, const char *addressLine2, const char *city,
    const char *state, const char *postalCode, const char *country, int maintainExtraAddressLines,
    int upgradeToMostProbableMatch, AddressTemporaryResult *result)
{
    int n = 0;
    char line1[1000], text[1000];
    MatchedAddress *a = result->AddressMatched;
    (void)maintainExtraAddressLines;
    if (not_ready()) return 0;
    normalize(addressLine1, line1, sizeof line1);
    for (int i = 0; i < record_count && n < MAX_ADDRESSES && line1[0]; i++) {
        char (*r)[1000] = records[i];
        int place = postalCode && postalCode[0] ? starts_with(r[POSTAL], postalCode)
                                                : same(r[CITY], city) && same(r[STATE], state);
        if (!same(r[COUNTRY], country) || !same(r[ADDRESS], addressLine1) || !place) continue;
        normalize(firmName, text, sizeof text);
        PUT(a[n].FirmName, text);
        PUT(a[n].AddressLine1, r[ADDRESS]);
        normalize(addressLine2, text, sizeof text);
        PUT(a[n].AddressLine2, text);
        PUT(a[n].City, r[CITY]);
        PUT(a[n].State, r[STATE]);
        PUT(a[n].PostalCode, r[POSTAL]);
        PUT(a[n].Country, r[COUNTRY]);
        PUT(a[n].Latitude, r[LATITUDE]);
        PUT(a[n++].Longitude, r[LONGITUDE]);
        if (!upgradeToMostProbableMatch) break;
    }
    result->MatchStatus = n > 0 ? MATCHED : 0;
    if (n == 0) {
        PUT(a[0].FirmName, firmName);
        PUT(a[0].AddressLine1, addressLine1);
        PUT(a[0].AddressLine2, addressLine2);
        PUT(a[0].City, city);
        PUT(a[0].State, state);
        PUT(a[0].PostalCode, postalCode);
        PUT(a[0].Country, country);
        PUT(a[0].Latitude, "");
        PUT(a[0].Longitude, "");
        n = 1;
    }
    result->NumberOfItems = n;
    return 1;
}

int GetErrorString(char *errorString, int size)
{
    if (size <= 0) return 0;
    strncpy(errorString, error_text, size - 1);
    errorString[size - 1] = '\0';
    return 1;
}
