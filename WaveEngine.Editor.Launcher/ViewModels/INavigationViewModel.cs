namespace WaveEngine.Editor.Launcher.ViewModels
{
    using System.Threading.Tasks;

    /// <summary>
    /// Interface to change the viewmodel depending on navigation.
    /// </summary>
    public interface INavigationViewModel
    {
        /// <summary>
        /// Initializes asynchronously the ViewModel.
        /// </summary>
        /// <returns>Asynchronous task for this invokation.</returns>
        public Task InitializeAsync();
    }
}
