/*
 * Reads an audio file's tag title through TagLib and turns it into a string usable as a file name,
 * returning an empty string if the file can't be read. It also defines a TagLib file abstraction
 * that hands out FileStreams opened on a given path.
 */
using System.IO;

namespace DrateVan.PhonTunes
{
    class ID3TagHelper
    {

        public static string GetMusicNameFromID3(string filePath)
        {
            try
            {
                // Any exception from TagLib, such as an unsupported or unreadable file, is caught
                // below and gives an empty string instead.
                TagLib.File f = TagLib.File.Create(filePath);
                if (null != f)
                {
                    return Common.UtilityHelper.GetValidFileName(f.Tag.Title);
                }
            }
            catch
            {
                return string.Empty;
            }
            return string.Empty;
        }

        public class MusicFileAbstraction : TagLib.File.IFileAbstraction
        {
            private string name;

            public MusicFileAbstraction(string file)
            {
                name = file;
            }

            public string Name
            {
                get { return name; }
            }

            public Stream ReadStream
            {
                // Each access opens a new FileStream on the same path, which TagLib hands back to
                // CloseStream when it is done.
                get { return new FileStream(Name, FileMode.Open); }
            }

            public Stream WriteStream
            {
                get { return new FileStream(Name, FileMode.Open); }
            }

            public void CloseStream(Stream stream)
            {
                stream.Close();
            }
        }
    }
}
