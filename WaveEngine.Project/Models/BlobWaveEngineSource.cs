/*
 * Implements a package source backed by an Azure Blob Storage container that is reached over HTTP.
 * The constructor splits the container URI into host, container and query, and every request URL
 * is rebuilt from those parts with the query appended. InitilizeAsync reads two optional feed
 * files from the container. GetAvailableVersionsAsync and GetAvailablePackagesAsync read the Blob
 * service's XML listing of blob names. GetAvailablePackagesAsync also refills the feed-to-files
 * cache that DownloadPackageAsync uses to find which container holds a package. Downloads stream
 * the blob body into the caller's FileStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WaveEngine.Project.Models
{
    public class BlobWaveEngineSource : WaveEngineSource
    {
        private readonly HttpClient http;

        private readonly string host;

        private readonly string containerName;

        /// <summary>
        /// Holds the source URI's query without its leading '?', and is appended to every request
        /// URL. It is empty when the URI has no query, which leaves a bare trailing '?' or '&amp;'
        /// in the built URLs.
        /// </summary>
        private readonly string originalQuery;

        // <WepkgFeedSource, WepkgFile[]>
        private Dictionary<string, string[]> packagesFeedCache = new Dictionary<string, string[]>();

        /// <summary>
        /// Throws when the URI is not a blob container URI, either from Uri parsing or from the
        /// InvalidOperationException below. Validate runs the same check without throwing.
        /// </summary>
        public BlobWaveEngineSource(HttpClient http, string uri)
        {
            this.http = http;
            this.Uri = uri;

            var uriVars = ExtractUriVariables(this.Uri);
            this.host = uriVars.host;
            this.containerName = uriVars.container;
            this.originalQuery = uriVars.query;

            // The display name is only the container segment, so containers with the same name in
            // different accounts show the same name.
            this.Name = this.containerName;
        }

        /// <summary>
        /// Runs the same extraction as the constructor and maps any exception to false, whether it
        /// comes from null or malformed text, a foreign host or a path that is not a single
        /// container segment.
        /// </summary>
        public static bool Validate(string uri)
        {
            try
            {
                ExtractUriVariables(uri);

                return true;
            }
            catch
            {
                return false;
            }
        }

        private static (string host, string container, string query) ExtractUriVariables(string uri)
        {
            Uri sourceUri = new Uri(uri);
            string sourceHost = sourceUri.AbsoluteUri.Replace(sourceUri.PathAndQuery, string.Empty);

            if (!sourceHost.EndsWith(".blob.core.windows.net"))
            {
                throw new InvalidOperationException("The source uri is not valid. It must be a valid Azure Storage Account uri host 'https://{account}.blob.core.windows.net'");
            }

            // Exactly two segments means one path part, "/" plus the container; a trailing slash
            // is dropped, so "pkgs/" is stored as "pkgs".
            string sourceContainer = sourceUri.Segments.Length == 2 ? sourceUri.Segments[1].TrimEnd('/') : null;
            if (string.IsNullOrEmpty(sourceContainer))
            {
                throw new InvalidOperationException("The source uri is not valid. It must be the container uri 'https://{account}.blob.core.windows.net/{container}'");
            }

            // Drops the '?', so for the example above the result is (host, "pkgs", "sv=1").
            string sourceQuery = !string.IsNullOrEmpty(sourceUri.Query) ? sourceUri.Query.Substring(1) : string.Empty;

            return (sourceHost, sourceContainer, sourceQuery);
        }

        /// <summary>
        /// The two feeds are read in order. Each read swallows its own errors, so initialization
        /// completes even when the container cannot be reached.
        /// </summary>
        public async override Task InitilizeAsync()
        {
            await this.UpdateNugetFeedAsync();
            await this.UpdateWepkgsFeedAsync();
        }

        private async Task UpdateNugetFeedAsync()
        {
            string nugetFeedUri = $"{this.host}/{this.containerName}/nugetFeed.json?{this.originalQuery}";
            try
            {
                using (HttpResponseMessage response = await this.http.GetAsync(nugetFeedUri))
                {
                    // A missing feed file (404) counts as a container without that feed, and
                    // parsing is skipped. Any other failing status throws, and the empty catch
                    // below swallows it.
                    if (response.StatusCode != HttpStatusCode.NotFound)
                    {
                        response.EnsureSuccessStatusCode();

                        this.ParseNugetInfoFile(await response.Content.ReadAsStringAsync());
                    }
                }
            }
            catch
            {
            }
        }

        private async Task UpdateWepkgsFeedAsync()
        {
            // The list is reset before the request, so a missing, unreachable or failing feed
            // leaves an empty list instead of the one from an earlier call.
            // GetAvailablePackagesAsync iterates this list.
            this.WepkgsFeed = new string[] { };

            string nugetFeedUri = $"{this.host}/{this.containerName}/wepkgsFeed.json?{this.originalQuery}";
            try
            {
                using (HttpResponseMessage response = await this.http.GetAsync(nugetFeedUri))
                {
                    if (response.StatusCode != HttpStatusCode.NotFound)
                    {
                        response.EnsureSuccessStatusCode();

                        this.ParseWePkgsInfoFile(await response.Content.ReadAsStringAsync());
                    }
                }
            }
            catch
            {
            }
        }

        public async override Task<IEnumerable<string>> GetAvailableVersionsAsync()
        {
            // Calls the Blob service List Blobs operation, which filters on the server to names
            // starting with "WaveEngine.Editor.". The original query follows after '&'.
            string requstUri = $"{this.host}/{this.containerName}?restype=container&comp=list&prefix=WaveEngine.Editor.&{this.originalQuery}";
            try
            {
                using (HttpResponseMessage response = await this.http.GetAsync(requstUri))
                {
                    response.EnsureSuccessStatusCode();

                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        // Walks EnumerationResults/Blobs/Blob/Name in the listing, keeps names
                        // that match the editor package pattern, and strips each one's extension
                        // and the editor prefix constant. The array is built before the stream is
                        // disposed.
                        return XDocument.Load(stream)
                                            .Elements("EnumerationResults")
                                            .Elements("Blobs")
                                            .Elements("Blob")
                                            .Elements("Name")
                                            .Select(x => x.Value)
                                            .Where(x => WaveEngineSource.WaveEngineEditorPackageRegex.IsMatch(x))
                                            .Select(x => Path.GetFileNameWithoutExtension(x).Replace(WaveEngineEditorPackagePrefix, string.Empty))
                                            .ToArray();
                    }
                }
            }
            catch
            {
                // Any failure, whether network, status or XML, yields an empty list, so callers
                // that merge many sources still get the others.
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Each call rebuilds the file list and the feed cache from WepkgsFeed. It therefore needs
        /// InitilizeAsync to have run first, and it must run before DownloadPackageAsync can find a
        /// package.
        /// </summary>
        public async override Task<IEnumerable<string>> GetAvailablePackagesAsync()
        {
            // The cache is filled in a local of the same name and swapped into the field in one
            // step at the end, so the field never holds a half-filled cache.
            Dictionary<string, string[]> packagesFeedCache = new Dictionary<string, string[]>();

            IEnumerable<string> resultFiles = Enumerable.Empty<string>();
            foreach (string wepkgFeed in WepkgsFeed)
            {
                try
                {
                    // A feed entry that is not a valid container URI is skipped like a failed feed.
                    var uriVars = ExtractUriVariables(wepkgFeed);

                    // Lists the whole container with no prefix filter. Only names matching the
                    // package pattern are kept below, without their extension.
                    string requstUri = $"{uriVars.host}/{uriVars.container}?restype=container&comp=list&{uriVars.query}";

                    using (HttpResponseMessage response = await this.http.GetAsync(requstUri))
                    {
                        response.EnsureSuccessStatusCode();

                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        {
                            var files = XDocument.Load(stream)
                                                .Elements("EnumerationResults")
                                                .Elements("Blobs")
                                                .Elements("Blob")
                                                .Elements("Name")
                                                .Select(x => x.Value)
                                                .Where(x => WaveEngineSource.WaveEnginePackageRegex.IsMatch(x))
                                                .Select(x => Path.GetFileNameWithoutExtension(x))
                                                .ToArray();

                            // Entries are keyed by the feed string exactly as it appears in
                            // WepkgsFeed. A feed whose request failed gets no entry, so its
                            // packages cannot be downloaded until a later call succeeds.
                            packagesFeedCache[wepkgFeed] = files;

                            // A package found in several feeds appears once per feed in the
                            // returned sequence.
                            resultFiles = resultFiles.Concat(files);
                        }
                    }
                }
                catch
                {
                }
            }

            this.packagesFeedCache = packagesFeedCache;

            return resultFiles;
        }

        public async override Task DownloadVersionAsync(FileStream stream, string version, IProgress<DownloadReport> downloadProgress)
        {
            string nugetVersionUri = $"{this.host}/{this.containerName}/WaveEngine.Editor.{version}.zip?{this.originalQuery}";

            await this.DownloadAsync(stream, downloadProgress, nugetVersionUri).ConfigureAwait(false);
        }

        public async override Task DownloadPackageAsync(FileStream stream, string package, IProgress<DownloadReport> downloadProgress)
        {
            // Looks for a feed whose cached list contains the package and rebuilds that feed's
            // container URL. If no feed lists it, the key is null and extraction throws, so the
            // package must come from an earlier GetAvailablePackagesAsync call.
            var uriVars = ExtractUriVariables(this.packagesFeedCache.FirstOrDefault(x => x.Value.Contains(package)).Key);

            // For example, package "Foo.Bar" in container "pkgs" becomes
            // "{host}/pkgs/Foo.Bar.wepkg?{query}".
            string nugetVersionUri = $"{uriVars.host}/{uriVars.container}/{package}.wepkg?{uriVars.query}";

            await this.DownloadAsync(stream, downloadProgress, nugetVersionUri).ConfigureAwait(false);
        }

        /// <summary>
        /// ResponseHeadersRead returns once the headers arrive, so the body is streamed rather than
        /// buffered. ContentLength can be null when the server sends no length, and it is passed on
        /// unchanged.
        /// </summary>
        private async Task DownloadAsync(FileStream stream, IProgress<DownloadReport> downloadProgress, string fileUrl)
        {
            using (HttpResponseMessage response = await this.http
                                                            .GetAsync(fileUrl, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                using (Stream contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                {
                    await this.InnerDownloadAsync(contentStream, stream, response.Content.Headers.ContentLength, downloadProgress).ConfigureAwait(false);
                }
            }
        }
    }
}
