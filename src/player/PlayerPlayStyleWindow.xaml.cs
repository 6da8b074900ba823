/*
 * Popup window for choosing the player's play mode and volume. Each choice is reported to the
 * IPlayerStyleSelectImp given to the constructor. The window hides instead of closing when it
 * loses activation or after a mode is picked, so the same instance can be shown again. Volume
 * changes are forwarded as the slider moves.
 */
using System;
using System.Windows;
using DrateVan.PhonTunes.UIControls;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.player
{
    /// <summary>
    /// PlayerPlayStyleWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PlayerPlayStyleWindow : Window
    {
        private IPlayerStyleSelectImp _selectImp;
        public PlayerPlayStyleWindow(IPlayerStyleSelectImp imp)
        {
            InitializeComponent();
            _selectImp = imp;

        }

        /// <summary>
        /// Hiding on deactivation makes a click elsewhere dismiss the popup while keeping the
        /// instance.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            Hide();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
        /// <summary>
        /// Shared by all four mode buttons, which are told apart by the sender's Name. A name not
        /// listed keeps the list-circle default. The window hides before the callback runs.
        /// </summary>
        private void btnPlayShuffle_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            string name = b.Name;
            PlayerStyle newStyle = PlayerStyle.PlayTypeListCircle;
            switch (name)
            {
                case "btnPlayShuffle":
                    newStyle = PlayerStyle.PlayTypeRand;
                    break;
                case "btnPlayPlaylistCircle":
                    newStyle = PlayerStyle.PlayTypeListCircle;
                    break;
                case "btnPlaySingleCircle":
                    newStyle = PlayerStyle.PlayTypeSingleCircle;
                    break;
                case "btnPlaySequence":
                    newStyle = PlayerStyle.PlayTypeOrder;
                    break;
            }

            Hide();

            if (_selectImp != null)
            {
                _selectImp.WndPlayderStyleSelect(newStyle);
            }
        }

        /// <summary>
        /// Forwards each new slider value unchanged. Nothing is sent when the window was created
        /// with a null imp.
        /// </summary>
        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_selectImp != null)
            {
                _selectImp.WndAdjustVolume(e.NewValue);
            }
        }

    }

}
