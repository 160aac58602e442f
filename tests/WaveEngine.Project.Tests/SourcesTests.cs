using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WaveEngine.Project.Models;
using Xunit;

namespace WaveEngine.Project.Tests
{
    /// <summary>
    /// Sources, and the engine versions and packages installed from them.
    /// </summary>
    public class SourcesTests : IDisposable
    {
        private const string Spec = "Id: MyPkg\nVersion: 1.0.0\nAuthors: Team\nNugets:\n  - MyPkg.Runtime\n";

        private readonly TestHome home = new TestHome();
        private readonly DefaultWaveSourcesService sources = new DefaultWaveSourcesService();
        private readonly string feed;

        public SourcesTests()
        {
            this.feed = Path.Combine(this.home.Root, "Feed");
            Directory.CreateDirectory(Path.Combine(this.feed, "pkgs"));
            WriteEditorZip(Path.Combine(this.feed, "WaveEngine.Editor.3.2.0.zip"));
            TestHome.Zip(Path.Combine(this.feed, "pkgs", "MyPkg.1.0.0.wepkg"), ("MyPkg.wespec", Spec), ("Content/readme.md", "hi"));
            File.WriteAllText(Path.Combine(this.feed, "nugetFeed.json"), "{ \"NugetFeed\": \"nugets\", \"NugetName\": \"Local feed\" }");
            File.WriteAllText(Path.Combine(this.feed, "wepkgsFeed.json"), "{ \"WepkgsFeed\": [ \"pkgs\" ] }");
        }

        public void Dispose() => this.home.Dispose();

        private static void WriteEditorZip(string path) =>
            TestHome.Zip(path, ("Templates/templates.json", TestHome.TemplatesJson), ("Editor/WaveEngine.Editor.WPF.exe", "editor"));

        private class Reports : IProgress<InstallReport>
        {
            // Download reports arrive later on the thread pool; the extract report is sent inline.
            public ConcurrentQueue<string> Tasks { get; } = new ConcurrentQueue<string>();

            public void Report(InstallReport value) => this.Tasks.Enqueue(value.TaskName);
        }

        [Fact]
        public async Task AddAndRemoveSource()
        {
            int changes = 0;
            this.sources.SourcesChanged += (s, e) => changes++;

            var added = await this.sources.AddSource(this.feed);

            Assert.IsType<LocalWaveEngineSource>(added);
            Assert.Equal("Local feed", added.Name);
            Assert.Equal(Path.Combine(this.feed, "nugets"), added.NugetFeed);
            // The default source comes back on load, but only valid sources are listed.
            var listed = Assert.Single(await this.sources.GetSourcesAsync());
            Assert.Equal(this.feed, listed.Uri);
            Assert.Contains(this.sources.GetDefaultSources()[0], this.sources.GetSourcesUri());

            this.sources.RemoveSource(listed);

            Assert.Empty(await this.sources.GetSourcesAsync());
            Assert.DoesNotContain(this.feed, this.sources.GetSourcesUri());
            Assert.Equal(2, changes);
        }

        [Fact]
        public async Task SourceThatCannotBeCreatedIsNotStored()
        {
            string missing = Path.Combine(this.home.Root, "NoFolder");

            await Assert.ThrowsAsync<InvalidOperationException>(() => this.sources.AddSource(missing));

            Assert.DoesNotContain(missing, this.sources.GetSourcesUri());
            Assert.Null(WaveEngineSource.TryCreateFromUri(missing));
            Assert.IsType<BlobWaveEngineSource>(WaveEngineSource.TryCreateFromUri("https://acc.blob.core.windows.net/editor?sig=1"));
            Assert.False(BlobWaveEngineSource.Validate("https://example.com/editor"));
            Assert.False(BlobWaveEngineSource.Validate("https://acc.blob.core.windows.net/"));
        }

        [Fact]
        public async Task VersionsFromSourcesInstallAndUninstall()
        {
            this.home.InstallVersion("3.1.0");
            await this.sources.AddSource(this.feed);
            var versionService = new WaveVersionService(this.sources);
            int changes = 0;
            versionService.InstalledVersionsChanged += (s, e) => changes++;

            var available = (await versionService.GetAvailableVersions()).ToList();

            Assert.Equal(new[] { "3.2.0", "3.1.0" }, available.Select(x => x.Version));
            var newest = available[0];
            Assert.False(newest.Installed);
            var reports = new Reports();
            await newest.Install(reports);

            Assert.True(newest.Installed);
            Assert.Equal("editor", File.ReadAllText(newest.GetEditorPath()));
            Assert.True(File.Exists(Path.Combine(newest.GetTemplatesFolder(), "templates.json")));
            Assert.False(File.Exists(Path.Combine(this.home.VersionsPath, "3.2.0", "3.2.0.zip")));
            Assert.Contains("Extracting", reports.Tasks);
            await Assert.ThrowsAsync<InvalidOperationException>(() => newest.Install(reports));

            await newest.Uninstall();

            Assert.False(newest.Installed);
            Assert.False(Directory.Exists(Path.Combine(this.home.VersionsPath, "3.2.0")));
            Assert.Throws<InvalidOperationException>(() => newest.GetEditorPath());
            Assert.Equal(2, changes);
        }

