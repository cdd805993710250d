using System;
using System.Windows;
using Priteza.PritezaViewer.Layout.Panorama;

namespace Priteza.PritezaViewer
{
    /// <summary>
    /// The viewer application; layouts reach its services through Instance.
    /// </summary>
    public class Viewer : Application
    {
        /// <summary>
        /// Raised once Settings, the document providers and the layouts exist.
        /// </summary>
        public event EventHandler Initialized;

        public Viewer()
        {
            Instance = this;
            Settings = new Settings();
            UIManager = new UIManager();
            DocumentManager = new DocumentManager(new PanoramaDocumentProvider());
            Initialized(this, EventArgs.Empty);
        }

        public static Viewer Instance { get; private set; }

        public Settings Settings { get; private set; }

        public UIManager UIManager { get; private set; }

        public DocumentManager DocumentManager { get; private set; }
    }
}
