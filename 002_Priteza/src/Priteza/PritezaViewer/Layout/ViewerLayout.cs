/*
 * Base for a viewer layout control. At construction each instance subscribes to the viewer
 * singleton's Initialized and Exit events, and once initialized it also subscribes to settings
 * changes. Activate marks the layout active, passes the document to OnIsActiveChanged and then
 * calls OnUpdateControls. Deactivate clears the flag and passes null. Settings changes refresh
 * only an active layout, and exit deactivates it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Priteza.PritezaViewer.Document;

namespace Priteza.PritezaViewer.Layout
{
    public class ViewerLayout : UserControl
    {
        public ViewerLayout()
        {
            Viewer.Instance.Initialized += OnPritezaViewerInitialized;
            Viewer.Instance.Exit += OnPritezaViewerExit;
        }

        public virtual PropertiesContent PropertiesContent
        {
            get;
            protected set;
        }

        public bool IsActive { get; private set; }

        public void Activate(IViewerDocument document)
        {
            IsActive = true;
            OnIsActiveChanged(document);
            OnUpdateControls();
        }

        public void Deactivate()
        {
            IsActive = false;
            OnIsActiveChanged(null);
        }

        protected virtual void OnIsActiveChanged(IViewerDocument document)
        {}

        protected virtual void OnUpdateControls()
        {}

        private void OnPritezaViewerInitialized(object sender, EventArgs e)
        {
            // The settings object is subscribed only after the viewer reports Initialized, not in
            // the constructor.
            Viewer.Instance.Settings.SettingsChanged += OnPritezaViewerSettingsChanged;
        }

        private void OnPritezaViewerSettingsChanged(object sender, SettingChangedEventArgs settingChangedEventArgs)
        {
            if (IsActive)
            {
                OnUpdateControls();
            }
        }

        private void OnPritezaViewerExit(object sender, ExitEventArgs exitEventArgs)
        {
            if (IsActive)
            {
                Deactivate();
            }
        }
    }
}
