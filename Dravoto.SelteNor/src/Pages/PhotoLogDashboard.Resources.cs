/*
 * Holds the string keys and embedded image names the dashboard page looks up, two pieces of static
 * state shared by every instance of the page, and the runtime initializer that builds the page
 * from its XAML. The initializer loads the markup first and then fills each named-element field,
 * so the rest of the page can use those fields only after it has run.
 */
using Dravoto.Models;
using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Pages
{
    public partial class PhotoLogDashboard : BasePage
    {
        /// <summary>
        /// Keys used to look up two layout size values and the capture and photo tile data
        /// templates. Because the class is public, other code can use the same strings instead of
        /// repeating the literals.
        /// </summary>
        public class ResourceKeys
        {
            public const string ReviewImageLayoutWidthRequest = "reviewImageLayoutWidthRequest";
            public const string ReviewImageLayoutHeightRequest = "reviewImageLayoutHeightRequest";

            public const string CaptureTileTemplate = "CaptureTileTemplate";
            public const string PhotoTileTemplate = "PhotoTileTemplate";
        }

        /// <summary>
        /// Manifest names of embedded blank JPEG images. There is one landscape and one portrait
        /// image at each of two sizes, as the width-by-height in each name shows.
        /// </summary>
        private class ResourceIds
        {
            public const string Blank1440x1080 = "Dravoto.SelteNor.Images.Blank_1440x1080.jpg";
            public const string Blank1080x1440 = "Dravoto.SelteNor.Images.Blank_1080x1440.jpg";
            public const string Blank2880x2160 = "Dravoto.SelteNor.Images.Blank_2880x2160.jpg";
            public const string Blank2160x2880 = "Dravoto.SelteNor.Images.Blank_2160x2880.jpg";
        }


        /// <summary>
        /// The field is static, so the flag is shared by every PhotoLogDashboard instance in the
        /// process and is not reset when a new page is created.
        /// </summary>
        private static bool _noNetworkMessageShown = false;

        /// <summary>
        /// The object is static, so any lock taken on it is shared by all instances of the page,
        /// not held per page.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Builds the page's visual tree, then copies each element named in the markup into its
        /// field so the other partial files can use them directly.
        /// </summary>
        private void __InitComponentRuntime()
        {
            // This call must come first, because FindByName can only resolve names once the markup
            // has built the tree. A name that is missing from the markup leaves its field null.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(PhotoLogDashboard));
            Page = this.FindByName<BasePage>("Page");
            captureImageSizerFrame = this.FindByName<Xamarin.Forms.Frame>("captureImageSizerFrame");
            pendingImageLayout = this.FindByName<Xamarin.Forms.StackLayout>("pendingImageLayout");
            pendingImageView = this.FindByName<Dravoto.SelteNor.Controls.CaptureImageView>("pendingImageView");
            reviewLayout = this.FindByName<Xamarin.Forms.RelativeLayout>("reviewLayout");
            reviewImageLayout = this.FindByName<Xamarin.Forms.StackLayout>("reviewImageLayout");
            reviewImageFrame = this.FindByName<Xamarin.Forms.Frame>("reviewImageFrame");
            captureImageLayoutGrid = this.FindByName<Xamarin.Forms.Grid>("captureImageLayoutGrid");
            captureImageView = this.FindByName<Dravoto.SelteNor.Controls.CaptureImageView>("captureImageView");
            captureTapFrame = this.FindByName<Xamarin.Forms.Frame>("captureTapFrame");
            reviewBottomCommandBar = this.FindByName<Xamarin.Forms.StackLayout>("reviewBottomCommandBar");
            previewingLayout = this.FindByName<Xamarin.Forms.RelativeLayout>("previewingLayout");
            livePreviewLayout = this.FindByName<Xamarin.Forms.ContentView>("livePreviewLayout");
            cameraViewLayout = this.FindByName<Xamarin.Forms.StackLayout>("cameraViewLayout");
            photoSelectLayoutGrid = this.FindByName<Xamarin.Forms.Grid>("photoSelectLayoutGrid");
            photoSetSelectPanel = this.FindByName<Xamarin.Forms.ContentView>("photoSetSelectPanel");
            photoSetSelectGrid = this.FindByName<Xamarin.Forms.Grid>("photoSetSelectGrid");
            sectionFilterPickerGrid = this.FindByName<Xamarin.Forms.Grid>("sectionFilterPickerGrid");
            selectedSectionFilterPicker = this.FindByName<Xamarin.Forms.CollectionView>("selectedSectionFilterPicker");
            sectionFilterPicker = this.FindByName<Xamarin.Forms.CollectionView>("sectionFilterPicker");
            sectionPickerGrid = this.FindByName<Xamarin.Forms.Grid>("sectionPickerGrid");
            selectedSectionPicker = this.FindByName<Xamarin.Forms.CollectionView>("selectedSectionPicker");
            sectionPicker = this.FindByName<Xamarin.Forms.CollectionView>("sectionPicker");
            photoSetFilterPickerGrid = this.FindByName<Xamarin.Forms.Grid>("photoSetFilterPickerGrid");
            selectedPhotoSetFilterPicker = this.FindByName<Xamarin.Forms.CollectionView>("selectedPhotoSetFilterPicker");
            photoSetFilterPicker = this.FindByName<Xamarin.Forms.CollectionView>("photoSetFilterPicker");
            photoSetPickerGrid = this.FindByName<Xamarin.Forms.Grid>("photoSetPickerGrid");
            selectedPhotoSetPicker = this.FindByName<Xamarin.Forms.CollectionView>("selectedPhotoSetPicker");
            photoSetPicker = this.FindByName<Xamarin.Forms.CollectionView>("photoSetPicker");
            browseTilesPanel = this.FindByName<Xamarin.Forms.ContentView>("browseTilesPanel");
            browseTilesView = this.FindByName<Xamarin.Forms.ScrollView>("browseTilesView");
            browseTilesLayout = this.FindByName<Xamarin.Forms.StackLayout>("browseTilesLayout");
            addNoteDialog = this.FindByName<Dravoto.SelteNor.Controls.AddNoteDialog>("addNoteDialog");
        }
    }
}
