using System.Windows;

namespace Priteza.PritezaViewer
{
    /// <summary>
    /// The main window: shows the current layout, borderless and maximized in full screen.
    /// </summary>
    public class ViewerWindow : Window
    {
        public ViewerWindow()
        {
            Title = "Priteza Viewer";
            Viewer.Instance.Settings.SettingsChanged += OnSettingsChanged;
        }

        private void OnSettingsChanged(object sender, SettingChangedEventArgs e)
        {
            bool fullScreen = Viewer.Instance.Settings.FullScreen;
            WindowState = WindowState.Normal;
            WindowStyle = fullScreen ? WindowStyle.None : WindowStyle.SingleBorderWindow;
            WindowState = fullScreen ? WindowState.Maximized : WindowState.Normal;
        }
    }
}
