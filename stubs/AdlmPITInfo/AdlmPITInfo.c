/*
 * Stand-in for the native AdlmPITInfo library that WELVAVEX.Common.AutodeskPitFileDecoder
 * calls through DllImport. The real library and its PIT format cannot be had here; this one reads
 * its own plain PIT format: a text file with one licence entry a line, the seven fields of
 * AdlmPITProdLicInfo in their order separated by '|'. Empty lines are skipped. It answers with
 * the status codes of the decoder's Enums.AdlmPITStatus. The strings stay owned by the handle until
 * deleteHandle.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum status {
    statusOk, statusInternalError, statusWrongContext, statusFileNotFound, statusFileOpenError,
    statusBadInput, statusBadFormat, statusDataUnavailable, statusUnknownError,
    statusFileParseError, statusNullPointer, statusInvalidHandle
};

#define FIELDS 7

/* Seven char pointers, in AdlmPITProdLicInfo's field order. */
typedef struct { char *fields[FIELDS]; } ProdLicInfo;

typedef struct {
    int loaded;
    int count;
    ProdLicInfo *entries;
} PitHandle;

static void clear(PitHandle *h)
{
    for (int i = 0; i < h->count; i++)
        for (int f = 0; f < FIELDS; f++)
            free(h->entries[i].fields[f]);
    free(h->entries);
    h->entries = NULL;
    h->count = 0;
    h->loaded = 0;
}

static char *copy(const char *start, size_t length)
{
    char *s = malloc(length + 1);
    if (s) {
        memcpy(s, start, length);
        s[length] = '\0';
    }
    return s;
}

/* Parses the whole text; on any error the handle is left empty. */
static int parse(PitHandle *h, const char *data, size_t length)
{
    clear(h);
    const char *end = data + length;
    const char *line = data;
    while (line < end) {
        const char *eol = memchr(line, '\n', (size_t)(end - line));
        if (!eol) eol = end;
        const char *stop = eol;
        if (stop > line && stop[-1] == '\r') stop--;
        if (stop > line) {
            ProdLicInfo entry;
            int f = 0;
            const char *field = line;
            for (const char *p = line; p <= stop; p++) {
                if (p == stop || *p == '|') {
                    if (f == FIELDS) { f++; break; }
                    entry.fields[f++] = copy(field, (size_t)(p - field));
                    field = p + 1;
                }
            }
            if (f != FIELDS) {
                for (int i = 0; i < f && i < FIELDS; i++) free(entry.fields[i]);
                clear(h);
                return statusFileParseError;
            }
            ProdLicInfo *grown = realloc(h->entries, sizeof(ProdLicInfo) * (size_t)(h->count + 1));
            if (!grown) {
                for (int i = 0; i < FIELDS; i++) free(entry.fields[i]);
                clear(h);
                return statusInternalError;
            }
            h->entries = grown;
            h->entries[h->count++] = entry;
        }
        line = eol + 1;
    }
    h->loaded = 1;
    return statusOk;
}

int createHandle(PitHandle **pHandle)
{
    if (!pHandle) return statusNullPointer;
    *pHandle = calloc(1, sizeof(PitHandle));
    return *pHandle ? statusOk : statusInternalError;
}

int deleteHandle(PitHandle *h)
{
    if (!h) return statusInvalidHandle;
    clear(h);
    free(h);
    return statusOk;
}

int loadPITFileFromBuffer(PitHandle *h, const char *data, uint64_t length)
{
    if (!h) return statusInvalidHandle;
    if (!data) return statusNullPointer;
    if (length == 0) return statusBadInput;
    return parse(h, data, (size_t)length);
}

int loadPITFile(PitHandle *h, const char *path)
{
    if (!h) return statusInvalidHandle;
    if (!path) return statusNullPointer;
    FILE *file = fopen(path, "rb");
    if (!file) return errno == ENOENT ? statusFileNotFound : statusFileOpenError;
    char *data = NULL;
    size_t length = 0, capacity = 0, got;
    char chunk[4096];
    while ((got = fread(chunk, 1, sizeof chunk, file)) > 0) {
        if (length + got > capacity) {
            capacity = (length + got) * 2;
            char *grown = realloc(data, capacity);
            if (!grown) { free(data); fclose(file); return statusInternalError; }
            data = grown;
        }
        memcpy(data + length, chunk, got);
        length += got;
    }
    int failed = ferror(file);
    fclose(file);
    int result = failed ? statusFileOpenError : length == 0 ? statusBadInput : parse(h, data, length);
    free(data);
    return result;
}

int getNumberOfProdLicEntries(PitHandle *h, int32_t *count)
{
    if (!h) return statusInvalidHandle;
    if (!count) return statusNullPointer;
    if (!h->loaded) return statusDataUnavailable;
    *count = h->count;
    return statusOk;
}

int getProductLicenseInfoAtIndex(PitHandle *h, int32_t index, ProdLicInfo *info)
{
    if (!h) return statusInvalidHandle;
    if (!info) return statusNullPointer;
    if (!h->loaded) return statusDataUnavailable;
    if (index < 0 || index >= h->count) return statusBadInput;
    *info = h->entries[index];
    return statusOk;
}
