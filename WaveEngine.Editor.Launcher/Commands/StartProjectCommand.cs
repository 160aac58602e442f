/*
 * Opens a project from its path: Execute ignores any parameter that is not a string and hands the
 * path to ExecuteAsync. ExecuteAsync records the project as recent, looks up the engine version it
 * needs, asks whether to install that version if it is missing, starts that version's editor and
 * then shuts the launcher down. The collaborating services come in through the constructor.
 * CanExecute always returns true.
 */
namespace WaveEngine.Editor.Launcher.Commands
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using WaveEngine.Editor.Launcher.Properties;
    using WaveEngine.Editor.Launcher.Services;
    using WaveEngine.Project;

    public partial class StartProjectCommand : ICommand
    {
        private readonly RecentProjectsService recentProjectsService;
        private readonly ProjectsService projectsService;
        /// <summary>
        /// Also asks OpenProjectCommand's file dialog.
        /// </summary>
        protected readonly ProjectStartService projectStartService;
        private readonly InstallVersionCommand installVersionCommand;
        private readonly IAppService appService;

        public StartProjectCommand(RecentProjectsService recentProjectsService, ProjectsService projectsService, ProjectStartService projectStartService, InstallVersionCommand installVersionCommand, IAppService appService)
        {
            this.recentProjectsService = recentProjectsService;
            this.projectsService = projectsService;
            this.projectStartService = projectStartService;
            this.installVersionCommand = installVersionCommand;
            this.appService = appService;
        }

        public event EventHandler? CanExecuteChanged;

        public virtual bool CanExecute(object? parameter)
        {
            return true;
        }

        /// <summary>
        /// Async void because ICommand.Execute returns void; ExecuteAsync reports its own failures,
        /// so none escapes here.
        /// </summary>
        public async virtual void Execute(object? parameter)
        {
            if (parameter is not string project)
            {
                return;
            }

            await this.ExecuteAsync(project);
        }

        /// <summary>
        /// Opens the project in the editor of its engine version, installing that version first
        /// when the user agrees; a failure is shown in a dialog.
        /// </summary>
        public async virtual Task ExecuteAsync(string project)
        {
            try
            {
                // The project is recorded before the version lookup, so this happens even when a
                // later step throws or the user declines the install.
                this.recentProjectsService.AddProject(project);

                // Only the version part of the returned tuple is used; its Installed flag decides
                // whether the install prompt appears.
                var (projectVersion, _) = await this.projectsService.GetProjectVersionInstalled(project);

                if (!projectVersion.Installed)
                {
                    var wantToDownload = this.appService.ShowDialogYesNo(
                            Resources.InstallWaveVersionDialogTitle,
                            Resources.PreparingWaveEditorToRunMessage);

                    if (!wantToDownload)
                    {
                        // Declining ends the command quietly: no editor is started and the
                        // launcher stays open.
                        return;
                    }

                    await this.installVersionCommand.ExecuteAsync(projectVersion);
                }

                // Reached either with an already installed version or after the install has
                // completed; if installing throws, the catch reports it and the editor is not
                // started.
                await this.projectStartService.StartProject(projectVersion.GetEditorPath(), project);

                // The launcher shuts down once the editor has started.
                App.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // If the file still exists, the exception message is the reason; otherwise the
                // reason is a formatted text naming the path, as for a recent entry whose file was
                // deleted.
                var reason = File.Exists(project) ? ex.Message : string.Format(Resources.OpenProject_CanNotOpenRecentText, project);
                // The detail prefers the inner exception's message. With no inner exception and an
                // existing file, ex.Message fills both placeholders.
                this.appService.ShowDialog(Resources.OpenProject_CanNotOpenTitle, string.Format(Resources.OpenProject_CanNotOpenText, reason, ex.InnerException?.Message ?? ex.Message));
            }
        }

        protected void FireCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
