/*
 * Stand-in for the board's BIOS API libraries TcBaDevApi.dll and TcBaDevFun.dll, a device that
 * can't be had here. Built under both names, it exports what BiosAPI imports and plays a board
 * whose registers it reads, at each call, from the text file named by TCBADEV_BOARD (see
 * board.txt and the README). Without a board every service answers as a PC without one does.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define TCBADEV_ERROR_SRVNOTSUPP 0x20000701

/*
 * Finds the first line that starts with name (or, where name is NULL, with no name) followed by
 * count hex numbers equal to a and b, and copies the rest of that line into rest.
 */
static int lookup(const char *name, int count, unsigned long a, unsigned long b, char *rest, size_t size)
{
    const char *path = getenv("TCBADEV_BOARD");
    FILE *file = path != NULL ? fopen(path, "r") : NULL;
    char line[1024];
    int found = 0;

    if (file == NULL)
        return 0;
    while (!found && fgets(line, sizeof line, file) != NULL) {
        unsigned long wanted[2] = { a, b };
        char *p = line, *end;
        int i;

        p[strcspn(p, "#\r\n")] = '\0';
        p += strspn(p, " \t");
        if (name != NULL) {
            size_t length = strcspn(p, " \t");
            if (length != strlen(name) || strncmp(p, name, length) != 0)
                continue;
            p += length;
        }
        for (i = 0; i < count; i++, p = end) {
            unsigned long value = strtoul(p, &end, 16);
            if (end == p || (*end != ' ' && *end != '\t' && *end != '\0') || value != wanted[i])
                break;
        }
        if (i < count)
            continue;
        p += strspn(p, " \t");
        for (end = p + strlen(p); end > p && isspace((unsigned char)end[-1]); end--)
            end[-1] = '\0';
        snprintf(rest, size, "%s", p);
        found = 1;
    }
    fclose(file);
    return found;
}

int BaDeviceIoControl(uint32_t group, uint32_t offset, const uint8_t *in, uint32_t inSize,
                      uint8_t *out, uint32_t outSize, uint32_t *returned, uint32_t modifier)
{
    char bytes[1024];
    const char *p = bytes;
    uint32_t n = 0;

    if (!lookup(NULL, 2, group, offset, bytes, sizeof bytes))
        return TCBADEV_ERROR_SRVNOTSUPP;
    while (out != NULL && n < outSize) {
        char pair[3] = { 0 };
        p += strspn(p, " \t");
        if (!isxdigit((unsigned char)p[0]) || !isxdigit((unsigned char)p[1]))
            break;
        memcpy(pair, p, 2);
        out[n++] = (uint8_t)strtoul(pair, NULL, 16);
        p += 2;
    }
    if (returned != NULL)
        *returned = n;
    return 0;
}

static int version(const char *name)
{
    char value[64];
    return lookup(name, 0, 0, 0, value, sizeof value) ? (int)strtoul(value, NULL, 16) : 0;
}

int BaGetDllVersion(void) { return version("BaGetDllVersion"); }
int BaGetDrvVersion(void) { return version("BaGetDrvVersion"); }
int BaGetApiVersion(void) { return version("BaGetApiVersion"); }
int BaGetFunDllVersion(void) { return version("BaGetFunDllVersion"); }

/* BiosAPI hands in a buffer of 24 bytes. */
int BaGenGetMainboardType(uint8_t *type)
{
    char text[64];

    if (!lookup("BaGenGetMainboardType", 0, 0, 0, text, sizeof text))
        return TCBADEV_ERROR_SRVNOTSUPP;
    strncpy((char *)type, text, 24);
    return 0;
}

/* Values written to MSRs, kept for later reads until another board file is named. */
static char writtenBoard[1024];
static struct { unsigned long reg; uint64_t value; } written[64];
static int writtenCount;

static int writtenIndex(const char *board, unsigned long reg)
{
    int i;

    if (strcmp(writtenBoard, board) != 0) {
        snprintf(writtenBoard, sizeof writtenBoard, "%s", board);
        writtenCount = 0;
    }
    for (i = 0; i < writtenCount; i++)
        if (written[i].reg == reg)
            return i;
    return -1;
}

int HalOsReadMsr(int16_t regNo, uint64_t *value, int32_t affinity)
{
    const char *board = getenv("TCBADEV_BOARD");
    unsigned long reg = (uint16_t)regNo;
    char text[64];
    int i;

    if (board == NULL)
        return 0;
    i = writtenIndex(board, reg);
    if (i >= 0) {
        *value = written[i].value;
        return 1;
    }
    if (!lookup("HalOsReadMsr", 1, reg, 0, text, sizeof text))
        return 0;
    *value = strtoull(text, NULL, 16);
    return 1;
}

int HalOsWriteMsr(int16_t regNo, uint64_t value, int32_t affinity)
{
    const char *board = getenv("TCBADEV_BOARD");
    unsigned long reg = (uint16_t)regNo;
    int i;

    if (board == NULL)
        return 0;
    i = writtenIndex(board, reg);
    if (i < 0) {
        if (writtenCount == (int)(sizeof written / sizeof written[0]))
            return 0;
        i = writtenCount++;
        written[i].reg = reg;
    }
    written[i].value = value;
    return 1;
}
