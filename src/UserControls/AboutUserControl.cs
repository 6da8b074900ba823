using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
  /// <summary>
  /// Interaction logic for AboutUserControl.xaml
  /// </summary>
  [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
  public class AboutUserControl : UserControl
  {
    private bool _contentLoaded;

    public AboutUserControl()
    {
    }

    private void actionButton_Click(object sender, RoutedEventArgs e)
    {
      (this.Parent as Window).Close();
    }

    private void closeButton_Click(object sender, RoutedEventArgs e)
    {
      (this.Parent as Window).Close();
    }

    private void navigationHyperLink_Click(object sender, RoutedEventArgs e)
    {
    }

    [DebuggerNonUserCode]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      Application.LoadComponent(this, new Uri("/PhonTunes;component/usercontrols/aboutusercontrol.xaml", UriKind.Relative));
    }
  }
}
