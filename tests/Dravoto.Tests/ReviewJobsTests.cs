using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dravoto.SelteNor;
using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Data;
using Dravoto.SelteNor.Droid;
using Dravoto.SelteNor.Pages;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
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
            AppHost.OnUi(activity, () => Shell.Current.GoToAsync("//photolog")).Wait(TimeSpan.FromSeconds(20));
            var page = AppHost.WaitForPage<PhotoLogDashboard>(activity);
            Assert.True(SpinWait.SpinUntil(() => !AppHost.OnUi(activity, () => page.ViewModel.IsBusy), TimeSpan.FromSeconds(20)));
            if (!AppHost.OnUi(activity, () => page.ViewModel.AllPhotoLogSections.Single(s => s.Code == "NN24A001.B").IsExpanded))
                activity.InvokeOnUiThread(() => page.ViewModel.ToggleSectionCommand.Execute("NN24A001.B"));
            Assert.True(SpinWait.SpinUntil(() => AppHost.OnUi(activity, () => page.ViewModel.AllPhotoLogSections.Single(s => s.Code == "NN24A001.B").IsPopulated), TimeSpan.FromSeconds(20)),
                "The section was not shown.");
            return page;
        }

        /// <summary>
        /// Job 4: a tap on the tile of a photo with captures opens the review of its last capture:
        /// its image fetched from the web site into the low-resolution cache, its notes formatted;
        /// previous shows the other capture with its markup painted on the canvas; taps hide the
        /// caption, then the markup and zoom; Close goes back to browsing.
        /// </summary>
        [Fact]
        public void ReviewShowsTheCapturesWithTheirImagesNotesAndMarkup()
        {
            foreach (var code in new[] { Marked, Plain })
                if (File.Exists(LoRes(code))) File.Delete(LoRes(code));
            var activity = AppHost.StartWithSampleJob();
            try
            {
                var page = OpenPhotoLog(activity);
                var vm = page.ViewModel;
                var view = page.FindByName<CaptureImageView>("captureImageView");
                var canvas = AppHost.Descendants(view).OfType<SKCanvasView>().Single();
                var painted = 0;
                canvas.PaintSurface += (sender, e) =>
                {
                    using (var pixels = new SKBitmap(e.Info))
                    {
                        e.Surface.ReadPixels(e.Info, pixels.GetPixels(), e.Info.RowBytes, 0, 0);
                        painted = pixels.Pixels.Count(p => p.Alpha != 0);
                    }
                };

                activity.InvokeOnUiThread(() => vm.TileTapCommand.Execute(Photo));
                activity.InvokeOnUiThread(() => { });
                Assert.True(vm.IsReviewing);
                Assert.Equal(Plain, vm.SelectedCapture.Code);
                Assert.True(SpinWait.SpinUntil(() => File.Exists(LoRes(Plain)) && AppHost.OnUi(activity, () => (view.ImageSource as FileImageSource)?.File) == LoRes(Plain), TimeSpan.FromSeconds(20)),
                    $"The image was not shown: {view.ImageSource}");
                Assert.Contains("Bond bar after cleaning (appuser, ", view.Info);
                Assert.False(view.HasMarkup);
                Assert.Equal(0, painted);

                activity.InvokeOnUiThread(() => vm.ReviewPrevCaptureCommand.Execute(null));
                activity.InvokeOnUiThread(() => { });
                Assert.Equal(Marked, vm.SelectedCapture.Code);
                Assert.True(SpinWait.SpinUntil(() => AppHost.OnUi(activity, () => (view.ImageSource as FileImageSource)?.File) == LoRes(Marked), TimeSpan.FromSeconds(20)));
                Assert.Contains("Earth strap corroded (appuser, ", view.Info);
                Assert.True(view.HasMarkup);
                Assert.True(painted > 0, "The markup was not painted.");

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
    }
}
