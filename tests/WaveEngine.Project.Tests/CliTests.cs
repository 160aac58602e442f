using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using WaveEngine.Project.Cli;
using Xunit;

namespace WaveEngine.Project.Tests
{
    /// <summary>
    /// The command-line tool's jobs, run through Program.Main as a user starts it.
    /// </summary>
    public class CliTests : IDisposable
    {
        private readonly TestHome home = new TestHome();
        private readonly string weproj;

        public CliTests()
        {
            this.home.InstallVersion("3.1.0");
            this.weproj = this.home.CreateProject("Game", ("Windows", "3.1.0"));
        }

        public void Dispose() => this.home.Dispose();

        private static (string output, string error) Run(params string[] args)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            var (oldOut, oldError) = (Console.Out, Console.Error);
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                Program.Main(args).GetAwaiter().GetResult();
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }

            return (output.ToString(), error.ToString());
        }

        private static string[] Lines(string text) => text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

        [Fact]
        public void ListPrintsEachProfileAsJsonLine()
        {
            // The absolute project path comes first and must not swallow the "-list" switch.
            var (output, error) = Run(this.weproj, "-list", "true");

            var profile = JObject.Parse(Assert.Single(Lines(output)));
            Assert.Equal("Windows", (string)profile["Name"]);
            Assert.Equal("DirectX11", (string)profile["LauncherType"]);
            Assert.Empty(error);
        }

        [Fact]
        public void AvailableListsEnabledTemplatesWithProfileZip()
        {
            var (output, _) = Run(this.weproj, "-available", "true");

            var names = Lines(output).Select(x => (string)JObject.Parse(x)["Name"]);
            Assert.Equal(new[] { "Windows", "Linux" }, names);
        }

        [Fact]
        public void AddUnpacksTemplateAndAppendsProfile()
        {
            var (_, error) = Run(this.weproj, "-add", "Linux", "-name", "Desktop");

            Assert.Empty(error);
            string folder = Path.GetDirectoryName(this.weproj);
            Assert.True(File.Exists(Path.Combine(folder, "Game.Desktop.sln")));
            Assert.Contains("Version=\"3.1.0\"", File.ReadAllText(Path.Combine(folder, "Game.Desktop", "Game.Desktop.csproj")));
            string content = File.ReadAllText(this.weproj);
            Assert.StartsWith(TestHome.TypeHeader + Environment.NewLine, content);
            var (list, _) = Run(this.weproj, "-list", "true");
            var profile = JObject.Parse(Lines(list).Last());
            Assert.Equal("Desktop", (string)profile["Name"]);
            Assert.Equal("Linux", (string)profile["Platform"]);
        }

        [Fact]
        public void RemoveDeletesProfileSolutionFolderAndEntry()
        {
            Run(this.weproj, "-add", "Linux", "-name", "Desktop");

            var (_, error) = Run(this.weproj, "-remove", "true", "-name", "Desktop");

            Assert.Empty(error);
            string folder = Path.GetDirectoryName(this.weproj);
            Assert.False(File.Exists(Path.Combine(folder, "Game.Desktop.sln")));
            Assert.False(Directory.Exists(Path.Combine(folder, "Game.Desktop")));
            Assert.True(Directory.Exists(Path.Combine(folder, "Game.Windows")));
            Assert.StartsWith(TestHome.TypeHeader + Environment.NewLine, File.ReadAllText(this.weproj));
            var (list, _) = Run(this.weproj, "-list", "true");
            Assert.Equal("Windows", (string)JObject.Parse(Assert.Single(Lines(list)))["Name"]);
        }

        [Fact]
        public void FailuresWriteOneErrorLine()
        {
            string missing = Path.Combine(this.home.Root, "Missing", "Missing.weproj");

            var (output, error) = Run(missing, "-list", "true");
            var (_, unknownTemplateError) = Run(this.weproj, "-add", "Unknown");

            Assert.Empty(output);
            Assert.StartsWith("Error accessing project weproj file.", Assert.Single(Lines(error)));
            Assert.Single(Lines(unknownTemplateError));

            // The unknown template left the project's profiles as they were.
            Assert.Single(Lines(Run(this.weproj, "-list", "true").output));
        }
    }
}
