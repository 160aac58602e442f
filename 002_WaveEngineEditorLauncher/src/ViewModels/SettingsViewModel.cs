using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Input;
using WaveEngine.Editor.Launcher.Commands;
using WaveEngine.Editor.Launcher.Services;
using WaveEngine.Editor.Utils;
using WaveEngine.Project;
using WaveEngine.Project.Models;

namespace WaveEngine.Editor.Launcher.ViewModels
{
    /// <summary>
    /// View model for the settings page: theme, launcher auto-update, download sources and editor
    /// versions. Validation goes through the indexer, and Error is always null.
    /// </summary>
    public class SettingsViewModel : BindableBase, IDataErrorInfo, INavigationViewModel
    {
        private bool autoUpdate;
        private string selectedTheme;
        private string launcherVersion;
        private List<WaveEngineSource> sources;
        private List<WaveEngineVersion> versions;
        private string addSourceUri;
        private readonly WaveVersionService versionService;
        private readonly UpdaterService updaterService;
        private readonly WaveSourcesService sourcesService;
        private readonly InstallVersionCommand installCommand;
        private readonly IAppService app;
        private readonly ILogger<SettingsViewModel> logger;
        private readonly LauncherConfiguration launcherConfig;

        public bool AutoUpdate
        {
            get => this.autoUpdate;
            set
            {
                this.SetProperty(ref this.autoUpdate, value);
                // Each setter writes through to the launcher settings at once, so the
                // constructor's own assignments also write the loaded values back.
                this.launcherConfig.Settings.AutoUpdateLauncher = value;
            }
        }

        public string SelectedTheme
        {
            get => this.selectedTheme;
            set
            {
                this.SetProperty(ref this.selectedTheme, value);
                // The theme is applied before it is stored, so the switch is visible even when
                // persisting does nothing else.
                this.app.ApplyTheme(value);
                this.launcherConfig.Settings.LauncherTheme = value;
            }
        }

        public ICollection<string> AvailableThemes => Enum.GetNames(typeof(LauncherTheme));

        public string LauncherVersion
        {
            get => this.launcherVersion;
            set => this.SetProperty(ref this.launcherVersion, value);
        }

        public List<WaveEngineSource> Sources
        {
            get => this.sources;
            set => this.SetProperty(ref this.sources, value);
        }

        public List<WaveEngineVersion> Versions
        {
            get => this.versions;
            set => this.SetProperty(ref this.versions, value);
        }

        public string AddSourceUri
        {
            get => this.addSourceUri;
            set => this.SetProperty(ref this.addSourceUri, value);
        }

        public ICommand BackCommand { get; }

        public RelayCommand<string> AddSourceCommand { get; }

        public ICommand RemoveSourceCommand { get; }

        public ICommand InstallCommand { get; }

        public ICommand UninstallCommand { get; }

        public ICommand CopyToClipboardCommand { get; }

        public string Error
        {
            get => null;
        }

        public string this[string columnName]
        {
            get
            {
                return this.OnValidate(columnName);
            }
        }

        public SettingsViewModel(
            WaveSourcesService sourcesService,
            WaveVersionService versionService,
            UpdaterService updaterService,
            InstallVersionCommand installCommand,
            IAppService app,
            ILogger<SettingsViewModel> logger,
            LauncherConfiguration launcherConfig)
        {
            // Dependencies
            this.versionService = versionService;
            this.sourcesService = sourcesService;
            this.updaterService = updaterService;
            this.installCommand = installCommand;
            this.app = app;
            this.logger = logger;
            this.launcherConfig = launcherConfig;

            // The version service gets the same install command that InstallCommand forwards to.
            this.versionService.SetInstallCommand(this.installCommand);

            // properties
            this.AutoUpdate = launcherConfig.Settings.AutoUpdateLauncher;
            this.SelectedTheme = launcherConfig.Settings.LauncherTheme;
            // The backing fields are set directly so no change notification fires before the view
            // binds; InitializeAsync fills the lists later.
            this.sources = new List<WaveEngineSource>();
            this.versions = new List<WaveEngineVersion>();
            this.LauncherVersion = this.updaterService.GetCurrentVersion().ToString();

            // Commands
            this.BackCommand = new RelayCommand(() => this.app.GotoPage(AppPages.Home));
            this.AddSourceCommand = new RelayCommand<string>(sourceUri =>
            {
                if (sourceUri != null)
                {
                    this.AddSource(sourceUri);
                }
            });

            this.RemoveSourceCommand = new RelayCommand<WaveEngineSource>(selectedSource =>
            {
                if (selectedSource != null)
                {
                    this.sourcesService.RemoveSource(selectedSource);
                    this.UpdateSources();
                }
            });

            this.InstallCommand = new RelayCommand<WaveEngineVersion>(selectedVersion =>
            {
                if (selectedVersion != null)
                {
                    this.logger.LogDebug($"Install version {selectedVersion.Version} clicked.");
                    this.installCommand.Execute(selectedVersion);
                }
            });

            this.UninstallCommand = new RelayCommand<string>(selectedVersion =>
            {
                if (selectedVersion != null)
                {
                    this.Uninstall(selectedVersion);
                }
            });

            this.CopyToClipboardCommand = new RelayCommand<string>(selectedVersion =>
            {
                if (selectedVersion != null)
                {
                    this.CopyToClipboard(selectedVersion);
                }
            });
        }

        public async Task InitializeAsync()
        {
            this.LauncherVersion = this.updaterService.GetCurrentVersion().ToString();
            // Sources are loaded before versions, since the versions listed may depend on which
            // sources are known.
            this.Sources = (await this.sourcesService.GetSourcesAsync()).ToList();
            this.Versions = (await this.versionService.GetVersionsAsync()).ToList();
        }

        private async void AddSource(string sourceUri)
        {
            // Duplicate check is an exact, case-sensitive match on Url against the list currently
            // shown.
            if (!this.sources.Any(x => x.Url.Equals(sourceUri)))
            {
                var result = await this.sourcesService.AddSourceAsync(sourceUri);
                // A null result means the service rejected the source, so neither list is
                // refreshed.
                if (result != null)
                {
                    this.UpdateSources();
                    this.UpdateVersions();
                }
            }
        }

        /// <summary>
        /// Fire-and-forget: the result is discarded, so any exception thrown while refreshing is
        /// never observed here.
        /// </summary>
        private void UpdateVersions() => _ = Task.Run(async () =>
         {
             this.Versions = (await this.versionService.GetVersionsAsync()).ToList();
         });

        private void UpdateSources() => _ = Task.Run(async () =>
        {
            this.Sources = (await this.sourcesService.GetSourcesAsync()).ToList();
        });

        private async void Uninstall(string version)
        {
            // Looks the version up by its version string; if none matches, null is passed to the
            // uninstall service.
            var selectedVersion = this.versions.FirstOrDefault(x => x.Version.Equals(version));
            await this.versionService.UninstallVersionAsync(selectedVersion);
            this.UpdateVersions();
        }

        /// <summary>
        /// async void: exceptions from the clipboard call are not caught here.
        /// </summary>
        private async void CopyToClipboard(string version)
        {
            await SimpleClipboard.SetTextAsync(version);
        }
    }
}
