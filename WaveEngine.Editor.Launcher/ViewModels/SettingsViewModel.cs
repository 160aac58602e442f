/*
 * Backs the launcher settings page: theme, launcher auto-update, package sources and installed
 * editor versions. Theme and auto-update write straight into LauncherSettings, which
 * LauncherConfiguration saves on each change. The source and version lists are loaded by
 * InitializeAsync. InitializeAsync runs again whenever either service raises its change event. A
 * new source URI counts as valid when WaveEngineSource.CreateFromUri accepts it, both for the
 * field's error text and for enabling the add command.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WaveEngine.Editor.Launcher.Commands;
using WaveEngine.Editor.Launcher.Services;
using WaveEngine.Editor.Utils;
using WaveEngine.Project;
using WaveEngine.Project.Models;

namespace WaveEngine.Editor.Launcher.ViewModels
{
    public class SettingsViewModel : BindableBase, IDataErrorInfo, INavigationViewModel
    {
        private string selectedTheme;
        private bool autoUpdate;
        private List<WaveEngineSource> sources;
        private List<WaveEngineVersion> versions;
        private string addSourceUri;
        private readonly WaveSourcesService sourcesService;
        private readonly WaveVersionService versionService;
        private readonly IAppService app;
        private readonly ILogger<SettingsViewModel> logger;
        private string launcherVersion;
        private LauncherConfiguration launcherConfig;

        public bool AutoUpdate
        {
            get => this.autoUpdate;
            set
            {
                // The setting is written only when SetProperty reports a change.
                if (this.SetProperty(ref this.autoUpdate, value))
                {
                    this.launcherConfig.Settings.AutoUpdateLauncher = this.autoUpdate;
                }
            }
        }

        public string SelectedTheme
        {
            get => this.selectedTheme;
            set
            {
                // A null or unrecognized name falls back to the first entry, Dark.
                if (!this.AvailableThemes.Contains(value))
                {
                    value = this.AvailableThemes.First();
                }

                if (this.SetProperty(ref this.selectedTheme, value))
                {
                    // The setting is stored before ApplyTheme runs.
                    this.launcherConfig.Settings.LauncherTheme = this.selectedTheme;
                    this.app.ApplyTheme();
                }
            }
        }

        /// <summary>
        /// A new array on each read; its order decides the fallback in SelectedTheme.
        /// </summary>
        public ICollection<string> AvailableThemes => new[]
        {
            "Dark",
            "Light"
        };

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
            set
            {
                if (this.SetProperty(ref this.addSourceUri, value))
                {
                    // CanExecute is re-evaluated on each edit of the text.
                    this.AddSourceCommand.OnCanExecuteChanged();
                }
            }
        }

        public ICommand BackCommand { get; }

        public RelayCommand<string> AddSourceCommand { get; }

        public ICommand RemoveSourceCommand { get; }

        public ICommand InstallCommand { get; }

        public ICommand UninstallCommand { get; }

        public ICommand CopyToClipboardCommand { get; }

        /// <summary>
        /// IDataErrorInfo: no object-level error, only the per-property messages below.
        /// </summary>
        public string Error => null;

        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(this.AddSourceUri))
                {
                    // Blank input shows no message, while CanAddSourceCommand still keeps the
                    // command disabled for empty text.
                    return string.IsNullOrWhiteSpace(this.AddSourceUri) ? string.Empty : this.AddSourceValidationMessage(this.AddSourceUri);
                }

                return string.Empty;
            }
        }

        public SettingsViewModel(WaveSourcesService sourcesService, WaveVersionService versionService, UpdaterService updaterService, InstallVersionCommand installCommand, IAppService app, ILogger<SettingsViewModel> logger, LauncherConfiguration launcherConfig)
        {
            this.sourcesService = sourcesService;
            this.versionService = versionService;
            this.versionService.InstalledVersionsChanged += this.VersionServiceInstalledVersionsChanged;
            this.sourcesService.SourcesChanged += this.SourcesServiceSourcesChanged;
            this.app = app;
            this.logger = logger;
            this.launcherConfig = launcherConfig;

            // These assignments run the setters' side effects: the stored theme is written back,
            // normalized, and ApplyTheme is called, because selectedTheme starts as null.
            this.AutoUpdate = this.launcherConfig.Settings.AutoUpdateLauncher;
            this.SelectedTheme = this.launcherConfig.Settings.LauncherTheme;
            this.LauncherVersion = updaterService.GetCurrentVersion().ToString();
            this.BackCommand = new RelayCommand(this.OnBackCommand);
            this.AddSourceCommand = new RelayCommand<string>(this.OnAddSourceCommand, this.CanAddSourceCommand);
            this.RemoveSourceCommand = new RelayCommand<WaveEngineSource>(this.OnRemoveSourceCommand);
            this.InstallCommand = installCommand;
            this.UninstallCommand = new RelayCommand<WaveEngineVersion>(this.OnUninstallCommand);
            this.CopyToClipboardCommand = new RelayCommand<string>(this.CopyToClipboard);
        }

        /// <summary>
        /// Valid means CreateFromUri does not throw; AddSourceValidationMessage shows that same
        /// exception's message.
        /// </summary>
        private bool CanAddSourceCommand(string uri)
        {
            if (!string.IsNullOrEmpty(uri))
            {
                try
                {
                    WaveEngineSource.CreateFromUri(uri);
                    return true;
                }
                catch
                {
                }
            }

            return false;
        }

        private string AddSourceValidationMessage(string uri)
        {
            try
            {
                WaveEngineSource.CreateFromUri(uri);
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private async void OnAddSourceCommand(string sourceUri)
        {
            try
            {
                await this.sourcesService.AddSource(sourceUri);
                // The field is cleared only after a successful add; on failure the text stays and
                // the error is logged, since async void gives it no caller.
                this.AddSourceUri = null;
            }
            catch (Exception ex)
            {
                this.logger.LogError($"Exception adding new source '{sourceUri}'. {ex}");
            }
        }

        private void OnRemoveSourceCommand(WaveEngineSource source)
        {
            this.sourcesService.RemoveSource(source);
        }

        private void OnUninstallCommand(WaveEngineVersion version)
        {
            // Refuses when no other listed version is installed. Example: 1.0 installed and 2.0
            // not installed, uninstalling 1.0 shows the dialog. A null Versions gives null, not
            // false, so the check passes.
            if (this.Versions?.Where(x => x.Version != version?.Version).Any(x => x.Installed) == false)
            {
                this.app.ShowDialog("Uninstall WaveEngine Editor version", "This version can not be uninstalled. At least one version must be installed.");
                return;
            }

            // Entries that are not installed are ignored; the lists change only through
            // InitializeAsync.
            if (version.Installed)
            {
                version.Uninstall();
            }
        }

        private void CopyToClipboard(string obj)
        {
            if (!string.IsNullOrEmpty(obj))
            {
                Clipboard.SetText(obj);
            }
        }

        private void OnBackCommand()
        {
            if (this.versionService != null)
            {
                // Detaching stops service events from reloading this page after it has been left.
                this.versionService.InstalledVersionsChanged -= this.VersionServiceInstalledVersionsChanged;
                this.sourcesService.SourcesChanged -= this.SourcesServiceSourcesChanged;
            }

            // The navigation task is not awaited.
            this.app.NavigateToAsync<ProjectsViewModel>(null);
        }

        /// <summary>
        /// Loads sources, then versions; each list is replaced whole, so bindings see one change
        /// per property.
        /// </summary>
        public async System.Threading.Tasks.Task InitializeAsync()
        {
            var sources = await this.sourcesService.GetSourcesAsync();
            this.Sources = sources.ToList();

            var versions = await this.versionService.GetAvailableVersions();
            this.Versions = versions.ToList();
        }

        private async void VersionServiceInstalledVersionsChanged(object sender, EventArgs e)
        {
            // Either service event reloads both lists.
            await this.InitializeAsync();
        }

        private async void SourcesServiceSourcesChanged(object sender, EventArgs e)
        {
            await this.InitializeAsync();
        }
    }
}
