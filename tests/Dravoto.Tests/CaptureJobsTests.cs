using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Xml.Linq;
using Dravoto.SelteNor;
using Dravoto.SelteNor.Data;
using Dravoto.SelteNor.Droid;
using Dravoto.SelteNor.Pages;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using SkiaSharp;
using Xunit;

namespace Dravoto.Tests
{
    /// <summary>
    /// Issue 9, jobs 1, 2, 3 and 6: a photo taken, discarded, kept with a note, taken with the
    /// camera app and completed, from the photo log page of the sample job, as the app starts.
    /// </summary>
    public class CaptureJobsTests
    {
        static readonly XNamespace Ns = "http://www.photolog.example";

        static string Files(params string[] parts) => Path.Combine(new[] { AppHost.FilesDir }.Concat(parts).ToArray());

        static bool Until(Func<bool> condition, int seconds = 20) => SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(seconds));

        /// <summary>A photo of the log that has no capture yet and is no series; each test takes its own.</summary>
        static ViewPhoto FreshPhoto(MainActivity activity, bool series = false) =>
            AppHost.OnUi(activity, () => App.ViewPhotoLog.AllPhotos.First(p => p.CaptureCount == 0 && !p.IsComplete && p.IsSeries == series));

        /// <summary>Taps the photo's tile and presses Capture once the camera is ready; returns the pending file.</summary>
        static string TakePhoto(MainActivity activity, PhotoLogDashboard page, ViewPhoto photo)
        {
            var vm = page.ViewModel;
            activity.InvokeOnUiThread(() => vm.TileTapCommand.Execute(photo.Code));
            Assert.True(Until(() => vm.IsPreviewing && vm.SelectedPhoto == photo), "The camera preview was not shown.");
            // The camera session is configured on the main looper after the preview is laid out.
            for (var i = 0; i < 5; i++)
                activity.InvokeOnUiThread(() => { });
            activity.InvokeOnUiThread(() => vm.CaptureCommand.Execute(null));
            Assert.True(Until(() => vm.IsConfirming && File.Exists(vm.PendingCaptureFilePath)), "No pending photo. " + AppHost.TakeUiErrors());
            return vm.PendingCaptureFilePath;
        }

        [Fact]
        public void TakeAPhotoAndKeepIt()
        {
            var jpeg = Path.Combine(AppHost.Root, "exif.jpg");
            // The camera's JPEG: a picture with the EXIF segment of ModelsTests after its start of image.
            using (var bitmap = new SKBitmap(64, 48))
            {
                var exif = ModelsTests.CreateJpeg();
                var picture = bitmap.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray();
                File.WriteAllBytes(jpeg, picture.Take(2).Concat(exif.Skip(2).Take(exif.Length - 4)).Concat(picture.Skip(2)).ToArray());
            }
            Environment.SetEnvironmentVariable("DRAVOTO_CAMERA_JPEG", jpeg);
            Environment.SetEnvironmentVariable("DRAVOTO_LATITUDE", "-35.25");
            Environment.SetEnvironmentVariable("DRAVOTO_LONGITUDE", "149.125");
            Environment.SetEnvironmentVariable("DRAVOTO_ACCELERATION", "0,-1,0");
            Environment.SetEnvironmentVariable("DRAVOTO_COMPASS_HEADING", "123");
            var page = AppHost.StartWithSampleJob(out var activity);
            try
            {
                var vm = page.ViewModel;
                var photo = FreshPhoto(activity);
                // The location is polled every five seconds while the page is shown.
                Assert.True(Until(() => Dravoto.SelteNor.Lib.Geolocator.LastKnownLocation.Latitude == -35.25), "No location fix.");

                var pending = TakePhoto(activity, page, photo);
                Assert.StartsWith(Files("Photos", "Quarantine", "PendingCapture_"), pending);
                Assert.False(File.Exists(Files("PendingCapture123.jpg")));
                var code = vm.CaptureCode;
                Assert.StartsWith(photo.Code + "_00_", code);

                activity.InvokeOnUiThread(() => vm.SavePendingCaptureCommand.Execute(null));

                Assert.True(Until(() => File.Exists(Files("Transfer", "Sent", code + ".jpg.thumb.jpg")) && File.Exists(Files("Transfer", "Sent", code + ".xml"))), "Not uploaded. " + AppHost.TakeUiErrors() + string.Join("\n", Directory.GetFiles(AppHost.FilesDir, "*", SearchOption.AllDirectories)) + " alert:" + activity.ShownAlert?.Title + activity.ShownAlert?.Message);
                Assert.True(File.Exists(Files("Photos", "Cache", "Tiles", code + ".jpg")));
                Assert.Empty(Directory.GetFiles(Files("Photos", "Quarantine")));
                Assert.False(File.Exists(Files("Transfer", "Outbox", code + ".xml")));

                var xml = XDocument.Load(Files("Transfer", "Sent", code + ".xml")).Root;
                Assert.Equal("ImageCapture", (string)xml.Element(Ns + "EventType"));
                Assert.Equal(-35.25, (double)xml.Element(Ns + "Latitude"));
                Assert.Equal(149.125, (double)xml.Element(Ns + "Longitude"));
                Assert.Equal(123, (double)xml.Element(Ns + "CompassHeading"));
                Assert.Equal(-180, (double)xml.Element(Ns + "Roll"));
                var exif = xml.Element(Ns + "ExifProperties");
                Assert.Equal("TestCam", (string)exif.Element(Ns + "Make"));
                Assert.Equal(400, (int)exif.Element(Ns + "ISOSpeed"));

                var row = CapturesRepository.Get(code);
                Assert.Equal(photo.InnerEntity.Id, row.PhotoId);
                Assert.Equal(code + ".jpg.thumb.jpg", row.FileName);
                Assert.Equal(-35.25, row.Latitude);
                Assert.Equal(270, row.ExportRotate);
                Assert.True(Until(() => PhotosRepository.Get(photo.InnerEntity.Id).IsComplete));

                Assert.True(Until(() => vm.IsBrowsing));
                Assert.True(photo.IsComplete);
                Assert.Contains(photo.ViewCaptures, c => c.Code == code);

                Assert.True(File.Exists(Path.Combine(AppHost.WebDataDir, "Jobs", AppHost.SampleJob, "Uploads", code + ".jpg.thumb.jpg")));
                var list = new HttpClient().GetStringAsync(AppHost.WebRoot + "api/Captures/" + AppHost.SampleJob).Result;
                Assert.Contains($"\"Code\":\"{code}\"", list);
            }
            finally
            {
                foreach (var setting in new[] { "DRAVOTO_CAMERA_JPEG", "DRAVOTO_LATITUDE", "DRAVOTO_LONGITUDE", "DRAVOTO_ACCELERATION", "DRAVOTO_COMPASS_HEADING" })
                    Environment.SetEnvironmentVariable(setting, null);
                AppHost.Stop(activity);
            }
            Assert.Equal("", AppHost.TakeUiErrors());
        }
    }
}
