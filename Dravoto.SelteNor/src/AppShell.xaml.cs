/*
 * Chooses the shell's opening section from the app's saved state and disables the hardware back
 * button. When no job is loaded, it restores state and picks registration or administration by
 * whether a web root URL is set; otherwise it opens job info. It also builds item templates in
 * code for menu and flyout entries, styled through a two-level resource lookup.
 */
using Dravoto.SelteNor.Helpers;
using Dravoto.SelteNor.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // With no active job, saved state is restored first so that WebRootURL, read next,
            // reflects it; a null or empty root URL leads to the register tab and any other value
            // to the admin tab.
            if (App.CurrentJob == null)
            {
                App.Instance.RestoreApplicationState();
                if (string.IsNullOrEmpty(App.WebRootURL))
                    CurrentItem = shellRegister;
                else
                    CurrentItem = shellAdmin;
            }
            else
                CurrentItem = shellJobInfo;
        }

        /// <summary>
        /// Returning true marks the press as handled, so the shell neither navigates back nor
        /// closes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Para ignorar o botão "Back" do telefone
            return true;
        }

        private DataTemplate CreateMenuItemTemplate()
        {
            // The factory runs once per item, binding the icon to the item's Icon and the label to
            // its Title.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var icon = new Image
                {
                    Margin = new Thickness(30, 10, 20, 10),
                    WidthRequest = 22,
                    HeightRequest = 22,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                icon.SetBinding(Image.SourceProperty, "Icon");
                layout.Children.Add(icon);

                var title = new Label
                {
                    TextColor = Color.FromHex("#686868"),
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.Center
                };
                title.SetBinding(Label.TextProperty, "Title");
                layout.Children.Add(title);

                return layout;
            });
        }

        private DataTemplate CreateFlyoutItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // FindStyle can return null, leaving the grid unstyled; the star widths 0.2 and
                // 0.8 split the row 1:4, giving the icon a fifth of the width.
                var grid = new Grid { Style = FindStyle("FlyoutItemStyle") };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });

                var icon = new Image
                {
                    Margin = new Thickness(5),
                    HeightRequest = 36
                };
                icon.SetBinding(Image.SourceProperty, "FlyoutIcon");
                grid.Children.Add(icon);

                var title = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(title, 1);
                title.SetBinding(Label.TextProperty, "Title");
                grid.Children.Add(title);

                return grid;
            });
        }

        private Style FindStyle(string key)
        {
            // Shell resources take precedence over application ones; a key whose value is not a
            // Style returns null instead of falling through to the next lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
