/*
 * Flips the pinned flag of a recent-projects entry found by its path. A non-string parameter, a
 * path whose file does not exist, or a path missing from the current recent list leaves everything
 * unchanged.
 */
namespace WaveEngine.Editor.Launcher.Commands
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using WaveEngine.Editor.Launcher.Services;

    /// <summary>
    /// Pins a recent project, or unpins it if it is pinned.
    /// </summary>
    public class TogglePinProjectCommand : ICommand
    {
        private readonly RecentProjectsService recentProjectsService;

        public TogglePinProjectCommand(RecentProjectsService recentProjectsService)
        {
            this.recentProjectsService = recentProjectsService;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter)
        {
            return true;
        }

        public void Execute(object? parameter)
        {
            if (parameter is not string projectPath)
            {
                return;
            }

            if (!File.Exists(projectPath))
            {
                return;
            }

            // Paths are matched by exact string equality, so a path that differs only in letter
            // case or separators finds no entry.
            var recentProject = this.recentProjectsService.GetCurrentRecentProjects().FirstOrDefault(x => x.Path == projectPath);
            if (recentProject != null)
            {
                // The new value is the negation of the current one, so a pinned entry becomes
                // unpinned and an unpinned one becomes pinned.
                this.recentProjectsService.SetProjectAsPinned(projectPath, !recentProject.IsPinned);
            }
        }

        protected void FireCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
