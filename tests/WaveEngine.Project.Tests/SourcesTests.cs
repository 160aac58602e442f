using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BlobStorage;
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

        /// <summary>
        /// Hands each report to the action on the reporting thread.
        /// </summary>
        private class Inline<T> : IProgress<T>
        {
            private readonly Action<T> action;

            public Inline(Action<T> action) => this.action = action;

            public void Report(T value) => this.action(value);
        }

        [Fact]
        public async Task AddAndRemoveSource()
        {
            int changes = 0;
            this.sources.SourcesChanged += (s, e) => changes++;

            var added = await this.sources.AddSource(this.feed);

            Assert.Equal(new[] { this.feed }, this.sources.GetSourcesUri());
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
            await this.sources.GetSourcesAsync();
            var versionService = new WaveVersionService(this.sources);
            int changes = 0;
            versionService.InstalledVersionsChanged += (s, e) => changes++;
            // A source folder that is briefly unreachable fails only the listing made meanwhile.
            Directory.Move(this.feed, this.feed + "-away");
            await Assert.ThrowsAsync<DirectoryNotFoundException>(() => versionService.GetAvailableVersions());
            Directory.Move(this.feed + "-away", this.feed);

            var available = (await versionService.GetAvailableVersions()).ToList();

            Assert.Equal(new[] { "3.2.0", "3.1.0" }, available.Select(x => x.Version));
            var newest = available[0];
            Assert.False(newest.Installed);
            // Download reports arrive later on the thread pool; the extract report is sent inline.
            var tasks = new ConcurrentQueue<string>();
            var reports = new Inline<InstallReport>(x => tasks.Enqueue(x.TaskName));
            await newest.Install(reports);

            Assert.True(newest.Installed);
            Assert.Equal("editor", File.ReadAllText(newest.GetEditorPath()));
            Assert.True(File.Exists(Path.Combine(newest.GetTemplatesFolder(), "templates.json")));
            Assert.False(File.Exists(Path.Combine(this.home.VersionsPath, "3.2.0", "3.2.0.zip")));
            Assert.Contains("Extracting", tasks);
            Assert.True(SpinWait.SpinUntil(() => tasks.Contains("Downloading"), TimeSpan.FromSeconds(10)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => newest.Install(reports));

            await newest.Uninstall();

            Assert.False(newest.Installed);
            Assert.False(Directory.Exists(Path.Combine(this.home.VersionsPath, "3.2.0")));
            Assert.Throws<InvalidOperationException>(() => newest.GetEditorPath());
            await Assert.ThrowsAsync<InvalidOperationException>(() => newest.Uninstall());
            Assert.Equal(2, changes);
        }

        [Fact]
        public async Task VersionWithoutSourceOrMarkerIsNotInstalled()
        {
            // A folder left by an unfinished install has no ".installed" marker.
            Directory.CreateDirectory(Path.Combine(this.home.VersionsPath, "3.0.0", "Editor"));
            var versionService = new WaveVersionService(this.sources);

            await Assert.ThrowsAsync<InvalidOperationException>(() => new WaveEngineVersion("9.9.9", versionService).Install(new Inline<InstallReport>(x => { })));

            Assert.False(Assert.Single(await versionService.GetAvailableVersions()).Installed);
            Assert.False(versionService.IsAnyVersionInstalled());
        }

        [Fact]
        public async Task DownloadReportsStartAndEndButThrottlesBetween()
        {
            string folder = Path.Combine(this.home.Root, "Big");
            Directory.CreateDirectory(folder);
            var content = new byte[1024 * 1024];
            new Random(1).NextBytes(content);
            File.WriteAllBytes(Path.Combine(folder, "WaveEngine.Editor.4.0.0.zip"), content);
            var reported = new List<long>();

            using (var stream = File.Create(Path.Combine(this.home.Root, "download")))
            {
                await new LocalWaveEngineSource(folder).DownloadVersionAsync(stream, "4.0.0", new Inline<DownloadReport>(x => reported.Add(x.DownloadedBytes)));
            }

            // 128 reads of 8 KB, reported at most about once a second.
            Assert.Equal(0, reported[0]);
            Assert.Equal(content.Length, reported[^1]);
            Assert.InRange(reported.Count, 2, 10);
        }

        [Fact]
        public async Task PackagesFromSourcesInstallAndUninstall()
        {
            await this.sources.AddSource(this.feed);
            var packageService = new WavePackageService(this.sources);
            // A feed folder that is briefly unreachable fails only the listing made meanwhile.
            string pkgs = Path.Combine(this.feed, "pkgs");
            Directory.Move(pkgs, pkgs + "-away");
            await Assert.ThrowsAsync<DirectoryNotFoundException>(() => packageService.GetAvailablePackages());
            Directory.Move(pkgs + "-away", pkgs);

            var package = Assert.Single(await packageService.GetAvailablePackages());

            Assert.Equal(("MyPkg", "1.0.0"), (package.Name, package.Version));
            Assert.Throws<InvalidOperationException>(() => package.GetSpecification());
            await package.Install(new Inline<InstallReport>(x => { }));

            Assert.True(package.Installed);
            Assert.True(File.Exists(Path.Combine(this.home.Root, ".waveengine", "packages", "MyPkg", "1.0.0", ".installed")));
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
            // The stand-in's folder is the storage account: "editor" and "pkgs" are its containers.
            string account = Path.Combine(this.home.Root, "Account");
            string editor = Path.Combine(account, "editor");
            Directory.CreateDirectory(editor);
            Directory.CreateDirectory(Path.Combine(account, "pkgs"));
            WriteEditorZip(Path.Combine(editor, "WaveEngine.Editor.3.2.0.zip"));
            File.WriteAllText(Path.Combine(editor, "notes.txt"), "not a version");
            File.WriteAllText(Path.Combine(editor, "nugetFeed.json"), "{ \"NugetFeed\": \"https://nuget.example/feed\", \"NugetName\": \"Blob feed\" }");
            File.WriteAllText(Path.Combine(editor, "wepkgsFeed.json"), "{ \"WepkgsFeed\": [ \"https://example.com/pkgs\", \"https://acc.blob.core.windows.net/pkgs?sig=2\" ] }");
            string wepkg = Path.Combine(account, "pkgs", "MyPkg.1.0.0.wepkg");
            File.Copy(Path.Combine(this.feed, "pkgs", "MyPkg.1.0.0.wepkg"), wepkg);
            File.WriteAllText(Path.Combine(account, "pkgs", "other.zip"), "not a package");
            var source = new BlobWaveEngineSource(new HttpClient(new BlobStorageHandler(account)), "https://acc.blob.core.windows.net/editor?sig=1");

            await source.InitilizeAsync();

            Assert.Equal("Blob feed", source.Name);
            Assert.Equal("https://nuget.example/feed", source.NugetFeed);
            Assert.Equal(new[] { "3.2.0" }, await source.GetAvailableVersionsAsync());
            Assert.Equal(new[] { "MyPkg.1.0.0" }, await source.GetAvailablePackagesAsync());
            string target = Path.Combine(this.home.Root, "download");
            using (var stream = File.Create(target))
            {
                await source.DownloadPackageAsync(stream, "MyPkg.1.0.0", new Inline<DownloadReport>(x => { }));
            }

            Assert.Equal(File.ReadAllBytes(wepkg), File.ReadAllBytes(target));
            using (var stream = File.Create(target))
            {
                await source.DownloadVersionAsync(stream, "3.2.0", new Inline<DownloadReport>(x => { }));
            }

            Assert.Equal(File.ReadAllBytes(Path.Combine(editor, "WaveEngine.Editor.3.2.0.zip")), File.ReadAllBytes(target));

            // A container uri ending in a slash names the same container.
            var slashed = new BlobWaveEngineSource(new HttpClient(new BlobStorageHandler(account)), "https://acc.blob.core.windows.net/editor/?sig=1");
            await slashed.InitilizeAsync();
            Assert.Equal("Blob feed", slashed.Name);
            Assert.Equal(new[] { "MyPkg.1.0.0" }, await slashed.GetAvailablePackagesAsync());
            using (var stream = File.Create(target))
            {
                await slashed.DownloadVersionAsync(stream, "3.2.0", new Inline<DownloadReport>(x => { }));
            }
        }
    }
}
