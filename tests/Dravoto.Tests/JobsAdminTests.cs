using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dravoto.Models.JobModels;
using Dravoto.SelteNor;
using Dravoto.SelteNor.Data;
using Dravoto.SelteNor.Droid;
using Dravoto.SelteNor.Pages;
using Dravoto.SelteNor.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Dravoto.Tests
{
    /// <summary>The Jobs page's download, create and open, and the job's info and photo log pages (issue 8, jobs 3 to 7).</summary>
    public class JobsAdminTests
    {
        const string Capture = "NN24A001.B.1.01_00_240115091500";

        [Fact]
        public void DownloadBySiteCodeAndJobRefSavesTheJobAndCachesItsTiles()
        {
            var tile = Path.Combine(AppHost.FilesDir, "Photos", "Cache", "Tiles", Capture + ".jpg");
            if (File.Exists(tile))
                File.Delete(tile);
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                var page = AppHost.WaitForPage<JobsAdminPage>(activity);
                Download(activity, page, null, "NN-TWR-017", "WO-2024-0117");
                Assert.Equal(AppHost.Resx("AlertSuccessTitle"), AppHost.AnswerAlert(activity, false)?.Title);
                var id = App.Database.GetList<Job>().Where(j => j.Code == "NN24A001").Max(j => j.Id);
                var job = JobsRepository.EagerLoad(id);
                Assert.Equal("17 Ridge Road", job.Site.Address.Street1);
                var log = job.JobFolders.First().PhotoLogs.First();
                Assert.Equal(new[] { "Site access", "Tower" }, log.PhotoLogSections.Select(s => s.Name));
                Assert.Contains(LexiconsRepository.EagerLoad(log.LexiconId).TagSets, t => t.Code == "TEMPLATE");
                Assert.True(CapturesRepository.Exists(Capture));
                Assert.True(File.Exists(tile));
                Assert.Equal(id, AppHost.OnUi(activity, () => JobsAdminViewModel.Instance.AvailableJobsList[0].Id));
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        [Fact]
        public void DownloadOfAnUnknownLocatorSaysNotFound()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                var page = AppHost.WaitForPage<JobsAdminPage>(activity);
                Download(activity, page, "ZZ00Z000");
                Assert.Equal(AppHost.Resx("JobNotFoundMessage"), AppHost.AnswerAlert(activity, true)?.Message);
                Assert.DoesNotContain(App.Database.GetList<Job>(), j => j.Code == "ZZ00Z000");
                Assert.True(SpinWait.SpinUntil(() => JobsAdminViewModel.Instance.IsBrowsing, TimeSpan.FromSeconds(10)));
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        [Fact]
        public void CreateFromAProjectTemplateSavesListsAndOpensTheNewJob()
        {
            var jobRef = "WO-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                var page = AppHost.WaitForPage<JobsAdminPage>(activity);
                var viewModel = JobsAdminViewModel.Instance;
                activity.InvokeOnUiThread(() => Find<Button>(page, AppHost.Resx("CreateText")).SendClicked());
                Assert.True(SpinWait.SpinUntil(() => viewModel.ProjectLookupList?.Count > 0, TimeSpan.FromSeconds(10)));
                activity.InvokeOnUiThread(() => AppHost.Descendants(page).OfType<ListView>().First(Shown).NotifyRowTapped(0, null));
                activity.InvokeOnUiThread(() => page.FindByName<ListView>("projectsListView").NotifyRowTapped(0, null));
                Assert.True(SpinWait.SpinUntil(() => viewModel.SelectedTemplateItem?.Key == "TWRINSP", TimeSpan.FromSeconds(10)));
                activity.InvokeOnUiThread(() =>
                {
                    var entries = AppHost.Descendants(page).OfType<Entry>().Where(Shown).ToList();
                    entries[0].Text = "NN-TWR-099";
                    entries[1].Text = jobRef;
                    Find<Button>(page, AppHost.Resx("SubmitText")).SendClicked();
                });
                Assert.Equal(AppHost.Resx("CreateJobDialogTitle"), AppHost.AnswerAlert(activity, true)?.Title);
                Assert.Equal(AppHost.Resx("AlertSuccessTitle"), AppHost.AnswerAlert(activity, true)?.Title);

                var code = App.Database.GetList<Job>().Single(j => j.Name == "Tower inspection " + jobRef).Code;
                Assert.Contains(jobRef, File.ReadAllText(Path.Combine(AppHost.WebDataDir, "Jobs", code, "Job.json")));
                Assert.True(PhotoLogsRepository.Exists(code));
                Assert.Contains(viewModel.AvailableJobsList, j => j.Code == code);
                AppHost.WaitForPage<JobInfoPage>(activity);
                Assert.True(SpinWait.SpinUntil(() => App.IsJobReady, TimeSpan.FromSeconds(20)));
                Assert.Equal(code, App.CurrentJob.Code);
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>Download, the form's entries, Submit, and the confirmation accepted.</summary>
        static void Download(MainActivity activity, JobsAdminPage page, string locator, string siteCode = null, string jobRef = null)
        {
            activity.InvokeOnUiThread(() => Find<Button>(page, AppHost.Resx("DownloadText")).SendClicked());
            activity.InvokeOnUiThread(() =>
            {
                var entries = AppHost.Descendants(page).OfType<Entry>().Where(Shown).ToList();
                entries[0].Text = locator;
                entries[1].Text = siteCode;
                entries[2].Text = jobRef;
                Find<Button>(page, AppHost.Resx("SubmitText")).SendClicked();
            });
            Assert.Equal(AppHost.Resx("DownloadJobDialogTitle"), AppHost.AnswerAlert(activity, true)?.Title);
        }

        /// <summary>The first control of type T on screen, with the text if one is given.</summary>
        static T Find<T>(Page page, string text = null) where T : View =>
            AppHost.Descendants(page).OfType<T>().First(v => (text == null || (v as Button)?.Text == text) && Shown(v));

        static bool Shown(Element element) => element is Page || element is VisualElement view && view.IsVisible && Shown(view.Parent);
    }
}
