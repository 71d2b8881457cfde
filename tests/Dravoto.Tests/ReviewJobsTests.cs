using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dravoto.Models.Lib;
using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor;
using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Data;
using Dravoto.SelteNor.Droid;
using Dravoto.SelteNor.Pages;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Dravoto.SelteNor.Services;
using Xunit;

namespace Dravoto.Tests
{
    /// <summary>
    /// Issue 9, jobs 4, 5, 7 and 8: review the captures of the sample job's photo "Grounding"
    /// (two captures on the web site, one with markup), add a note to one, upload the outbox from
    /// the Transfer page, and receive a reviewer's results over the hub.
    /// </summary>
    public class ReviewJobsTests
    {
        const string Photo = "NN24A001.B.1.02";
        const string Marked = Photo + "_00_240115223000";
        const string Plain = Photo + "_01_240115223500";

        static string LoRes(string code) => Path.Combine(AppHost.FilesDir, "Photos", "Cache", "LoRes", code + ".jpg");

        /// <summary>The photo log page of the loaded sample job, with the section of "Grounding" expanded.</summary>
        static PhotoLogDashboard OpenPhotoLog(MainActivity activity)
        {
            var page = AppHost.ShowPhotoLog(activity);
            Assert.True(SpinWait.SpinUntil(() => !AppHost.OnUi(activity, () => page.ViewModel.IsBusy), TimeSpan.FromSeconds(20)));
            if (!AppHost.OnUi(activity, () => page.ViewModel.AllPhotoLogSections.Single(s => s.Code == "NN24A001.B").IsExpanded))
                activity.InvokeOnUiThread(() => page.ViewModel.ToggleSectionCommand.Execute("NN24A001.B"));
            Assert.True(SpinWait.SpinUntil(() => AppHost.OnUi(activity, () => page.ViewModel.AllPhotoLogSections.Single(s => s.Code == "NN24A001.B").IsPopulated), TimeSpan.FromSeconds(20)),
                "The section was not shown.");
            return page;
        }

        /// <summary>How many pixels the last paint of the view's markup canvas left drawn.</summary>
        static Func<int> PaintedPixels(CaptureImageView view)
        {
            var painted = 0;
            AppHost.Descendants(view).OfType<SKCanvasView>().Single().PaintSurface += (sender, e) =>
            {
                using (var pixels = new SKBitmap(e.Info))
                {
                    e.Surface.ReadPixels(e.Info, pixels.GetPixels(), e.Info.RowBytes, 0, 0);
                    painted = pixels.Pixels.Count(p => p.Alpha != 0);
                }
            };
            return () => painted;
        }

