namespace DrateVan.PhonTunes.LocalLibMgr
{
    /// <summary>
    /// Kind of a synced music folder: the system's own music folder can't be removed; the user's
    /// folders can.
    /// </summary>
    public enum LocalLibPathTyp
    {
        eLocalLibPathOS = 0,
        eLocalLibPathLocol = 1
    }
}
