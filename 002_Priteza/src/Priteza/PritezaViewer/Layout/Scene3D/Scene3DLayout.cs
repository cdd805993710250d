/*
 * Runs a 3D scene viewer layout inside a WPF window. On first activation it builds a Windows Forms
 * 3D control in a WindowsFormsHost, creates a viewpoint manager over the control's scene graph and
 * wires the context-menu events. On every activation change it rebuilds the scene from the active
 * document's scene image and loads the imported viewpoints into both the manager and the
 * viewpoints panel. Menu and panel handlers mostly flip values in the shared viewer settings,
 * while OnUpdateControls copies those settings back into the engine, the scene graph and the menu
 * check states. The graphics fields stay null until that first activation fills them.
 */
namespace Priteza.PritezaViewer.Layout.Scene3D
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Forms;
	using System.Windows.Forms.Integration;
	using IViewer = Priteza.PritezaViewer.Document.IViewerDocument;
	using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
	using VeltaZa.Scene.Settings;
	using NineRays.Obfuscator;

	/// <summary>
	/// Класс содержит логику лэйаута трехмерного представления.
	/// </summary>
	[NotObfuscate]
	public sealed partial class Scene3DLayout : ViewerLayout
	{
		#region Properties

		#endregion Properties

		#region Internal Members
        #region Fields
        private bool m_animating;
        /// <summary>
        /// Starts true and is cleared during the first activation, so graphics creation, viewpoint
        /// manager creation and event subscription happen once per layout even though
        /// OnIsActiveChanged runs on every activation and deactivation.
        /// </summary>
        private bool m_validContent = true;
        /// <summary>
        /// Holds the document passed to OnIsActiveChanged after the cast; when it is null the scene
        /// is only cleared and nothing is imported.
        /// </summary>
        private Scene3DViewerDocument c_document;
        /// <summary>
        /// Taken from the 3D control in InitializeGraphics; every batch of changes to its scene
        /// graph in this class sits between a BeginEdit and an EndEdit.
        /// </summary>
        private VeltaZa.Mediate.ControlAdapter c_graphicDevice;
        /// <summary>
        /// Created on first activation over the scene graph; its Viewpoints list is kept in the
        /// same order as the viewpoints panel's list.
        /// </summary>
        private ViewpointManager m_viewpointManager;
        /// <summary>
        /// Owns the navigation control once it has been removed from OverlappedControl; it is shown
        /// on activation and hidden on deactivation.
        /// </summary>
        private WFNavigationControlWrapper m_navigationControlWrapper;
        private WFControl3D m_wfControl3D;
        /// <summary>
        /// True while OnUpdateControls pushes settings into controls, so loop and full-screen
        /// events raised by the viewpoints panel during that sync are not written back into
        /// settings.
        /// </summary>
        private bool m_isUpdatingControls;
        /// <summary>
        /// Set when an animation start hides a checked navigation panel, so that the stop handler
        /// can show it again; the navigation-panel menu handler clears it after a manual toggle.
        /// </summary>
        private bool m_navigationPanelVisibleBefore;
        #endregion Fields
		#region Public Members
		/// <summary>
		/// Создает новый объект типа Scene3DLayout
		/// </summary>
		public Scene3DLayout()
		{
			// Loads the markup-defined elements of this partial class; the 3D control is not
			// created here but on first activation.
			this.InitializeComponent();
			this.PropertiesContent = new Scene3DPropertiesContent();
		}
		#endregion Public Members

        #region Protected Members

        /// <summary>
        /// Обновляет элементы управления лэйаута
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();
            try
            {
                // The flag is raised before any control property changes, so the handlers guarded
                // by it ignore the echoes of this sync.
                m_isUpdatingControls = true;
                // Batches all scene-setting changes until EndEdit in the finally block, which also
                // runs when the quality switch throws.
                this.c_graphicDevice.SceneGraph.BeginEdit();

                var settings = Viewer.Instance.Settings;

                // Fast sets Fast on both engine and scene, Balanced sets Balanced on the engine
                // but Fast visualisation, and Best sets Best on both; any other stored integer
                // throws ArgumentOutOfRangeException, and the finally block still ends the edit
                // and clears the flag.
                switch ((ImageQuality)settings.ImageQuality)
                {
                    case ImageQuality.Fast:
                        VeltaZa.Mediate.PritezaEngine.Instance.ImageQuality = VeltaZa.Mediate.ImageQuality.Fast;
                    	this.c_graphicDevice.SceneGraph.Settings.VisualisationQuality = VisualisationQuality.Fast;
                        break;

                    case ImageQuality.Balanced:
                        VeltaZa.Mediate.PritezaEngine.Instance.ImageQuality = VeltaZa.Mediate.ImageQuality.Balanced;
						this.c_graphicDevice.SceneGraph.Settings.VisualisationQuality = VisualisationQuality.Fast;
                        break;

                    case ImageQuality.Best:
                        VeltaZa.Mediate.PritezaEngine.Instance.ImageQuality = VeltaZa.Mediate.ImageQuality.Best;
						this.c_graphicDevice.SceneGraph.Settings.VisualisationQuality = VisualisationQuality.Best;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // The stored integer is cast straight to the rendering mode enum with no range
                // check.
                this.c_graphicDevice.RenderingMode = (VeltaZa.Rendering.RenderingMode)settings.RenderingMode;
                
                // On first start without advanced mode, Simple is forced on the device and written
                // back to settings, so the stored value matches the device afterwards;
                // IsAdvancedModeAvailable is set in InitializeGraphics.
                if (Viewer.Instance.Settings.FirstStart && !Viewer.Instance.UIManager.IsAdvancedModeAvailable)
                {
                    this.c_graphicDevice.RenderingMode = VeltaZa.Rendering.RenderingMode.Simple;
                    settings.RenderingMode = (int)VeltaZa.Rendering.RenderingMode.Simple;
                }

                var reflection = settings.Reflection;
                // The stored reflection type is applied only while reflection is enabled;
                // otherwise None is used, whatever ReflectionType holds.
                this.c_graphicDevice.SceneGraph.Settings.Reflection = reflection ? (VeltaZa.Scene.Settings.Reflection)settings.ReflectionType : VeltaZa.Scene.Settings.Reflection.None;
                m_menuReflection.IsChecked = reflection;

                // The assignment sets the menu check and also yields the value stored in shadows.
                var shadows = m_menuShadows.IsChecked = settings.EnableShadows;
                this.c_graphicDevice.SceneGraph.Settings.Shadows = shadows;
                this.c_graphicDevice.SceneGraph.Settings.ShadowsDensity = settings.ShadowDensity;
                m_menuShadows.IsChecked = shadows;

                // Panel check marks come from the panels' actual visibility, not from settings,
                // because the panel toggles change visibility directly.
                m_menuControlPanel.IsChecked = this.m_viewpointsControl.Visibility == Visibility.Visible;
                m_menuNavigationPanel.IsChecked = this.m_navigationControl.Visibility == Visibility.Visible;
                var fullScreen = settings.FullScreen;
                m_menuFullScreen.IsChecked = fullScreen;
                m_viewpointsControl.IsFullScreenEnabled = fullScreen;
                m_viewpointsControl.IsLoopEnabled = settings.LoopAnimation;

                // The shadows menu is enabled only when the stored rendering mode is greater than
                // zero; a stored 0 disables it.
                m_menuShadows.IsEnabled = settings.RenderingMode > 0;

                this.Update3DControl();

                // Animation speed and loop are passed to the viewpoint manager on every sync, so a
                // running manager picks up changed settings.
                this.m_viewpointManager.AnimationSpeed = settings.AnimationSpeed;
                this.m_viewpointManager.Loop = settings.LoopAnimation;
                this.m_viewpointsControl.UpdateLocalization();
            }
            finally
            {
                // Runs even after an exception, so the scene graph does not stay in edit mode and
                // the guard flag does not stay raised.
                this.c_graphicDevice.SceneGraph.EndEdit();
                m_isUpdatingControls = false;
            }
        }

        /// <summary>
        /// Обработка нажатия кнопок клавиатуры
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Preview (tunneling) key events arrive before the focused WPF element handles them,
            // so the 3D control gets keys wherever focus is in the layout.
            base.OnPreviewKeyDown(e);
            m_wfControl3D.ProcessKeyDown(e);
        }

        /// <summary>
        /// Обработка отжатия кнопок клавиатуры
        /// </summary>
        protected override void OnPreviewKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            m_wfControl3D.ProcessKeyUp(e);
        }

        #endregion Protected Members

        #region Private Members
        /// <summary>
        /// Обработка команды Файл - Открыть
        /// </summary>
        private void OnMenuFileOpen(object sender, RoutedEventArgs e)
        {
            Viewer.Instance.UIManager.ShowOpenDocumentDialog();
        }

        /// <summary>
        /// Обработка команды Файл - Закрыть
        /// </summary>
        private void OnFileMenuClose(object sender, RoutedEventArgs e)
        {
            Viewer.Instance.DocumentManager.Close();
        }

        /// <summary>
        /// Обработка команды Файл - Выход
        /// </summary>
        private void OnMenuFileExit(object sender, RoutedEventArgs e)
        {
			// Any running tour is stopped before the viewer is asked to shut down.
			this.m_viewpointManager.StopAnimation(false);
            Viewer.Instance.Shutdown();
        }

        /// <summary>
        /// Обработка команды Сервис - Свойства
        /// </summary>
        private void OnMenuToolsProperties(object sender, RoutedEventArgs e)
        {
            Viewer.Instance.UIManager.ShowPropertiesDialog();
        }

        /// <summary>
        /// Обработка команды "Справка - Помощь"
        /// </summary>
        private void OnMenuHelpHelp(object sender, RoutedEventArgs e)
        {
            Viewer.Instance.UIManager.ShowHelp();
        }

        /// <summary>
        /// Обработка команды Вид - Отражения
        /// </summary>
        private void OnMenuViewReflection(object sender, RoutedEventArgs e)
        {
            // Only the setting is flipped; the scene and the menu check are updated from settings
            // in OnUpdateControls, not here.
            Viewer.Instance.Settings.Reflection = !Viewer.Instance.Settings.Reflection;
        }

        /// <summary>
        /// Обработка команды Вид - Тени
        /// </summary>
        private void OnMenuViewShadows(object sender, RoutedEventArgs e)
        {
            Viewer.Instance.Settings.EnableShadows = !Viewer.Instance.Settings.EnableShadows;
        }

        /// <summary>
        /// Обработка команды Вид - На весь экран
        /// </summary>
        private void OnMenuViewFullScreen(object sender, RoutedEventArgs e)
        {
            Viewer.Instance.Settings.FullScreen = !Viewer.Instance.Settings.FullScreen;
        }

        /// <summary>
        /// Обработка команды Вид - Панель управления
        /// </summary>
        private void OnMenuViewControlPanel(object sender, RoutedEventArgs e)
        {
            // The new state is the opposite of the current visibility; Collapsed also removes the
            // panel from layout space.
            var visible = this.m_viewpointsControl.Visibility != Visibility.Visible;
            this.m_viewpointsControl.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            m_menuControlPanel.IsChecked = visible;
        }

        /// <summary>
        /// Обработка команды Вид - Панель навигации
        /// </summary>        
        private void OnMenuViewNavigationPanel(object sender, RoutedEventArgs e)
        {
            var visible = this.m_navigationControl.Visibility != Visibility.Visible;
            this.m_navigationControl.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            m_menuNavigationPanel.IsChecked = visible;
            // Cleared so that a later animation stop does not show again a panel the user has just
            // toggled.
            m_navigationPanelVisibleBefore = false;
        }


        /// <summary>
        /// Навигация - движение влево
        /// </summary>
        private void OnNavigationControlMoveLeft(object sender, EventArgs e)
        {
            // Each navigation handler moves or turns the camera and then invalidates, so the
            // control repaints with the new camera.
            m_wfControl3D.MoveLeft();
            m_wfControl3D.Invalidate();
        }

        /// <summary>
        /// Навигация - движение вправо
        /// </summary>
        private void OnNavigationControlMoveRight(object sender, EventArgs e)
        {
            m_wfControl3D.MoveRight();
            m_wfControl3D.Invalidate();
        }

        /// <summary>
        /// Навигация - движение вперед
        /// </summary>
        private void OnNavigationControlMoveForward(object sender, EventArgs e)
        {
            m_wfControl3D.MoveForward();
            m_wfControl3D.Invalidate();
        }

        /// <summary>
        /// Навигация - движение назад
        /// </summary>
        private void OnNavigationControlMoveBackward(object sender, EventArgs e)
        {
            m_wfControl3D.MoveBackward();
            m_wfControl3D.Invalidate();
        }

        /// <summary>
        /// Навигация - поворот влево
        /// </summary>
        private void OnNavigationControlRotateLeft(object sender, EventArgs e)
        {
            m_wfControl3D.RotateLeft();
            m_wfControl3D.Invalidate();
        }

        /// <summary>
        /// Навигация - поворот вправо
        /// </summary>
        private void OnNavigationControlRotateRight(object sender, EventArgs e)
        {
            m_wfControl3D.RotateRight();
            m_wfControl3D.Invalidate();
        }

        /// <summary>
        /// Навигация - поворот вверх
        /// </summary>
        private void OnNavigationControlRotateUp(object sender, EventArgs e)
        {
            m_wfControl3D.RotateUp();
            m_wfControl3D.Invalidate();
        }

        /// <summary>
        /// Навигация - поворот вниз
        /// </summary>
        private void OnNavigationControlRotateDown(object sender, EventArgs e)
        {
            m_wfControl3D.RotateDown();
            m_wfControl3D.Invalidate();
        }

        /// <summary>
        /// Анимация - активация точки обзора
        /// </summary>
        private void OnViewpointsControlActivateViewpoint(object sender, ViewpointEventArgs e)
        {
            // Depending on the setting, the camera is either animated to the chosen viewpoint or
            // switched to it at once; the control is invalidated in both cases.
            if (Viewer.Instance.Settings.AnimationBetweenViewpoints)
                this.m_viewpointManager.AnimateToViewpoint(e.Viewpoint);
            else
                this.m_viewpointManager.ActivateViewpoint(e.Viewpoint);
            this.Update3DControl();
        }

        /// <summary>
        /// Анимация - запуск анимации
        /// </summary>
        private void OnViewpointsControlStartAnimation(object sender, ViewpointsEventArgs e)
        {
            // Starts a tour over the viewpoint list supplied by the panel's event.
            this.m_viewpointManager.StartAnimation(e.Viewpoints);
        }

        /// <summary>
        /// Анимация - остановка анимации
        /// </summary>
        private void OnViewpointsControlStopAnimation(object sender, EventArgs e)
        {
            this.m_viewpointManager.StopAnimation(true);
        }

        /// <summary>
        /// Анимация - зацикленность включена
        /// </summary>
        private void OnViewpointsControlAnimatorLoopEnabled(object sender, EventArgs e)
        {
            // Only user-made changes reach settings; echoes raised while OnUpdateControls sets
            // IsLoopEnabled or IsFullScreenEnabled are ignored.
            if (!m_isUpdatingControls)
                Viewer.Instance.Settings.LoopAnimation = true;
        }

        /// <summary>
        /// Анимация - зацикленность выключена
        /// </summary>
        private void OnViewpointsControlAnimatorLoopDisabled(object sender, EventArgs e)
        {
            if (!m_isUpdatingControls)
                Viewer.Instance.Settings.LoopAnimation = false;
        }

        /// <summary>
        /// Анимация - полноэкранный режим включен
        /// </summary>
        private void OnViewpointsControlFullScreenEnabled(object sender, EventArgs e)
        {
            if (!m_isUpdatingControls)
                Viewer.Instance.Settings.FullScreen = true;
        }

        /// <summary>
        /// Анимация - полноэкранный режим выключен
        /// </summary>
        private void OnViewpointsControlFullScreenDisabled(object sender, EventArgs e)
        {
            if (!m_isUpdatingControls)
                Viewer.Instance.Settings.FullScreen = false;
        }

        /// <summary>
        /// Invalidate only queues a repaint; the Windows Forms paint message draws the scene later.
        /// </summary>
        private void Update3DControl()
        {
			this.m_wfControl3D.Invalidate();
        }

		/// <summary>
		/// обработка обновления под активности
		/// </summary>
		protected override void OnIsActiveChanged(IViewer document)
		{
			base.OnIsActiveChanged(document);
			// The document must be a Scene3DViewerDocument or null, since any other type makes the
			// direct cast throw InvalidCastException.
			this.c_document = (Scene3DViewerDocument)document;

			if (this.IsActive)
			{
                if (m_validContent)
                {
                    // Graphics must exist before the viewpoint manager, because the manager is
                    // built over the adapter's scene graph.
                    this.InitializeGraphics();
                    this.m_viewpointManager = new ViewpointManager(this.c_graphicDevice.SceneGraph);
                    this.m_viewpointManager.ViewpointActivated += this.OnViewpointManagerViewpointActivated;
                    this.m_viewpointManager.AnimationStarted += this.OnAnimationManagerAnimationStarted;
                    this.m_viewpointManager.AnimationStopped += this.OnAnimationManagerAnimationStopped;
                    this.m_viewpointManager.CameraUpdatedDuringAnimation += this.OnViewpointManagerCameraUpdatedDuringAnimation;
                    this.m_viewpointManager.ViewpointReachedDuringAnimation += this.OnViewpointManagerViewpointReachedDuringAnimation;

                    // The navigation control is taken out of the WPF overlay and handed to a
                    // wrapper built with the main window, which shows and hides it from then on.
                    OverlappedControl.Children.Remove(this.m_navigationControl);
                    this.m_navigationControlWrapper = new WFNavigationControlWrapper(
                        this.m_navigationControl,
                        Viewer.Instance.UIManager.MainWindow);


                    this.m_validContent = false;


                    // The context-menu events are subscribed inside the one-time block, so each
                    // handler is attached once.
                    this.m_wfControl3D.ContextMenuPopup += this.OnWfControl3D_ContextMenuPopup;
                    this.m_wfControl3D.FrontMenuItemClicked += this.OnWfControl3D_FrontMenuItemClicked;
                    this.m_wfControl3D.BackMenuItemClicked += this.OnWfControl3D_BackMenuItemClicked;
                    this.m_wfControl3D.RightMenuItemClicked += this.OnWfControl3D_RightMenuItemClicked;
                    this.m_wfControl3D.LeftMenuItemClicked += this.OnWfControl3D_LeftMenuItemClicked;
                    this.m_wfControl3D.CenterMenuItemClicked += this.OnWfControl3D_CenterMenuItemClicked;
                    this.m_wfControl3D.TopMenuItemClicked += this.OnWfControl3D_TopMenuItemClicked;
                    this.m_wfControl3D.FromTheSmallestWallClicked += this.m_wfControl3D_FromTheSmallestWallClicked;
                    this.m_wfControl3D.ToTheLargestWallClicked += this.m_wfControl3D_ToTheLargestWallClicked;
                    this.m_wfControl3D.ToTheBestCornerClicked += this.m_wfControl3D_ToTheBestCornerClicked;
                    this.m_wfControl3D.FromTheBestCornerClicked += this.m_wfControl3D_FromTheBestCornerClicked;
                    this.m_wfControl3D.ReflectionsMenuItemClicked += this.OnWfControl3D_ReflectionsMenuItemClicked;
                    this.m_wfControl3D.ShadowsMenuItemClicked += this.OnWfControl3D_ShadowsMenuItemClicked;
                    this.m_wfControl3D.FullScreenMenuItemClicked += this.OnWfControl3D_FullScreenMenuItemClicked;
                }


				// Runs on every activation, including the first, after the wrapper exists.
				this.m_navigationControlWrapper.Show();

			}
			else
			{
				// Deactivation stops any tour without user notification arguments differing from
				// the exit path, and hides the navigation wrapper.
				this.m_viewpointManager.StopAnimation(false);
				this.m_navigationControlWrapper.Hide();
			}


            // Settings are synced before the scene rebuild, on both activation and deactivation.
            this.OnUpdateControls();

			// Scene rebuild runs on both activation and deactivation, so m_viewpointManager and
			// c_graphicDevice must already exist here; deactivating before the first activation
			// reaches null fields.
			this.c_graphicDevice.SceneGraph.BeginEdit(true);
			try
			{
				// The tour is stopped before the viewpoint lists are cleared, and both lists are
				// cleared together so they stay in the same order.
				this.m_viewpointManager.StopAnimation(false);
				this.m_viewpointManager.Viewpoints.Clear();
				this.m_viewpointsControl.Viewpoints.Clear();

				// Clearing objects and lights and then advancing the generation gives the import a
				// new Generation value to tag the rebuilt content with.
				this.c_graphicDevice.SceneGraph.RemoveAllDrawingObjects();
				this.c_graphicDevice.SceneGraph.RemoveAllLights();
				this.c_graphicDevice.ChangeGeneration();

				if (this.c_document != null)
				{
                    List<ViewpointsAnimation.Viewpoint> viewpoints;
                    // The importer fills the scene graph from the document's scene image and
                    // returns the viewpoints it found.
                    Scene3DImporter.Import(c_graphicDevice.SceneGraph, c_graphicDevice.Generation, this.c_document.SceneImage, out viewpoints);
					foreach (var viewpoint in viewpoints)
					{
						// Each viewpoint is added to both lists in the same order, so an index
						// refers to the same viewpoint in the manager and the panel.
						this.m_viewpointManager.Viewpoints.Add(viewpoint);
						this.m_viewpointsControl.Viewpoints.Add(viewpoint);
					}

					// Index 0 expects the import to have produced at least one viewpoint.
					this.m_viewpointManager.ActivateViewpoint(0);
                    
				}
			}
			finally
			{
				// Ends the edit even if the import throws, so the scene graph does not stay locked
				// for editing.
				this.c_graphicDevice.SceneGraph.EndEdit();
			}

			this.Update3DControl();
		}


		/// <summary>
		/// Runs for each camera step of an animation: Refresh paints at once, UpdateLayout updates
		/// WPF layout, and DoEvents handles pending Windows Forms messages, including input,
		/// between steps.
		/// </summary>
		private void OnViewpointManagerCameraUpdatedDuringAnimation(object sender, EventArgs e)
		{
			// An inactive layout skips the redraw work.
			if (!this.IsActive)
				return;

			m_wfControl3D.Refresh();
            Viewer.Instance.MainWindow.UpdateLayout();
			System.Windows.Forms.Application.DoEvents();
		}
		#region DrawingSurface menu

		/// <summary>
		/// Just before the context menu opens, its check marks are synced from the current
		/// settings.
		/// </summary>
		private void OnWfControl3D_ContextMenuPopup(object sender, EventArgs e)
		{
			this.m_wfControl3D.IsReflectionChecked = Viewer.Instance.Settings.Reflection;
			this.m_wfControl3D.IsShadowsChecked = Viewer.Instance.Settings.EnableShadows;
			this.m_wfControl3D.IsFullScreenModeActive = Viewer.Instance.Settings.FullScreen;
		}


		/// <summary>
		/// Each view-menu item jumps at once, without animation, to a viewpoint chosen by type and
		/// then repaints.
		/// </summary>
		private void OnWfControl3D_TopMenuItemClicked(object sender, EventArgs e)
		{
			this.m_viewpointManager.ActivateViewpoint(ViewpointsAnimation.ViewpointType.Top);
			this.Update3DControl();
		}

		private void OnWfControl3D_CenterMenuItemClicked(object sender, EventArgs e)
		{
			this.m_viewpointManager.ActivateViewpoint(ViewpointsAnimation.ViewpointType.Center);
			this.Update3DControl();
		}

		private void OnWfControl3D_LeftMenuItemClicked(object sender, EventArgs e)
		{
			this.m_viewpointManager.ActivateViewpoint(ViewpointsAnimation.ViewpointType.Left);
			this.Update3DControl();
		}

		private void OnWfControl3D_RightMenuItemClicked(object sender, EventArgs e)
		{
			this.m_viewpointManager.ActivateViewpoint(ViewpointsAnimation.ViewpointType.Right);
			this.Update3DControl();
		}

		private void OnWfControl3D_BackMenuItemClicked(object sender, EventArgs e)
		{
			this.m_viewpointManager.ActivateViewpoint(ViewpointsAnimation.ViewpointType.Back);
			this.Update3DControl();
		}

		private void OnWfControl3D_FrontMenuItemClicked(object sender, EventArgs e)
		{
			this.m_viewpointManager.ActivateViewpoint(ViewpointsAnimation.ViewpointType.Front);
			this.Update3DControl();
		}

		private void m_wfControl3D_FromTheBestCornerClicked(object sender, EventArgs e)
		{
			this.m_viewpointManager.ActivateViewpoint(ViewpointsAnimation.ViewpointType.FromBestAngle);
			this.Update3DControl();
		}

		private void m_wfControl3D_ToTheBestCornerClicked(object sender, EventArgs e)
		{
			this.m_viewpointManager.ActivateViewpoint(ViewpointsAnimation.ViewpointType.ToBestAngle);
			this.Update3DControl();
		}

		private void m_wfControl3D_ToTheLargestWallClicked(object sender, EventArgs e)
		{
			this.m_viewpointManager.ActivateViewpoint(ViewpointsAnimation.ViewpointType.ToLargestWall);
			this.Update3DControl();
		}

		private void m_wfControl3D_FromTheSmallestWallClicked(object sender, EventArgs e)
		{
			this.m_viewpointManager.ActivateViewpoint(ViewpointsAnimation.ViewpointType.FromLeastWall);
			this.Update3DControl();
		}

		private void OnWfControl3D_ReflectionsMenuItemClicked(object sender, EventArgs e)
		{
			// The new setting is read from the clicked item's Checked state instead of being
			// toggled, so settings follow what the item shows.
			var menuItem = (ToolStripMenuItem)sender;
			if (menuItem != null)
			{
				Viewer.Instance.Settings.Reflection = menuItem.Checked;
				this.Update3DControl();
			}
		}

		private void OnWfControl3D_ShadowsMenuItemClicked(object sender, EventArgs e)
		{
			var menuItem = (ToolStripMenuItem)sender;
			if (menuItem != null)
			{
                Viewer.Instance.Settings.EnableShadows = menuItem.Checked;
				this.Update3DControl();
			}
		}


		private void OnWfControl3D_FullScreenMenuItemClicked(object sender, EventArgs e)
		{
			var menuItem = (ToolStripMenuItem)sender;
			if (menuItem != null)
			{
			    Viewer.Instance.Settings.FullScreen = menuItem.Checked;
				this.Update3DControl();
			}
		}

		#endregion DrawingSurface menu


		/// <summary>
		/// Performs the same redraw sequence as the during-animation camera handler, again only
		/// while the layout is active.
		/// </summary>
		private void OnAnimationManagerCameraUpdated(object sender, EventArgs e)
		{
			if (!this.IsActive)
				return;

			this.m_wfControl3D.Refresh();
			Viewer.Instance.MainWindow.UpdateLayout();
			System.Windows.Forms.Application.DoEvents();
		}

		/// <summary>
		/// Keeps the panel's selection in step with the viewpoint the manager activated.
		/// </summary>
		private void OnViewpointManagerViewpointActivated(object sender, ViewpointEventArgs e)
		{
			this.m_viewpointsControl.SelectViewpoint(e.Viewpoint);
		}

		private void OnViewpointManagerViewpointReachedDuringAnimation(object sender, ViewpointsEventArgs e)
		{
			// Selects the entry at index 1 of the event's list, so that list must hold at least
			// two viewpoints.
			this.m_viewpointsControl.SelectViewpoint(e.Viewpoints[1]);
		}

		private void OnAnimationManagerAnimationStopped(object sender, EventArgs e)
		{
			// Resets the panel's animating state, and shows the navigation panel again if the
			// start handler hid it.
			this.m_viewpointsControl.IsAnimating = false;

            if (m_navigationPanelVisibleBefore)
                m_navigationControl.Visibility = Visibility.Visible;
		}

		private void OnAnimationManagerAnimationStarted(object sender, EventArgs eventArgs)
		{
            // The menu check is used as the record of whether the navigation panel was visible
            // when the tour started.
            if (m_menuNavigationPanel.IsChecked)
            {
                m_navigationPanelVisibleBefore = true;
                m_navigationControl.Visibility = Visibility.Collapsed;
            }
		}

		private void InitializeGraphics()
		{
			// Dock Fill makes the Windows Forms control fill its WindowsFormsHost.
			this.m_wfControl3D = new WFControl3D
				{
					Dock = DockStyle.Fill
				};
			// Double-clicking the 3D surface toggles the full-screen setting.
			this.m_wfControl3D.MouseDoubleClick += (sender, args) => Viewer.Instance.Settings.FullScreen = !Viewer.Instance.Settings.FullScreen;
			this.c_graphicDevice = this.m_wfControl3D.ControlAdapter;

			var host = new WindowsFormsHost
			{
				Child = this.m_wfControl3D,
				VerticalAlignment = VerticalAlignment.Stretch,
				HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
			};

			this.Content.Child = host;
            // Advanced-mode availability is checked here, before OnUpdateControls reads it to
            // decide whether to force Simple rendering.
            Viewer.Instance.UIManager.IsAdvancedModeAvailable = VeltaZa.Rendering.AdvancedGeneration.CheckAvailabilityRecomended();
		    // The same handler serves activation and deactivation; Dispose removes both
		    // subscriptions.
		    Viewer.Instance.UIManager.MainWindow.Activated += this.OnMainWindowIsActiveChanged;
		    Viewer.Instance.UIManager.MainWindow.Deactivated += this.OnMainWindowIsActiveChanged;

		}

		private void OnMainWindowIsActiveChanged(object sender, EventArgs e)
		{
			// When the main window is activated or deactivated while this layout is active, a running
			// tour is stopped and the 3D control is enabled according to the window state.
			if (this.IsActive)
			{
				// When the main window is activated or deactivated, the tour is stopped and the 3D
				// control accepts input only while the main window is active.
				this.m_viewpointManager.StopAnimation(false);
				this.m_wfControl3D.Enabled = Viewer.Instance.UIManager.MainWindow.IsActive;
			}

		}


		/// <summary>
		/// Освобождает внутренние ресурсы
		/// </summary>
		public void Dispose()
		{
			// The null checks cover a layout that is disposed before its first activation created
			// these objects.
			if (this.m_viewpointManager != null)
				this.m_viewpointManager.StopAnimation(false);

			if (this.m_wfControl3D != null)
				this.m_wfControl3D.Dispose();

			// Removing the handlers stops the main window's events from referencing this layout
			// after disposal.
			Viewer.Instance.UIManager.MainWindow.Activated -= this.OnMainWindowIsActiveChanged;
			Viewer.Instance.UIManager.MainWindow.Deactivated -= this.OnMainWindowIsActiveChanged;
		}

		#endregion Private Members
		#endregion Internal Members
	}
}
