using System.IO;
using System.Linq;
using Dravoto.SelteNor;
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
        /// texts from the resx; with a web address stored it starts on the Jobs page; sleep writes
        /// AppState.xml and resume reads it back, and reloads the stored job.
        /// </summary>
        [Fact]
        public void StartShowsRegisterOrJobsAndSleepAndResumeKeepTheState()
        {
            var activity = AppHost.Start();
            var page = AppHost.WaitForPage<RegisterPage>(activity);
            Assert.Equal(AppHost.Resx("RegisterPageTitle"), page.Title);
            Assert.Contains(AppHost.Resx("RegisterPageTitle"), AppHost.OnUi(activity, () => AppHost.Descendants(page).OfType<Label>().Select(l => l.Text).ToList()));
            Assert.False(File.Exists(AppHost.AppStatePath));
            AppHost.Stop(activity);
            Assert.True(string.IsNullOrEmpty(AppState.Load(AppHost.AppStatePath).RegisterBundle.WebRootURL));

            activity = AppHost.Start(AppHost.WebRoot);
            AppHost.WaitForPage<JobsAdminPage>(activity);
            Assert.Equal(AppHost.WebRoot, App.WebRootURL);

            activity.Pause();
            activity.Stop();
            var state = AppState.Load(AppHost.AppStatePath);
            Assert.Equal(AppHost.WebRoot, state.RegisterBundle.WebRootURL);
            state.UIBundle.LabelTextSize = 23;
            // A stored job that is no longer on the device loads nothing, and nothing stays loading.
            state.ResumeBundle.JobId = 999999;
            state.Save(AppHost.AppStatePath);
            activity.Resume();
            Assert.Equal(23, App.LabelTextSize);
            activity.InvokeOnUiThread(() => { });
            Assert.False(App.IsJobLoading);
            AppHost.Stop(activity);
            Assert.Equal("", AppHost.TakeUiErrors());
        }
    }
}
