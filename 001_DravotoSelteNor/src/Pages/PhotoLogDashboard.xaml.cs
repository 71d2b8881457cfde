using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Dravoto.SelteNor.Controls;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Lib.Behaviors;
using Dravoto.SelteNor.Pages.PageSettings;
using Dravoto.SelteNor.Services;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.Constants;
using Dravoto.Models.PhotoLogModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Dravoto.Models.Lib;
using Dravoto.Models;
using Dravoto.SelteNor.Resources;
using SkiaSharp.Views.Forms;
using Command = Xamarin.Forms.Command;
using Image = Xamarin.Forms.Image;
using MenuItem = Xamarin.Forms.MenuItem;
using AppResources = Dravoto.SelteNor.Resources.AppResources;
using PageMode = Dravoto.SelteNor.ViewModels.Constants.PageMode;
using MagicGradients;
using static Dravoto.SelteNor.ViewModels.PhotoLogDashboardViewModel;
using Dravoto.SelteNor.Models;
using PhotoLogViewModels = Dravoto.SelteNor.ViewModels.PhotoLogViewModels;

namespace Dravoto.SelteNor.Pages
{
    [QueryProperty(nameof(Prefilter), "filter")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoLogDashboard : BasePage
    {
        public string Prefilter
        {
            get => _prefilter;
            set
            {
                // The query value arrives URL-escaped and is unescaped before it is matched
                // against filter codes. An empty value applies no filter.
                _prefilter = Uri.UnescapeDataString(value);
                if (!string.IsNullOrEmpty(_prefilter))
                {
                    // If no display filter has a matching code, null is passed to
                    // ApplyDisplayFilter.
                    ViewFilter filter = App.ViewPhotoLog.AllDisplayFilters.FirstOrDefault(e => e.Code == _prefilter);
                    ApplyDisplayFilter(filter, true);
                    ExpandAllSections();
                }
            }
        }

        private string _prefilter = "";
        private List<FlashState> desiredFlashStateOrder = new List<FlashState> { FlashState.Auto, FlashState.Off, FlashState.On };

        TapGestureRecognizer _tapGesture;
        TapGestureRecognizer _tap2Gesture;
        TapGestureRecognizer _imageTapGesture;
        TapGestureRecognizer _pickerTapGesture;
        PinchGestureRecognizer _previewPinchGesture;

        private LongPressBehavior _longPressBehavior;
        private volatile bool _isLongPressActive = false;
        private bool _isInitializing;
        private LiveCamera2Preview _cameraPreview;
        private PinchToZoomContainer _pinchToZoom = null;
        private View _unzoomedView = null;
        private bool _zeroCaptureApprovalPending = false;
        private bool _wasToggledPickers = false;
        private volatile int _callLevel = 0;
        private volatile bool _selectionInProgress = false;
        /// <summary>
        /// The view model is static, so it is shared by every instance of this page and outlives
        /// any one of them. ResetPage clears it so the next read fetches the singleton again and
        /// rebinds the commands.
        /// </summary>
        private static PhotoLogDashboardViewModel c_viewModel;
        public PhotoLogDashboardViewModel ViewModel
        {
            get
            {
                if (c_viewModel == null)
                {
                    c_viewModel = PhotoLogDashboardViewModel.Instance;
                    // Commands are set up only on the first read after a reset. Later pages reuse
                    // the same bound commands.
                    SetupCommands();
                }
                return c_viewModel;
            }
            private set => c_viewModel = value;
        }

        public static void ResetPage()
        {
            c_viewModel = null;
        }

        public App App
        {
            get => Dravoto.SelteNor.App.Instance;
        }

        public PhotoLogDashboard()
        {
            InitializeComponent();

            ViewModel.IsBusy = true;

            LoadControlStyles();

            _tapGesture = new TapGestureRecognizer();

            InitializePageSettings();


            ViewModel.CurrentMode = PageMode.Browsing;
            ViewModel.IsBusy = false;
        }


        private void InitializePageSettings()
        {
        }


        private void LoadControlStyles()
        {
        }

        internal override void OnAppResume()
        {
            base.OnAppResume();
            // Any modal page is popped on resume and on sleep, so the page never comes back with a
            // modal still open over it.
            Device.BeginInvokeOnMainThread(() =>
            {
                _ = Navigation.PopModalAsync(false);
            });
        }

        internal override void OnAppSleep()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _ = Navigation.PopModalAsync(false);
            });
            base.OnAppSleep();
        }

        private void PopulatePickers()
        {
            var logModel = ViewModel.ViewPhotoLog;

            // Populate sections and the section filter picker.
            PopulateSectionPickers(logModel);

            // The preferred photo code comes from the App variable
            if (!string.IsNullOrEmpty(App.SelectedPhotoCode))
            {
                // A stored photo code that matches no photo leaves the pickers and the selection
                // unchanged.
                ViewPhoto photo = ViewModel.ViewPhotoLog.AllPhotos.Find(e => e.Code == App.SelectedPhotoCode);
                if (photo != null)
                {
                    if (!string.IsNullOrEmpty(photo.PhotoLogSection.FilterCode))
                    {
                        // First throws if a section's filter code has no matching display filter.
                        // The section must be selected before the photo set pickers are filled for
                        // it.
                        var clickedItem = ViewModel.DisplaySectionFilters.First(e => e.Code == photo.PhotoLogSection.FilterCode);
                        ViewModel.SetSelectedDisplaySectionFilter(clickedItem);
                    }
                    ViewModel.SetSelectedDisplaySection(photo.PhotoLogSection);
                    PopulatePhotoSetPickers(photo.PhotoLogSection);
                    if (!string.IsNullOrEmpty(photo.PhotoSet.FilterCode))
                    {
                        var aFilter = ViewModel.DisplayPhotoSetFilters.First(e => e.Code == photo.PhotoSet.FilterCode);
                        ViewModel.SetSelectedDisplayPhotoSetFilter(aFilter);
                    }
                    ViewModel.SetSelectedDisplayPhotoSet(photo.PhotoSet);
                    ViewModel.SetDisplayPhotos(photo.PhotoSet);
                    ViewModel.SelectedPhoto = photo;

                    RefreshPickerWidths();
                }
            }
            else
            {
                // With no preferred code, the first photo of the first set of the first section is
                // shown. When the log, its first section or that set is empty, none is shown.
                ViewPhoto photo = ViewModel.ViewPhotoLog.ViewPhotoLogSections.FirstOrDefault()?.ViewPhotoSets.FirstOrDefault()?.ViewPhotos.FirstOrDefault();
                if (photo != null)
                {
                    ViewModel.SetDisplayPhotos(photo.PhotoSet);
                    ViewModel.SelectedPhoto = photo;
                }
                RefreshPickerWidths();
            }
        }

        private void InitializeExpandedSections()
        {
            ViewModel.ExpandedSections.Clear();
            ViewModel.ExpandedSections.AddRange(ViewModel.AllPhotoLogSections.Where(e => e.IsExpanded));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This is queued to run after the synchronous setup below, so the busy flag is raised
            // only once that setup has finished.
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IStatusBar>().HideStatusBar();
                ViewModel.IsBusy = true;
            });

            // The flag stays true until the queued block at the end of this method runs, which
            // covers the whole synchronous setup.
            _isInitializing = true;

            SetupDirectories();

            PhotoLogDashboardViewModel.Instance.RefreshSectionControls(ViewModel.ViewPhotoLog, Resources);

            PopulatePickers();
            
            AddAllSectionControls();

            InitializeControls();

            SetPageMode(PageMode.Browsing);

            captureImageView.OnAppearing();

            // Each photo's select command is rebound on every appearance, because the view model
            // instance can be replaced after a reset.
            foreach (ViewPhoto photo in ViewModel.ViewPhotoLog.AllPhotos)
            {
                photo.SelectCommand = ViewModel.SelectPhotoCommand;
            }

            AddEventHandlers();

            if (ViewModel.BrowseTilesSpan <= 1)
            {
                int span = (int)Math.Floor(App.ScreenWidth / App.ScreenDensity / ViewModel.BrowseTileWidth);
                SetTilesSpan(span);
            }
            else
            {
                SetTilesSpan(ViewModel.BrowseTilesSpan);
            }

            StartMonitors();

            // Start incremental expansion
            Device.BeginInvokeOnMainThread(() =>
            {
                // The first section is expanded only when nothing is already expanded, so sections
                // left open earlier stay as they were.
                if (ViewModel.ExpandedSections.Count() == 0)
                {
                    ExpandFirstSection();
                }
                ViewModel.IsBusy = false;
                _isInitializing = false;
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            captureImageView.OnDisappearing();
            StopMonitors();
            RemoveEventHandlers();
            // Sections are collapsed when the page leaves. The next OnAppearing then expands the
            // first section again.
            CollapseAllSections();
            DependencyService.Get<IStatusBar>().ShowStatusBar();
        }

        protected override bool OnBackButtonPressed()
        {
            // Should at minimum return to the browsing state, else return the true base class call
            if (ViewModel.IsBusy)
                return true;
            if (ViewModel.IsPreviewing)
            {
                CollapsePhotoSetPickersPanel(true);
                SetPageMode(PageMode.Browsing);
                return true;
            }
            if (ViewModel.IsReviewing)
            {
                CollapsePhotoSetPickersPanel(true);
                SetPageMode(ViewModel.LastMode);
                return true;
            }
            if (ViewModel.IsConfirming)
            {
                HidePhotoCaptureReview();
                SetPageMode(PageMode.Previewing);
                return true;
            }
            return base.OnBackButtonPressed();
        }

        private void SetupDirectories()
        {
            FileHelper helper = new FileHelper();
            string dirname;

            // The placeholder file name exists only so its directory part can be taken. The file
            // itself is never created.
            dirname = helper.GetLocalFilePath("dummy.tst", "Photos", "Quarantine");
            if (!Directory.Exists(Path.GetDirectoryName(dirname)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dirname));
            }

            dirname = helper.GetLocalFilePath("dummy.tst", "Photos", "Cache/Tiles");
            if (!Directory.Exists(Path.GetDirectoryName(dirname)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dirname));
            }

            dirname = helper.GetLocalFilePath("dummy.tst", "Photos", "Workarea");
            if (!Directory.Exists(Path.GetDirectoryName(dirname)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dirname));
            }

            dirname = helper.GetLocalFilePath("dummy.tst", "Transfer", "Outbox");
            if (!Directory.Exists(Path.GetDirectoryName(dirname)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dirname));
            }

            dirname = helper.GetLocalFilePath("dummy.tst", "Transfer", "Sent");
            if (!Directory.Exists(Path.GetDirectoryName(dirname)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dirname));
            }
        }

        private void AddEventHandlers()
        {
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;

            // RemoveEventHandlers sets these recognizers to null, so they are rebuilt here on each
            // appearance. Only the double-tap recognizer is never attached or cleared.
            if (_tapGesture == null)
            {
                _tapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                };
            }

            if (_tap2Gesture == null)
            {
                _tap2Gesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 2
                };
            }

            if (_previewPinchGesture == null)
            {
                _previewPinchGesture = new PinchGestureRecognizer();
            }

            // The recognizers are added on every appearance. This relies on RemoveEventHandlers
            // detaching them first, or duplicates would build up.
            cameraViewLayout.GestureRecognizers.Add(_tapGesture);

            if (_imageTapGesture == null)
            {
                _imageTapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = ViewModel.ImageTapCommand
                };
            }
            captureTapFrame.GestureRecognizers.Add(_imageTapGesture);

            if (_pickerTapGesture == null)
            {
                _pickerTapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                    Command = ViewModel.HidePickersCommand
                };
            }
            photoSetPicker.GestureRecognizers.Add(_pickerTapGesture);

            previewingLayout.GestureRecognizers.Add(_previewPinchGesture);
            _previewPinchGesture.PinchUpdated += _previewPinchGesture_PinchUpdated;
            ViewModel.ImageAvailable += ViewModel_ImageAvailable;
            Accelerometer.ReadingChanged += Accelerometer_ReadingChanged;

            App.OnPhotoReviewUpdateReceived += App_OnPhotoReviewUpdateReceived;
            LayoutChanged += ReviewDashboard_LayoutChanged;

            ViewModel.AddEventHandlers();
        }

        private void _previewPinchGesture_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
        }

        private void _pinchGesture_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
        }

        private void RemoveEventHandlers()
        {
            ViewModel.RemoveEventHandlers();

            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            // Every handler added in AddEventHandlers has to be removed here. Static sources such
            // as Accelerometer and App would otherwise keep this page alive.
            if (_previewPinchGesture != null)
            {
                previewingLayout.GestureRecognizers.Remove(_previewPinchGesture);
                _previewPinchGesture.PinchUpdated -= _previewPinchGesture_PinchUpdated;
                _previewPinchGesture = null;
            }
            if (_tapGesture != null)
            {
                cameraViewLayout.GestureRecognizers.Remove(_tapGesture);
                _tapGesture = null;
            }
            if (_imageTapGesture != null)
            {
                captureTapFrame.GestureRecognizers.Remove(_imageTapGesture);
                _imageTapGesture = null;
            }
            if (_pickerTapGesture != null)
            {
                photoSetPicker.GestureRecognizers.Remove(_pickerTapGesture);
                _pickerTapGesture = null;
            }
            ViewModel.ImageAvailable -= ViewModel_ImageAvailable;
            Accelerometer.ReadingChanged -= Accelerometer_ReadingChanged;
            App.OnPhotoReviewUpdateReceived -= App_OnPhotoReviewUpdateReceived;
            LayoutChanged -= ReviewDashboard_LayoutChanged;
        }

        /// <summary>
        /// OnDisplayInfoChanged variation
        /// </summary>
        private void ReviewDashboard_LayoutChanged(object sender, EventArgs e)
        {
            App.RefreshScreenMetrics();
            // The value is read and discarded, so only the side effects of the getter matter here.
            _ = ViewModel.BrowseTileWidth;
            // Portrait (rotation 0 or 180) gets 3 tiles per row and landscape gets 7. This
            // replaces any span computed in OnAppearing once a layout change arrives.
            ViewModel.BrowseTilesSpan = App.ScreenRotation == DisplayRotation.Rotation0 || App.ScreenRotation == DisplayRotation.Rotation180 ? 3 : 7;
            // The 170 is subtracted from the screen height in device-independent units. Example: a
            // height of 2000 px at density 2 gives a maximum tile view height of 1000 - 170 = 830.
            TilesViewSettings.MaximumHeight = App.ScreenHeight / App.ScreenDensity - 170;
            ViewModel.InvalidateScreenOrientation();
            foreach (PhotoLogViewModels.ViewPhotoLogSection section in ViewModel.ExpandedSections)
            {
                section.Invalidate();
            }
        }

        /// <summary>
        /// Size image, layout and preview controls based on captureImageSizerFrame width
        /// </summary>
        private void ResizeImageControls()
        {
            double h = captureImageSizerFrame.Height;
            double w = captureImageSizerFrame.Width;
            if (App.ScreenRotation == DisplayRotation.Rotation0 || App.ScreenRotation == DisplayRotation.Rotation180)
            {
                // In portrait the height is forced to a 4:3 ratio of the width. Example: a width
                // of 300 gives a height of 400. In landscape the measured frame height is kept.
                h = w * 4 / 3;
            }
            // A width of 10 or less is taken as not yet laid out, so nothing is resized until a
            // real width arrives.
            if (w > 10)
            {
                Resources["reviewImageLayoutWidthRequest"] = w;
                if (_cameraPreview != null)
                {
                    _cameraPreview.WidthRequest = w;
                    _cameraPreview.HeightRequest = h;
                }
            }
        }

        private void App_OnPhotoReviewUpdateReceived(string id, int status, string newNote, string overlayMetadata, int exportRotate, string formattedNotes, string allNotes)
        {
            // This receiving client controls entire photo capture approval process.
            if (id.StartsWith(App.CurrentPhotoLog.Code))
            {
                // The raw int is cast without a range check. A value outside the enum falls
                // through to the default case and leaves IsComplete unchanged.
                PhotoCaptureStatus pcs = (PhotoCaptureStatus)status;
                ViewPhotoCapture captureMatch = App.ViewPhotoLog.AllPhotoCaptures
                    .Where(e => e.Code == id)
                    .FirstOrDefault();
                if (captureMatch != null)
                {
                    ViewPhoto owner = captureMatch.Owner;
                    switch (pcs)
                    {
                        case PhotoCaptureStatus.Captured:
                        case PhotoCaptureStatus.Confirmed:
                            // Only an Approved status sets the owning photo complete. Captured,
                            // Confirmed and Deleted all clear it again.
                            if (owner.IsComplete)
                            {
                                owner.IsComplete = false;
                            }
                            break;
                        case PhotoCaptureStatus.Approved:
                            owner.IsComplete = true;
                            break;
                        case PhotoCaptureStatus.Deleted:
                            if (owner.IsComplete)
                            {
                                owner.IsComplete = false;
                            }
                            break;
                        default:
                            break;
                    }
                    // Update the appearance of the ViewPhotoCapture and ViewPhoto itself
                    captureMatch.Invalidate();
                    // If the filter is anything but all landscape vs. portrait,
                    // then we need to check if we need to refresh the label sections
                    if (ViewModel.AllDisplayPhotoFilter != PhotoFilter.All)
                    {
                        // Only the owner's section is re-evaluated. A section left with zero
                        // filtered photos is collapsed to height 0, and -1 restores its automatic
                        // height.
                        PhotoLogViewModels.ViewPhotoLogSection section = owner.PhotoLogSection;
                        section.IsFilteredIn = section.FilteredPhotoCount != 0;
                        SectionBrowserView sectionBrowser = ViewModel.SectionBrowsers
                            .Where(e => e.BindingContext == section)
                            .FirstOrDefault();
                        if (sectionBrowser != null)
                        {
                            if (!section.IsFilteredIn)
                            {
                                sectionBrowser.HeightRequest = 0;
                            }
                            else
                            {
                                sectionBrowser.HeightRequest = -1;
                            }
                        }
                    }
                }

                // The getter is read and discarded, so any refresh of the capture under review
                // depends on the getter's side effects.
                if (ViewModel.IsReviewing)
                {
                    _ = ViewModel.SelectedCapture;
                }
            }
        }

        private void OnLongPressed(object sender, EventArgs e)
        {
            if (!_isLongPressActive)
            {
                _isLongPressActive = true;
            }
        }

        private void StartMonitors()
        {
            if (!Accelerometer.IsMonitoring)
            {
                Accelerometer.Start(SensorSpeed.Default);
            }
            Geolocator.Start();
            StartLivePreview();
        }

        private void StopMonitors()
        {
            if (Accelerometer.IsMonitoring)
            {
                Accelerometer.Stop();
            }
            Geolocator.Stop();
            StopLivePreview();
        }

        private Vector3 LastAcceleration { get; set; }

        private void Accelerometer_ReadingChanged(object sender, AccelerometerChangedEventArgs e)
        {
            AccelerometerData data = e.Reading;
            LastAcceleration = data.Acceleration;
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PhotoLogDashboardViewModel.SectionBrowsers))
            {
                AddAllSectionControls();
            }
        }

        private void PopulateSectionPickers(ViewPhotoLog photoLog)
        {
            var allSectionsList = photoLog.ViewPhotoLogSections;
            var sectionFilterMenu = ViewPhotoLogSection.GetDistinctFilters(allSectionsList);

            if (sectionFilterMenu.Count() > 0)
            {
                ViewFilter inFocusFilter = null;
                var displayFilters = new ObservableCollection<ViewFilter>();

                foreach (var filterItem in sectionFilterMenu)
                {
                    var filteredSectionsList = ViewPhotoLogSection.ApplyFilter(allSectionsList, filterItem.Key);
                    var newFilter = new ViewFilter { Code = filterItem.Key, Text = filterItem.Value, FilteredItems = filteredSectionsList };

                    displayFilters.Add(newFilter);
                }

                // This loop only takes the first filter. If the menu is not empty, that first
                // filter is the one shown.
                foreach (var filter in displayFilters)
                {
                    inFocusFilter = filter;
                    break;
                }

                ViewModel.SetDisplaySectionFilters(displayFilters);
                ViewModel.SetDisplaySections(inFocusFilter.FilteredItems);
            }
            else
            {
                ViewModel.SetDisplaySections(allSectionsList);
            }
        }

        private void PopulatePhotoSetPickers(ViewPhotoLogSection section)
        {
            var allPhotoSetsList = section.ViewPhotoSets;
            var photoSetFilterMenu = ViewPhotoSet.GetDistinctFilters(allPhotoSetsList);
          
            if (photoSetFilterMenu.Count() > 0)
            {
                ViewFilter inFocusFilter = null;
                var displayFilters = new List<ViewFilter>();

                foreach (var filterItem in photoSetFilterMenu)
                {
                    var filteredPhotoSetsList = ViewPhotoSet.ApplyFilter(allPhotoSetsList, filterItem.Key);
                    var newFilter = new ViewFilter { Parent = section, Code = filterItem.Key, Text = filterItem.Value, FilteredItems = filteredPhotoSetsList  };

                    displayFilters.Add(newFilter);
                }

                // If a section has no photo-set filters, the else branch throws, so every section
                // shown must produce at least one filter.
                inFocusFilter = displayFilters.First();
                ViewModel.SetDisplayPhotoSetFilters(displayFilters);
                ViewModel.SetSelectedDisplayPhotoSetFilter(inFocusFilter);
            }
            else
            {
                throw new Exception();
            }

        }

        private void SetSelectedPhoto(ViewPhoto photo)
        {
            // The selection is applied on the main thread, because the command CanExecute states
            // are read by bound controls.
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.SelectedPhoto = photo;
                photo.IsSelected = true;
                ViewModel.ReviewCapturesCommand.ChangeCanExecute();
                ViewModel.ReviewNextCaptureCommand.ChangeCanExecute();
                ViewModel.ReviewPrevCaptureCommand.ChangeCanExecute();
                ViewModel.CompletePhotoCommand.ChangeCanExecute();
            });
        }

        private void InitializeControls()
        {
            // This guard stops LoadControlStyles from re-entering if it triggers initialization
            // again.
            if (_isInitializing) 
                return;

            _isInitializing = true;

            LoadControlStyles();

            _isInitializing = false;
        }

        private void StartLivePreview()
        {

            if (_cameraPreview == null)
            {
                // Screen size is divided by density to turn pixels into device-independent units.
                // For example, 1080x1920 px at density 3 gives 360x640.
                double cameraPreviewWidth = App.ScreenWidth / App.ScreenDensity;
                double cameraPreviewHeight = App.ScreenHeight / App.ScreenDensity;

                // The height is capped by the shorter side, and the width is then set to a 4:3
                // ratio. In the example above the height becomes 360 and the width 480.
                if (cameraPreviewHeight > cameraPreviewWidth)
                    cameraPreviewHeight = cameraPreviewWidth;
                cameraPreviewWidth = cameraPreviewHeight * 4 / 3;
               
                // These resources let the review image layouts use the same size as the live
                // preview.
                Resources["reviewImageLayoutWidthRequest"] = cameraPreviewWidth;
                Resources["reviewImageLayoutHeightRequest"] = cameraPreviewHeight;

                _cameraPreview = new LiveCamera2Preview
                {
                    WidthRequest = cameraPreviewWidth,  
                    HeightRequest = cameraPreviewHeight
                };

                cameraViewLayout.Children.Add(_cameraPreview);
                // The handler is added only when a preview is created, and StopLivePreview removes
                // it, so there is at most one subscription per preview.
                DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
            }
        }
     
        private void StopLivePreview()
        {
            if (_cameraPreview != null)
            {
                cameraViewLayout.Children.Remove(_cameraPreview);
                _cameraPreview = null;
                DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
            }
        }

        private void SetImageRotation(Double degrees)
        {
            ViewModel.ImageRotation = (int)degrees;
            pendingImageView.ImageRotation = degrees;
            captureImageView.ImageRotation = degrees;
            // SetImageRotation assumes StartLivePreview has already run, because it uses
            // _cameraPreview without a null check.
            _cameraPreview.Rotation = degrees;
            // At 90 or 270 degrees the preview is scaled by 4/3, the same ratio used for its
            // width, so the rotated preview covers the area it filled before.
            if (degrees == 90 || degrees == 270)
            {
                _cameraPreview.ScaleX = 1.3333333333333333;
                _cameraPreview.ScaleY = 1.3333333333333333;
            }
            else
            {
                _cameraPreview.ScaleX = 1;
                _cameraPreview.ScaleY = 1;
            }
        }

        private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            App.RefreshScreenRotation(e.DisplayInfo);

            // The image is rotated a quarter turn away from the display rotation: display 0 gives
            // 90, display 90 gives 0, display 180 gives 270 and display 270 gives 180.
            switch (e.DisplayInfo.Rotation)
            {
                case DisplayRotation.Rotation90:
                    SetImageRotation(0);
                    break;
                case DisplayRotation.Rotation270:
                    SetImageRotation(180);
                    break;

                case DisplayRotation.Rotation0:
                    SetImageRotation(90);
                    break;

                case DisplayRotation.Rotation180:
                    SetImageRotation(270);
                    break;
            }
        }

        private void SetReadyToCapture()
        {
            if (!ViewModel.IsPreviewing)
            {
                StartLivePreview();
            }

            ViewModel.IsBusy = false;

            ViewModel.IsCapturePending = false;
            ViewModel.CanSavePhoto = false;
            
            ViewModel.NewNote = "";
            pendingImageView.ImageSource = null;

            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.CompletePhotoCommand.ChangeCanExecute();
                ViewModel.ReviewCapturesCommand.ChangeCanExecute();
                ViewModel.CurrentMode = PageMode.Previewing;
            });
        }

        private async void ViewModel_ImageAvailable(ImageAvailableEventArgs result)
        {

            // SetCapturePending runs first so that the timestamp, location and capture code belong
            // to the moment the image arrived.
            SetCapturePending();

            var f = new FileHelper();
            var sourcePathFile = result.FilePath;
            // The name has one-second resolution. Any earlier file with the same name is deleted
            // first, because File.Move fails if the destination exists.
            var captureFileName = string.Format("PendingCapture_{0:yyMMddHHmmss}.jpg", DateTime.Now);
            var destPathFile = f.GetLocalFilePath(captureFileName, "Photos", "Quarantine");

            if (System.IO.File.Exists(destPathFile))
            {
                System.IO.File.Delete(destPathFile);
            }

            System.IO.File.Move(sourcePathFile, destPathFile);

            var captureCode = ViewModel.CaptureCode;
            // CaptureCode is built in SetCapturePending as "{Code}_{NN}_{yyMMddHHmmss}", so the
            // code searches back from the end to find the last underscore, which sits before the
            // timestamp.
            var separatorIndex = captureCode.LastIndexOf('_', captureCode.Length - 1);
            // This second search finds the underscore before the capture number. The Substring
            // then keeps only the photo code, so "ABC_07_<timestamp>" gives "ABC". Only the last
            // two segments are removed, so any underscores inside the code itself stay in place.
            separatorIndex = captureCode.LastIndexOf('_', separatorIndex - 1);
            var photoCode = captureCode.Substring(0, separatorIndex);

            var animeName = ViewModel.SelectedPhoto.InnerEntity.ReviewImageCaption;
            var animeSubtitle = ViewModel.NewNote;
            var animeImageFileName = destPathFile;

            var imageArgs = new ReviewAnimationParams<string, string, string>(animeName, animeSubtitle, animeImageFileName);
            ViewModel.PendingCaptureFilePath = destPathFile;

            Device.BeginInvokeOnMainThread(() =>
            {
                ResizeImageControls();
                ViewModel.CurrentMode = PageMode.Confirming;
                pendingImageView.ImageSource = ImageSource.FromFile(ViewModel.PendingCaptureFilePath);
            });
        }


        private void listPicker_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var listView = sender as ListView;

            // Setting SelectedItem to null and then back makes a tap on the item that is already
            // selected raise the selection change again.
            if (listView.SelectedItem == e.Item)
            {
                listView.SelectedItem = null;
                listView.SelectedItem = e.Item;
            }
        }

        private void AdvancedCaptureButton_Clicked(object sender, EventArgs e)
        {
            AdvancedTakePicture();
        }

        private async void SetCapturePending()
        {
         
            ViewModel.CanSavePhoto = true;
            var s = ViewModel.SelectedPhoto;

            ViewModel.IsCapturePending = true;
            ViewModel.CaptureCommand.ChangeCanExecute();

            ViewModel.CaptureTimestamp = DateTime.Now;
            ViewModel.CaptureLocation = Geolocator.LastKnownLocation;
            ViewModel.CaptureAcceleration = LastAcceleration;
            ViewModel.CaptureCompassData = Geolocator.LastCompassReading;
            // The "#00" format pads the capture count to at least two digits, so 7 becomes "07"
            // and 123 stays "123". The timestamp is written in UTC, while CaptureTimestamp keeps
            // local time.
            ViewModel.CaptureCode = string.Format("{0}_{1:#00}_{2:yyMMddHHmmss}", s.Code, s.CaptureCount, ViewModel.CaptureTimestamp.ToUniversalTime());
            
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.PendingCaptureCaption = s.Caption;
                ViewModel.CurrentMode = PageMode.Confirming;
            });
        }

        private void SetDeviceFlashState(FlashState state)
        {
            DependencyService.Get<ICamera>().FlashState = state;
        }

        private async Task AdvancedTakePicture()
        {
        }


        private async void SavePendingCapture()
        {
            try
            {
                ViewModel.IsSaveInProgress = true;
                ViewModel.IsBusy = true;

                #region Save the image

                //save pending capture to workarea
                var f = new FileHelper();

                string imagePath = f.GetLocalFilePath(ViewModel.CaptureImageFileName, "Photos", "Workarea");
                // The pending file is moved out of Quarantine before anything else, and clearing
                // PendingCaptureFilePath marks that it has been consumed.
                File.Move(ViewModel.PendingCaptureFilePath, imagePath);
                ViewModel.PendingCaptureFilePath = "";
                
                #endregion

                #region save the metadata

                // The metadata file sits beside the image, for example "x.jpg.thumb.jpg" becomes
                // "x.xml". This only happens when the path ends with that suffix.
                string xmlFilePath = imagePath.Replace(".jpg.thumb.jpg", ".xml");
                var captureData = ViewModel.GetPendingCaptureMetadata(imagePath);
                SerializeHelper.WriteToXmlFile(captureData, xmlFilePath);

                ImageCache.CreateTile(imagePath);

                double roll = captureData.Roll;

                int exportRotate = 0;

                // APPLY AUTO ROTATION
                if (roll >= 70 && roll <= 110)
                {
                    exportRotate = 180;
                }
                else if (roll <= -70 && roll >= -110)
                {
                    exportRotate = 0;
                }
                else if (Math.Abs(roll) <= 30)
                {
                    exportRotate = 90;
                }
                else if (Math.Abs(roll) >= 160 && Math.Abs(roll) <= 200)
                {
                    exportRotate = 270;
                }

                #endregion

                // The photo entity is saved first so that it has an Id before the capture row
                // refers to it through PhotoId. The note is taken first, because the page clears it
                // for the next capture while this save runs.
                var note = ViewModel.NewNote;
                await App.Database.SaveAsync(ViewModel.SelectedPhoto.InnerEntity);

                var newCapture = new PhotoCapture
                {
                    PhotoId = ViewModel.SelectedPhoto.InnerEntity.Id,
                    Code = ViewModel.CaptureCode,
                    Latitude = ViewModel.CaptureLocation.Latitude,
                    Longitude = ViewModel.CaptureLocation.Longitude,
                    CapturedDate = ViewModel.CaptureTimestamp,
                    FileName = ViewModel.CaptureImageFileName,
                    CaptureNumber = ViewModel.SelectedPhoto.CaptureCount,
                    Notes = note,
                    ExportRotate = exportRotate
                };

                newCapture.Photo = ViewModel.SelectedPhoto.InnerEntity;

                await App.Database.SaveAsync(newCapture);

                ViewModel.ViewPhotoLog.AddCapture(newCapture);

                var selectedPhoto = ViewModel.SelectedPhoto;
                
                await App.Database.SaveAsync(selectedPhoto.InnerEntity);

                // A photo that is not a series is marked complete after its first saved capture.
                // Series photos stay open for further captures.
                if (!selectedPhoto.IsComplete && !selectedPhoto.IsSeries)
                {
                    CompleteSelectedPhoto();
                }

                // The files go to the outbox only after the database rows exist, so an upload
                // never runs ahead of the local record. The XML is queued before the image.
                TransferCache.MoveFileToOutbox(xmlFilePath);
                TransferCache.MoveFileToOutbox(imagePath);
                ViewModel.IsSaveInProgress = false;

                selectedPhoto.Invalidate();

                // Advanced mode, or a series that is still open, goes straight back to the camera.
                // Otherwise the page returns to browsing.
                if (ViewModel.IsAdvancedCameraMode || (selectedPhoto.IsSeries && !selectedPhoto.IsComplete))
                {
                    SetReadyToCapture();
                }
                else
                {
                    SetPageMode(PageMode.Browsing);
                }

                // Reaching the network resets the flag, so the no-network alert is shown once per
                // outage and not once per save.
                if (App.IsNetworkAvailable)
                {
                    _noNetworkMessageShown = false;

                    try
                    {
                        await TransferCache.StartUploadOutboxFilesAsync();
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("There was a problem uploading filen\nPhotos will be saved locally.\n", "Upload Error", "OK");
                    }

                    Device.BeginInvokeOnMainThread(() => 
                    {
                        ViewModel.IsBusy = false;
                    });
                }
                else
                {
                    if (!_noNetworkMessageShown)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The flag is set inside the main-thread callback, so two quick saves
                            // can both queue an alert before either sets it.
                            _noNetworkMessageShown = true;
                            App.DisplayAlert(this, App.DisplayAlerts.NetworkUnavailable);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                ViewModel.IsSaveInProgress = false;
                ViewModel.IsBusy = false;
                DisplayAlert(string.Format("Message:{0}\nStack:{1}", ex.Message, ex.StackTrace), "Exception", "OK");
            }
        }

        private void ShowPhotoCaptureReview()
        {
            ResizeImageControls();

            if (ViewModel.SelectedPhoto.ViewCaptures.Count() > 0)
            {
                ViewModel.RefreshReviewCaptures();
                var fmst = ViewModel.ReviewCaptures.FirstOrDefault();
                if (fmst != null)
                {
                    DoReviewCapture(fmst);
                }
                ViewModel.CurrentMode = PageMode.Reviewing;
            }
        }

        private void HidePhotoCaptureReview()
        {
            if (ViewModel.IsZooming)
            {
                DoExitZoomingMode();
            }

            SetSelectedCapture(null);
        }

        private void SetSelectedCapture(ViewPhotoCapture capture)
        {
            if (capture == null || string.IsNullOrEmpty(capture.FileName))
            {
                ViewModel.SelectedCapture = null;
                return;
            }

            var filename =  capture.FileName;

            // Capture file names may be stored with or without the ".thumb.jpg" suffix. The outbox
            // is checked using the thumbnail name.
            if (!filename.Contains(".thumb"))
            {
                filename = filename + ".thumb.jpg";
            }

            if (TransferCache.Exists(filename))
            {
                Device.BeginInvokeOnMainThread(() => ViewModel.SelectedCapture = capture);
            }
            else if (ImageCache.HasLocalCopy(capture.FileName, ImageCache.Resolution.LoRes))
            {
                Device.BeginInvokeOnMainThread(() => ViewModel.SelectedCapture = capture);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => DisplayCaptureImageUnavailableMessage());
                Task.Run(async () => await ImageCache.RequestImageAsync(capture.FileName, ImageCache.Resolution.LoRes, ImageCache.Priority.High));
            }
        }

        private void DisplayCaptureImageUnavailableMessage()
        {
            DisplayAlert(AppResources.AlertFailedTitle, AppResources.LoadingText, AppResources.OKText);
        }

        private void PinchToZoom_Tapped(TappedEventArgs e)
        {
            // A tap leaves zoom mode only when the content is back at scale 1, so a tap while
            // zoomed in does not exit.
            if (_pinchToZoom.Content.Scale == 1)
            {
                DoExitZoomingMode();
            }
        }

        private void ToggleNotesDialog()
        {
            ViewModel.IsAddingNote = !ViewModel.IsAddingNote;
        }

        private void ShowNoteDialog(string message = null, string title = null, string subtitle = null)
        {
                addNoteDialog.Title = title;
                addNoteDialog.Subtitle = subtitle;
                addNoteDialog.Message = message;
                ViewModel.IsAddingNote = true;
        }

        private async void SaveZeroCapture()
        {
            ViewModel.IsSaveInProgress = true;
            
            var selectedPhoto = ViewModel.SelectedPhoto;
            // The number is read before CompleteSelectedPhoto runs, so the record uses the count
            // as it was before completion.
            var captureNumber = selectedPhoto.CaptureCount;
            
            if (!selectedPhoto.IsComplete)
            {
                CompleteSelectedPhoto();
            }
            
            ViewModel.CaptureTimestamp = DateTime.Now;
            ViewModel.CaptureCode = string.Format("{0}_{1:#00}_{2:yyMMddHHmmss}", selectedPhoto.Code, captureNumber, ViewModel.CaptureTimestamp.ToUniversalTime());
            ViewModel.CaptureLocation = Geolocator.LastKnownLocation;
            
            var f = new FileHelper();
            // This record has no image. Only metadata is written, and FileName on the capture row
            // is empty.
            string xmlFilePath = f.GetLocalFilePath(ViewModel.CaptureMetadataFileName, "Photos", "Workarea");
            
            SerializeHelper.WriteToXmlFile(new CaptureMetadata
            {
                EventType = CaptureEventType.ExceptionCapture,
                EventTimestamp = ViewModel.CaptureTimestamp,
                EventUtcTimestamp = ViewModel.CaptureTimestamp.ToUniversalTime(),
                Notes = ViewModel.NewNote,
                Longitude = ViewModel.CaptureLocation.Longitude,
                Latitude = ViewModel.CaptureLocation.Latitude
            }, xmlFilePath);
            
            await App.Database.SaveAsync(selectedPhoto.InnerEntity);
            
            var newCapture = new PhotoCapture
            {
                PhotoId = selectedPhoto.InnerEntity.Id,
                Code = ViewModel.CaptureCode,
                Latitude = ViewModel.CaptureLocation.Latitude,
                Longitude = ViewModel.CaptureLocation.Longitude,
                CapturedDate = ViewModel.CaptureTimestamp,
                FileName = "",
                CaptureNumber = captureNumber,
                Notes = ViewModel.NewNote
            };
            
            await App.Database.SaveAsync(newCapture);
            
            ViewModel.IsSaveInProgress = false;
            SetReadyToCapture();
            
            // The metadata is handed to the outbox after the row is saved and the page is ready to
            // capture again.
            TransferCache.MoveFileToOutbox(xmlFilePath);

            if (App.IsNetworkAvailable)
            {
                _noNetworkMessageShown = false;

                try
                {
                    await TransferCache.StartUploadOutboxFilesAsync();
                }
                catch (Exception)
                {
                    await DisplayAlert("There was a problem uploading files.\n\nPhotos will be saved locally.\n", "Upload Error", "OK");
                }
            }
            else
            {
                if (!_noNetworkMessageShown)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _noNetworkMessageShown = true;
                        App.DisplayAlert(this, App.DisplayAlerts.NetworkUnavailable);
                    });
                }
            }
        }

        private async void SaveNewCaptureNote()
        {
            ViewModel.IsSaveInProgress = true;
            
            var selectedCapture = ViewModel.SelectedCapture;

            ViewModel.CaptureTimestamp = DateTime.Now;
            ViewModel.CaptureCode = selectedCapture.Code;
            ViewModel.CaptureLocation = Geolocator.LastKnownLocation;

            var f = new FileHelper();
            // Note amendments are written to Workarea and sent directly to the server. Only a note
            // that can't be sent is queued through the outbox.
            string xmlFilePath = f.GetLocalFilePath(ViewModel.AmendCaptureMetadataFileName, "Photos", "Workarea");

            SerializeHelper.WriteToXmlFile(new CaptureMetadata
            {
                EventType = CaptureEventType.NoteAdded,
                EventTimestamp = ViewModel.CaptureTimestamp,
                EventUtcTimestamp = ViewModel.CaptureTimestamp.ToUniversalTime(),
                Notes = ViewModel.NewNote,
                Longitude = ViewModel.CaptureLocation.Longitude,
                Latitude = ViewModel.CaptureLocation.Latitude
            }, xmlFilePath);

            ViewModel.IsSaveInProgress = false;

            if (App.IsNetworkAvailable)
            {
                _noNetworkMessageShown = false;

                try
                {
                    var provider = new CmdCentralWSClient();
                    // A note the site does not take goes to the outbox for the next upload, and
                    // the user is told.
                    if (await provider.PostCaptureUpdateAsync(selectedCapture.Code, ViewModel.NewNote, PhotoCaptureStatus.NoteAdded) == null)
                    {
                        throw new InvalidOperationException("The note was not taken.");
                    }
                }
                catch (Exception)
                {
                    TransferCache.MoveFileToOutbox(xmlFilePath);
                    await DisplayAlert("Upload Error", "There was a problem uploading the note.\n\nIt will be sent with the next upload.\n", "OK");
                }
            }
            else
            {
                TransferCache.MoveFileToOutbox(xmlFilePath);
                if (!_noNetworkMessageShown)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _noNetworkMessageShown = true;
                        App.DisplayAlert(this, App.DisplayAlerts.NetworkUnavailable);
                    });
                }
            }
        }

        #region command forwarding methods

        private void SetupCommands()
        {
            if (ViewModel != null)
            {
                // Delete, save and add-note on a pending capture share CanSaveCapture, so they are
                // enabled together.
                ViewModel.DeletePendingCaptureCommand = new Command(DoDeletePendingCapture, CanSaveCapture);
                ViewModel.SavePendingCaptureCommand = new Command(DoSavePendingCapture, CanSaveCapture);
                ViewModel.AdvancedCaptureCommand = new Command(DoAdvancedCapture, CanCapture);
                ViewModel.CaptureCommand = new Command(DoCapture, CanCapture);
                ViewModel.ToggleFlashStateCommand = new Command(DoToggleFlashState);
                ViewModel.CompletePhotoCommand = new Command<string>(DoCompletePhoto, CanCompletePhoto);
                ViewModel.ReviewCapturesCommand = new Command(DoReviewCaptures, CanReviewCaptures);
                ViewModel.ReviewNextCaptureCommand = new Command(DoReviewNextCapture, CanReviewNextCapture);
                ViewModel.ReviewPrevCaptureCommand = new Command(DoReviewPrevCapture, CanReviewPrevCapture);
                ViewModel.ImageTapCommand = new Command<string>(DoImageTap);
                ViewModel.EnterZoomingModeCommand = new Command(DoEnterZoomingMode);
                ViewModel.AddNoteCommand = new Command(DoAddNote, CanSaveCapture);
                ViewModel.CancelNoteCommand = new Command(DoCancelNote);
                ViewModel.SaveNoteCommand = new Command(DoSaveNote);
                ViewModel.SelectPhotoCommand = new Command<string>(DoSelectPhoto);
                ViewModel.TogglePickersCommand = new Command(DoTogglePickers);
                ViewModel.ShowPickersCommand = new Command<string>(DoShowPickers);
                ViewModel.HidePickersCommand = new Command(DoHidePickers);
                ViewModel.ToggleAllSectionsCommand = new Command(DoToggleAllSections);
                ViewModel.AllFilterTapCommand = new Command(DoAllFilterTap);
                ViewModel.SelectAllFilterCommand = new Command<string>(DoSelectAllFilter);
                ViewModel.HideFilterPopupMenuCommand = new Command(DoHideFilterPopupMenu);
                ViewModel.ToggleTilesTypeCommand = new Command(DoToggleTilesType);
                ViewModel.ToggleSectionCommand = new Command<string>(DoToggleSection);
                ViewModel.TileTapCommand = new Command<string>(DoTileTap);
                ViewModel.SectionTapCommand = new Command<string>(DoSectionTap);
                ViewModel.FilterTapCommand = new Command<string>(DoFilterTap);
                ViewModel.SelectSectionFilterCommand = new Command<string>(DoSelectSectionFilter);
                ViewModel.RetakePhotoCommand = new Command(DoRetakePhoto);
                ViewModel.ToggleCameraModeCommand = new Command(DoToggleCameraMode);
                ViewModel.CloseCommand = new Command(DoClose);
                ViewModel.ShowSettingsCommand = new Command(DoShowSettings);
                // The photo log's filter tap uses the same command instance as SelectAllFilter.
                ViewModel.ViewPhotoLog.FilterTapCommand = ViewModel.SelectAllFilterCommand;
                ViewModel.IncreaseTileSizeCommand = new Command(DoIncreaseTileSize);
                ViewModel.DecreaseTileSizeCommand = new Command(DoDecreaseTileSize);
            }
        }

        private void DoDecreaseTileSize()
        {
            // A larger span means more tiles per row, so decreasing the tile size adds one to the
            // span.
            SetTilesSpan(ViewModel.BrowseTilesSpan + 1);
        }

        private void DoIncreaseTileSize()
        {
            SetTilesSpan(ViewModel.BrowseTilesSpan - 1);
        }

        #endregion

