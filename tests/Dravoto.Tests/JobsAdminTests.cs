/*
 * Exercises the Jobs page against the test web site: download by record locator or by site code
 * and job reference, a locator the site does not know, creation from a project template, opening a
 * stored job, and the Job Info and photo log pages of the sample job NN24A001. Download and Create
 * fill the page's visible Entry fields in order, press buttons found by their localised texts,
 * then answer the confirmation with true and assert its title. OpenSampleJob chains a download
 * with waiting for App.IsJobReady. Two tests hold an exclusive SQLite transaction on the app's
 * database file from a second connection, so the save fails, and then check that nothing was
 * stored. Each test stops the activity in finally and afterwards asserts that no UI errors were
 * collected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dravoto.Models.JobModels;
using Dravoto.SelteNor;
using Dravoto.SelteNor.Data;
using Dravoto.SelteNor.Droid;
using Dravoto.SelteNor.Pages;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace Dravoto.Tests
{
    /// <summary>The Jobs page's download, create and open, and the job's info and photo log pages (issue 8, jobs 3 to 7).</summary>
    public class JobsAdminTests
    {
        /// <summary>
        /// Code of a capture that the sample job NN24A001 brings with it: after a download it is in
        /// the capture repository and the tile cache, and under the Accepted filter it is the Tower
        /// section's only capture tile.
        /// </summary>
        const string Capture = "NN24A001.B.1.01_00_240115091500";

        [Fact]
        public void DownloadBySiteCodeAndJobRefSavesTheJobAndCachesItsTiles()
        {
            // The cached tile is deleted first, so its presence after the download shows that this
            // download fetched it.
            var tile = Path.Combine(AppHost.FilesDir, "Photos", "Cache", "Tiles", Capture + ".jpg");
            if (File.Exists(tile))
                File.Delete(tile);
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                var page = AppHost.WaitForPage<JobsAdminPage>(activity);
                // Downloads by site code and job reference with the locator entry left empty.
                Download(activity, page, null, "NN-TWR-017", "WO-2024-0117");
                Assert.Equal(AppHost.Resx("AlertSuccessTitle"), AppHost.AnswerAlert(activity, false)?.Title);
                // Other tests download NN24A001 too, so several stored jobs can share the code;
                // the highest Id is taken as the row this download saved.
                var id = App.Database.GetList<Job>().Where(j => j.Code == "NN24A001").Max(j => j.Id);
                // EagerLoad brings the site address, the folders and photo logs with their
                // sections, and the lexicon's tag sets, which are checked against the sample job's
                // data.
                var job = JobsRepository.EagerLoad(id);
                Assert.Equal("17 Ridge Road", job.Site.Address.Street1);
                var log = job.JobFolders.First().PhotoLogs.First();
                Assert.Equal(new[] { "Site access", "Tower" }, log.PhotoLogSections.Select(s => s.Name));
                Assert.Contains(LexiconsRepository.EagerLoad(log.LexiconId).TagSets, t => t.Code == "TEMPLATE");
                Assert.True(CapturesRepository.Exists(Capture));
                Assert.True(File.Exists(tile));
                // The page's jobs list puts the downloaded job first.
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
                // An unknown locator brings the JobNotFoundMessage alert, stores no job with that
                // code, and returns the view model to browsing within ten seconds.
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
        public void DownloadWhileAnotherConnectionHoldsTheDatabaseSaysTheSaveFailed()
        {
            // A job created on the site for this test, later downloaded by using its code as the
            // locator while the database is held.
            var job = AppHost.NewJobOnSite();
            var activity = AppHost.Start(AppHost.WebRoot);
            // A second connection to the app's own database file; BEGIN EXCLUSIVE on it takes
            // SQLite's exclusive lock, so the app's save during the download cannot commit and the
            // failure alert appears.
            var other = new SQLiteConnection(Path.Combine(AppHost.FilesDir, App.DatabaseFileName));
            try
            {
                var page = AppHost.WaitForPage<JobsAdminPage>(activity);
                other.Execute("BEGIN EXCLUSIVE");
                Download(activity, page, job);
                Assert.Equal(AppHost.Resx("AlertFailedTitle"), AppHost.AnswerAlert(activity, true)?.Title);
                // The lock is released before the job table is read back, which shows that no job
                // with that code was stored.
                other.Execute("ROLLBACK");
                Assert.DoesNotContain(App.Database.GetList<Job>(), j => j.Code == job);
            }
            finally
            {
                // The second connection is disposed before the activity stops, even if an
                // assertion failed.
                other.Dispose();
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        [Fact]
        public void CreateFromAProjectTemplateSavesListsAndOpensTheNewJob()
        {
            // Eight hex digits of a new GUID make the reference different on each run, so the name
            // "Tower inspection " plus the reference matches one job for Single.
            var jobRef = "WO-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                var page = AppHost.WaitForPage<JobsAdminPage>(activity);
                var viewModel = JobsAdminViewModel.Instance;
                Create(activity, page, "NN-TWR-099", jobRef);
                Assert.Equal(AppHost.Resx("AlertSuccessTitle"), AppHost.AnswerAlert(activity, true)?.Title);

                // The code is assigned at creation, so it is found by the job's name; the site
                // stores the job as Job.json in its Jobs folder, and that file contains the
                // reference.
                var code = App.Database.GetList<Job>().Single(j => j.Name == "Tower inspection " + jobRef).Code;
                Assert.Contains(jobRef, File.ReadAllText(Path.Combine(AppHost.WebDataDir, "Jobs", code, "Job.json")));
                Assert.True(PhotoLogsRepository.Exists(code));
                Assert.Contains(viewModel.AvailableJobsList, j => j.Code == code);
                // After creation the app opens the new job: Job Info is shown, and once IsJobReady
                // the current job is the one just created.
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

        [Fact]
        public void CreateWhileAnotherConnectionHoldsTheDatabaseSaysTheSaveFailed()
        {
            var jobRef = "WO-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var activity = AppHost.Start(AppHost.WebRoot);
            var other = new SQLiteConnection(Path.Combine(AppHost.FilesDir, App.DatabaseFileName));
            try
            {
                var page = AppHost.WaitForPage<JobsAdminPage>(activity);
                other.Execute("BEGIN EXCLUSIVE");
                Create(activity, page, "NN-TWR-098", jobRef);
                // Under the same lock as the download test, creation ends with the
                // AlertFailedTitle alert and no job of that name is stored.
                Assert.Equal(AppHost.Resx("AlertFailedTitle"), AppHost.AnswerAlert(activity, true)?.Title);
                other.Execute("ROLLBACK");
                Assert.DoesNotContain(App.Database.GetList<Job>(), j => j.Name == "Tower inspection " + jobRef);
            }
            finally
            {
                other.Dispose();
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        [Fact]
        public void OpenButtonOfAStoredJobLoadsItIntoTheJobPages()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                var page = AppHost.WaitForPage<JobsAdminPage>(activity);
                Download(activity, page, "NN24A001");
                AppHost.AnswerAlert(activity, false);
                activity.InvokeOnUiThread(() =>
                {
                    // Row 0 of jobsListView holds a single button, which is clicked to open that
                    // row's job.
                    var row = (ViewCell)page.FindByName<ListView>("jobsListView").TemplatedItems[0];
                    AppHost.Descendants(row.View).OfType<Button>().Single().SendClicked();
                });
                var jobInfo = AppHost.WaitForPage<JobInfoPage>(activity);
                Assert.True(SpinWait.SpinUntil(() => App.IsJobReady, TimeSpan.FromSeconds(20)));
                Assert.Equal("NN24A001", App.CurrentJob.Code);
                // The Job Info view model's job carries NN24A001 as its record locator, read on
                // the UI thread.
                Assert.Equal("NN24A001", AppHost.OnUi(activity, () => jobInfo.ViewModel.Job.RecordLocator));
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        [Fact]
        public void JobInfoShowsTheJobSiteAndProgressAndAFilterTileOpensThePhotoLogFiltered()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                var jobInfo = OpenSampleJob(activity);
                // The photo log is visited and left again through Shell routes, each waited up to
                // 20 seconds, before the Job Info labels are read.
                AppHost.OnUi(activity, () => Shell.Current.GoToAsync("//photolog")).Wait(TimeSpan.FromSeconds(20));
                AppHost.WaitForPage<PhotoLogDashboard>(activity);
                AppHost.OnUi(activity, () => Shell.Current.GoToAsync("//job/dashboard")).Wait(TimeSpan.FromSeconds(20));
                AppHost.WaitForPage<JobInfoPage>(activity);
                var texts = AppHost.OnUi(activity, () => AppHost.Descendants(jobInfo).OfType<Label>().Select(l => l.Text).ToList());
                // The labels show the job name, the code, and the site address with its locality
                // on a second line.
                Assert.Contains("Tower inspection WO-2024-0117", texts);
                Assert.Contains("NN24A001", texts);
                Assert.Contains(texts, t => t != null && t.StartsWith("17 Ridge Road\nSpringfield, NSW 2000"));
                // The progress label is 0.2 in the P0 percent format of the current culture; 0.2
                // matches one complete photo out of the five counted by the filter tiles below (1
                // complete plus 4 not complete).
                Assert.Contains(string.Format("{0:P0}", 0.2), texts);
                // The page's single radial gauge has one indicator, and its value is 1.
                Assert.Equal(1, AppHost.OnUi(activity, () => AppHost.Descendants(jobInfo).OfType<Telerik.XamarinForms.DataVisualization.Gauges.RadRadialGauge>().Single().Indicators.Single().Value));
                // The map is the content of the mapContainer frame inside jobDetailsView; its
                // visible region's centre is compared as a latitude, longitude tuple.
                var map = (Xamarin.Forms.Maps.Map)jobInfo.FindByName<Dravoto.SelteNor.Controls.JobDetailsView>("jobDetailsView").FindByName<Frame>("mapContainer").Content;
                Assert.Equal((-33.8688, 151.2093), (map.VisibleRegion.Center.Latitude, map.VisibleRegion.Center.Longitude));

                // The filter tiles are the children of the photoFilterButtons grid, keyed by the
                // PhotoFilter each carries as its command parameter; ToDictionary would throw if
                // two tiles shared a filter.
                var tiles = AppHost.OnUi(activity, () => ((Grid)jobInfo.FindByName<Dravoto.SelteNor.Controls.JobInfoView>("jobInfoView").FindByName<ContentView>("photoFilterButtons").Content)
                    .Children.Cast<Dravoto.SelteNor.Controls.PhotoLogElementTileView>().ToDictionary(t => (PhotoFilter)t.CommandParameter));
                Assert.Equal((1, 4, 1, 0), (tiles[PhotoFilter.IsComplete].Count, tiles[PhotoFilter.NotComplete].Count, tiles[PhotoFilter.Accepted].Count, tiles[PhotoFilter.Rejected].Count));
                // Clicking the IsComplete tile's button opens the photo log with that filter set.
                activity.InvokeOnUiThread(() => AppHost.Descendants(tiles[PhotoFilter.IsComplete]).OfType<Button>().Single().SendClicked());
                AppHost.WaitForPage<PhotoLogDashboard>(activity);
                var dashboard = PhotoLogDashboardViewModel.Instance;
                Assert.True(SpinWait.SpinUntil(() => dashboard.AllDisplayPhotoFilter == PhotoFilter.IsComplete, TimeSpan.FromSeconds(10)));
                // The sections come in the order Site access, Tower, so only Tower has a photo
                // that passes the filter.
                Assert.Equal(new[] { false, true }, dashboard.AllPhotoLogSections.Select(s => s.IsFilteredIn));
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        [Fact]
        public void PhotoLogShowsItsSectionsFiltersAndTilesAndKeepsTheSelectedPhoto()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                OpenSampleJob(activity);
                AppHost.OnUi(activity, () => Shell.Current.GoToAsync("//photolog")).Wait(TimeSpan.FromSeconds(20));
                var page = AppHost.WaitForPage<PhotoLogDashboard>(activity);
                var viewModel = page.ViewModel;
                var browsers = page.FindByName<StackLayout>("browseTilesLayout");
                // Two browsers, one per section of the sample log.
                Assert.True(SpinWait.SpinUntil(() => AppHost.OnUi(activity, () => browsers.Children.Count) == 2, TimeSpan.FromSeconds(10)));
                var titles = AppHost.OnUi(activity, () => AppHost.Descendants(browsers).OfType<Label>().Select(l => l.Text).ToList());
                Assert.Contains("Site access", titles);
                Assert.Contains("Tower", titles);
                var tower = viewModel.AllPhotoLogSections.Single(s => s.Code == "NN24A001.B");
                // Opening the Tower section fills its filtered photos, three of them before any
                // filter is picked.
                activity.InvokeOnUiThread(() => AppHost.Descendants(browsers).OfType<Button>().First(b => b.Command == viewModel.ToggleSectionCommand && (string)b.CommandParameter == tower.Code).SendClicked());
                Assert.True(SpinWait.SpinUntil(() => tower.FilteredPhotos?.Count == 3, TimeSpan.FromSeconds(10)));

                // "*" and the Accepted filter of the menu, as its list shows it.
                activity.InvokeOnUiThread(() => AppHost.Find<Button>(page, "*").SendClicked());
                activity.InvokeOnUiThread(() =>
                {
                    // The menu is the visible CollectionView bound to AllDisplayFilters; one item
                    // is built from its ItemTemplate, bound to the Accepted filter, and its button
                    // is clicked.
                    var menu = AppHost.Descendants(page).OfType<CollectionView>().Single(c => c.ItemsSource == viewModel.ViewPhotoLog.AllDisplayFilters && AppHost.Shown(c));
                    var item = (View)menu.ItemTemplate.CreateContent();
                    item.BindingContext = ((IEnumerable<ViewFilter>)menu.ItemsSource).Single(f => f.Code == "Accepted");
                    AppHost.Descendants(item).OfType<Button>().Single().SendClicked();
                });
                Assert.True(SpinWait.SpinUntil(() => viewModel.AllDisplayPhotoFilter == PhotoFilter.Accepted, TimeSpan.FromSeconds(10)));
                // Under Accepted, again only Tower is filtered in, and it shows one of its three
                // photos.
                Assert.Equal(new[] { false, true }, viewModel.AllPhotoLogSections.Select(s => s.IsFilteredIn));
                Assert.True(SpinWait.SpinUntil(() => tower.FilteredPhotos.Count == 1, TimeSpan.FromSeconds(10)));

                // Capture tiles, one more tile a row.
                var span = viewModel.BrowseTilesSpan;
                activity.InvokeOnUiThread(() => AppHost.Find<Button>(page, "[]").SendClicked());
                // After "[]" switches to capture tiles, "-" adds one tile per row; the sample
                // capture is the only capture tile shown for Tower.
                activity.InvokeOnUiThread(() => AppHost.Find<Button>(page, "-").SendClicked());
                Assert.Equal(new[] { Capture }, tower.FilteredCaptures.Select(c => c.Code));
                Assert.Equal(span + 1, viewModel.BrowseTilesSpan);

                // A photo with no capture opens the camera with its pickers; the Tower section and its Antennas sets are picked.
                activity.InvokeOnUiThread(() => viewModel.TileTapCommand.Execute("NN24A001.A.1.01"));
                // NN24A001.A.1.01 belongs to Site access and has no capture, so tapping it opens
                // the camera preview.
                Assert.True(SpinWait.SpinUntil(() => viewModel.IsPreviewing, TimeSpan.FromSeconds(10)));
                // The second photo of its set, "Fence line" of "Gate and fence", by its tile's button in the photo picker.
                var fenceLine = AppHost.OnUi(activity, () => AppHost.Descendants(page.FindByName<Grid>("photoSelectLayoutGrid")).OfType<Grid>()
                    .Single(tile => tile.Children.OfType<Label>().Any(l => l.Text == "Fence line" && AppHost.Shown(l))).Children.OfType<Button>().Single());
                // The Fence line tile is the grid in the photo picker whose visible label reads
                // Fence line; its single button must be enabled before it is clicked.
                Assert.True(AppHost.OnUi(activity, () => fenceLine.IsEnabled));
                activity.InvokeOnUiThread(() => fenceLine.SendClicked());
                // The click makes NN24A001.A.1.02 the selected photo and marks the tile's bound
                // photo as selected.
                Assert.True(SpinWait.SpinUntil(() => AppHost.OnUi(activity, () => viewModel.SelectedPhoto.Code == "NN24A001.A.1.02" && ((ViewPhoto)fenceLine.BindingContext).IsSelected), TimeSpan.FromSeconds(10)));
                activity.InvokeOnUiThread(() => page.FindByName<CollectionView>("sectionPicker").SelectedItem = tower);
                activity.InvokeOnUiThread(() => page.FindByName<CollectionView>("photoSetFilterPicker").SelectedItem = viewModel.DisplayPhotoSetFilters.Last());
                // Picking Tower and then the last photo set filter selects NN24A001.B.2.01, the
                // photo the app state file keeps after stop.
                Assert.Equal("NN24A001.B.2.01", AppHost.OnUi(activity, () => viewModel.SelectedPhoto.Code));

                // Shown again while the job is still loading, the page waits busy until it is ready, and no longer.
                AppHost.OnUi(activity, () => Shell.Current.GoToAsync("//job/dashboard")).Wait(TimeSpan.FromSeconds(20));
                AppHost.WaitForPage<JobInfoPage>(activity);
                // Clearing IsJobReady on the UI thread makes the page that is shown next wait: it
                // must turn busy within five seconds, and leave busy once the flag is set again.
                activity.InvokeOnUiThread(() => App.IsJobReady = false);
                AppHost.OnUi(activity, () => Shell.Current.GoToAsync("//photolog")).Wait(TimeSpan.FromSeconds(20));
                AppHost.WaitForPage<PhotoLogDashboard>(activity);
                Assert.True(SpinWait.SpinUntil(() => AppHost.OnUi(activity, () => viewModel.IsBusy), TimeSpan.FromSeconds(5)));
                activity.InvokeOnUiThread(() => App.IsJobReady = true);
                Assert.True(SpinWait.SpinUntil(() => !AppHost.OnUi(activity, () => viewModel.IsBusy), TimeSpan.FromSeconds(5)), "The page stayed busy.");
            }
            finally
            {
                AppHost.Stop(activity);
            }
            // After Stop, the app state file holds the selected photo's code as SelectedPhotoCode.
            Assert.Contains("<SelectedPhotoCode>NN24A001.B.2.01</SelectedPhotoCode>", File.ReadAllText(AppHost.AppStatePath));
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        [Fact]
        public void AJobWithNoPhotosOpensAndShowsAnEmptyPhotoLog()
        {
            // A template whose photo sets have no photos yet.
            var template = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(AppHost.WebDataDir, "Templates", "TWRINSP.json")));
            // Every photo set in every section of the TWRINSP template gets an empty Photos array,
            // and the result is saved as the EMPTY template that the new job is created from.
            foreach (var set in template["PhotoLogSections"].AsArray().SelectMany(section => section["PhotoSets"].AsArray()))
                set["Photos"] = new System.Text.Json.Nodes.JsonArray();
            File.WriteAllText(Path.Combine(AppHost.WebDataDir, "Templates", "EMPTY.json"), template.ToJsonString());
            var activity = AppHost.StartWithJob(AppHost.NewJobOnSite("EMPTY"));
            try
            {
                var page = AppHost.ShowPhotoLog(activity);
                var viewModel = page.ViewModel;
                // With no photos in the log, no photo is selected.
                Assert.Null(AppHost.OnUi(activity, () => viewModel.SelectedPhoto));
                // A section picked in the pickers picks its first set, which shows no photos.
                activity.InvokeOnUiThread(() => page.FindByName<CollectionView>("sectionPicker").SelectedItem = viewModel.AllPhotoLogSections.Last());
                // Picking the last section selects its first photo set in photoSetPicker, and the
                // displayed photos stay empty.
                Assert.Equal(viewModel.AllPhotoLogSections.Last().ViewPhotoSets.First(), AppHost.OnUi(activity, () => page.FindByName<CollectionView>("photoSetPicker").SelectedItem));
                Assert.Empty(AppHost.OnUi(activity, () => viewModel.DisplayPhotos));
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>The sample job downloaded by its record locator and opened; its Job Info page once the job is ready.</summary>
        static JobInfoPage OpenSampleJob(MainActivity activity)
        {
            // Downloads the sample by locator, answers the result alert, waits for Job Info and
            // IsJobReady, then lets the UI queue run once more before returning the page.
            var page = AppHost.WaitForPage<JobsAdminPage>(activity);
            Download(activity, page, "NN24A001");
            AppHost.AnswerAlert(activity, true);
            var jobInfo = AppHost.WaitForPage<JobInfoPage>(activity);
            Assert.True(SpinWait.SpinUntil(() => App.IsJobReady, TimeSpan.FromSeconds(20)), "The job was not loaded.");
            activity.InvokeOnUiThread(() => { });
            return jobInfo;
        }

        /// <summary>Create, the first project and its template, the form's entries, Submit, and the confirmation accepted.</summary>
        static void Create(MainActivity activity, JobsAdminPage page, string siteCode, string jobRef)
        {
            // Clicks Create, waits until the project lookup list has loaded, taps row 0 of the
            // first visible list and then of projectsListView, and waits until the TWRINSP
            // template is selected.
            var viewModel = JobsAdminViewModel.Instance;
            activity.InvokeOnUiThread(() => AppHost.Find<Button>(page, AppHost.Resx("CreateText")).SendClicked());
            Assert.True(SpinWait.SpinUntil(() => viewModel.ProjectLookupList?.Count > 0, TimeSpan.FromSeconds(10)));
            activity.InvokeOnUiThread(() => AppHost.Descendants(page).OfType<ListView>().First(AppHost.Shown).NotifyRowTapped(0, null));
            activity.InvokeOnUiThread(() => page.FindByName<ListView>("projectsListView").NotifyRowTapped(0, null));
            Assert.True(SpinWait.SpinUntil(() => viewModel.SelectedTemplateItem?.Key == "TWRINSP", TimeSpan.FromSeconds(10)));
            activity.InvokeOnUiThread(() =>
            {
                // The first visible entry takes the site code and the second the job reference;
                // both are filled, and Submit is clicked, in one UI call.
                var entries = AppHost.Descendants(page).OfType<Entry>().Where(AppHost.Shown).ToList();
                entries[0].Text = siteCode;
                entries[1].Text = jobRef;
                AppHost.Find<Button>(page, AppHost.Resx("SubmitText")).SendClicked();
            });
            // The confirmation must be the CreateJobDialogTitle dialog; it is answered with true,
            // and the result alert is left to the caller.
            Assert.Equal(AppHost.Resx("CreateJobDialogTitle"), AppHost.AnswerAlert(activity, true)?.Title);
        }

        /// <summary>Download, the form's entries, Submit, and the confirmation accepted.</summary>
        static void Download(MainActivity activity, JobsAdminPage page, string locator, string siteCode = null, string jobRef = null)
        {
            // The visible entries are, in order, locator, site code and job reference; null leaves
            // an entry empty, which lets callers download by locator alone or by site code and job
            // reference.
            activity.InvokeOnUiThread(() => AppHost.Find<Button>(page, AppHost.Resx("DownloadText")).SendClicked());
            activity.InvokeOnUiThread(() =>
            {
                var entries = AppHost.Descendants(page).OfType<Entry>().Where(AppHost.Shown).ToList();
                entries[0].Text = locator;
                entries[1].Text = siteCode;
                entries[2].Text = jobRef;
                AppHost.Find<Button>(page, AppHost.Resx("SubmitText")).SendClicked();
            });
            // The confirmation must be the DownloadJobDialogTitle dialog; it is answered with
            // true, and the result alert is left to the caller.
            Assert.Equal(AppHost.Resx("DownloadJobDialogTitle"), AppHost.AnswerAlert(activity, true)?.Title);
        }
    }
}
