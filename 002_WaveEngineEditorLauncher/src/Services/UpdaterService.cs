using Microsoft.Win32;
using System;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using WaveEngine.Editor.Launcher.Models;

namespace WaveEngine.Editor.Launcher.Services
{
    public class UpdaterService
    {
        public event EventHandler LauncherUpdateAvailableVersionChanged;

        /// <summary>
        /// Get-only, so this type never sets it.
        /// </summary>
        public WaveRelease LauncherUpdateAvailableVersion { get; }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void InstallUpdate()
        {
        }

        /// <summary>
        /// Reads the assembly version, not the file or product version that ProjectStartService
        /// uses.
        /// </summary>
        public Version GetCurrentVersion() => Assembly.GetExecutingAssembly().GetName().Version;
    }
}
