/*
 * Lists, locates and tracks editor versions. Available versions come from every source of a
 * WaveSourcesService, merged with version-named folders under the hidden
 * ~/.waveengine/WaveEngine.Editor directory. They are cached in a lazily started task that is
 * rebuilt when sources change, when installs change or after a failed query. A version counts as
 * installed when both its folder and its ".installed" marker file exist. FindVersionSource queries
 * all sources in parallel and returns one that reports the requested version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WaveEngine.Project.Models;

namespace WaveEngine.Project
{
    public class WaveVersionService
    {
        private readonly WaveSourcesService waveSourcesService;

        /// <summary>
        /// The Lazy defers the query until the first GetAvailableVersions call. Its default
        /// thread-safe mode lets concurrent callers share one task.
        /// </summary>
        private Lazy<Task<IEnumerable<WaveEngineVersion>>> availableVersionsTask;

        private string baseVersionInstallPath;

        public event EventHandler InstalledVersionsChanged;

        public WaveVersionService()
            : this(new DefaultWaveSourcesService())
        {
        }

        public WaveVersionService(WaveSourcesService waveSourcesService)
        {
            this.waveSourcesService = waveSourcesService;
            this.waveSourcesService.SourcesChanged += this.WaveSourcesService_SourcesChanged;

            this.ClearAvailableVersionsCache();

            this.baseVersionInstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".waveengine");

            if (!Directory.Exists(this.baseVersionInstallPath))
            {
                DirectoryInfo info = Directory.CreateDirectory(this.baseVersionInstallPath);
                // The hidden attribute is set only when the folder is created here; an existing
                // folder keeps its attributes.
                info.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }

            this.baseVersionInstallPath = Path.Combine(this.baseVersionInstallPath, "WaveEngine.Editor");

            Directory.CreateDirectory(this.baseVersionInstallPath);
        }

        private void WaveSourcesService_SourcesChanged(object sender, EventArgs e)
        {
            this.ClearAvailableVersionsCache();
        }

        private void ClearAvailableVersionsCache()
        {
            // Task.Run starts the query on the thread pool the first time Value is read.
            this.availableVersionsTask = new Lazy<Task<IEnumerable<WaveEngineVersion>>>(() => Task.Run(() => this.InnerGetAvailableVersions()));
        }

        public void ClearNugetHttpCache()
        {
            try
            {
                // Starts "dotnet nuget locals http-cache --clear" and does not wait for it to
                // finish. If the process cannot start, the error is ignored.
                ProcessStartInfo info = new ProcessStartInfo("dotnet")
                {
                    UseShellExecute = true,
                    Arguments = "nuget locals http-cache --clear",
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                };

                Process.Start(info);
            }
            catch (Exception)
            {
            }
        }

        public async Task<WaveEngineSource> FindVersionSource(string projectVersion)
        {
            // Starts every source's version query at once. Each task yields its source if the list
            // holds the exact version string, and null otherwise.
            List<Task<WaveEngineSource>> resultTasks = (await this.waveSourcesService.GetSourcesAsync()).Select(async source =>
             {
                 var versions = await source.GetAvailableVersionsAsync().ConfigureAwait(false);

                 return versions.Any(x => x == projectVersion) ? source : null;
             }).ToList();

            // Returns the first source to finish with a match, which is not necessarily the first
            // in list order. An exception from an awaited query propagates out. The method returns
            // null when no source matches.
            while (resultTasks.Count > 0)
            {
                // Wait for the first completed result.
                Task<WaveEngineSource> resultTask = await Task.WhenAny(resultTasks);

                // Once the task is completed, remove it from the list
                // so we can await for the next task
                resultTasks.Remove(resultTask);

                // Await for the task => Remoces the overhead of passing
                // through the entire list again it we got what we are looking for
                WaveEngineSource source = await resultTask;

                if (source != null)
                {
                    return source;
                }
            }

            return null;
        }

        public void FireInstalledVersionsChanged()
        {
            // The NuGet cache is cleared and the version cache rebuilt before listeners are
            // notified, so handlers that query versions start a fresh query.
            this.ClearNugetHttpCache();

            this.ClearAvailableVersionsCache();

            this.InstalledVersionsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CheckVersionInstalled(string version)
        {
            string installPath = this.GetVersionInstallPath(version);

            string installedFile = this.GetVersionInstalledFile(version);

            // A folder without the marker file counts as not installed.
            return Directory.Exists(installPath) && File.Exists(installedFile);
        }

        public string GetVersionInstallPath(string version)
        {
            return Path.Combine(this.baseVersionInstallPath, version);
        }

        public string GetVersionInstalledFile(string version)
        {
            return Path.Combine(this.GetVersionInstallPath(version), ".installed");
        }

        public Task<IEnumerable<WaveEngineVersion>> GetAvailableVersions()
        {
            // A failed query is not kept, so the next call asks the sources again.
            if (this.availableVersionsTask.IsValueCreated && this.availableVersionsTask.Value.IsFaulted)
            {
                this.ClearAvailableVersionsCache();
            }

            return this.availableVersionsTask.Value;
        }

        private async Task<IEnumerable<WaveEngineVersion>> InnerGetAvailableVersions()
        {
            // Async wait for the source versions
            IEnumerable<WaveEngineVersion>[] sourceVersions = await Task
                .WhenAll((await this.waveSourcesService.GetSourcesAsync()).Select(async source =>
                {
                    IEnumerable<string> versions = await source.GetAvailableVersionsAsync().ConfigureAwait(false);

                    return versions.Select(x => new WaveEngineVersion(x, this));
                })).ConfigureAwait(false);

            List<WaveEngineVersion> availableWaveVersions = sourceVersions.SelectMany(x => x).ToList();

            // Adds local folders whose names parse as a NuGet version and that no source offers,
            // comparing as exact strings. For example, with source version "3.1.0" and folders
            // "3.1.0", "3.0.0" and "tmp", only "3.0.0" is added.
            IEnumerable<WaveEngineVersion> installed = Directory.GetDirectories(this.baseVersionInstallPath)
                                   .Select(x => Path.GetFileName(x))
                                   .Where(x => NuGet.Versioning.NuGetVersion.TryParse(x, out _))
                                   .Where(x => availableWaveVersions.All(y => y.Version != x))
                                   .Select(x => new WaveEngineVersion(x, this));

            // Sorted newest first by NuGet version rules; folders whose name is not a valid
            // version were left out above.
            return availableWaveVersions.Concat(installed).OrderByDescending(x => NuGet.Versioning.NuGetVersion.Parse(x.Version));
        }

        public bool IsAnyVersionInstalled()
        {
            // Unlike the list above, every folder is checked here with no version-name filter,
            // relying on each WaveEngineVersion's Installed property.
            return Directory.GetDirectories(this.baseVersionInstallPath)
                            .Select(x => Path.GetFileName(x))
                            .Select(x => new WaveEngineVersion(x, this))
                            .Any(x => x.Installed);
        }
    }
}
