/*
 * Hosts a panorama document in the viewer. On each activation change, the supplied document is
 * cast to PanoramaDocument; its file is loaded into the panorama control, or the control is
 * cleared when no document is given. Menu and context-menu handlers pass requests to UIManager,
 * toggle the shared Settings.FullScreen flag, close the document or shut down. OnUpdateControls
 * mirrors the full-screen flag into the check mark and hides the surrounding layout while full
 * screen is on.
 */
namespace Priteza.PritezaViewer.Layout.Panorama {

    [NineRays.Obfuscator.NotObfuscate]
    public partial class PanoramaLayout : ViewerLayout {

        /// <summary>
        /// Replaced on every activation change; holds null when no document was supplied.
        /// </summary>
        private PanoramaDocument panoramaDocument;

        public PanoramaLayout() {
            InitializeComponent();
        }

        protected override void OnMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e) {
            base.OnMouseDoubleClick(e);
            // A double-click anywhere on the layout toggles full screen, the same as the
            // full-screen menu items.
            Viewer.Instance.Settings.FullScreen = !Viewer.Instance.Settings.FullScreen;
        }

        protected override void OnIsActiveChanged(Priteza.PritezaViewer.Document.IViewerDocument document) {
            base.OnIsActiveChanged(document);
            // This is a direct cast, so null passes through as null, but a document of any other
            // type throws InvalidCastException.
            panoramaDocument = (PanoramaDocument)document;
            if (panoramaDocument == null) {
                viewer.ClearPanorama();
                return;
            }
            // Shows the document's file; the false argument is passed through to SetPanorama
            // unchanged.
            viewer.SetPanorama(panoramaDocument.PanoramaFile, false);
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
            viewFullScreen.IsChecked = Viewer.Instance.Settings.FullScreen;
            // While full screen is on, the element named layout is collapsed, so it takes no
            // space.
            layout.Visibility = Viewer.Instance.Settings.FullScreen ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        private void OnMenuFileClick(object sender, System.Windows.RoutedEventArgs e) {
            // This click handler closes the current document through DocumentManager.
            Viewer.Instance.DocumentManager.Close();
        }

        private void OnMenuItemAutoRotate_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The check state is flipped here by hand and then passed to the viewer, so the check
            // mark and the autorotate setting change together.
            panoramaAutoRotate.IsChecked = !panoramaAutoRotate.IsChecked;
            viewer.SetAutorotate(panoramaAutoRotate.IsChecked);
        }

        private void OnMenuItemFullScreen_Click(object sender, System.Windows.RoutedEventArgs e) {
            Viewer.Instance.Settings.FullScreen = !Viewer.Instance.Settings.FullScreen;
        }

        private void OnMenuItemOpen_Click(object sender, System.Windows.RoutedEventArgs e) {
            Viewer.Instance.UIManager.ShowOpenDocumentDialog();
        }

        private void OnMenuItemExit_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Application.Current.Shutdown();
        }
    }
}
