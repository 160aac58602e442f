namespace WaveEngine.Editor.Launcher.Services
{
    using System;
    using System.Threading.Tasks;
    using WaveEngine.Editor.Launcher.ViewModels;

    /// <summary>
    /// Gives commands and view models access to dialogs, navigation, clipboard and theming without
    /// depending on the window.
    /// </summary>
    public interface IAppService
    {
        /// <summary>
        /// Event tied to closing the application; the shown code never raises it.
        /// </summary>
        event EventHandler? OnClose;

        /// <summary>
        /// StartProjectCommand shuts down through App.Current.Shutdown, not through this method.
        /// </summary>
        void Close();

        /// <summary>
        /// Show dialog.
        /// </summary>
        /// <param name="title">The title of the dialog.</param>
        /// <param name="message">The dialog message.</param>
        void ShowDialog(string title, string message);

        /// <summary>
        /// Shows yes no dialog.
        /// </summary>
        /// <param name="title">The title of the dialog.</param>
        /// <param name="message">The dialog message.</param>
        /// <returns>The bool value with user response.</returns>
        bool ShowDialogYesNo(string title, string message);

        /// <summary>
        /// Shows ok cancel dialog.
        /// </summary>
        /// <param name="title">The title of the dialog.</param>
        /// <param name="message">The dialog message.</param>
        /// <returns>The bool value with user response.</returns>
        bool ShowDialogOkCancel(string title, string message);

        /// <summary>
        /// Show a select folder dialog.
        /// </summary>
        /// <param name="dialogIdentifier">The dialog identifier.</param>
        /// <returns>The selected folder.</returns>
        string? SelectFolderDialog(Guid? dialogIdentifier = null);

        /// <summary>
        /// Set file in clipboard.
        /// </summary>
        /// <param name="path">The file path that will be added to clipboard.</param>
        void SetFileInClipboard(string path);

        /// <summary>
        /// Navigates asynchronously to the target viewmodel.
        /// </summary>
        /// <typeparam name="T">The ViewModel type.</typeparam>
        /// <param name="viewModel">The ViewModel instance.</param>
        /// <returns>Asynchronous task for this invokation.</returns>
        Task NavigateToAsync<T>(T? viewModel = null)
             where T : class, INavigationViewModel;

        /// <summary>
        /// Gets the last directory used by the Open or Save As dialog box, or the default directory if no directory has been stored.
        /// </summary>
        /// <param name="dialogIdentifier">Dialog identifier.</param>
        /// <returns>Directory.</returns>
        string? GetLastOrDefaultProjectDirectory(Guid? dialogIdentifier = null);

        /// <summary>
        /// Applys the theme.
        /// </summary>
        void ApplyTheme();

        /// <summary>
        /// Applys the theme.
        /// </summary>
        /// <param name="element">Element.</param>
        void ApplyTheme(object element);
    }
}
