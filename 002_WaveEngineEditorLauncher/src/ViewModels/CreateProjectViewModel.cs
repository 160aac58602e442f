using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WaveEngine.Editor.Launcher.Commands;
using WaveEngine.Editor.Launcher.Services;
using WaveEngine.Editor.Utils;
using WaveEngine.Project;
using WaveEngine.Project.Models;


namespace WaveEngine.Editor.Launcher.ViewModels
{
    /// <summary>
    /// Holds the create-project form state; IDataErrorInfo validation applies only to ProjectName.
    /// </summary>
    public class CreateProjectViewModel : BindableBase, IDataErrorInfo, INavigationViewModel
    {        
        public bool IsCreating { get; private set; }
        public bool IsCancelled { get; private set; }
        public string ProjectName { get => projectName; set => SetProperty(ref this.projectName, value); }
        public string ProjectLocation { get; set; }

        public List<WaveEngineVersion> Versions { get; set; }
        public WaveEngineVersion SelectedPackageVersion { get; set; }

        public List<ProjectTemplate> AvailablePlatforms { get; set; }
        public IList SelectedPlatforms { get; set; }

        public RelayCommand CreateCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        public RelayCommand SelectLocationCommand { get; private set; }

        /// <inheritdoc />
        public string Error { get; }

        /// <inheritdoc />
        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(this.ProjectName) && !IsValidProjectName(this.ProjectName))
                {
                    return "Please name your project";
                }

                // A name equal to launcherConfig.AppId is refused, even though the message speaks
                // of platform folders.
                if (columnName == nameof(this.ProjectName) && this.ProjectName == launcherConfig.AppId)
                {
                    return "A project name cannot be the same as the platform folder (Android, UWP, etc.).";
                }

                return null;
            }
        }

        private string projectName;
        private bool addGitIgnoreFile;

        private readonly ConverterService converterService;
        private readonly TemplatesService templatesService;
        private readonly WaveVersionService versionService;
        private readonly StartProjectCommand startProjectCommand;
        private readonly IAppService app;
        private readonly ILogger<CreateProjectViewModel> logger;
        private readonly LauncherConfiguration launcherConfig;

        public CreateProjectViewModel(
            ConverterService converterService,
            TemplatesService templatesService,
            WaveVersionService versionService,
            StartProjectCommand startProjectCommand,
            IAppService app,
            ILogger<CreateProjectViewModel> logger,
            LauncherConfiguration launcherConfig)
        {
            this.converterService = converterService;
            this.templatesService = templatesService;
            this.versionService = versionService;
            this.startProjectCommand = startProjectCommand;
            this.app = app;
            this.logger = logger;
            // RelayCommand takes an async lambda as an async void delegate; exceptions are caught
            // inside DownloadTemplatesAsync.
            this.CreateCommand = new RelayCommand(async o =>
            {
                await this.DownloadTemplatesAsync(o);
            });
            // Sets IsCancelled before navigating away; the navigation task is not awaited.
            this.CancelCommand = new RelayCommand(o =>
            {
                this.IsCancelled = true;
                this.app.NavigateToAsync<ProjectsViewModel>().FireAndForget();
            });
            this.SelectLocationCommand = new RelayCommand(_ => this.OnOpenDialogCommand());
            this.launcherConfig = launcherConfig;
        }

        public async Task InitializeAsync()
        {
            this.Versions = (await this.versionService.GetVersionsAsync()).ToList();

            // Falls back to the last listed version when GetLastVersionAsync does not match any
            // version in the list, and to null when the list is empty.
            var selectedVersion = Versions.LastOrDefault();

            if (this.Versions.Count() > 0)
            {
                var lastVersionStr = await this.versionService.GetLastVersionAsync();

                var lastVersion = Versions.FirstOrDefault(item => item.Version == lastVersionStr);

                if (lastVersion != null)
                {
                    selectedVersion = lastVersion;
                }
            }

            this.SelectedPackageVersion = selectedVersion;

            string userPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            this.AvailablePlatforms = this.templatesService.Profiles.SelectMany(x => x.Templates).ToList();

            var currentSelectedPlatforms = this.AvailablePlatforms.Where(x => x.IsHidden == false).ToList();

            // Equivalent to the non-hidden templates, in the same order as AvailablePlatforms.
            SelectedPlatforms = this.AvailablePlatforms.Where(x => currentSelectedPlatforms.Contains(x)).ToList();

            // A null stored folder falls back to the user's Desktop on the next line.
            this.ProjectLocation = app.GetLastOrDefaultProjectDirectory();

            this.ProjectLocation = this.ProjectLocation == null ? Path.Combine(userPath, "Desktop") : this.ProjectLocation;
        }

        public bool AddGitIgnoreFile { get => addGitIgnoreFile; set => SetProperty(ref this.addGitIgnoreFile, value); }

        public bool CanAddGitIgnoreFile => true;

        private bool IsValidProjectName(string projectName)
        {
            // Null, empty and whitespace-only names are all rejected.
            return projectName.IsNullOrWhitespace() == false;
        }

        private async void OnOpenDialogCommand()
        {
            var selectedFolder = app.SelectFolderDialog();

            if (selectedFolder != null)
            {
                this.ProjectLocation = selectedFolder;
                // ProjectLocation is an auto-property with no notification, so the view is told
                // about the change by hand.
                this.OnPropertyChanged(nameof(this.ProjectLocation));
            }
        }

        private async Task DownloadTemplatesAsync(object o)
        {
            this.IsCreating = true;

            try
            {
                // The command parameter must be the list of selected items; if it is null or not
                // an IList, the next line throws and the catch below logs it.
                IList currentSelectedPlatforms = o as IList;
                var selectedPlatforms = currentSelectedPlatforms.OfType<ProjectTemplate>().ToList();

                var result = await this.converterService.CreateProjectFromTemplates(
                    this.ProjectName,
                    this.ProjectLocation,
                    this.SelectedPackageVersion,
                    selectedPlatforms,
                    this.AddGitIgnoreFile);

                // Navigation to the projects list only happens on success; on failure the user
                // stays on the form.
                if (result)
                {
                    var launcherConfig = App.Current.ServiceProvider.GetRequiredService<LauncherConfiguration>();
                    launcherConfig.FirstRun = true;

                    await this.app.NavigateToAsync<ProjectsViewModel>();
                }

            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.LogError(ex, "Error while creating project");
                }
            }

            // Runs after both success and a caught failure, so IsCreating is always reset.
            // IsCreating has no change notification.
            this.IsCreating = false;
        }
    }
}
