using System;

namespace WaveEngine.Editor.Launcher.Services
{
    public partial class LauncherSettings
    {
        public event EventHandler SettingChanged;

        public string LauncherTheme
        {
            // The casts throw if a stored value has a different type.
            get => ((string)(this["LauncherTheme"]));
            // UpdateValue receives only the value; the setting is the calling property's name.
            set => this.UpdateValue(value);
        }

        public string RecentFiles
        {
            get => ((string)(this["RecentFiles"]));
            set => this.UpdateValue(value);
        }

        public string Sources
        {
            get => ((string)(this["Sources"]));
            set => this.UpdateValue(value);
        }

        public bool UpgradeSettings
        {
            get => ((bool)(this["UpgradeSettings"]));
            set => this.UpdateValue(value);
        }

        public bool AutoUpdateLauncher
        {
            get => ((bool)(this["AutoUpdateLauncher"]));
            set => this.UpdateValue(value);
        }

        public bool IncludeGitIgnore
        {
            get => ((bool)(this["IncludeGitIgnore"]));
            set => this.UpdateValue(value);
        }
    }
}
