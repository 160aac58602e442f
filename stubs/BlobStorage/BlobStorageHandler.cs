// Stand-in for a blob-storage account's HTTP service (no such server can be had here): answers
// container listings and blob reads from a local folder, whose subfolders are the containers and
// their files the blobs.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;

namespace BlobStorage
{
    public class BlobStorageHandler : HttpMessageHandler
    {
        private readonly string accountFolder;

        public BlobStorageHandler(string accountFolder)
        {
            this.accountFolder = accountFolder;
        }

        /// <summary>
        /// "GET /{container}?restype=container&amp;comp=list[&amp;prefix=...]" lists the container's
        /// blobs as EnumerationResults/Blobs/Blob/Name XML; "GET /{container}/{blob}" returns the blob.
        /// Other query parameters (such as an access signature) are ignored; anything missing is 404.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string[] path = Uri.UnescapeDataString(request.RequestUri.AbsolutePath).Trim('/').Split('/', 2);
            string container = Path.Combine(this.accountFolder, path[0]);
            var query = HttpUtility.ParseQueryString(request.RequestUri.Query);
            var response = new HttpResponseMessage(HttpStatusCode.NotFound);

            if (request.Method != HttpMethod.Get || path[0].Length == 0 || !Directory.Exists(container))
            {
                return Task.FromResult(response);
            }

            if (path.Length == 1 && query["restype"] == "container" && query["comp"] == "list")
            {
                string prefix = query["prefix"] ?? string.Empty;
                var blobs = Directory.EnumerateFiles(container, "*", SearchOption.AllDirectories)
                    .Select(x => Path.GetRelativePath(container, x).Replace(Path.DirectorySeparatorChar, '/'))
                    .Where(x => x.StartsWith(prefix, StringComparison.Ordinal))
                    .OrderBy(x => x, StringComparer.Ordinal)
                    .Select(x => new XElement("Blob", new XElement("Name", x)));
                var list = new XElement("EnumerationResults", new XElement("Prefix", prefix), new XElement("Blobs", blobs));
                response.StatusCode = HttpStatusCode.OK;
                response.Content = new StringContent(list.ToString(), Encoding.UTF8, "application/xml");
            }
            else if (path.Length == 2 && File.Exists(Path.Combine(container, path[1])))
            {
                response.StatusCode = HttpStatusCode.OK;
                response.Content = new StreamContent(File.OpenRead(Path.Combine(container, path[1])));
            }

            return Task.FromResult(response);
        }
    }
}
