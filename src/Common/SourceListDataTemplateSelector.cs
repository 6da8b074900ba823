using System.Windows.Controls;
using System.Windows;
using DrateVan.PhonTunes.DataModel;

namespace DrateVan.PhonTunes.Common {
    /// <summary>
    /// Playlist sources get the hierarchical template so they can expand to their children;
    /// everything else uses the flat template.
    /// </summary>
    public class SourceListDataTemplateSelector : DataTemplateSelector {
        public DataTemplate NormalTemplate { get; set; }
        public HierarchicalDataTemplate SourceTemplate { get; set; }

        public override DataTemplate SelectTemplate( object item , DependencyObject container ) {

            // The test is by runtime type, so subclasses of PlayListSourceDataModel also get the
            // source template.
            if( item is PlayListSourceDataModel ) {
                return SourceTemplate;
            } else {
                return NormalTemplate;
            }
        }

    }

    /// <summary>
    /// 出错类型
    /// </summary>
    public enum PhonTunesCommonErrorType : byte {
        /// <summary>
        /// 成功
        /// </summary>
        Succeed,
        /// <summary>
        /// 读取设备失败
        /// </summary>
        ErrorLoadDevice,
        /// <summary>
        /// 读取资讯库失败
        /// </summary>
        ErrorLoadLibrary,
        /// <summary>
        /// 读取歌曲失败
        /// </summary>
        ErrorLoadMusic,
        /// <summary>
        /// 读取播放列表失败
        /// </summary>
        ErrorLoadPlaylist,
        /// <summary>
        /// 错误连接
        /// </summary>
        ErrorConnection,
        /// <summary>
        /// A native call failed.
        /// </summary>
        PTE_Common
    }

    /// <summary>
    /// Filter视图的类型
    /// </summary>
    public enum FilterViewType
    {
        /// <summary>
        /// None means no filter view is applied.
        /// </summary>
        None,
        ByArtists,
        ByAlbums
    }

}
