using System;
using System.Linq;
using WaveEngine.Editor.Launcher.Models;
using WaveEngine.Editor.Launcher.Validators;
using WaveEngine.Editor.Utils;
using WaveEngine.Project;
using WaveEngine.Project.Models;

namespace WaveEngine.Editor.Launcher.ViewModels
{
    public class RecentProjectViewModel : BindableBase
    {
        public RecentProject RecentProject { get => project; set => SetProperty(ref this.project, value); }
        public WaveEngineVersion Version { get => version; set => SetProperty(ref this.version, value); }
        public WaveEngineVersion LastVersion { get => lastVersion; set => SetProperty(ref this.lastVersion, value); }
        public bool CanUpdate { get => canUpdate; set => SetProperty(ref this.canUpdate, value); }
        public RelayCommand UpdateProjectCommand { get; private set; }

        private RecentProject project;
        private WaveEngineVersion version;
        private WaveEngineVersion lastVersion;
        private bool canUpdate;
        private readonly WaveVersionService versionService;
        private readonly ProjectsService projectsService;

        public RecentProjectViewModel(WaveVersionService versionService, ProjectsService projectsService)
            : base()
        {
            this.versionService = versionService;
            this.projectsService = projectsService;

            this.UpdateProjectCommand = new RelayCommand(async _ =>
            {
            });
        }

        /// <summary>
        /// async void: the caller cannot await it, and the properties fill in one by one as each
        /// call completes.
        /// </summary>
        public async void Initialize(RecentProject recentProject)
        {
            this.RecentProject = recentProject;

            // A null result stops here, leaving Version, LastVersion and CanUpdate at their
            // defaults.
            var configVersion = await this.versionService.CheckProjectConfigurationAsync(recentProject.Location, recentProject.Version);

            // Not found or error
            if (configVersion == null)
            {
                return;
            }

            var installedVersions = await this.versionService.GetVersionsAsync();
            var installedVersion = installedVersions.FirstOrDefault(v => v.VersionText == configVersion.Version);

            if (installedVersion != null)
            {
                this.Version = installedVersion;
            }

            try
            {
                var lastVersion = await this.versionService.GetLastVersionAsync();
                // An installed copy of the latest version is preferred over the remote entry, so
                // the comparison below uses local data when it can. An exception here, for example
                // a null lastVersion, is swallowed.
                var localVersionIfExist = installedVersions.FirstOrDefault(v => v.VersionText == lastVersion.VersionText);

                if (localVersionIfExist != null)
                {
                    this.LastVersion = localVersionIfExist;
                }
                else
                {
                    this.LastVersion = lastVersion;
                }

                // When no installed version matches the project's version, Version stays null and
                // is compared as null.
                this.CanUpdate = VersionValidator.Compare(this.LastVersion, this.Version);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
