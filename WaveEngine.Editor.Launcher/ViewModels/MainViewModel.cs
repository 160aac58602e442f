/*
 * Holds the launcher's top-level state: which view is shown (starting with the project list),
 * whether a launcher update is offered, and which engine version is newest and whether it still
 * needs installing. Events from the updater, the version service and the sources service keep this
 * state current, and the last two both rerun FindLastVersion. When no version is installed,
 * FindLastVersion installs one automatically, and a failure there enables the retry command.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using WaveEngine.Editor.Launcher.Commands;
using WaveEngine.Editor.Launcher.Models;
using WaveEngine.Editor.Launcher.Properties;
using WaveEngine.Editor.Launcher.Services;
using WaveEngine.Editor.Utils;
using WaveEngine.Project;
using WaveEngine.Project.Models;

namespace WaveEngine.Editor.Launcher.ViewModels
{
    public class MainViewModel : BindableBase
    {
        private ProjectsViewModel projectsViewModel;
        private INavigationViewModel currentViewModel;
        private readonly UpdaterService updaterService;
        private readonly WaveSourcesService sourcesService;
        private readonly WaveVersionService versionService;
        private readonly ILogger<MainViewModel> logger;
        private WaveEngineVersion lastVersion;
        private bool canUpdate;
        private bool anyVersionInstalled;
        private bool errorInstalling;
        private WaveRelease launcherUpdateVersion;

        public MainViewModel(ProjectsViewModel projectsViewModel, UpdaterService updaterService, WaveSourcesService sourcesService, WaveVersionService versionService, InstallVersionCommand installVersionCommand, ILogger<MainViewModel> logger)
        {
            this.ProjectsViewModel = projectsViewModel;
            this.updaterService = updaterService;
            this.sourcesService = sourcesService;
            this.updaterService.LauncherUpdateAvailableVersionChanged += this.UpdaterService_LauncherUpdateAvailableVersionChanged;
            this.versionService = versionService;
            this.versionService.InstalledVersionsChanged += this.VersionService_InstalledVersionsChanged;
            this.sourcesService.SourcesChanged += this.SourcesService_SourcesChanged;
            this.InstallVersionCommand = installVersionCommand;
            this.logger = logger;
            // The project list is the first view shown.
            this.CurrentViewModel = this.ProjectsViewModel;
            this.InstallLauncherCommand = new RelayCommand(this.InstallLauncherUpdate);
            this.RetryInstallCommand = new RelayCommand(this.OnRetryInstallCommand, this.CanRetryInstallCommand);

            // Runs at once so the version flags are set before any service event fires.
            this.FindLastVersion();
        }

        public WaveRelease LauncherUpdateVersion
        {
            get
            {
                return this.launcherUpdateVersion;
            }

            private set
            {
                this.SetProperty(ref this.launcherUpdateVersion, value);
            }
        }

        public WaveEngineVersion LastVersion
        {
            get
            {
                return this.lastVersion;
            }

            set
            {
                this.SetProperty(ref this.lastVersion, value);
            }
        }

        public bool CanUpdate
        {
            get
            {
                return this.canUpdate;
            }

            set
            {
                this.SetProperty(ref this.canUpdate, value);
            }
        }

        public bool AnyVersionInstalled
        {
            get
            {
                return this.anyVersionInstalled;
            }

            set
            {
                this.SetProperty(ref this.anyVersionInstalled, value);
            }
        }

        public bool ErrorInstalling
        {
            get
            {
                return this.errorInstalling;
            }

            set
            {
                if (this.SetProperty(ref this.errorInstalling, value))
                {
                    // Retry can run only while an install error is recorded, so each change
                    // refreshes its enabled state.
                    this.RetryInstallCommand.OnCanExecuteChanged();
                }
            }
        }

        public ProjectsViewModel ProjectsViewModel
        {
            get
            {
                return this.projectsViewModel;
            }

            set
            {
                this.SetProperty(ref this.projectsViewModel, value);
            }
        }

        public INavigationViewModel CurrentViewModel
        {
            get
            {
                return this.currentViewModel;
            }

            set
            {
                this.SetProperty(ref this.currentViewModel, value);
            }
        }

        public RelayCommand RetryInstallCommand { get; }

        public ICommand InstallVersionCommand { get; }

        public RelayCommand InstallLauncherCommand { get; }

        /// <summary>
        /// Copies the service's current value so that bindings see the change.
        /// </summary>
        private void UpdaterService_LauncherUpdateAvailableVersionChanged(object sender, EventArgs e)
        {
            this.LauncherUpdateVersion = this.updaterService.LauncherUpdateAvailableVersion;
        }

        /// <summary>
        /// Installing or removing a version, or changing the package sources, can change both
        /// flags, so both events recompute them.
        /// </summary>
        private void VersionService_InstalledVersionsChanged(object sender, EventArgs e)
        {
            this.FindLastVersion();
        }

        private void SourcesService_SourcesChanged(object sender, EventArgs e)
        {
            this.FindLastVersion();
        }

        /// <summary>
        /// Async void, so callers never wait for it, and fetch errors are logged here rather than
        /// thrown. The first entry the service returns becomes LastVersion, and CanUpdate is true
        /// when that entry is not installed; an empty list makes First throw, and that is logged
        /// too.
        /// </summary>
        private async void FindLastVersion()
        {
            this.AnyVersionInstalled = this.versionService.IsAnyVersionInstalled();
            if (!this.AnyVersionInstalled)
            {
                // The install runs without being awaited, so this method returns before the
                // install ends.
                this.InstallFirstTime();
            }
            else
            {
                try
                {
                    var availableVersions = await this.versionService.GetAvailableVersions();

                    this.LastVersion = availableVersions.First();
                    this.CanUpdate = !this.LastVersion.Installed;
                }
                catch (Exception e)
                {
                    this.logger.LogError(e, "Exception trying to find the last version.");
                }
            }
        }

        private async void InstallFirstTime()
        {
            try
            {
                // Cleared first so the retry command is disabled while the attempt runs.
                this.ErrorInstalling = false;
                var availableVersions = await this.versionService.GetAvailableVersions();
                // Installs the first available version; the Progress instance has no handler
                // attached, so its reports go nowhere.
                await availableVersions.First().Install(new Progress<InstallReport>());
            }
            catch (Exception e)
            {
                this.logger.LogError(e, "Exception trying to install the latest version for the first time.");
                // Enables RetryInstallCommand, which calls this method again.
                this.ErrorInstalling = true;
            }
        }

        private bool CanRetryInstallCommand()
        {
            return this.ErrorInstalling;
        }

        private void OnRetryInstallCommand()
        {
            this.InstallFirstTime();
        }

        private void InstallLauncherUpdate()
        {
            // The update itself is handled entirely by the updater service.
            this.updaterService.InstallUpdate();
        }
    }
}
