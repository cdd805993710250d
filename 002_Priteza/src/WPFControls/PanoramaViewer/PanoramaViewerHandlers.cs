/*
 * Declares event handler delegate types for the panorama viewer's full-screen button click and for
 * setting a panorama with a logo.
 */
using System.Windows;
using System.Windows.Controls;


namespace WPFControls.PanoramaViewer
{
    public delegate void ButtonFullScreenClickHandler(object sender, ButtonFullScreenClickArgs args);
    public delegate void PanoramaWithLogoSetHandler(object sender, PanoramaWithLogoSetArgs args);
}
