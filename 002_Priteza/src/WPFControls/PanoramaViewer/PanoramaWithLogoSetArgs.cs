/*
 * Event data carrying the company logo bitmap loaded from a panorama file.
 */
using System.Windows.Media.Imaging;

namespace WPFControls.PanoramaViewer
{
    public class PanoramaWithLogoSetArgs
    {
        public BitmapImage CompanyLogo;
    }
}
