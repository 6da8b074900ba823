/*
 * Stand-in for the Rating control of the WPF Toolkit (assembly
 * System.Windows.Controls.Input.Toolkit), which no package registry serves here. It is compiled
 * into the program and has only what EditMusicInfoWindow.xaml sets: ItemCount and a two-way
 * Value from 0 to 1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrateVan.PhonTunes.Toolkit
{
    /// <summary>
    /// A row of ItemCount stars. Value (0 to 1) fills that share of them; clicking the n-th star
    /// sets Value to n / ItemCount.
    /// </summary>
    public class Rating : StackPanel
    {
        public static readonly DependencyProperty ItemCountProperty = DependencyProperty.Register("ItemCount", typeof(int), typeof(Rating),
            new PropertyMetadata(5, OnStarsChanged));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(Rating),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnStarsChanged));

        public Rating()
        {
            Orientation = Orientation.Horizontal;
            ShowStars();
        }

        public int ItemCount
        {
            get { return (int)GetValue(ItemCountProperty); }
            set { SetValue(ItemCountProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnStarsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Rating)d).ShowStars();
        }

        private void ShowStars()
        {
            Children.Clear();
            int filled = (int)System.Math.Round(Value * ItemCount);
            for (int i = 1; i <= ItemCount; i++)
            {
                int rank = i;
                TextBlock star = new TextBlock { Text = i <= filled ? "\u2605" : "\u2606", FontSize = 16, Cursor = Cursors.Hand };
                star.MouseLeftButtonDown += (s, e) =>
                {
                    // Handled, so a window that drags on a click does not take it.
                    Value = (double)rank / ItemCount;
                    e.Handled = true;
                };
                Children.Add(star);
            }
        }
    }
}
