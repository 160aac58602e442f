using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using WaveEngine.Editor.Launcher.Commands;
using WaveEngine.Editor.Launcher.Models;
using WaveEngine.Editor.Launcher.Services;
using WaveEngine.Editor.Launcher.Validators;
using WaveEngine.Editor.Utils;
using WaveEngine.Project;

namespace WaveEngine.Editor.Launcher.ViewModels
{
    public class ProjectsViewModel : BindableBase, INavigationViewModel
    {
        public IEnumerable<RecentProjectViewModel> RecentProjects { get => this.recentProjects; set => this.SetProperty(ref this.recentProjects, value); }

        public bool EmptyRecentProjects { get => emptyRecentProjects; set => SetProperty(ref this.emptyRecentProjects, value); }

        public RelayCommand CreateProjectCommand { get; }
        public OpenProjectCommand OpenProjectCommand { get; }
        public StartProjectCommand StartProjectCommand { get; }
        public TogglePinProjectCommand TogglePinProjectCommand { get; }
        public ICommand CopyProjectPathCommand { get; }
        public ICommand RemoveProjectCommand { get; }
        public ICommand SettingsCommand { get; }

        private bool emptyRecentProjects;

        private IEnumerable<RecentProjectViewModel> recentProjects;

        private readonly RecentProjectsService recentProjectService;
        private readonly WaveVersionService versionService;
        private readonly ProjectsService projectsService;
        private readonly IAppService app;

        public ProjectsViewModel(
            RecentProjectsService recentProjectService,
            WaveVersionService versionService,
            ProjectsService projectsService,
            OpenProjectCommand openProjectCommand,
            StartProjectCommand startProjectCommand,
            TogglePinProjectCommand togglePinProjectCommand,
            IAppService app)
        {
            this.recentProjectService = recentProjectService;
            this.versionService = versionService;
            this.projectsService = projectsService;
            this.app = app;

            this.CreateProjectCommand = new RelayCommand(_ => this.app.NavigateToAsync<CreateProjectViewModel>().FireAndForget());

            this.OpenProjectCommand = openProjectCommand;
            this.StartProjectCommand = startProjectCommand;
            this.TogglePinProjectCommand = togglePinProjectCommand;

            this.CopyProjectPathCommand = new RelayCommand(p =>
            {
                // The pattern test already excludes null, so the null check adds nothing.
                if (p is RecentProject && p is not null)
                {
                    RecentProject project = (RecentProject)p;
                    // The copied path is the project folder built from Location plus Name.
                    this.app.SetFileInClipboard(Path.Combine(project.Location, project.Name));
                }
            });
            this.RemoveProjectCommand = new RelayCommand(p =>
            {
            });
            this.SettingsCommand = new RelayCommand(o =>
            {
            });
        }

        public Task InitializeAsync()
        {
            return Task.CompletedTask;
        }
    }
}
