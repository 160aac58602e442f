namespace WaveEngine.Project.Models
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Wave Engine Source Local. Defined as local directory.
    /// </summary>
    public class LocalWaveEngineSource : WaveEngineSource
    {
        /// <summary>
        /// Filled by GetAvailablePackagesAsync and read by DownloadPackageAsync, so packages can
        /// only be downloaded after they have been listed. Each call replaces the whole map.
        /// </summary>
        private Dictionary<string, string[]> packagesFeedCache = new Dictionary<string, string[]>();

        /// <summary>
        /// Initializes a new instance of the LocalWaveEngineSource class.
        /// </summary>
        /// <param name="uri">Uri to the local file path or network resource.</param>
        public LocalWaveEngineSource(string uri)
        {
            // Directory.Exists returns false for relative paths that don't resolve, for files and
            // for malformed input, so any of these cases throws here.
            if (!Validate(uri))
            {
                throw new InvalidOperationException("The given uri is not an existing directory.");
            }

            this.Uri = uri;
        }

        /// <summary>
        /// Check if the Uri is an existing local directory.
        /// </summary>
        /// <param name="uri">Uri to the local folder.</param>
        /// <returns>Return if the uri is valid.</returns>
        public static bool Validate(string uri)
        {
            try
            {
                // Exceptions from unusual path strings are swallowed so that Validate can serve as
                // a plain yes/no probe.
                return Directory.Exists(uri);
            }
            catch
            {
                return false;
            }
        }

        /// <inheritdoc />
        public override async Task InitilizeAsync()
        {
            // The NuGet feed file is read before the wepkgs feed file. Neither step depends on the
            // other, and both run synchronously despite the async signatures.
            await this.UpdateNugetFeedAsync();
            await this.UpdateWepkgsFeedAsync();
        }

        /// <summary>
        /// Read the local file to get Nuget feed.
        /// </summary>
        /// <returns>Task.</returns>
        private Task UpdateNugetFeedAsync()
        {
            string nugetJsonFilePath = Path.Combine(this.Uri, NugetFeedInfoFileName);
            if (File.Exists(nugetJsonFilePath))
            {
                string json = File.ReadAllText(nugetJsonFilePath);
                this.ParseNugetInfoFile(json);

                // A relative NugetFeed is resolved against the folder that holds the json file,
                // not against the process working directory.
                if (this.NugetFeed != null && !Path.IsPathRooted(this.NugetFeed))
                {
                    this.NugetFeed = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(nugetJsonFilePath), this.NugetFeed));
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Read the local file to get WePkgs feed.
        /// </summary>
        /// <returns>Task.</returns>
        private Task UpdateWepkgsFeedAsync()
        {
            // Reset first so that WepkgsFeed is never null when the json file is missing.
            // GetAvailablePackagesAsync iterates it with no null check.
            this.WepkgsFeed = new string[0];
            string wepkgsJsonFilePath = Path.Combine(this.Uri, WepkgsFeedInfoFileName);
            if (File.Exists(wepkgsJsonFilePath))
            {
                string json = File.ReadAllText(wepkgsJsonFilePath);
                this.ParseWePkgsInfoFile(json);

                // Parsing can fail and leave the array from the reset above, and a present key
                // that maps to null would throw inside the parse instead. This guard only covers a
                // null assigned some other way.
                if (this.WepkgsFeed != null)
                {
                    for (int i = 0; i < this.WepkgsFeed.Length; i++)
                    {
                        // Entries are resolved in place against the json file's folder. For
                        // example, "pkgs" next to C:\src\wepkgsFeed.json becomes C:\src\pkgs.
                        if (!Path.IsPathRooted(this.WepkgsFeed[i]))
                        {
                            this.WepkgsFeed[i] = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(wepkgsJsonFilePath), this.WepkgsFeed[i]));
                        }
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Get the IEnumerable of all versions of the Editor present in this source.
        /// </summary>
        public override Task<IEnumerable<string>> GetAvailableVersionsAsync()
        {
            // The prefix and the extension are stripped to leave only the version. For example,
            // "WaveEngine.Editor.3.1.0.zip" gives "3.1.0".
            return Task.FromResult(Directory.GetFiles(this.Uri)
                                    .Select(Path.GetFileName)
                                    .Where(x => WaveEngineEditorPackageRegex.IsMatch(x))
                                    .Select(x => Path.GetFileNameWithoutExtension(x).Replace(WaveEngineEditorPackagePrefix, string.Empty))
                                    .ToArray()
                                    .AsEnumerable());
        }

        /// <inheritdoc />
        public override Task<IEnumerable<string>> GetAvailablePackagesAsync()
        {
            var dictFeedPackages = new Dictionary<string, string[]>();
            IEnumerable<string> packages = Enumerable.Empty<string>();

            foreach (var feed in this.WepkgsFeed)
            {
                // Directory.GetFiles throws if a feed folder listed in the json does not exist,
                // and the whole listing call fails with it.
                var feedPackages = Directory.GetFiles(feed)
                                        .Select(Path.GetFileName)
                                        .Where(x => WaveEnginePackageRegex.IsMatch(x))
                                        .Select(x => Path.GetFileNameWithoutExtension(x).Replace(WaveEngineEditorPackagePrefix, string.Empty))
                                        .ToArray();
                // Because the indexer is used, a feed folder listed twice keeps only its last
                // scan, while its packages are still concatenated twice.
                dictFeedPackages[feed] = feedPackages;
                packages = packages.Concat(feedPackages);
            }

            // The cache is swapped in only after every feed has been scanned, so an exception
            // part-way through leaves the previous cache in place.
            this.packagesFeedCache = dictFeedPackages;

            return Task.FromResult(packages);
        }

        /// <summary>
        /// Gets the version stream of a specific version.
        /// </summary>
        /// <param name="stream">Stream where de version will be copied.</param>
        /// <param name="version">Version to download.</param>
        /// <param name="downloadProgress">Download progress reported.</param>
        /// <returns>Task.</returns>
        public override async Task DownloadVersionAsync(FileStream stream, string version, IProgress<DownloadReport> downloadProgress)
        {
            string fileUrl = Path.Combine(this.Uri, WaveEngineEditorPackagePrefix + version + ".zip");
            await this.DownloadAsync(stream, downloadProgress, fileUrl);
        }

        /// <inheritdoc />
        public override async Task DownloadPackageAsync(FileStream stream, string package, IProgress<DownloadReport> downloadProgress)
        {
            // The first feed that contains the package wins. If no feed contains it, Key is null
            // and Path.Combine throws ArgumentNullException.
            string fileUrl = Path.Combine(this.packagesFeedCache.FirstOrDefault(x => x.Value.Contains(package)).Key, package + ".wepkg");
            await this.DownloadAsync(stream, downloadProgress, fileUrl);
        }

        private async Task DownloadAsync(FileStream stream, IProgress<DownloadReport> downloadProgress, string fileUrl)
        {
            // FileShare.None locks the source file against other readers and writers while it is
            // being copied. The buffer size of 8192 matches the copy loop.
            using (var fileStream = new FileStream(fileUrl, FileMode.Open, FileAccess.Read, FileShare.None, 8192, true))
            {
                await this.InnerDownloadAsync(fileStream, stream, fileStream.Length, downloadProgress);
            }
        }
    }
}
