/*
 * Shows a cube-mapped panorama in WPF by turning the 3D camera by a pan angle and a tilt angle,
 * both kept in radians. Mouse drags change these angles, and the mouse wheel changes the field of
 * view within 40–120 degrees. Each input stops auto-rotation and starts an idle timer. When that
 * timer ticks, the per-frame rendering handler begins turning the view, speeding up and easing the
 * tilt back to level. Day and night brush sets are assigned to the six cube faces, and a slider
 * fades the day brushes. Snapshot renders the control to a GDI+ bitmap.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using NineRays.Obfuscator;
using Priteza.Framework.Panorama;
using Priteza.Utils.WPF;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Size = System.Windows.Size;

namespace WPFControls.PanoramaViewer
{
	[NotObfuscate]
	public partial class CubicPanoramaViewer
	{
		/// <summary>
		/// Composite-format pack URI; the constructor fills in the executing assembly's name to
		/// point at its Resources folder.
		/// </summary>
		private const string ResourcePath = "pack://application:,,,/{0};component/Resources/";
		/// <summary>
		/// Speed gained per elapsed millisecond while auto-rotation ramps up from 0 toward
		/// MaxSpeed.
		/// </summary>
		private const double Acceleration = 0.001;
		private const double MaxSpeed = 1.0;
		/// <summary>
		/// Fraction of the tilt removed each frame, multiplied by the current speed.
		/// </summary>
		private const double Elasticity = 0.005;
		/// <summary>
		/// Degrees. Only the wheel handler enforces these limits; the CameraFov setter and
		/// ResetCameraPosition do not.
		/// </summary>
		private const double MaxFoV = 120.0;
		private const double MinFoV = 40.0;

		private readonly string _resourcesFolder;
		private bool _mouseDown;
		private Point _mouseLastPosition;
		/// <summary>
		/// Pan in radians, wrapped into about [-π, π] by ClampPhiAndDelta.
		/// </summary>
		private double _phi;
		/// <summary>
		/// Tilt in radians, clamped to [-π/2, π/2].
		/// </summary>
		private double _delta;
		private DispatcherTimer _idleTimer;
		private bool _autoRotate;
		/// <summary>
		/// Restarted at the end of every frame, so Elapsed measures the time since the previous
		/// frame.
		/// </summary>
		private Stopwatch _stopWatch;
		private double _currentSpeed;

		/// <summary>
		/// Duration.Forever means StartIdleTimer never schedules auto-rotation.
		/// </summary>
		public Duration AutoRotateDelay { get; set; }

		public bool StopRotateAfterFirstMove { get; set; }

		public CubicPanoramaViewer()
		{
			_resourcesFolder = string.Format(ResourcePath, Assembly.GetExecutingAssembly().GetName().Name);

			InitializeResources();
			InitializeComponent();

			// Auto-rotation stays off until a caller sets a finite delay or calls
			// AutoRotateUntilUserInput(false).
			AutoRotateDelay = Duration.Forever;
		}

		private void InitializeResources()
		{
			var bmp = new BitmapImage(new Uri(_resourcesFolder + "SunWeb-Selected-01.png"));
			Resources.Add("SunWeb-Selected-01", bmp);
			bmp = new BitmapImage(new Uri(_resourcesFolder + "MoonWeb-Selected-01.png"));
			Resources.Add("MoonWeb-Selected-01", bmp);
			bmp = new BitmapImage(new Uri(_resourcesFolder + "SunWeb-01.png"));
			Resources.Add("SunWeb-01", bmp);
			bmp = new BitmapImage(new Uri(_resourcesFolder + "MoonWeb-01.png"));
			Resources.Add("MoonWeb-01", bmp);
		}

		/// <summary>
		/// Stores the raw value with no clamping and no camera update; call ClampPhiAndDelta and
		/// UpdateCameraTransform afterwards.
		/// </summary>
		public double CameraTilt
		{
			get
			{
				return _delta;
			}
			set
			{
				_delta = value;
			}
		}

		public double CameraPan
		{
			get
			{
				return _phi;
			}
			set
			{
				_phi = value;
			}
		}

		public double CameraFov
		{
			get
			{
				return camera.FieldOfView;
			}
			set
			{
				camera.FieldOfView = value;
			}
		}

		public void ResetCameraPosition()
		{
			CameraFov = 90.0;
			CameraTilt = 0;
			CameraPan = 0;
			UpdateCameraTransform();
		}

		private void OnCompositionTarget_Rendering(object sender, EventArgs eventArgs)
		{
			if (_autoRotate)
			{
				// Make delta go to zero.
				if (_delta > 0)
				{
					// Exponential decay toward level: at full speed a tilt of 0.5 loses 0.0025 per
					// frame. The step is always smaller than the tilt, so the sign never flips.
					_delta -= Math.Abs(_delta) * Elasticity * _currentSpeed;
				}

				if (_delta < 0)
				{
					_delta += Math.Abs(_delta) * Elasticity * _currentSpeed;
				}

				// Pan advances with frame time: a 16 ms frame at full speed subtracts 0.0016 rad.
				_phi -= _stopWatch.Elapsed.TotalMilliseconds * 0.0001 * _currentSpeed;

				// accelerate
				if (_currentSpeed < MaxSpeed)
				{
					// A 16 ms frame adds 0.016, so full speed arrives after about a second. The
					// last step can overshoot 1.0, and the next frame clamps it back.
					_currentSpeed += _stopWatch.Elapsed.TotalMilliseconds * Acceleration;
				}
				else
				{
					_currentSpeed = MaxSpeed;
				}

				ClampPhiAndDelta();
				UpdateCameraTransform();
			}

			// Restarted even when idle, so the first rotating frame uses only the latest frame
			// interval.
			_stopWatch = Stopwatch.StartNew();
		}

		private void OnViewport_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Requiring ClickCount 1 ignores the second press of a double click.
			if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1)
			{
				// capture mouse for dragging
				Cursor = Cursors.SizeAll;
				// Capture keeps move and up events coming while the pointer is outside the
				// viewport.
				Mouse.Capture(viewport);
				viewport.Focus();

				_mouseDown = true;
				_autoRotate = false;

				if (_idleTimer != null)
				{
					_idleTimer.Stop();
					_idleTimer = null;
				}
			}
		}

		private void OnViewport_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1)
			{
				// We don't need this now, since we captured mouse
				Mouse.Capture(null);

				// Forever makes the StartIdleTimer call below turn auto-rotation off for good.
				if (StopRotateAfterFirstMove)
				{
					AutoRotateDelay = Duration.Forever;
				}

				_mouseDown = false;
				StartIdleTimer();
				Cursor = Cursors.Arrow;
			}
		}

		private void OnViewport_MouseMove(object sender, MouseEventArgs e)
		{
			Point currentMousePosition = e.GetPosition(viewport);
			if (_mouseDown)
			{
				double dx = currentMousePosition.X - _mouseLastPosition.X;
				double dy = currentMousePosition.Y - _mouseLastPosition.Y;

				// Drag speed scales with field of view: at 90° each pixel turns 0.004 rad, and at
				// 45° it turns 0.002. Zoomed-in views therefore move slower.
				double fovFactor = camera.FieldOfView / 45.0;
				double speedScale = 0.002 * fovFactor;

				_phi -= dx * speedScale;
				_delta -= dy * speedScale;

				ClampPhiAndDelta();
				UpdateCameraTransform();
			}

			// Updated on every move, so a drag's first delta is measured from the last hover
			// position.
			_mouseLastPosition = currentMousePosition;
		}

		public void StartIdleTimer()
		{
			if (_idleTimer != null)
			{
				_idleTimer.Stop();
			}

			// A fresh timer is created on each call; the earlier one is only stopped.
			_idleTimer = new DispatcherTimer();
			if (AutoRotateDelay != Duration.Forever)
			{
				_idleTimer.Interval = AutoRotateDelay.TimeSpan;
				_idleTimer.Tick += OnIdleTimer_Tick;
				_idleTimer.Start();
			}
			else
			{
				_idleTimer.Stop();
				_autoRotate = false;
			}
		}

		/// <summary>
		/// Pan wraps by one full turn per call, for example 3.2 becomes 3.2 − 2π ≈ −3.083, which is
		/// enough for small per-event steps. Tilt is clamped at the poles rather than wrapped.
		/// </summary>
		public void ClampPhiAndDelta()
		{
			// clamp phi
			if (_phi > Math.PI)
			{
				_phi = -2.0 * Math.PI + _phi;
			}

			if (_phi < -Math.PI)
			{
				_phi = 2.0 * Math.PI + _phi;
			}

			// clamp delta

			if (_delta >= Math.PI / 2.0)
			{
				_delta = Math.PI / 2.0;
			}

			if (_delta <= -Math.PI / 2.0)
			{
				_delta = -Math.PI / 2.0;
			}
		}

		public void UpdateCameraTransform()
		{
			// Quaternion takes its angle in degrees, so both radian angles are converted first.
			Matrix3D mat = CalculateRotationMatrix(_delta * 180.0 / Math.PI, _phi * 180.0 / Math.PI);
			camera.Transform = new MatrixTransform3D(mat);
		}

		private void OnIdleTimer_Tick(object sender, EventArgs eventArgs)
		{
			// One-shot: the timer stops itself, and rotation restarts from speed 0.
			var timer = (DispatcherTimer)sender;
			timer.Stop();
			_currentSpeed = 0; // accelerate
			_autoRotate = true;
		}

		private void OnViewport_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Repeats the mouse-down sequence so a wheel turn also interrupts rotation and
			// restarts the idle countdown.
			Mouse.Capture(viewport);
			viewport.Focus();

			_mouseDown = true;
			_autoRotate = false;

			if (_idleTimer != null)
			{
				_idleTimer.Stop();
				_idleTimer = null;
			}

			double zoomPerNotch = 1.05;
			double zoom = 1.0;
			// Integer division counts whole 120-unit notches: 240 gives 1.05² = 1.1025, while a
			// delta under 120 gives no zoom step.
			for (var n = 0; n < Math.Abs(e.Delta / 120); n++)
			{
				zoom *= zoomPerNotch;
			}

			if (e.Delta > 0)
			{
				// Scrolling forward narrows the view: 90° / 1.05 ≈ 85.7°.
				camera.FieldOfView /= zoom;
			}
			else if (e.Delta < 0)
			{
				camera.FieldOfView *= zoom;
			}

			if (camera.FieldOfView > MaxFoV)
			{
				camera.FieldOfView = MaxFoV; // prevent going outside max zoom point
			}

			if (camera.FieldOfView < MinFoV)
			{
				camera.FieldOfView = MinFoV; // prevent going outside min zoom point
			}

			// We don't need this now, since we captured mouse
			Mouse.Capture(null);

			if (StopRotateAfterFirstMove)
			{
				AutoRotateDelay = Duration.Forever;
			}

			_mouseDown = false;
			StartIdleTimer();
		}

		private Matrix3D CalculateRotationMatrix(double x, double y)
		{
			var matrix = new Matrix3D();
			// Matrix3D.Rotate appends, so the tilt about X is applied before the pan about Y.
			matrix.Rotate(new Quaternion(new Vector3D(1.0, 0.0, 0.0), x));
			matrix.Rotate(new Quaternion(new Vector3D(0.0, 1.0, 0.0), y));

			return matrix;
		}

		private ImageBrush MakeBrush(ImageSource source)
		{
			var brush = new ImageBrush(source);
			// FlipXY mirrors the image on each repeat when the brush tiles.
			brush.TileMode = TileMode.FlipXY;

			return brush;
		}

		public void SetImages(PanoramaImagesSet imagesSet, PanoramaImagesSet nightImageSet)
		{
			// Materials 0–5 map to front, right, back, left, top and bottom; the second overload
			// uses the same order.
			day_material0.Brush = MakeBrush(WpfImageUtils.LoadFromStream(imagesSet.Front.AsIoStream));
			day_material1.Brush = MakeBrush(WpfImageUtils.LoadFromStream(imagesSet.Right.AsIoStream));
			day_material2.Brush = MakeBrush(WpfImageUtils.LoadFromStream(imagesSet.Back.AsIoStream));
			day_material3.Brush = MakeBrush(WpfImageUtils.LoadFromStream(imagesSet.Left.AsIoStream));
			day_material4.Brush = MakeBrush(WpfImageUtils.LoadFromStream(imagesSet.Top.AsIoStream));
			day_material5.Brush = MakeBrush(WpfImageUtils.LoadFromStream(imagesSet.Bottom.AsIoStream));

			if (nightImageSet != null)
			{
				night_material0.Brush = MakeBrush(WpfImageUtils.LoadFromStream(nightImageSet.Front.AsIoStream));
				night_material1.Brush = MakeBrush(WpfImageUtils.LoadFromStream(nightImageSet.Right.AsIoStream));
				night_material2.Brush = MakeBrush(WpfImageUtils.LoadFromStream(nightImageSet.Back.AsIoStream));
				night_material3.Brush = MakeBrush(WpfImageUtils.LoadFromStream(nightImageSet.Left.AsIoStream));
				night_material4.Brush = MakeBrush(WpfImageUtils.LoadFromStream(nightImageSet.Top.AsIoStream));
				night_material5.Brush = MakeBrush(WpfImageUtils.LoadFromStream(nightImageSet.Bottom.AsIoStream));

				// this re-applies the day/night blending to the new brushes, stepping away from
				// the value on the side the slider allows and back
				var value = sliderDayNight.Value;
				sliderDayNight.Value = value < sliderDayNight.Maximum ? value + 0.1 : value - 0.1;
				sliderDayNight.Value = value;
				imageDayNight.Visibility = Visibility.Visible;
			}
			else
			{
				// Without night images, the night brushes are cleared and the slider icon is
				// hidden.
				night_material0.Brush = null;
				night_material1.Brush = null;
				night_material2.Brush = null;
				night_material3.Brush = null;
				night_material4.Brush = null;
				night_material5.Brush = null;
				imageDayNight.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Only the day faces are replaced. The new brushes keep opacity 1 until the slider value
		/// next changes.
		/// </summary>
		public void FillWithColor(Color color)
		{
			day_material0.Brush = new SolidColorBrush(color);
			day_material1.Brush = new SolidColorBrush(color);
			day_material2.Brush = new SolidColorBrush(color);
			day_material3.Brush = new SolidColorBrush(color);
			day_material4.Brush = new SolidColorBrush(color);
			day_material5.Brush = new SolidColorBrush(color);
		}

		public void SetImages(
			ImageSource front,
			ImageSource right,
			ImageSource back,
			ImageSource left,
			ImageSource top,
			ImageSource bottom)
		{
			// Unlike the other overload, these brushes use the default tile mode and leave the
			// night materials untouched.
			day_material0.Brush = new ImageBrush(front);
			day_material1.Brush = new ImageBrush(right);
			day_material2.Brush = new ImageBrush(back);
			day_material3.Brush = new ImageBrush(left);
			day_material4.Brush = new ImageBrush(top);
			day_material5.Brush = new ImageBrush(bottom);
			imageDayNight.Visibility = Visibility.Collapsed;
		}

		public bool InvertDayNightSlider()
		{
			// Collapsed counts as not visible, so it also toggles to Visible.
			imageDayNight.Visibility = imageDayNight.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;

			return imageDayNight.Visibility == Visibility.Visible;
		}

		public void SetDayNightSliderVisibility(bool value)
		{
			imageDayNight.Visibility = value ? Visibility.Visible : Visibility.Hidden;
		}

		private void OnSliderDayNight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Day opacity falls linearly with the slider: 0 gives fully opaque, 3 gives 0.7, and
			// 10 gives transparent.
			day_material0.Brush.Opacity = 1.0 - (e.NewValue / 10.0);
			day_material1.Brush.Opacity = 1.0 - (e.NewValue / 10.0);
			day_material2.Brush.Opacity = 1.0 - (e.NewValue / 10.0);
			day_material3.Brush.Opacity = 1.0 - (e.NewValue / 10.0);
			day_material4.Brush.Opacity = 1.0 - (e.NewValue / 10.0);
			day_material5.Brush.Opacity = 1.0 - (e.NewValue / 10.0);
		}

		private void OnImageSun_LeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Each click moves the slider one unit toward day. Marking the event handled stops it
			// routing further.
			sliderDayNight.Value -= 1.0;
			imageSun.Source = (ImageSource)Resources["SunWeb-Selected-01"];
			e.Handled = true;
		}

		private void OnImageMoon_LeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			sliderDayNight.Value += 1.0;
			imageMoon.Source = (ImageSource)Resources["MoonWeb-Selected-01"];
			e.Handled = true;
		}

		private void OnImageSun_LeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			imageSun.Source = (ImageSource)Resources["SunWeb-01"];
		}

		private void OnImageMoon_LeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			imageMoon.Source = (ImageSource)Resources["MoonWeb-01"];
		}

		private void OnImageSun_MouseLeave(object sender, MouseEventArgs e)
		{
			// Restores the normal icon when the pointer leaves with the button pressed, because
			// the button-up handler on this image may not run.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				imageSun.Source = (ImageSource)Resources["SunWeb-01"];
			}
		}

		private void OnImageMoon_MouseLeave(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				imageMoon.Source = (ImageSource)Resources["MoonWeb-01"];
			}
		}

		private void OnCubicPanoramaViewer_Loaded(object sender, RoutedEventArgs e)
		{
			// Runs every rendered frame while the control is loaded. It drives auto-rotation; the
			// stopwatch times the first frame.
			_stopWatch = Stopwatch.StartNew();
			CompositionTarget.Rendering += OnCompositionTarget_Rendering;
			// Begins the first countdown; nothing rotates unless AutoRotateDelay is finite.
			StartIdleTimer();
		}

		private void OnCubicPanoramaViewer_Unloaded(object sender, RoutedEventArgs e)
		{
			// The static rendering event would otherwise keep the control alive and running.
			CompositionTarget.Rendering -= OnCompositionTarget_Rendering;
		}

		public void AutoRotateUntilUserInput(bool value)
		{
			if (value)
			{
				// Only sets the flag. The next mouse-up or wheel event then sets the delay to
				// Forever.
				StopRotateAfterFirstMove = true;
			}
			else
			{
				// Rotation starts at once, and resumes 5 seconds after each input ends.
				// _currentSpeed keeps its previous value here.
				AutoRotateDelay = new Duration(new TimeSpan(0, 0, 5));
				_autoRotate = true;
				StopRotateAfterFirstMove = false;
			}
		}

		public Bitmap Snapshot(int width, int height)
		{
			var rect = new Rect(0, 0, width, height);

			// Lays the control out at the requested size before rendering, which changes its
			// current layout.
			Measure(new Size(width, height));
			Arrange(rect);

			var rtb = new RenderTargetBitmap(width, height, 96d, 96d, PixelFormats.Pbgra32);
			rtb.Render(this);

			var enc = new PngBitmapEncoder();
			enc.Frames.Add(BitmapFrame.Create(rtb));

			using (var stream = new MemoryStream())
			{
				enc.Save(stream);
				// The PNG round-trip turns the WPF render into a GDI+ image. Copying it into a new
				// Bitmap keeps the result usable after the stream is disposed.
				using (var image = System.Drawing.Image.FromStream(stream))
				{
					return new Bitmap(image);
				}
			}
		}
	}
}
