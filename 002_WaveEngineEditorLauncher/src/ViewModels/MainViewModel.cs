using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WaveEngine.Editor.Launcher.Services;
using WaveEngine.Editor.Utils;
using WaveEngine.Project;
using WaveEngine.Project.Models;

namespace WaveEngine.Editor.Launcher.ViewModels
{
    public class MainViewModel : BindableBase
    {
        public Models.WaveRelease LauncherUpdateVersion => this.updaterService.LauncherUpdateVersion;

        public WaveEngineVersion LastVersion
        {
            get => lastVersion;
            set => SetProperty(ref this.lastVersion, value);
        }

        public bool CanUpdate
        {
            get => canUpdate;
            set => SetProperty(ref this.canUpdate, value);
        }

        /// <summary>
        /// The property and its backing field have opposite-sounding names, but both hold the same
        /// value: true means some version is installed.
        /// </summary>
        public bool AnyVersionInstalled
        {
            get => notAnyVersionInstalled;
            set => SetProperty(ref this.notAnyVersionInstalled, value);
        }

        public bool ErrorInstalling
        {
            get => errorInstalling;
            set => SetProperty(ref this.errorInstalling, value);
        }


        public ProjectsViewModel ProjectsViewModel
        {
            get => this.projectsViewModel;
            set => this.SetProperty(ref this.projectsViewModel, value);
        }

        public INavigationViewModel CurrentViewModel
        {
            get => this.currentViewModel;
            set => this.SetProperty(ref this.currentViewModel, value);
        }

        public RelayCommand RetryInstallCommand { get; }
        public ICommand InstallVersionCommand { get; }
        public RelayCommand InstallLauncherCommand { get; }

        private bool canUpdate;
        private bool notAnyVersionInstalled;
        private bool errorInstalling;
        private WaveEngineVersion lastVersion;
        private ProjectsViewModel projectsViewModel;
        private INavigationViewModel currentViewModel;
        private readonly UpdaterService updaterService;
        private readonly WaveSourcesService sourcesService;
        private readonly WaveVersionService versionService;
        private readonly Commands.InstallVersionCommand installLastVersionCommand;
        private readonly ILogger<MainViewModel> logger;

        public MainViewModel(
            ProjectsViewModel projectsViewModel,
            UpdaterService updaterService,
            WaveSourcesService sourcesService,
            WaveVersionService versionService,
            Commands.InstallVersionCommand installVersionCommand,
            ILogger<MainViewModel> logger)
        {
            ProjectsViewModel = projectsViewModel;
            this.updaterService = updaterService;
            this.sourcesService = sourcesService;
            this.versionService = versionService;
            this.logger = logger;
            this.installLastVersionCommand = installVersionCommand;

            // Subscribed for the lifetime of the view model and never removed.
            this.sourcesService.LastVersionUpdated += SourcesService_LastVersionUpdated;
            this.versionService.OnVersionAdded += VersionService_OnVersionAdded;

            RetryInstallCommand = new RelayCommand(_ =>
            {
                this.AnyVersionInstalled = false;
                this.ErrorInstalling = false;
                // InstallAsync runs on the thread pool and is not awaited, so its state changes
                // are made off the UI thread.
                var result = Task.Run(async () => await this.InstallAsync());
            });

            InstallVersionCommand = new RelayCommand(_ =>
            {
                this.installLastVersionCommand.Execute();
            });

            InstallLauncherCommand = new RelayCommand(_ =>
            {
                // UseShellExecute is required on .NET 5 to open a URL in the default browser. It
                // throws if no launcher update was found.
                Process.Start(new ProcessStartInfo(this.LauncherUpdateVersion.HtmlUrl) { UseShellExecute = true });
            });

            this.AnyVersionInstalled = false;
            this.ErrorInstalling = false;

            // Checks the launcher version and starts refreshing the latest-version source; the
            // refresh task is not awaited, which is why the CS4014 warning is suppressed around
            // it.
            this.updaterService.CheckLauncherNewVersion();

#pragma warning disable CS4014
            this.updaterService.UpdateLastVersionSourceAsync();
#pragma warning restore CS4014

            // StartNew with an async void method only starts the work; the returned task completes
            // at the method's first await, and any exception is not observed.
            Task.Factory.StartNew(ReloadInstalledVersionAync, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Current);
        }

        private void VersionService_OnVersionAdded(object sender, (WaveEngineVersion version, bool success) installResult)
        {
            if (installResult.success)
            {
                AnyVersionInstalled = true;
            }
        }

        private void SourcesService_LastVersionUpdated(object sender, WaveEngineVersion e)
        {
            LastVersion = e;
            CanUpdate = this.LastVersion != null;
        }

        private async void ReloadInstalledVersionAync()
        {
            var installedVersions = await this.versionService.GetVersionsAsync();

            AnyVersionInstalled = installedVersions.Any();
            // An empty installed list is also shown as an install error, which offers the retry
            // command.
            ErrorInstalling = AnyVersionInstalled == false;
        }

        private async Task InstallAsync()
        {
            try
            {
                // Any failure only logs and leaves AnyVersionInstalled false; ErrorInstalling is
                // not set again here.
                await versionService.SetLastVersionAsync();

                this.AnyVersionInstalled = true;
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.LogError(ex, "Install error");
                }
            }
        }
    }
}
