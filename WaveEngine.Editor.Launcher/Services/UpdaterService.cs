/*
 * Checks a remote INI release description for a newer launcher build, downloads and MD5-checks its
 * installer in the temp folder, and runs it when the app closes. Initialize drives the flow.
 * CheckUpdates reads the file at the EditorUpdateUrl setting, MustUpdateToRelease compares
 * versions, and GetAndCheckReleaseAsync fetches the installer. On success, the release is
 * published through LauncherUpdateAvailableVersion and an OnClose handler is hooked that runs the
 * installer silently if auto-update is on. InstallUpdate removes that handler, calls Close and
 * then hooks one that also passes -runAfterUpdate. A debugger or a 1.x version blocks updating.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using SharpINI;
using WaveEngine.Editor.Launcher.Models;

namespace WaveEngine.Editor.Launcher.Services
{
    public class UpdaterService
    {
        /// <summary>
        /// One static client is shared by every instance for both the release file and the
        /// installer download.
        /// </summary>
        private static HttpClient httpClient = new HttpClient();
        private string updateUrl;
        private string installerPath;
        private WaveRelease launcherUpdateAvailableVersion;

        private readonly LauncherConfiguration launcherConfiguration;
        private readonly IAppService appService;

        public event EventHandler LauncherUpdateAvailableVersionChanged;

        public WaveRelease LauncherUpdateAvailableVersion
        {
            get
            {
                return this.launcherUpdateAvailableVersion;
            }

            private set
            {
                this.launcherUpdateAvailableVersion = value;
                // Raised on every assignment, even when the same release is set again.
                LauncherUpdateAvailableVersionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public UpdaterService(NameValueCollection settingsValues, LauncherConfiguration launcherConfiguration, IAppService appService)
        {
            this.updateUrl = settingsValues["EditorUpdateUrl"];
            this.launcherConfiguration = launcherConfiguration;
            this.appService = appService;
        }

        /// <summary>
        /// The caller gets control back at the first await. ConfigureAwait(true) resumes on the
        /// caller's context, so the property change event and the OnClose hook happen there.
        /// </summary>
        public async void Initialize()
        {
            var newWaveRelease = await this.CheckUpdates().ConfigureAwait(true);
            if (newWaveRelease != null && !this.IsDevelopmentEnvironment())
            {
                this.installerPath = await this.GetAndCheckReleaseAsync(newWaveRelease).ConfigureAwait(true);
                // Null means the download or hash check failed, so nothing is published and
                // nothing runs on close.
                if (this.installerPath != null)
                {
                    this.LauncherUpdateAvailableVersion = newWaveRelease;

                    this.appService.OnClose += this.AppService_OnCloseAutoUpdate;
                }
            }
        }

        private void AppService_OnCloseAutoUpdate(object sender, EventArgs e)
        {
            // installerPath?.Any() == true is false for both a null and an empty path.
            if (this.launcherConfiguration.Settings.AutoUpdateLauncher &&
                this.installerPath?.Any() == true)
            {
                // The setting is read at close time, so a change made during the session still
                // takes effect.
                Process.Start(this.installerPath, "/silent");
            }
        }

        private async Task<WaveRelease> CheckUpdates()
        {
            try
            {
                using (var stream = await httpClient.GetStreamAsync(this.updateUrl).ConfigureAwait(true))
                {
                    // Returns a release only when it is newer than the running build. Any failure
                    // while fetching or reading is logged, and null is returned.
                    var release = this.ReadReleaseInfoFromStream(stream);
                    if (this.MustUpdateToRelease(release))
                    {
                        return release;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error checking updates: " + ex);
            }

            return null;
        }

        private WaveRelease ReadReleaseInfoFromStream(System.IO.Stream contentStream)
        {
            try
            {
                using (StreamReader reader = new StreamReader(contentStream))
                {
                    // The file needs a WaveEngine section holding Name, URL, Size, MD5 and
                    // Version; any failure to read them is logged, and null is returned.
                    var iniFile = INIReader.ReadINI(reader.ReadToEnd());
                    if (!iniFile.ContainsKey("WaveEngine"))
                    {
                        return null;
                    }

                    var releaseSectionKeys = iniFile["WaveEngine"];

                    string name = releaseSectionKeys["Name"];
                    string url = releaseSectionKeys["URL"];
                    int size = Convert.ToInt32(releaseSectionKeys["Size"]);
                    // Lowercased to match the lowercase hex that CheckMD5 produces.
                    string md5 = releaseSectionKeys["MD5"].ToLowerInvariant();
                    Version version = Version.Parse(releaseSectionKeys["Version"].Split('-').FirstOrDefault());

                    return new WaveRelease()
                    {
                        Name = name,
                        URL = url,
                        Version = version,
                        Size = size,
                        MD5 = md5,
                    };
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error parsing release info file from updater: " + ex);
                return null;
            }
        }

        public void InstallUpdate()
        {
            // Removes the auto-update handler so the installer is not also started with only
            // "/silent".
            this.appService.OnClose -= this.AppService_OnCloseAutoUpdate;
            this.appService.Close();

            this.appService.OnClose += this.AppService_OnCloseUpdate;
        }

        private void AppService_OnCloseUpdate(object sender, EventArgs e)
        {
            Process.Start(this.installerPath, "/silent -runAfterUpdate");
        }

        public Version GetCurrentVersion()
        {
            // The running build is identified by the entry assembly's version.
            return System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
        }

        private bool MustUpdateToRelease(WaveRelease waveRelease)
        {
            var currentVersion = this.GetCurrentVersion();
            return !this.IsDevelopmentEnvironment() && waveRelease != null && waveRelease.Version > currentVersion;
        }

        private bool IsDevelopmentEnvironment()
        {
            var currentVersion = this.GetCurrentVersion();
            // A major version of 1 is treated as a development build, just like an attached
            // debugger.
            return Debugger.IsAttached || currentVersion.Major == 1;
        }

        /// <summary>
        /// Downloads the installer of the given release to the temp folder and checks its MD5.
        /// </summary>
        /// <param name="release">The release to download.</param>
        /// <returns>The path to the downloaded installer; otherwise, <c>null</c>.</returns>
        private async Task<string> GetAndCheckReleaseAsync(WaveRelease release)
        {
            if (release == null)
            {
                throw new ArgumentNullException(nameof(release));
            }

            try
            {
                // The version in the file name lets an installer from an earlier run be reused,
                // after its hash is checked again below.
                string fileName = string.Format("WaveLauncherInstaller{0}.exe", release.Version);
                string downloadPath = Path.Combine(Path.GetTempPath(), fileName);
                if (!File.Exists(downloadPath))
                {
                    // Send download request to the server
                    using (HttpResponseMessage response = await httpClient.GetAsync(release.URL, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    {
                        // ResponseHeadersRead lets the body stream straight to disk. A failure
                        // status throws here and ends in the catch, which returns null.
                        response.EnsureSuccessStatusCode();

                        // Read content as a stream
                        using (var contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            // Write to a file stream
                            using (var destStream = new FileStream(downloadPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                            {
                                await contentStream.CopyToAsync(destStream).ConfigureAwait(false);
                            }
                        }
                    }
                }

                // Check that the file has the correct MD5
                if (this.CheckMD5(downloadPath, release.MD5))
                {
                    // The file is kept in the temp folder; the close handlers start it from this
                    // path.
                    return downloadPath;
                }
                else
                {
                    // Each mismatch deletes the file and calls this method again after 5 seconds,
                    // so the download repeats until the hash matches or a step throws.
                    Trace.TraceWarning("MD5 mismatch! Removing existing file and trying to download again in 5 seconds.");
                    File.Delete(downloadPath);
                    await Task.Delay(5000).ConfigureAwait(false);

                    return await this.GetAndCheckReleaseAsync(release).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error getting updates: " + ex);
                return null;
            }
        }

        private bool CheckMD5(string filename, string hashToMatch)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filename))
                {
                    // BitConverter gives dash-separated uppercase pairs; removing the dashes and
                    // lowercasing gives the same form as the stored MD5.
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant() == hashToMatch;
                }
            }
        }
    }
}
