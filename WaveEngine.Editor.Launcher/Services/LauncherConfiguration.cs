/*
 * Loads the "Launcher" settings store once and wraps its values in LauncherSettings. Any
 * SettingChanged raised by that object saves the whole store, so callers only need to assign
 * properties.
 */
using WaveEngine.Editor.WPF.Toolkit.Helpers;

namespace WaveEngine.Editor.Launcher.Services
{
    public class LauncherConfiguration
    {
        private SettingsHelper userSettings;

        public LauncherSettings Settings { get; private set; }

        public string FolderPath => this.userSettings?.FolderPath;

        public LauncherConfiguration()
        {
            this.userSettings = new SettingsHelper("Launcher");
            this.Settings = new LauncherSettings(this.userSettings.Values);
            this.Settings.SettingChanged += this.User_SettingChanged;
        }

        private void User_SettingChanged(object sender, System.EventArgs e)
        {
            this.userSettings.Save();
        }
    }
}
