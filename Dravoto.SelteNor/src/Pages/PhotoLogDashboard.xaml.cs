/*
 * Code-behind for a photo log page where the user browses sections, photo sets and photos,
 * previews a live camera and reviews captures. The constructor puts the page in browsing mode.
 * OnAppearing then creates the storage folders, builds the section controls and pickers, attaches
 * gestures, sensor and app event handlers, starts the monitors and finally clears the busy flag on
 * the main thread. OnDisappearing undoes that work: it stops monitors, detaches handlers and
 * collapses sections. The view model is held in a static field, so every instance of the page
 * shares it until ResetPage clears it. Capture status updates from the app set the owning photo's
 * completion and can hide or show section browsers.
 */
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
using PhotoLogViewModels = Dravoto.SelteNor.ViewModels.PhotoLogViewModels;

namespace Dravoto.SelteNor.Pages
{
    [QueryProperty(nameof(Prefilter), "filter")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoLogDashboard : BasePage
    {
        /// <summary>
        /// Set from the navigation query key "filter"; the value is URL-unescaped first, so "a%20b"
        /// becomes "a b". A non-empty code applies the matching display filter and expands all
        /// sections.
        /// </summary>
        public string Prefilter
        {
            get => _prefilter;
            set
            {
                _prefilter = Uri.UnescapeDataString(value);
                if (!string.IsNullOrEmpty(_prefilter))
                {
                    // FirstOrDefault yields null when no display filter has this code, and that
                    // null is passed on to ApplyDisplayFilter unchanged.
                    ViewFilter filter = App.ViewPhotoLog.AllDisplayFilters.FirstOrDefault(e => e.Code == _prefilter);
                    ApplyDisplayFilter(filter, true);
                    ExpandAllSections();
                }
            }
        }

        private string _prefilter = "";
        private List<FlashState> desiredFlashStateOrder = new List<FlashState> { FlashState.Auto, FlashState.Off, FlashState.On };

        TapGestureRecognizer _tapGesture;
        TapGestureRecognizer _doubleTapGesture;
        TapGestureRecognizer _imageTapGesture;
        TapGestureRecognizer _pickerTapGesture;
        PinchGestureRecognizer _previewPinchGesture;

        private LongPressBehavior _longPressBehavior;
        /// <summary>
        /// Volatile because it may be read from other threads. In the shown code only OnLongPressed
        /// writes it, and only to set it true.
        /// </summary>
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
        /// Static, so all instances of the page share one view model. It is filled lazily by the
        /// ViewModel getter and cleared by ResetPage.
        /// </summary>
        private static PhotoLogDashboardViewModel _viewModel;
        public PhotoLogDashboardViewModel ViewModel
        {
            get
            {
                // SetupCommands runs only when the cached field is empty, which means once after
                // each ResetPage, on the first access that follows.
                if (_viewModel == null)
                {
                    _viewModel = PhotoLogDashboardViewModel.Instance;
                    SetupCommands();
                }
                return _viewModel;
            }
            private set => _viewModel = value;
        }

        /// <summary>
        /// After this call, the next ViewModel access takes PhotoLogDashboardViewModel.Instance
        /// again and runs SetupCommands on it again.
        /// </summary>
        public static void ResetPage()
        {
            _viewModel = null;
        }

        public App App
        {
            get => Dravoto.SelteNor.App.Instance;
        }

        public PhotoLogDashboard()
        {
            InitializeComponent();

            // This first ViewModel access in the constructor is what triggers the lazy lookup and
            // command setup.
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
            // The modal pop is queued on the main thread without animation, and its task is
            // discarded, so resume does not wait for it.
            Device.BeginInvokeOnMainThread(() =>
            {
                _ = Navigation.PopModalAsync(false);
            });
        }

        internal override void OnAppSleep()
        {
            // The pop is only queued here, so base.OnAppSleep runs before the modal is actually
            // removed.
            Device.BeginInvokeOnMainThread(() =>
            {
                _ = Navigation.PopModalAsync(false);
            });
            base.OnAppSleep();
        }

        /// <summary>
        /// Fills the section pickers, then selects a photo. If App.SelectedPhotoCode matches a
        /// photo, its section filter, section, set filter, set and photo list are selected in that
        /// order. Otherwise the first photo of the first set is shown.
        /// </summary>
        private void PopulatePickers()
        {
            var logModel = ViewModel.ViewPhotoLog;

            // Populate sections and the section filter picker.
            PopulateSectionPickers(logModel);

            // The preferred photo code comes from the App variable
            if (!string.IsNullOrEmpty(App.SelectedPhotoCode))
            {
                // Find returns null when no photo has the stored code. In that case nothing is
                // selected and picker widths are not refreshed.
                ViewPhoto photo = ViewModel.ViewPhotoLog.AllPhotos.Find(e => e.Code == App.SelectedPhotoCode);
                if (photo != null)
                {
                    if (!string.IsNullOrEmpty(photo.PhotoLogSection.FilterCode))
                    {
                        // First throws if no section filter has the photo's filter code, so every
                        // non-empty section filter code must exist in DisplaySectionFilters.
                        var sectionFilter = ViewModel.DisplaySectionFilters.First(e => e.Code == photo.PhotoLogSection.FilterCode);
                        ViewModel.SetSelectedDisplaySectionFilter(sectionFilter);
                    }
                    ViewModel.SetSelectedDisplaySection(photo.PhotoLogSection);
                    // The set pickers are filled for the photo's section before the set filter
                    // lookup below and before the set is selected.
                    PopulatePhotoSetPickers(photo.PhotoLogSection);
                    if (!string.IsNullOrEmpty(photo.PhotoSet.FilterCode))
                    {
                        // Like the section filter lookup, this requires a matching entry in
                        // DisplayPhotoSetFilters; otherwise First throws.
                        var photoSetFilter = ViewModel.DisplayPhotoSetFilters.First(e => e.Code == photo.PhotoSet.FilterCode);
                        ViewModel.SetSelectedDisplayPhotoSetFilter(photoSetFilter);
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

        /// <summary>
        /// Rebuilds the expanded list from scratch, taking every section whose IsExpanded flag is
        /// set, so no entries are duplicated.
        /// </summary>
        private void InitializeExpandedSections()
        {
            ViewModel.ExpandedSections.Clear();
            ViewModel.ExpandedSections.AddRange(ViewModel.AllPhotoLogSections.Where(e => e.IsExpanded));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Queued to the main thread, so the status bar hides and the busy flag is set after
            // the synchronous setup below has begun.
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IStatusBar>().HideStatusBar();
                ViewModel.IsBusy = true;
            });

            // Stays true until the deferred block at the end of this method has run, which covers
            // the whole setup sequence.
            _isInitializing = true;

            SetupDirectories();

            // Section controls are refreshed before the pickers and section controls are built
            // from them.
            PhotoLogDashboardViewModel.Instance.RefreshSectionControls(ViewModel.ViewPhotoLog, Resources);

            PopulatePickers();
            
            AddAllSectionControls();

            InitializeControls();

            SetPageMode(PageMode.Browsing);

            captureImageView.OnAppearing();

            // Every photo in the log gets the same select command, so tapping any tile routes
            // through the view model.
            foreach (ViewPhoto photo in ViewModel.ViewPhotoLog.AllPhotos)
            {
                photo.SelectCommand = ViewModel.SelectPhotoCommand;
            }

            AddEventHandlers();

            // When no span is stored, the tile count is derived from screen width. Example: 1080 /
            // 2.625 = 411.4 units, 411.4 / 120 tile width = 3.43, which floors to 3.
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
                if (ViewModel.ExpandedSections.Count() == 0)
                {
                    ExpandFirstSection();
                }
                ViewModel.IsBusy = false;
                _isInitializing = false;
            });
        }

        /// <summary>
        /// Tears down in roughly the reverse order of OnAppearing, so no sensor, gesture or app
        /// event stays attached while the page is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            captureImageView.OnDisappearing();
            StopMonitors();
            RemoveEventHandlers();
            CollapseAllSections();
            DependencyService.Get<IStatusBar>().ShowStatusBar();
        }

        /// <summary>
        /// Returning true consumes the press. Busy swallows it. Previewing goes back to browsing,
        /// reviewing goes back to the last mode, and confirming hides the review and returns to
        /// previewing. Only browsing falls through to the base behaviour.
        /// </summary>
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

        /// <summary>
        /// Each path is built for a placeholder file name so that GetDirectoryName yields the
        /// folder to create. CreateDirectory also creates missing parents, such as Cache for
        /// Cache/Tiles.
        /// </summary>
        private void SetupDirectories()
        {
            FileHelper helper = new FileHelper();
            string dirname;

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

        /// <summary>
        /// Gesture recognizers are reused if present and created if null. RemoveEventHandlers nulls
        /// them, so each appearance attaches fresh instances bound to the current view model
        /// commands.
        /// </summary>
        private void AddEventHandlers()
        {
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;

            if (_tapGesture == null)
            {
                _tapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1,
                };
            }

            if (_doubleTapGesture == null)
            {
                _doubleTapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 2
                };
            }

            if (_previewPinchGesture == null)
            {
                _previewPinchGesture = new PinchGestureRecognizer();
            }

            cameraViewLayout.GestureRecognizers.Add(_tapGesture);

            if (_imageTapGesture == null)
            {
                // The command is captured when the recognizer is created, from whatever view model
                // is current at that moment.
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
            // A tap on the set picker runs the view model's hide-pickers command.
            photoSetPicker.GestureRecognizers.Add(_pickerTapGesture);

            previewingLayout.GestureRecognizers.Add(_previewPinchGesture);
            _previewPinchGesture.PinchUpdated += _previewPinchGesture_PinchUpdated;
            ViewModel.ImageAvailable += ViewModel_ImageAvailable;
            // Accelerometer readings only update LastAcceleration. Monitoring itself is started
            // separately in StartMonitors.
            Accelerometer.ReadingChanged += Accelerometer_ReadingChanged;

            App.OnPhotoReviewUpdateReceived += App_OnPhotoReviewUpdateReceived;
            LayoutChanged += PhotoLogDashboard_LayoutChanged;

            ViewModel.AddEventHandlers();
        }

        private void _previewPinchGesture_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
        }

