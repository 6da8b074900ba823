/*
 * Stand-in for the maker's UILogic.dll, which can't be had: the device host, the iTunes
 * library and the licence side of PhonTunes. It is no device driver: a root folder, named by
 * the environment variable PHONTUNES_DEVICE_ROOT (default: PhonTunesDevices in the home
 * folder), holds the devices it shows:
 *
 *   <root>/Computer/iTunes/    the computer's iTunes library (iTunes is installed when it exists)
 *   <root>/Computer/Music/     the computer's own music folder, the first of the folders
 *                              whose songs form its local folder library (see locallib.c)
 *   <root>/Phones/<name>/      one phone per folder ("iPad" or "iPod" in the name says which)
 *
 * Songs are the audio files in a library's folder and below; a song's name is its file name,
 * its album the folder it is in and its artist the folder above that. Playlists and favourites
 * are kept by this stand-in in text files beside the songs, and so are the name, artist, album,
 * genre, rating and cover set on a song. Deleting a song deletes its file; deleting one from the
 * favourites only takes its mark away.
 * Phones that appear or go away in <root>/Phones are reported as they come and go.
 *
 * The structures mirror the ones src/PInvoke declares, field for field (Pack = 1, UTF-16).
 */
#ifndef UILOGIC_H
#define UILOGIC_H

#include <stdint.h>
#include <stddef.h>

#ifdef _WIN32
#define API __declspec(dllexport)
#else
#define API __attribute__((visibility("default")))
#endif

typedef uint16_t wchar16;

#define PT_OK 0u
#define PT_ERR_FAIL 1u
#define PT_ERR_NOT_FOUND 2u
#define PT_ERR_INVALID_NAME 3u
#define PT_ERR_NAME_EXISTS 4u
#define PT_ERR_BUFFER_TOO_SMALL 5u
#define PT_ERR_CANCELLED 6u
#define PT_ALREADY_THERE 0x16u    /* counted as a success by the callers */

/* LibraryType, DeviceType and DataModel.DeviceModelType of the C# side. */
enum { LIB_LOCAL_ITUNES = 1, LIB_LOCAL_FOLDER = 2, LIB_LOCAL_FAVORITE = 3, LIB_IOS_ITUNES = 4, LIB_APPLE_IPOD = 5, LIB_SIMULATED = 300 };
enum { DEV_COMPUTER = 0, DEV_IOS = 1, DEV_IPOD = 2, DEV_IPAD = 5 };
enum { MODEL_UNKNOWN = -1, MODEL_IPHONE = 0, MODEL_IPAD = 1, MODEL_IPOD = 2 };
#define MEDIA_TYPE_MUSIC 1u

#pragma pack(push, 1)
typedef struct {
    uint64_t dbID;
    uint32_t iMediaType;
    uint64_t iFileSize;
    uint32_t iDuration;
    uint32_t iBitRate;
    uint32_t iRating;
    uint32_t iPlayCount;
    uint32_t iYear;
    uint64_t iModifyTime;
    uint32_t iHasArtwork;
    uint32_t iTransferResult;
    wchar16 strName[100];
    wchar16 strSinger[100];
    wchar16 strAlbum[100];
    wchar16 strStyle[100];
    wchar16 strFile[260];
} MEDIASONG;

typedef struct {
    uint32_t iFileIndex;
    uint8_t IsMaster;
    uint32_t iTimeStamp;
    uint64_t id;
    uint32_t iStringObjCount;
    uint16_t iIsPodCast;
    uint32_t iSortField;
    uint8_t iListType;
    wchar16 strName[100];
    uint32_t iDistinguished_kind;
    uint8_t IsSmart;
} MEDIAPLAYLIST;

typedef struct {
    int32_t iLibType;
    wchar16 wszName[260];
} LIBRARYINFO;

typedef struct {
    int32_t iHaveNew;
    uint32_t iMajor;
    uint32_t iMinor;
    wchar16 wzVersion[32];
    wchar16 wzBuild[32];
    wchar16 wzUpdateUrl[260];
} PHONTUNESVERINFO;

typedef struct {
    uint32_t iPos;
    uint32_t iCopiedFiles;
    uint32_t iTotalFiles;
    wchar16 strFileName[260];
} IOSIMPORTPROGRESSDETAIL;

typedef struct {
    uint32_t iDeviceType;
    int32_t iModelType;
    wchar16 wzDeviceId[64];
    wchar16 wzName[100];
} IOSDEVICE_INFO;
#pragma pack(pop)

#define PATH_LEN 1024
#define NAME_LEN 400

typedef struct {
    MEDIASONG info;
    char path[PATH_LEN];
} Song;

typedef struct {
    uint64_t id;
    char name[NAME_LEN];
    char **songs;            /* paths of its songs, below the library's folder */
    int count;
} Playlist;

struct Device;

/* Handles given to the caller are Device or Library pointers; the magic tells them apart. */
#define LIBRARY_MAGIC 0x4c494252
#define DEVICE_MAGIC 0x44455643

typedef struct Library {
    uint32_t magic;
    int type;
    char name[NAME_LEN];
    char dir[PATH_LEN];      /* folder of its songs; empty for the favourites */
    char store[PATH_LEN];    /* file keeping its playlists */
    Song *songs;
    int songCount;
    Playlist *playlists;
    int playlistCount;
    struct Device *device;
    struct Import *import;   /* the import running into it, see import.c */
} Library;

typedef struct Device {
    uint32_t magic;
    int type;
    int model;
    char id[64];
    char name[NAME_LEN];
    char dir[PATH_LEN];
    Library *libs[4];
    int libCount;
    int present;
} Device;

/* util.c */
void pt_lock(void);
void pt_unlock(void);
uint64_t pt_hash(const char *text);
void pt_to_utf16(const char *utf8, wchar16 *out, size_t outLen);
void pt_to_utf8(const wchar16 *utf16, char *out, size_t outLen);
void pt_join(char *out, const char *dir, const char *name);
int pt_is_dir(const char *path);
int pt_make_dir(const char *path);
const char *pt_root(void);
void pt_computer_file(const char *name, char *path);

/* devices.c */
Library *pt_library(void *handle);
Library *pt_new_library(Device *device, int type, const char *name, const char *dir, const char *store);
void pt_scan_library(Library *lib);
Song *pt_find_song(Library *lib, uint64_t id);
Song *pt_find_song_anywhere(int libType, uint64_t id);
int pt_song_from_file(const char *path, const char *libDir, Song *song);
void pt_scan_folder(Library *lib, const char *root, const char *dir, int *capacity);
extern Device *pt_computer;

/* locallib.c */
void pt_scan_local_folders(Library *lib, int *capacity);
void pt_first_local_folder(char *path);

/* import.c */
uint32_t pt_copy_into(Library *lib, const Song *song, char *destination);

/* playlists.c */
void pt_load_playlists(Library *lib);
uint32_t IOSDeviceAddMusicToPlayList(void *handle, uint64_t id, const uint64_t *songIds, uint32_t count);
void pt_load_favorites(Library *favorites);
API uint32_t IOSDeviceRemoveMusicFromPlayList(void *handle, uint64_t id, const uint64_t *songIds, uint32_t count, uint8_t deleteFile);
API uint32_t LocalFavoriteAdd(uint32_t libType, const uint64_t *ids, uint32_t count);
API uint32_t LocalFavoriteDelete(uint32_t libType, const uint64_t *ids, uint32_t count);

/* tags.c */
void pt_apply_tags(Song *song);
int pt_own_picture(const char *songPath, char *picture);

#endif
