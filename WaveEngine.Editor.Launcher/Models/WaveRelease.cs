/*
 * One release description read from the update INI file: name, download URL, size, MD5 and
 * version.
 */
using System;

namespace WaveEngine.Editor.Launcher.Models
{
    public class WaveRelease
    {
        public string Name { get; set; }

        public string URL { get; set; }

        public int Size { get; set; }

        public string MD5 { get; set; }

        public Version Version { get; set; }
    }
}
