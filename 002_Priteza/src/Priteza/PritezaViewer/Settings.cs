using System;

namespace Priteza.PritezaViewer
{
    /// <summary>
    /// The viewer's settings; a change raises SettingsChanged.
    /// </summary>
    public class Settings
    {
        private bool m_fullScreen;

        public event EventHandler<SettingChangedEventArgs> SettingsChanged;

        public bool FullScreen
        {
            get { return m_fullScreen; }
            set
            {
                if (m_fullScreen == value)
                {
                    return;
                }
                m_fullScreen = value;
                if (SettingsChanged != null)
                {
                    SettingsChanged(this, new SettingChangedEventArgs("FullScreen"));
                }
            }
        }
    }
}
