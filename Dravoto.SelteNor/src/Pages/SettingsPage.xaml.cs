/*
 * Runs an edit, save and cancel cycle for the app's label and caption text sizes through the
 * shared settings view model. On construction and on each appearance, the page builds the three
 * commands and copies the current sizes from App into the view model. Save writes the sizes back
 * to App, Cancel restores them from App, and each action refreshes which commands are enabled.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Dravoto.SelteNor.ViewModels;

namespace Dravoto.SelteNor.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : ContentPage
	{
		public SettingsViewModel ViewModel
		{
			get { return SettingsViewModel.Instance; }
		}

		public SettingsPage()
		{
			InitializeComponent();

			InitializeViewModel();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// This replaces the commands and reloads the sizes from App, while IsEditing keeps its
			// current value.
			InitializeViewModel();
		}

		private void InitializeViewModel()
		{
			if (null != this.ViewModel)
			{
				this.ViewModel.EditCommand = new Command(DoEdit, CanEdit);
				this.ViewModel.SaveCommand = new Command(DoSave, CanSave);
				this.ViewModel.CancelCommand = new Command(DoCancel, CanCancel);
				this.ViewModel.LabelTextSize = App.LabelTextSize;
				this.ViewModel.CaptionTextSize = App.CaptionTextSize;
			}
		}

		private bool CanEdit()
		{
			return (false == this.ViewModel.IsEditing);
		}

		private void DoEdit()
		{
			this.ViewModel.IsEditing = true;
			UpdateCommands();
		}

		private bool CanSave()
		{
			// Save needs an active edit and also a text change flagged by Entry_TextChanged.
			return (true == this.ViewModel.IsEditing) && (true == this.ViewModel.HasChanged);
		}

		private void DoSave()
		{
			this.ViewModel.IsEditing = false;

			App.LabelTextSize = this.ViewModel.LabelTextSize;
			App.CaptionTextSize = this.ViewModel.CaptionTextSize;

			UpdateCommands();
		}

		private bool CanCancel()
		{
			return this.ViewModel.IsEditing;
		}

		private void DoCancel()
		{
			this.ViewModel.IsEditing = false;
			// The discarded edit gives way to the saved sizes.
			this.ViewModel.LabelTextSize = App.LabelTextSize;
			this.ViewModel.CaptionTextSize = App.CaptionTextSize;

			UpdateCommands();
		}

		/// <summary>
		/// Raising CanExecuteChanged makes bound controls re-query CanEdit, CanSave and CanCancel
		/// after IsEditing changes.
		/// </summary>
		private void UpdateCommands()
		{
			((Command)this.ViewModel.EditCommand).ChangeCanExecute();
			((Command)this.ViewModel.SaveCommand).ChangeCanExecute();
			((Command)this.ViewModel.CancelCommand).ChangeCanExecute();
		}

		private void Entry_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Any entry edit sets this flag, which CanSave requires.
			this.ViewModel.HasChanged = true;
		}
	}
}
