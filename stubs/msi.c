/* Stand-in for Windows Installer (msi.dll): what DTF's Session calls here, on one property table.
   Strings are UTF-16; log lines (a record keeps field 0 only) and property changes go to stdout. */
#include <locale.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <uchar.h>

enum { MaxItems = 1024, ErrorMoreData = 234 };
static char16_t *names[MaxItems], *values[MaxItems], *logLines[MaxItems];
static unsigned propertyCount, fieldCounts[MaxItems]; /* field count + 1, 0 for a free record */

static size_t length(const char16_t *s)
{
    size_t n = 0;
    while (s && s[n])
        n++;
    return n;
}

static char16_t *copy(const char16_t *s)
{
    size_t size = (length(s) + 1) * sizeof(char16_t);
    return memcpy(malloc(size), s ? s : u"", size);
}

static void put(const char16_t *s, const char *after)
{
    char bytes[8];
    mbstate_t state = { 0 };
    setlocale(LC_CTYPE, "C.UTF-8");
    for (size_t n; s && *s; s++)
        if ((n = c16rtomb(bytes, *s, &state)) != (size_t)-1)
            fwrite(bytes, 1, n, stdout);
    fputs(after, stdout);
    fflush(stdout);
}

static int find(const char16_t *name)
{
    for (unsigned i = 0; i < propertyCount; i++)
    {
        size_t n = 0;
        while (name[n] && name[n] == names[i][n])
            n++;
        if (name[n] == names[i][n])
            return i;
    }
    return -1;
}

int MsiGetMode(int install, unsigned mode)
{
    return 0;
}

unsigned MsiGetPropertyW(int install, const char16_t *name, char16_t *buffer, unsigned *size)
{
    int i = find(name);
    const char16_t *value = i < 0 ? u"" : values[i];
    unsigned room = *size;
    *size = length(value);
    if (room <= *size)
        return ErrorMoreData;
    memcpy(buffer, value, (*size + 1) * sizeof(char16_t));
    return 0;
}

unsigned MsiSetPropertyW(int install, const char16_t *name, const char16_t *value)
{
    int i = find(name);
    if (i < 0)
        names[i = propertyCount++] = copy(name);
    free(values[i]);
    values[i] = copy(value);
    fputs("PROPERTY CHANGE: ", stdout);
    put(name, " = '");
    put(value, "'\n");
    return 0;
}

int MsiCreateRecord(unsigned count)
{
    int i = 0;
    while (fieldCounts[i])
        i++;
    fieldCounts[i] = count + 1;
    return i + 1;
}

unsigned MsiRecordGetFieldCount(int record)
{
    return fieldCounts[record - 1] - 1;
}

unsigned MsiRecordSetStringW(int record, unsigned field, const char16_t *value)
{
    if (field == 0)
    {
        free(logLines[record - 1]);
        logLines[record - 1] = copy(value);
    }
    return 0;
}

int MsiProcessMessage(int install, unsigned type, int record)
{
    put(logLines[record - 1], "\n");
    return 1;
}

unsigned MsiCloseHandle(int handle)
{
    if (handle <= MaxItems)
    {
        free(logLines[handle - 1]);
        logLines[handle - 1] = NULL;
        fieldCounts[handle - 1] = 0;
    }
    return 0;
}
