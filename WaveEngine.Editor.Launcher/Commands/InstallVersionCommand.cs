using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WaveEngine.Editor.Launcher.Dialogs;
using WaveEngine.Editor.Launcher.Services;
using WaveEngine.Project.Models;

namespace WaveEngine.Editor.Launcher.Commands
{
    public partial class InstallVersionCommand : ICommand
    {
        private readonly ILogger<InstallVersionDialog> logger;
        private readonly IAppService appService;

        public InstallVersionCommand(ILogger<InstallVersionDialog> logger, IAppService appService)
        {
            this.logger = logger;
            this.appService = appService;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Lets callers tell bound controls to query CanExecute again, which currently always
        /// returns true.
        /// </summary>
        protected void FireCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Fire-and-forget: exceptions from ExecuteAsync are not observed by the caller.
            _ = this.ExecuteAsync(parameter);
        }

        /// <summary>
        /// Shows the install dialog for the given version on the UI thread, over the main window when
        /// there is one; the dialog runs the install and closes when it ends. Anything but a version
        /// is ignored.
        /// </summary>
        public async Task ExecuteAsync(object parameter)
        {
            if (parameter is WaveEngineVersion version)
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var dialog = new InstallVersionDialog(version, this.logger);
                    if (Application.Current.MainWindow?.IsVisible == true)
                    {
                        dialog.Owner = Application.Current.MainWindow;
                    }

                    this.appService.ApplyTheme(dialog);
                    dialog.ShowDialog();
                });
            }
        }
    }
}
