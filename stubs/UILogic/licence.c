/*
 * Stand-in for the maker's UILogic.dll (see uilogic.h): the licence and the trial counters.
 *
 * The licence side always refuses: this copy is never registered and no key is accepted. This
 * copy is version 1.0, build 1.
 *
 * The trial counters count for real and are kept in Computer/Trial.txt under the device root.
 * Counter type 1 is transfers, type 3 the first action of the day. The limits:
 *   batchin  20  songs a trial copy may move in batch transfers, in all
 *   onetime   5  songs in one transfer once the batch allowance is used up
 *   dayin     3  transfers into the computer or a phone a day
 *   dayout    3  exports a day
 * and type 3 allows two first actions a day: the start uses one and the day's first transfer
 * the other. The daily counts start again each day.
 */
#define _GNU_SOURCE
#include "uilogic.h"

#include <stdio.h>
#include <string.h>
#include <time.h>

#define BATCH_LIMIT 20
#define ONE_TIME_LIMIT 5
#define DAY_IN_LIMIT 3
#define DAY_OUT_LIMIT 3
#define TYPES 4

typedef struct {
    char day[16];
    uint32_t runs;
    uint32_t batchUsed[TYPES];
    uint32_t todayUsed[TYPES];
} Trial;

static int runCounted;

static void today(char *day)
{
    time_t now = time(NULL);
    strftime(day, 16, "%Y-%m-%d", localtime(&now));
}

/* The counters as saved; the daily ones are zero when they were saved on another day. */
static void load_trial(Trial *trial)
{
    char path[PATH_LEN], day[16];
    memset(trial, 0, sizeof *trial);
    pt_computer_file("Trial.txt", path);
    FILE *f = fopen(path, "r");
    if (f) {
        if (fscanf(f, "%15s %u", trial->day, &trial->runs) == 2) {
            for (int i = 0; i < TYPES; i++) {
                if (fscanf(f, "%u %u", &trial->batchUsed[i], &trial->todayUsed[i]) != 2) {
                    break;
                }
            }
        }
        fclose(f);
    }
    today(day);
    if (strcmp(day, trial->day) != 0) {
        snprintf(trial->day, sizeof trial->day, "%s", day);
        trial->runs = 0;
        memset(trial->todayUsed, 0, sizeof trial->todayUsed);
    }
}

static void save_trial(const Trial *trial)
{
    char path[PATH_LEN];
    pt_computer_file("Trial.txt", path);
    FILE *f = fopen(path, "w");
    if (f) {
        fprintf(f, "%s %u\n", trial->day, trial->runs);
        for (int i = 0; i < TYPES; i++) {
            fprintf(f, "%u %u\n", trial->batchUsed[i], trial->todayUsed[i]);
        }
        fclose(f);
    }
}

static uint32_t day_limit(int type)
{
    return type == 3 ? 2 : type == 1 ? DAY_IN_LIMIT : 0;
}

static uint32_t left(uint32_t limit, uint32_t used)
{
    return used < limit ? limit - used : 0;
}

/* What is left never goes below zero. */
static void use(uint32_t *used, int32_t count, uint32_t limit)
{
    if (count > 0) {
        *used += (uint32_t)count;
        if (*used > limit) {
            *used = limit;
        }
    }
}

API uint32_t RegistIsRegist(void)
{
    return PT_ERR_FAIL;
}

API uint32_t RegistAddKeys(const wchar16 *key)
{
    (void)key;
    return PT_ERR_FAIL;
}

/* The runs of today before this one; the first call of a run counts the run. */
API uint32_t TrailGetRunTimesOfDay(void)
{
    Trial trial;
    pt_lock();
    load_trial(&trial);
    uint32_t runs = trial.runs;
    if (!runCounted) {
        runCounted = 1;
        trial.runs++;
        save_trial(&trial);
        runs = trial.runs - 1;
    }
    pt_unlock();
    return runs;
}

API uint32_t TrailBatchLeftTimes(int32_t type)
{
    Trial trial;
    if (type != 1) {
        return 0;
    }
    pt_lock();
    load_trial(&trial);
    pt_unlock();
    return left(BATCH_LIMIT, trial.batchUsed[type]);
}

API void TrailBatchSubTimes(int32_t type, int32_t count)
{
    Trial trial;
    if (type != 1) {
        return;
    }
    pt_lock();
    load_trial(&trial);
    use(&trial.batchUsed[type], count, BATCH_LIMIT);
    save_trial(&trial);
    pt_unlock();
}

API uint32_t TrailTodayLeftTimes(int32_t type)
{
    Trial trial;
    if (type < 0 || type >= TYPES) {
        return 0;
    }
    pt_lock();
    load_trial(&trial);
    pt_unlock();
    return left(day_limit(type), trial.todayUsed[type]);
}

API void TrailSubTodayLeftTimes(int32_t type, int32_t count)
{
    Trial trial;
    if (type < 0 || type >= TYPES) {
        return;
    }
    pt_lock();
    load_trial(&trial);
    use(&trial.todayUsed[type], count, day_limit(type));
    save_trial(&trial);
    pt_unlock();
}

API uint32_t TrailGetMaxLimit(const wchar16 *wideName)
{
    char name[32];
    pt_to_utf8(wideName, name, sizeof name);
    return strcmp(name, "batchin") == 0 ? BATCH_LIMIT
        : strcmp(name, "onetime") == 0 ? ONE_TIME_LIMIT
        : strcmp(name, "dayin") == 0 ? DAY_IN_LIMIT
        : strcmp(name, "dayout") == 0 ? DAY_OUT_LIMIT : 0;
}

API uint32_t PhoneTunesGetCurrenVerison(PHONTUNESVERINFO *info)
{
    memset(info, 0, sizeof *info);
    info->iMajor = 1;
    info->iMinor = 0;
    pt_to_utf16("1.0", info->wzVersion, 32);
    pt_to_utf16("1", info->wzBuild, 32);
    return PT_OK;
}
