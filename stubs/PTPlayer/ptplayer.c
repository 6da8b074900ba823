/*
 * Stand-in for the maker's PTPlayer.dll, which can't be had: the built-in player of PhonTunes.
 * It makes no sound. It keeps the play list, the current song, the play mode, the volume and
 * the position, checks that a song's file opens when the song starts, and reports each change
 * through the callback given to PTPlayer_Init with the codes of PlayerCBFun
 * (src/player/PlayerTypes.cs); pPars points to a PlayerProgressCB of the song concerned, all
 * zero when the list has run empty. Positions and times are in seconds. It has no clock: the
 * position moves only when it is set, and a song never ends by itself.
 *
 * The functions mirror the declarations in src/player/PlayerInvoke.cs. Calls on one player are
 * to come from one thread (the window's). Song paths are read with util.c of the UILogic
 * stand-in, built in beside this file.
 */
#include "../UILogic/uilogic.h"

#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* PlayerCBFun and PlayerStyle of the C# side. */
enum { CB_PLAYING = 1, CB_STOP = 2, CB_PAUSE = 3, CB_ADD_SONG = 4, CB_REMOVE_SONG = 5, CB_ERR = 6 };
enum { STYLE_LIST_CIRCLE = 1, STYLE_RAND = 2, STYLE_ORDER = 3, STYLE_SINGLE_CIRCLE = 4 };

#pragma pack(push, 1)
typedef struct {
    uint64_t id;
    uint32_t iLibID;
    uint64_t iLibDBID;
    wchar16 strName[100];
    wchar16 strFileName[260];
    uint64_t dbAllTime;
    uint64_t dbCurTime;
    uint32_t iErr;
} PlayerProgressCB;
#pragma pack(pop)

typedef void (*PlayerCallback)(void *context, int type, PlayerProgressCB *pars);

typedef struct {
    PlayerCallback callback;
    void *context;
    PlayerProgressCB *songs; /* the play list; id is the player's own number of the entry */
    int count;
    int current;             /* index in songs, -1 for none */
    int state;               /* CB_PLAYING, CB_PAUSE or CB_STOP */
    int style;
    int volume;              /* per cent */
    uint64_t position;       /* of the current song */
    uint64_t lastId;
} Player;

static void report(Player *player, int type, const PlayerProgressCB *song)
{
    PlayerProgressCB pars;
    memset(&pars, 0, sizeof pars);
    if (song) {
        pars = *song;
        if (player->current >= 0 && song == &player->songs[player->current]) {
            pars.dbCurTime = player->position;
        }
    }
    if (player->callback) {
        player->callback(player->context, type, &pars);
    }
}

static int find(Player *player, uint32_t libId, uint64_t songId)
{
    for (int i = 0; i < player->count; i++) {
        if (player->songs[i].iLibID == libId && player->songs[i].iLibDBID == songId) {
            return i;
        }
    }
    return -1;
}

/* Starts the song from its beginning; a file that does not open is reported and stops the player. */
static uint32_t start(Player *player, int index)
{
    char path[PATH_LEN];
    PlayerProgressCB *song = &player->songs[index];
    player->current = index;
    player->position = 0;
    pt_to_utf8(song->strFileName, path, sizeof path);
    FILE *f = fopen(path, "rb");
    if (!f) {
        song->iErr = (uint32_t)errno;
        player->state = CB_STOP;
        report(player, CB_ERR, song);
        report(player, CB_STOP, song);
        return PT_ERR_FAIL;
    }
    fclose(f);
    song->iErr = 0;
    player->state = CB_PLAYING;
    report(player, CB_PLAYING, song);
    return PT_OK;
}

/*
 * The song after (step 1) or before (step -1) the current one as the play mode says, or -1
 * when the mode ends there. A song that has ended (asked 0) plays again in single-loop mode;
 * one the user asks for moves on as in list-loop mode.
 */
static int neighbour(Player *player, int step, int asked)
{
    int n = player->count, i = player->current;
    if (n == 0) {
        return -1;
    }
    if (i < 0) {
        return 0;
    }
    switch (player->style) {
    case STYLE_RAND:
        return n > 1 ? (i + 1 + rand() % (n - 1)) % n : i;
    case STYLE_ORDER:
        return i + step >= n ? -1 : i + step < 0 ? 0 : i + step;
    case STYLE_SINGLE_CIRCLE:
        if (!asked) {
            return i;
        }
        /* fall through */
    default:
        return (i + step + n) % n;
    }
}

static uint32_t move_to(Player *player, int index)
{
    if (index < 0) {
        player->state = CB_STOP;
        player->position = 0;
        report(player, CB_STOP, player->current >= 0 ? &player->songs[player->current] : NULL);
        return PT_OK;
    }
    return start(player, index);
}