#nullable enable
    void SetTilesSpan(int span)
    {
        // Converts pixels to device-independent units; a 1080 px wide screen at density 3 is 360
        // units, so a span of 4 gives tiles of 90.
        var w = App.ScreenWidth / App.ScreenDensity;
        var sz = w / span;
        ViewModel.BrowseTileSize = sz;
        ViewModel.BrowseTilesSpan = span;
    }
    bool CanSaveCapture() => true;
    bool CanCapture() => true;

    void DoAddNote()
    {
        ToggleNotesDialog();
    }

    void DoDeletePendingCapture()
    {
        Device.BeginInvokeOnMainThread(async () =>
            {
                // Shrinks the pending image to almost nothing before deleting it; the scale is
                // reset to 1 afterwards so the next capture shows at full size.
                await pendingImageLayout.ScaleTo(0.001, 250, Easing.Linear);

                var filepath = ViewModel.PendingCaptureFilePath;
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
                // Cleared even if the file was already gone, so no pending path survives a
                // discard.
                ViewModel.PendingCaptureFilePath = "";
                SetReadyToCapture();
                pendingImageLayout.Scale = 1;
            });
    }
    void DoSavePendingCapture()
    {
        Device.BeginInvokeOnMainThread(async () =>
        {
            ViewModel.IsSaveInProgress = true;
            ViewModel.IsBusy = true;
            ViewModel.BusyCaption = AppResources.SavingCaption;

            // Keeps the saving caption visible for a fixed second before the save runs.
            await Task.Delay(1000);

            ViewModel.IsSaveInProgress = false;

            SavePendingCapture();
            SetReadyToCapture();

        });
    }
    void DoAdvancedCapture()
    {
        App.InvokeNativeTakePicture();
    }

    void DoCapture()
    {
        // Marks a capture as outstanding before the camera service is called, since its result can
        // come back asynchronously.
        ViewModel.IsCapturePending = true;
        var camService = DependencyService.Get<ICamera>();
        camService.FlashState = ViewModel.FlashState;
        camService.TakePicture();
    }
    void DoToggleFlashState()
    {
        var fs = ViewModel.FlashState;
        // A flash state not in desiredFlashStateOrder gives index -1, which steps to 0, the first
        // state in the order.
        var cidx = desiredFlashStateOrder.IndexOf(fs);
        var nidx = ++cidx;
        // Wraps around; with three states the index goes 0, 1, 2, 0.
        if (nidx >= desiredFlashStateOrder.Count)
        {
            nidx = 0;
        }
        var fsx = desiredFlashStateOrder[nidx];
        ViewModel.FlashState = fsx;
        SetDeviceFlashState(ViewModel.FlashState);
    }

    void DoImageTap(string code)
    {
        // Each tap hides one more layer: captions first, then markup, and the next tap enters
        // zoom. Without markup, a tap hides both layers and zooms if captions were showing,
        // otherwise brings both back.
        if (captureImageView.HasMarkup)
        {
            if (captureImageView.MarkupIsVisible && captureImageView.CaptioningIsVisible)
            {
                captureImageView.CaptioningIsVisible = false;
                return;
            }
            if (captureImageView.MarkupIsVisible && !captureImageView.CaptioningIsVisible)
            {
                captureImageView.MarkupIsVisible = false;
                DoEnterZoomingMode();
                return;
            }
        }
        else
        {
            if (captureImageView.CaptioningIsVisible)
            {
                captureImageView.CaptioningIsVisible = false;
                captureImageView.MarkupIsVisible = false;
                DoEnterZoomingMode();
                return;
            }
            captureImageView.CaptioningIsVisible = true;
            captureImageView.MarkupIsVisible = true;
        }
    }

    void DoEnterZoomingMode()
    {
        // Zoom is entered only once; _unzoomedView holds the original frame content so
        // DoExitZoomingMode can put it back.
        if (_unzoomedView == null)
        {
            var grid = new Grid();

            var onscreen = new Image()
            {
                Aspect = Aspect.AspectFill,
                Margin = 0,
            };
            // A blank image in the screen's aspect under the capture gives the grid a fixed
            // portrait or landscape size for AspectFit to fill.
            if (App.ScreenRotation == DisplayRotation.Rotation0 || App.ScreenRotation == DisplayRotation.Rotation180)
            {
                onscreen.Source = ImageSource.FromResource($"Dravoto.SelteNor.Images.Blank_2160x2880.jpg");
            }
            else
            {
                onscreen.Source = ImageSource.FromResource($"Dravoto.SelteNor.Images.Blank_2880x2160.jpg");
            }
            var image = new Image()
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = 0,
            };
            grid.Children.Add(onscreen);
            grid.Children.Add(image);
            var frame = new Frame()
            {
                Content = grid,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Padding = 0,
                Margin = 0,
                CornerRadius = 0f,
            };
            _pinchToZoom = new PinchToZoomContainer()
            {
                Content = frame,
                BindingContext = ViewModel.SelectedCapture
            };
            _pinchToZoom.Tapped += PinchToZoom_Tapped;

            image.SetBinding(Image.SourceProperty, new Binding("Code", BindingMode.OneWay, new CodeToReviewImageConverter()));
            // The three bindings use the same ExportRotate value; the converter parameter picks
            // out rotation, horizontal scale or vertical scale.
            image.SetBinding(RotationProperty, new Binding("ExportRotate", BindingMode.OneWay, new RotationToLocalTransformConverter(), "ImageRotation"));
            image.SetBinding(ScaleXProperty, new Binding("ExportRotate", BindingMode.OneWay, new RotationToLocalTransformConverter(), "ImageScaleX"));
            image.SetBinding(ScaleYProperty, new Binding("ExportRotate", BindingMode.OneWay, new RotationToLocalTransformConverter(), "ImageScaleY"));

            _unzoomedView = reviewImageFrame.Content;
            reviewImageFrame.BorderColor = Color.Transparent;
            reviewImageFrame.Content = _pinchToZoom;
            ViewModel.IsZooming = true;
        }
    }
    void DoExitZoomingMode()
    {
        ViewModel.IsZooming = false;
        if (_unzoomedView != null)
        {
            captureImageView.CaptioningIsVisible = true;
            captureImageView.MarkupIsVisible = true;
            reviewImageFrame.BorderColor = Color.White;
            reviewImageFrame.Content = _unzoomedView;
            // The tap handler is unhooked so the discarded zoom container no longer calls back
            // into the page.
            _pinchToZoom.IsVisible = false;
            _pinchToZoom.Tapped -= PinchToZoom_Tapped;
            _pinchToZoom = null;
            _unzoomedView = null;
        }
    }
    void DoCancelNote()
    {
        ToggleNotesDialog();
        ViewModel.NewNote = "";
        _zeroCaptureApprovalPending = false;
    }
    void DoSaveNote()
    {
        // The dialog is toggled on a worker thread, so the save logic below does not wait for the
        // dialog to close.
        Task.Run(async () =>
        {
            ToggleNotesDialog();
        });
        if (ViewModel.IsPreviewing)
        {
            // A note saved while previewing completes a photo only if DoCompletePhoto asked for it
            // on a photo with no captures; otherwise the note is dropped here.
            if (_zeroCaptureApprovalPending)
            {
                SaveZeroCapture();
                _zeroCaptureApprovalPending = false;
                return;
            }
        }
        else if (ViewModel.IsConfirming)
        {
            pendingImageView.Info = ViewModel.NewNote;
        }
        else if (ViewModel.IsReviewing)
        {
            SaveNewCaptureNote();
        }
    }
    bool CanReviewCaptures()
    {
        var anycaps = false;
        if (ViewModel.CurrentMode == PageMode.Browsing)
        {
            foreach (var section in ViewModel.ExpandedSections)
            {
                if (section.FilteredCaptures.Count > 0)
                {
                    anycaps = true;
                    break;
                }
            }
        }
        else if (ViewModel.CurrentMode == PageMode.Previewing)
        {
            anycaps = ViewModel.SelectedPhoto != null && ViewModel.SelectedPhoto.ViewCaptures.Count() > 0;
        }
        return anycaps;
    }
    void DoReviewCaptures()
    {
        ShowPhotoCaptureReview();
    }
    void DoReviewNextCapture()
    {
        captureImageView.CaptioningIsVisible = true;
        captureImageView.MarkupIsVisible = true;
        if (ViewModel.IsZooming)
        {
            DoExitZoomingMode();
        }
        // Next and previous do nothing with fewer than two captures or a selection not in the
        // list, because IndexOf then gives -1.
        if (ViewModel.SelectedCapture != null && ViewModel.ReviewCaptures != null && ViewModel.ReviewCaptures.Count > 1)
        {
            var idx = ViewModel.ReviewCaptures.IndexOf(ViewModel.SelectedCapture) + 1;
            if (idx < ViewModel.ReviewCaptures.Count)
            {
                var capx = ViewModel.ReviewCaptures[idx];
                SelectCapture(capx);
            }
        }
    }
    void DoReviewPrevCapture()
    {
        captureImageView.CaptioningIsVisible = true;
        captureImageView.MarkupIsVisible = true;
        if (ViewModel.IsZooming)
        {
            DoExitZoomingMode();
        }
        if (ViewModel.SelectedCapture != null && ViewModel.ReviewCaptures != null && ViewModel.ReviewCaptures.Count > 1)
        {
            var idx = ViewModel.ReviewCaptures.IndexOf(ViewModel.SelectedCapture) - 1;
            if (idx >= 0)
            {
                var capx = ViewModel.ReviewCaptures[idx];
                SelectCapture(capx);
            }
        }
    }
    bool CanReviewNextCapture()
    {
        if (ViewModel.SelectedCapture == null || ViewModel.ReviewCaptures == null
            || ViewModel.ReviewCaptures.Count < 2)
        {
            return false;
        }
        var idx = ViewModel.ReviewCaptures.IndexOf(ViewModel.SelectedCapture) + 1;
        return idx < ViewModel.ReviewCaptures.Count;
    }
    bool CanReviewPrevCapture()
    {
        if (ViewModel.SelectedCapture == null || ViewModel.ReviewCaptures == null
            || ViewModel.ReviewCaptures.Count < 2)
        {
            return false;
        }
        var idx = ViewModel.ReviewCaptures.IndexOf(ViewModel.SelectedCapture);
        return idx > 0;
    }
    void DoReviewCapture(ViewPhotoCapture? capture)
    {
        SetSelectedCapture(capture);
    }
    void DoAddComment()
    {
        ToggleNotesDialog();
    }

    void DoClose()
    {
        if (ViewModel.IsReviewing)
        {
            HidePhotoCaptureReview();
            // Closing review returns to the mode it was opened from, previewing or browsing.
            if (ViewModel.LastMode == PageMode.Previewing)
            {
                SetPageMode(PageMode.Previewing);
            }
            else
            {
                SetPageMode(PageMode.Browsing);
            }
        }
        else if (ViewModel.IsPreviewing)
        {
            SetPageMode(PageMode.Browsing);
        }
        else if (ViewModel.IsConfirming)
        {
            SetPageMode(PageMode.Previewing);
        }
        else if (ViewModel.IsBrowsing)
        {
            ExitPage();
        }
    }

    void ExitPage()
    {
        Device.BeginInvokeOnMainThread(async () => await Shell.Current.GoToAsync("//.."));
    }

    bool CanCompletePhoto(string code)
    {
        var res = true;
        ViewPhoto? photo = null;
        if (!string.IsNullOrEmpty(code))
        {
            photo = ViewModel.ViewPhotoLog.AllPhotos.Find(e => e.Code == code);
            // Both lookups search the same list with the same code, so the second gives the same
            // result.
            photo = ViewModel.ViewPhotoLog.AllPhotos.Find(e => e.Code == code);
        }
        else if (ViewModel.SelectedPhoto != null)
        {
            photo = ViewModel.SelectedPhoto;
        }
        if (photo != null)
        {
            res = !photo.IsComplete;
        }
        // With no matching photo this returns true, so the command stays enabled and
        // DoCompletePhoto then does nothing.
        return res;
    }
    void DoCompletePhoto(string code)
    {
        if (string.IsNullOrEmpty(code) && ViewModel.SelectedPhoto != null)
        {
            code = ViewModel.SelectedPhoto.Code;
        }
        if (!string.IsNullOrEmpty(code))
        {
            var photo = ViewModel.ViewPhotoLog.AllPhotos.Find(e => e.Code == code);
            if (photo != null)
            {
                if (!photo.IsComplete)
                {
                    if (photo.CaptureCount == 0)
                    {
                        // A photo with no captures is completed only after the crew writes a note;
                        // DoSaveNote reads this flag and calls SaveZeroCapture.
                        _zeroCaptureApprovalPending = true;
                        var photocap = photo.InnerEntity.ReviewImageCaption;
                        ShowNoteDialog(AppResources.ZeroCaptureDialogMessage, AppResources.ZeroCaptureDialogTitle, photocap);
                    }
                    else
                    {
                        photo.IsComplete = true;
                        // The save is not awaited, so the UI refresh below runs before the
                        // database write finishes.
                        App.Database.SaveAsync(photo.InnerEntity);

                        (ViewModel.CompletePhotoCommand as Command).ChangeCanExecute();
                        photo.Invalidate();
                        if (ViewModel.CurrentMode == PageMode.Previewing && ViewModel.CurrentCameraMode == CameraMode.Create)
                        {
                            // With a filter active, completing the photo can empty its section; a
                            // section whose filtered count drops to zero is collapsed to height 0,
                            // and -1 restores automatic height.
                            if (ViewModel.AllDisplayPhotoFilter != default(PhotoFilter) && ViewModel.AllDisplayPhotoFilter != PhotoLogViewModels.PhotoFilter.All)
                            {
                                var section = photo.PhotoLogSection;
                                section.IsFilteredIn = section.FilteredPhotoCount != 0;
                                var sectionView = ViewModel.SectionBrowsers.FirstOrDefault(e => e.BindingContext == section);
                                if (sectionView != null)
                                {
                                    if (!section.IsFilteredIn)
                                    {
                                        sectionView.HeightRequest = 0;
                                    }
                                    else
                                    {
                                        sectionView.HeightRequest = -1;
                                    }
                                }
                            }
                            SetPageMode(PageMode.Browsing);
                        }
                        else if (ViewModel.CurrentMode == PageMode.Reviewing && ViewModel.LastMode == PageMode.Previewing)
                        {
                            SetPageMode(PageMode.Previewing);
                        }
                    }
                }
            }
        }
    }
    void CompleteSelectedPhoto()
    {
        var photo = ViewModel.SelectedPhoto;
        // Assumes SelectedPhoto is set; a null selection throws here.
        photo.IsComplete = true;
        App.Database.SaveAsync(photo.InnerEntity);
        photo.Invalidate();
    }
    void DoShowSettings()
    {
        ViewModel.SettingsPopupIsVisible = true;
    }

    void SetPickersExpanded(bool isExpanded, int startIndex)
    {
        switch (startIndex)
        {
            case 0:
                sectionFilterPicker.IsVisible = isExpanded;
                sectionPicker.IsVisible = isExpanded;
                photoSetFilterPicker.IsVisible = isExpanded;
                photoSetPicker.IsVisible = isExpanded;
                break;
            case 1:
                sectionPicker.IsVisible = isExpanded;
                photoSetFilterPicker.IsVisible = isExpanded;
                photoSetPicker.IsVisible = isExpanded;
                break;
            case 2:
                photoSetFilterPicker.IsVisible = isExpanded;
                photoSetPicker.IsVisible = isExpanded;
                break;
            case 3:
                photoSetPicker.IsVisible = isExpanded;
                break;
        }
        if (isExpanded)
        {
            SetPickerSelections(ViewModel.SelectedPhoto);
            ExpandPhotoSetPickersPanel();
        }
        else
        {
            CollapsePhotoSetPickersPanel();
        }
    }

    void DoShowPickers(string code)
    {
        // The code is the index of the first picker to show: 0 shows all four, 3 only the photo
        // set picker. A non-numeric code throws.
        var scode = int.Parse(code);
        SetPickersExpanded(true, scode);
    }

    void DoHidePickers()
    {
        SetPickersExpanded(false, 0);
    }
    void DoTogglePickers()
    {
        if (!ViewModel.IsPhotoSetPickerActive)
        {
            SetPickersExpanded(true, 0);
            _wasToggledPickers = true;
            ViewModel.IsPhotoSetPickerActive = true;
            return;
        }
        SetPickersExpanded(false, 0);
        _wasToggledPickers = true;
        ViewModel.IsPhotoSetPickerActive = false;
    }

    void collectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isInitializing)
            return;
        // Counts nested entries caused by programmatic SelectedItem changes below; every path
        // falls through to the decrement at the end, so the count returns to its value on entry.
        _callLevel++;

        if (sender == sectionFilterPicker)
        {
            if (e.CurrentSelection.Count() == 0)
            {
                ViewModel.SetSelectedDisplaySectionFilter(null);
            }
            else if (e.CurrentSelection.Count() == 1)
            {
                if (e.CurrentSelection[0] is IListViewItem selx)
                {
                    ViewModel.SetSelectedDisplaySectionFilter(selx);
                    // An empty filtered section list gives null, and no section is picked.
                    var x = ViewModel.DisplaySections.FirstOrDefault();
                    if (x != null && !_selectionInProgress)
                    {
                        sectionPicker.SelectedItem = x;
                    }
                }
            }
        }
        else if (sender == sectionPicker)
        {
            if (e.CurrentSelection.Count() == 0)
            {
                ViewModel.SetSelectedDisplaySection(null);
            }
            else if (e.CurrentSelection.Count() == 1)
            {
                if (e.CurrentSelection[0] is IListViewItem selx)
                {
                    ViewModel.SetSelectedDisplaySection(selx);
                    // The photo set pickers must be refilled for the new section before the first
                    // photo set filter is read from them.
                    PopulatePhotoSetPickers(selx as ViewPhotoLogSection);
                    if (ViewModel.DisplayPhotoSetFilters.Count() > 0)
                    {
                        var x = ViewModel.DisplayPhotoSetFilters.First();
                        if (x != null)
                        {
                            ViewModel.SetSelectedDisplayPhotoSetFilter(x);
                            if (!_selectionInProgress)
                            {
                                photoSetFilterPicker.SelectedItem = x;
                            }
                        }
                    }
                    RefreshPickerWidths();
                }
            }
        }
        else if (sender == photoSetFilterPicker)
        {
            if (e.CurrentSelection.Count() == 0)
            {
                ViewModel.SetSelectedDisplayPhotoSetFilter(null);
            }
            else if (e.CurrentSelection.Count() == 1)
            {
                if (e.CurrentSelection[0] is IListViewItem selx)
                {
                    ViewModel.SetSelectedDisplayPhotoSetFilter(selx);
                    // A filter that leaves no photo sets gives null, and no set is picked.
                    var x = ViewModel.DisplayPhotoSets.FirstOrDefault();
                    if (x != null)
                    {
                        ViewModel.SetSelectedDisplayPhotoSet(x);
                        if (!_selectionInProgress)
                        {
                            photoSetPicker.SelectedItem = x;
                        }
                    }
                }
            }
        }
        else if (sender == photoSetPicker)
        {
            if (e.CurrentSelection.Count() == 0)
            {
                ViewModel.SetSelectedDisplayPhotoSet(null);
            }
            else if (e.CurrentSelection.Count() == 1)
            {
                if (e.CurrentSelection[0] is IListViewItem selx)
                {
                    ViewModel.SetSelectedDisplayPhotoSet(selx);
                    ViewModel.SetDisplayPhotos(selx as ViewPhotoSet);

                    // While SetPickerSelections is pushing a photo's own section and set into the
                    // pickers, the selected photo must not be replaced by the first photo of the
                    // set.
                    if (!_selectionInProgress)
                    {
                        // An empty DisplayPhotos gives null, and the selected photo stays.
                        var x = ViewModel.DisplayPhotos.FirstOrDefault();
                        if (x != null)
                        {
                            ViewModel.SelectedPhoto = x;
                        }
                        // _callLevel is 1 only when the user changed the photo set picker
                        // directly; when the change cascades from a section or filter picker, the
                        // outer handler owns the panel and the pickers stay open.
                        if (_callLevel == 1)
                        {
                            // A panel opened through the toggle stays open after a photo set is
                            // chosen; only a panel opened for a single pick collapses by itself.
                            if (!_wasToggledPickers)
                            {
                                SetPickersExpanded(false, 0);
                            }
                        }
                    }
                    (ViewModel.ReviewCapturesCommand as Command).ChangeCanExecute();
                    (ViewModel.CompletePhotoCommand as Command).ChangeCanExecute();
                }
            }
        }

        _callLevel--;
    }

    void CollapsePhotoSetPickersPanel(bool force = false)
    {
        if (force || ViewModel.IsPhotoSetPickerActive)
        {
            photoSetSelectPanel.HeightRequest = 40;
            ViewModel.IsPhotoSetPickerActive = false;
            _wasToggledPickers = false;
        }
    }

    void SetupToolbars()
    {

    }

    void ExpandPhotoSetPickersPanel()
    {
        if (ViewModel.IsPhotoSetPickerActive == false)
        {
            // Leaves 30 units of the previewing layout uncovered when expanded; 40 is the
            // collapsed height.
            photoSetSelectPanel.HeightRequest = previewingLayout.Height - 30;
            ViewModel.IsPhotoSetPickerActive = true;
        }
    }
    void SetPickerSelections(ViewPhoto photo)
    {
        // Setting SelectedItem below fires collectionView_SelectionChanged for each picker; this
        // flag stops those handlers from overwriting the next picker's selection with its first
        // entry, so the pickers end up showing the given photo's chain.
        _selectionInProgress = true;

        // First() throws if the photo's section filter code has no match in the display filters,
        // so the filter lists must already contain the photo's codes.
        var df = ViewModel.DisplaySectionFilters.Where(e => e.Code == photo.PhotoLogSection.FilterCode).First();
        // Order matters: each picker's handler repopulates the lists the next picker binds to, so
        // section filter, section, photo set filter and photo set are set top-down, and the photo
        // set filter is looked up once the section's own filters are in place.
        sectionFilterPicker.SelectedItem = df;
        sectionPicker.SelectedItem = photo.PhotoLogSection;
        var dp = ViewModel.DisplayPhotoSetFilters.Where(e => e.Code == photo.PhotoSet.FilterCode).First();
        photoSetFilterPicker.SelectedItem = dp;
        photoSetPicker.SelectedItem = photo.PhotoSet;

        _selectionInProgress = false;
    }
