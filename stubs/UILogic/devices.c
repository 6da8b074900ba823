/*
 * Stand-in for the maker's UILogic.dll (see uilogic.h): the devices, their libraries and songs.
 */
#define _GNU_SOURCE
#include "uilogic.h"

#include <ctype.h>
#include <dirent.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>
#ifdef _WIN32
#include <windows.h>
#else
#include <sys/statvfs.h>
#endif

typedef void (*ITunesRunningCallback)(void *userContext);
typedef void (*DeviceChangedCallback)(void *device, int isNew, void *userContext);

Device *pt_computer;
static Device **phones;
static int phoneCount;
static DeviceChangedCallback deviceChanged;
static void *deviceChangedContext;
static pthread_t watcher;
static volatile int watching;
static int commHandle;

static const char *audioExtensions[] = { ".mp3", ".m4a", ".aac", ".wav", ".wma", ".flac", ".ogg", ".aif", ".aiff" };
static const char *pictureNames[] = { "cover.jpg", "folder.jpg", "cover.png" };

Library *pt_library(void *handle)
{
    if (!handle) {
        return NULL;
    }
    if (*(uint32_t *)handle == DEVICE_MAGIC) {
        Device *device = handle;
        return device->libCount > 0 ? device->libs[0] : NULL;
    }
    return *(uint32_t *)handle == LIBRARY_MAGIC ? handle : NULL;
}

static int is_audio(const char *name)
{
    const char *dot = strrchr(name, '.');
    if (!dot) {
        return 0;
    }
    for (size_t i = 0; i < sizeof audioExtensions / sizeof *audioExtensions; i++) {
        if (strcasecmp(dot, audioExtensions[i]) == 0) {
            return 1;
        }
    }
    return 0;
}

/* The picture of a song: a cover picture in its folder. */
static int find_picture(const char *songPath, char *picture)
{
    char dir[PATH_LEN];
    snprintf(dir, sizeof dir, "%s", songPath);
    char *slash = strrchr(dir, '/');
    if (!slash) {
        return 0;
    }
    *slash = 0;
    for (size_t i = 0; i < sizeof pictureNames / sizeof *pictureNames; i++) {
        struct stat st;
        pt_join(picture, dir, pictureNames[i]);
        if (stat(picture, &st) == 0) {
            return 1;
        }
    }
    return 0;
}

/* Name of the folder that holds path, when that folder is below libDir. */
static void parent_name(const char *path, const char *libDir, int up, char *out)
{
    char dir[PATH_LEN];
    snprintf(dir, sizeof dir, "%s", path);
    out[0] = 0;
    for (int i = 0; i <= up; i++) {
        char *slash = strrchr(dir, '/');
        if (!slash) {
            return;
        }
        *slash = 0;
    }
    if (strlen(dir) <= strlen(libDir) || strncmp(dir, libDir, strlen(libDir)) != 0) {
        return;
    }
    snprintf(out, NAME_LEN, "%s", strrchr(dir, '/') + 1);
}

int pt_song_from_file(const char *path, const char *libDir, Song *song)
{
    struct stat st;
    char text[NAME_LEN];
    if (stat(path, &st) != 0 || !S_ISREG(st.st_mode)) {
        return 0;
    }
    memset(song, 0, sizeof *song);
    snprintf(song->path, sizeof song->path, "%s", path);
    song->info.dbID = pt_hash(path);
    song->info.iMediaType = MEDIA_TYPE_MUSIC;
    song->info.iFileSize = (uint64_t)st.st_size;
    song->info.iModifyTime = (uint64_t)st.st_mtime;
    song->info.iHasArtwork = (uint32_t)find_picture(path, text);
    const char *file = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
    snprintf(text, sizeof text, "%s", file);
    char *dot = strrchr(text, '.');
    if (dot) {
        *dot = 0;
    }
    pt_to_utf16(text, song->info.strName, 100);
    parent_name(path, libDir, 0, text);
    pt_to_utf16(text, song->info.strAlbum, 100);
    parent_name(path, libDir, 1, text);
    pt_to_utf16(text, song->info.strSinger, 100);
    pt_to_utf16(path, song->info.strFile, 260);
    pt_apply_tags(song);
    return 1;
}

