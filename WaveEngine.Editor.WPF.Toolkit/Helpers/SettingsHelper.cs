using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace WaveEngine.Editor.WPF.Toolkit.Helpers
{
    /// <summary>
    /// Named settings of the user, kept as JSON in a folder of their own under the local
    /// application data folder, and read back when created.
    /// </summary>
    public class SettingsHelper
    {
        private readonly string filePath;

        public SettingsHelper(string name)
        {
            this.FolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "WaveEngine", name);
            Directory.CreateDirectory(this.FolderPath);
            this.filePath = Path.Combine(this.FolderPath, "settings.json");
            if (File.Exists(this.filePath))
            {
                this.Values = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(this.filePath));
            }

            this.Values ??= new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets the folder that holds the settings file.
        /// </summary>
        public string FolderPath { get; }

        /// <summary>
        /// Gets the settings: strings, numbers and booleans by name.
        /// </summary>
        public Dictionary<string, object> Values { get; }

        public void Save()
        {
            File.WriteAllText(this.filePath, JsonConvert.SerializeObject(this.Values, Formatting.Indented));
        }
    }
}
