/*
 * Stand-in for the maker's UILogic.dll (see uilogic.h): playlists, song removal and favourites.
 *
 * A library's playlists are kept in its store file, a line each: id, tab, name, then a tab
 * before the path of each of its songs below the library's folder. The favourites are kept in Favorites.txt in the
 * computer's folder, a line each: library type, tab, song id, tab, path of the song.
 */
#define _GNU_SOURCE
#include "uilogic.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*FavoriteChanged)(void *context, uint32_t libType, uint64_t songId, int added);

static FavoriteChanged favoriteChanged;
static void *favoriteChangedContext;

static void free_songs(Playlist *playlist)
{
    for (int i = 0; i < playlist->count; i++) {
        free(playlist->songs[i]);
    }
    free(playlist->songs);
}

static void free_playlists(Library *lib)
{
    for (int i = 0; i < lib->playlistCount; i++) {
        free_songs(&lib->playlists[i]);
    }
    free(lib->playlists);
    lib->playlists = NULL;
    lib->playlistCount = 0;
}

static Playlist *add_playlist(Library *lib, uint64_t id, const char *name)
{
    lib->playlists = realloc(lib->playlists, (lib->playlistCount + 1) * sizeof *lib->playlists);
    Playlist *playlist = &lib->playlists[lib->playlistCount++];
    memset(playlist, 0, sizeof *playlist);
    playlist->id = id;
    snprintf(playlist->name, sizeof playlist->name, "%s", name);
    return playlist;
}

/* The path of a song below its library's folder. */
static const char *relative_path(Library *lib, const Song *song)
{
    size_t dirLength = strlen(lib->dir);
    return dirLength && strncmp(song->path, lib->dir, dirLength) == 0 ? song->path + dirLength + 1 : song->path;
}

static void add_song_path(Playlist *playlist, const char *path)
{
    for (int i = 0; i < playlist->count; i++) {
        if (strcmp(playlist->songs[i], path) == 0) {
            return;
        }
    }
    playlist->songs = realloc(playlist->songs, (playlist->count + 1) * sizeof *playlist->songs);
    playlist->songs[playlist->count++] = strdup(path);
}

static void remove_song_path(Playlist *playlist, const char *path)
{
    for (int i = 0; i < playlist->count; i++) {
        if (strcmp(playlist->songs[i], path) == 0) {
            free(playlist->songs[i]);
            memmove(&playlist->songs[i], &playlist->songs[i + 1], (playlist->count - i - 1) * sizeof *playlist->songs);
            playlist->count--;
            return;
        }
    }
}

void pt_load_playlists(Library *lib)
{
    char line[65536];
    free_playlists(lib);
    FILE *f = fopen(lib->store, "r");
    while (f && fgets(line, sizeof line, f)) {
        char *name = strchr(line, '\t');
        if (!name) {
            continue;
        }
        *name++ = 0;
        name[strcspn(name, "\r\n")] = 0;
        char *songs = strchr(name, '\t');
        if (songs) {
            *songs++ = 0;
        }
        Playlist *playlist = add_playlist(lib, strtoull(line, NULL, 10), name);
        for (char *path = songs ? strtok(songs, "\t") : NULL; path; path = strtok(NULL, "\t")) {
            add_song_path(playlist, path);
        }
    }
    if (f) {
        fclose(f);
    }
}

static uint32_t save_playlists(Library *lib)
{
    FILE *f = fopen(lib->store, "w");
    if (!f) {
        return PT_ERR_FAIL;
    }
    for (int i = 0; i < lib->playlistCount; i++) {
        fprintf(f, "%llu\t%s", (unsigned long long)lib->playlists[i].id, lib->playlists[i].name);
        for (int s = 0; s < lib->playlists[i].count; s++) {
            fprintf(f, "\t%s", lib->playlists[i].songs[s]);
        }
        fputc('\n', f);
    }
    fclose(f);
    return PT_OK;
}

static Playlist *find_playlist(Library *lib, uint64_t id)
{
    for (int i = 0; lib && i < lib->playlistCount; i++) {
        if (lib->playlists[i].id == id) {
            return &lib->playlists[i];
        }
    }
    return NULL;
}

