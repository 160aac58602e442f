using System;
using System.Net.Http.Headers;
using System.Windows;
using WaveEngine.Project.Models;

namespace WaveEngine.Editor.Launcher.Dialogs
{
    /// <summary>
    /// Interaction logic for InstallVersionDialog.xaml
    /// </summary>
    public partial class InstallVersionDialog : Window, IProgress<InstallReport>
    {
        /// <summary>
        /// Can be called from any thread; every update is marshalled onto the dialog's dispatcher.
        /// </summary>
        public void Report(InstallReport value)
        {
            Dispatcher.Invoke(() =>
            {
                this.TaskName.Text = value.Name;
                this.TaskDescription.Text = value.Description;
                // A missing or false HasPercentage shows an indeterminate bar.
                this.ProgressPercentage.IsIndeterminate = value.HasPercentage == false;
                // Negative percentages show as 0; the bar's range is 0 to 100.
                this.ProgressPercentage.Value = value.HasPercentage == true && value.Percentage >= 0 ? value.Percentage : 0;
            });
        }
    }
}
