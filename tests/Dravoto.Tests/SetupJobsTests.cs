using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dravoto.SelteNor;
using Dravoto.SelteNor.Droid;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Pages;
using Xamarin.Forms;
using Xunit;

namespace Dravoto.Tests
{
    /// <summary>The setup jobs of issue 8: register, point at the web site, display settings, about and reset.</summary>
    public class SetupJobsTests
    {
        /// <summary>The app's web client (internal): its roots are process-wide statics.</summary>
        static readonly Type s_client = typeof(App).Assembly.GetType("Dravoto.SelteNor.Services.CmdCentralWSClient");

        /// <summary>
        /// Job 1: a code of 10 characters enables Submit, a shorter one doesn't; Submit, confirmed,
        /// posts to the Keymaster stand-in, which refuses: the page says so, stays, and nothing is registered.
        /// </summary>
        [Fact]
        public void RegisterIsRefusedByTheKeymaster()
        {
            var activity = AppHost.Start();
            // The Keymaster root is the resx value, read once into the web client; the test's site runs on its own port.
            var keymaster = s_client.GetField("_keymasterRootUrl", BindingFlags.NonPublic | BindingFlags.Static);
            keymaster.SetValue(null, AppHost.WebRoot);
            try
            {
                var page = AppHost.WaitForPage<RegisterPage>(activity);
                var entry = Find<Entry>(activity, page);
                var submit = Find<Button>(activity, page, AppHost.Resx("SubmitText"));
                Assert.False(AppHost.OnUi(activity, () => { entry.Text = "ABCDEFGHI"; return submit.IsEnabled; }));
                Assert.True(AppHost.OnUi(activity, () => { entry.Text = "ABCDEFGHIJ"; return submit.IsEnabled; }));
                activity.InvokeOnUiThread(() => submit.SendClicked());

                Assert.Equal("Subscriber Code:  ABCDEFGHIJ", AppHost.AnswerAlert(activity, true)?.Message);
                Assert.Equal(AppHost.Resx("RegistrationFailedMessage"), AppHost.AnswerAlert(activity, true)?.Message);
                AppHost.WaitForPage<RegisterPage>(activity);
                Assert.Equal("", App.WebRootURL);
            }
            finally
            {
                keymaster.SetValue(null, AppHost.Resx("KeymasterRootUrl"));
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>
        /// Job 2: on a new install the Config page's Edit, address and Save point the app at the
        /// site: the review hub connects, the address is in AppState.xml after sleep, and the next start opens the Jobs page.
        /// </summary>
        [Fact]
        public void ConfigPointsTheAppAtItsWebSite()
        {
            var activity = AppHost.Start();
            try
            {
                AppHost.WaitForPage<RegisterPage>(activity);
                var page = Select<ConfigPage>(activity, "ConfigTabTitle");
                activity.InvokeOnUiThread(() => Find<Button>(activity, page, AppHost.Resx("EditText")).SendClicked());
                var save = Find<Button>(activity, page, AppHost.Resx("SaveText"));
                App.IsPushEnabled = false; // as in a new process, not an earlier test's hub
                activity.InvokeOnUiThread(() =>
                {
                    AppHost.Descendants(page).OfType<Entry>().First().Text = AppHost.WebRoot;
                    save.SendClicked();
                });
                Assert.Equal(AppHost.WebRoot, App.WebRootURL);
                Assert.Equal(AppHost.WebRoot, s_client.GetProperty("WebRootUrl").GetValue(null));
                Assert.True(SpinWait.SpinUntil(() => App.IsPushEnabled, TimeSpan.FromSeconds(20)), "The review hub did not connect.");
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Contains($"<WebRootURL>{AppHost.WebRoot}</WebRootURL>", File.ReadAllText(AppHost.AppStatePath));

            activity = Restart();
            AppHost.WaitForPage<JobsAdminPage>(activity);
            AppHost.Stop(activity);
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>
        /// Job 8: the Settings page's label and caption sizes are saved, kept in AppState.xml at
        /// sleep, shown again at the next start, and the label size is the smallest font of a markup label.
        /// </summary>
        [Fact]
        public void SettingsKeepTheTextSizes()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            SettingsPage page;
            try
            {
                AppHost.WaitForPage<JobsAdminPage>(activity);
                page = Select<SettingsPage>(activity, "SettingsItemTitle");
                activity.InvokeOnUiThread(() => Find<Button>(activity, page, AppHost.Resx("EditText")).SendClicked());
                var save = Find<Button>(activity, page, AppHost.Resx("SaveText"));
                activity.InvokeOnUiThread(() =>
                {
                    var entries = AppHost.Descendants(page).OfType<Entry>().ToList();
                    entries[0].Text = "17";
                    entries[1].Text = "13";
                    save.SendClicked();
                });
                Assert.Equal((17, 13), (App.LabelTextSize, App.CaptionTextSize));

                // An edit that is cancelled shows the saved sizes again.
                activity.InvokeOnUiThread(() => Find<Button>(activity, page, AppHost.Resx("EditText")).SendClicked());
                var cancel = Find<Button>(activity, page, AppHost.Resx("CancelText"));
                Assert.True(AppHost.OnUi(activity, () => cancel.IsEnabled));
                activity.InvokeOnUiThread(() =>
                {
                    AppHost.Descendants(page).OfType<Entry>().First().Text = "30";
                    cancel.SendClicked();
                });
                Assert.Equal(new[] { "17", "13" }, AppHost.OnUi(activity, () => AppHost.Descendants(page).OfType<Entry>().Select(e => e.Text).ToList()));
                Assert.Equal(17, App.LabelTextSize);
            }
            finally
            {
                AppHost.Stop(activity);
            }
            var state = AppState.Load(AppHost.AppStatePath);
            Assert.Equal((17, 13), (state.UIBundle.LabelTextSize, state.UIBundle.CaptionTextSize));

            activity = Restart();
            AppHost.WaitForPage<JobsAdminPage>(activity);
            page = Select<SettingsPage>(activity, "SettingsItemTitle");
            var entriesShown = AppHost.OnUi(activity, () => AppHost.Descendants(page).OfType<Entry>().Select(e => e.Text).ToList());
            AppHost.Stop(activity);
            Assert.Equal(new[] { "17", "13" }, entriesShown);
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>
        /// Job 9: About shows the version and the info line (web address, subscriber type, high
        /// resolution, push); Reset, confirmed, stores the state without the address, so the next start asks for registration.
        /// </summary>
        [Fact]
        public void AboutShowsTheAppAndResetForgetsTheSite()
        {
            App.IsPushEnabled = false; // as in a new process, not an earlier test's hub
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                AppHost.WaitForPage<JobsAdminPage>(activity);
                SpinWait.SpinUntil(() => App.IsPushEnabled, TimeSpan.FromSeconds(20)); // the start's hub connection, which the line shows
                var page = Select<AboutPage>(activity, "AboutPageTitle");
                var texts = AppHost.OnUi(activity, () => AppHost.Descendants(page).OfType<Label>().Select(l => l.Text).ToList());
                var push = App.IsPushEnabled ? "YesText" : "NoText";
                Assert.Contains(string.Format(AppHost.Resx("VersionFormatString"), App.GetVersion()), texts);
                Assert.Contains(string.Format(AppHost.Resx("AdminAboutTabInfoTemplate"), AppHost.WebRoot, "Lite", AppHost.Resx("NoText"), AppHost.Resx(push)), texts);

                activity.InvokeOnUiThread(() => Find<Button>(activity, page, AppHost.Resx("ResetText")).SendClicked());
                Assert.Equal(AppHost.Resx("ResetDialogMessage"), AppHost.AnswerAlert(activity, true)?.Message);
                Assert.True(SpinWait.SpinUntil(() => App.WebRootURL == "", TimeSpan.FromSeconds(20)));
                activity.InvokeOnUiThread(() => { });
                Assert.Equal("", App.WebAccessToken);
                Assert.True(string.IsNullOrEmpty(AppState.Load(AppHost.AppStatePath).RegisterBundle.WebRootURL));
            }
            finally
            {
                AppHost.Stop(activity);
            }
            activity = Restart();
            AppHost.WaitForPage<RegisterPage>(activity);
            AppHost.Stop(activity);
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>The next start of the app, on the AppState.xml that the last one left, with the web client back on its resx root.</summary>
        static MainActivity Restart()
        {
            App.CurrentJob = null;
            App.WebRootURL = AppHost.Resx("WebRootUrl");
            var activity = new MainActivity();
            activity.Create();
            activity.Resume();
            return activity;
        }

        /// <summary>What a tap on the flyout entry with the title of the resx key does.</summary>
        static T Select<T>(MainActivity activity, string titleKey) where T : Page
        {
            AppHost.OnUi(activity, () => ((IShellController)Shell.Current).OnFlyoutItemSelectedAsync(Shell.Current.Items.Single(i => i.Title == AppHost.Resx(titleKey)))).Wait(TimeSpan.FromSeconds(20));
            return AppHost.WaitForPage<T>(activity);
        }

        /// <summary>The first visible control of type T on the page, with the text if one is given.</summary>
        static T Find<T>(MainActivity activity, Page page, string text = null) where T : View =>
            AppHost.OnUi(activity, () => AppHost.Find<T>(page, text));
    }
}
