/*
 * Shows one recent project with its installed engine version and the newest installed version, and
 * offers an update when the newest one is higher. Initialize stores the project and runs Update.
 * The update command rewrites the project's NuGet version to LastVersion and then runs Update
 * again. Both are async void, so callers cannot await them.
 */
using NuGet.Versioning;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using WaveEngine.Editor.Launcher.Models;
using WaveEngine.Editor.Utils;
using WaveEngine.Project;
using WaveEngine.Project.Models;

namespace WaveEngine.Editor.Launcher.ViewModels
{
    public class RecentProjectViewModel : BindableBase
    {
        private WaveVersionService versionService;
        private readonly ProjectsService projectsService;
        private RecentProject recentProject;
        private WaveEngineVersion version;
        private WaveEngineVersion lastVersion;
        private bool canUpdate;

        public RelayCommand UpdateProjectCommand { get; }

        public RecentProjectViewModel(WaveVersionService versionService, ProjectsService projectsService)
        {
            this.versionService = versionService;
            this.projectsService = projectsService;

            this.UpdateProjectCommand = new RelayCommand(this.OnUpdateProjectCommand);
        }

        private async void OnUpdateProjectCommand()
        {
            await this.projectsService.UpdateProjectNugetVersion(this.RecentProject.Path, this.LastVersion);
            await this.Update();
        }

        public RecentProject RecentProject
        {
            get => this.recentProject;
            set => this.SetProperty(ref this.recentProject, value);
        }

        public WaveEngineVersion Version
        {
            get => this.version;
            set => this.SetProperty(ref this.version, value);
        }

        public WaveEngineVersion LastVersion
        {
            get => this.lastVersion;
            set => this.SetProperty(ref this.lastVersion, value);
        }

        public bool CanUpdate
        {
            get => this.canUpdate;
            set => this.SetProperty(ref this.canUpdate, value);
        }

        public async void Initialize(RecentProject recentProject)
        {
            this.RecentProject = recentProject;

            await this.Update();
        }

        private async Task Update()
        {
            try
            {
                // A failed lookup is only traced and leaves Version at its earlier value, null on
                // the first run, which keeps CanUpdate false.
                var (version, _) = await this.projectsService.GetProjectVersionInstalled(this.RecentProject.Path);
                this.Version = version;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Error updating project information: {ex}");
            }

            var versions = await this.versionService.GetAvailableVersions();
            // The first installed entry in the order GetAvailableVersions returns is treated as
            // the newest.
            this.LastVersion = versions.FirstOrDefault(x => x.Installed);

            // NuGet ordering compares numerically, so 2.10.0 is greater than 2.9.0, and
            // 3.0.0-preview ranks below 3.0.0.
            this.CanUpdate = this.LastVersion != null && this.Version != null && new NuGetVersion(this.LastVersion?.Version) > new NuGetVersion(this.Version?.Version);
        }
    }
}