/* The songs of the playlist that are still in the library, in the playlist's order. */
static Song *playlist_song(Library *lib, Playlist *playlist, uint32_t index, uint32_t *count)
{
    Song *found = NULL;
    *count = 0;
    for (int i = 0; i < playlist->count; i++) {
        for (int s = 0; s < lib->songCount; s++) {
            if (strcmp(relative_path(lib, &lib->songs[s]), playlist->songs[i]) == 0 && (*count)++ == index) {
                found = &lib->songs[s];
            }
        }
    }
    return found;
}

/* A name for a playlist: not empty, without tabs or line ends, and no other playlist's. */
static uint32_t check_name(Library *lib, const wchar16 *wideName, uint64_t self, char *name)
{
    pt_to_utf8(wideName, name, NAME_LEN);
    for (char *c = name; *c; c++) {
        if (*c == '\t' || *c == '\r' || *c == '\n') {
            *c = ' ';
        }
    }
    if (strspn(name, " ") == strlen(name)) {
        return PT_ERR_INVALID_NAME;
    }
    for (int i = 0; i < lib->playlistCount; i++) {
        if (lib->playlists[i].id != self && strcmp(lib->playlists[i].name, name) == 0) {
            return PT_ERR_NAME_EXISTS;
        }
    }
    return PT_OK;
}

static void fill_playlist(const Playlist *playlist, MEDIAPLAYLIST *info)
{
    memset(info, 0, sizeof *info);
    info->id = playlist->id;
    pt_to_utf16(playlist->name, info->strName, 100);
}

API uint32_t IOSDeviceGetPlayList(void *handle, uint32_t index, MEDIAPLAYLIST *info)
{
    uint32_t result = PT_ERR_NOT_FOUND;
    pt_lock();
    Library *lib = pt_library(handle);
    if (lib && index < (uint32_t)lib->playlistCount) {
        fill_playlist(&lib->playlists[index], info);
        result = PT_OK;
    }
    pt_unlock();
    return result;
}

API uint32_t IOSDeviceCountSongOfPlaylist(void *handle, uint32_t index, uint32_t *count)
{
    uint32_t result = PT_ERR_NOT_FOUND;
    *count = 0;
    pt_lock();
    Library *lib = pt_library(handle);
    if (lib && index < (uint32_t)lib->playlistCount) {
        playlist_song(lib, &lib->playlists[index], UINT32_MAX, count);
        result = PT_OK;
    }
    pt_unlock();
    return result;
}

API uint32_t IOSDeviceGetPlayListSong(void *handle, uint32_t listIndex, uint32_t songIndex, MEDIASONG *info)
{
    uint32_t result = PT_ERR_NOT_FOUND, count;
    pt_lock();
    Library *lib = pt_library(handle);
    Song *song = lib && listIndex < (uint32_t)lib->playlistCount ? playlist_song(lib, &lib->playlists[listIndex], songIndex, &count) : NULL;
    if (song) {
        *info = song->info;
        result = PT_OK;
    }
    pt_unlock();
    return result;
}

API uint32_t IOSDeviceAddPlayList(void *handle, const wchar16 *wideName, MEDIAPLAYLIST *info)
{
    char name[NAME_LEN];
    uint64_t id = 1;
    pt_lock();
    Library *lib = pt_library(handle);
    uint32_t result = lib ? check_name(lib, wideName, 0, name) : PT_ERR_NOT_FOUND;
    if (result == PT_OK) {
        for (int i = 0; i < lib->playlistCount; i++) {
            if (lib->playlists[i].id >= id) {
                id = lib->playlists[i].id + 1;
            }
        }
        fill_playlist(add_playlist(lib, id, name), info);
        result = save_playlists(lib);
    }
    pt_unlock();
    return result;
}

API uint32_t IOSDeviceRenamePlayList(void *handle, uint64_t id, const wchar16 *wideName)
{
    char name[NAME_LEN];
    pt_lock();
    Library *lib = pt_library(handle);
    Playlist *playlist = find_playlist(lib, id);
    uint32_t result = playlist ? check_name(lib, wideName, id, name) : PT_ERR_NOT_FOUND;
    if (result == PT_OK) {
        snprintf(playlist->name, sizeof playlist->name, "%s", name);
        result = save_playlists(lib);
    }
    pt_unlock();
    return result;
}

