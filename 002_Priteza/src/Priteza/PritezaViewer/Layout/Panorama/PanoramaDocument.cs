using Priteza.PritezaViewer.Document;

using Priteza.Framework.Panorama;

namespace Priteza.PritezaViewer.Layout.Panorama 
{
    public class PanoramaDocument : IViewerDocument
    {
        /// <summary>
        /// Holds the opened PanoramaFile itself, not a file name.
        /// </summary>
        public PanoramaFile PanoramaFileName
        {
            get;
            set;
        }
    }
}
