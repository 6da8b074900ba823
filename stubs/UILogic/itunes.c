/*
 * Stand-in for the maker's UILogic.dll (see uilogic.h): the iTunes library, which here is the
 * computer's iTunes folder. A track added is its file copied in as import.c copies songs; a
 * track's id is the low 32 bits of its song id.
 */
#define _GNU_SOURCE
#include "uilogic.h"

#include <string.h>

static Song *find_track(Library *itunes, uint32_t id)
{
    for (int i = 0; itunes && i < itunes->songCount; i++) {
        if ((uint32_t)itunes->songs[i].info.dbID == id) {
            return &itunes->songs[i];
        }
    }
    return NULL;
}

API uint32_t InitItunesLibrary(void **itunes)
{
    *itunes = NULL;
    pt_lock();
    for (int i = 0; pt_computer && i < pt_computer->libCount; i++) {
        if (pt_computer->libs[i]->type == LIB_LOCAL_ITUNES) {
            *itunes = pt_computer->libs[i];
        }
    }
    pt_unlock();
    return *itunes ? PT_OK : PT_ERR_NOT_FOUND;
}

API uint32_t ItunesLoad(void *itunes)
{
    pt_lock();
    Library *lib = pt_library(itunes);
    if (lib) {
        pt_scan_library(lib);
    }
    pt_unlock();
    return lib ? PT_OK : PT_ERR_NOT_FOUND;
}

/*
 * Finds a track of the same name, artist and album; allMatch tells whether its size is the
 * same too. Returns a four-byte BOOL.
 */
API int32_t ItunesFindTrack(void *itunes, const MEDIASONG *track, uint32_t *id, uint32_t *allMatch)
{
    int32_t found = 0;
    pt_lock();
    Library *lib = pt_library(itunes);
    for (int i = 0; lib && !found && i < lib->songCount; i++) {
        const MEDIASONG *song = &lib->songs[i].info;
        if (memcmp(song->strName, track->strName, sizeof song->strName) == 0
            && memcmp(song->strSinger, track->strSinger, sizeof song->strSinger) == 0
            && memcmp(song->strAlbum, track->strAlbum, sizeof song->strAlbum) == 0) {
            *id = (uint32_t)song->dbID;
            *allMatch = song->iFileSize == track->iFileSize;
            found = 1;
        }
    }
    pt_unlock();
    return found;
}

/* Copies the track's file (strFile) into the library. */
API uint32_t ItunesAddTrack(void *itunes, const MEDIASONG *track, uint32_t *id)
{
    Song song;
    char copied[PATH_LEN];
    memset(&song, 0, sizeof song);
    song.info = *track;
    pt_to_utf8(track->strFile, song.path, sizeof song.path);
    pt_lock();
    Library *lib = pt_library(itunes);
    uint32_t result = lib ? pt_copy_into(lib, &song, copied) : PT_ERR_NOT_FOUND;
    if (result == PT_OK || result == PT_ALREADY_THERE) {
        pt_scan_library(lib);
        *id = (uint32_t)pt_hash(copied);
    }
    pt_unlock();
    return result;
}

API uint32_t ItunesAddPlayListItem(void *itunes, uint64_t playlist, uint32_t trackId)
{
    pt_lock();
    Library *lib = pt_library(itunes);
    Song *song = find_track(lib, trackId);
    uint32_t result = song ? IOSDeviceAddMusicToPlayList(lib, playlist, &song->info.dbID, 1) : PT_ERR_NOT_FOUND;
    pt_unlock();
    return result;
}

/* Playlists are saved as they change, so there is nothing left to write. */
API uint32_t ItunesFlushChange(void *itunes)
{
    return pt_library(itunes) ? PT_OK : PT_ERR_NOT_FOUND;
}
