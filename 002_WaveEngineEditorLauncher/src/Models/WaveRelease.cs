using System;

namespace WaveEngine.Editor.Launcher.Models
{
    public class WaveRelease
    {
        public string Name { get; set; }

        public string URL { get; set; }

        public int Size { get; set; }

        /// <summary>
        /// Hash of the download as text; its format is not checked here.
        /// </summary>
        public string MD5 { get; set; }

        public Version Version { get; set; }
    }
}