/* Adds the songs in dir and below; their album and artist come from the folders below root. */
void pt_scan_folder(Library *lib, const char *root, const char *dir, int *capacity)
{
    DIR *d = opendir(dir);
    struct dirent *entry;
    if (!d) {
        return;
    }
    while ((entry = readdir(d)) != NULL) {
        char path[PATH_LEN];
        if (entry->d_name[0] == '.') {
            continue;
        }
        pt_join(path, dir, entry->d_name);
        if (pt_is_dir(path)) {
            pt_scan_folder(lib, root, path, capacity);
        } else if (is_audio(entry->d_name)) {
            if (lib->songCount == *capacity) {
                *capacity = *capacity ? *capacity * 2 : 16;
                lib->songs = realloc(lib->songs, *capacity * sizeof *lib->songs);
            }
            if (pt_song_from_file(path, root, &lib->songs[lib->songCount])) {
                lib->songCount++;
            }
        }
    }
    closedir(d);
}

static int compare_songs(const void *a, const void *b)
{
    return strcmp(((const Song *)a)->path, ((const Song *)b)->path);
}

/* Reads the songs of the library from its folder again. */
void pt_scan_library(Library *lib)
{
    int capacity = 0;
    free(lib->songs);
    lib->songs = NULL;
    lib->songCount = 0;
    if (lib->type == LIB_LOCAL_FAVORITE) {
        pt_load_favorites(lib);
        return;
    }
    if (lib->type == LIB_LOCAL_FOLDER) {
        pt_scan_local_folders(lib, &capacity);
    } else {
        pt_scan_folder(lib, lib->dir, lib->dir, &capacity);
    }
    qsort(lib->songs, lib->songCount, sizeof *lib->songs, compare_songs);
}

static void refresh_library(Library *lib)
{
    pt_load_playlists(lib);
    pt_scan_library(lib);
}

Library *pt_new_library(Device *device, int type, const char *name, const char *dir, const char *store)
{
    Library *lib = calloc(1, sizeof *lib);
    lib->magic = LIBRARY_MAGIC;
    lib->type = type;
    lib->device = device;
    snprintf(lib->name, sizeof lib->name, "%s", name);
    snprintf(lib->dir, sizeof lib->dir, "%s", dir);
    snprintf(lib->store, sizeof lib->store, "%s", store);
    if (device) {
        device->libs[device->libCount++] = lib;
    }
    refresh_library(lib);
    return lib;
}

Song *pt_find_song(Library *lib, uint64_t id)
{
    for (int i = 0; lib && i < lib->songCount; i++) {
        if (lib->songs[i].info.dbID == id) {
            return &lib->songs[i];
        }
    }
    return NULL;
}

/* A song of any present device's library of the type. */
Song *pt_find_song_anywhere(int libType, uint64_t id)
{
    Device *devices[1 + 64];
    int count = 0;
    devices[count++] = pt_computer;
    for (int i = 0; i < phoneCount && count < 65; i++) {
        if (phones[i]->present) {
            devices[count++] = phones[i];
        }
    }
    for (int d = 0; d < count; d++) {
        for (int l = 0; devices[d] && l < devices[d]->libCount; l++) {
            Song *song = devices[d]->libs[l]->type == libType ? pt_find_song(devices[d]->libs[l], id) : NULL;
            if (song) {
                return song;
            }
        }
    }
    return NULL;
}

static Device *new_device(int type, int model, const char *id, const char *dir)
{
    Device *device = calloc(1, sizeof *device);
    device->magic = DEVICE_MAGIC;
    device->type = type;
    device->model = model;
    device->present = 1;
    snprintf(device->id, sizeof device->id, "%s", id);
    snprintf(device->name, sizeof device->name, "%s", id);
    snprintf(device->dir, sizeof device->dir, "%s", dir);
    return device;
}

static Device *new_computer(void)
{
    char dir[PATH_LEN], itunes[PATH_LEN], music[PATH_LEN], store[PATH_LEN];
    pt_make_dir(pt_root());
    pt_join(dir, pt_root(), "Computer");
    pt_make_dir(dir);
    pt_join(itunes, dir, "iTunes");
    pt_join(music, dir, "Music");
    pt_make_dir(music);
    pt_join(store, pt_root(), "Phones");
    pt_make_dir(store);

    Device *computer = new_device(DEV_COMPUTER, MODEL_UNKNOWN, "Computer", dir);
    if (pt_is_dir(itunes)) {
        pt_join(store, dir, "iTunes.playlists");
        pt_new_library(computer, LIB_LOCAL_ITUNES, "iTunes", itunes, store);
    }
    pt_join(store, dir, "Music.playlists");
    pt_new_library(computer, LIB_LOCAL_FOLDER, "Local Folder", music, store);
    pt_join(store, dir, "Favorites.playlists");
    pt_new_library(computer, LIB_LOCAL_FAVORITE, "Favorites", "", store);
    return computer;
}

