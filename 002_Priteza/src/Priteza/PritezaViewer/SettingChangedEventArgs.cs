using System;

namespace Priteza.PritezaViewer
{
    public class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(string settingName)
        {
            SettingName = settingName;
        }

        public string SettingName { get; private set; }
    }
}