API uint32_t IOSDeviceRemovePlayList(void *handle, uint64_t id)
{
    uint32_t result = PT_ERR_NOT_FOUND;
    pt_lock();
    Library *lib = pt_library(handle);
    Playlist *playlist = find_playlist(lib, id);
    if (playlist) {
        free_songs(playlist);
        *playlist = lib->playlists[--lib->playlistCount];
        result = save_playlists(lib);
    }
    pt_unlock();
    return result;
}

/* Songs the library doesn't hold are not added. */
API uint32_t IOSDeviceAddMusicToPlayList(void *handle, uint64_t id, const uint64_t *songIds, uint32_t count)
{
    uint32_t result = PT_ERR_NOT_FOUND;
    pt_lock();
    Library *lib = pt_library(handle);
    Playlist *playlist = find_playlist(lib, id);
    if (playlist) {
        result = PT_OK;
        for (uint32_t i = 0; i < count; i++) {
            Song *song = pt_find_song(lib, songIds[i]);
            if (song) {
                add_song_path(playlist, relative_path(lib, song));
            } else {
                result = PT_ERR_NOT_FOUND;
            }
        }
        if (save_playlists(lib) != PT_OK) {
            result = PT_ERR_FAIL;
        }
    }
    pt_unlock();
    return result;
}

/* The song leaves the library and every playlist of it. */
static void remove_song_everywhere(Library *lib, Song *song)
{
    for (int i = 0; i < lib->playlistCount; i++) {
        remove_song_path(&lib->playlists[i], relative_path(lib, song));
    }
    memmove(song, song + 1, (size_t)(lib->songs + lib->songCount - song - 1) * sizeof *song);
    lib->songCount--;
}

/*
 * Playlist 0 is the library itself. A song removed from the library, or removed with its file,
 * has its file deleted and leaves every playlist; in the favourites it loses its mark instead.
 */
API uint32_t IOSDeviceRemoveMusicFromPlayList(void *handle, uint64_t id, const uint64_t *songIds, uint32_t count, uint8_t deleteFile)
{
    uint32_t result = PT_OK;
    pt_lock();
    Library *lib = pt_library(handle);
    Playlist *playlist = find_playlist(lib, id);
    if (!lib || (id != 0 && !playlist)) {
        pt_unlock();
        return PT_ERR_NOT_FOUND;
    }
    int unmark = lib->type == LIB_LOCAL_FAVORITE && (id == 0 || deleteFile);
    for (uint32_t i = 0; i < count; i++) {
        Song *song = pt_find_song(lib, songIds[i]);
        if (!song) {
            result = PT_ERR_NOT_FOUND;
        } else if (id != 0 && !deleteFile) {
            remove_song_path(playlist, relative_path(lib, song));
        } else if (!unmark && remove(song->path) != 0) {
            result = PT_ERR_FAIL;
        } else {
            remove_song_everywhere(lib, song);
        }
    }
    if (save_playlists(lib) != PT_OK) {
        result = PT_ERR_FAIL;
    }
    if (unmark) {
        LocalFavoriteDelete(LIB_LOCAL_FAVORITE, songIds, count);
    }
    pt_unlock();
    return result;
}

/* -- Favourites -- */

static Library *favorites_library(void)
{
    for (int i = 0; pt_computer && i < pt_computer->libCount; i++) {
        if (pt_computer->libs[i]->type == LIB_LOCAL_FAVORITE) {
            return pt_computer->libs[i];
        }
    }
    return NULL;
}

/* Reads each line of the favourites into type, id and path; returns 0 at the end. */
static int next_favorite(FILE *f, char *line, size_t size, uint32_t *libType, uint64_t *id, char **path)
{
    while (fgets(line, (int)size, f)) {
        char *idText = strchr(line, '\t');
        char *pathText = idText ? strchr(idText + 1, '\t') : NULL;
        if (!pathText) {
            continue;
        }
        pathText[strcspn(pathText, "\r\n")] = 0;
        *libType = (uint32_t)strtoul(line, NULL, 10);
        *id = strtoull(idText + 1, NULL, 10);
        *path = pathText + 1;
        return 1;
    }
    return 0;
}