        /// <summary>
        /// Job 4: a tap on a capture's tile opens its review: its image fetched from the web site
        /// into the low-resolution cache, its notes formatted;
        /// previous shows the other capture with its markup painted on the canvas; taps hide the
        /// caption, then the markup and zoom; Close goes back to browsing.
        /// </summary>
        [Fact]
        public void ReviewShowsTheCapturesWithTheirImagesNotesAndMarkup()
        {
            foreach (var code in new[] { Marked, Plain })
                if (File.Exists(LoRes(code))) File.Delete(LoRes(code));
            var activity = AppHost.StartWithJob();
            try
            {
                var page = OpenPhotoLog(activity);
                var vm = page.ViewModel;
                var view = page.FindByName<CaptureImageView>("captureImageView");
                var painted = PaintedPixels(view);

                activity.InvokeOnUiThread(() => vm.TileTapCommand.Execute(Plain));
                activity.InvokeOnUiThread(() => { });
                Assert.True(vm.IsReviewing);
                Assert.Equal(Plain, vm.SelectedCapture.Code);
                Assert.True(SpinWait.SpinUntil(() => File.Exists(LoRes(Plain)) && AppHost.OnUi(activity, () => (view.ImageSource as FileImageSource)?.File) == LoRes(Plain), TimeSpan.FromSeconds(20)),
                    $"The image was not shown: {view.ImageSource}");
                Assert.Contains("Bond bar after cleaning (appuser, ", view.Info);
                Assert.False(view.HasMarkup);
                Assert.Equal(0, painted());

                activity.InvokeOnUiThread(() => vm.ReviewPrevCaptureCommand.Execute(null));
                activity.InvokeOnUiThread(() => { });
                Assert.Equal(Marked, vm.SelectedCapture.Code);
                Assert.True(SpinWait.SpinUntil(() => AppHost.OnUi(activity, () => (view.ImageSource as FileImageSource)?.File) == LoRes(Marked), TimeSpan.FromSeconds(20)));
                Assert.Contains("Earth strap corroded (appuser, ", view.Info);
                Assert.True(view.HasMarkup);
                Assert.True(painted() > 0, "The markup was not painted.");

                activity.InvokeOnUiThread(() => vm.ImageTapCommand.Execute(null));
                Assert.False(view.CaptioningIsVisible);
                Assert.True(view.MarkupIsVisible);
                activity.InvokeOnUiThread(() => vm.ImageTapCommand.Execute(null));
                Assert.False(view.MarkupIsVisible);
                Assert.True(vm.IsZooming);

                activity.InvokeOnUiThread(() => vm.ReviewNextCaptureCommand.Execute(null));
                activity.InvokeOnUiThread(() => { });
                Assert.Equal(Plain, vm.SelectedCapture.Code);
                Assert.False(vm.IsZooming);
                Assert.True(view.CaptioningIsVisible);

                activity.InvokeOnUiThread(() => vm.CloseCommand.Execute(null));
                Assert.True(vm.IsBrowsing);
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>
        /// Job 5: a note added to the reviewed capture goes to the web site (UpdateCapture), comes
        /// back over the hub stamped, and reaches the capture's row and the page's caption.
        /// </summary>
        [Fact]
        public void ANoteOnACaptureGoesToTheSiteAndComesBackOverTheHub()
        {
            var note = "Lug retorqued " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var activity = AppHost.StartWithJob();
            try
            {
                var page = OpenPhotoLog(activity);
                var vm = page.ViewModel;
                var view = page.FindByName<CaptureImageView>("captureImageView");
                Assert.True(SpinWait.SpinUntil(() => App.IsPushEnabled, TimeSpan.FromSeconds(20)), "The hub did not connect.");
                activity.InvokeOnUiThread(() => vm.TileTapCommand.Execute(Plain));
                activity.InvokeOnUiThread(() => vm.AddNoteCommand.Execute(null));
                Assert.True(vm.IsAddingNote);
                activity.InvokeOnUiThread(() =>
                {
                    page.FindByName<AddNoteDialog>("addNoteDialog").Text = note;
                    vm.SaveNoteCommand.Execute(null);
                });

                Assert.True(SpinWait.SpinUntil(() => (CapturesRepository.Get(Plain).Notes ?? "").Contains(note + "<by:appuser;date:"), TimeSpan.FromSeconds(20)),
                    $"The note did not reach the capture's row: {CapturesRepository.Get(Plain).Notes}");
                Assert.Contains(note + "<by:appuser;date:", File.ReadAllText(Path.Combine(AppHost.WebDataDir, "Jobs", "NN24A001", "Job.json")));
                Assert.True(SpinWait.SpinUntil(() => AppHost.OnUi(activity, () => view.Info).Contains(note + " (appuser, "), TimeSpan.FromSeconds(5)), view.Info);
                Assert.Contains("Bond bar after cleaning (appuser, ", view.Info);
                Assert.False(vm.IsAddingNote);

                // With the site out of reach the user is told, and the note waits in the outbox.
                App.WebRootURL = "http://127.0.0.1:1/";
                var addNote = AppHost.OnUi(activity, () => AppHost.Find<Button>(page, AppHost.Resx("NotesDialogTitle")));
                Assert.True(AppHost.OnUi(activity, () => addNote.IsEnabled));
                activity.InvokeOnUiThread(() => addNote.SendClicked());
                activity.InvokeOnUiThread(() =>
                {
                    page.FindByName<AddNoteDialog>("addNoteDialog").Text = "Site down";
                    vm.SaveNoteCommand.Execute(null);
                });
                Assert.Equal("Upload Error", AppHost.AnswerAlert(activity, true)?.Title);
                Assert.Contains(Directory.GetFiles(Path.Combine(AppHost.FilesDir, "Transfer", "Outbox"), Plain + "[*].xml"), f => File.ReadAllText(f).Contains("Site down"));
            }
            finally
            {
                App.WebRootURL = AppHost.WebRoot;
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>
        /// Job 7: the Transfer page shows the outbox's counts and sizes; with no network Upload
        /// (tapped twice quickly) sends nothing, warns once and the files stay; online it sends
        /// each file to the web site, those in the outbox's subfolders too, moves it to the same
        /// folder under Transfer/Sent and shows that no file waits; the progress stays within
        /// 100% and the page's bound values change on the UI thread only.
        /// </summary>
        [Fact]
        public void TheTransferPageUploadsTheOutboxOnlyWhenOnline()
        {
            var code = $"{Photo}_02_{DateTime.UtcNow:yyMMddHHmmss}";
            var outbox = Path.Combine(AppHost.FilesDir, "Transfer", "Outbox");
            var sent = Path.Combine(AppHost.FilesDir, "Transfer", "Sent");
            var uploads = Path.Combine(AppHost.WebDataDir, "Jobs", "NN24A001", "Uploads");
            var files = new[] { code + ".jpg.thumb.jpg", code + ".xml" };
            // What an earlier visit to the photo log left: the transfer folders and a kept capture.
            Directory.CreateDirectory(sent);
            Directory.CreateDirectory(outbox);
            File.Copy(Path.Combine(AppHost.WebDataDir, "Jobs", "NN24A001", "Photos", "LoRes", Plain + ".jpg"), Path.Combine(outbox, files[0]));
            new CaptureMetadata { EventType = CaptureEventType.Image, EventTimestamp = DateTime.Now, EventUtcTimestamp = DateTime.UtcNow, DeviceCode = "appuser" }
                .WriteToXmlFile(Path.Combine(outbox, files[1]));
            // Two subfolders of the outbox with a file of the same name.
            foreach (var folder in new[] { "a", "b" })
            {
                Directory.CreateDirectory(Path.Combine(outbox, folder));
                File.Copy(Path.Combine(outbox, files[1]), Path.Combine(outbox, folder, files[1]));
            }
            long Bytes(string pattern) => Directory.GetFiles(outbox, pattern).Sum(f => new FileInfo(f).Length);

            Environment.SetEnvironmentVariable("DRAVOTO_NETWORK_ACCESS", "None");
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                // A fresh process has counted no outbox yet.
                typeof(App).Assembly.GetType("Dravoto.SelteNor.Lib.TransferCache").GetProperty("OutboxFileCount").SetValue(null, 0L);
                AppHost.WaitForPage<JobsAdminPage>(activity);
                AppHost.OnUi(activity, () => ((IShellController)Shell.Current).OnFlyoutItemSelectedAsync(
                    Shell.Current.CurrentItem.Items.Single(i => i.Title == AppHost.Resx("TransferTabTitle")))).Wait(TimeSpan.FromSeconds(20));
                var page = AppHost.WaitForPage<TransferPage>(activity);
                var vm = page.ViewModel;
                Assert.Equal(AppHost.Resx("TransferMessageFilesWaiting"), vm.TransferMessage);
                Assert.Contains($"{Directory.GetFiles(outbox, "*.jpg.thumb.jpg").Length,6} Photo(s)      {Bytes("*.jpg.thumb.jpg"),15:#,##0} bytes", vm.TransferFilesSummary);
                Assert.Contains($"{Directory.GetFiles(outbox, "*.xml").Length,6} Data file(s)  {Bytes("*.xml"),15:#,##0} bytes", vm.TransferFilesSummary);
                var upload = AppHost.OnUi(activity, () => AppHost.Find<Button>(page, AppHost.Resx("UploadText")));
                Assert.True(upload.IsEnabled);

                // Two quick taps on a busy device: the thread pool starts the upload's worker only
                // after both, and the UI thread shows an alert only after both workers have run.
                var alerts = 0;
                activity.AlertShown += alert => alerts++;
                using (var busy = new ManualResetEventSlim())
                {
                    var blockers = Enumerable.Range(0, ThreadPool.ThreadCount + Environment.ProcessorCount).Select(_ => Task.Run(() => busy.Wait())).ToArray();
                    activity.InvokeOnUiThread(() => { upload.SendClicked(); upload.SendClicked(); busy.Set(); Thread.Sleep(200); });
                    Task.WaitAll(blockers);
                }
                Assert.Equal(AppHost.Resx("NetworkUnavailableTitle"), AppHost.AnswerAlert(activity, true)?.Title);
                activity.InvokeOnUiThread(() => { });
                Assert.Equal(1, alerts);
                Assert.All(files, f => Assert.True(File.Exists(Path.Combine(outbox, f))));
                Assert.All(files, f => Assert.False(File.Exists(Path.Combine(uploads, f))));

                Environment.SetEnvironmentVariable("DRAVOTO_NETWORK_ACCESS", null);
                Assert.True(SpinWait.SpinUntil(() => App.IsNetworkAvailable, TimeSpan.FromSeconds(5)));
                Assert.True(upload.IsEnabled);
                var offUi = 0;
                var progress = 0.0;
                PropertyChangedEventHandler watch = (sender, e) =>
                {
                    if (Device.IsInvokeRequired) offUi++;
                    progress = Math.Max(progress, vm.TransferProgress);
                };
                vm.PropertyChanged += watch;
                activity.InvokeOnUiThread(() => upload.SendClicked());
                Assert.True(SpinWait.SpinUntil(() => AppHost.OnUi(activity, () => vm.TransferMessage == AppHost.Resx("TransferMessageNoFilesWaiting") && vm.TransferStatus == "" && !upload.IsEnabled), TimeSpan.FromSeconds(20)),
                    vm.TransferFilesSummary);
                Assert.Equal("", vm.TransferFilesSummary);
                Assert.All(files, f => Assert.Equal(File.ReadAllBytes(Path.Combine(sent, f)), File.ReadAllBytes(Path.Combine(uploads, f))));
                Assert.All(new[] { "a", "b" }, folder => Assert.True(File.Exists(Path.Combine(sent, folder, files[1]))));
                Assert.Empty(Directory.GetFiles(outbox, "*", SearchOption.AllDirectories));
                vm.PropertyChanged -= watch;
                Assert.InRange(progress, 0.0, 1.0);
                Assert.Equal(0, offUi);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DRAVOTO_NETWORK_ACCESS", null);
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>
        /// Job 7 when a run fails: the web site takes a file whose name Transfer/Sent already
        /// holds, its move fails, the page says so and the file waits; once the name is free, a
        /// second Upload moves it to Transfer/Sent.
        /// </summary>
        [Fact]
        public void TheTransferPageUploadsAgainAfterAFailedRun()
        {
            var file = $"{AppHost.SampleJob}_{DateTime.UtcNow:yyMMddHHmmss}.xml";
            var outbox = Path.Combine(AppHost.FilesDir, "Transfer", "Outbox", file);
            var sent = Path.Combine(AppHost.FilesDir, "Transfer", "Sent", file);
            Directory.CreateDirectory(Path.GetDirectoryName(outbox));
            Directory.CreateDirectory(Path.GetDirectoryName(sent));
            File.WriteAllText(outbox, "<CaptureMetadata />");
            File.Copy(outbox, sent);

            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                AppHost.WaitForPage<JobsAdminPage>(activity);
                AppHost.OnUi(activity, () => ((IShellController)Shell.Current).OnFlyoutItemSelectedAsync(
                    Shell.Current.CurrentItem.Items.Single(i => i.Title == AppHost.Resx("TransferTabTitle")))).Wait(TimeSpan.FromSeconds(20));
                var page = AppHost.WaitForPage<TransferPage>(activity);
                var upload = AppHost.OnUi(activity, () => AppHost.Find<Button>(page, AppHost.Resx("UploadText")));
                Assert.True(upload.IsEnabled);
                activity.InvokeOnUiThread(() => upload.SendClicked());
                Assert.Equal("Upload Error", AppHost.AnswerAlert(activity, true)?.Title);
                Assert.True(File.Exists(outbox));
                var running = typeof(TransferPage).GetField("_uploadInProgress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                Assert.True(SpinWait.SpinUntil(() => !(bool)running.GetValue(page), TimeSpan.FromSeconds(20)));

                File.Delete(sent);
                Assert.True(upload.IsEnabled);
                activity.InvokeOnUiThread(() => upload.SendClicked());
                Assert.True(SpinWait.SpinUntil(() => File.Exists(sent) && !File.Exists(outbox), TimeSpan.FromSeconds(20)), "The file was not uploaded again.");
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>
        /// Job 8: a reviewer's accept, then reject with a note and markup, on the web site reach the
        /// app over the hub: the capture's status, notes and markup and the photo's completion in
        /// the database, the photo log, and the capture under review with its markup painted.
        /// </summary>
        [Fact]
        public void AReviewersResultsReachTheDatabaseAndThePhotoLog()
        {
            var note = "Replace the lug " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var markup = "<by:reviewer;date:240118110000;overlay:{\"Check bolt\" 0.2 0.8 Arial 10 Black White Red;a:0.6 0.4 0.04}>";
            var activity = AppHost.StartWithJob();
            try
            {
                var page = OpenPhotoLog(activity);
                var vm = page.ViewModel;
                var view = page.FindByName<CaptureImageView>("captureImageView");
                var painted = PaintedPixels(view);
                Assert.True(SpinWait.SpinUntil(() => App.IsPushEnabled, TimeSpan.FromSeconds(20)), "The hub did not connect.");
                activity.InvokeOnUiThread(() => vm.TileTapCommand.Execute(Marked));
                var photo = AppHost.OnUi(activity, () => vm.ViewPhotoLog.AllPhotos.Single(p => p.Code == Photo));

                // The page takes each pushed update before this later handler does. A hub client of an
                // earlier start in this process may still be connected and deliver it again.
                var updates = 0;
                PhotoReviewHubClient.UpdateReceived counted = (id, status, newNote, overlay, rotate, formatted, all) => updates++;
                App.OnPhotoReviewUpdateReceived += counted;
                Review("Action=accept");
                Assert.True(SpinWait.SpinUntil(() => updates > 0 && PhotosRepository.Get(Photo).IsComplete && photo.IsComplete, TimeSpan.FromSeconds(20)), "The accept did not complete the photo.");
                App.OnPhotoReviewUpdateReceived -= counted;
                Assert.Equal(PhotoCaptureStatus.Accepted, CapturesRepository.Get(Marked).ReviewStatus);

                Review("Action=reject&Note=" + Uri.EscapeDataString(note) + "&Markup=" + Uri.EscapeDataString(markup));
                Assert.True(SpinWait.SpinUntil(() => AppHost.OnUi(activity, () => view.MarkupData) == markup, TimeSpan.FromSeconds(20)), "The markup did not reach the page.");
                var capture = CapturesRepository.Get(Marked);
                Assert.Equal(PhotoCaptureStatus.Rejected, capture.ReviewStatus);
                Assert.Contains(note + "<by:reviewer;date:", capture.Notes);
                Assert.Equal(markup, capture.MarkupData);
                Assert.True(SpinWait.SpinUntil(() => !PhotosRepository.Get(Photo).IsComplete && !photo.IsComplete, TimeSpan.FromSeconds(20)), "The reject did not reopen the photo.");
                Assert.Equal(PhotoCaptureStatus.Rejected, vm.SelectedCapture.ReviewStatus);
                Assert.Contains(note + " (reviewer, ", view.Info);
                Assert.True(view.HasMarkup);
                Assert.True(painted() > 0, "The markup was not painted.");
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>A reviewer's call on the web site's review screen (POST /review/{captureCode}).</summary>
        static void Review(string form)
        {
            using (var client = new HttpClient())
                client.PostAsync(AppHost.WebRoot + "review/" + Marked, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded"))
                    .Result.EnsureSuccessStatusCode();
        }
    }
}
