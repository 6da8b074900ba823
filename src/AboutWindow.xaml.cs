/*
 * Shows the about dialog. The constructor asks the native layer for the program version through an
 * unmanaged buffer, formats the first text line with the major and minor numbers, and lets the
 * user drag the window by pressing anywhere on it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.UIControls;

namespace DrateVan.PhonTunes
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            PHONTUNESVERINFO version = new PHONTUNESVERINFO();
            // The native call writes into unmanaged memory, so the struct is copied into a
            // global-heap buffer sized to its marshaled layout, filled by the call, and then
            // copied back into the same object.
            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(version));
            Marshal.StructureToPtr(version, pointer, true);
            UILogicFunctionsMapping.PhoneTunesGetCurrenVerison(pointer);
            Marshal.PtrToStructure(pointer, version);
            string line1 = App.GetResourceForKey("About_Line1");
            txtL1.Text = string.Format(line1, version.iMajor, version.iMinor);

            // The buffer is freed only after PtrToStructure has copied its contents out.
            Marshal.FreeHGlobal(pointer);
            // DragMove is called only while the left button is held down.
            this.MouseLeftButtonDown += (s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            };
        }

        /// <summary>
        /// The OK and close buttons both just close the window.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
