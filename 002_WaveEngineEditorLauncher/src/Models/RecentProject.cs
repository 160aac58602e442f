using System;

namespace WaveEngine.Editor.Launcher.Models
{
    public class RecentProject
    {
        public string Path { get; set; }

        public bool IsPinned { get; set; }

        /// <summary>
        /// Local and UTC times both appear here, so compare values by instant, not by clock fields.
        /// </summary>
        public DateTimeOffset LastAccess { get; set; }
    }
}
