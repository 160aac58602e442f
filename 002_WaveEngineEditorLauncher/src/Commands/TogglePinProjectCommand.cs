namespace WaveEngine.Editor.Launcher.Commands
{
    using System;
    using System.IO;
    using System.Windows.Input;
    using Microsoft.Extensions.DependencyInjection;
    using WaveEngine.Editor.Launcher.Services;

    /// <summary>
    /// Adds a project path to the pinned list, or removes it if it is already there.
    /// </summary>
    public class TogglePinProjectCommand : ICommand
    {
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

            // Paths whose file no longer exists are neither pinned nor unpinned.
            if (!File.Exists(projectPath))
            {
                return;
            }

            var contextManager = App.ServiceProvider.GetRequiredService<ContextManager>();
            contextManager.Context.Update(item =>
            {
                // Checking before adding keeps each path in the list at most once.
                if (item.PinnedProjectList.Contains(projectPath))
                {
                    item.PinnedProjectList.Remove(projectPath);
                    return;
                }

                item.PinnedProjectList.Add(projectPath);
            });
        }

        protected void FireCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
