using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dravoto.SelteNor;
using Dravoto.SelteNor.Droid;
using Dravoto.SelteNor.Pages;
using Xamarin.Forms;
using Xunit;

namespace Dravoto.Tests
{
    public class PagesTests
    {
        /// <summary>
        /// Each page of the shell opens on the Android stand-in, reached as the user reaches it
        /// (routes, flyout entries, tabs), with its texts from the resx; the job pages open on the
        /// sample job downloaded by its record locator through the Jobs page.
        /// </summary>
        [Fact]
        public void EveryPageOfTheShellOpensWithItsTexts()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                var jobs = AppHost.WaitForPage<JobsAdminPage>(activity);
                Check(activity, jobs, "JobsTabTitle", "SelectJobPanelTitle", "DownloadText");
                // Job Info from the flyout before any job is loaded.
                Check(activity, Select<JobInfoPage>(activity, shell => shell.Items.Single(i => i.Items.Any(t => t.Route == "job"))), "JobInfoTabTitle");
                Check(activity, GoTo<RegisterPage>(activity, "//register"), "RegisterPageTitle");
                Check(activity, Select<ConfigPage>(activity, shell => shell.Items.Single(i => i.Title == AppHost.Resx("ConfigTabTitle"))), "ConfigTabTitle", "CopyrightNotice", "SaveText");
                Check(activity, Select<AboutPage>(activity, shell => shell.Items.Single(i => i.Title == AppHost.Resx("AboutPageTitle"))), "AboutPageTitle", "ProductNameAlt", "ResetText");
                Check(activity, Select<SettingsPage>(activity, shell => shell.Items.Single(i => i.Title == AppHost.Resx("SettingsItemTitle"))), "AdminSettingsTabTitle", "CopyrightNotice");
                GoTo<JobsAdminPage>(activity, "//admin");
                Check(activity, Select<TransferPage>(activity, shell => shell.CurrentItem.Items.Single(s => s.Title == AppHost.Resx("TransferTabTitle"))), "TransferTabTitle", "UploadText");

                jobs = Select<JobsAdminPage>(activity, shell => shell.CurrentItem.Items.Single(s => s.Title == AppHost.Resx("JobsTabTitle")));
                activity.InvokeOnUiThread(() => AppHost.Find<Button>(jobs, AppHost.Resx("DownloadText")).SendClicked());
                activity.InvokeOnUiThread(() =>
                {
                    AppHost.Find<Entry>(jobs).Text = "NN24A001";
                    AppHost.Find<Button>(jobs, AppHost.Resx("SubmitText")).SendClicked();
                });
                Assert.Equal(AppHost.Resx("DownloadJobDialogTitle"), AppHost.AnswerAlert(activity, true)?.Title);
                Assert.Equal(AppHost.Resx("AlertSuccessTitle"), AppHost.AnswerAlert(activity, true)?.Title);
                var jobInfo = AppHost.WaitForPage<JobInfoPage>(activity);
                Assert.True(SpinWait.SpinUntil(() => App.IsJobReady, TimeSpan.FromSeconds(20)), "The job was not loaded.");
                Assert.Contains("Tower inspection WO-2024-0117", Check(activity, jobInfo, "JobInfoTabTitle"));
                Check(activity, GoTo<PhotoLogDashboard>(activity, "//photolog"), "PhotoLogDashboardTitle", "MenuReviewButtonText");
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        static T GoTo<T>(MainActivity activity, string route) where T : Page
        {
            AppHost.OnUi(activity, () => Shell.Current.GoToAsync(route)).Wait(TimeSpan.FromSeconds(20));
            return AppHost.WaitForPage<T>(activity);
        }

        /// <summary>What a tap on a flyout entry or a tab does.</summary>
        static T Select<T>(MainActivity activity, Func<Shell, Element> item) where T : Page
        {
            AppHost.OnUi(activity, () => ((IShellController)Shell.Current).OnFlyoutItemSelectedAsync(item(Shell.Current))).Wait(TimeSpan.FromSeconds(20));
            return AppHost.WaitForPage<T>(activity);
        }

        /// <summary>
        /// The page is shown, its title is the resx text of the first key, each other key's text is
        /// on the page, and no resx key shows in place of its text. Returns the page's texts.
        /// </summary>
        static List<string> Check(MainActivity activity, Page page, params string[] keys)
        {
            var texts = AppHost.OnUi(activity, () => AppHost.Descendants(page).Select(e => (e as Label)?.Text ?? (e as Button)?.Text).Where(t => t != null).ToList());
            Assert.Equal(AppHost.Resx(keys[0]), page.Title);
            foreach (var key in keys.Skip(1))
                Assert.Contains(AppHost.Resx(key), texts);
            Assert.Empty(texts.Intersect(AppHost.ResxEntries().Select(e => (string)e.Key)));
            return texts;
        }
    }
}