static void phone_libraries(Device *phone)
{
    char store[PATH_LEN];
    pt_join(store, phone->dir, ".playlists");
    phone->libCount = 0;
    pt_new_library(phone, phone->type == DEV_IPOD ? LIB_APPLE_IPOD : LIB_IOS_ITUNES, "Music", phone->dir, store);
}

static Device *find_phone(const char *name)
{
    for (int i = 0; i < phoneCount; i++) {
        if (strcmp(phones[i]->id, name) == 0) {
            return phones[i];
        }
    }
    return NULL;
}

/*
 * Brings the phones in line with the folders of <root>/Phones and reports each change. The
 * callback runs without the lock held, since the caller reads the device back at once.
 */
static void check_phones(void)
{
    char phonesDir[PATH_LEN];
    Device *changed[64];
    int isNew[64];
    int changes = 0;

    pt_lock();
    pt_join(phonesDir, pt_root(), "Phones");
    for (int i = 0; i < phoneCount; i++) {
        char dir[PATH_LEN];
        pt_join(dir, phonesDir, phones[i]->id);
        if (phones[i]->present && !pt_is_dir(dir) && changes < 64) {
            phones[i]->present = 0;
            changed[changes] = phones[i];
            isNew[changes++] = 0;
        }
    }
    DIR *d = opendir(phonesDir);
    struct dirent *entry;
    while (d && (entry = readdir(d)) != NULL && changes < 64) {
        char dir[PATH_LEN];
        pt_join(dir, phonesDir, entry->d_name);
        if (entry->d_name[0] == '.' || !pt_is_dir(dir)) {
            continue;
        }
        Device *phone = find_phone(entry->d_name);
        if (phone && phone->present) {
            continue;
        }
        if (!phone) {
            int type = strstr(entry->d_name, "iPad") ? DEV_IPAD : strstr(entry->d_name, "iPod") ? DEV_IPOD : DEV_IOS;
            int model = type == DEV_IPAD ? MODEL_IPAD : type == DEV_IPOD ? MODEL_IPOD : MODEL_IPHONE;
            phone = new_device(type, model, entry->d_name, dir);
            phones = realloc(phones, (phoneCount + 1) * sizeof *phones);
            phones[phoneCount++] = phone;
        }
        phone->present = 1;
        phone_libraries(phone);
        changed[changes] = phone;
        isNew[changes++] = 1;
    }
    if (d) {
        closedir(d);
    }
    DeviceChangedCallback callback = deviceChanged;
    void *context = deviceChangedContext;
    pt_unlock();

    for (int i = 0; i < changes && callback; i++) {
        callback(changed[i], isNew[i], context);
    }
}

static void *watch_phones(void *unused)
{
    (void)unused;
    while (watching) {
        usleep(300 * 1000);
        if (watching) {
            check_phones();
        }
    }
    return NULL;
}

API void *InitDeviceCommImp(void)
{
    pt_lock();
    if (!pt_computer) {
        pt_computer = new_computer();
    }
    pt_unlock();
    return &commHandle;
}

API void UninitDeviceCommImp(void *deviceComm)
{
    (void)deviceComm;
    if (watching) {
        watching = 0;
        pthread_join(watcher, NULL);
    }
    pt_lock();
    deviceChanged = NULL;
    pt_unlock();
}

/* Reports the computer and the phones there now, then each phone that comes or goes. */
API uint32_t InitSetDeviceStateCB(void *deviceComm, ITunesRunningCallback iTunesRunning, DeviceChangedCallback stateChanged, void *userContext)
{
    (void)deviceComm;
    (void)iTunesRunning;
    pt_lock();
    deviceChanged = stateChanged;
    deviceChangedContext = userContext;
    pt_unlock();
    stateChanged(pt_computer, 1, userContext);
    check_phones();
    if (!watching) {
        watching = 1;
        pthread_create(&watcher, NULL, watch_phones, NULL);
    }
    return PT_OK;
}

