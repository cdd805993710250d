/*
 * Event data for the full-screen icon click, carrying the new full-screen state.
 */
namespace WPFControls.PanoramaViewer
{
    public class ButtonFullScreenClickArgs
    {
        public bool IsButtonClicked;
    }
}
