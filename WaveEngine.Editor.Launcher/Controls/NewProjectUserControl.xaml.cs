/*
 * Keeps the platform ListBox selection and the view model's SelectedPlatforms in step in both
 * directions. The ListBox is refilled when the list loads and whenever the view model reports a
 * SelectedPlatforms change. Each user change to the selection writes the ListBox's SelectedItems
 * back to the view model. The shared syncingPlatforms flag is raised around each copy, so the
 * change event that the copy itself raises is ignored instead of starting a copy back the other
 * way.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WaveEngine.Editor.Launcher.ViewModels;

namespace WaveEngine.Editor.Launcher.Controls
{
    public partial class NewProjectUserControl : UserControl
    {
        /// <summary>
        /// Set while one side of the platform selection is copied to the other, so the copy does
        /// not come back.
        /// </summary>
        private bool syncingPlatforms;

        public NewProjectUserControl()
        {
            this.InitializeComponent();

            // ListBox.SelectedItems cannot be bound, so the view model's SelectedPlatforms is
            // followed here.
            this.DataContextChanged += (s, e) =>
            {
                // Unhooking the old view model stops a replaced DataContext from still rewriting
                // this list.
                if (e.OldValue is INotifyPropertyChanged oldViewModel)
                {
                    oldViewModel.PropertyChanged -= this.ViewModelPropertyChanged;
                }

                if (e.NewValue is INotifyPropertyChanged newViewModel)
                {
                    newViewModel.PropertyChanged += this.ViewModelPropertyChanged;
                }
            };
        }

        /// <summary>
        /// Reacts only to SelectedPlatforms, and only when the change did not come from
        /// PlatformsSelectionChanged below.
        /// </summary>
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CreateProjectViewModel.SelectedPlatforms) && !this.syncingPlatforms)
            {
                this.ShowSelectedPlatforms();
            }
        }

        private void PlatformsLoaded(object sender, RoutedEventArgs e)
        {
            this.ShowSelectedPlatforms();
        }

        private void ShowSelectedPlatforms()
        {
            if (this.DataContext is CreateProjectViewModel viewModel)
            {
                this.syncingPlatforms = true;
                this.PlatformsList.SelectedItems.Clear();
                // A null SelectedPlatforms leaves the list with nothing selected.
                foreach (var platform in viewModel.SelectedPlatforms ?? new object[0])
                {
                    this.PlatformsList.SelectedItems.Add(platform);
                }

                // Lowered only after every item is added, so the SelectionChanged events raised by
                // Clear and Add are all ignored.
                this.syncingPlatforms = false;
            }
        }

        private void PlatformsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.syncingPlatforms && this.DataContext is CreateProjectViewModel viewModel)
            {
                this.syncingPlatforms = true;
                // Hands over the ListBox's SelectedItems collection itself. The flag stops the
                // resulting PropertyChanged from clearing and refilling the list.
                viewModel.SelectedPlatforms = this.PlatformsList.SelectedItems;
                this.syncingPlatforms = false;
            }
        }
    }
}
