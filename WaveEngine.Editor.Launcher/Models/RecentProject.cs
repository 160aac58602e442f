/*
 * One recent-project entry: its path, pinned flag and last access time.
 */
using System;

namespace WaveEngine.Editor.Launcher.Models
{
    public class RecentProject
    {
        public string Path { get; set; }

        public bool IsPinned { get; set; }

        public DateTimeOffset LastAccess { get; set; }
    }
}
