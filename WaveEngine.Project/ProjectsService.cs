/*
 * Reads and rewrites the NuGet package versions used by a WaveEngine project. Starting from a
 * .weproj path, it finds sibling .sln files, pulls project paths out of them with a regex, loads
 * each project as XML and collects its package reference versions. Callers can get the highest
 * version, unify the projects to it when they disagree, or force a given version. Every rewrite
 * also updates matching entries in the .weproj Packages section, edited as text.
 */
using Newtonsoft.Json.Linq;
using NuGet.Versioning;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WaveEngine.Project.Extensions;
using WaveEngine.Project.Models;
using System.Xml.Linq;

namespace WaveEngine.Project
{
    public class ProjectsService
    {
        private readonly WaveVersionService versionService;
        public string LauncherPath { get; set; }

        public string AppModelId { get; set; }

        public ProjectsService(WaveVersionService versionService)
        {
            this.versionService = versionService;
        }

        /// <summary>
        /// Returns the highest version found across the projects, or null when there is none, plus
        /// a flag that is true when more than one distinct version exists. For example, 3.1.0 and
        /// 3.2.0-preview give 3.2.0-preview and true. Failures are traced as warnings and rethrown.
        /// </summary>
        public async Task<(WaveEngineVersion versionToUpdate, bool needUpdate)> GetProjectVersionInstalled(string weprojPath)
        {
            try
            {
                var projectVersionsResult = await this.ExtractProjectsAndVersions(weprojPath)
                    .ConfigureAwait(false);

                var distinctVersions = projectVersionsResult.packageVersions;
                var toReturnVersion = distinctVersions.OrderByDescending(x => x)
                    .FirstOrDefault()?.OriginalVersion;
                return (toReturnVersion == null ? null : new WaveEngineVersion(toReturnVersion, this.versionService), distinctVersions.Count > 1);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Error finding project version for '{weprojPath}': {ex}");
                throw;
            }
        }

        /// <summary>
        /// With a single version or none, no file is touched.
        /// </summary>
        public async Task UnifyProjectVersion(string weprojPath)
        {
            var extractProjectsAndVersionsResult = await this.ExtractProjectsAndVersions(weprojPath)
                    .ConfigureAwait(false);

            var allCsprojFiles = extractProjectsAndVersionsResult.projectsPath;
            var distinctVersions = extractProjectsAndVersionsResult.packageVersions;

            if (distinctVersions.Count > 1)
            {
                // The highest version wins, a release above its pre-releases; OriginalVersion keeps
                // the spelling found in the file rather than the normalized form.
                var correctNugetVersion = distinctVersions.OrderByDescending(x => x).First().OriginalVersion;
                foreach (var projectToUpdate in allCsprojFiles)
                {
                    this.UpdateNugetsVersions(projectToUpdate, correctNugetVersion);
                }

                this.UpdateWepkgsVersions(weprojPath, correctNugetVersion);
            }
        }

        /// <summary>
        /// Versions are kept as parsed NuGetVersion values in a set, so a version repeated across
        /// projects counts once. A string NuGetVersion.Parse cannot read makes the whole call
        /// throw.
        /// </summary>
        private async Task<(HashSet<string> projectsPath, HashSet<NuGetVersion> packageVersions)> ExtractProjectsAndVersions(string weprojPath)
        {
            if (File.Exists(weprojPath) == false)
            {
                throw new Exception($"The WaveEngine project file can not be found: {weprojPath}");
            }

            var allCsprojFiles = await this.GetProjectCsprojFiles(weprojPath)
                .ConfigureAwait(false);

            // Paths are already unique in the set, so dictionary keys cannot collide. A missing or
            // unloadable project throws here.
            var allCsprojFilesVersions = allCsprojFiles.ToDictionary(x => x, x => this.ExtractNugetsVersions(x));
            var distinctVersions = new HashSet<NuGetVersion>(allCsprojFilesVersions.SelectMany(x => x.Value).Select(x => NuGetVersion.Parse(x)));

            return (allCsprojFiles, distinctVersions);
        }

        /// <summary>
        /// Unlike UnifyProjectVersion, this writes the given version even when the files already
        /// agree, then clears the version service's NuGet HTTP cache.
        /// </summary>
        public async Task UpdateProjectNugetVersion(string weprojPath, WaveEngineVersion version)
        {
            var allCsprojFiles = await this.GetProjectCsprojFiles(weprojPath)
                .ConfigureAwait(false);

            foreach (var projectToUpdate in allCsprojFiles)
            {
                this.UpdateNugetsVersions(projectToUpdate, version.Version);
            }

            UpdateWepkgsVersions(weprojPath, version.Version);

            this.versionService.ClearNugetHttpCache();
        }

        /// <summary>
        /// Solutions are taken from the .weproj's folder when their file name starts with the
        /// project name. For Game.weproj that includes Game.sln, Game.Windows.sln and also
        /// GameServer.sln. They are read concurrently, and with none found the result is empty.
        /// </summary>
        private async Task<HashSet<string>> GetProjectCsprojFiles(string weprojPath)
        {
            var projectName = Path.GetFileNameWithoutExtension(weprojPath);
            var slnsTasks = Directory.GetFiles(Path.GetDirectoryName(weprojPath))
                .Where(x => Path.GetFileName(x).StartsWith(projectName) && x.EndsWith(".sln"))
                .Select(async x => await this.ExtractSlnProjects(x).ConfigureAwait(false))
                .ToArray();

            await Task.WhenAll(slnsTasks)
                .ConfigureAwait(false);

            // All tasks have finished, so Result does not block. A project listed by several
            // solutions is kept once, compared by exact path text.
            return new HashSet<string>(slnsTasks.SelectMany(x => x.Result));
        }

