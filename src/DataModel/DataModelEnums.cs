/*
 * Device and playlist kinds; DeviceModelType uses -2 for no device and -1 for unknown.
 */
namespace DrateVan.PhonTunes.DataModel
{
    public enum DeviceModelType
    {
        NoDevice = -2,
        Unknown = -1,
        iPhone = 0,
        iPad = 1,
        iPod = 2,
        Android = 3
    }

    public enum PlayListType
    {
        User,
        Smart,
        Unclassfied
    }
}
