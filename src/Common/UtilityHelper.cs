using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DrateVan.PhonTunes.Common
{
    /// <summary>
    /// Helpers shared by the view models: sizes for display, genres, images and file names.
    /// </summary>
    public static class UtilityHelper
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Scales a byte count to the largest unit that keeps it at 1 or more, e.g. 1536 gives 1.5
        /// and "KB".
        /// </summary>
        public static double CalculateFileSizeAndUnit(ulong size, ref string unit)
        {
            double value = size;
            int unitIndex = 0;
            while (value >= 1024 && unitIndex < SizeUnits.Length - 1)
            {
                value /= 1024;
                unitIndex++;
            }
            unit = SizeUnits[unitIndex];
            return value;
        }

        public static string CalculateFileSize(ulong size)
        {
            string unit = string.Empty;
            double value = CalculateFileSizeAndUnit(size, ref unit);
            return string.Format("{0} {1}", value.ToString("N2"), unit);
        }

        /// <summary>
        /// Gives the grid's last column the width the other columns leave (never below zero).
        /// </summary>
        public static void ExtendGridViewLastColumn(ListView listView)
        {
            GridView gridView = listView.View as GridView;
            double width = (double)new LastColumnWidthConverter().Convert(listView, typeof(double), null, null);
            gridView.Columns[gridView.Columns.Count - 1].Width = Math.Max(width, 0);
        }

        /// <summary>
        /// The standard ID3 genres, keyed by their genre number.
        /// </summary>
        public static Dictionary<string, string> GetStandardGenreDictionary()
        {
            return TagLib.Genres.Audio.Select((name, index) => new { name, index })
                .ToDictionary(g => g.index.ToString(), g => g.name);
        }

        /// <summary>
        /// The genre number of a standard genre name, or an empty string for any other genre.
        /// </summary>
        public static string GetGenreKeyByValue(string genre)
        {
            byte index = TagLib.Genres.AudioToIndex(genre);
            return index == 255 ? string.Empty : index.ToString();
        }

        /// <summary>
        /// The image encoded as PNG for the extension ".png", and as JPEG for any other.
        /// </summary>
        public static byte[] GetImageData(BitmapImage image, string extension)
        {
            BitmapEncoder encoder = string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase)
                ? (BitmapEncoder)new PngBitmapEncoder() : new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The text with every character a file name can't hold left out.
        /// </summary>
        public static string GetValidFileName(string name)
        {
            if (name == null)
            {
                return string.Empty;
            }
            return new string(name.Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
        }

        /// <summary>
        /// The window that hosts the element, or null when it is in none.
        /// </summary>
        public static Window FindParentWindow(DependencyObject element)
        {
            return Window.GetWindow(element);
        }
    }
}
