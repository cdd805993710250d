/*
 * Layout shown when no document is open. Its menu handlers pass open, help and properties requests
 * to Viewer.Instance.UIManager, and exit shuts the viewer down. The full-screen item flips the
 * shared Settings.FullScreen flag.
 */
namespace Priteza.PritezaViewer.Layout {

    [NineRays.Obfuscator.NotObfuscate]
    public partial class NoDocumentLayout : ViewerLayout {

        public NoDocumentLayout() {
            InitializeComponent();
        }

        private void OnMenuFileOpen(object sender, System.Windows.RoutedEventArgs e) {
            Viewer.Instance.UIManager.ShowOpenDocumentDialog();
        }

        private void OnMenuFileExit(object sender, System.Windows.RoutedEventArgs e) {
            Viewer.Instance.Shutdown();
        }

        private void OnMenuHelpHelp(object sender, System.Windows.RoutedEventArgs e) {
            Viewer.Instance.UIManager.ShowHelp();
        }

        private void OnMenuToolsProperties(object sender, System.Windows.RoutedEventArgs e) {
            Viewer.Instance.UIManager.ShowPropertiesDialog();
        }

        private void OnMenuViewFullScreen(object sender, System.Windows.RoutedEventArgs e) {
            Viewer.Instance.Settings.FullScreen = !Viewer.Instance.Settings.FullScreen;
        }

        protected override void OnUpdateControls() {
            base.OnUpdateControls();
            // The click handler flips the setting and never sets this item, so the check mark
            // follows Settings.FullScreen only through this refresh.
            mainFullScreen.IsChecked = Viewer.Instance.Settings.FullScreen;
        }
    }
}
