// Stand-in for SharpINI (the package is not served here): reads INI text into sections of
// key/value strings.
using System;
using System.Collections.Generic;
using System.IO;

namespace SharpINI
{
    public static class INIReader
    {
        /// <summary>
        /// Reads "[Section]" and "key=value" lines; names are matched without regard to case, blank
        /// lines and lines starting with ';' or '#' are skipped, and keys before any section go to
        /// the section "".
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> ReadINI(string text)
        {
            var sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            var section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            sections[string.Empty] = section;

            using (var reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    {
                        continue;
                    }

                    if (line[0] == '[' && line[line.Length - 1] == ']')
                    {
                        string name = line.Substring(1, line.Length - 2).Trim();
                        if (!sections.TryGetValue(name, out section))
                        {
                            section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            sections[name] = section;
                        }
                    }
                    else
                    {
                        int equals = line.IndexOf('=');
                        if (equals > 0)
                        {
                            section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                        }
                    }
                }
            }

            return sections;
        }
    }
}
