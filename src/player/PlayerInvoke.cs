/*
 * Declares cdecl native entry points in PTPlayer.dll and UILogic.dll, plus the managed types that
 * carry song progress data to the UI. Each player function takes an IntPtr player handle as its
 * first argument, and PTPlayer_Init returns an IntPtr; callbacks reach managed code through the
 * two delegate types. PlayerProgressCB is laid out field by field for marshaling,
 * PlayerSongInfoItem wraps one for binding with playing, error and favorite flags, and
 * PlayerSongInfo is the observable list of these items. Songs are identified throughout by the
 * pair of library id and song id, both in the native calls and in every PlayerSongInfo lookup.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using DrateVan.PhonTunes.Common;

namespace DrateVan.PhonTunes.player
{
    /// <summary>
    /// Holds only static extern declarations and one helper; it keeps no state of its own.
    /// </summary>
    class PlayerInvoke
    {
        /// <summary>
        /// A delegate passed to PTPlayer_Init or PTPlayer_Set_CB must stay referenced from managed
        /// code for as long as native code may call it, because the marshaled function pointer does
        /// not keep the delegate alive.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void PTPlayerCallback(IntPtr pContext, int iType, IntPtr pPars);

        /// <summary>
        /// pCtx is an opaque pointer handed to native code together with the callback; nothing here
        /// reads it.
        /// </summary>
        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PTPlayer_Init(PTPlayerCallback pfnCB, IntPtr pCtx);

        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_Set_CB(IntPtr pPlayer, PTPlayerCallback pfnCB, IntPtr pCtx);

        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern void PTPlayer_uninit(IntPtr pPlayer);


        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_pause(IntPtr pPlayer);

        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_play(IntPtr pPlayer);

        /// <summary>
        /// bool parameters use the default four-byte BOOL marshaling, so the native side receives
        /// an int-sized flag.
        /// </summary>
        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_next_song(IntPtr pPlayer, bool bNext);

        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_prev_song(IntPtr pPlayer);


        /// <summary>
        /// PlayerStyle crosses as its underlying integer; the getter takes it by ref so native code
        /// can write the current value back.
        /// </summary>
        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_set_play_type(IntPtr pPlayer, PlayerStyle style);

        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_get_play_type(IntPtr pPlayer, ref PlayerStyle style);

        /// <summary>
        /// Returns a UInt32 status, while PTPlayer_current_volume returns the level itself as an
        /// int.
        /// </summary>
        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_set_volume(IntPtr pPlayer, int iPer);

        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern int PTPlayer_current_volume(IntPtr pPlayer);

        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_set_position(IntPtr pPlayer, double dCurPos);

        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_enum_songs(IntPtr pPlayer);

        /// <summary>
        /// Songs are addressed by a UInt32 library id and a UInt64 song id, the same pair
        /// PlayerSongInfo matches on.
        /// </summary>
        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_play_song(IntPtr pPlayer, UInt32 iLibID, UInt64 iSongID);

        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_remove_song(IntPtr pPlayer, UInt32 iLibID, UInt64 iSongID);

        /// <summary>
        /// Takes a pointer to an already marshaled unmanaged block instead of a managed object, so
        /// the caller prepares that memory before the call.
        /// </summary>
        [DllImport("PTPlayer.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PTPlayer_add_song(IntPtr pPlayer, UInt32 iLibID, IntPtr mediaSongInfoPtr);


        /**************************************[UILogic]*********************************************/
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FavoriteDBNotify(IntPtr pContext, uint iLibID, ulong iSongID, bool bAdded);
        /// <summary>
        /// Registration and removal take the same delegate and context pair, and the
        /// FavoriteDBNotify delegate is subject to the same lifetime rule as PTPlayerCallback.
        /// </summary>
        [DllImport("UILogic.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalLibRegistFavoriteChangeCB(FavoriteDBNotify pfn, IntPtr pCtx);
        [DllImport("UILogic.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalLibRemoveFavoriteChangeCB(FavoriteDBNotify pfn, IntPtr pCtx);

        /// <summary>
        /// The ulong array is marshaled as a pointer to its first element; count tells native code
        /// how many ids to read, so it should match idList.Length.
        /// </summary>
        [DllImport("UILogic.dll",
           CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
           CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalFavoriteDelete(uint libraryType, ulong[] idList, uint count);

        [DllImport("UILogic.dll",
           CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
           CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalFavoriteAdd(uint libraryType, ulong[] idList, uint count);

        /// <summary>
        /// Results come back through the two ref parameters, and the return value is a status code.
        /// </summary>
        [DllImport("UILogic.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalLibGetFarvoriteSongInfo(uint libraryType, ulong iSongID, ref uint iRefLib, ref ulong iRefDbID);

        [DllImport("UILogic.dll",
            CharSet = CharSet.None, BestFitMapping = false, ThrowOnUnmappableChar = false,
            CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalLibIsFavoriteSong(uint iLibID, ulong iSongID);

        /// <summary>
        /// Only a status of 0 means the song is a favorite; any other value, error codes included,
        /// yields false, so 0 gives true and 1 gives false.
        /// </summary>
        public static bool IsSongInFavorite(uint iLibID, ulong iSongID)
        {
            uint iRes = LocalLibIsFavoriteSong(iLibID, iSongID);
            return iRes == 0;
        }
    }


    /// <summary>
    /// PlayerProgressCB
    /// </summary>

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public class PlayerProgressCB
    {
        /// <summary>
        /// Sequential layout with Pack = 1 leaves no padding, and Unicode ByValTStr sizes count
        /// characters; that makes 8 + 4 + 8 + 200 + 520 + 8 + 8 + 4 = 760 bytes, and longer strings
        /// are truncated to fit with a terminator.
        /// </summary>
        public UInt64 id;

        public UInt32 iLibID;

        public UInt64 iLibDBID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string strName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string strFileName;
        /// <summary>
        /// PlayerSongInfoItem formats this value as minutes and seconds, so it is treated as a
        /// count of seconds.
        /// </summary>
        public UInt64 dbAllTime;
        public UInt64 dbCurTime;

        /// <summary>
        /// SetFileErr overwrites this value on the stored copy of the entry.
        /// </summary>
        public uint iErr;
    }

    // UI

    public class PlayerSongInfoItem : BindableBase
    {
        private bool _isPlaying = false;
        private bool _bErr = false;
        private bool _isFavorite = false;    

        /// <summary>
        /// Set once by the constructor; the StrTime setter raises no change notification, unlike
        /// IsPlaying, Err and IsFavorite.
        /// </summary>
        private string _strTime;

        /// <summary>
        /// The parameterless constructor leaves this null, so Name and every PlayerSongInfo lookup
        /// need it assigned first.
        /// </summary>
        public PlayerProgressCB _cbInfo;
        public string Name
        {
            get { return this._cbInfo.strName; }
            set { this._cbInfo.strName = value; }
        }
        public string StrTime
        {
            get { return this._strTime; }
            set { this._strTime = value; }
        }
        public bool IsPlaying
        {
           get { return this._isPlaying; }
           set
           {
               SetProperty(ref _isPlaying, value, "IsPlaying");
           }
        }
        public bool Err
        {
            get { return this._bErr; }
            set
            {
                SetProperty(ref _bErr, value, "Err");
            }
        }

        public bool IsFavorite
        {
            get {return this._isFavorite;}
            set
            {
                SetProperty(ref _isFavorite, value, "IsFavorite");
            }
        }

        public PlayerSongInfoItem() { }
        /// <summary>
        /// The duration is truncated to int and split into minutes and two-digit seconds with no
        /// hour field, so 245 gives "04:05" and 3725 gives "62:05".
        /// </summary>
        public PlayerSongInfoItem(PlayerProgressCB cbInfo)
        {
            this._cbInfo = cbInfo;

            int iT = (int)cbInfo.dbAllTime;

            this._strTime = String.Format("{0:D2}:{1:D2}", iT/60, iT%60);
        }
    }
    /// <summary>
    /// Each lookup matches items on the pair iLibID and iLibDBID taken from their _cbInfo.
    /// </summary>
    public class PlayerSongInfo : ObservableCollection<PlayerSongInfoItem>
    {
        public PlayerSongInfo()
        {
        }
        /// <summary>
        /// Returns the first matching item, or null when none matches.
        /// </summary>
        public PlayerSongInfoItem GetSong(uint iLibID, ulong iDBID)
        {
            PlayerSongInfoItem info = null;

            for (int i = 0; i < this.Count; i++)
            {
                if (this.Items[i]._cbInfo.iLibID == iLibID
                    && this.Items[i]._cbInfo.iLibDBID == iDBID)
                {
                    info = this.Items[i];
                    break;
                }
            }
            return info;
        }
        /// <summary>
        /// Marks every matching item as playing and clears all others; the check skips the setter
        /// for items that already are not playing, and with no match every item ends up not
        /// playing.
        /// </summary>
        public void Playing(uint iLibID, ulong iDBID)
        {
            foreach (var item in this)
            {
                if (item._cbInfo.iLibID == iLibID
                    && item._cbInfo.iLibDBID == iDBID )
                {
                    item.IsPlaying = true;
                }
                else
                {
                    if(item.IsPlaying)
                        item.IsPlaying = false;
                }
            }
        }

        /// <summary>
        /// Updates every item with the pair, duplicates included; when nothing matches, nothing
        /// changes.
        /// </summary>
        public void FavoriteSong(uint iLibID, ulong iDBID, bool bFavorite)
        {
            foreach (var item in this)
            {
                if (item._cbInfo.iLibID == iLibID
                    && item._cbInfo.iLibDBID == iDBID)
                {
                    item.IsFavorite = bFavorite;
                }
            }

        }

        /// <summary>
        /// Goes through GetSong, so only the first match is updated, unlike Playing and
        /// FavoriteSong, which update every duplicate.
        /// </summary>
        public void SetFileErr(uint iLibID, ulong iDBID, uint iErr, bool bFail)
        {
            PlayerSongInfoItem item = GetSong(iLibID, iDBID);
            if (item != null)
            {
                item._cbInfo.iErr = iErr;
                item.Err = bFail;
            }
        }
        /// <summary>
        /// An unknown song reports false, the same result as a song without an error.
        /// </summary>
        public bool IsFileErr(uint iLibID, ulong iDBID)
        {
            bool bFail = false;
            PlayerSongInfoItem _item = GetSong(iLibID, iDBID);
            if (_item != null)
            {
                bFail = _item.Err;
            }
            return bFail;
        }
        /// <summary>
        /// Removes only the first match; the break is needed because RemoveAt shifts later items
        /// down, which would make the loop index skip one.
        /// </summary>
        public void RemoveSong(uint iLibID, ulong iDBID)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this.Items[i]._cbInfo.iLibID == iLibID
                    && this.Items[i]._cbInfo.iLibDBID == iDBID)
                {
                    this.RemoveAt(i);
                    break;
                }
            }
        }
    }
}
