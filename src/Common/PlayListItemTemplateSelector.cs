/*
 * Picks the data template for each playlist entry from its ListType. The three templates are
 * supplied through settable properties. Items that are not PlayListDataModel, or that have a
 * ListType outside the three handled ones, fall through to the base DataTemplateSelector.
 */
using System.Windows;
using System.Windows.Controls;

using DrateVan.PhonTunes.DataModel;

namespace DrateVan.PhonTunes.Common
{
    public class PlayListItemTemplateSelector : DataTemplateSelector
    {

        /// <summary>
        /// Any template left unset is null. A playlist of that type then gets no template from this
        /// selector.
        /// </summary>
        public DataTemplate SmartPlayListDataTemplate
        {
            get;
            set;
        }

        public DataTemplate UncategorizedPlayListDataTemplate
        {
            get;
            set;
        }

        public DataTemplate UserPlayListDataTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(
            object item,
            DependencyObject container)
        {
            PlayListDataModel playListItem = item as PlayListDataModel;
            if (playListItem != null)
            {
                if (playListItem.ListType == PlayListType.Unclassfied)
                {
                    return UncategorizedPlayListDataTemplate;
                }
                else if (playListItem.ListType == PlayListType.Smart)
                {
                    return SmartPlayListDataTemplate;
                }
                else if (playListItem.ListType == PlayListType.User)
                {
                    return UserPlayListDataTemplate;
                }
            }
            // Reached for non-playlist items, for null items, and for list types matching none of
            // the three branches.
            return base.SelectTemplate(item, container);
        }


    }
}