#nullable restore

        /// <summary>
        /// Shows or hides a picker's grid from its item count; a picker with one redundant entry is
        /// hidden. The section filter picker and the photo set picker are passed through but never
        /// change visibility here.
        /// </summary>
        private void RefreshPickerWidth(CollectionView picker)
        {
            var count = 1;
            if (picker.ItemsSource != null)
            {
                // ItemsSource is read by reflection on a "Count" property, so the bound source
                // must be a collection that exposes Count; a null source is treated as one item.
                count = (int)picker.ItemsSource.GetType().GetProperty("Count").GetValue(picker.ItemsSource);
            }

            bool hideGrid = false;

            if (picker != sectionFilterPicker)
            {
                if (picker == sectionPicker)
                {
                    if (count == 1)
                    {
                        var option = ViewModel.SelectedDisplaySectionFilter.FirstOrDefault();
                        if (option != null)
                        {
                            IListViewItem value = ViewModel.SelectedDisplaySection.FirstOrDefault();
                            // With a single option the grid is hidden when no section is selected,
                            // or its text is empty or equals the selected filter text.
                            hideGrid = (string.IsNullOrEmpty(value?.Text) || option.Text == value.Text);
                        }
                    }
                    sectionPickerGrid.IsVisible = !hideGrid;
                }
                else if (picker == photoSetFilterPicker)
                {
                    if (count == 1)
                    {
                        var ptext = ViewModel.SelectedDisplayPhotoSetFilter.FirstOrDefault();
                        if (ptext != null)
                        {
                            // A lone photo set filter whose text is null or empty has nothing to
                            // choose, so its grid is hidden.
                            hideGrid = string.IsNullOrEmpty(ptext.Text);
                        }
                    }
                    photoSetFilterPickerGrid.IsVisible = !hideGrid;

                }
            }
        }

        private void RefreshPickerWidths()
        {
            RefreshPickerWidth(sectionFilterPicker);
            RefreshPickerWidth(sectionPicker);
            RefreshPickerWidth(photoSetFilterPicker);
            RefreshPickerWidth(photoSetPicker);
        }

        /// <summary>
        /// Switching mode runs the side effects only on a real change, but IsBusy is cleared on
        /// every call so callers can rely on it ending false.
        /// </summary>
        private void SetPageMode(PageMode mode)
        {
            if (ViewModel.CurrentMode != mode)
            {
                // Zooming must be exited before the mode becomes Browsing, while CurrentMode still
                // holds the previous mode.
                if (mode == PageMode.Browsing && ViewModel.IsZooming)
                {
                    DoExitZoomingMode();
                }
                ViewModel.CurrentMode = mode;

                if (mode == PageMode.Reviewing)
                {
                    SetupToolbars();
                }

                // Every mode change collapses the photo set pickers panel so it does not stay open
                // across modes.
                CollapsePhotoSetPickersPanel(true);

                // Whether captures can be reviewed depends on the mode, so the command is
                // re-queried after the change.
                ViewModel.ReviewCapturesCommand.ChangeCanExecute();
            }
            ViewModel.IsBusy = false;
        }

        private void DoToggleAllSections()
        {
            // The flag is flipped first and then decides the direction, so each call reverses the
            // current state.
            ViewModel.IsAllExpanded = !ViewModel.IsAllExpanded;
            ViewModel.IsBusy = true;
            if (ViewModel.IsAllExpanded)
            {
                ExpandAllSections();
            }
            else
            {
                CollapseAllSections();
            }
            ViewModel.IsBusy = false;
        }

        /// <summary>
        /// Sets IsAllExpanded itself, so the flag is also right when this is called outside the
        /// toggle.
        /// </summary>
        private void ExpandAllSections()
        {
            ViewModel.IsBusy = true;
            foreach (var section in ViewModel.AllPhotoLogSections)
            {
                ExpandSection(section);
            }
            ViewModel.IsBusy = false;
            ViewModel.IsAllExpanded = true;
        }

        /// <summary>
        /// Collapsing clears ExpandedSections entry by entry through CollapseSection.
        /// </summary>
        private void CollapseAllSections()
        {
            foreach (var section in ViewModel.AllPhotoLogSections)
            {
                CollapseSection(section);
            }
            ViewModel.IsAllExpanded = false;
        }

        private void ExpandFirstSection()
        {
            if (ViewModel.SectionBrowsers.Count() > 0)
            {
                var section = ViewModel.SectionBrowsers[0].BindingContext as ViewPhotoLogSection;
                if (section != null && !section.IsExpanded)
                {
                    ExpandSection(section);
                }
            }
        }

        /// <summary>
        /// Polls every 20 ms until App.IsJobReady is set, keeping the page busy while waiting;
        /// returning true repeats the timer and returning false stops it after the single build
        /// pass, which ends the busy state.
        /// </summary>
        private void AddAllSectionControls()
        {
            var isWaiting = false;
            Device.StartTimer(TimeSpan.FromMilliseconds(20), () =>
            {
                if (!App.IsJobReady)
                {
                    isWaiting = true;
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewModel.IsBusy = true;
                        });
                    return true;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The layout is cleared before re-adding, so repeated calls do not duplicate
                    // browsers.
                    browseTilesLayout.Children.Clear();
                    foreach (var control in ViewModel.SectionBrowsers)
                    {
                        // Commands are rewired on every pass so browsers, sections, photos and
                        // captures all route taps to this view model.
                        control.ToggleSectionCommand = ViewModel.ToggleSectionCommand;
                        control.SelectFilterCommand = ViewModel.SelectSectionFilterCommand;
                        // A control that already has a parent is skipped, since a view can belong
                        // to only one parent layout.
                        if (control.Parent == null)
                        {
                            browseTilesLayout.Children.Add(control);
                        }
                    }
                    foreach (var section in ViewModel.AllPhotoLogSections)
                    {
                        section.ImageTapCommand = ViewModel.ImageTapCommand;
                        section.FilterTapCommand = ViewModel.FilterTapCommand;
                    }

                    foreach (var photo in ViewModel.AllPhotos)
                    {
                        photo.TileTapCommand = ViewModel.TileTapCommand;
                    }

                    foreach (var capture in ViewModel.AllPhotoCaptures)
                    {
                        capture.TileTapCommand = ViewModel.TileTapCommand;
                    }

                    // A span of 1 is the layout's starting state, so only larger spans need
                    // applying.
                    if (ViewModel.BrowseTilesSpan > 1)
                    {
                        SetTilesSpan(ViewModel.BrowseTilesSpan);
                    }
                    // The busy flag raised while waiting for the job ends with the build pass.
                    if (isWaiting)
                    {
                        ViewModel.IsBusy = false;
                    }
                });
                return false;
            });
        }


        private void DoAllFilterTap()
        {
            ViewModel.PopupMenuIsVisible = true;
        }

        private void DoHideFilterPopupMenu()
        {
            ViewModel.PopupMenuIsVisible = false;
            foreach (var control in ViewModel.SectionBrowsers)
            {
                control.PopupIsVisible = false;
            }

            ViewModel.SelectedSection = null;
            ViewModel.IsFilteringAll = false;
        }

        /// <summary>
        /// Only Photo and Capture are swapped; any other browse mode stays as it is, but sections
        /// are still synced and redrawn.
        /// </summary>
        private void DoToggleTilesType()
        {
            switch (ViewModel.CurrentBrowseMode)
            {
                case BrowseMode.Photo:
                    ViewModel.CurrentBrowseMode = BrowseMode.Capture;
                    break;
                case BrowseMode.Capture:
                    ViewModel.CurrentBrowseMode = BrowseMode.Photo;
                    break;
            }
            foreach (var section in ViewModel.AllPhotoLogSections)
            {
                section.CurrentBrowseMode = ViewModel.CurrentBrowseMode;
                section.Invalidate();
            }
        }
        /// <summary>
        /// In accordion mode every other expanded section is collapsed first, so at most one stays
        /// open.
        /// </summary>
        private void ExpandSection(ViewPhotoLogSection section)
        {
            if (section != null)
            {
                if (ViewModel.IsAccordianMode)
                {
                    foreach (var sectionx in ViewModel.ExpandedSections)
                    {
                        sectionx.IsExpanded = false;
                    }
                    ViewModel.ExpandedSections.Clear();
                }
                // The Contains check keeps ExpandedSections free of duplicates when an open
                // section is expanded again.
                if (!ViewModel.ExpandedSections.Contains(section))
                {
                    ViewModel.ExpandedSections.Add(section);
                }
                section.IsExpanded = true;

                // The refresh is deferred by 10 ms and runs only if a browser is still bound to
                // this section, so a section removed in the meantime triggers no refresh.
                Device.StartTimer(TimeSpan.FromMilliseconds(10), () =>
                {
                    if (ViewModel.SectionBrowsers.FirstOrDefault(e => e.BindingContext == section) != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // IsPopulated is set once on first expansion and never reset here.
                            if (!section.IsPopulated)
                            {
                                section.IsPopulated = true;
                            }
                            ViewModel.RefreshBrowsePhotos();
                            ViewModel.RefreshReviewCaptures();
                            ViewModel.ReviewCapturesCommand.ChangeCanExecute();
                        });
                    }
                    return false;
                });
            }
        }

        private void CollapseSection(ViewPhotoLogSection section)
        {
            if (section != null)
            {
                if (section.IsExpanded)
                {
                    section.IsExpanded = false;
                    if (ViewModel.ExpandedSections.Contains(section))
                    {
                        ViewModel.ExpandedSections.Remove(section);
                    }
                }
            }
        }

        private void DoToggleSection(string code)
        {
            var section = ViewModel.AllPhotoLogSections.Find(e => e.Code == code);
            if (section != null)
            {
                if (section.IsExpanded)
                {
                    CollapseSection(section);
                }
                else
                {
                    ExpandSection(section);
                }
            }
        }

        private void DoSelectPhoto(string code)
        {
            var photo = ViewModel.ViewPhotoLog.AllPhotos.Find(e => e.Code == code);
            SetSelectedPhoto(photo);
            ViewModel.CompletePhotoCommand.ChangeCanExecute();
            ViewModel.ReviewCapturesCommand.ChangeCanExecute();
            ViewModel.ReviewNextCaptureCommand.ChangeCanExecute();
            ViewModel.ReviewPrevCaptureCommand.ChangeCanExecute();
        }

        private void DoTileTap(string code)
        {
            ViewPhotoCapture capture = null;
            var photo = App.ViewPhotoLog.AllPhotos.Find(e => e.Code == code);
            if (photo != null)
            {
                SelectPhoto(photo);
                // A photo with no captures opens the camera preview; otherwise its most recent
                // capture is reviewed.
                if (photo.CaptureCount == 0)
                {
                    SetPageMode(PageMode.Previewing);
                }
                else
                {
                    capture = photo.ViewCaptures.LastOrDefault();
                }
            }
            else
            {
                // A code that matches no photo is looked up as a capture code, so one tap handler
                // serves both tile types.
                capture = App.ViewPhotoLog.AllPhotoCaptures.Find(e => e.Code == code);
            }

            if (capture != null)
            {
                ViewModel.IsBusy = true;
                ViewModel.RefreshReviewCaptures();
                SelectCapture(capture);
                SetPageMode(PageMode.Reviewing);
                ViewModel.IsBusy = false;
            }
        }

        private void DoRetakePhoto()
        {
            // Assumes SelectedPhoto is set; the photo is looked up again by code in the app's log
            // before retaking.
            var photoCode = ViewModel.SelectedPhoto.Code;
            var photo = App.ViewPhotoLog.AllPhotos.Find(e => e.Code == photoCode);
            if (photo != null)
            {
                SelectPhoto(photo);
                SetPageMode(PageMode.Previewing);
            }
        }

        private void SelectCapture(ViewPhotoCapture capture)
        {
            ViewModel.SelectedCapture = capture;
            SelectPhoto(capture.Photo);
            // SelectPhoto sets SelectedPhoto only in a queued main-thread call, so it is also set
            // here at once for the commands re-queried just below.
            ViewModel.SelectedPhoto = capture.Photo;
            ViewModel.ReviewPrevCaptureCommand.ChangeCanExecute();
            ViewModel.ReviewNextCaptureCommand.ChangeCanExecute();
        }

        private void SelectPhoto(ViewPhoto photo)
        {
            // The flag is cleared before the queued picker selection runs, so it only covers the
            // synchronous picker population and width refresh.
            _selectionInProgress = true;
            if (photo != null)
            {
                PopulatePhotoSetPickers(photo.PhotoLogSection);
                RefreshPickerWidths();
                // Picker selection is queued until after the pickers have been repopulated above.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetPickerSelections(photo);
                    ViewModel.SetDisplayPhotos(photo.PhotoSet);
                    ViewModel.SelectedPhoto = photo;
                    ViewModel.ReviewCapturesCommand.ChangeCanExecute();
                    ViewModel.ReviewPrevCaptureCommand.ChangeCanExecute();
                    ViewModel.ReviewNextCaptureCommand.ChangeCanExecute();
                    ViewModel.CompletePhotoCommand.ChangeCanExecute();

                });
            }
            _selectionInProgress = false;
        }


        private void DoSectionTap(string code)
        {
        }

        private void DoSelectAllFilter(string code)
        {
            Device.BeginInvokeOnMainThread(() => 
            {
                ViewModel.PopupMenuIsVisible = false;
                ViewModel.IsBusy = true;
            });
            // An unknown code gives a null filter, which ApplyDisplayFilter ignores, though the
            // busy state is still set and cleared.
            var filter = ViewModel.ViewPhotoLog.AllDisplayFilters.FirstOrDefault(e => e.Code == code);
            ApplyDisplayFilter(filter, true);
            Device.BeginInvokeOnMainThread(() => 
            {
                ViewModel.IsBusy = false;
            });
        }

        private void DoFilterTap(string code)
        {
            // Assumes a section is selected; the filter popup sets SelectedSection before this tap
            // can occur.
            var filter = ViewModel.SelectedSection.AllDisplayFilters.FirstOrDefault(e => e.Code == code);
            ApplyDisplayFilter(filter, ViewModel.IsFilteringAll);
            // Hiding the popup clears SelectedSection and IsFilteringAll, so it must run after the
            // filter has been applied.
            DoHideFilterPopupMenu();
        }
        private void DoSelectSectionFilter(string code)
        {
            var section = ViewModel.AllPhotoLogSections.FirstOrDefault(e => e.Code == code);
            if (section != null)
            {
                var control = ViewModel.SectionBrowsers.FirstOrDefault(e => e.BindingContext == section);
                if (control != null)
                {
                    control.PopupIsVisible = true;
                    ViewModel.SelectedSection = section;
                }
            }
        }

        private void ApplyDisplayFilter(ViewFilter filter, bool allSections = false)
        {
            if (filter != null)
            {
                if (allSections)
                {
                    foreach (var section in ViewModel.AllPhotoLogSections)
                    {
                        section.DisplayPhotoFilter = (PhotoFilter)filter.DisplayFilter;
                        // All and None never hide a section; any other filter hides sections that
                        // have no matching photos.
                        if (section.DisplayPhotoFilter == PhotoFilter.All || section.DisplayPhotoFilter == PhotoFilter.None)
                        {
                            section.IsFilteredIn = true;
                        }
                        else
                        {
                            section.IsFilteredIn = section.FilteredPhotoCount != 0;
                        }
                        var control = ViewModel.SectionBrowsers.FirstOrDefault(e => e.BindingContext == section);
                        if (control != null)
                        {
                            if (!section.IsFilteredIn)
                            {
                                // A height of 0 hides a filtered-out browser; -1 returns it to its
                                // natural size.
                                control.HeightRequest = 0;
                            }
                            else
                            {
                                control.HeightRequest = -1;
                            }
                        }
                    }
                    ViewModel.AllDisplayPhotoFilter = (PhotoFilter)filter.DisplayFilter;
                }
                else
                {
                    var section = ViewModel.SelectedSection;
                    if (section != null)
                    {
                        section.DisplayPhotoFilter = (PhotoFilter)filter.DisplayFilter;
                        ViewModel.RefreshBrowsePhotos();
                        // Filtering a collapsed section expands it so the result is visible.
                        if (!section.IsExpanded)
                        {
                            ExpandSection(section);
                        }
                    }
                }
            }
        }

        private void DoToggleCameraMode()
        {
            if (ViewModel.IsBasicCameraMode)
            {
                ViewModel.CurrentCameraMode = PhotoLogDashboardViewModel.CameraMode.Advanced;
            }
            else
            {
                ViewModel.CurrentCameraMode = PhotoLogDashboardViewModel.CameraMode.Basic;
            }
        }

        /// <summary>
        /// Keys looked up in the page's resource dictionaries; each string must match an x:Key in
        /// XAML exactly or the lookup finds nothing.
        /// </summary>
        public class ResourceKeys
        {
            public const string ReviewImageLayoutWidthRequest = "reviewImageLayoutWidthRequest";
            public const string ReviewImageLayoutHeightRequest = "reviewImageLayoutHeightRequest";

            public const string CaptureTileTemplate = "CaptureTileTemplate";
            public const string PhotoTileTemplate = "PhotoTileTemplate";
        }

        /// <summary>
        /// Manifest resource names of embedded blank images. They follow the
        /// default-namespace.folder.file pattern, so moving or renaming an image file changes the
        /// name and breaks the load.
        /// </summary>
        private class ResourceIds
        {
            public const string Blank1440x1080 = "Dravoto.SelteNor.Images.Blank_1440x1080.jpg";
            public const string Blank1080x1440 = "Dravoto.SelteNor.Images.Blank_1080x1440.jpg";
            public const string Blank2880x2160 = "Dravoto.SelteNor.Images.Blank_2880x2160.jpg";
            public const string Blank2160x2880 = "Dravoto.SelteNor.Images.Blank_2160x2880.jpg";
        }


        /// <summary>
        /// Static, so once set the no-network notice stays suppressed across page instances until
        /// the process restarts.
        /// </summary>
        private static bool _noNetworkMessageShown = false;

        /// <summary>
        /// Shared static lock object; any code that locks on it serializes with every instance of
        /// this page.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Runtime counterpart of generated InitializeComponent: loads this page's XAML, then binds
        /// each named element to its field. LoadFromXaml must run first, since FindByName only
        /// finds names after the XAML tree exists.
        /// </summary>
        private void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(PhotoLogDashboard));
            // FindByName returns null when the XAML has no element of that name, or when the
            // element is of a different type, so renaming an x:Name in XAML silently leaves the
            // matching field null here.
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
            // Element found last, but order here does not matter once the XAML is loaded.
            addNoteDialog = this.FindByName<Dravoto.SelteNor.Controls.AddNoteDialog>("addNoteDialog");
        }
    }
}