API uint32_t IOSDeviceGetDeviceInfo(void *handle, IOSDEVICE_INFO *info)
{
    Device *device = handle;
    if (!device || device->magic != DEVICE_MAGIC || !device->present) {
        return PT_ERR_NOT_FOUND;
    }
    info->iDeviceType = (uint32_t)device->type;
    info->iModelType = device->model;
    pt_to_utf16(device->id, info->wzDeviceId, 64);
    pt_to_utf16(device->name, info->wzName, 100);
    return PT_OK;
}

API uint32_t IOSDeviceGetLibrary(void *handle, uint32_t index, void **library)
{
    Device *device = handle;
    *library = NULL;
    if (!device || device->magic != DEVICE_MAGIC || index >= (uint32_t)device->libCount) {
        return PT_ERR_NOT_FOUND;
    }
    *library = device->libs[index];
    return PT_OK;
}

API uint32_t IOSDeviceGetLibraryInfo(void *handle, LIBRARYINFO *info)
{
    Library *lib = pt_library(handle);
    if (!lib) {
        return PT_ERR_NOT_FOUND;
    }
    info->iLibType = lib->type;
    pt_to_utf16(lib->name, info->wszName, 260);
    return PT_OK;
}

/* Reads the device's libraries, or the one library, from disk again. */
API uint32_t IOSDeviceRefreshDevice(void *handle)
{
    pt_lock();
    if (handle && *(uint32_t *)handle == DEVICE_MAGIC) {
        Device *device = handle;
        for (int i = 0; i < device->libCount; i++) {
            refresh_library(device->libs[i]);
        }
    } else if (pt_library(handle)) {
        refresh_library(pt_library(handle));
    }
    pt_unlock();
    return pt_library(handle) ? PT_OK : PT_ERR_NOT_FOUND;
}

API uint32_t IOSDeviceCountSongOfMediaType(void *handle, uint32_t mediaType, uint32_t *count)
{
    Library *lib = pt_library(handle);
    *count = lib && mediaType == MEDIA_TYPE_MUSIC ? (uint32_t)lib->songCount : 0;
    return lib ? PT_OK : PT_ERR_NOT_FOUND;
}

API uint32_t IOSDeviceGetSong(void *handle, uint32_t index, MEDIASONG *song)
{
    uint32_t result = PT_ERR_NOT_FOUND;
    pt_lock();
    Library *lib = pt_library(handle);
    if (lib && index < (uint32_t)lib->songCount) {
        *song = lib->songs[index].info;
        result = PT_OK;
    }
    pt_unlock();
    return result;
}

/* Free space on the disk of the library, in bytes. */
API int64_t IOSGetLibraryAvalibleSpace(void *handle, uint64_t playlistId)
{
    (void)playlistId;
    Library *lib = pt_library(handle);
    const char *dir = lib && lib->dir[0] ? lib->dir : pt_root();
#ifdef _WIN32
    ULARGE_INTEGER available;
    return GetDiskFreeSpaceExA(dir, &available, NULL, NULL) ? (int64_t)available.QuadPart : -1;
#else
    struct statvfs st;
    return statvfs(dir, &st) == 0 ? (int64_t)st.f_bavail * (int64_t)st.f_frsize : -1;
#endif
}

/*
 * The picture of the song file, its own one (tags.c) before its folder's: with no buffer, or one
 * too small, only its length is given back.
 */
API uint32_t IOSDeviceGetSongPic(void *handle, const wchar16 *fileName, int32_t index, uint8_t *buffer, uint32_t *length)
{
    char file[PATH_LEN], picture[PATH_LEN];
    struct stat st;
    (void)handle;
    (void)index;
    pt_to_utf8(fileName, file, sizeof file);
    int own = pt_own_picture(file, picture);
    if (own < 0 || (!own && !find_picture(file, picture)) || stat(picture, &st) != 0) {
        *length = 0;
        return PT_ERR_NOT_FOUND;
    }
    if (!buffer || *length < (uint32_t)st.st_size) {
        *length = (uint32_t)st.st_size;
        return PT_ERR_BUFFER_TOO_SMALL;
    }
    FILE *f = fopen(picture, "rb");
    if (!f) {
        return PT_ERR_FAIL;
    }
    *length = (uint32_t)fread(buffer, 1, (size_t)st.st_size, f);
    fclose(f);
    return PT_OK;
}
