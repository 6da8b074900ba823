/*
 * Stand-in for the maker's UILogic.dll (see uilogic.h): imports into a library, and libraries
 * made of a folder (exports).
 *
 * A song imported is a file copied into the library's folder, under <artist>/<album>/ when the
 * song has them; one imported into the favourites is copied into the first folder of the local
 * folder library and marked favourite. A file of the same name and size already there counts
 * as imported (PT_ALREADY_THERE); another file of that name gets a number after its name. The
 * progress callback is asked before each copy; a nonzero answer cancels the songs not copied yet.
 */
#define _GNU_SOURCE
#include "uilogic.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef uint32_t (*ImportProgress)(IOSIMPORTPROGRESSDETAIL *progress, void *userContext);

typedef struct {
    Song song;
    uint32_t result;
    char copied[PATH_LEN];
} ImportItem;

typedef struct Import {
    ImportProgress progress;
    void *context;
    uint64_t playlist;
    ImportItem *items;
    int count;
} Import;

static void make_dirs(const char *dir)
{
    char path[PATH_LEN];
    snprintf(path, sizeof path, "%s", dir);
    for (char *slash = strchr(path + 1, '/'); slash; slash = strchr(slash + 1, '/')) {
        *slash = 0;
        pt_make_dir(path);
        *slash = '/';
    }
    pt_make_dir(path);
}

static void add_folder(char *dir, const wchar16 *name)
{
    char text[NAME_LEN], parent[PATH_LEN];
    pt_to_utf8(name, text, sizeof text);
    if (text[0] && strcmp(text, ".") != 0 && strcmp(text, "..") != 0 && !strchr(text, '/')) {
        snprintf(parent, sizeof parent, "%s", dir);
        pt_join(dir, parent, text);
    }
}

/* Copies the song's file into the library; destination gets the path of the copy. */
uint32_t pt_copy_into(Library *lib, const Song *song, char *destination)
{
    char dir[PATH_LEN], name[PATH_LEN], path[PATH_LEN];
    struct stat source, existing;
    if (stat(song->path, &source) != 0) {
        return PT_ERR_NOT_FOUND;
    }
    if (lib->type == LIB_LOCAL_FAVORITE) {
        pt_first_local_folder(dir);
    } else {
        snprintf(dir, sizeof dir, "%s", lib->dir);
    }
    add_folder(dir, song->info.strSinger);
    add_folder(dir, song->info.strAlbum);
    make_dirs(dir);

    const char *file = strrchr(song->path, '/') ? strrchr(song->path, '/') + 1 : song->path;
    snprintf(name, sizeof name, "%s", file);
    char *dot = strrchr(name, '.');
    const char *extension = dot ? file + (dot - name) : "";
    if (dot) {
        *dot = 0;
    }
    pt_join(path, dir, file);
    for (int n = 1; stat(path, &existing) == 0; n++) {
        if (existing.st_size == source.st_size) {
            snprintf(destination, PATH_LEN, "%s", path);
            return PT_ALREADY_THERE;
        }
        char numbered[PATH_LEN + 32];
        snprintf(numbered, sizeof numbered, "%s (%d)%s", name, n, extension);
        pt_join(path, dir, numbered);
    }

    FILE *in = fopen(song->path, "rb");
    FILE *out = in ? fopen(path, "wb") : NULL;
    char buffer[65536];
    size_t length;
    uint32_t result = in && out ? PT_OK : PT_ERR_FAIL;
    while (result == PT_OK && (length = fread(buffer, 1, sizeof buffer, in)) > 0) {
        if (fwrite(buffer, 1, length, out) != length) {
            result = PT_ERR_FAIL;
        }
    }
    if (in) {
        fclose(in);
    }
    if (out && fclose(out) != 0) {
        result = PT_ERR_FAIL;
    }
    if (result != PT_OK) {
        remove(path);
    }
    snprintf(destination, PATH_LEN, "%s", path);
    return result;
}

