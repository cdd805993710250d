/*
 * One entry in the variations list: its position in the file's variations, a preview bitmap and a
 * display name.
 */
using System.Windows.Media.Imaging;

namespace WPFControls.PanoramaViewer
{
    public class VariationUi
    {
        public int Index{get; set;}
        public BitmapImage Preview{get; set;}
        public string VariationName{get; set;}
    }
}
