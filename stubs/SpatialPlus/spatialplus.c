/* Stand-in for SpatialPlusWrapper.dll, the wrapper of MapInfo SpatialPlus that SpatialPlus.cs
 * imports (MapInfo's engine cannot be had here). GetMatchedZone tests whether a coordinate lies in
 * the regions of a MapInfo MIF file ("Region n", then per polygon its point count and one
 * "x y" = "longitude latitude" pair a line), by the even-odd rule: 1 inside, 0 outside, -1 when
 * the file cannot be read (GetErrorString gives the reason). Coordinates come in millionths of a
 * degree. The licence password and file are not checked. Built by scripts/start as
 * libSpatialPlusWrapper.so. */
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <stdlib.h>

static int initialized;
static char error_text[1024];

int VerifySetup(void) { return initialized; }

int Initialize(int password, const char *licenseFile)
{
    (void)password; (void)licenseFile;
    initialized = 1;
    return 1;
}

/* Toggles *inside for each polygon edge that a ray from (x, y) towards +x crosses. */
static void crossings(FILE *f, long points, double x, double y, int *inside)
{
    double x0 = 0, y0 = 0, xp = 0, yp = 0, xi, yi;
    for (long i = 0; i < points && fscanf(f, "%lf %lf", &xi, &yi) == 2; i++) {
        if (i == 0) { x0 = xi; y0 = yi; }
        else if ((yp > y) != (yi > y) && x < xp + (y - yp) * (xi - xp) / (yi - yp)) *inside = !*inside;
        xp = xi; yp = yi;
    }
    if (points > 1 && (yp > y) != (y0 > y) && x < xp + (y - yp) * (x0 - xp) / (y0 - yp)) *inside = !*inside;
}

int GetMatchedZone(const char *mifFileName, int latitude, int longitude)
{
    FILE *f = fopen(mifFileName, "r");
    char word[256];
    int inside = 0;
    long polygons, points;
    if (f == NULL) {
        snprintf(error_text, sizeof error_text, "SpatialPlus: cannot open the MIF file %s", mifFileName);
        return -1;
    }
    while (fscanf(f, "%255s", word) == 1) {
        if (strcasecmp(word, "Region") == 0 && fscanf(f, "%ld", &polygons) == 1) {
            for (long p = 0; p < polygons && fscanf(f, "%ld", &points) == 1; p++)
                crossings(f, points, longitude / 1000000.0, latitude / 1000000.0, &inside);
        }
    }
    fclose(f);
    return inside;
}

int GetErrorString(char *errorString, int size)
{
    if (size <= 0) return 0;
    strncpy(errorString, error_text, size - 1);
    errorString[size - 1] = '\0';
    return 1;
}
