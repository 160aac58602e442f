namespace WaveEngine.Editor.Launcher.Commands
{
    using WaveEngine.Editor.Launcher.Services;
    using WaveEngine.Project;

    /// <summary>
    /// Asks for a project file, then starts it as StartProjectCommand does.
    /// </summary>
    public class OpenProjectCommand : StartProjectCommand
    {
        public OpenProjectCommand(RecentProjectsService recentProjectsService, ProjectsService projectsService, ProjectStartService projectStartService, InstallVersionCommand installVersionCommand, IAppService appService)
            : base(recentProjectsService, projectsService, projectStartService, installVersionCommand, appService)
        {
        }

        /// <summary>
        /// The parameter is not used; a cancelled file dialog starts nothing.
        /// </summary>
        public override void Execute(object? parameter)
        {
            base.Execute(this.projectStartService.OpenProjectDialog());
        }
    }
}
