using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace WaveEngine.Editor.Launcher.Services
{
    /// <summary>
    /// The launcher's settings, read from and written to the settings store's values.
    /// </summary>
    public partial class LauncherSettings
    {
        /// <summary>
        /// What a setting reads before it is first stored.
        /// </summary>
        private static readonly Dictionary<string, object> Defaults = new Dictionary<string, object>
        {
            { nameof(LauncherTheme), "Dark" },
            { nameof(RecentFiles), "[]" },
            { nameof(Sources), "[]" },
            { nameof(UpgradeSettings), false },
            { nameof(AutoUpdateLauncher), false },
            { nameof(IncludeGitIgnore), false },
        };

        private readonly IDictionary<string, object> values;

        public LauncherSettings(IDictionary<string, object> values)
        {
            this.values = values;
        }

        public object this[string name] => this.values.TryGetValue(name, out var value) ? value : Defaults[name];

        private void UpdateValue(object value, [CallerMemberName] string name = null)
        {
            this.values[name] = value;
            this.SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
