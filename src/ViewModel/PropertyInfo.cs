/*
 * Holds one song's displayed properties, filled either from a music data model or from a MEDIASONG
 * and written back to a model by UpdateModel. FileType is the uppercased text after the last dot
 * of the file path. DisplayRating is the stored rating divided by 100, and Rating scales it back
 * up. Filling from a MEDIASONG turns off both edit flags, while filling from a model allows file
 * editing only for MP3 or M4A files.
 */
using System;
using System.IO;

using DrateVan.PhonTunes.PInvoke;


namespace DrateVan.PhonTunes.ViewModel
{
    public class FileSelector
    {
        public string DisplaySelector { get; set; }
        public string Type { get; set; }
    }

    public class PropertyInfo : Common.BindableBase
    {
        private float _displayRating = 0.0f;

        public string Name { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public string File { get; set; }
        public string FileType { get; set; }
        public float DisplayRating
        {
            get { return _displayRating; }
            set { SetProperty(ref _displayRating, value, "DisplayRating"); }
        }

        public float Rating
        {
            get { return _displayRating * 100; }
        }

        private bool _bCanEditFile = false;
        /// <summary>
        /// The setter ignores assigned values, so only the two copy methods change this flag.
        /// </summary>
        public virtual bool IsCanEdit 
        { 
            get { return _bCanEditFile; }
            set { } 
        }

        private bool _bUIEdit = true;
        public virtual bool IsUIEdit
        {
            get { return _bUIEdit; }
            set { }
        }

        public void CopyModel(DataModel.MusicDataModel model)
        {
            Name = model.Name;
            Artist = model.Artist;
            Genre = model.Genre;
            // An empty genre becomes "None", and UpdateModel then writes "None" back to the model.
            if (Genre.Length == 0) Genre = "None";
            Album = model.Album;
            File = model.File;
            FileType = File.ToUpper();
            // If there is no dot, index is -1 and Substring(0) keeps the whole uppercased path;
            // "a/b.mp3" gives "MP3".
            int index = FileType.LastIndexOf('.');
            FileType = FileType.Substring(index + 1);
            DisplayRating = model.DisplayRating;

            _bCanEditFile = FileType == "MP3" || FileType == "M4A";
        }

        public void CopySongData(MEDIASONG song)
        {
            Name = song.strName;
            Artist = song.strSinger;
            Genre = song.strStyle;
            if (Genre.Length == 0) Genre = "None";
            Album = song.strAlbum;
            File = song.strFile;
            FileType = File.ToUpper();
            int index = FileType.LastIndexOf('.');
            FileType = FileType.Substring(index + 1);
            // An iRating of 80 gives 0.8, so Rating returns 80.
            DisplayRating = (float)song.iRating / 100;

            _bUIEdit = false;
            _bCanEditFile = false;
        }

        public void UpdateModel(DataModel.MusicDataModel model)
        {
            model.Name = Name;
            model.Artist = Artist;
            model.Album = Album;
            model.Genre = Genre;
            model.DisplayRating = DisplayRating;
            // The byte cast truncates the scaled value, so 0.8 is stored as 80.
            model.Rating = (byte)Rating;
        }
    }
}
