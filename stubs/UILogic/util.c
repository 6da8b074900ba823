/*
 * Stand-in for the maker's UILogic.dll (see uilogic.h): text, path and lock helpers.
 */
#define _GNU_SOURCE
#include "uilogic.h"

#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static pthread_mutex_t lock;
static pthread_once_t lockOnce = PTHREAD_ONCE_INIT;

static void init_lock(void)
{
    pthread_mutexattr_t attr;
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&lock, &attr);
}

void pt_lock(void)
{
    pthread_once(&lockOnce, init_lock);
    pthread_mutex_lock(&lock);
}

void pt_unlock(void)
{
    pthread_mutex_unlock(&lock);
}

/* FNV-1a, 64 bits: the id of a song is the hash of its path. */
uint64_t pt_hash(const char *text)
{
    uint64_t hash = 14695981039346656037ull;
    for (; *text; text++) {
        hash ^= (unsigned char)*text;
        hash *= 1099511628211ull;
    }
    return hash;
}

void pt_to_utf16(const char *utf8, wchar16 *out, size_t outLen)
{
    size_t n = 0;
    const unsigned char *s = (const unsigned char *)(utf8 ? utf8 : "");
    while (*s && n + 1 < outLen) {
        uint32_t c = *s++;
        int extra = c >= 0xf0 ? 3 : c >= 0xe0 ? 2 : c >= 0xc0 ? 1 : 0;
        if (extra) {
            c &= 0x3f >> extra;
        }
        while (extra-- > 0 && (*s & 0xc0) == 0x80) {
            c = (c << 6) | (*s++ & 0x3f);
        }
        if (c >= 0x10000) {
            if (n + 2 >= outLen) {
                break;
            }
            c -= 0x10000;
            out[n++] = (wchar16)(0xd800 | (c >> 10));
            out[n++] = (wchar16)(0xdc00 | (c & 0x3ff));
        } else {
            out[n++] = (wchar16)c;
        }
    }
    out[n] = 0;
}

void pt_to_utf8(const wchar16 *utf16, char *out, size_t outLen)
{
    size_t n = 0;
    while (utf16 && *utf16) {
        uint32_t c = *utf16++;
        if (c >= 0xd800 && c < 0xdc00 && *utf16 >= 0xdc00 && *utf16 < 0xe000) {
            c = 0x10000 + ((c - 0xd800) << 10) + (*utf16++ - 0xdc00);
        }
        int len = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        if (n + len >= outLen) {
            break;
        }
        if (len == 1) {
            out[n++] = (char)c;
        } else {
            out[n++] = (char)((len == 2 ? 0xc0 : len == 3 ? 0xe0 : 0xf0) | (c >> (6 * (len - 1))));
            for (int i = len - 2; i >= 0; i--) {
                out[n++] = (char)(0x80 | ((c >> (6 * i)) & 0x3f));
            }
        }
    }
    out[n] = 0;
}

void pt_join(char *out, const char *dir, const char *name)
{
    snprintf(out, PATH_LEN, "%s/%s", dir, name);
}

int pt_is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

int pt_make_dir(const char *path)
{
#ifdef _WIN32
    return mkdir(path);
#else
    return mkdir(path, 0755);
#endif
}

const char *pt_root(void)
{
    static char root[PATH_LEN];
    const char *setting = getenv("PHONTUNES_DEVICE_ROOT");
    if (setting && *setting) {
        snprintf(root, sizeof root, "%s", setting);
    } else {
        const char *home = getenv("HOME");
        if (!home) {
            home = getenv("USERPROFILE");
        }
        snprintf(root, sizeof root, "%s/PhonTunesDevices", home ? home : ".");
    }
    return root;
}

/* The path of a file kept in the computer's folder of the device root. */
void pt_computer_file(const char *name, char *path)
{
    char dir[PATH_LEN];
    pt_join(dir, pt_root(), "Computer");
    pt_join(path, dir, name);
}
