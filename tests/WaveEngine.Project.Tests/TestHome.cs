/*
 * Builds a throwaway HOME directory for tests. The constructor creates a uniquely named folder
 * under the temp path, points the HOME environment variable at it and keeps the old value; Dispose
 * restores that value and deletes the folder. InstallVersion lays out an engine version under
 * .waveengine/WaveEngine.Editor, and CreateProject writes a project folder; both take their file
 * contents from Zip and Csproj. Because HOME is shared by the whole process, test parallelization
 * is turned off for the assembly.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WaveEngine.Project.Tests
{
    /// <summary>
    /// A temporary user profile (HOME) holding installed engine versions and projects, so the
    /// services under test read and write only inside it.
    /// </summary>
    public sealed class TestHome : IDisposable
    {
        /// <summary>
        /// First line of every .weproj written here, both inside Base.zip and by CreateProject.
        /// </summary>
        public const string TypeHeader = "!WaveEngine.Common.ProjectModel,WaveEngine.Common";

        /// <summary>
        /// Only Windows is IsRequired and Web is disabled; zips are written only for
        /// Windows_DirectX11 and Linux_Vulkan, named Platform_LauncherType, so Android is enabled
        /// but has no zip.
        /// </summary>
        public const string TemplatesJson = @"[
  { ""Name"": ""Windows"", ""IsEnabled"": true, ""IsRequired"": true, ""Profile"": { ""Name"": ""Windows"", ""Platform"": ""Windows"", ""LauncherType"": ""DirectX11"" } },
  { ""Name"": ""Linux"", ""IsEnabled"": true, ""Profile"": { ""Name"": ""Linux"", ""Platform"": ""Linux"", ""LauncherType"": ""Vulkan"" } },
  { ""Name"": ""Web"", ""IsEnabled"": false, ""Profile"": { ""Name"": ""Web"", ""Platform"": ""Web"", ""LauncherType"": ""WebGL"" } },
  { ""Name"": ""Android"", ""IsEnabled"": true, ""Profile"": { ""Name"": ""Android"", ""Platform"": ""Android"", ""LauncherType"": ""Vulkan"" } }
]";

        /// <summary>
        /// May be null when HOME was unset; setting a variable to null removes it, so Dispose then
        /// leaves HOME unset again.
        /// </summary>
        private readonly string previousHome;

        public TestHome()
        {
            // The "N" format gives 32 hex digits without hyphens, so each instance gets its own
            // folder.
            this.Root = Path.Combine(Path.GetTempPath(), "wetest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Root);
            // Must be read before the next line overwrites HOME.
            this.previousHome = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", this.Root);
        }

        public string Root { get; }

        /// <summary>
        /// Lives under Root, so it follows the redirected HOME.
        /// </summary>
        public string VersionsPath => Path.Combine(this.Root, ".waveengine", "WaveEngine.Editor");

        /// <summary>
        /// An installed version whose templates hold Base, Content, GitFiles and the Windows and
        /// Linux profile zips (Web and Android are listed but have no zip).
        /// </summary>
        public string InstallVersion(string version)
        {
            string versionPath = Path.Combine(this.VersionsPath, version);
            string templates = Path.Combine(versionPath, "Templates");
            Directory.CreateDirectory(templates);
            // Marker file; its content is arbitrary.
            File.WriteAllText(Path.Combine(versionPath, ".installed"), "test");
            File.WriteAllText(Path.Combine(templates, "templates.json"), TemplatesJson);
            WriteTemplateZips(templates);
            return templates;
        }

        public static void WriteTemplateZips(string templates)
        {
            // Paths keep XX-wrapped tokens and contents keep $-wrapped tokens, stored unexpanded.
            Zip(Path.Combine(templates, "Base.zip"), ("XXsafeprojectnameXX.weproj", TypeHeader + Environment.NewLine + "ResourcesPath: Content" + Environment.NewLine));
            Zip(Path.Combine(templates, "Content.zip"), ("Scenes/Main.wescene", "scene of $safeprojectname$"));
            Zip(Path.Combine(templates, "GitFiles.zip"), (".gitignore", "bin/"));
            // One entry array serves both profile zips, so Windows and Linux get identical files;
            // Program.cs holds $random$ twice.
            var profile = new[]
            {
                ("XXsafeprojectnameXX.XXsafeprofilenameXX.sln", "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"$safeprojectname$.$safeprofilename$\", \"$safeprojectname$.$safeprofilename$\\$safeprojectname$.$safeprofilename$.csproj\", \"{$random$}\"\nEndProject\n"),
                ("XXsafeprojectnameXX.XXsafeprofilenameXX/XXsafeprojectnameXX.XXsafeprofilenameXX.csproj", Csproj("$version$")),
                ("XXsafeprojectnameXX.XXsafeprofilenameXX/Program.cs", "namespace $safeprojectname$ { // $random$ $random$ by $user$\n}"),
                ("XXsafeprojectnameXX.XXsafeprofilenameXX/icon.png", "$safeprojectname$"),
            };
            Zip(Path.Combine(templates, "Windows_DirectX11.zip"), profile);
            Zip(Path.Combine(templates, "Linux_Vulkan.zip"), profile);
        }

        /// <summary>
        /// Two package references: WaveEngine.Framework takes the given version and Other.Package
        /// stays at 9.9.9, e.g. Csproj("1.2.3") gives Framework 1.2.3.
        /// </summary>
        public static string Csproj(string version) =>
            $"<Project Sdk=\"Microsoft.NET.Sdk\"><ItemGroup><PackageReference Include=\"WaveEngine.Framework\" Version=\"{version}\" /><PackageReference Include=\"Other.Package\" Version=\"9.9.9\" /></ItemGroup></Project>";

        /// <summary>
        /// A project folder with a .weproj (type header, one Windows profile and a WaveEngine.Core
        /// package) and one solution per given profile version.
        /// </summary>
        public string CreateProject(string name, params (string profile, string version)[] profiles)
        {
            string folder = Path.Combine(this.Root, "Projects", name);
            Directory.CreateDirectory(folder);
            var sln = new StringBuilder();
            // For example, ("Windows", "1.0") under name Demo writes
            // Demo/Demo.Windows/Demo.Windows.csproj and Demo/Demo.Windows.sln with a fresh GUID.
            foreach (var (profile, version) in profiles)
            {
                string project = $"{name}.{profile}";
                Directory.CreateDirectory(Path.Combine(folder, project));
                File.WriteAllText(Path.Combine(folder, project, project + ".csproj"), Csproj(version));
                File.WriteAllText(
                    Path.Combine(folder, project + ".sln"),
                    $"Project(\"{{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}}\") = \"{project}\", \"{project}\\{project}.csproj\", \"{{{Guid.NewGuid()}}}\"\nEndProject\n");
            }

            string weproj = Path.Combine(folder, name + ".weproj");
            // The package version comes from profiles[0], so at least one profile is required; the
            // Profiles section always lists only Windows. The trailing empty string ends the file
            // with a newline.
            File.WriteAllText(weproj, string.Join(Environment.NewLine,
                TypeHeader,
                "Packages:",
                "  - Id: WaveEngine.Core",
                "    Version: " + profiles[0].version,
                "Profiles:",
                "  - LauncherType: DirectX11",
                "    Name: Windows",
                "    Platform: Windows",
                "ResourcesPath: Content",
                string.Empty));
            // Returns the .weproj path, not the folder.
            return weproj;
        }

        public static void Zip(string path, params (string name, string content)[] entries)
        {
            // Create mode opens the file as new, so an existing zip at this path throws;
            // installing the same version twice fails here.
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var (name, content) in entries)
                {
                    // Disposing the writer closes the entry before the next is created, since
                    // Create mode allows only one open entry at a time.
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    {
                        writer.Write(content);
                    }
                }
            }
        }

        public void Dispose()
        {
            // Restored before deleting, so HOME comes back even if the delete throws.
            Environment.SetEnvironmentVariable("HOME", this.previousHome);
            try
            {
                // An IOException, such as a locked file, only leaves the folder behind; other
                // exceptions still propagate.
                Directory.Delete(this.Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
