/*
 * Stand-in for the maker's UILogic.dll (see uilogic.h): the folders whose songs form the
 * computer's local folder library.
 *
 * The list is kept in Computer/Folders.txt, a line each: id, type, name and path, separated by
 * tabs. Until it is first changed it holds the computer's own music folder (Computer/Music), of
 * type 0, the system's folder. A folder's id is the hash of its path when it is added. Each
 * change reads the library's songs again.
 */
#define _GNU_SOURCE
#include "uilogic.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PATH_TYPE_OS 0

#pragma pack(push, 1)
typedef struct {
    uint64_t id;
    uint32_t iType;
    wchar16 strName[100];
    wchar16 strPath[260];
    uint32_t iSong;
    uint64_t iSpace;
} LocalLibPathItem;
#pragma pack(pop)

typedef struct {
    uint64_t id;
    uint32_t type;
    char name[NAME_LEN];
    char path[PATH_LEN];
} Folder;

/* The folders of the list; the caller frees them. */
static Folder *load_folders(int *count)
{
    char file[PATH_LEN], line[PATH_LEN + NAME_LEN + 64];
    Folder *folders = NULL;
    *count = 0;
    pt_computer_file("Folders.txt", file);
    FILE *f = fopen(file, "r");
    if (!f) {
        folders = calloc(1, sizeof *folders);
        pt_join(folders->path, pt_root(), "Computer/Music");
        snprintf(folders->name, sizeof folders->name, "Music");
        folders->id = pt_hash(folders->path);
        folders->type = PATH_TYPE_OS;
        *count = 1;
        return folders;
    }
    while (fgets(line, sizeof line, f)) {
        char *type = strchr(line, '\t');
        char *name = type ? strchr(type + 1, '\t') : NULL;
        char *path = name ? strchr(name + 1, '\t') : NULL;
        if (!path) {
            continue;
        }
        *name++ = 0;
        *path++ = 0;
        path[strcspn(path, "\r\n")] = 0;
        folders = realloc(folders, (*count + 1) * sizeof *folders);
        Folder *folder = &folders[(*count)++];
        folder->id = strtoull(line, NULL, 10);
        folder->type = (uint32_t)strtoul(type + 1, NULL, 10);
        snprintf(folder->name, sizeof folder->name, "%s", name);
        snprintf(folder->path, sizeof folder->path, "%s", path);
    }
    fclose(f);
    return folders;
}

/* The first folder of the list, where songs imported into the favourites go. */
void pt_first_local_folder(char *path)
{
    int count;
    Folder *folders = load_folders(&count);
    if (count > 0) {
        snprintf(path, PATH_LEN, "%s", folders[0].path);
    } else {
        pt_join(path, pt_root(), "Computer/Music");
    }
    free(folders);
}

/* Saves the list and reads the local folder library's songs again. */
static uint32_t save_folders(const Folder *folders, int count)
{
    char file[PATH_LEN];
    pt_computer_file("Folders.txt", file);
    FILE *f = fopen(file, "w");
    if (!f) {
        return PT_ERR_FAIL;
    }
    for (int i = 0; i < count; i++) {
        fprintf(f, "%llu\t%u\t%s\t%s\n", (unsigned long long)folders[i].id, folders[i].type, folders[i].name, folders[i].path);
    }
    fclose(f);
    for (int i = 0; pt_computer && i < pt_computer->libCount; i++) {
        if (pt_computer->libs[i]->type == LIB_LOCAL_FOLDER) {
            pt_scan_library(pt_computer->libs[i]);
        }
    }
    return PT_OK;
}

static Folder *find_folder(Folder *folders, int count, uint64_t id)
{
    for (int i = 0; i < count; i++) {
        if (folders[i].id == id) {
            return &folders[i];
        }
    }
    return NULL;
}

void pt_scan_local_folders(Library *lib, int *capacity)
{
    int count;
    Folder *folders = load_folders(&count);
    for (int i = 0; i < count; i++) {
        pt_scan_folder(lib, folders[i].path, folders[i].path, capacity);
    }
    free(folders);
}

/* The folder at the index, with the songs of the library in it and their size. */
API uint32_t LocalLibGetPath(uint32_t index, LocalLibPathItem *item)
{
    int count;
    uint32_t result = PT_ERR_NOT_FOUND;
    pt_lock();
    Folder *folders = load_folders(&count);
    if (index < (uint32_t)count) {
        Folder *folder = &folders[index];
        size_t length = strlen(folder->path);
        memset(item, 0, sizeof *item);
        item->id = folder->id;
        item->iType = folder->type;
        pt_to_utf16(folder->name, item->strName, 100);
        pt_to_utf16(folder->path, item->strPath, 260);
        for (int l = 0; pt_computer && l < pt_computer->libCount; l++) {
            Library *lib = pt_computer->libs[l];
            for (int s = 0; lib->type == LIB_LOCAL_FOLDER && s < lib->songCount; s++) {
                if (strncmp(lib->songs[s].path, folder->path, length) == 0 && lib->songs[s].path[length] == '/') {
                    item->iSong++;
                    item->iSpace += lib->songs[s].info.iFileSize;
                }
            }
        }
        result = PT_OK;
    }
    free(folders);
    pt_unlock();
    return result;
}

/* Adds the folder; its id is written back. A folder already in the list is not added again. */
API uint32_t LocalLibAddPathIn(LocalLibPathItem **item)
{
    int count;
    char path[PATH_LEN];
    uint32_t result = PT_ERR_NAME_EXISTS;
    pt_to_utf8((*item)->strPath, path, sizeof path);
    if (!pt_is_dir(path)) {
        return PT_ERR_NOT_FOUND;
    }
    pt_lock();
    Folder *folders = load_folders(&count);
    (*item)->id = pt_hash(path);
    if (!find_folder(folders, count, (*item)->id)) {
        folders = realloc(folders, (count + 1) * sizeof *folders);
        Folder *folder = &folders[count++];
        folder->id = (*item)->id;
        folder->type = (*item)->iType;
        pt_to_utf8((*item)->strName, folder->name, sizeof folder->name);
        snprintf(folder->path, sizeof folder->path, "%s", path);
        result = save_folders(folders, count);
    }
    free(folders);
    pt_unlock();
    return result;
}

API uint32_t LocalLibDeletePath(uint64_t id)
{
    int count;
    uint32_t result = PT_ERR_NOT_FOUND;
    pt_lock();
    Folder *folders = load_folders(&count);
    Folder *folder = find_folder(folders, count, id);
    if (folder) {
        memmove(folder, folder + 1, (size_t)(folders + count - folder - 1) * sizeof *folder);
        result = save_folders(folders, --count);
    }
    free(folders);
    pt_unlock();
    return result;
}

/* Changes the name, or the path, of the folder; it keeps its id. */
static uint32_t change_folder(uint64_t id, const wchar16 *name, const wchar16 *path)
{
    int count;
    uint32_t result = PT_ERR_NOT_FOUND;
    pt_lock();
    Folder *folders = load_folders(&count);
    Folder *folder = find_folder(folders, count, id);
    if (folder) {
        if (name) {
            pt_to_utf8(name, folder->name, sizeof folder->name);
        }
        if (path) {
            pt_to_utf8(path, folder->path, sizeof folder->path);
        }
        result = save_folders(folders, count);
    }
    free(folders);
    pt_unlock();
    return result;
}

API uint32_t LocalLibRenamePath(uint64_t id, const wchar16 *name)
{
    return change_folder(id, name, NULL);
}

API uint32_t LocalLibModifyPath(uint64_t id, const wchar16 *path)
{
    return change_folder(id, NULL, path);
}
