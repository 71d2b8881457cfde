/*
 * Drives the photo log page of a freshly created site job through its capture flows: taking and
 * keeping a photo, discarding one and then keeping one with a note, capturing in camera-app mode
 * (including a result that arrives while the activity is paused), and completing photos with and
 * without captures. Each test creates a job on the web site with AppHost.NewJobOnSite, starts the
 * app on it and shows the photo log. It then runs view-model commands on the UI thread through the
 * activity and polls with Until for the asynchronous outcome. Results are checked in the app's
 * files under FilesDir (quarantine, tile cache, Transfer Outbox and Sent), in the local
 * repositories, and in the web site's Uploads folder and captures API. Each test stops the
 * activity in finally and then asserts that no UI errors were collected.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Xml.Linq;
using Dravoto.Models.Lib;
using Dravoto.SelteNor;
using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Data;
using Dravoto.SelteNor.Droid;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Pages;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xunit;

namespace Dravoto.Tests
{
    /// <summary>
    /// Issue 9, jobs 1, 2, 3 and 6: a photo taken, discarded, kept with a note, taken with the
    /// camera app and completed, from the photo log page of a new job on the web site, as the app starts.
    /// </summary>
    public class CaptureJobsTests
    {
        /// <summary>
        /// XML namespace of the elements in the capture documents found in Transfer/Sent and in the
        /// web uploads; every Element lookup below is qualified with it, and an unqualified name
        /// would find nothing.
        /// </summary>
        static readonly XNamespace Ns = "http://www.photolog.example";

        /// <summary>
        /// Puts FilesDir in front of the given parts and combines them; for example,
        /// Files("Transfer", "Sent", "x.xml") gives FilesDir/Transfer/Sent/x.xml with the platform
        /// separator.
        /// </summary>
        static string Files(params string[] parts) => Path.Combine(new[] { AppHost.FilesDir }.Concat(parts).ToArray());

        /// <summary>
        /// Polls the condition on the test thread until it returns true or the timeout passes, 20
        /// seconds unless given; it returns false on timeout, so callers wrap it in Assert.True,
        /// often with a message that carries the UI errors.
        /// </summary>
        static bool Until(Func<bool> condition, int seconds = 20) => SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(seconds));

        /// <summary>A photo of the log that has no capture yet (of the series kind asked for).</summary>
        static ViewPhoto FreshPhoto(MainActivity activity, bool series = false) =>
            AppHost.OnUi(activity, () => App.ViewPhotoLog.AllPhotos.First(p => p.CaptureCount == 0 && !p.IsComplete && p.IsSeries == series));

        /// <summary>Taps the photo's tile and presses Capture once the camera is ready; returns the pending file.</summary>
        static string TakePhoto(MainActivity activity, PhotoLogDashboard page, ViewPhoto photo)
        {
            // Taps the photo's tile and waits for the preview of that very photo, lets the UI
            // queue run so the camera is set up, then captures. It returns only once the page is
            // confirming and the pending file exists on disk, so a later Save or Delete always has
            // a real file to act on.
            var vm = page.ViewModel;
            activity.InvokeOnUiThread(() => vm.TileTapCommand.Execute(photo.Code));
            Assert.True(Until(() => vm.IsPreviewing && vm.SelectedPhoto == photo), "The camera preview was not shown.");
            // The camera session is configured on the main looper after the preview is laid out.
            for (var i = 0; i < 5; i++)
                activity.InvokeOnUiThread(() => { });
            activity.InvokeOnUiThread(() => vm.CaptureCommand.Execute(null));
            // The confirming state and the file on disk are awaited together, so the returned path
            // is known to exist when the caller reads it.
            Assert.True(Until(() => vm.IsConfirming && File.Exists(vm.PendingCaptureFilePath)), "No pending photo. " + AppHost.TakeUiErrors());
            return vm.PendingCaptureFilePath;
        }

        [Fact]
        public void TakeAPhotoAndKeepIt()
        {
            // The spliced JPEG is written under AppHost.Root and its path is given to the app
            // through DRAVOTO_CAMERA_JPEG; the EXIF Make and ISOSpeed checked on the sent XML are
            // expected to come from this file.
            var jpeg = Path.Combine(AppHost.Root, "exif.jpg");
            // The camera's JPEG: a picture with the EXIF segment of ModelsTests after its start of image.
            using (var bitmap = new SKBitmap(64, 48))
            {
                var exif = ModelsTests.CreateJpeg();
                var picture = bitmap.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray();
                // The result is the bitmap's two-byte start-of-image marker, then the ModelsTests
                // JPEG without its own first two and last two bytes (its start and end markers),
                // then the rest of the bitmap JPEG. For a 100-byte EXIF file, bytes 2 to 97 are
                // inserted, which is 96 bytes.
                File.WriteAllBytes(jpeg, picture.Take(2).Concat(exif.Skip(2).Take(exif.Length - 4)).Concat(picture.Skip(2)).ToArray());
            }
            Environment.SetEnvironmentVariable("DRAVOTO_CAMERA_JPEG", jpeg);
            // Both coordinates are exact in binary (-35.25 is -35 minus a quarter, 149.125 is 149
            // plus an eighth), so the == and Assert.Equal comparisons on doubles read back from
            // the sensors, the XML and the database can match exactly.
            Environment.SetEnvironmentVariable("DRAVOTO_LATITUDE", "-35.25");
            Environment.SetEnvironmentVariable("DRAVOTO_LONGITUDE", "149.125");
            // With acceleration 0,-1,0, the sent XML is expected to carry Roll -180 and the
            // capture row ExportRotate 270; heading 123 comes back as CompassHeading 123.
            Environment.SetEnvironmentVariable("DRAVOTO_ACCELERATION", "0,-1,0");
            Environment.SetEnvironmentVariable("DRAVOTO_COMPASS_HEADING", "123");
            var job = AppHost.NewJobOnSite();
            var activity = AppHost.StartWithJob(job);
            var page = AppHost.ShowPhotoLog(activity);
            try
            {
                var vm = page.ViewModel;
                var photo = FreshPhoto(activity);
                // The location is polled every five seconds while the page is shown; the page takes
                // each accelerometer reading before this later handler does.
                var accelerated = false;
                EventHandler<AccelerometerChangedEventArgs> reading = (sender, e) => accelerated = true;
                Accelerometer.ReadingChanged += reading;
                // All three inputs are awaited. The later handler's flag shows that an
                // accelerometer reading reached the page, the latitude shows that a location poll
                // has run, and the heading shows that a compass reading arrived.
                var sensed = Until(() => accelerated && Geolocator.LastKnownLocation.Latitude == -35.25 && Geolocator.LastCompassReading.HeadingMagneticNorth == 123);
                // The handler is removed before the assertion and whether or not the wait
                // succeeded, so it does not stay attached after the test.
                Accelerometer.ReadingChanged -= reading;
                Assert.True(sensed, "No location fix or sensor reading.");

                // The photo's section opened by its browser's toggle, on capture tiles ("[]").
                var section = photo.PhotoLogSection;
                // browseTilesLayout holds one browser per section; the wanted toggle is the button
                // bound to ToggleSectionCommand whose parameter is this section's code.
                var browsers = page.FindByName<StackLayout>("browseTilesLayout");
                Button toggle = null;
                // The search is repeated until the button exists, because the browsers may still
                // be building; the button found is kept in toggle through the assignment inside
                // the lambda.
                Assert.True(Until(() => (toggle = AppHost.OnUi(activity, () => AppHost.Descendants(browsers).OfType<Button>().FirstOrDefault(b => b.Command == vm.ToggleSectionCommand && (string)b.CommandParameter == section.Code))) != null));
                activity.InvokeOnUiThread(() => toggle.SendClicked());
                // The "[]" button switches the browsers to capture tiles; the section fills later,
                // so IsPopulated is polled.
                activity.InvokeOnUiThread(() => AppHost.Find<Button>(page, "[]").SendClicked());
                Assert.True(Until(() => section.IsPopulated));

                var pending = TakePhoto(activity, page, photo);
                // The pending capture sits in Photos/Quarantine under a PendingCapture_ name, and
                // no PendingCapture123.jpg is left in the files root.
                Assert.StartsWith(Files("Photos", "Quarantine", "PendingCapture_"), pending);
                Assert.False(File.Exists(Files("PendingCapture123.jpg")));
                var code = vm.CaptureCode;
                // The capture code is the photo code, then _00_ for the first capture of this
                // photo, then a suffix the test does not check; the camera-app test shows a second
                // capture of a photo getting _01_.
                Assert.StartsWith(photo.Code + "_00_", code);
                // A longer tile of the same name left in the cache is replaced as a whole.
                var tile = Files("Photos", "Cache", "Tiles", code + ".jpg");
                Directory.CreateDirectory(Path.GetDirectoryName(tile));
                // 100000 zero bytes are more than the tile the save writes, so a save that only
                // overwrote the start of the file would leave it ending in zeros.
                File.WriteAllBytes(tile, new byte[100000]);

                activity.InvokeOnUiThread(() => vm.SavePendingCaptureCommand.Execute(null));

                // Sending is finished once both the thumbnail and the XML are in Transfer/Sent;
                // after that the pending file is gone and no XML remains in Outbox.
                Assert.True(Until(() => File.Exists(Files("Transfer", "Sent", code + ".jpg.thumb.jpg")) && File.Exists(Files("Transfer", "Sent", code + ".xml"))), "Not uploaded. " + AppHost.TakeUiErrors());
                // A JPEG ends with the end-of-image marker FF D9, so these last two bytes show
                // that the cache file now holds the new tile alone and none of the old zeros.
                Assert.Equal(new byte[] { 0xFF, 0xD9 }, File.ReadAllBytes(tile)[^2..]);
                Assert.False(File.Exists(pending));
                Assert.False(File.Exists(Files("Transfer", "Outbox", code + ".xml")));

                // The sent XML is read back, and its elements are checked against the sensor
                // values set above and the EXIF of the spliced JPEG.
                var xml = XDocument.Load(Files("Transfer", "Sent", code + ".xml")).Root;
                // EventType holds the enum member's name as text and is parsed back; a kept photo
                // is Image, while the note-only completion in CompleteAPhoto is ExceptionCapture.
                Assert.Equal(CaptureEventType.Image, Enum.Parse<CaptureEventType>((string)xml.Element(Ns + "EventType")));
                Assert.Equal(-35.25, (double)xml.Element(Ns + "Latitude"));
                Assert.Equal(149.125, (double)xml.Element(Ns + "Longitude"));
                Assert.Equal(123, (double)xml.Element(Ns + "CompassHeading"));
                Assert.Equal(-180, (double)xml.Element(Ns + "Roll"));
                var exif = xml.Element(Ns + "ExifProperties");
                Assert.Equal("TestCam", (string)exif.Element(Ns + "Make"));
                Assert.Equal(400, (int)exif.Element(Ns + "ISOSpeed"));

                // The capture row links to the photo by its entity id and stores the thumbnail's
                // file name.
                var row = CapturesRepository.Get(code);
                Assert.Equal(photo.InnerEntity.Id, row.PhotoId);
                Assert.Equal(code + ".jpg.thumb.jpg", row.FileName);
                Assert.Equal(-35.25, row.Latitude);
                Assert.Equal(270, row.ExportRotate);
                // The stored photo row is polled until it shows complete: keeping one capture
                // completes a plain photo, unlike the series in CompleteAPhoto.
                Assert.True(Until(() => PhotosRepository.Get(photo.InnerEntity.Id).IsComplete));

                // After the save the page returns to browsing, and the in-memory photo is complete
                // and lists the new capture.
                Assert.True(Until(() => vm.IsBrowsing));
                Assert.True(photo.IsComplete);
                Assert.Contains(photo.ViewCaptures, c => c.Code == code);
                // The kept photo shows among its section's capture tiles.
                Assert.Contains(AppHost.OnUi(activity, () => section.FilteredCaptures.ToList()), c => c.Code == code);

                // The web site holds the thumbnail in the job's Uploads folder, and its captures
                // API lists the code as a JSON "Code" property; .Result blocks the test thread
                // until the request completes.
                Assert.True(File.Exists(Path.Combine(AppHost.WebDataDir, "Jobs", job, "Uploads", code + ".jpg.thumb.jpg")));
                var list = new HttpClient().GetStringAsync(AppHost.WebRoot + "api/Captures/" + job).Result;
                Assert.Contains($"\"Code\":\"{code}\"", list);
            }
            finally
            {
                // The settings are removed in finally even when an assertion failed; setting an
                // environment variable to null deletes it, so later tests run without the test
                // camera and sensor values.
                foreach (var setting in new[] { "DRAVOTO_CAMERA_JPEG", "DRAVOTO_LATITUDE", "DRAVOTO_LONGITUDE", "DRAVOTO_ACCELERATION", "DRAVOTO_COMPASS_HEADING" })
                    Environment.SetEnvironmentVariable(setting, null);
                AppHost.Stop(activity);
            }
            // Checked after Stop, so errors raised while the activity shuts down are caught as
            // well.
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>
        /// A discarded pending photo leaves no file and no capture row and returns the camera to
        /// preview; the next photo of the same photo gets a note that travels to the sent XML, the
        /// capture row and the web listing.
        /// </summary>
        [Fact]
        public void DiscardAPendingPhotoThenKeepOneWithANote()
        {
            var job = AppHost.NewJobOnSite();
            var activity = AppHost.StartWithJob(job);
            var page = AppHost.ShowPhotoLog(activity);
            try
            {
                var vm = page.ViewModel;
                var photo = FreshPhoto(activity);
                var discarded = TakePhoto(activity, page, photo);
                activity.InvokeOnUiThread(() => vm.DeletePendingCaptureCommand.Execute(null));
                // Preview again, an empty (not null) pending path and no pending flag are awaited
                // together.
                Assert.True(Until(() => vm.IsPreviewing && vm.PendingCaptureFilePath == "" && !vm.IsCapturePending), "The camera is not ready again.");
                Assert.False(File.Exists(discarded));
                // No capture row exists for the photo, so discarding writes nothing to the
                // repository.
                Assert.Empty(CapturesRepository.GetListAsync(c => c.PhotoId == photo.InnerEntity.Id).Result);

                TakePhoto(activity, page, photo);
                // The code is read while the second photo is pending; the files it produces in
                // Transfer are named after it.
                var code = vm.CaptureCode;
                var addNoteDialog = page.FindByName<AddNoteDialog>("addNoteDialog");
                var pendingImageView = page.FindByName<CaptureImageView>("pendingImageView");
                activity.InvokeOnUiThread(() => vm.AddNoteCommand.Execute(null));
                // The flag is read straight after the call, relying on InvokeOnUiThread having run
                // the command before it returns.
                Assert.True(vm.IsAddingNote);
                // Setting the dialog's text and saving the note happen in one UI call, so
                // SaveNoteCommand reads the text just set.
                activity.InvokeOnUiThread(() =>
                {
                    addNoteDialog.Text = "Gate chain rusted";
                    vm.SaveNoteCommand.Execute(null);
                });
                // The note already shows on the pending image before the capture is kept.
                Assert.Equal("Gate chain rusted", pendingImageView.Info);
                activity.InvokeOnUiThread(() => vm.SavePendingCaptureCommand.Execute(null));

                Assert.True(Until(() => File.Exists(Files("Transfer", "Sent", code + ".xml"))), "Not uploaded. " + AppHost.TakeUiErrors());
                Assert.Equal("Gate chain rusted", (string)XDocument.Load(Files("Transfer", "Sent", code + ".xml")).Root.Element(Ns + "Notes"));
                Assert.Equal("Gate chain rusted", CapturesRepository.Get(code).Notes);
                var list = new HttpClient().GetStringAsync(AppHost.WebRoot + "api/Captures/" + job).Result;
                // The listing shows the note followed by a suffix starting "<by:appuser;date:".
                // The sent XML and the capture row hold the bare note, so the suffix comes from
                // the site.
                Assert.Contains("Gate chain rusted<by:appuser;date:", list);
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>
        /// Camera-app mode: one capture is kept, then a second is started and the activity is
        /// paused before its result is handled.
        /// </summary>
        [Fact]
        public void TakeAPhotoWithTheCameraApp()
        {
            var job = AppHost.NewJobOnSite();
            var activity = AppHost.StartWithJob(job);
            var page = AppHost.ShowPhotoLog(activity);
            // vm is taken before try so that finally can put the camera mode back.
            var vm = page.ViewModel;
            try
            {
                var photo = FreshPhoto(activity);
                activity.InvokeOnUiThread(() => vm.TileTapCommand.Execute(photo.Code));
                Assert.True(Until(() => vm.IsPreviewing && vm.SelectedPhoto == photo));
                // Switches from basic to advanced camera mode; the Assert that follows reads the
                // flag at once.
                activity.InvokeOnUiThread(() => vm.ToggleCameraModeCommand.Execute(null));
                Assert.True(vm.IsAdvancedCameraMode);

                activity.InvokeOnUiThread(() => vm.AdvancedCaptureCommand.Execute(null));
                Assert.True(Until(() => vm.IsConfirming && File.Exists(vm.PendingCaptureFilePath)), "No pending photo. " + AppHost.TakeUiErrors());
                Assert.StartsWith(Files("Photos", "Quarantine", "PendingCapture_"), vm.PendingCaptureFilePath);
                // As with the basic camera, the pending capture gets a PendingCapture_ name;
                // PendingCapture123.jpg appears only while a result is parked during the pause.
                Assert.False(File.Exists(Files("Photos", "Quarantine", "PendingCapture123.jpg")));
                var code = vm.CaptureCode;
                activity.InvokeOnUiThread(() => vm.SavePendingCaptureCommand.Execute(null));
                Assert.True(Until(() => File.Exists(Files("Transfer", "Sent", code + ".jpg.thumb.jpg"))), "Not uploaded. " + AppHost.TakeUiErrors());
                Assert.Equal(code + ".jpg.thumb.jpg", CapturesRepository.Get(code).FileName);
                // In advanced mode the camera is ready again for the same photo.
                Assert.True(Until(() => vm.IsAdvancedCameraMode && vm.SelectedPhoto == photo && !vm.IsBusy));

                // The camera app covers the activity: its result, parked while paused, reaches the page on resume.
                activity.InvokeOnUiThread(() =>
                {
                    // Capture and Pause run in one UI call, so the activity is already paused when
                    // the camera result comes back.
                    vm.AdvancedCaptureCommand.Execute(null);
                    activity.Pause();
                });
                // An empty UI call lets the work queued by the pause run before the checks.
                activity.InvokeOnUiThread(() => { });
                // While paused, the result is only parked in quarantine as PendingCapture123.jpg,
                // and the page is not confirming yet.
                Assert.True(File.Exists(Files("Photos", "Quarantine", "PendingCapture123.jpg")));
                Assert.False(vm.IsConfirming);
                // Resume is called from the test thread; after it the parked file is moved to a
                // PendingCapture_ name and the page confirms it.
                activity.Resume();
                Assert.True(Until(() => vm.IsConfirming && File.Exists(vm.PendingCaptureFilePath)), "No pending photo after resume. " + AppHost.TakeUiErrors());
                Assert.False(File.Exists(Files("Photos", "Quarantine", "PendingCapture123.jpg")));
                // The first kept capture took _00_, so this second capture of the photo is
                // numbered _01_.
                Assert.StartsWith(photo.Code + "_01_", vm.CaptureCode);
                activity.InvokeOnUiThread(() => vm.DeletePendingCaptureCommand.Execute(null));
                // Deleting the pending photo keeps advanced mode and clears the pending path to an
                // empty string.
                Assert.True(Until(() => vm.IsAdvancedCameraMode && vm.PendingCaptureFilePath == ""));
            }
            finally
            {
                // The camera mode is kept by the view model for the next visit.
                if (vm.CurrentCameraMode != PhotoLogDashboardViewModel.CameraMode.Basic)
                    activity.InvokeOnUiThread(() => vm.ToggleCameraModeCommand.Execute(null));
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }

        /// <summary>
        /// Finds the Complete button by its localised resource text on the UI thread, asserts that
        /// it is enabled, then clicks it; the caller checks what the click led to.
        /// </summary>
        static void PressComplete(MainActivity activity, PhotoLogDashboard page)
        {
            var complete = AppHost.OnUi(activity, () => AppHost.Find<Button>(page, AppHost.Resx("CompleteText")));
            Assert.True(AppHost.OnUi(activity, () => complete.IsEnabled));
            activity.InvokeOnUiThread(() => complete.SendClicked());
        }

        /// <summary>
        /// A series with a kept capture completes only on Complete, and a photo with no captures
        /// completes with a note that is stored and sent as a capture without a file.
        /// </summary>
        [Fact]
        public void CompleteAPhoto()
        {
            var job = AppHost.NewJobOnSite();
            var activity = AppHost.StartWithJob(job);
            var page = AppHost.ShowPhotoLog(activity);
            try
            {
                var vm = page.ViewModel;
                // With captures: a series stays open after its capture until it is completed.
                var series = FreshPhoto(activity, series: true);
                TakePhoto(activity, page, series);
                var code = vm.CaptureCode;
                activity.InvokeOnUiThread(() => vm.SavePendingCaptureCommand.Execute(null));
                // Keeping a capture of a series raises its count to 1 and returns to the preview
                // of the same series rather than to browsing, once sending has finished.
                Assert.True(Until(() => series.CaptureCount == 1 && vm.IsPreviewing && !vm.IsBusy && File.Exists(Files("Transfer", "Sent", code + ".jpg.thumb.jpg"))), "The capture was not kept. " + AppHost.TakeUiErrors());
                // The stored series is still open after its kept capture.
                Assert.False(PhotosRepository.Get(series.InnerEntity.Id).IsComplete);
                PressComplete(activity, page);
                // Completion of the stored row is polled after the click; the in-memory series
                // reports complete as well.
                Assert.True(Until(() => PhotosRepository.Get(series.InnerEntity.Id).IsComplete));
                Assert.True(series.IsComplete);

                // With none, tapped after a completed photo: the zero-capture note is asked for and kept as a capture without a file.
                var photo = FreshPhoto(activity);
                activity.InvokeOnUiThread(() => vm.TileTapCommand.Execute(photo.Code));
                Assert.True(Until(() => vm.IsPreviewing && vm.SelectedPhoto == photo));
                var addNoteDialog = page.FindByName<AddNoteDialog>("addNoteDialog");
                // Pressing Complete on a photo with no captures opens the note dialog, titled with
                // the ZeroCaptureDialogTitle resource, instead of completing at once.
                PressComplete(activity, page);
                Assert.True(vm.IsAddingNote);
                Assert.Equal(AppHost.Resx("ZeroCaptureDialogTitle"), addNoteDialog.Title);
                activity.InvokeOnUiThread(() =>
                {
                    addNoteDialog.Text = "Grounding buried under concrete";
                    vm.SaveNoteCommand.Execute(null);
                });

                // Saving the note creates the capture row asynchronously, so the count is polled
                // until it is 1 and the row is then read with Single.
                Assert.True(Until(() => CapturesRepository.GetListAsync(c => c.PhotoId == photo.InnerEntity.Id).Result.Count == 1));
                var row = CapturesRepository.GetListAsync(c => c.PhotoId == photo.InnerEntity.Id).Result.Single();
                // The row has an empty FileName, as no image was taken, and holds the note; the
                // photo is marked complete by this note alone.
                Assert.Equal("", row.FileName);
                Assert.Equal("Grounding buried under concrete", row.Notes);
                Assert.True(PhotosRepository.Get(photo.InnerEntity.Id).IsComplete);
                Assert.True(Until(() => File.Exists(Files("Transfer", "Sent", row.Code + ".xml"))), "Not uploaded. " + AppHost.TakeUiErrors());
                // The XML is read from the job's Uploads folder on the web site rather than from
                // the app's Sent folder, which shows that it reached the site.
                var xml = XDocument.Load(Path.Combine(AppHost.WebDataDir, "Jobs", job, "Uploads", row.Code + ".xml")).Root;
                Assert.Equal(CaptureEventType.ExceptionCapture, Enum.Parse<CaptureEventType>((string)xml.Element(Ns + "EventType")));
                Assert.Equal("Grounding buried under concrete", (string)xml.Element(Ns + "Notes"));
                // The page is still in preview after the note is kept.
                Assert.True(vm.IsPreviewing);
            }
            finally
            {
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }
    }
}
