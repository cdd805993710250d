/*
 * Document provider for panorama files. Its name is the panorama file extension, and it owns one
 * PanoramaLayout created at construction. Read parses the given stream into a new
 * PanoramaDocument. Each call returns a fresh document, while the layout instance is shared by all
 * of them.
 */
using System.IO;
using Priteza.Framework.Panorama;
using Priteza.PritezaViewer.Document;
using Priteza.PritezaViewer.Layout;

namespace Priteza.PritezaViewer.Layout.Panorama 
{
    public class PanoramaDocumentProvider : IViewerDocumentProvider
    {
        public event System.EventHandler<PercentageChangedEventArgs> ReadPercentageChanged;
 
        public string Name
        {
            get { return PanoramaFile.EXTENSION; }
        }

        public ViewerLayout Layout
        {
            get { return panoramaLayout; }
        }

        private PanoramaLayout panoramaLayout;

        public PanoramaDocumentProvider()
        {
            panoramaLayout = new PanoramaLayout();
        }
        

        public IViewerDocument Read(Stream stream)
        {
            PanoramaDocument document = new PanoramaDocument();

            document.PanoramaFile = PanoramaFile.FromFile(stream, null);
            return document;
        }
    }
}
