/*
 * Describes one selectable filter for a music library view, with its kind, image and filter text,
 * plus a display text and a selection flag whose changes go through SetProperty.
 */
using System;
using DrateVan.PhonTunes.Common;
using System.Windows.Media.Imaging;
using System.Windows;

namespace DrateVan.PhonTunes.Common
{
    public class LibraryMusicViewFilter : BindableBase
    {
        private Boolean _isSelected;
        public FilterViewType Type { get; set; }
        public BitmapImage FilterImage { get; set; }
        public String Filter { get; set; }
        public String DisplayFilterCondition
        {
            get
            {
                // An empty or null Filter shows as "Unknown"; a value such as "Rock" is shown
                // unchanged.
                return String.IsNullOrEmpty(this.Filter)? "Unknown":this.Filter.ToString();
            }
        }
        public Boolean IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The name is a literal string, so renaming IsSelected needs this argument changed
                // too.
                SetProperty(ref _isSelected, value, "IsSelected");
            }
        }
    }
}
