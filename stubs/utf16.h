/* Stand-in helpers: UTF-16 strings as .NET hands them to the Windows DLLs that stubs/ stands in for. */
#ifndef STUBS_UTF16_H
#define STUBS_UTF16_H

#include <stdint.h>
#include <stddef.h>

/* UTF-16 to UTF-8, at most size - 1 bytes. Returns out. */
static inline char *utf16_to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (in[1] - 0xDC00);
            in++;
        }
        int len = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        if (n + len >= size)
            break;
        if (len == 1) {
            out[n++] = (char)c;
        } else {
            int shift = 6 * (len - 1);
            out[n++] = (char)((0xF0 << (4 - len)) | (c >> shift));
            while (shift > 0) {
                shift -= 6;
                out[n++] = (char)(0x80 | ((c >> shift) & 0x3F));
            }
        }
    }
    out[n] = 0;
    return out;
}

/* UTF-8 to UTF-16, at most capacity - 1 units. Returns 0 when the text didn't fit. */
static inline int utf8_to_utf16(const char *in, uint16_t *out, int capacity)
{
    int n = 0;
    const unsigned char *s = (const unsigned char *)in;
    while (*s) {
        uint32_t c = *s++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
            c &= 0x3F >> extra;
        while (extra-- > 0 && (*s & 0xC0) == 0x80)
            c = (c << 6) | (*s++ & 0x3F);
        int units = c >= 0x10000 ? 2 : 1;
        if (n + units >= capacity) {
            out[n] = 0;
            return 0;
        }
        if (units == 2) {
            out[n++] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
            out[n++] = (uint16_t)(0xDC00 + ((c - 0x10000) & 0x3FF));
        } else {
            out[n++] = (uint16_t)c;
        }
    }
    out[n] = 0;
    return 1;
}

#endif
