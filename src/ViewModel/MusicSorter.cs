/*
 * Non-generic comparer that orders MusicDataModel items by one chosen column, reversing the order
 * for a descending sort. Both the column and the direction are fixed at construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DrateVan.PhonTunes.DataModel;

namespace DrateVan.PhonTunes.ViewModel
{
    public class MusicSorter : IComparer
    {
        SortColumnType _sortType;
        System.ComponentModel.ListSortDirection _sortDirection;
        public int Compare(object x, object y)
        {
            // Both arguments are cast with as, so each is expected to be a MusicDataModel
            // instance.
            MusicDataModel m_x = x as MusicDataModel;
            MusicDataModel m_y = y as MusicDataModel;

            int retValue = 0;
            // Each column uses its own value type's CompareTo; any column not listed falls back to
            // the name.
            switch (_sortType)
            {
                case SortColumnType.Album:
                    retValue = m_x.Album.CompareTo(m_y.Album);
                    break;
                case SortColumnType.Artist:
                    retValue = m_x.Artist.CompareTo(m_y.Artist);
                    break;
                case SortColumnType.DisplayDuration:
                    retValue = m_x.DisplayDuration.CompareTo(m_y.DisplayDuration);
                    break;
                case SortColumnType.Genre:
                    retValue = m_x.Genre.CompareTo(m_y.Genre);  
                    break;
                case SortColumnType.Plays:
                    retValue = m_x.Plays.CompareTo(m_y.Plays);
                    break;
                case SortColumnType.Rating:
                    retValue = m_x.Rating.CompareTo(m_y.Rating);
                    break;
                case SortColumnType.Size:
                    retValue = m_x.Size.CompareTo(m_y.Size);
                    break;
                case SortColumnType.DateLastModified:
                    retValue = m_x.DateLastModified.CompareTo(m_y.DateLastModified);
                    break;
                default:
                    retValue = m_x.Name.CompareTo(m_y.Name);    // Name
                    break;
            }

            // Descending negates the result: sizes 100 and 200 compare as -1 ascending and 1
            // descending, and equal items stay at 0.
            if (_sortDirection == System.ComponentModel.ListSortDirection.Ascending)
            {
                return retValue;
            }
            return -retValue;
        }

        public MusicSorter(SortColumnType sortType, System.ComponentModel.ListSortDirection sortDirection)
        {
            _sortType = sortType;
            _sortDirection = sortDirection;
        }

    }
}
