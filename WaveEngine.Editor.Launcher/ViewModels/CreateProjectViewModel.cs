/*
 * Drives the new-project form: the user picks an installed engine version, a name, a folder and a
 * set of platform templates, and the form then creates the project and opens it. Choosing a
 * version is the hub of the flow. The Versions setter selects the first version, and that
 * version's setter reloads its templates, keeps or defaults the platform selection, and re-raises
 * the properties whose validity depends on the version. Validation lives in the IDataErrorInfo
 * indexer, where an empty string means valid. CanCreate reuses that indexer, so every setter that
 * can change a rule's outcome refreshes the Create button. InitializeAsync, and each change to the
 * installed versions, start the cascade by filling Versions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NuGet.Versioning;
using WaveEngine.Editor.Launcher.Commands;
using WaveEngine.Editor.Launcher.Properties;
using WaveEngine.Editor.Launcher.Services;
using WaveEngine.Editor.Utils;
using WaveEngine.Project;
using WaveEngine.Project.Models;

namespace WaveEngine.Editor.Launcher.ViewModels
{
    public class CreateProjectViewModel : BindableBase, IDataErrorInfo, INavigationViewModel
    {
        /// <summary>
        /// Name of the add-on package that supplies the git ignore file; it is looked up in the
        /// selected version's templates folder and passed to project creation when the option is
        /// on.
        /// </summary>
        private const string GitPackageName = "GitFiles";

        private readonly ConverterService converterService;
        private readonly TemplatesService templatesService;
        private readonly WaveVersionService versionService;
        private readonly StartProjectCommand startProjectCommand;

        private LauncherConfiguration launcherConfig;
        private bool addGitIgnoreFile;
        private bool isCreating;
        private bool isCancelled;
        private string projectName;
        private string projectLocation;
        private IList<ProjectTemplate> selectedPlatforms;
        private List<WaveEngineVersion> versions;
        private WaveEngineVersion selectedPackageVersion;
        private List<ProjectTemplate> availablePlatforms;
        private readonly IAppService app;
        private readonly ILogger<CreateProjectViewModel> logger;
        /// <summary>
        /// Key shared by the last-directory lookup in the constructor and the folder picker in
        /// OnSelectLocation.
        /// </summary>
        private static readonly Guid CreateProjectFolderSelector = new Guid("ad48c066-7000-4976-a547-3eb48ec05303");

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
            this.launcherConfig = launcherConfig;
            // Each change reloads Versions through InitializeAsync, which restarts the version and
            // template cascade.
            this.versionService.InstalledVersionsChanged += this.VersionService_InstalledVersionsChanged;
            this.startProjectCommand = startProjectCommand;
            this.app = app;
            this.logger = logger;

            this.CreateCommand = new RelayCommand(this.OnCreate, this.CanCreate);
            this.CancelCommand = new RelayCommand(this.OnCancel, this.CanCancel);
            this.SelectLocationCommand = new RelayCommand(this.OnSelectLocation, this.CanSelectLocation);

            // Seeded from the saved launcher setting; the AddGitIgnoreFile setter writes later
            // changes back to it.
            this.AddGitIgnoreFile = this.launcherConfig.Settings.IncludeGitIgnore;
            this.ProjectName = "MyWaveProject";
            this.ProjectLocation = app.GetLastOrDefaultProjectDirectory(CreateProjectFolderSelector);
        }

        public bool IsCreating
        {
            get { return this.isCreating; }
            private set
            {
                // The busy and cancelled states gate all three commands, so each change must make
                // bound controls re-query CanExecute.
                if (this.SetProperty(ref this.isCreating, value))
                {
                    this.CreateCommand.OnCanExecuteChanged();
                    this.CancelCommand.OnCanExecuteChanged();
                    this.SelectLocationCommand.OnCanExecuteChanged();
                }
            }
        }

        public bool IsCancelled
        {
            get { return this.isCancelled; }
            private set
            {
                if (this.SetProperty(ref this.isCancelled, value))
                {
                    this.CreateCommand.OnCanExecuteChanged();
                    this.CancelCommand.OnCanExecuteChanged();
                    this.SelectLocationCommand.OnCanExecuteChanged();
                }
            }
        }

        public string ProjectName
        {
            get { return this.projectName; }
            set
            {
                if (this.SetProperty(ref this.projectName, value))
                {
                    // Update button state
                    this.CreateCommand.OnCanExecuteChanged();
                }
            }
        }

        public string ProjectLocation
        {
            get { return this.projectLocation; }
            set
            {
                if (this.SetProperty(ref this.projectLocation, value))
                {
                    // Update button state
                    this.CreateCommand.OnCanExecuteChanged();
                }
            }
        }

        public List<WaveEngineVersion> Versions
        {
            get
            {
                return this.versions;
            }

            set
            {
                if (this.SetProperty(ref this.versions, value))
                {
                    // Selecting the first version here runs the SelectedPackageVersion setter,
                    // which loads that version's templates; a null or empty list selects null,
                    // which clears AvailablePlatforms.
                    this.SelectedPackageVersion = this.Versions?.FirstOrDefault();

                    // Update button state    
                    this.CreateCommand.OnCanExecuteChanged();
                }
            }
        }

        public WaveEngineVersion SelectedPackageVersion
        {
            get
            {
                return this.selectedPackageVersion;
            }

            set
            {
                if (this.SetProperty(ref this.selectedPackageVersion, value))
                {
                    // These three depend on the version: the git ignore option needs the version's
                    // GitFiles package, and the name rule allows dots only from a certain version,
                    // so re-raising ProjectName makes the bound view validate the name again.
                    this.OnPropertyChanged(nameof(this.AddGitIgnoreFile));
                    this.OnPropertyChanged(nameof(this.CanAddGitIgnoreFile));
                    this.OnPropertyChanged(nameof(this.ProjectName));

                    // Update button state
                    this.CreateCommand.OnCanExecuteChanged();

                    if (this.SelectedPackageVersion != null)
                    {
                        // Captured before the templates are replaced so the old choice can be
                        // matched against the new version's templates; it is null while nothing
                        // has been selected yet.
                        var currentSelectedPlatforms = this.selectedPlatforms;
                        this.AvailablePlatforms = this.GetAvailableTemplates(this.SelectedPackageVersion);
                        if (currentSelectedPlatforms == null)
                        {
                            // If no template is required, FirstOrDefault yields null, and the
                            // OfType filter in the SelectedPlatforms setter drops it; that leaves
                            // an empty selection, which fails validation.
                            this.SelectedPlatforms = new List<ProjectTemplate>
                            {
                                // By default we set the required template as selected
                                this.AvailablePlatforms?.FirstOrDefault(x => x.IsRequired),
                            };
                        }
                        else
                        {
                            // Keeps only the platforms that exist in both versions; for example, a
                            // previous selection of two profiles, of which the new version offers
                            // one, leaves a one-item list.
                            this.SelectedPlatforms =
                                this.AvailablePlatforms?.Where(x => currentSelectedPlatforms.Any(y => y.IsSamePlatform(x))).ToList();
                        }
                    }
                    else
                    {
                        this.AvailablePlatforms = null;
                    }
                }
            }
        }

        public List<ProjectTemplate> AvailablePlatforms
        {
            get
            {
                return this.availablePlatforms;
            }

            set
            {
                if (this.SetProperty(ref this.availablePlatforms, value))
                {
                    this.CreateCommand.OnCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Exposed as a non-generic IList so a multi-select control can bind to it; the setter
        /// keeps only ProjectTemplate items and copies them into a new List.
        /// </summary>
        public IList SelectedPlatforms
        {
            get
            {
                return (IList)this.selectedPlatforms;
            }

            set
            {
                if (this.SetProperty(ref this.selectedPlatforms, value?.OfType<ProjectTemplate>().ToList()))
                {
                    this.CreateCommand.OnCanExecuteChanged();
                }
            }
        }

        public RelayCommand CreateCommand { get; }

        public RelayCommand CancelCommand { get; }

        public RelayCommand SelectLocationCommand { get; }

        /// <summary>
        /// No object-level error is reported; all validation is per property in the indexer below.
        /// </summary>
        public string Error => null;

        /// <summary>
        /// Returns an empty string when the named property is valid and a localized message
        /// otherwise; CanCreate treats only a zero-length result as passing, and property names not
        /// listed here always pass.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(this.ProjectName):
                        if (!string.IsNullOrWhiteSpace(this.ProjectName))
                        {
                            // Exactly one regex applies: ProjectNameValidationRegex when the
                            // version supports dotted names, otherwise the stricter pre-point one.
                            // For example, "My.Game" passes the first but fails the second, and
                            // "A.B" fails both because each segment needs at least two characters.
                            if ((!this.SupportPointInProjectName() || this.ProjectNameValidationRegex.IsMatch(this.ProjectName)) &&
                                (this.SupportPointInProjectName() || this.ProjectNameValidationRegexPrePointSupport.IsMatch(this.ProjectName)))
                            {
                                // Even a name that matches the regex is rejected if it contains a
                                // character that is not allowed in file names, because the name
                                // becomes the project folder.
                                if (this.ProjectName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                                {
                                    return string.Empty;
                                }
                            }
                        }

                        // Reached for blank names, regex failures and forbidden characters alike,
                        // so all three show the same message.
                        return Resources.CreateProject_ValidationName;

                    case nameof(this.ProjectLocation):
                        if (!string.IsNullOrWhiteSpace(this.ProjectLocation))
                        {
                            // First rejects characters that are invalid anywhere in a path, then
                            // checks each segment as a file name. Splitting "C:\Projects\Game"
                            // gives "C:", "Projects" and "Game"; skipping the first segment keeps
                            // the drive's colon, which Windows rejects in file names, from failing
                            // the check.
                            if (this.ProjectLocation.IndexOfAny(Path.GetInvalidPathChars()) < 0)
                            {
                                // Temportary omit the C: drive in path checks due to the missformat bug
                                bool anyInvalidCharInPath = this.ProjectLocation.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Skip(1).Any(x => x.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0);
                                if (!anyInvalidCharInPath)
                                {
                                    return string.Empty;
                                }
                            }
                        }

                        return Resources.CreateProject_ValidationLocation;

                    case nameof(this.SelectedPlatforms):
                        // A null selection compares as null rather than false, so it passes; a
                        // non-null list with no required template, including an empty list, fails.
                        if (this.selectedPlatforms?.Any(x => x.IsRequired) == false)
                        {
                            return Resources.CreateProject_ValidationPlatforms;
                        }

                        return string.Empty;
                }

                return string.Empty;
            }
        }

        public bool AddGitIgnoreFile
        {
            get
            {
                // Reports false whenever the selected version lacks the git package, even if the
                // stored preference is true, so OnCreate requests the package only when this check
                // passes.
                return this.CanAddGitIgnoreFile && this.addGitIgnoreFile;
            }

            set
            {
                if (this.SetProperty(ref this.addGitIgnoreFile, value))
                {
                    // Writes through to the shared launcher settings on every change.
                    this.launcherConfig.Settings.IncludeGitIgnore = this.addGitIgnoreFile;
                }
            }
        }

        /// <summary>
        /// With no version selected, the folder argument is null.
        /// </summary>
        public bool CanAddGitIgnoreFile => this.converterService.ExistsProjectPackage(GitPackageName, this.SelectedPackageVersion?.GetTemplatesFolder());

        /// <summary>
        /// Dotted, namespace-style rule: each dot-separated segment may start with '@', then needs
        /// a letter or underscore followed by at least one word character, as in "My.Game" or
        /// "_Core.Tools".
        /// </summary>
        private Regex ProjectNameValidationRegex { get; } = new Regex(@"^(@?[a-z_A-Z]\w+(?:\.@?[a-z_A-Z]\w+)*)$", RegexOptions.Compiled);

        /// <summary>
        /// Older rule with no dots: a letter first and at least two characters, so "Game1" passes
        /// while "_Game" and "G" fail.
        /// </summary>
        private Regex ProjectNameValidationRegexPrePointSupport { get; } = new Regex(@"^[a-zA-Z]+\w+$", RegexOptions.Compiled);

        private bool CanCreate()
        {
            // Needs an idle form, loaded versions and templates, and an empty string from all
            // three validation checks.
            return !this.IsCreating &&
                !this.IsCancelled &&
                this.Versions != null &&
                this.AvailablePlatforms != null &&
                this["ProjectName"].Length == 0 &&
                this["ProjectLocation"].Length == 0 &&
                this["SelectedPlatforms"].Length == 0;
        }

        /// <summary>
        /// Async void command handler. IsCreating disables all three commands for the whole run,
        /// and the finally block re-enables them, including when the user declines the overwrite
        /// prompt.
        /// </summary>
        private async void OnCreate()
        {
            this.IsCreating = true;

            try
            {
                // Get the path where the project is going to be created.
                var projectPath = Path.Combine(this.ProjectLocation, this.ProjectName);

                // Check if the target path exists
                if (Directory.Exists(projectPath))
                {
                    if (!this.app.ShowDialogYesNo(
                        Resources.CreateProject_TargeFolderExistsTitle,
                        string.Format(Resources.CreateProject_TargeFolderExistsMessage, projectPath)))
                    {
                        return;
                    }

                    // The existing folder and all its contents are deleted only after the user
                    // confirms, so creation starts from an empty target.
                    Directory.Delete(projectPath, recursive: true);
                }

                // Each selected template contributes its profile; the add-on array always has one
                // entry, which is null when the git ignore option is off.
                var profiles = this.selectedPlatforms.Select(x => x.Profile).ToList();
                var version = this.SelectedPackageVersion.Version;
                var customTemplatesFolder = this.SelectedPackageVersion.GetTemplatesFolder();
                var addonPackage = this.AddGitIgnoreFile ? GitPackageName : null;

                // Replace '/' characters with '\' in the created project file path
                var fileName = this.converterService.CreateProject(this.ProjectLocation, this.ProjectName, version, profiles, customTemplatesFolder, new[] { addonPackage })?.Replace('/', '\\');

                // The returned project file path is opened at once; errors from creation or
                // opening land in the catch below, which logs them and shows a generic dialog.
                await this.startProjectCommand.ExecuteAsync(fileName);
            }
            catch (Exception error)
            {
                this.logger.LogError($"Error creating project. {error}");

                this.app.ShowDialog(Resources.CreateProject_CreateErrorTitle, Resources.CreateProject_CreateErrorMessage);
            }
            finally
            {
                this.IsCreating = false;
            }
        }

        private bool CanCancel()
        {
            // Same gate as CanSelectLocation: both are off while a project is being created or
            // after cancellation.
            return !this.IsCreating && !this.IsCancelled;
        }

        private void OnCancel()
        {
            // Navigation back to the project list is started without being awaited.
            _ = this.app.NavigateToAsync<ProjectsViewModel>();
        }

        private void OnSelectLocation()
        {
            var selectedLocation = this.app.SelectFolderDialog(CreateProjectFolderSelector);
            // Null means the dialog was dismissed, so the current location is kept.
            if (selectedLocation != null)
            {
                this.ProjectLocation = selectedLocation;
            }
        }

        private bool CanSelectLocation()
        {
            return !this.IsCreating && !this.IsCancelled;
        }

        public async Task InitializeAsync()
        {
            // Only installed versions are offered; assigning Versions selects the first one and
            // loads its templates.
            var availableVersions = await this.versionService.GetAvailableVersions();
            this.Versions = availableVersions.Where(x => x.Installed).ToList();
        }

        /// <summary>
        /// Async void because it is an event handler; each change fetches the versions again, which
        /// can reset the selection to the first version.
        /// </summary>
        private async void VersionService_InstalledVersionsChanged(object sender, EventArgs e)
        {
            await this.InitializeAsync();
        }

        private bool SupportPointInProjectName()
        {
            // A missing or unparsable version counts as having no dot support; otherwise the
            // version is compared with a fixed threshold using NuGet version ordering.
            if (NuGetVersion.TryParse(this.SelectedPackageVersion?.Version, out var nVersion))
            {
                if (nVersion >= NuGetVersion.Parse("3.2.0.8196"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the templates for the version and marks the ones whose profile the converter does
        /// not find as disabled, keeping them in the list rather than removing them.
        /// </summary>
        private List<ProjectTemplate> GetAvailableTemplates(WaveEngineVersion selectedPackageVersion)
        {
            try
            {
                var templates = this.templatesService.GetTemplates(this.SelectedPackageVersion.GetTemplatesFolder());

                // Disable templates for that are not available in the selected version
                foreach (var template in templates)
                {
                    if (!this.converterService.ExistsProfile(template.Profile, selectedPackageVersion.GetTemplatesFolder()))
                    {
                        template.IsEnabled = false;
                    }
                }

                return templates;
            }
            catch
            {
                // Any failure shows a dialog, navigates back to the project list and returns an
                // empty list. That leaves AvailablePlatforms non-null, so the resulting empty
                // selection fails validation.
                this.app.ShowDialog("Version templates", $"The templates for the version {selectedPackageVersion.Version} can not be loaded.\n\nPlease, check you are using a compatible WaveEngine Launcher version.");
                this.OnCancel();

                return new List<ProjectTemplate>();
            }
        }
    }
}