/* The songs of the favourites library: each favourite whose file is still there. */
void pt_load_favorites(Library *favorites)
{
    char file[PATH_LEN], line[PATH_LEN + 64], *path;
    uint32_t libType;
    uint64_t id;
    int capacity = 0;
    pt_computer_file("Favorites.txt", file);
    FILE *f = fopen(file, "r");
    while (f && next_favorite(f, line, sizeof line, &libType, &id, &path)) {
        if (favorites->songCount == capacity) {
            capacity = capacity ? capacity * 2 : 16;
            favorites->songs = realloc(favorites->songs, capacity * sizeof *favorites->songs);
        }
        if (pt_song_from_file(path, "", &favorites->songs[favorites->songCount])) {
            favorites->songCount++;
        }
    }
    if (f) {
        fclose(f);
    }
}

/*
 * Reads the favourites library again and tells the registered callback of each song; called
 * with the lock held, which it releases before the callback runs.
 */
static void favorites_changed(uint32_t libType, const uint64_t *ids, uint32_t count, int added)
{
    pt_scan_library(favorites_library());
    FavoriteChanged callback = favoriteChanged;
    void *context = favoriteChangedContext;
    pt_unlock();
    for (uint32_t i = 0; callback && i < count; i++) {
        callback(context, libType, ids[i], added);
    }
}

/* 0 when the song is a favourite. */
API uint32_t LocalLibIsFavoriteSong(uint32_t libType, uint64_t songId)
{
    (void)libType;
    pt_lock();
    Library *favorites = favorites_library();
    uint32_t result = favorites && pt_find_song(favorites, songId) ? PT_OK : PT_ERR_NOT_FOUND;
    pt_unlock();
    return result;
}

API uint32_t LocalFavoriteAdd(uint32_t libType, const uint64_t *ids, uint32_t count)
{
    char file[PATH_LEN];
    uint32_t result = PT_OK;
    pt_lock();
    pt_computer_file("Favorites.txt", file);
    FILE *f = fopen(file, "a");
    for (uint32_t i = 0; f && i < count; i++) {
        Song *song = pt_find_song_anywhere((int)libType, ids[i]);
        if (!song) {
            result = PT_ERR_NOT_FOUND;
        } else if (LocalLibIsFavoriteSong(libType, ids[i]) != PT_OK) {
            fprintf(f, "%u\t%llu\t%s\n", libType, (unsigned long long)ids[i], song->path);
        }
    }
    if (f) {
        fclose(f);
    }
    favorites_changed(libType, ids, count, 1);
    return f ? result : PT_ERR_FAIL;
}

API uint32_t LocalFavoriteDelete(uint32_t libType, const uint64_t *ids, uint32_t count)
{
    char file[PATH_LEN], temp[PATH_LEN + 8], line[PATH_LEN + 64], *path;
    uint32_t type;
    uint64_t id;
    pt_lock();
    pt_computer_file("Favorites.txt", file);
    snprintf(temp, sizeof temp, "%s.new", file);
    FILE *in = fopen(file, "r");
    FILE *out = fopen(temp, "w");
    while (in && out && next_favorite(in, line, sizeof line, &type, &id, &path)) {
        int removed = 0;
        for (uint32_t i = 0; i < count; i++) {
            removed |= ids[i] == id;
        }
        if (!removed) {
            fprintf(out, "%u\t%llu\t%s\n", type, (unsigned long long)id, path);
        }
    }
    if (in) {
        fclose(in);
    }
    if (out) {
        fclose(out);
        remove(file);
        rename(temp, file);
    }
    favorites_changed(libType, ids, count, 0);
    return out ? PT_OK : PT_ERR_FAIL;
}

API uint32_t LocalLibRegistFavoriteChangeCB(FavoriteChanged callback, void *context)
{
    pt_lock();
    favoriteChanged = callback;
    favoriteChangedContext = context;
    pt_unlock();
    return PT_OK;
}

API uint32_t LocalLibRemoveFavoriteChangeCB(FavoriteChanged callback, void *context)
{
    (void)context;
    pt_lock();
    if (favoriteChanged == callback) {
        favoriteChanged = NULL;
    }
    pt_unlock();
    return PT_OK;
}
