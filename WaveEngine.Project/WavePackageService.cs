/*
 * Lists WaveEngine packages offered by the configured sources, together with packages already
 * extracted under the user profile's .waveengine/packages/Name/Version folders. It also resolves
 * install folders, install markers and the source offering a package. The listing is a lazily
 * started task that callers share. It is replaced when the sources change, when installed packages
 * change, or after a query faulted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NuGet.Versioning;
using WaveEngine.Project.Models;

namespace WaveEngine.Project
{
    public class WavePackageService
    {
        private readonly WaveSourcesService waveSourcesService;
        /// <summary>
        /// Replaced rather than reset, so a caller already holding the old task keeps its result.
        /// </summary>
        private Lazy<Task<IEnumerable<WaveEnginePackage>>> availablePackagesTask;
        public event EventHandler InstalledPackagesChanged;

        public WavePackageService()
            : this(new DefaultWaveSourcesService())
        {
        }

        public WavePackageService(WaveSourcesService waveSourcesService)
        {
            this.waveSourcesService = waveSourcesService;
            this.waveSourcesService.SourcesChanged += WaveSourcesService_SourcesChanged;

            this.ClearAvailablePackagesCache();

            // The hidden attribute is set only when .waveengine is first created. The packages
            // subfolder is created on every construction, which does nothing if it already exists.
            this.basePackageInstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".waveengine");
            if (!Directory.Exists(this.basePackageInstallPath))
            {
                var directoryInfo = Directory.CreateDirectory(this.basePackageInstallPath);
                directoryInfo.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }

            this.basePackageInstallPath = Path.Combine(this.basePackageInstallPath, "packages");
            Directory.CreateDirectory(this.basePackageInstallPath);
        }

        private void WaveSourcesService_SourcesChanged(object sender, EventArgs e)
        {
            this.ClearAvailablePackagesCache();
        }

        private void ClearAvailablePackagesCache()
        {
            // Nothing is queried until GetAvailablePackages reads Value. The Lazy's default
            // thread-safe mode makes concurrent first callers share one task, and Task.Run runs
            // the query on the thread pool.
            this.availablePackagesTask = new Lazy<Task<IEnumerable<WaveEnginePackage>>>(() =>
            {
                return Task.Run(() =>
                {
                    return this.InnerGetAvailablePackages();
                });
            });
        }

        public Task<IEnumerable<WaveEnginePackage>> GetAvailablePackages()
        {
            // A failed query is not kept, so the next call asks the sources again.
            if (this.availablePackagesTask.IsValueCreated && this.availablePackagesTask.Value.IsFaulted)
            {
                this.ClearAvailablePackagesCache();
            }

            return this.availablePackagesTask.Value;
        }

        private async Task<IEnumerable<WaveEnginePackage>> InnerGetAvailablePackages()
        {
            var sources = await this.waveSourcesService.GetSourcesAsync();

            var availablePackagesTasks = sources
                .Select(async source =>
                {
                    var availablePackages = await source.GetAvailablePackagesAsync().ConfigureAwait(false);
                    return availablePackages.Select(x => new WaveEnginePackage(x, this));
                });

            IEnumerable<WaveEnginePackage>[] available = await Task.WhenAll(availablePackagesTasks)
                .ConfigureAwait(false);

            var availableWavePackages = available.SelectMany(x => x)
                .ToList();

            // Install folders sit two levels deep as Name/Version and become the id Name.Version.
            // For example, packages/WaveEngine.Core/3.1.0 gives WaveEngine.Core.3.1.0. Ids already
            // offered by a source are not added again.
            var installedPackages = Directory.GetDirectories(this.basePackageInstallPath)
                            .SelectMany(x => Directory.GetDirectories(x))
                            .Select(x => Path.GetFileName(Path.GetDirectoryName(x)) + '.' + Path.GetFileName(x))
                            .Where(x => availableWavePackages.All(y => y.Id != x))
                            .Select(x => new WaveEnginePackage(x, this));

            // The ordering is deferred, so it and the per-name folder scans rerun on each
            // enumeration. A version NuGetVersion.Parse cannot read throws at that point.
            return availableWavePackages.Concat(installedPackages).OrderByDescending(x => NuGetVersion.Parse(x.Version));
        }

        /// <summary>
        /// Root for installed packages, set once in the constructor.
        /// </summary>
        private string basePackageInstallPath;

        public WaveEnginePackage GetPackage(string name, string version)
        {
            return new WaveEnginePackage(name + "." + version, this);
        }

        public bool CheckPackageInstalled(WaveEnginePackage waveEnginePackage)
        {
            // A folder without its .installed marker counts as not installed.
            var directory = this.GetPackageInstallPath(waveEnginePackage);
            var installedFile = this.GetPackageInstalledFile(waveEnginePackage);

            return Directory.Exists(directory) && File.Exists(installedFile);
        }

        public void FireInstalledPackagesChanged()
        {
            // The cache is reset before raising the event, so handlers that query again get a
            // fresh listing.
            this.ClearAvailablePackagesCache();
            this.InstalledPackagesChanged?.Invoke(this, EventArgs.Empty);
        }

        public string GetPackageInstallPath(WaveEnginePackage waveEnginePackage)
        {
            return Path.Combine(this.basePackageInstallPath, waveEnginePackage.Name, waveEnginePackage.Version);
        }

        public string GetPackageInstalledFile(WaveEnginePackage waveEnginePackage)
        {
            return Path.Combine(this.GetPackageInstallPath(waveEnginePackage), ".installed");
        }

        public async Task<WaveEngineSource> FindPackageSource(WaveEnginePackage waveEnginePackage)
        {
            var sources = await this.waveSourcesService.GetSourcesAsync();

            var resultTasks = sources
                .Select(async source =>
                {
                    var availablePackages = await source.GetAvailablePackagesAsync()
                        .ConfigureAwait(false);
                    var isCompatible = availablePackages.Any(x => x == waveEnginePackage.Id);
                    return isCompatible ? source : null;
                })
                .ToList();

            // Sources are queried at once and checked as they finish, so the first finisher
            // listing the id wins, not the first source. Awaiting a faulted task rethrows and ends
            // the search. Null is returned when no source lists the id.
            while (resultTasks.Count > 0)
            {
                var finishedTask = await Task.WhenAny(resultTasks);
                resultTasks.Remove(finishedTask);

                var finishedTaskResult = await finishedTask;
                if (finishedTaskResult != null)
                {
                    return finishedTaskResult;
                }
            }

            return null;
        }
    }
}