        [Fact]
        public async Task VersionWithoutSourceIsNotInstalled()
        {
            var versionService = new WaveVersionService(this.sources);

            await Assert.ThrowsAsync<InvalidOperationException>(() => new WaveEngineVersion("9.9.9", versionService).Install(new Reports()));

            Assert.False(versionService.IsAnyVersionInstalled());
        }

        [Fact]
        public async Task PackagesFromSourcesInstallAndUninstall()
        {
            await this.sources.AddSource(this.feed);
            var packageService = new WavePackageService(this.sources);

            var package = Assert.Single(await packageService.GetAvailablePackages());

            Assert.Equal(("MyPkg", "1.0.0"), (package.Name, package.Version));
            Assert.Throws<InvalidOperationException>(() => package.GetSpecification());
            await package.Install(new Reports());

            Assert.True(package.Installed);
            var spec = package.GetSpecification();
            Assert.Equal("MyPkg", spec.Id);
            Assert.Equal(new[] { "MyPkg.Runtime" }, spec.Nugets);
            Assert.True(File.Exists(Path.Combine(package.GetContentFolder(), "readme.md")));

            await package.Uninstall();

            Assert.False(package.Installed);
        }

        [Fact]
        public async Task BlobContainerSourceListsAndDownloads()
        {
            string editorZip = Path.Combine(this.home.Root, "editor.zip");
            WriteEditorZip(editorZip);
            const string host = "https://acc.blob.core.windows.net";
            byte[] Text(string text) => System.Text.Encoding.UTF8.GetBytes(text);
            string List(params string[] names) => "<EnumerationResults><Blobs>" + string.Concat(names.Select(x => $"<Blob><Name>{x}</Name></Blob>")) + "</Blobs></EnumerationResults>";
            var handler = new FakeHandler(new Dictionary<string, byte[]>
            {
                [host + "/editor/nugetFeed.json?sig=1"] = Text("{ \"NugetFeed\": \"https://nuget.example/feed\", \"NugetName\": \"Blob feed\" }"),
                [host + "/editor/wepkgsFeed.json?sig=1"] = Text("{ \"WepkgsFeed\": [ \"" + host + "/pkgs?sig=2\" ] }"),
                [host + "/editor?restype=container&comp=list&prefix=WaveEngine.Editor.&sig=1"] = Text(List("WaveEngine.Editor.3.2.0.zip", "notes.txt")),
                [host + "/pkgs?restype=container&comp=list&sig=2"] = Text(List("MyPkg.1.0.0.wepkg", "other.zip")),
                [host + "/editor/WaveEngine.Editor.3.2.0.zip?sig=1"] = File.ReadAllBytes(editorZip),
                [host + "/pkgs/MyPkg.1.0.0.wepkg?sig=2"] = File.ReadAllBytes(Path.Combine(this.feed, "pkgs", "MyPkg.1.0.0.wepkg")),
            });
            var source = new BlobWaveEngineSource(new HttpClient(handler), host + "/editor?sig=1");

            await source.InitilizeAsync();

            Assert.Equal("Blob feed", source.Name);
            Assert.Equal("https://nuget.example/feed", source.NugetFeed);
            Assert.Equal(new[] { "3.2.0" }, await source.GetAvailableVersionsAsync());
            Assert.Equal(new[] { "MyPkg.1.0.0" }, await source.GetAvailablePackagesAsync());
            string target = Path.Combine(this.home.Root, "download");
            using (var stream = File.Create(target))
            {
                await source.DownloadPackageAsync(stream, "MyPkg.1.0.0", new Progress<DownloadReport>());
            }

            Assert.Equal(File.ReadAllBytes(Path.Combine(this.feed, "pkgs", "MyPkg.1.0.0.wepkg")), File.ReadAllBytes(target));
            using (var stream = File.Create(target))
            {
                await source.DownloadVersionAsync(stream, "3.2.0", new Progress<DownloadReport>());
            }

            Assert.Equal(File.ReadAllBytes(editorZip), File.ReadAllBytes(target));
        }

        /// <summary>
        /// Answers the URLs it holds and 404 for any other.
        /// </summary>
        private class FakeHandler : HttpMessageHandler
        {
            private readonly Dictionary<string, byte[]> files;

            public FakeHandler(Dictionary<string, byte[]> files) => this.files = files;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var response = this.files.TryGetValue(request.RequestUri.OriginalString, out var body)
                    ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(body) }
                    : new HttpResponseMessage(HttpStatusCode.NotFound);
                return Task.FromResult(response);
            }
        }
    }
}
