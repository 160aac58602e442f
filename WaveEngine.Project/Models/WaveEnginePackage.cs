/*
 * Represents one installable package, identified by an id string that the constructor splits into
 * a name and a version. Every question about location and installed state goes to the package
 * service it is given. Install finds a source through the service, downloads the package into the
 * service's install folder and extracts it there. It then writes an installed marker file, deletes
 * the download and has the service raise its change notification. Uninstall, the folder getters
 * and GetSpecification all require the package to be installed and throw InvalidOperationException
 * otherwise, while equality and ordering go by the id string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using SharpYaml.Serialization;

namespace WaveEngine.Project.Models
{
    /// <summary>
    /// WaveEngine package.
    /// </summary>
    public class WaveEnginePackage : IComparable, IComparable<WaveEnginePackage>, IEquatable<WaveEnginePackage>
    {
        /// <summary>
        /// Answers installed state and supplies install paths, sources and the change notification;
        /// it is assigned last in the constructor, only after the id has parsed.
        /// </summary>
        private readonly WavePackageService wavePackageService;

        /// <summary>
        /// Gets the package Id.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the package name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the package version.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the package is installed.
        /// </summary>
        public bool Installed
        {
            get
            {
                // Not cached: every read asks the service again, so the value can change between
                // reads as installs and uninstalls happen.
                return this.wavePackageService.CheckPackageInstalled(this);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEnginePackage"/> class.
        /// </summary>
        /// <param name="package">WaveEngine package.</param>
        /// <param name="wavePackageService">WaveEngine package service.</param>
        public WaveEnginePackage(string package, WavePackageService wavePackageService)
        {
            this.Id = package;
            // The pattern comes from WaveEngineSource; a usable match needs exactly two capture
            // groups besides the whole match, group 1 becoming Name and group 2 Version, and only
            // the first match is used. A null id makes Matches throw before any check here.
            var matches = WaveEngineSource.WaveEnginePackageIdRegex.Matches(package);

            if (matches.Count > 0 && matches[0].Groups.Count == 3)
            {
                this.Name = matches[0].Groups[1].Value;
                this.Version = matches[0].Groups[2].Value;
            }
            else
            {
                // A non-matching id fails construction, so every constructed instance has non-null
                // Id, Name and Version.
                throw new InvalidOperationException("The package id string is not valid: '" + package + "'");
            }

            this.wavePackageService = wavePackageService;
        }

        /// <summary>
        /// Install this WaveEngine package.
        /// </summary>
        /// <param name="installProgress">Progress information during the download and install process.</param>
        /// <returns>Task of install process.</returns>
        public async Task Install(IProgress<InstallReport> installProgress)
        {
            // The change notification is raised only when the install completes without throwing;
            // this await has no ConfigureAwait(false), so the notification runs on the caller's
            // captured context.
            await this.InnerInstall(installProgress);
            this.wavePackageService.FireInstalledPackagesChanged();
        }

        private async Task InnerInstall(IProgress<InstallReport> installProgress)
        {
            // Installing over a finished install is refused; the package must be uninstalled
            // first.
            if (this.Installed)
            {
                throw new InvalidOperationException($"This WaveEngine package is installed.");
            }

            var source = await this.wavePackageService.FindPackageSource(this).ConfigureAwait(false);

            // With no source offering this package, the method stops before anything on disk is
            // touched.
            if (source == null)
            {
                throw new InvalidOperationException("Not available source to install this package.");
            }

            var packageInstallPath = this.wavePackageService.GetPackageInstallPath(this);
            // Any leftover folder, for example from an earlier attempt that failed before its
            // marker was written, is wiped so extraction starts from an empty directory;
            // ExtractToDirectory throws when a file it extracts already exists.
            if (Directory.Exists(packageInstallPath))
            {
                Directory.Delete(packageInstallPath, true);
            }

            Directory.CreateDirectory(packageInstallPath);

            // The download is stored inside the install folder itself as the id plus .wepkg and is
            // removed after extraction.
            string downloadFileName = Path.Combine(packageInstallPath, this.Id + ".wepkg");
            // The using block closes the stream before extraction, because this FileShare.None
            // handle would otherwise keep ZipFile from opening the archive; the last argument
            // enables asynchronous I/O for the awaited writes.
            using (var fileStream = new FileStream(downloadFileName, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
            {
                // Download reports from the source are converted to InstallReport and forwarded to
                // the caller's progress object.
                var downloadProgress = new Progress<DownloadReport>(x => installProgress.Report(InstallReport.FromReportDownload(x)));
                await source.DownloadPackageAsync(fileStream, this.Id, downloadProgress).ConfigureAwait(false);
                await fileStream.FlushAsync().ConfigureAwait(false);
            }

            // Extraction is synchronous and reports nothing incrementally, so a single extract
            // report is sent before it starts.
            installProgress.Report(InstallReport.ExtractReport());

            // Extracting the package zip file.
            ZipFile.ExtractToDirectory(downloadFileName, packageInstallPath);

            // The marker file is written only after extraction has succeeded, and its text holds
            // the current time.
            var installedFile = this.wavePackageService.GetPackageInstalledFile(this);
            using (StreamWriter file = File.CreateText(installedFile))
            {
                await file.WriteLineAsync($"Package isntalled: {DateTimeOffset.Now}").ConfigureAwait(false);
            }

            // Delete downloaded file.
            File.Delete(downloadFileName);
        }

        /// <summary>
        /// Uninstall this WaveEngine package.
        /// </summary>
        /// <returns>Uninstall process task.</returns>
        public Task Uninstall()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException($"This WaveEngine package is not installed.");
            }

            // Removes the whole install folder recursively; the work is synchronous and an already
            // completed task is returned.
            Directory.Delete(this.wavePackageService.GetPackageInstallPath(this), true);
            this.wavePackageService.FireInstalledPackagesChanged();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets this WaveEngine package content folder.
        /// </summary>
        /// <returns>Content folder.</returns>
        public string GetContentFolder()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException($"This WaveEngine package is not installed.");
            }

            // Only builds the path; whether the Content folder exists is not checked.
            return Path.Combine(this.wavePackageService.GetPackageInstallPath(this), "Content");
        }

        /// <summary>
        /// Gets this WaveEngine package source folder.
        /// </summary>
        /// <returns>Source folder.</returns>
        public string GetSourceFolder()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException($"This WaveEngine package is not installed.");
            }

            // Only builds the path; whether the Source folder exists is not checked.
            return Path.Combine(this.wavePackageService.GetPackageInstallPath(this), "Source");
        }

        /// <summary>
        /// Gets this WaveEngine package specification.
        /// </summary>
        /// <returns>Package specification.</returns>
        public PackageSpecificationModel GetSpecification()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException($"This WaveEngine package is not installed.");
            }

            // The spec file is looked up by Name, not Id: a package named Foo reads Foo.wespec
            // from the root of its install folder.
            return GetPackageSpecification(this.wavePackageService.GetPackageInstallPath(this), this.Name);
        }

        /// <inheritdoc/>
        public bool Equals(WaveEnginePackage other)
        {
            // Id is never null after construction, so a null or non-package argument gives false.
            return this.Id == other?.Id;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as WaveEnginePackage);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return this.Version.GetHashCode();
        }

        /// <inheritdoc/>
        public int CompareTo(WaveEnginePackage other)
        {
            // Culture-sensitive string ordering of the whole id rather than numeric version
            // ordering, so with equal prefixes a version part 10 sorts before 9; a null other
            // makes the string comparison return 1.
            return this.Id.CompareTo(other?.Id);
        }

        /// <inheritdoc/>
        public int CompareTo(object obj)
        {
            // Objects that are not packages become null and therefore compare as smaller than this
            // instance.
            return this.CompareTo(obj as WaveEnginePackage);
        }

        /// <summary>
        /// Gets a WaveEngine package specification with a .wespec file.
        /// </summary>
        /// <param name="packagePath">WaveEngine package path.</param>
        /// <param name="packageName">Package name.</param>
        /// <returns>The WaveEngine package specification.</returns>
        public static PackageSpecificationModel GetPackageSpecification(string packagePath, string packageName)
        {
            // Example: packagePath C:\P and packageName Foo give C:\P\Foo.wespec.
            string specPath = Path.Combine(packagePath, packageName + ".wespec");

            if (File.Exists(specPath))
            {
                using (var input = File.OpenRead(specPath))
                {
                    // Any deserialization error is caught and traced, then falls through to the
                    // InvalidOperationException below, the same outcome as a missing file.
                    try
                    {
                        var serializer = new Serializer();
                        return (PackageSpecificationModel)serializer.Deserialize(input, typeof(PackageSpecificationModel), null);
                    }
                    catch (Exception)
                    {
                        Trace.TraceInformation("The package specification file " + specPath + " can not be deserialized.");
                    }
                }
            }

            // Reached when the file is missing or could not be deserialized; callers can tell the
            // two apart only through the trace output.
            throw new InvalidOperationException("This WaveEngine package specification file " + specPath + " can not be loaded.");
        }
    }
}
