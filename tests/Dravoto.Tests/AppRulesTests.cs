using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Dravoto.Models.JobModels;
using Dravoto.Models.Lib;
using Dravoto.Models.PhotoLogModels;
using Dravoto.Models.VocabularyModels;
using Dravoto.SelteNor;
using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Data;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using Newtonsoft.Json;
using SQLite;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace Dravoto.Tests
{
    /// <summary>
    /// The rules of the shared app (001) that the jobs rest on: the stamped capture notes, the
    /// markup overlay, the capture summaries and lookup lists read from the server's JSON, the
    /// image cache's paths and URLs, the repositories' saves and the fast observable collection.
    /// </summary>
    public class AppRulesTests
    {
        /// <summary>Runs the action with the invariant culture, as the notes' "{2:g}" dates depend on it.</summary>
        private static void Invariant(Action action)
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try { action(); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        /// <summary>
        /// ViewPhotoCapture formats each stamp text&lt;by:user;date:yyMMddHHmmss[;status:n][;overlay:…]&gt;
        /// through the resx PrettyNotesFormat: status and overlay parts are dropped, an empty source is
        /// "appuser", an entry with empty content (the exclude list) and text after the last stamp are
        /// dropped, unstamped notes stay as they are and no notes show the placeholder. A note stamped
        /// by 002's AddNote with the NoteAdded status (as the web site stamps the app's notes) is read
        /// back by the capture view and by the capture summary, which hands on to 002.
        /// </summary>
        [Fact]
        public void CaptureNotes_ShowOneLinePerStampWithSourceAndDate()
        {
            Invariant(() =>
            {
                var notes = "Pole leaning<by:ann;date:240315093000;status:-7>"
                    + "<by:rev;date:240316101500;status:1>"
                    + " See markup <by:;date:240317120000;status:-1;overlay:{\"Crack\" 0.5 0.5 Arial 12 Black Yellow Red;a:0.25 0.5 0.05 Blue}>"
                    + "half-typed";
                var capture = new ViewPhotoCapture(new PhotoCapture { Notes = notes });
                Assert.Equal("Pole leaning (ann, 03/15/2024 09:30)\nSee markup (appuser, 03/17/2024 12:00)", capture.FormattedNotes);

                Assert.Equal("plain text, no stamp", ViewPhotoCapture.PrettyFormatNotes("plain text, no stamp"));
                Assert.Equal(AppHost.Resx("PhotoCaptureNoNotesPlaceholderText"), new ViewPhotoCapture(new PhotoCapture()).FormattedNotes);

                var entity = new PhotoCapture();
                string stamped = null;
                entity.AddNote((int)PhotoCaptureStatus.NoteAdded, "Bolt missing", "", "appuser", DateTime.UtcNow, new DateTime(2024, 3, 18, 7, 5, 9), ref stamped);
                entity.AddNote((int)PhotoCaptureStatus.Flagged, "Retake", "{\"Here\" 0.1 0.1 Arial 10 Black White Red}", "rev", DateTime.UtcNow, new DateTime(2024, 3, 19, 8, 0, 0), ref stamped);
                Assert.Equal("Retake<by:rev;date:240319080000;status:-1;overlay:{\"Here\" 0.1 0.1 Arial 10 Black White Red}>", stamped);
                Assert.Equal("Bolt missing (appuser, 03/18/2024 07:05)\nRetake (rev, 03/19/2024 08:00)", new ViewPhotoCapture(entity).FormattedNotes);
                Assert.Equal("Bolt missing (appuser 03/18/2024 07:05)\nRetake (rev 03/19/2024 08:00)", new PhotoCaptureSummary { Notes = entity.Notes }.FormattedNotes);
            });
        }

        /// <summary>
        /// A capture with no owner (the list template's empty capture, or a capture of no photo) is
        /// collapsed by its own flags alone.
        /// </summary>
        [Fact]
        public void CaptureWithoutAnOwner_IsCollapsedByItsOwnFlags()
        {
            var capture = new ViewPhotoCapture(new PhotoCapture { Code = "NN24A001.B.1.01_00_1" });
            Assert.False(capture.IsCollapsed);
            capture.IsFilteredIn = false;
            Assert.True(capture.IsCollapsed);
        }

        /// <summary>
        /// A populated section's capture tiles are its photos' captures that pass the capture
        /// filter; another capture filter rebuilds them.
        /// </summary>
        [Fact]
        public void SectionCaptureFilter_RebuildsTheCaptureTiles()
        {
            var photo = new Photo();
            photo.AddChild(new PhotoCapture { Code = "P_00_1", ReviewStatus = PhotoCaptureStatus.New });
            photo.AddChild(new PhotoCapture { Code = "P_01_2", ReviewStatus = PhotoCaptureStatus.Rejected });
            var set = new PhotoSet();
            set.AddChild(photo);
            var entity = new PhotoLogSection();
            entity.AddChild(set);
            var section = new ViewPhotoLogSection(entity) { IsPopulated = true, DisplayPhotoFilter = PhotoFilter.None };
            Assert.Equal(2, section.FilteredCaptures.Count);

            section.DisplayCaptureFilter = CaptureFilter.Rejected;
            Assert.Equal(new[] { "P_01_2" }, section.FilteredCaptures.Select(c => c.Code));
        }

        /// <summary>A CaptureImageView whose canvas is sized and painted as the dashboard shows it; the pixels of the paint.</summary>
        private static SKBitmap PaintMarkup(CaptureImageView view, string markup)
        {
            SKBitmap painted = null;
            var canvas = view.FindByName<SKCanvasView>("MarkupCanvas");
            canvas.Layout(new Rectangle(0, 0, 640, 480));
            EventHandler<SKPaintSurfaceEventArgs> snapshot = (sender, e) =>
            {
                using (var image = e.Surface.Snapshot())
                    painted = SKBitmap.FromImage(image);
            };
            view.OnAppearing();
            canvas.PaintSurface += snapshot;
            try { view.MarkupData = markup; }
            finally { canvas.PaintSurface -= snapshot; view.OnDisappearing(); }
            return painted;
        }

        private static int Count(SKBitmap bitmap, SKColor color, out SKRectI bounds)
        {
            int count = 0, left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    if (bitmap.GetPixel(x, y) == color)
                    {
                        count++;
                        left = Math.Min(left, x); top = Math.Min(top, y); right = Math.Max(right, x); bottom = Math.Max(bottom, y);
                    }
            bounds = new SKRectI(left, top, right, bottom);
            return count;
        }

        /// <summary>
        /// CaptureImageView parses a stamp's overlay {"text" x y font size textColour fill stroke;a:x y r stroke}
        /// and draws it on its SkiaSharp canvas: the label's box (fill, then stroke) centred at the
        /// fractions x, y of the surface, and the arrow's shaft from the highlight point to the label.
        /// HasMarkup counts a stamp with an overlay or "&lt;svg"; svg and stamps without an overlay
        /// draw nothing. A circle highlight draws its circle round the highlight point and no line
        /// from the canvas's corner.
        /// </summary>
        [Fact]
        public void MarkupOverlay_DrawsLabelBoxAndArrowAtTheStampedFractions()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                AppHost.OnUi(activity, () =>
                {
                    var view = new CaptureImageView();
                    var markup = "Look<by:rev;date:240315093000;status:-1;overlay:{\"Crack\" 0.5 0.5 Arial 12 Black Yellow Red;a:0.25 0.5 0.05 Blue}>";
                    view.MarkupData = "Looks fine<by:rev;date:240315093000;status:1>";
                    Assert.False(view.HasMarkup);
                    view.MarkupData = "<svg width=\"10\"></svg>";
                    Assert.True(view.HasMarkup);
                    Assert.Equal(640 * 480, Count(PaintMarkup(view, "<svg><circle r=\"5\"/></svg>"), SKColors.Empty, out _));

                    var bitmap = PaintMarkup(view, markup);
                    Assert.True(view.HasMarkup);
                    // The label box: its stroke is centred on the label point (0.5, 0.5 of 640 x 480), filled inside.
                    Assert.True(Count(bitmap, SKColors.Red, out var box) > 0);
                    Assert.InRange(box.MidX, 318, 322);
                    Assert.InRange(box.MidY, 238, 242);
                    Assert.Equal(SKColors.Yellow, bitmap.GetPixel(box.Left + 6, box.MidY));
                    Assert.True(Count(bitmap, SKColors.Black, out var text) > 0);
                    Assert.True(box.Contains(text));
                    // The arrow: from the highlight point (160, 240) to the label; nothing beyond its tip.
                    Assert.Equal(SKColors.Blue, bitmap.GetPixel(250, 240));
                    Assert.Equal(SKColors.Blue, bitmap.GetPixel(box.Left - 4, 240));
                    Assert.Equal(SKColors.Empty, bitmap.GetPixel(150, 240));

                    bitmap = PaintMarkup(view, "Look<by:rev;date:240315093000;status:-1;overlay:{\"Crack\" 0.5 0.5 Arial 12 Black Yellow Red;c:0.75 0.5 0.05 Blue}>");
                    Assert.True(Count(bitmap, SKColors.Red, out _) > 0);
                    // (40, 30) lies on the line from the canvas's corner (0, 0) to the label point (320, 240).
                    Assert.Equal(SKColors.Empty, bitmap.GetPixel(40, 30));
                    // The circle: radius 0.05 of 640 round (480, 240); its top and its right, away from the line.
                    Assert.Equal(SKColors.Blue, bitmap.GetPixel(480, 208));
                    Assert.Equal(SKColors.Blue, bitmap.GetPixel(512, 240));
                    return true;
                });
            }
            finally
            {
                AppHost.Stop(activity);
            }
        }

        /// <summary>A filter chip of the photo log's menu: a view bound to its count follows it.</summary>
        [Fact]
        public void PhotoFilterChip_RefreshesTheViewsBoundToIt()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                var filter = new ViewPhotoFilter { Code = "Accepted", DisplayFilter = PhotoFilter.Accepted, Count = 1 };
                var label = AppHost.OnUi(activity, () => new Label { BindingContext = filter });
                activity.InvokeOnUiThread(() => label.SetBinding(Label.TextProperty, "Count"));
                Assert.Equal("1", label.Text);
                activity.InvokeOnUiThread(() => filter.Count = 3);
                activity.InvokeOnUiThread(() => { });
                Assert.Equal("3", label.Text);
            }
            finally
            {
                AppHost.Stop(activity);
            }
        }

        /// <summary>
        /// Job Info's view model takes the current job and its photo log when another job is
        /// loaded; a view bound to its photo log shows the new job's log.
        /// </summary>
        [Fact]
        public void JobInfoOfAnotherJob_ShowsItsPhotoLog()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                var viewModel = JobInfoViewModel.Instance;
                var label = AppHost.OnUi(activity, () => new Label { BindingContext = viewModel });
                activity.InvokeOnUiThread(() => label.SetBinding(Label.TextProperty, "PhotoLog.Name"));
                foreach (var code in new[] { "JOB00001", "JOB00002" })
                {
                    activity.InvokeOnUiThread(() =>
                    {
                        App.CurrentJob = new Job { Code = code, Name = "Job " + code };
                        App.ViewPhotoLog = new ViewPhotoLog(new PhotoLog { Code = code, Name = "Log of " + code });
                        viewModel.InvalidateJob();
                    });
                    Assert.Equal("Log of " + code, label.Text);
                }
            }
            finally
            {
                activity.InvokeOnUiThread(() => App.CurrentJob = null);
                AppHost.Stop(activity);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NewShellViewModel() => new AppShellViewModel();

        /// <summary>A shell view model replaced by a newer one leaves the newer one as the instance once it is collected.</summary>
        [Fact]
        public void ShellViewModel_ReplacedInstanceLeavesTheLiveOne()
        {
            NewShellViewModel();
            var live = new AppShellViewModel();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Same(live, AppShellViewModel.Instance);
        }

        /// <summary>
        /// The overlay's numbers are dot-decimal as the web site writes them, whatever the device's
        /// culture; a label without a font size is drawn at the label size of the Settings page;
        /// highlights before the first type letter draw nothing, and the label and later typed ones
        /// are drawn.
        /// </summary>
        [Fact]
        public void MarkupOverlay_ReadsDotDecimalsAndLeavesOptionalPartsOut()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                AppHost.OnUi(activity, () =>
                {
                    var markup = "Look<by:rev;date:240315093000;status:-1;overlay:{\"Crack\" 0.5 0.5 Arial Black Yellow Red;0.25 0.5 0.05 Blue,a:0.75 0.5 0.05 Blue}>";
                    var culture = CultureInfo.CurrentCulture;
                    var size = App.LabelTextSize;
                    foreach (var name in new[] { "en-US", "de-DE" })
                    {
                        CultureInfo.CurrentCulture = new CultureInfo(name);
                        App.LabelTextSize = 10;
                        SKBitmap bitmap;
                        try { bitmap = PaintMarkup(new CaptureImageView(), markup); }
                        finally { CultureInfo.CurrentCulture = culture; App.LabelTextSize = size; }
                        Assert.True(Count(bitmap, SKColors.Red, out var box) > 0, name);
                        Assert.InRange(box.MidX, 318, 322);
                        Assert.InRange(box.MidY, 238, 242);
                        Assert.True(Count(bitmap, SKColors.Black, out _) > 0);
                        // No arrow from (160, 240); the typed arrow from (480, 240) reaches the box.
                        Assert.Equal(SKColors.Empty, bitmap.GetPixel(box.Left - 20, 240));
                        Assert.Equal(SKColors.Blue, bitmap.GetPixel(box.Right + 20, 240));
                    }
                    return true;
                });
            }
            finally
            {
                AppHost.Stop(activity);
            }
        }

        /// <summary>
        /// A photo log tile whose count style is unset gives its count badge the caption style, also
        /// one set after the tile is made. The tiles grids take the shared spacing when it is set,
        /// a grid with the default linear layout keeps its own, and a grid no longer referenced (its
        /// page closed) is collected.
        /// </summary>
        [Fact]
        public void TileControls_FollowTheStylesAndSpacingSetOnThem()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                var closed = AppHost.OnUi(activity, () =>
                {
                    var tile = new PhotoLogElementTileView();
                    var style = new Style(typeof(Label));
                    tile.TextStyle = style;
                    Assert.Same(style, AppHost.Descendants(tile).OfType<Label>().Single(l => l.Text == "-1").Style);

                    var linear = new PhotoTilesCollectionView();
                    var grid = new PhotoTilesCollectionView { ItemsLayout = new GridItemsLayout(2, ItemsLayoutOrientation.Vertical) };
                    var spacing = PhotoTilesCollectionView.Spacing;
                    try
                    {
                        PhotoTilesCollectionView.Spacing = spacing + 4;
                        Assert.Equal(spacing + 4, ((GridItemsLayout)grid.ItemsLayout).VerticalItemSpacing);
                    }
                    finally { PhotoTilesCollectionView.Spacing = spacing; }
                    GC.KeepAlive(linear);
                    return NewTilesView();
                });
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                Assert.False(closed.TryGetTarget(out _));
            }
            finally
            {
                AppHost.Stop(activity);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference<PhotoTilesCollectionView> NewTilesView() => new WeakReference<PhotoTilesCollectionView>(new PhotoTilesCollectionView());

        /// <summary>
        /// The capture list, read from the server's JSON as CmdCentralWSClient reads it: the photo
        /// code is the capture code less its "_NN_n" tail, Status maps to PhotoCaptureStatus by value,
        /// "/Date(ms±hhmm)/" gives the local time of the offset, a date in another form none.
        /// </summary>
        [Fact]
        public void CaptureSummaries_FromJson_GivePhotoCodeStatusAndCapturedTime()
        {
            var json = "[{\"Code\":\"NN24A001-A-G1-7_02_1718\",\"CapturedDate\":\"/Date(1710495000000+1000)/\",\"Status\":1,\"FileName\":\"NN24A001-A-G1-7_02_1718.jpg\",\"ExportRotate\":90},"
                + "{\"Code\":\"NN24A001-B-G1-7_10_5\",\"CapturedDate\":\"2024-03-15T09:30:00\",\"Status\":-2},"
                + "{\"Code\":\"NN24A001-B-G1-8_01_6\",\"CapturedDate\":\"/Date(1710495000000-0330)/\",\"Status\":-1}]";
            var summaries = JsonConvert.DeserializeObject<List<PhotoCaptureSummary>>(json);

            Assert.Equal(new[] { "NN24A001-A-G1-7", "NN24A001-B-G1-7", "NN24A001-B-G1-8" }, summaries.ConvertAll(s => s.PhotoCode));
            Assert.Equal(new[] { PhotoCaptureStatus.Accepted, PhotoCaptureStatus.Rejected, PhotoCaptureStatus.Flagged }, summaries.ConvertAll(s => s.Status));
            Assert.Equal(90, summaries[0].ExportRotate);
            Assert.Equal(new DateTime(2024, 3, 15, 19, 30, 0), summaries[0].CapturedDateTime);
            Assert.Null(summaries[1].CapturedDateTime);
            // 09:30 UTC at an offset of -03:30 is 06:00.
            Assert.Equal(new DateTime(2024, 3, 15, 6, 0, 0), summaries[2].CapturedDateTime);
        }

        /// <summary>
        /// The project and template lists arrive as [{"Key": code, "Value": name}] and are read
        /// through SerializeHelper.JsonDeserialize as CmdCentralWSClient reads them; the pickers
        /// show Name and send Code, the aliases of Value and Key. Equal items need both to match.
        /// </summary>
        [Fact]
        public void LookupItems_FromJson_ReadKeyAndValueAsCodeAndName()
        {
            var items = SerializeHelper.JsonDeserialize<List<LookupItem>>("[{\"Key\":\"P1\",\"Value\":\"Pole audit\"},{\"Key\":\"P2\",\"Value\":\"Tower survey\"}]");

            Assert.Equal(new[] { "P1", "P2" }, items.ConvertAll(i => i.Code));
            Assert.Equal(new[] { "Pole audit", "Tower survey" }, items.ConvertAll(i => i.Name));
            Assert.Equal(new LookupItem("P1", "Pole audit"), items[0]);
            Assert.NotEqual(new LookupItem("P1", "Other"), items[0]);
        }

        /// <summary>
        /// The image cache keeps tiles and low-resolution copies in Photos/Cache/Tiles and
        /// Photos/Cache/LoRes, adds ".jpg" to a bare capture code, and asks the web site for
        /// Content/Jobs/{first 8 characters}/Photos/TileLg or LoRes.
        /// </summary>
        [Fact]
        public void ImageCache_KeepsEachResolutionApartAndAsksForTheJobsFolder()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                const string code = "NN24A001-A-G1-7_03_99";
                var loRes = ImageCache.GetLocalFilePath(code + ".jpg", ImageCache.Resolution.LoRes);
                Assert.EndsWith(Path.Combine("Photos", "Cache", "LoRes", code + ".jpg"), loRes);
                Assert.EndsWith(Path.Combine("Photos", "Cache", "Tiles", code + ".jpg"), ImageCache.GetLocalFilePath(code + ".jpg", ImageCache.Resolution.Tile));

                Directory.CreateDirectory(Path.GetDirectoryName(loRes));
                File.WriteAllBytes(loRes, new byte[] { 0xFF, 0xD8 });
                Assert.True(ImageCache.HasLocalCopy(code, ImageCache.Resolution.LoRes));
                Assert.False(ImageCache.HasLocalCopy(code, ImageCache.Resolution.Tile));
                File.Delete(loRes);

                Assert.Equal(AppHost.WebRoot + "/Content/Jobs/NN24A001/Photos/TileLg/" + code + ".jpg", ImageCache.GetFileUrl(code + ".jpg", ImageCache.Resolution.Tile));
                Assert.Equal(AppHost.WebRoot + "/Content/Jobs/NN24A001/Photos/LoRes/" + code + ".jpg", ImageCache.GetFileUrl(code + ".jpg", ImageCache.Resolution.LoRes));
            }
            finally
            {
                AppHost.Stop(activity);
            }
        }

        /// <summary>
        /// The repositories store a tree top-down, each child with its parent's new Id: the blocking
        /// photo log save down to the captures; a job saved with no folder or no log yet is read back
        /// without them; Delete returns once its row is gone. While another connection holds the database,
        /// each lexicon and photo log save fails to its caller.
        /// </summary>
        [Fact]
        public void Repositories_SaveTreesTopDownAndPassOnDatabaseErrors()
        {
            var activity = AppHost.Start(AppHost.WebRoot);
            var other = new SQLiteConnection(Path.Combine(AppHost.FilesDir, App.DatabaseFileName));
            try
            {
                var code = Guid.NewGuid().ToString("N").Substring(0, 8);
                var log = new PhotoLog { Code = code };
                var section = new PhotoLogSection { Code = code + ".A" };
                var set = new PhotoSet { Code = code + ".A.1" };
                var photo = new Photo { Code = code + ".A.1.01" };
                var capture = new PhotoCapture { Code = code + ".A.1.01_00_1" };
                log.AddChild(section);
                section.AddChild(set);
                set.AddChild(photo);
                photo.AddChild(capture);
                PhotoLogsRepository.Save(log, true);
                Assert.Equal(photo.Id, CapturesRepository.Get(capture.Code)?.PhotoId);

                var job = new Job { Code = code, Name = code };
                JobsRepository.SaveAsync(job, true).Wait();
                Assert.Empty(JobsRepository.EagerLoad(job.Id).JobFolders);
                job.JobFolders.Add(new JobFolder { Code = code });
                JobsRepository.SaveAsync(job, true).Wait();
                Assert.Empty(JobsRepository.EagerLoad(job.Id).JobFolders.Single().PhotoLogs);
                Assert.Equal(1, App.Database.Delete(job));
                Assert.Null(JobsRepository.Get(job.Id));

                other.Execute("BEGIN EXCLUSIVE");
                var lexicon = new Lexicon { Code = code };
                Assert.ThrowsAny<Exception>(() => LexiconsRepository.Save(lexicon, true));
                Assert.ThrowsAny<Exception>(() => LexiconsRepository.SaveAsync(lexicon, true).Wait());
                Assert.ThrowsAny<Exception>(() => PhotoLogsRepository.Save(log, true));
                Assert.ThrowsAny<Exception>(() => PhotoLogsRepository.SaveAsync(log, true).Wait());
            }
            finally
            {
                other.Dispose();
                AppHost.Stop(activity);
            }
        }

        /// <summary>
        /// ObservableCollectionFast takes a query over its own items: Reset keeps what it gives,
        /// RemoveRange removes it and AddRange adds it again.
        /// </summary>
        [Fact]
        public void ObservableCollectionFast_TakesAQueryOverItsOwnItems()
        {
            var items = new ObservableCollectionFast<int>(new List<int> { 1, 2, 3, 4 });
            items.Reset(items.Where(i => i > 1));
            Assert.Equal(new[] { 2, 3, 4 }, items);
            items.RemoveRange(items.Where(i => i > 3));
            Assert.Equal(new[] { 2, 3 }, items);
            items.AddRange(items.Where(i => i > 2));
            Assert.Equal(new[] { 2, 3, 3 }, items);
        }

        /// <summary>
        /// An image whose download breaks off partway leaves nothing in the cache, so it is
        /// fetched again and not taken for the image.
        /// </summary>
        [Fact]
        public void ImageCache_KeepsNothingOfADownloadThatBreaksOff()
        {
            // A site that sends the headers and the first half of a 2,048-byte image, then drops.
            var site = new TcpListener(IPAddress.Loopback, 0);
            site.Start();
            var sending = Task.Run(() =>
            {
                using (var client = site.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    stream.Read(new byte[8192], 0, 8192);
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: image/jpeg\r\nContent-Length: 2048\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(new byte[1024], 0, 1024);
                }
            });
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                const string code = "NN24A001-A-G1-7_04_98";
                App.WebRootURL = $"http://127.0.0.1:{((IPEndPoint)site.LocalEndpoint).Port}/";
                Assert.Null(ImageCache.FetchAsync(code, ImageCache.Resolution.LoRes).Result);
                Assert.True(sending.Wait(TimeSpan.FromSeconds(20)));
                Assert.False(ImageCache.HasLocalCopy(code, ImageCache.Resolution.LoRes));
            }
            finally
            {
                site.Stop();
                App.WebRootURL = AppHost.WebRoot;
                AppHost.Stop(activity);
            }
        }

        /// <summary>
        /// Several files uploaded at once, one of a job the web site does not have: the site
        /// refuses that one, and the result is a failure, not success.
        /// </summary>
        [Fact]
        public void Http_UploadOfSeveralFiles_ReportsAFileTheSiteRefuses()
        {
            var folder = Path.Combine(AppHost.Root, "several");
            Directory.CreateDirectory(folder);
            var files = new[] { Path.Combine(folder, AppHost.SampleJob + "_1.xml"), Path.Combine(folder, "ZZ99Z999_1.xml") };
            foreach (var file in files)
                File.WriteAllText(file, "<CaptureMetadata />");
            var activity = AppHost.Start(AppHost.WebRoot);
            try
            {
                Assert.StartsWith("file upload failed.", Http.StartUploadFilesAsync(AppHost.WebRoot + "api/Upload", files).Result);
            }
            finally
            {
                AppHost.Stop(activity);
            }
        }
    }
}
