namespace WaveEngine.Project.Models
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Wave Engine Source. Where the Editor and Packages versions are.
    /// </summary>
    public abstract class WaveEngineSource
    {
        #region MEMBERS

        /// <summary>
        /// The file name of the nuget info.
        /// </summary>
        protected const string NugetFeedInfoFileName = "nugetFeed.json";
        /// <summary>
        /// The file name of the wepkgs feed info, resolved relative to the source's Uri.
        /// </summary>
        protected const string WepkgsFeedInfoFileName = "wepkgsFeed.json";

        /// <summary>
        /// Package prefix.
        /// </summary>
        protected const string WaveEngineEditorPackagePrefix = "WaveEngine.Editor.";

        /// <summary>
        /// Editor package regex.
        /// </summary>
        public static Regex WaveEngineEditorPackageRegex = new Regex(@"^WaveEngine\.Editor\..*\.zip$", RegexOptions.Compiled);

        /// <summary>
        /// Nuget package regex.
        /// </summary>
        public static Regex WaveEnginePackageRegex = new Regex(@"^(.*?)\.((?:\.?[0-9]+){3,}(?:-[a-zA-Z0-9](?:[-a-zA-Z0-9])*)?)\.wepkg$", RegexOptions.Compiled);

        /// <summary>
        /// Nuget package id regex.
        /// </summary>
        public static Regex WaveEnginePackageIdRegex = new Regex(@"^(.*?)\.((?:\.?[0-9]+){3,}(?:-[a-zA-Z0-9](?:[-a-zA-Z0-9])*)?)$", RegexOptions.Compiled);

        /// <summary>
        /// Static singleton instance of a HttpClient.
        /// </summary>
        private static HttpClient httpClient = new HttpClient();
        #endregion

        /// <summary>
        /// Initilize the Wave Engine Source.
        /// </summary>
        /// <returns>Task.</returns>
        public abstract Task InitilizeAsync();

        /// <summary>
        /// Gets the IEnumerable of all versions of the Editor present in this source.
        /// </summary>
        public abstract Task<IEnumerable<string>> GetAvailableVersionsAsync();

        /// <summary>
        /// Get the IEnumerable of all Packages versions present in this source.
        /// </summary>
        public abstract Task<IEnumerable<string>> GetAvailablePackagesAsync();

        /// <summary>
        /// Gets the version stream of a specific version.
        /// </summary>
        /// <param name="stream">A stream to the file.</param>
        /// <param name="version">Version to download.</param>
        /// <param name="downloadProgress">Download progress reported.</param>
        /// <returns>Task.</returns>
        public abstract Task DownloadVersionAsync(FileStream stream, string version, IProgress<DownloadReport> downloadProgress);

        /// <summary>
        /// Gets the package stream.
        /// </summary>
        /// <param name="stream">A stream to the file.</param>
        /// <param name="package">Package to download.</param>
        /// <param name="downloadProgress">Download progress reported.</param>
        /// <returns>Task.</returns>
        public abstract Task DownloadPackageAsync(FileStream stream, string package, IProgress<DownloadReport> downloadProgress);


        /// <summary>
        /// Gets the name of the source.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets the Uri of the Wave Engine Source.
        /// </summary>
        public string Uri { get; protected set; }

        /// <summary>
        /// Gets the uri of the Nuget feed Uri.
        /// </summary>
        public string NugetFeed { get; protected set; }

        /// <summary>
        /// Gets the uri of the WePkgs feed Uri.
        /// </summary>
        public string[] WepkgsFeed { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the source is a local path.
        /// </summary>
        public bool IsLocal { get; protected set; }

        /// <summary>
        /// A missing "NugetFeed" key causes a null dereference that is caught and traced, leaving
        /// NugetFeed and Name unchanged. "NugetName" is optional.
        /// </summary>
        protected void ParseNugetInfoFile(string nugetInfoJson)
        {
            try
            {
                JObject infoFile = JObject.Parse(nugetInfoJson);
                this.NugetFeed = infoFile["NugetFeed"].Value<string>();

                if (infoFile.ContainsKey("NugetName"))
                {
                    this.Name = infoFile["NugetName"].Value<string>();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError($"Exception parsing '{NugetFeedInfoFileName}' file from source: {ex}");
            }
        }

        /// <summary>
        /// Any failure, including a missing "WepkgsFeed" key or invalid JSON, is only traced, and
        /// the previous WepkgsFeed value is kept.
        /// </summary>
        protected void ParseWePkgsInfoFile(string wepkgsInfoJson)
        {
            try
            {
                JObject infoFile = JObject.Parse(wepkgsInfoJson);
                this.WepkgsFeed = infoFile["WepkgsFeed"].Values<string>().ToArray();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError($"Exception parsing '{WepkgsFeedInfoFileName}' file from source: {ex}");
            }
        }

        /// <summary>
        /// Callers own both streams. This method neither seeks, flushes nor disposes them. A null
        /// size is reported as a file size of 0.
        /// </summary>
        protected async Task InnerDownloadAsync(Stream versionStream, Stream destStream, long? size, IProgress<DownloadReport> downloadProgress)
        {
            var report = new DownloadReport();
            report.FileSize = size ?? 0;
            // An initial report at 0 is always sent, even for an empty file, so observers see the
            // start before the first read.
            report.Update(0);
            downloadProgress.Report(report);

            long totalRead = 0;
            var buffer = new byte[8192];
            var isMoreToRead = true;

            do
            {
                var read = await versionStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);

                if (read == 0)
                {
                    isMoreToRead = false;
                }
                else
                {
                    await destStream.WriteAsync(buffer, 0, read).ConfigureAwait(false);

                    totalRead += read;
                }

                // Update returns whether the change is worth reporting, which throttles
                // intermediate reports. The final one-shot report after the loop guarantees
                // completion is always seen.
                if (report.Update(totalRead))
                {
                    downloadProgress.Report(report);
                }
            }
            while (isMoreToRead);

            downloadProgress.Report(report);
        }

        /// <summary>
        /// Gets a Wave Engine Source from an Uri.
        /// </summary>
        /// <param name="uri">URI, could be a file path o a fully qualified URI to a nuget feed.</param>
        /// <returns>Wave Engine Source.</returns>
        public static WaveEngineSource CreateFromUri(string uri)
        {
            // Any rooted path is treated as local and throws if the folder is missing. Everything
            // else goes to the blob source without validation.
            if (Path.IsPathRooted(uri))
            {
                return new LocalWaveEngineSource(uri);
            }

            return new BlobWaveEngineSource(httpClient, uri);
        }

        /// <summary>
        /// The blob source is tried first, so a string that passes both checks becomes a blob
        /// source. Returns null instead of throwing when neither check matches.
        /// </summary>
        public static WaveEngineSource TryCreateFromUri(string uri)
        {
            if (BlobWaveEngineSource.Validate(uri))
            {
                return new BlobWaveEngineSource(httpClient, uri);
            }

            if (LocalWaveEngineSource.Validate(uri))
            {
                return new LocalWaveEngineSource(uri);
            }

            return null;
        }
    }
}
