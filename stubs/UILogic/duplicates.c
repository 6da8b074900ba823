/*
 * Stand-in for the maker's UILogic.dll (see uilogic.h): the duplicate songs of a library.
 *
 * Songs are duplicates when they have the same name, the same artist and the same file size.
 * IOSDeviceDuplicateBegin finds them and keeps them until IOSDeviceDuplicateEnd: every song of
 * each group of duplicates, group after group, the copies of a group in the order of their
 * paths. IOSDeviceDuplicateDelete deletes the chosen songs as IOSDeviceRemoveMusicFromPlayList
 * does for the library itself: their files go, and the songs leave the library and its
 * playlists.
 */
#define _GNU_SOURCE
#include "uilogic.h"

#include <stdlib.h>
#include <string.h>

typedef struct {
    Library *lib;
    MEDIASONG *songs;
    int count;
} Duplicates;

static Duplicates *found;
static int foundCount;

static int compare_text(const wchar16 *a, const wchar16 *b)
{
    while (*a && *a == *b) {
        a++;
        b++;
    }
    return (int)*a - (int)*b;
}

/* 0 when the songs are duplicates. */
static int compare_copies(const Song *a, const Song *b)
{
    int result = compare_text(a->info.strName, b->info.strName);
    if (result == 0) {
        result = compare_text(a->info.strSinger, b->info.strSinger);
    }
    if (result == 0 && a->info.iFileSize != b->info.iFileSize) {
        result = a->info.iFileSize < b->info.iFileSize ? -1 : 1;
    }
    return result;
}

static int compare_songs(const void *a, const void *b)
{
    const Song *first = *(const Song *const *)a, *second = *(const Song *const *)b;
    int result = compare_copies(first, second);
    return result ? result : strcmp(first->path, second->path);
}

static Duplicates *find_duplicates(Library *lib)
{
    for (int i = 0; i < foundCount; i++) {
        if (found[i].lib == lib) {
            return &found[i];
        }
    }
    return NULL;
}

static void end_duplicates(Library *lib)
{
    Duplicates *duplicates = find_duplicates(lib);
    if (duplicates) {
        free(duplicates->songs);
        *duplicates = found[--foundCount];
    }
}

API uint32_t IOSDeviceDuplicateBegin(void *handle)
{
    pt_lock();
    Library *lib = pt_library(handle);
    if (!lib) {
        pt_unlock();
        return PT_ERR_NOT_FOUND;
    }
    end_duplicates(lib);
    found = realloc(found, (foundCount + 1) * sizeof *found);
    Duplicates *duplicates = &found[foundCount++];
    duplicates->lib = lib;
    duplicates->songs = malloc((lib->songCount + 1) * sizeof *duplicates->songs);
    duplicates->count = 0;

    Song **sorted = malloc((lib->songCount + 1) * sizeof *sorted);
    for (int i = 0; i < lib->songCount; i++) {
        sorted[i] = &lib->songs[i];
    }
    qsort(sorted, lib->songCount, sizeof *sorted, compare_songs);
    for (int first = 0, next; first < lib->songCount; first = next) {
        for (next = first + 1; next < lib->songCount && compare_copies(sorted[first], sorted[next]) == 0; next++) {
        }
        for (int i = first; next - first > 1 && i < next; i++) {
            duplicates->songs[duplicates->count++] = sorted[i]->info;
        }
    }
    free(sorted);
    pt_unlock();
    return PT_OK;
}

API uint32_t IOSDeviceDuplicateGetSong(void *handle, uint32_t index, MEDIASONG *song)
{
    uint32_t result = PT_ERR_NOT_FOUND;
    pt_lock();
    Duplicates *duplicates = find_duplicates(pt_library(handle));
    if (duplicates && index < (uint32_t)duplicates->count) {
        *song = duplicates->songs[index];
        result = PT_OK;
    }
    pt_unlock();
    return result;
}

API uint32_t IOSDeviceDuplicateDelete(void *handle, uint32_t total, const uint64_t *ids)
{
    return IOSDeviceRemoveMusicFromPlayList(handle, 0, ids, total, 1);
}

API uint32_t IOSDeviceDuplicateEnd(void *handle)
{
    pt_lock();
    end_duplicates(pt_library(handle));
    pt_unlock();
    return PT_OK;
}
