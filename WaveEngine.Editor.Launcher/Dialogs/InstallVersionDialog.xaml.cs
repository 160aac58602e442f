/*
 * Shows progress while a WaveEngine version installs, then closes. The constructor starts the
 * install at once, and the version reports progress back through this window's IProgress
 * implementation. When layout changes after the native window exists, the window shifts its Left
 * and Top by half its size change, so that it stays centred as it grows to fit its content.
 */
using System;
using System.Windows;
using Microsoft.Extensions.Logging;
using WaveEngine.Editor.WPF.Toolkit.Helpers;
using WaveEngine.Project.Models;

namespace WaveEngine.Editor.Launcher.Dialogs
{
    /// <summary>
    /// Interaction logic for InstallVersionDialog.xaml
    /// </summary>
    public partial class InstallVersionDialog : Window, IProgress<InstallReport>
    {
        /// <summary>
        /// Set once the native window exists; it switches layout handling from measuring to
        /// repositioning.
        /// </summary>
        private bool arrangeRequired;
        /// <summary>
        /// Holds a measured width at first, and then the width change that the repositioning uses.
        /// </summary>
        private double deltaWidth;
        private double deltaHeight;

        private WaveEngineVersion version;
        private readonly ILogger<InstallVersionDialog> logger;

        public InstallVersionDialog(WaveEngineVersion version, ILogger<InstallVersionDialog> logger)
        {
            // Applied before InitializeComponent so that it takes effect before any XAML content
            // is built.
            WindowWorkarounds.Apply(this);

            this.version = version;
            this.logger = logger;

            this.InitializeComponent();
            this.Title = Properties.Resources.InstallWaveVersionDialogTitle;
            // Not awaited; the constructor returns at the first await inside Install, while the
            // install continues.
            this.Install();
        }

        public void Report(InstallReport value)
        {
            // Progress can arrive from a thread other than the UI thread, so the controls are
            // updated through the dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                this.TaskName.Text = value.TaskName;
                this.TaskDescription.Text = value.TaskDescription;
                if (value.TaskPercentage.HasValue)
                {
                    this.ProgressPercentage.Visibility = Visibility.Visible;
                    this.ProgressPercentage.Value = value.TaskPercentage.Value;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the bar's space, so the dialog does not
                    // resize when the percentage is unknown.
                    this.ProgressPercentage.Visibility = Visibility.Hidden;
                }
            });
        }

        private void Window_OnContentRendered(object sender, EventArgs e)
        {
            this.InvalidateVisual();
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            this.InvalidateMeasure();
            this.arrangeRequired = true;
            // Unsubscribes itself so that this setup runs only once.
            this.SourceInitialized -= this.Window_SourceInitialized;
        }

        /// <summary>
        /// async void, so it finishes after the constructor returns. Exceptions from the install
        /// are logged here and never reach the caller.
        /// </summary>
        private async void Install()
        {
            try
            {
                await this.version.Install(this);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, $"The version install process has failed. Version '{this.version.Version}'");

                // Setting DialogResult on a window not shown as a dialog throws, so it is set only
                // once the window is loaded.
                if (this.IsLoaded)
                {
                    this.DialogResult = false;
                }
            }

            // Runs on both success and failure.
            this.Close();
        }

        private void Window_LayoutUpdated(object sender, EventArgs e)
        {
            if (this.arrangeRequired)
            {
                // Only a window that sizes to its content is measured again before it moves.
                // Otherwise, the last difference is used.
                if (this.SizeToContent == SizeToContent.WidthAndHeight)
                {
                    this.CalculateDeltaSize();
                }

                // Example: a stored width of 300 and a new ActualWidth of 500 give a difference of
                // 200, so Left moves 100 to the left.
                this.Left -= this.deltaWidth * 0.5;
                this.Top -= this.deltaHeight * 0.5;

                // Unsubscribes after the first repositioning, so the window does not move again.
                this.LayoutUpdated -= this.Window_LayoutUpdated;
            }
            else
            {
                this.CalculateDeltaSize();
            }
        }

        private void CalculateDeltaSize()
        {
            // Subtracts the value stored earlier. The first call, starting from zero, stores the
            // size itself.
            this.deltaWidth = this.ActualWidth - this.deltaWidth;
            this.deltaHeight = this.ActualHeight - this.deltaHeight;
        }
    }
}