        private async Task<IEnumerable<string>> ExtractSlnProjects(string slnPath)
        {
            if (!File.Exists(slnPath))
            {
                throw new Exception($"The solution file '{slnPath}' can not be found.");
            }

            var result = new List<string>();
            using (StreamReader reader = File.OpenText(slnPath))
            {
                var fileText = await reader.ReadToEndAsync()
                    .ConfigureAwait(false);

                // Each match is a solution Project line whose three quoted values are captured in
                // order as name, relative path and GUID, so Captures[1] is the path.
                foreach (Match match in projectRegex.Matches(fileText))
                {
                    if (match.Groups.Count > 1 && match.Groups[1].Captures.Count > 2)
                    {
                        var projectValues = match.Groups[1];
                        // Solutions store the path with backslashes; they are turned into this
                        // system's separator so the project is found off Windows too.
                        var projectLocation = Path.Combine(
                            Path.GetDirectoryName(slnPath),
                            projectValues.Captures[1].Value.Replace('\\', Path.DirectorySeparatorChar)
                        );

                        var fileInfo = new FileInfo(projectLocation);
                        // Entries that are not existing files, such as solution folders whose path
                        // value is just their name, are skipped.
                        if (fileInfo.Exists && !fileInfo.Attributes.HasFlag(FileAttributes.Directory))
                        {
                            result.Add(projectLocation);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Any failure while loading is rethrown wrapped with the project path.
        /// </summary>
        private IEnumerable<string> ExtractNugetsVersions(string csprojPath)
        {
            if (!File.Exists(csprojPath))
            {
                throw new Exception($"The project file '{csprojPath}' can not be found.");
            }

            try
            {
                var xml = XDocument.Load(csprojPath);
                return xml.ExtractNugetsVersions();
            }
            catch (Exception ex)
            {
                throw new Exception($"The project file {csprojPath} can not be loaded.", ex);
            }
        }

        /// <summary>
        /// Every package reference gets the same version, whatever its id. The attribute form is
        /// preferred. Otherwise a child Version element is matched by local name, so namespaced
        /// files work too. References with neither are left alone, and the file is saved even if
        /// nothing changed.
        /// </summary>
        private void UpdateNugetsVersions(string csprojPath, string nugetVersion)
        {
            if (!File.Exists(csprojPath))
            {
                throw new Exception($"The project file '{csprojPath}' can not be found.");
            }

            var xml = XDocument.Load(csprojPath);
            var packageReferences = xml.ExtractNugetsPackageReferences();
            foreach (var packageReference in packageReferences)
            {
                if (packageReference.Attribute("Version")?.Value != null)
                {
                    packageReference.SetAttributeValue("Version", nugetVersion);
                }
                else if (packageReference.Elements().FirstOrDefault(x => x.Name.LocalName == "Version")?.Value != null)
                {
                    packageReference.Elements().FirstOrDefault(x => x.Name.LocalName == "Version")
                        .SetValue(nugetVersion);
                }
            }

            xml.Save(csprojPath);
        }

        private static Regex projectRegex = new Regex("Project\\(.+\\) = (?:\"([^\"]+)\"(?:[,]\\s)*){3}", RegexOptions.Compiled | RegexOptions.Multiline);

        /// <summary>
        /// Only package ids listed here have their .weproj entries rewritten.
        /// </summary>
        private static string[] WavePackageWhiteList = new string[]
        {
            "WaveEngine.Core",
        };

        private void UpdateWepkgsVersions(string weprojPath, string nugetVersion)
        {
            if (!File.Exists(weprojPath))
            {
                throw new Exception($"The project file '{weprojPath}' can not be found.");
            }

            var content = File.ReadAllText(weprojPath);
            // Captures a key line ending in a colon together with its following indented lines.
            // Only the block keyed Packages is used.
            var regex = new Regex("^(.*):((?:\\s+^\\s+.+)+)", RegexOptions.Multiline);
            var packagesMatch = regex.Matches(content)
                .FirstOrDefault(x => x.Groups.Count >= 2 && x.Groups[1].Value == "Packages");

            // Splits the block into one string per dash-led list item. Without a Packages section
            // this yields a single empty string and nothing matches. An item with Id:
            // WaveEngine.Core and Version: 3.1.0, updated to 3.2.0, becomes Version: 3.2.0 with
            // any quotes kept.
            var packages = Regex.Split((packagesMatch?.Groups[2].Value ?? string.Empty).Trim(), "^\\s*-\\s*", RegexOptions.Multiline);

            var dirty = false;
            foreach (var package in packages)
            {
                foreach (var wavePackageId in WavePackageWhiteList)
                {
                    if (Regex.IsMatch(package, $@"Id:\s*""?({wavePackageId})""?"))
                    {
                        var versionGroup = Regex.Match(package, @"(Version:\s*""?)([^\s""]+)(""?)");
                        if (!versionGroup.Success)
                        {
                            // A listed item without a Version line stays unchanged.
                            break;
                        }

                        var newContent = package.Replace(versionGroup.Groups[2].Value, nugetVersion);
                        content = content.Replace(package, newContent);
                        dirty = true;
                        break;
                    }
                }
            }

            // The file is written back only when some item changed.
            if (dirty)
            {
                File.WriteAllText(weprojPath, content);
            }
        }
    }
}
