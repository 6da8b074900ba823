/*
 * Holds an item's identifier and display name, plus two flags saying whether the item can be
 * expanded and whether it is expanded. Only the two flags raise PropertyChanged, so bound views
 * update when either one changes; Id and Name are plain auto-properties and send no notification.
 */
using System.ComponentModel;

namespace DrateVan.PhonTunes.DataModel
{
    public class TransferSourceDataModel : System.ComponentModel.INotifyPropertyChanged
    {
        public string Id { get; set; }

        public string Name { get; set; }

        private bool _canExpand = false;
        public bool CanExpand
        {
            get { return _canExpand; }
            set
            {
                // The equality guard means setting the same value again raises no event.
                if (this._canExpand != value)
                {
                    this._canExpand = value;
                    NotifyPropertyChanged("CanExpand");
                }
            }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                }
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The string passed in must match the property name exactly, or bindings to that property
        /// will not refresh.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
