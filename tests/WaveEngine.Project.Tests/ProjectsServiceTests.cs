using System;
using System.IO;
using System.Threading.Tasks;
using WaveEngine.Project.Models;
using Xunit;

namespace WaveEngine.Project.Tests
{
    public class ProjectsServiceTests : IDisposable
    {
        private readonly TestHome home = new TestHome();
        private readonly WaveVersionService versionService;
        private readonly ProjectsService projects;

        public ProjectsServiceTests()
        {
            this.versionService = new WaveVersionService();
            this.projects = new ProjectsService(this.versionService);
        }

        public void Dispose() => this.home.Dispose();

        private static string Csproj(string weproj, string profile) =>
            File.ReadAllText(Path.Combine(Path.GetDirectoryName(weproj), "Game." + profile, "Game." + profile + ".csproj"));

        [Fact]
        public async Task HighestVersionWinsAndMixedVersionsNeedUpdate()
        {
            string mixed = this.home.CreateProject("Game", ("Windows", "3.1.0"), ("Linux", "3.2.0-preview"), ("Android", "3.10.0"));
            string single = this.home.CreateProject("Other", ("Windows", "3.1.0"), ("Linux", "3.1.0"));

            var (version, needUpdate) = await this.projects.GetProjectVersionInstalled(mixed);
            var (singleVersion, singleNeedUpdate) = await this.projects.GetProjectVersionInstalled(single);

            Assert.Equal("3.10.0", version.Version);
            Assert.True(needUpdate);
            Assert.Equal("3.1.0", singleVersion.Version);
            Assert.False(singleNeedUpdate);
        }

        [Fact]
        public async Task UnifyRewritesCsprojAndWeprojCoreVersion()
        {
            string weproj = this.home.CreateProject("Game", ("Windows", "3.1.0"), ("Linux", "3.2.0"));

            await this.projects.UnifyProjectVersion(weproj);

            Assert.Contains("Include=\"WaveEngine.Framework\" Version=\"3.2.0\"", Csproj(weproj, "Windows"));
            Assert.Contains("Include=\"Other.Package\" Version=\"9.9.9\"", Csproj(weproj, "Windows"));
            string content = File.ReadAllText(weproj);
            Assert.Contains("Id: WaveEngine.Core" + Environment.NewLine + "    Version: 3.2.0", content);
            Assert.StartsWith(TestHome.TypeHeader, content);
            Assert.False((await this.projects.GetProjectVersionInstalled(weproj)).needUpdate);
        }

        [Fact]
        public async Task ReleaseOutranksItsPreRelease()
        {
            string weproj = this.home.CreateProject("Game", ("Windows", "3.2.0-preview"));
            string csproj = Path.Combine(Path.GetDirectoryName(weproj), "Game.Windows", "Game.Windows.csproj");
            File.WriteAllText(csproj, TestHome.Csproj("3.2.0-preview").Replace("Other.Package\" Version=\"9.9.9", "WaveEngine.Common\" Version=\"3.2.0"));

            Assert.Equal("3.2.0", (await this.projects.GetProjectVersionInstalled(weproj)).versionToUpdate.Version);
            await this.projects.UnifyProjectVersion(weproj);

            Assert.DoesNotContain("preview", Csproj(weproj, "Windows"));
            Assert.Contains("Version: 3.2.0" + Environment.NewLine, File.ReadAllText(weproj));
        }

        [Fact]
        public async Task UpdateMovesProjectToGivenVersion()
        {
            string weproj = this.home.CreateProject("Game", ("Windows", "3.1.0"), ("Linux", "3.1.0"));

            await this.projects.UpdateProjectNugetVersion(weproj, new WaveEngineVersion("3.3.0", this.versionService));

            Assert.Contains("Version=\"3.3.0\"", Csproj(weproj, "Windows"));
            Assert.Contains("Version=\"3.3.0\"", Csproj(weproj, "Linux"));
            Assert.Contains("Version: 3.3.0", File.ReadAllText(weproj));
            Assert.Equal("3.3.0", (await this.projects.GetProjectVersionInstalled(weproj)).versionToUpdate.Version);
        }
    }
}
