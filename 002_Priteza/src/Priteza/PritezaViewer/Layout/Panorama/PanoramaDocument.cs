/*
 * Viewer document that wraps one loaded panorama file, filled in by the panorama document
 * provider.
 */
using Priteza.PritezaViewer.Document;

using Priteza.Framework.Panorama;

namespace Priteza.PritezaViewer.Layout.Panorama 
{
    public class PanoramaDocument : IViewerDocument
    {
        public PanoramaFile PanoramaFile
        {
            get;
            set;
        }
    }
}
