using System;
using System.Runtime.CompilerServices;

namespace WaveEngine.Editor.Launcher.Services
{
    /// <summary>
    /// Settings and FolderPath are get-only and are not set anywhere in this type.
    /// </summary>
    public class LauncherConfiguration
    {
        public LauncherSettings Settings { get; }

        public string FolderPath { get; }
    }

    public partial class LauncherSettings
    {
        public event EventHandler SettingChanged;

        public string LauncherTheme
        {
            // The casts throw if a stored value has a different type, or if a bool setting is
            // missing.
            get => ((string)(this["LauncherTheme"]));
            // UpdateValue receives only the value, so it has to resolve which setting is being
            // changed by other means.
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