static Import *session(void *handle)
{
    Library *lib = pt_library(handle);
    return lib ? lib->import : NULL;
}

static void add_item(Import *import, const Song *song, uint32_t result)
{
    import->items = realloc(import->items, (import->count + 1) * sizeof *import->items);
    ImportItem *item = &import->items[import->count++];
    memset(item, 0, sizeof *item);
    item->song = *song;
    item->result = result;
}

API uint32_t IOSDeviceImportBegin(void *destination, ImportProgress progress, void *userContext, uint64_t playlist)
{
    uint32_t result = PT_ERR_NOT_FOUND;
    pt_lock();
    Library *lib = pt_library(destination);
    if (lib) {
        free(lib->import ? lib->import->items : NULL);
        free(lib->import);
        lib->import = calloc(1, sizeof *lib->import);
        lib->import->progress = progress;
        lib->import->context = userContext;
        lib->import->playlist = playlist;
        result = PT_OK;
    }
    pt_unlock();
    return result;
}

/* Queues a song of the source library; one it doesn't hold is queued as not found. */
API uint32_t IOSDeviceImportSong(void *destination, void *sourceDevice, uint64_t playlist, const MEDIASONG *info)
{
    Song song;
    (void)playlist;
    pt_lock();
    Import *import = session(destination);
    Song *found = pt_find_song(pt_library(sourceDevice), info->dbID);
    if (import) {
        memset(&song, 0, sizeof song);
        song.info = *info;
        add_item(import, found ? found : &song, found ? PT_OK : PT_ERR_NOT_FOUND);
    }
    pt_unlock();
    return import ? PT_OK : PT_ERR_NOT_FOUND;
}

/* Queues a music file from the disk. */
API uint32_t IOSDeviceImportAddSongPath(void *destination, const wchar16 *widePath)
{
    Song song;
    char path[PATH_LEN], dir[PATH_LEN];
    pt_to_utf8(widePath, path, sizeof path);
    snprintf(dir, sizeof dir, "%s", path);
    if (strrchr(dir, '/')) {
        *strrchr(dir, '/') = 0;
    }
    pt_lock();
    Import *import = session(destination);
    if (import) {
        int found = pt_song_from_file(path, dir, &song);
        if (!found) {
            memset(&song, 0, sizeof song);
            snprintf(song.path, sizeof song.path, "%s", path);
            song.info.dbID = pt_hash(path);
            pt_to_utf16(strrchr(path, '/') ? strrchr(path, '/') + 1 : path, song.info.strName, 100);
            pt_to_utf16(path, song.info.strFile, 260);
        }
        add_item(import, &song, found ? PT_OK : PT_ERR_NOT_FOUND);
    }
    pt_unlock();
    return import ? PT_OK : PT_ERR_NOT_FOUND;
}

/* Songs imported into the favourites are songs of the local folder library marked favourite. */
static void mark_favorites(Import *import)
{
    for (int l = 0; l < pt_computer->libCount; l++) {
        if (pt_computer->libs[l]->type == LIB_LOCAL_FOLDER) {
            pt_scan_library(pt_computer->libs[l]);
        }
    }
    uint64_t *ids = malloc((size_t)(import->count + 1) * sizeof *ids);
    uint32_t count = 0;
    for (int i = 0; i < import->count; i++) {
        if (import->items[i].copied[0]) {
            ids[count++] = pt_hash(import->items[i].copied);
        }
    }
    LocalFavoriteAdd(LIB_LOCAL_FOLDER, ids, count);
    free(ids);
}

