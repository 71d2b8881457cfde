using System.IO;
using System.Linq;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Pages;
using Xamarin.Forms;
using Xunit;

namespace Dravoto.Tests
{
    public class StartTests
    {
        /// <summary>
        /// A new install (no AppState.xml) starts through MainActivity on the Register page with its
        /// texts from the resx; when the activity stops, the app's sleep stores its state, still
        /// without a web root.
        /// </summary>
        [Fact]
        public void NewInstallStartsOnTheRegisterPage()
        {
            var activity = AppHost.Start();
            var page = AppHost.WaitForPage<RegisterPage>(activity);
            Assert.Equal(AppHost.Resx("RegisterPageTitle"), page.Title);
            Assert.Contains(AppHost.Resx("RegisterPageTitle"), AppHost.OnUi(activity, () => AppHost.Descendants(page).OfType<Label>().Select(l => l.Text).ToList()));
            Assert.False(File.Exists(AppHost.AppStatePath));

            AppHost.Stop(activity);

            Assert.True(string.IsNullOrEmpty(AppState.Load(AppHost.AppStatePath).RegisterBundle.WebRootURL));
            Assert.Equal("", AppHost.TakeUiErrors());
        }
    }
}
