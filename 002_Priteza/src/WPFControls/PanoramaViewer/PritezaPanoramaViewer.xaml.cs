/*
 * User control that displays a panorama file. SetPanorama disposes any file it already holds,
 * fills a collapsed variations list with one preview item per variation and selects the first
 * item. That selection change hands the chosen variation's day and night images to the inner
 * viewer. Icon clicks toggle the variations list, the day/night slider and the full-screen state,
 * swapping between plain and selected bitmaps registered by key in Resources. Full-screen toggles,
 * and logos from version 2 or later files, are reported to the host through two events.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

using Priteza.Framework.Panorama;
using Priteza.Utils.WPF;

namespace WPFControls.PanoramaViewer
{
    [NineRays.Obfuscator.NotObfuscateAttribute]
    public partial class PritezaPanoramaViewer : UserControl
    {
        /// <summary>
        /// Pack URI template; the {0} slot receives the executing assembly's simple name, so the
        /// icon URIs point into that assembly's Resources folder.
        /// </summary>
        private const string RESOURCES_PATH = @"pack://application:,,,/{0};component/Resources/";
        /// <summary>
        /// Full-screen icon state: flipped by a click on the icon and overwritten directly by
        /// RefreshFullScreen.
        /// </summary>
        private bool _isFullScreen = false;

        private readonly string resFolder;

        public PritezaPanoramaViewer()
        {
            // resFolder must be computed before InitializeResources, because every bitmap URI is
            // built from it.
            resFolder = string.Format(RESOURCES_PATH, Assembly.GetExecutingAssembly().GetName().Name);
            InitializeResources();
            InitializeComponent();
        }

        public PanoramaFile PanoramaFile { get; private set; }

        /// <summary>
        /// Counts list items, which SetPanorama creates one per variation, so the count is 0 before
        /// any panorama is set and after ResetPanorama.
        /// </summary>
        public int NumberVariations { get { return _listBoxVariations.Items.Count; } }

        public int CurrentVariationIndex
        {
            get
            {
                // With nothing selected, SelectedIndex is -1. That case is mapped to 0, so callers
                // get 0 both for an empty list and for the first variation.
                if (_listBoxVariations.SelectedIndex > -1)
                {
                    return _listBoxVariations.SelectedIndex;
                }

                return 0;
            }
        }

        /// <summary>
        /// The stream and path overloads both parse through PanoramaFile.FromFile and delegate to
        /// the PanoramaFile overload, which does all the UI work.
        /// </summary>
        public void SetPanorama(System.IO.Stream data, bool isFromViewer = false)
        {
            SetPanorama(PanoramaFile.FromFile(data, null), isFromViewer);
        }

        public void SetPanorama(string path, bool isFromViewer = false)
        {
            // The file stream is closed when the using block ends, after FromFile and the whole UI
            // update have run.
            using (FileStream stream = File.OpenRead(path))
            {
                SetPanorama(PanoramaFile.FromFile(stream, null),isFromViewer);
            }
        }

        public void SetPanorama(PanoramaFile file, bool isFromViewer = false)
        {
            // The previous file is disposed before it is replaced, so this control owns each
            // PanoramaFile it is given until the next SetPanorama or ClearPanorama.
            if (PanoramaFile != null)
            {
                PanoramaFile.Dispose();
            }

            // If an item was selected, clearing the list deselects it and raises SelectionChanged
            // with a null SelectedItem, which the handler ignores.
            _listBoxVariations.Items.Clear();

            PanoramaFile = file;
            IList<Stream> variationsPreviews = PanoramaFile.GetVariationsPreviews();
            // The variations icon appears only when there is more than one variation to choose
            // from; the list itself starts collapsed until that icon is clicked.
            _imageVariation.Visibility = PanoramaFile.Variations.Count > 1 ? Visibility.Visible : Visibility.Hidden;
            _listBoxVariations.Visibility = Visibility.Collapsed;

            if (isFromViewer)
            {
                _imageFullScreenMode.Visibility = Visibility.Visible;
            }
            
            // Previews are paired with variations by index, so there must be at least as many
            // preview streams as variations or the indexer throws.
            for (int i = 0; i < PanoramaFile.Variations.Count; i++)
            {
                _listBoxVariations.Items.Add(new VariationUi
                                                 {
                                                     Index = i,
                                                     Preview = WpfImageUtils.LoadFromStream(variationsPreviews[i]),
                                                     VariationName = PanoramaFile.Variations[i].Name
                                                 });
            }

            // With at least one item, selecting index 0 after the clear raises SelectionChanged,
            // which loads the first variation's images into the viewer.
            _listBoxVariations.SelectedIndex = 0;

            // Each load hides the day/night slider and puts both icons back on their unselected
            // bitmaps.
            _panoramaViewer.SetDayNightSliderVisibility(false);
            _imageVariation.Source = (BitmapImage)Resources["VariationWeb-01"];
            _imageSunMoon.Source = (BitmapImage)Resources["SunMoonWeb-01"];

            // The logo event fires only when it has a subscriber, the file version is at least 2,
            // the logo stream is non-empty and the call came from the viewer.
            if (PanoramaWithCompanyLogoSet != null && PanoramaFile.Version >= 2)
            {
                if (PanoramaFile.CompanyLogo.AsIoStream.Length != 0 && isFromViewer)
                {
                PanoramaWithCompanyLogoSet(this, new PanoramaWithLogoSetArgs
                                  {
                                      CompanyLogo = WpfImageUtils.LoadFromStream(PanoramaFile.CompanyLogo.AsIoStream)
                                  });
                }
            }
        }

        public void ClearPanorama()
        {
            if (PanoramaFile != null)
            {
                PanoramaFile.Dispose();
            }

            ResetPanorama();
        }

        public void ResetCameraPosition()
        {
            _panoramaViewer.ResetCameraPosition();
        }

        /// <summary>
        /// This does not dispose PanoramaFile; ClearPanorama disposes it first and then calls this
        /// method.
        /// </summary>
        public void ResetPanorama()
        {
            _listBoxVariations.Items.Clear();
            PanoramaFile = null;
            _listBoxVariations.SelectedIndex = 0;

            _panoramaViewer.SetDayNightSliderVisibility(false);
            _imageVariation.Source = (BitmapImage)Resources["VariationWeb-01"];
            _imageSunMoon.Source = (BitmapImage)Resources["SunMoonWeb-01"];
        }

        /// <summary>
        /// Runs on every selection change, including those made by SetPanorama and by
        /// SetPreviousVariation and SetNextVariation.
        /// </summary>
        private void OnListBoxVariations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_listBoxVariations.SelectedItem == null)
            {
                return;
            }

            VariationUi variation = (VariationUi)_listBoxVariations.SelectedItem;

            // The sun/moon icon appears only for variations that have night images. SelectedIndex
            // can serve as the variation index because items were added in variation order.
            _imageSunMoon.Visibility = PanoramaFile.NightImagesAvailable(_listBoxVariations.SelectedIndex)
                                           ? Visibility.Visible
                                           : Visibility.Hidden;
            _imageVariation.Visibility = PanoramaFile.Variations.Count > 1
                                             ? Visibility.Visible
                                             : Visibility.Hidden;

            // Any exception while loading the images is shown in a message box instead of escaping
            // the event handler.
            try
            {
                _panoramaViewer.SetImages(PanoramaFile.Variations[variation.Index].GetImages(),
                                          PanoramaFile.Variations[variation.Index].GetNightImages());
            }
            catch (Exception)
            {
                MessageBox.Show("Error reading panorama file");
            }
        }

        /// <summary>
        /// Toggles the variations list, and the icon shows its selected bitmap while the list is
        /// open. The icon source is chosen from the old visibility before the visibility is
        /// flipped, so both checks read the same state.
        /// </summary>
        private void OnImageVariation_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
                
            _imageVariation.Source = _listBoxVariations.Visibility == Visibility.Collapsed
                                         ? (BitmapImage)Resources["VariationWeb-Selected-01"]
                                         : (BitmapImage)Resources["VariationWeb-01"];

            _listBoxVariations.Visibility = _listBoxVariations.Visibility == Visibility.Collapsed
                                                ? Visibility.Visible
                                                : Visibility.Collapsed;
        }

        private void OnImageSunMoon_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            // The return value of InvertDayNightSlider picks the icon: true shows the selected
            // sun/moon bitmap, false shows the plain one.
            _imageSunMoon.Source = _panoramaViewer.InvertDayNightSlider()
                                       ? (BitmapImage)Resources["SunMoonWeb-Selected-01"]
                                       : (BitmapImage)Resources["SunMoonWeb-01"];
        }

        /// <summary>
        /// When enabled, the viewer autorotates after 5 seconds idle; Duration.Forever turns
        /// autorotation off. The idle timer is started again after the delay changes.
        /// </summary>
        public void SetAutorotate(bool rotate)
        {
            _panoramaViewer.AutoRotateDelay = rotate ? new Duration(new TimeSpan( 0,0,5)) : Duration.Forever;
            _panoramaViewer.StartIdleTimer();
        }

        /// <summary>
        /// Flips the local state, updates the icon, then passes the new state to subscribers; this
        /// control only reports the change.
        /// </summary>
        private void OnImageFullScreen_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isFullScreen = !_isFullScreen;

            _imageFullScreenMode.Source = _isFullScreen
                                              ? (BitmapImage) Resources["FullScreenSelected-01"]
                                              : (BitmapImage) Resources["FullScreen-01"];

            if (ButtonFullScreenClick != null)
            {
                ButtonFullScreenClick(this, new ButtonFullScreenClickArgs
                                                {
                                                    IsButtonClicked = _isFullScreen
                                                });
            }
        }

        /// <summary>
        /// Sets the state and icon without raising ButtonFullScreenClick, so the host can sync the
        /// icon without its handler running again.
        /// </summary>
        public void RefreshFullScreen(bool isFullScreen)
        {
            _isFullScreen = isFullScreen;
            _imageFullScreenMode.Source = _isFullScreen
                                              ? (BitmapImage)Resources["FullScreenSelected-01"]
                                              : (BitmapImage)Resources["FullScreen-01"];
        }

        public void SetPreviousVariation()
        {
            // Does nothing with zero or one item or when the first item is selected. Otherwise the
            // decrement raises SelectionChanged and loads that variation.
            if (_listBoxVariations.Items.Count == 0
                || _listBoxVariations.Items.Count == 1
                || _listBoxVariations.SelectedIndex == 0)
            {
                return;
            }

            _listBoxVariations.SelectedIndex -= 1;
        }

        public void SetNextVariation()
        {
            // Example: with 3 items and index 2 selected, the method returns; with index 1
            // selected, it moves to 2.
            if (_listBoxVariations.Items.Count == 0
                || _listBoxVariations.Items.Count == 1
                || _listBoxVariations.SelectedIndex == _listBoxVariations.Items.Count -1)
            {
                return;
            }

            _listBoxVariations.SelectedIndex += 1;    
        }

        /// <summary>
        /// Each bitmap is stored under its file name without the extension. Every icon swap in this
        /// class looks up these keys, and adding the same key twice would throw.
        /// </summary>
        private void InitializeResources()
        {

            BitmapImage image = new BitmapImage(new Uri(resFolder + "VariationWeb-01.png"));
            Resources.Add("VariationWeb-01", image);

            image = new BitmapImage(new Uri(resFolder + "VariationWeb-Selected-01.png"));
            Resources.Add("VariationWeb-Selected-01", image);

            image = new BitmapImage(new Uri(resFolder + "FullScreen-01.png"));
            Resources.Add("FullScreen-01", image);

            image = new BitmapImage(new Uri(resFolder + "FullScreenSelected-01.png"));
            Resources.Add("FullScreenSelected-01", image);

            image = new BitmapImage(new Uri(resFolder + "SunMoonWeb-01.png"));
            Resources.Add("SunMoonWeb-01", image);

            image = new BitmapImage(new Uri(resFolder + "SunMoonWeb-Selected-01.png"));
            Resources.Add("SunMoonWeb-Selected-01", image);
        }


        /// <summary>
        /// Raised by a click on the full-screen icon, carrying the new state.
        /// </summary>
        public event ButtonFullScreenClickHandler ButtonFullScreenClick;
        /// <summary>
        /// Raised by SetPanorama with the logo bitmap when the logo conditions hold.
        /// </summary>
        public event PanoramaWithLogoSetHandler PanoramaWithCompanyLogoSet;

    }
}
