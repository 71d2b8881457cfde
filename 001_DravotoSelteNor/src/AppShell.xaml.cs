using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            // InitializeComponent must run first, because shellRegister, shellAdmin and
            // shellJobInfo are created by the XAML.
            InitializeComponent();

            if (App.CurrentJob == null)
            {
                // Restore runs before the URL check so the check sees the saved address.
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
        /// Returning true consumes the press.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Para ignorar o botão "Back" do telefone
            return true;
        }
    }
}
