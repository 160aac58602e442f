/*
 * Loads the project template list from templates.json in the given folder. It falls back to a
 * templates.json relative to the current working directory, and returns null when neither exists.
 */
using System.Collections.Generic;
using System.IO;
using WaveEngine.Project.Models;
using Newtonsoft.Json;

namespace WaveEngine.Project
{
    public class TemplatesService
    {
        private readonly string templatesFileName = "templates.json";

        public List<ProjectTemplate> GetTemplates(string baseTemplatesPath)
        {
            var filePath = Path.Combine(baseTemplatesPath, this.templatesFileName);
            if (File.Exists(filePath))
            {
                return JsonConvert.DeserializeObject<List<ProjectTemplate>>(File.ReadAllText(filePath));
            }
            else if (File.Exists(this.templatesFileName))
            {
                return JsonConvert.DeserializeObject<List<ProjectTemplate>>(File.ReadAllText(this.templatesFileName));
            }

            return null;
        }
    }
}
