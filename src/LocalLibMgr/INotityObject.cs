/*
 * Extends INotifyPropertyChanged with a method that reports a named property's change for a
 * sender.
 */
using System.ComponentModel;

namespace DrateVan.PhonTunes.LocalLibMgr
{
    public interface INotityObject : INotifyPropertyChanged
    {
        void UpdateProperty( object sender, string PropertyName );
    }
}
