/*
 * Stand-in for the maker's UILogic.dll (see uilogic.h): the update check, the web links, the
 * iTunes check and the error log.
 *
 * The update server's answer is the setting PHONTUNES_LATEST_VERSION: with no setting there is
 * no newer version; "<major>.<minor>" above this copy's version is a newer one; anything
 * else is an answer that can't be read, reported as a failed check. Links are the setting
 * PHONTUNES_LINK_BASE followed by "/" and the link's name; with no setting there are none.
 * iTunes is installed when the computer's iTunes folder exists.
 */
#define _GNU_SOURCE
#include "uilogic.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define CURRENT_MAJOR 1u
#define CURRENT_MINOR 0u

static void link_url(const char *name, char *url, size_t length)
{
    const char *base = getenv("PHONTUNES_LINK_BASE");
    url[0] = 0;
    if (base && *base) {
        snprintf(url, length, "%s/%s", base, name);
    }
}

API uint32_t PhoneTunesHasUpdate(PHONTUNESVERINFO *info)
{
    char url[PATH_LEN];
    unsigned major, minor;
    int end = 0;
    const char *latest = getenv("PHONTUNES_LATEST_VERSION");
    memset(info, 0, sizeof *info);
    if (!latest || !*latest) {
        return PT_OK;
    }
    if (sscanf(latest, "%u.%u%n", &major, &minor, &end) != 2 || latest[end] != 0) {
        return PT_ERR_FAIL;
    }
    info->iMajor = major;
    info->iMinor = minor;
    info->iHaveNew = major > CURRENT_MAJOR || (major == CURRENT_MAJOR && minor > CURRENT_MINOR);
    pt_to_utf16(latest, info->wzVersion, 32);
    link_url("download", url, sizeof url);
    pt_to_utf16(url, info->wzUpdateUrl, 260);
    return PT_OK;
}

API uint32_t LinkGetUrl(const wchar16 *wideName, wchar16 *url, int32_t length)
{
    char name[NAME_LEN], text[PATH_LEN];
    pt_to_utf8(wideName, name, sizeof name);
    link_url(name, text, sizeof text);
    pt_to_utf16(text, url, (size_t)length);
    return text[0] ? PT_OK : PT_ERR_NOT_FOUND;
}

/* 0 when iTunes is installed. */
API uint32_t AppGetItunesState(void)
{
    char path[PATH_LEN];
    pt_computer_file("iTunes", path);
    return pt_is_dir(path) ? PT_OK : PT_ERR_NOT_FOUND;
}

/* Nonzero until the user asked not to be reminded. */
API uint32_t IsNeedCheckiTunes(void)
{
    char path[PATH_LEN];
    pt_computer_file("NoiTunesCheck", path);
    FILE *f = fopen(path, "r");
    if (f) {
        fclose(f);
    }
    return f ? 0 : 1;
}

API uint32_t SetNoiTunesCheck(void)
{
    char path[PATH_LEN];
    pt_computer_file("NoiTunesCheck", path);
    FILE *f = fopen(path, "w");
    if (f) {
        fclose(f);
    }
    return f ? PT_OK : PT_ERR_FAIL;
}

/* The log is not kept. */
API void LogError(const wchar16 *description)
{
    (void)description;
}

API void logRemoveMusic(void *device, uint32_t files, uint32_t result, uint32_t deleteFile)
{
    (void)device, (void)files, (void)result, (void)deleteFile;
}
