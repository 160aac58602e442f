/*
 * Stores the user's package source URIs as a JSON array in "WaveEngine.Sources.config" inside a
 * ".waveengine" folder under the user profile. The constructor creates that folder if needed and
 * resolves the file path that GetSourcesUri reads and SaveSourcesUri overwrites; GetDefaultSources
 * returns a fixed single-entry list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace WaveEngine.Project
{
    public class DefaultWaveSourcesService : WaveSourcesService
    {
        private string baseSourcesPath;

        public DefaultWaveSourcesService()
        {
            this.baseSourcesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".waveengine");
            if (!Directory.Exists(this.baseSourcesPath))
            {
                DirectoryInfo dir = Directory.CreateDirectory(this.baseSourcesPath);
                // The hidden attribute is set only when the folder is created here, not on a
                // folder that already exists.
                dir.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }

            // From here on the field holds the config file path, not the folder.
            this.baseSourcesPath = Path.Combine(this.baseSourcesPath, "WaveEngine.Sources.config");
        }

        public override List<string> GetDefaultSources()
        {
            return new List<string>
            {
                "https://packages.example/preview"
            };
        }

        public override List<string> GetSourcesUri()
        {
            if (File.Exists(this.baseSourcesPath))
            {
                // A file containing JSON "null" yields an empty list; malformed JSON throws.
                return JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(this.baseSourcesPath)) ?? new List<string>();
            }
            else
            {
                return new List<string>();
            }
        }

        public override void SaveSourcesUri(List<string> sources)
        {
            string jsonSources = JsonConvert.SerializeObject(sources);
            // Replaces the whole file; a null list is written as "null", which GetSourcesUri reads
            // back as an empty list.
            File.WriteAllText(this.baseSourcesPath, jsonSources);
        }
    }
}
