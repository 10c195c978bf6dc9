/*
 * Stand-in for the native Chinese word segmenter ICTCLAS_CPP_DLL.dll, which cannot be had here.
 * It has only the entry points ICTCLASSegmenter calls, and segments plainly: every GB2312
 * character (a byte pair with the high bit set) becomes a word of its own, runs of other
 * characters stay as they are, and words are separated by single spaces.
 */
#include <string.h>

static int ready = 0;

void *Init(const char *path, const char *dict)
{
    ready = 1;
    return &ready;
}

const char *SegmentSentence(const char *input, char *output, int isPosTag)
{
    char *out = output;
    int lastWide = 0;
    for (const unsigned char *p = (const unsigned char *)input; *p; p++)
    {
        if (*p == ' ' || *p == '\t')
        {
            if (out > output && out[-1] != ' ') *out++ = ' ';
            lastWide = 0;
        }
        else if (*p >= 0x80 && p[1])
        {
            if (out > output && out[-1] != ' ') *out++ = ' ';
            *out++ = (char)*p++;
            *out++ = (char)*p;
            lastWide = 1;
        }
        else
        {
            if (lastWide) *out++ = ' ';
            *out++ = (char)*p;
            lastWide = 0;
        }
    }
    while (out > output && out[-1] == ' ') out--;
    *out = '\0';
    return output;
}
