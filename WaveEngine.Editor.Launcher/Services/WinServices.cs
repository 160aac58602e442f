using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using SharpINI;

namespace WaveEngine.Editor.Launcher.Services
{
    /// <summary>
    /// Win32 Native interactions support for Launcher.
    /// </summary>
    public static class WinServices
    {
        /// <summary>
        /// SW_RESTORE = 9
        /// Activates and displays the window.If the window  is minimized or   maximized, the system restores it to its original size and position.
        /// An application should specify this flag when restoring a minimized window.
        /// </summary>
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Gets the command line of the given process.
        /// Support win32.
        /// </summary>
        /// <returns>
        /// The command line; otherwise, <c>null</c>.
        /// </returns>
        public static string GetCommandLine(Process process)
        {
            string cmdLine = null;
            using (var searcher = new ManagementObjectSearcher(
                     $"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {process.Id}"))
            {
                using (var results = searcher.Get())
                using (var objects = results.GetEnumerator())
                {
                    if (objects.MoveNext())
                    {
                        using (var current = objects.Current)
                        {
                            cmdLine = current["CommandLine"]?.ToString();
                        }
                    }
                }
            }

            return cmdLine;
        }

        public static string GetModelAppId()
        {
            string modelAppid;
            if (TryReadModelAppIdFromIni(out modelAppid))
            {
                SetCurrentProcessExplicitAppUserModelID(modelAppid);
            }
            else if (!TryGetCurrentProcessExplicitAppUserModelID(out modelAppid))
            {
                modelAppid = GetHashString(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                SetCurrentProcessExplicitAppUserModelID(modelAppid);
            }

            return modelAppid;
        }

        /// <summary>
        /// Attempt to read AppUserModelID from an adjacent .ini file.
        /// </summary>
        private static bool TryReadModelAppIdFromIni(out string appModelId)
        {
            try
            {
                var iniFile = Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".ini");
                if (File.Exists(iniFile))
                {
                    using (StreamReader reader = new StreamReader(iniFile))
                    {
                        var iniData = INIReader.ReadINI(reader.ReadToEnd());
                        appModelId = iniData["Identifiers"]["AppUserModelID"];
                        return !string.IsNullOrEmpty(appModelId);
                    }
                }
            }
            catch
            {
                // Silence exception
            }

            appModelId = null;
            return false;
        }

        /// <summary>
        /// <see cref="GetCurrentProcessExplicitAppUserModelID(out string)"/>..
        /// </summary>
        private static bool TryGetCurrentProcessExplicitAppUserModelID(out string appId)
        {
            try
            {
                GetCurrentProcessExplicitAppUserModelID(out appId);
                return !string.IsNullOrEmpty(appId);
            }
            catch
            {
                // Silence exception
            }

            appId = null;
            return false;
        }

        /// <summary>
        /// Brings the specified process to front.
        /// </summary>
        public static void BringProcessToFront(Process process)
        {
            IntPtr handle = process.MainWindowHandle;
            if (IsIconic(handle))
            {
                _ = ShowWindow(handle, SW_RESTORE);
            }

            _ = SetForegroundWindow(handle);
        }

        /// <summary>
        /// Get a hash from a given string.
        /// </summary>
        /// <param name="inputString">The input string.</param>
        /// <returns>The hash string.</returns>
        private static string GetHashString(string inputString)
        {
            using (var hasher = SHA256.Create())
            {
                var sb = new StringBuilder();
                foreach (byte b in hasher.ComputeHash(Encoding.UTF8.GetBytes(inputString)))
                {
                    sb.Append(b.ToString("X2"));
                }

                return sb.ToString();
            }
        }

        #region Win32 API

        /// <summary>
        /// Determines whether the specified window is minimized (iconic).
        /// </summary>
        /// <param name="handle">The pointer to Window handle.</param>
        /// <returns>True if the window is minimized.</returns>
        [DllImport("User32.dll")]
        private static extern bool IsIconic(IntPtr handle);

        /// <summary>
        /// Sets the specified window's show state.
        /// </summary>
        /// <param name="handle">The pointer to Window handle.</param>
        /// <param name="nCmdShow">
        /// Controls how the window is to be shown.
        /// This parameter is ignored the first time an application calls ShowWindow,
        /// if the program that launched the application provides a STARTUPINFO structure.
        /// Discover more at <see href="https://docs.microsoft.com/en-us/windows/desktop/api/winuser/nf-winuser-showwindow"/>.
        /// </param>
        /// <returns>
        /// True if the window was previously visible;
        /// False if the window was previously hidden.
        /// </returns>
        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr handle, int nCmdShow);

        /// <summary>
        /// Brings the thread that created the specified window into the foreground and activates the window.
        /// Keyboard input is directed to the window, and various visual cues are changed for the user.
        /// </summary>
        /// <param name="handle">The pointer to Window handle.</param>
        /// <returns>
        /// True if the window was brought to the foreground.
        /// False If the window was not brought to the foreground.
        /// </returns>
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);

        /// <summary>
        /// Sets the current process AppUserModelID.
        /// <para>
        /// The AppUserModelID is used by the OS for grouping, Jump Lists, and pinning to the taskbar.
        /// This should be set explicitly for windows that will be pinned to the taskbar by the user;
        /// otherwise, it is required for proper grouping and icon association.
        /// </para>
        /// See <see href="https://docs.microsoft.com/en-us/windows/win32/api/shobjidl_core/nf-shobjidl_core-setcurrentprocessexplicitappusermodelid"/>
        /// </summary>
        /// <param name="appID">
        /// The <paramref name="appID"/> is expected to follow the format &lt;CompanyName&gt;.&lt;ProductName&gt;.&lt;SubProduct&gt;.&lt;VersionInformation&gt;
        /// (with a maximum length of 128 characters).
        /// For example: "CompanyName.ProductName.SubProduct.VersionInformation".
        /// </param>
        [DllImport("shell32.dll", SetLastError = true)]
        private static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string appID);

        /// <summary>
        /// Gets the current process AppUserModelID.
        /// </summary>
        /// <param name="appID">
        /// The appID to be retrived expected to follow the format &lt;CompanyName&gt;.&lt;ProductName&gt;.&lt;SubProduct&gt;.&lt;VersionInformation&gt;
        /// (with a maximum length of 128 characters).
        /// For example: "CompanyName.ProductName.SubProduct.VersionInformation".
        /// </param>
        [DllImport("shell32.dll")]
        private static extern void GetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] out string appID);

        #endregion
    }
}
