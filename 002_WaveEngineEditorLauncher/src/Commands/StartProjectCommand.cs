namespace WaveEngine.Editor.Launcher.Commands
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Microsoft.Extensions.DependencyInjection;
    using WaveEngine.Editor.Launcher.Models;
    using WaveEngine.Editor.Launcher.Services;
    using WaveEngine.Project;
    using WaveEngine.Project.Models;

    public partial class StartProjectCommand : ICommand
    {
        /// <summary>
        /// Never raised inside this class; subclasses can raise it through FireCanExecuteChanged.
        /// </summary>
        public event EventHandler? CanExecuteChanged;

        public virtual bool CanExecute(object? parameter)
        {
            return true;
        }

        /// <summary>
        /// Async void because ICommand.Execute returns void; an exception thrown after the first
        /// await is not observed by any caller.
        /// </summary>
        public async virtual void Execute(object? parameter)
        {
            // Anything that is not a string path is ignored.
            if (parameter is not string project)
            {
                return;
            }

            await this.ExecuteAsync(project);
        }

        public async virtual Task ExecuteAsync(string project)
        {
            var contextManager = App.ServiceProvider.GetRequiredService<ContextManager>();
            // The project is recorded as last opened before any checks, so it stays recorded even
            // if the user declines the download.
            contextManager.Context.Update(result =>
            {
                result.LastOpenedProject = project;
            });

            var wveVersion = ProjectHandler.GetWaveEngineVersion(project);
            // Drops the leading dot, so "Game.weproj" gives "weproj"; a file with no extension
            // makes Remove throw.
            var projectExtension = new FileInfo(project).Extension.Remove(0, 1);

            if (!wveVersion.EditorDownloaded)
            {
                var appService = App.ServiceProvider.GetRequiredService<IAppService>();
                var wantToDownload = appService.ShowDialogYesNo(
                        V.Get("DOWNLOAD_NEEDED_RT"),
                        V.Get("DOWNLOAD_NEEDED_EDITOR"));

                // Declining ends the command here: no editor is started and the launcher stays
                // open.
                if (!wantToDownload)
                {
                    return;
                }

                await this.DownloadEditorAsync(wveVersion);
            }

            // The executable is chosen per project extension, under MinUpdaterPath, then
            // MinVersion, then Version, while the working directory stops at MinVersion.
            ProcessStartInfo startInfo = new()
            {
                WorkingDirectory = Path.Combine(ProjectHandler.MinUpdaterPath, wveVersion.MinVersion),
                FileName = Path.Combine(ProjectHandler.MinUpdaterPath, wveVersion.MinVersion, wveVersion.Version, $"{WaveEngineVersion.EditorExecutableFilePrefix}.{projectExtension}.exe"),
                Arguments = $"\"{project}\""
            };

            Process.Start(startInfo);
            // The launcher shuts down right after starting the editor and does not wait for it.
            App.Current.Shutdown();
        }

        protected void FireCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
