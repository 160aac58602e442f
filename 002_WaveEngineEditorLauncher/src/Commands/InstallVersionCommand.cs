using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;
using WaveEngine.Editor.Launcher.Dialogs;
using WaveEngine.Editor.Launcher.Services;
using WaveEngine.Project;
using WaveEngine.Project.Models;

namespace WaveEngine.Editor.Launcher.Commands
{
    public partial class InstallVersionCommand : ICommand
    {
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
    }
}