API Player *PTPlayer_Init(PlayerCallback callback, void *context)
{
    Player *player = calloc(1, sizeof *player);
    player->callback = callback;
    player->context = context;
    player->current = -1;
    player->state = CB_STOP;
    player->style = STYLE_LIST_CIRCLE;
    player->volume = 100;
    srand((unsigned)time(NULL));
    return player;
}

API void PTPlayer_uninit(Player *player)
{
    free(player->songs);
    free(player);
}

API uint32_t PTPlayer_pause(Player *player)
{
    if (player->state == CB_PLAYING) {
        player->state = CB_PAUSE;
        report(player, CB_PAUSE, &player->songs[player->current]);
    }
    return PT_OK;
}

/* Goes on after a pause; after a stop the current (or first) song starts again. */
API uint32_t PTPlayer_play(Player *player)
{
    if (player->count == 0) {
        return PT_ERR_NOT_FOUND;
    }
    if (player->state == CB_PAUSE) {
        player->state = CB_PLAYING;
        report(player, CB_PLAYING, &player->songs[player->current]);
        return PT_OK;
    }
    return player->state == CB_PLAYING ? PT_OK : start(player, player->current < 0 ? 0 : player->current);
}

API uint32_t PTPlayer_next_song(Player *player, int bNext)
{
    return move_to(player, neighbour(player, 1, bNext));
}

API uint32_t PTPlayer_prev_song(Player *player)
{
    return move_to(player, neighbour(player, -1, 1));
}

API uint32_t PTPlayer_set_play_type(Player *player, int style)
{
    if (style < STYLE_LIST_CIRCLE || style > STYLE_SINGLE_CIRCLE) {
        return PT_ERR_FAIL;
    }
    player->style = style;
    return PT_OK;
}

API uint32_t PTPlayer_set_volume(Player *player, int iPer)
{
    if (iPer < 0 || iPer > 100) {
        return PT_ERR_FAIL;
    }
    player->volume = iPer;
    return PT_OK;
}

API int PTPlayer_current_volume(Player *player)
{
    return player->volume;
}

API uint32_t PTPlayer_set_position(Player *player, double dCurPos)
{
    if (player->current < 0 || dCurPos < 0
        || (player->songs[player->current].dbAllTime > 0 && dCurPos > player->songs[player->current].dbAllTime)) {
        return PT_ERR_FAIL;
    }
    player->position = (uint64_t)dCurPos;
    report(player, player->state, &player->songs[player->current]);
    return PT_OK;
}

API uint32_t PTPlayer_play_song(Player *player, uint32_t iLibID, uint64_t iSongID)
{
    int index = find(player, iLibID, iSongID);
    return index < 0 ? PT_ERR_NOT_FOUND : start(player, index);
}

/* A song the list holds already is not added again. */
API uint32_t PTPlayer_add_song(Player *player, uint32_t iLibID, const MEDIASONG *song)
{
    if (find(player, iLibID, song->dbID) >= 0) {
        return PT_OK;
    }
    player->songs = realloc(player->songs, (player->count + 1) * sizeof *player->songs);
    PlayerProgressCB *entry = &player->songs[player->count++];
    memset(entry, 0, sizeof *entry);
    entry->id = ++player->lastId;
    entry->iLibID = iLibID;
    entry->iLibDBID = song->dbID;
    memcpy(entry->strName, song->strName, sizeof entry->strName);
    memcpy(entry->strFileName, song->strFile, sizeof entry->strFileName);
    entry->dbAllTime = song->iDuration;
    report(player, CB_ADD_SONG, entry);
    return PT_OK;
}

/* Removing the current song moves on to the one after it in the list (the first after the last). */
API uint32_t PTPlayer_remove_song(Player *player, uint32_t iLibID, uint64_t iSongID)
{
    int index = find(player, iLibID, iSongID);
    if (index < 0) {
        return PT_ERR_NOT_FOUND;
    }
    PlayerProgressCB removed = player->songs[index];
    memmove(&player->songs[index], &player->songs[index + 1], (player->count - index - 1) * sizeof removed);
    player->count--;
    int wasCurrent = index == player->current;
    if (index < player->current) {
        player->current--;
    }
    report(player, CB_REMOVE_SONG, &removed);
    if (!wasCurrent) {
        return PT_OK;
    }
    if (player->count == 0) {
        player->current = -1;
        player->state = CB_STOP;
        report(player, CB_STOP, NULL);
        return PT_OK;
    }
    if (player->state == CB_PLAYING) {
        start(player, index % player->count);
        return PT_OK;
    }
    player->current = index % player->count;
    player->position = 0;
    report(player, player->state, &player->songs[player->current]);
    return PT_OK;
}
