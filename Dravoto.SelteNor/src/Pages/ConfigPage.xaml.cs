/*
 * Runs an edit, save and cancel cycle for the site URL on a view model shared through a static
 * instance. Each appearance attaches fresh commands and reloads the URL from the app. Saving
 * writes it back and rebuilds the photo review hub client. Cancelling restores the app's value.
 */
using Dravoto.SelteNor.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigPage : ContentPage
    {
        public ConfigViewModel ViewModel { get { return ConfigViewModel.Instance; } }

        public ConfigPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            InitializeViewModel();
        }

        void InitializeViewModel()
        {
            if (ViewModel != null)
            {
                // Commands are rebuilt on every appearance, replacing earlier ones on the shared
                // instance.
                ViewModel.EditCommand = new Command(DoEdit, CanEdit);
                ViewModel.SaveCommand = new Command(DoSave, CanSave);
                ViewModel.CancelCommand = new Command(DoCancel, CanCancel);

                ViewModel.SiteUrl = App.WebRootURL;
            }
        }

        bool CanEdit()
        {
            return !ViewModel.IsEditing;
        }

        void DoEdit()
        {
            ViewModel.IsEditing = true;

            UpdateCommands();
        }

        bool CanSave()
        {
            // Entering edit mode alone leaves Save disabled until the text changes.
            return ViewModel.IsEditing && ViewModel.HasChanged;
        }

        void DoSave()
        {
            ViewModel.IsEditing = false;

            App.WebRootURL = ViewModel.SiteUrl;

            // Runs after the URL is stored, so the client is built from the new value.
            App.SetupPhotoReviewHubClient();

            UpdateCommands();
        }

        bool CanCancel()
        {
            return ViewModel.IsEditing;
        }

        void DoCancel()
        {
            ViewModel.IsEditing = false;

            ViewModel.SiteUrl = App.WebRootURL;

            UpdateCommands();
        }

        /// <summary>
        /// The commands don't follow IsEditing or HasChanged, so every state change must call this
        /// to re-query CanExecute.
        /// </summary>
        void UpdateCommands()
        {
            (ViewModel.EditCommand as Command).ChangeCanExecute();
            (ViewModel.SaveCommand as Command).ChangeCanExecute();
            (ViewModel.CancelCommand as Command).ChangeCanExecute();
        }

        void Entry_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Any keystroke counts as a change, even one that restores the original text.
            ViewModel.HasChanged = true;
        }
    }
}