/* Copies the queued songs; the result is that of the last song that failed, or PT_OK. */
API uint32_t IOSDeviceImportFlush(void *destination)
{
    IOSIMPORTPROGRESSDETAIL detail;
    uint32_t result = PT_OK;
    int cancelled = 0;
    pt_lock();
    Library *lib = pt_library(destination);
    Import *import = session(destination);
    pt_unlock();
    if (!import) {
        return PT_ERR_NOT_FOUND;
    }

    for (int i = 0; i <= import->count; i++) {
        ImportItem *item = i < import->count ? &import->items[i] : NULL;
        memset(&detail, 0, sizeof detail);
        detail.iPos = import->count ? (uint32_t)(i * 100 / import->count) : 100;
        detail.iCopiedFiles = (uint32_t)i;
        detail.iTotalFiles = (uint32_t)import->count;
        if (item) {
            memcpy(detail.strFileName, item->song.info.strName, sizeof item->song.info.strName);
        }
        if (!cancelled && import->progress && import->progress(&detail, import->context) != 0) {
            cancelled = 1;
        }
        if (!item) {
            break;
        }
        if (cancelled) {
            item->result = PT_ERR_CANCELLED;
        } else if (item->result == PT_OK) {
            pt_lock();
            item->result = pt_copy_into(lib, &item->song, item->copied);
            pt_unlock();
        }
        if (item->result != PT_OK && item->result != PT_ALREADY_THERE) {
            result = item->result;
        }
    }

    pt_lock();
    if (lib->type == LIB_LOCAL_FAVORITE) {
        mark_favorites(import);
    }
    pt_scan_library(lib);
    for (int i = 0; import->playlist && i < import->count; i++) {
        if (import->items[i].copied[0]) {
            uint64_t id = pt_hash(import->items[i].copied);
            IOSDeviceAddMusicToPlayList(lib, import->playlist, &id, 1);
        }
    }
    pt_unlock();
    return result;
}

/* The song queued at the index, with what became of it. */
API uint32_t IOSDeviceImportGetResultSong(void *destination, uint32_t index, MEDIASONG *info, uint32_t *result)
{
    uint32_t found = PT_ERR_NOT_FOUND;
    pt_lock();
    Import *import = session(destination);
    if (import && index < (uint32_t)import->count) {
        *info = import->items[index].song.info;
        *result = import->items[index].result;
        found = PT_OK;
    }
    pt_unlock();
    return found;
}

API uint32_t IOSDeviceImportEnd(void *destination)
{
    pt_lock();
    Library *lib = pt_library(destination);
    if (lib && lib->import) {
        free(lib->import->items);
        free(lib->import);
        lib->import = NULL;
    }
    pt_unlock();
    return lib ? PT_OK : PT_ERR_NOT_FOUND;
}

/* A library made of a folder, to export into; it has no playlists. */
API void *IOSDeviceNewLibraryOfPath(const wchar16 *widePath)
{
    char path[PATH_LEN];
    pt_to_utf8(widePath, path, sizeof path);
    if (!pt_is_dir(path)) {
        return NULL;
    }
    pt_lock();
    Library *lib = pt_new_library(NULL, LIB_SIMULATED, path, path, "");
    pt_unlock();
    return lib;
}

API void IOSDeviceDeleteLibrary(void *handle)
{
    pt_lock();
    Library *lib = pt_library(handle);
    if (lib && !lib->device) {
        IOSDeviceImportEnd(lib);
        free(lib->songs);
        lib->magic = 0;
        free(lib);
    }
    pt_unlock();
}

/* What the stand-in reads of a music file on the disk. */
API uint32_t MusicFileGetInfo(const wchar16 *wideName, MEDIASONG *info)
{
    Song song;
    char path[PATH_LEN], dir[PATH_LEN];
    pt_to_utf8(wideName, path, sizeof path);
    snprintf(dir, sizeof dir, "%s", path);
    if (strrchr(dir, '/')) {
        *strrchr(dir, '/') = 0;
    }
    if (!pt_song_from_file(path, dir, &song)) {
        return PT_ERR_NOT_FOUND;
    }
    *info = song.info;
    return PT_OK;
}
