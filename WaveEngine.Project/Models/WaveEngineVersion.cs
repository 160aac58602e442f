/*
 * Represents one editor release, identified only by its version string, and hands installed state,
 * install locations, sources and change notification to the version service it is given. Install
 * downloads the release zip into the service's folder for that version, extracts it there, writes
 * a marker file and deletes the zip, then has the service raise its change notification. Uninstall
 * and the template and editor path getters require the version to be installed and throw
 * InvalidOperationException otherwise. Equality, hashing and ordering use the version string
 * alone.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace WaveEngine.Project.Models
{
    /// <summary>
    /// WaveEngine version.
    /// </summary>
    public class WaveEngineVersion : IComparable, IComparable<WaveEngineVersion>, IEquatable<WaveEngineVersion>
    {
        /// <summary>
        /// Queried with the bare version string rather than with this object.
        /// </summary>
        private readonly WaveVersionService waveVersionService;

        /// <summary>
        /// Gets the version.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the version is installed.
        /// </summary>
        public bool Installed
        {
            get
            {
                // Asked afresh on each read and never cached.
                return this.waveVersionService.CheckVersionInstalled(this.Version);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngineVersion"/> class.
        /// </summary>
        /// <param name="version">WaveEngine version.</param>
        /// <param name="waveVersionService">WaveEngine version service.</param>
        public WaveEngineVersion(string version, WaveVersionService waveVersionService)
        {
            // No format check: any string, including null, is accepted; a null version only fails
            // later, for example in GetHashCode or CompareTo.
            this.Version = version;
            this.waveVersionService = waveVersionService;
        }

        /// <summary>
        /// Install this WaveEngine version.
        /// </summary>
        /// <param name="installProgress">Progress information during the download and install process.</param>
        /// <returns>Task of install process.</returns>
        public async Task Install(IProgress<InstallReport> installProgress)
        {
            // The notification fires only if InnerInstall finishes without throwing.
            await this.InnerInstall(installProgress);
            this.waveVersionService.FireInstalledVersionsChanged();
        }

        private async Task InnerInstall(IProgress<InstallReport> installProgress)
        {
            if (this.Installed)
            {
                throw new InvalidOperationException($"This WaveEngine Editor version is installed.");
            }

            var source = await this.waveVersionService.FindVersionSource(this.Version).ConfigureAwait(false);

            // A null source means no available source offers this version, and nothing has been
            // written yet.
            if (source == null)
            {
                throw new InvalidOperationException("Not available source to install this version.");
            }

            var versionInstallPath = this.waveVersionService.GetVersionInstallPath(this.Version);
            // Clears any leftover folder so ZipFile.ExtractToDirectory, which throws on files that
            // already exist, starts from an empty directory.
            if (Directory.Exists(versionInstallPath))
            {
                Directory.Delete(versionInstallPath, true);
            }

            Directory.CreateDirectory(versionInstallPath);

            string downloadFileName = Path.Combine(versionInstallPath, this.Version + ".zip");
            // Closed before extraction because the FileShare.None handle would block ZipFile from
            // opening the zip.
            using (var fileStream = new FileStream(downloadFileName, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
            {
                var downloadProgress = new Progress<DownloadReport>(x => installProgress.Report(InstallReport.FromReportDownload(x)));
                await source.DownloadVersionAsync(fileStream, this.Version, downloadProgress).ConfigureAwait(false);
                await fileStream.FlushAsync().ConfigureAwait(false);
            }

            // One extract report replaces download progress, since the synchronous extraction
            // reports nothing while it runs.
            installProgress.Report(InstallReport.ExtractReport());

            // Extracting the version zip file.
            ZipFile.ExtractToDirectory(downloadFileName, versionInstallPath);

            // Written only after extraction succeeds, so an install that throws earlier leaves
            // extracted files but no marker.
            var installedFile = this.waveVersionService.GetVersionInstalledFile(this.Version);
            using (StreamWriter file = File.CreateText(installedFile))
            {
                await file.WriteLineAsync($"Version isntalled: {DateTimeOffset.Now}").ConfigureAwait(false);
            }

            // Delete downloaded file.
            File.Delete(downloadFileName);
        }

        /// <summary>
        /// Uninstall this WaveEngine version.
        /// </summary>
        /// <returns>Uninstall process task.</returns>
        public Task Uninstall()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException($"This WaveEngine Editor version is not installed.");
            }

            // Deletes the version folder recursively and synchronously; the returned task is
            // already complete.
            Directory.Delete(this.waveVersionService.GetVersionInstallPath(this.Version), true);
            this.waveVersionService.FireInstalledVersionsChanged();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets this WaveEngine version templates folder.
        /// </summary>
        /// <returns>Templates folder.</returns>
        public string GetTemplatesFolder()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException($"This WaveEngine Editor version is not installed.");
            }

            // Builds the path without checking that the Templates folder exists.
            return Path.Combine(this.waveVersionService.GetVersionInstallPath(this.Version), "Templates");
        }

        /// <summary>
        /// Gets this WaveEngine editor executable path.
        /// </summary>
        /// <returns>WaveEngine editor executable path.</returns>
        public string GetEditorPath()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException($"This WaveEngine Editor version is not installed.");
            }

            // Builds the install path plus Editor\WaveEngine.Editor.WPF.exe without checking that
            // the file exists.
            return Path.Combine(this.waveVersionService.GetVersionInstallPath(this.Version), "Editor", "WaveEngine.Editor.WPF.exe");
        }

        /// <inheritdoc/>
        public bool Equals(WaveEngineVersion other)
        {
            return this.Version == other?.Version;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as WaveEngineVersion);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return this.Version.GetHashCode();
        }

        /// <inheritdoc/>
        public int CompareTo(WaveEngineVersion other)
        {
            // Culture-sensitive string order, not numeric: 2.10 sorts before 2.9 because the
            // character 1 comes before 9; a null other returns 1.
            return this.Version.CompareTo(other?.Version);
        }

        /// <inheritdoc/>
        public int CompareTo(object obj)
        {
            // Non-version objects become null and therefore compare as smaller than this instance.
            return this.CompareTo(obj as WaveEngineVersion);
        }
    }
}
