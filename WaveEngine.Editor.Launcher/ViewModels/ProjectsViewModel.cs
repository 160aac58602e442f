/*
 * Backs the start page's list of recent projects. It turns the entries from RecentProjectsService
 * into RecentProjectViewModel items, pinned ones first, and rebuilds the whole list whenever the
 * service reports a change or the set of installed versions changes. Opening, starting and pinning
 * use injected commands. Removing a project, copying its path and moving to the create or settings
 * pages are handled here through the app service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using WaveEngine.Editor.Launcher.Commands;
using WaveEngine.Editor.Launcher.Models;
using WaveEngine.Editor.Launcher.Services;
using WaveEngine.Editor.Utils;
using WaveEngine.Project;

namespace WaveEngine.Editor.Launcher.ViewModels
{
    public class ProjectsViewModel : BindableBase, INavigationViewModel
    {
        private readonly RecentProjectsService recentProjectService;
        private readonly WaveVersionService versionService;
        private readonly ProjectsService projectsService;
        private readonly IAppService app;
        private bool emptyRecentProjects;
        private System.Collections.Generic.IEnumerable<RecentProjectViewModel> recentProjects;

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
            // Each change rebuilds every item, since each item is given the version service when
            // it is created.
            this.versionService.InstalledVersionsChanged += this.VersionService_InstalledVersionsChanged;
            this.projectsService = projectsService;
            this.recentProjectService.RecentProjectsChanged += this.RecentProjectsChanged;
            this.OpenProjectCommand = openProjectCommand;
            this.StartProjectCommand = startProjectCommand;
            this.TogglePinProjectCommand = togglePinProjectCommand;
            this.app = app;
            this.RemoveProjectCommand = new RelayCommand<RecentProject>(this.RemoveProject);
            this.CopyProjectPathCommand = new RelayCommand<RecentProject>(this.CopyProjectPath);
            this.SettingsCommand = new RelayCommand(this.OnSettingsCommand);
            this.CreateProjectCommand = new RelayCommand(this.OnCreateProjectCommand);

            // Built once here so the list exists right after construction; InitializeAsync does no
            // loading.
            this.UpdateRecentProjects();
        }

        public System.Collections.Generic.IEnumerable<RecentProjectViewModel> RecentProjects
        {
            get
            {
                return this.recentProjects;
            }

            set
            {
                this.SetProperty(ref this.recentProjects, value);
            }
        }

        public bool EmptyRecentProjects
        {
            get
            {
                return this.emptyRecentProjects;
            }

            set
            {
                this.SetProperty(ref this.emptyRecentProjects, value);
            }
        }

        public RelayCommand CreateProjectCommand { get; }

        public OpenProjectCommand OpenProjectCommand { get; }

        public StartProjectCommand StartProjectCommand { get; }

        public TogglePinProjectCommand TogglePinProjectCommand { get; }

        public ICommand CopyProjectPathCommand { get; }

        public ICommand RemoveProjectCommand { get; }

        public ICommand SettingsCommand { get; }

        /// <summary>
        /// Pinned projects sort before unpinned ones, then the most recently accessed come first;
        /// for example, a pinned project opened last month comes before an unpinned one opened
        /// today. ToList runs the projection once, so each rebuild creates the item view models a
        /// single time and Count does not enumerate again.
        /// </summary>
        private void UpdateRecentProjects()
        {
            // Get the Recent Projects 
            var currentRecentProject = this.recentProjectService.GetCurrentRecentProjects()
                                        .OrderByDescending(x => x.IsPinned)
                                        .ThenByDescending(x => x.LastAccess)
                                        .Select(x =>
            {
                // Each entry gets a new view model initialized from its RecentProject record.
                var recentProjectViewModel = new RecentProjectViewModel(this.versionService, this.projectsService);
                recentProjectViewModel.Initialize(x);
                return recentProjectViewModel;
            }).ToList();

            this.RecentProjects = currentRecentProject;
            // The empty-state flag comes from the same snapshot the list uses, so the two always
            // agree.
            this.EmptyRecentProjects = currentRecentProject.Count == 0;
        }

        private void VersionService_InstalledVersionsChanged(object sender, EventArgs e)
        {
            this.UpdateRecentProjects();
        }

        private async void OnCreateProjectCommand()
        {
            // Awaited here, whereas the settings navigation below is started without awaiting;
            // both go through the app service.
            await this.app.NavigateToAsync<CreateProjectViewModel>();
        }

        private void OnSettingsCommand()
        {
            _ = this.app.NavigateToAsync<SettingsViewModel>();
        }

        /// <summary>
        /// Removes a project from the list of recently opened ones.
        /// </summary>
        private void RemoveProject(RecentProject project)
        {
            // Removes the project by path only; the list shown here changes when the service
            // raises RecentProjectsChanged, not in this method.
            this.recentProjectService.RemoveProject(project.Path);
        }

        private void CopyProjectPath(RecentProject project)
        {
            // The path is passed to the app service to put on the clipboard.
            this.app.SetFileInClipboard(project.Path);
        }

        /// <summary>
        /// The event's list argument is ignored; the list is read from the service again and
        /// re-sorted.
        /// </summary>
        private void RecentProjectsChanged(object sender, System.Collections.Generic.List<Editor.Launcher.Models.RecentProject> recentProjects)
        {
            this.UpdateRecentProjects();
        }

        public Task InitializeAsync()
        {
            // Nothing needs loading, so a completed task is returned; the list was already built
            // in the constructor.
            return Task.FromResult(true);
        }
    }
}
