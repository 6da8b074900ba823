/*
 * Stand-in for the maker's UILogic.dll (see uilogic.h): the name, artist, album, genre, rating
 * and cover set on songs.
 *
 * What is set on the songs of a folder is kept in the file .tags in that folder, a line each:
 * the song's file name, then a tab before each of name, artist, album, genre, rating (0 to 100)
 * and cover. The cover is "folder" while the folder's picture serves, "own" when the song has a
 * picture of its own, kept as .<file name>.cover beside it, and "none" once it is deleted. A
 * song read from its file gets what is kept for it.
 */
#define _GNU_SOURCE
#include "uilogic.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define TAGS_FILE ".tags"

/* The picture action of IOSDeviceModifySong: CoverImageProcess of the C# side. */
enum { PICTURE_DELETE = 0, PICTURE_ADD = 1, PICTURE_UNCHANGED = 2 };

typedef struct {
    char name[NAME_LEN];
    char artist[NAME_LEN];
    char album[NAME_LEN];
    char genre[NAME_LEN];
    uint32_t rating;
    char cover[8];
} Tags;

/* Puts the folder of the song's path in dir and gives back its file name. */
static const char *split_path(const char *path, char *dir)
{
    const char *slash = strrchr(path, '/');
    snprintf(dir, PATH_LEN, "%.*s", slash ? (int)(slash - path) : 1, slash ? path : ".");
    return slash ? slash + 1 : path;
}

static void picture_path(const char *dir, const char *file, char *picture)
{
    char name[PATH_LEN];
    snprintf(name, sizeof name, ".%s.cover", file);
    pt_join(picture, dir, name);
}

/* Cuts the next field off the tab-separated line. */
static char *next_field(char **line)
{
    char *field = *line ? *line : "";
    char *tab = strchr(field, '\t');
    if (tab) {
        *tab = 0;
    }
    *line = tab ? tab + 1 : NULL;
    return field;
}

static int read_tags(const char *dir, const char *file, Tags *tags)
{
    char path[PATH_LEN], line[4 * NAME_LEN + PATH_LEN];
    int found = 0;
    pt_join(path, dir, TAGS_FILE);
    FILE *f = fopen(path, "r");
    while (f && !found && fgets(line, sizeof line, f)) {
        char *rest = line;
        line[strcspn(line, "\r\n")] = 0;
        if (strcmp(next_field(&rest), file) != 0) {
            continue;
        }
        snprintf(tags->name, NAME_LEN, "%s", next_field(&rest));
        snprintf(tags->artist, NAME_LEN, "%s", next_field(&rest));
        snprintf(tags->album, NAME_LEN, "%s", next_field(&rest));
        snprintf(tags->genre, NAME_LEN, "%s", next_field(&rest));
        tags->rating = (uint32_t)strtoul(next_field(&rest), NULL, 10);
        snprintf(tags->cover, sizeof tags->cover, "%s", next_field(&rest));
        found = 1;
    }
    if (f) {
        fclose(f);
    }
    return found;
}

static uint32_t write_tags(const char *dir, const char *file, const Tags *tags)
{
    char path[PATH_LEN], temp[PATH_LEN + 8], line[4 * NAME_LEN + PATH_LEN];
    pt_join(path, dir, TAGS_FILE);
    snprintf(temp, sizeof temp, "%s.new", path);
    FILE *in = fopen(path, "r");
    FILE *out = fopen(temp, "w");
    while (in && out && fgets(line, sizeof line, in)) {
        size_t keyLength = strcspn(line, "\t");
        if (keyLength != strlen(file) || strncmp(line, file, keyLength) != 0) {
            fputs(line, out);
        }
    }
    if (in) {
        fclose(in);
    }
    if (!out) {
        return PT_ERR_FAIL;
    }
    fprintf(out, "%s\t%s\t%s\t%s\t%s\t%u\t%s\n", file, tags->name, tags->artist, tags->album, tags->genre,
        tags->rating, tags->cover);
    fclose(out);
    remove(path);
    return rename(temp, path) == 0 ? PT_OK : PT_ERR_FAIL;
}

/* The text as one field: tabs and line ends would end it. */
static void to_field(const wchar16 *text, char *field)
{
    pt_to_utf8(text, field, NAME_LEN);
    for (char *c = field; *c; c++) {
        if (*c == '\t' || *c == '\r' || *c == '\n') {
            *c = ' ';
        }
    }
}

void pt_apply_tags(Song *song)
{
    char dir[PATH_LEN];
    Tags tags;
    if (!read_tags(dir, split_path(song->path, dir), &tags)) {
        return;
    }
    pt_to_utf16(tags.name, song->info.strName, 100);
    pt_to_utf16(tags.artist, song->info.strSinger, 100);
    pt_to_utf16(tags.album, song->info.strAlbum, 100);
    pt_to_utf16(tags.genre, song->info.strStyle, 100);
    song->info.iRating = tags.rating;
    if (strcmp(tags.cover, "folder") != 0) {
        song->info.iHasArtwork = strcmp(tags.cover, "own") == 0;
    }
}

/* 1 with the path of the song's own picture, -1 when its cover was deleted, else 0. */
int pt_own_picture(const char *songPath, char *picture)
{
    char dir[PATH_LEN];
    Tags tags;
    const char *file = split_path(songPath, dir);
    if (!read_tags(dir, file, &tags) || strcmp(tags.cover, "folder") == 0) {
        return 0;
    }
    picture_path(dir, file, picture);
    return strcmp(tags.cover, "own") == 0 ? 1 : -1;
}

/*
 * Keeps the name, artist, album, genre and rating of info for the song with its id, and adds the
 * picture in the buffer or deletes the song's cover as the action says.
 */
API uint32_t IOSDeviceModifySong(void *handle, uint64_t playlistId, const MEDIASONG *info, uint32_t pictureAction,
    const uint8_t *buffer, uint32_t length)
{
    char path[PATH_LEN], dir[PATH_LEN], picture[PATH_LEN];
    Tags tags;
    uint32_t result = PT_ERR_NOT_FOUND;
    (void)playlistId;
    pt_lock();
    Library *lib = pt_library(handle);
    Song *song = pt_find_song(lib, info->dbID);
    if (song) {
        snprintf(path, sizeof path, "%s", song->path);
        const char *file = split_path(path, dir);
        if (!read_tags(dir, file, &tags)) {
            snprintf(tags.cover, sizeof tags.cover, "folder");
        }
        to_field(info->strName, tags.name);
        to_field(info->strSinger, tags.artist);
        to_field(info->strAlbum, tags.album);
        to_field(info->strStyle, tags.genre);
        tags.rating = info->iRating;
        picture_path(dir, file, picture);
        result = PT_OK;
        if (pictureAction == PICTURE_ADD) {
            FILE *f = fopen(picture, "wb");
            result = f && fwrite(buffer, 1, length, f) == length ? PT_OK : PT_ERR_FAIL;
            if (f) {
                fclose(f);
            }
            snprintf(tags.cover, sizeof tags.cover, "own");
        } else if (pictureAction == PICTURE_DELETE) {
            remove(picture);
            snprintf(tags.cover, sizeof tags.cover, "none");
        }
        if (result == PT_OK) {
            result = write_tags(dir, file, &tags);
        }
        if (result == PT_OK) {
            pt_song_from_file(path, lib->dir, song);
        }
    }
    pt_unlock();
    return result;
}