        private void _pinchGesture_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
        }

        /// <summary>
        /// Detaches in mirror order to AddEventHandlers. Starting with the view model's own
        /// handlers stops its events from reaching the page while the gestures are removed.
        /// </summary>
        private void RemoveEventHandlers()
        {
            ViewModel.RemoveEventHandlers();

            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            if (_previewPinchGesture != null)
            {
                previewingLayout.GestureRecognizers.Remove(_previewPinchGesture);
                _previewPinchGesture.PinchUpdated -= _previewPinchGesture_PinchUpdated;
                // Nulling the field makes AddEventHandlers build a new pinch recognizer on the
                // next appearance.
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
            LayoutChanged -= PhotoLogDashboard_LayoutChanged;
        }

        /// <summary>
        /// OnDisplayInfoChanged variation
        /// </summary>
        private void PhotoLogDashboard_LayoutChanged(object sender, EventArgs e)
        {
            // Screen metrics are refreshed first, because the rotation and size used below are
            // read from App.
            App.RefreshScreenMetrics();
            // The getter is evaluated only for its side effects. The value is discarded.
            _ = ViewModel.BrowseTileWidth;
            // Upright orientations get 3 tiles per row, and rotated ones get 7.
            ViewModel.BrowseTilesSpan = App.ScreenRotation == DisplayRotation.Rotation0 || App.ScreenRotation == DisplayRotation.Rotation180 ? 3 : 7;
            // Example: a height of 2340 at density 2.625 gives 891.4 units, minus 170 gives a
            // maximum of 721.4.
            TilesViewSettings.MaximumHeight = App.ScreenHeight / App.ScreenDensity - 170;
            ViewModel.InvalidateScreenOrientation();
            // Only expanded sections are invalidated, so collapsed ones are not laid out again
            // until they open.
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
            // In upright orientations the height is forced to a 4:3 portrait ratio, so a width of
            // 360 gives 480. Otherwise the frame's measured height is kept.
            double h = captureImageSizerFrame.Height;
            double w = captureImageSizerFrame.Width;
            if (App.ScreenRotation == DisplayRotation.Rotation0 || App.ScreenRotation == DisplayRotation.Rotation180)
            {
                h = w * 4 / 3;
            }
            // Widths of 10 or less are ignored, which skips the unlaid-out state where Xamarin
            // reports -1 or 0.
            if (w > 10)
            {
                Resources[ResourceKeys.ReviewImageLayoutWidthRequest] = w;
                if (_cameraPreview != null)
                {
                    _cameraPreview.WidthRequest = w;
                    _cameraPreview.HeightRequest = h;
                }
            }
        }

        /// <summary>
        /// Only ids beginning with the current log's code are handled. Approved marks the owning
        /// photo complete, while Captured, Confirmed and Deleted clear completion. Any other status
        /// changes nothing but still invalidates the capture.
        /// </summary>
        private void App_OnPhotoReviewUpdateReceived(string id, int status, string newNote, string overlayMetadata, int exportRotate, string formattedNotes, string allNotes)
        {
            // This receiving client controls entire photo capture approval process.
            if (id.StartsWith(App.CurrentPhotoLog.Code))
            {
                // The raw int is cast to the enum, so unknown values reach the default branch and
                // leave completion as it is.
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
                        PhotoLogViewModels.ViewPhotoLogSection section = owner.PhotoLogSection;
                        // Under a non-All filter, a section with no filtered photos is marked
                        // filtered out. Its browser then gets height 0 to hide it, or -1 to go
                        // back to automatic sizing.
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

                if (ViewModel.IsReviewing)
                {
                    // While reviewing, the selected capture getter is read only for its side
                    // effects, and the result is discarded.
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
            // Xamarin.Essentials throws when Start is called on an accelerometer that is already
            // monitoring, hence the check. Stop is guarded the same way.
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

        /// <summary>
        /// Only the latest acceleration vector is kept; earlier readings are overwritten.
        /// </summary>
        private void Accelerometer_ReadingChanged(object sender, AccelerometerChangedEventArgs e)
        {
            AccelerometerData data = e.Reading;
            LastAcceleration = data.Acceleration;
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Replacing the SectionBrowsers collection rebuilds all section controls so that the
            // page matches it.
            if (e.PropertyName == nameof(PhotoLogDashboardViewModel.SectionBrowsers))
            {
                AddAllSectionControls();
            }
        }
    }
}
