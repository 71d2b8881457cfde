/*
 * Acts as the application object and a static hub for app-wide state: the current job, its first
 * photo log and a lazily built view of that log, the selected photo, screen and network metrics,
 * and settings held in a persistent state object that is saved to and read from an XML file. The
 * lifecycle callbacks set the order: OnStart and OnResume restore state, subscribe to platform
 * events and then call Restart, which refreshes metrics and, when a web root URL is set and the
 * network is up, starts the photo review SignalR client and reads the location. OnSleep saves
 * state and drops the connectivity and display subscriptions. Captures reach the database two
 * ways: LoadJob pulls a capture list from the web service and merges it through
 * RefreshJobCapturesAsync, and hub messages are merged one at a time by UpsertPhotoCapture.
 * Properties set through SetProperty raise PropertyChanged on the single App instance, so the
 * constructor must run before any of their setters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;

using Dravoto.Models.Lib;
using Dravoto.Models.JobModels;
using Dravoto.Models.PhotoLogModels;

using Dravoto.SelteNor.Data;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Services;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.PhotoLogViewModels;
using Dravoto.SelteNor.Resources; // Namespace for AppResources localization class
using Dravoto.SelteNor.Pages;
using Dravoto.SelteNor.Models;


namespace Dravoto.SelteNor
{
    public partial class App : Application
    {
        #region Static Variables broadcast
        /// <summary>
        /// Starts with an empty delegate, so raising it works even when no handler has subscribed;
        /// InvokeNativeTakePicture raises it.
        /// </summary>
        public static event Action NativeTakePicture = delegate { };

        /// <summary>
        /// Plain backing value for DeviceRegistrationURL; nothing in this class persists it.
        /// </summary>
        static string _deviceRegistrationURL = "";

        /// <summary>
        /// Backing values for the capability flags below; StoreApplicationState copies these three
        /// into the saved state.
        /// </summary>
        static bool _canUploadHighResolution = false;
        static bool _isPushEnabled = false;

        static string _subscriberType = "Lite";

        static string _webAccessToken = "";
        static string _webSiteVersion = "";

        /// <summary>
        /// Both capture sizes start at 0 by 0 until something assigns them through the properties
        /// below.
        /// </summary>
        static Size _captureLowResolution = new Size(0,0);
        static Size _captureHighResolution = new Size(0,0);

        /// <summary>
        /// Same file name is used by RestoreApplicationState and StoreApplicationState, so they
        /// read and write one file.
        /// </summary>
        static string _appStateFileName = "AppState.xml";

        static string _logFileName = "SQL.log";
        static bool _isLogging = false;

        static bool _canCreateJob = true;

        /// <summary>
        /// Instance field read through IsNetworkAvailable; starts true and is recomputed by
        /// RefreshConnectivityStatus, which runs from Restart and from connectivity events that may
        /// arrive off the main thread, hence volatile.
        /// </summary>
        volatile bool _hasInternet = true;
        #endregion

        #region static app state
        /// <summary>
        /// Backing field for JobTitle, which LoadJob sets from the job name.
        /// </summary>
        static volatile string _jobTitle = "";
        /// <summary>
        /// One collection instance for the app's lifetime; ReviewCaptures hands out this same
        /// object rather than a copy.
        /// </summary>
        static ObservableCollectionFast<ViewPhotoCapture> _reviewCaptures = new ObservableCollectionFast<ViewPhotoCapture>();

        /// <summary>
        /// Read and written from the main thread and from LoadJob's background continuation path,
        /// hence volatile.
        /// </summary>
        static volatile bool _isJobReady = false;
        static volatile bool _isJobLoading = false;
        #endregion


        #region static UI metrics state
        /// <summary>
        /// Updated by RefreshScreenMetrics on every Restart and by RefreshScreenRotation when the
        /// main display changes.
        /// </summary>
        public static DisplayRotation ScreenRotation { get; private set; } = DisplayRotation.Rotation0; //Rotation0 is portrait
        #endregion


        /// <summary>
        /// Starts with an empty delegate so raising it needs no null check.
        /// </summary>
        public event Action AdvancedTakePicture = delegate { };

        #region Singleton implmentation
        /// <summary>
        /// Set as the first step of the constructor; every static property that goes through
        /// SetProperty or TheAppState dereferences it.
        /// </summary>
        public static App Instance { get; private set; }

        public static SelteNor.Lib.AppState TheAppState
        {
            get
            {
                // Reads the instance property, which creates an empty state object on first use,
                // so this never returns null once Instance exists.
                return Instance.PersistentAppState;
            }
        }

        /// <summary>
        /// Shared setter for the static properties: it writes the backing field only when the value
        /// differs, runs onChanged after the write, then raises PropertyChanged on the App instance
        /// with the caller's property name, and returns whether a change happened.
        /// </summary>
        protected static bool SetProperty<T>(ref T backingStore, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            // Default comparer gives value equality for strings and numbers, so setting "abc" over
            // "abc" returns false and raises nothing.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            if (onChanged != null)
                onChanged();
            // Static properties have no instance of their own, so bindings observe them through
            // the App instance; this throws if Instance has not been set yet.
            Instance.OnPropertyChanged(propertyName);
            return true;
        }

        public static string SelectedPhotoCode
        {
            get { return TheAppState.ResumeBundle.SelectedPhotoCode; }
            // Passes the bundle's field by reference, so the value lands directly in the persisted
            // resume state and is saved with it.
            set { SetProperty(ref TheAppState.ResumeBundle.SelectedPhotoCode, value); }
        }

        public static string JobTitle
        {
            get { return _jobTitle; }
            set { SetProperty(ref _jobTitle, value); }
        }

        /// <summary>
        /// Read-only accessor: callers change the contents, never the collection itself.
        /// </summary>
        public static ObservableCollectionFast<ViewPhotoCapture> ReviewCaptures { get { return _reviewCaptures; } }

        #region UI metrics
        /// <summary>
        /// Both values are written only by RefreshConnectivityStatus.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; private set; }

        public static ConnectionProfile ConnectionProfile { get; private set; }
        
        #endregion

        /// <summary>
        /// Settable flag with no logic here; pages can use it to show the network warning once.
        /// </summary>
        public static bool HasShownNetworkWarning { get; set; }

        public static bool IsNetworkAvailable
        {
            get
            {
                // Reflects the last RefreshConnectivityStatus result, not a live check.
                return Instance._hasInternet;
            }
        }
        #endregion

        #region Database
        /// <summary>
        /// SQLite file name for the local database.
        /// </summary>
        public const string DatabaseFileName = "PrivemexRepositories.db3";

        static DbContext _database;

        public static DbContext Database
        {
            get
            {
                // Created on first access from the platform's ISQLite service and then reused for
                // every later call.
                if (_database == null)
                {
                    var connection = DependencyService.Get<ISQLite>();
                    _database = new DbContext(connection);
                }
                return _database;
            }
        }

        #endregion

        #region If File Logging //Not Active -
        /// <summary>
        /// File logging streams; nothing in this class opens them.
        /// </summary>
        static StreamWriter _logStream;
        static FileStream _isoStream;

        #endregion
        /// <summary>
        /// Every catch block in this class passes its exception here.
        /// </summary>
        public static void LogException(Exception ex)
        {
        }


        public App()
        {
            // Set before InitializeComponent and the shell so that any static setter raised during
            // start-up finds an instance to notify on.
            Instance = this;

            InitializeComponent();
            MainPage = new AppShell();
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            RestoreApplicationState();
            // State is restored before Restart because Restart reads WebRootURL from the restored
            // state to decide whether to connect.
            AddEventHandlers();
            Restart();
        }

        /// <summary>
        /// Attaches the platform handlers; OnStart and OnResume call it, and OnSleep calls
        /// RemoveEventHandlers to detach the first two.
        /// </summary>
        void AddEventHandlers()
        {
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        void RemoveEventHandlers()
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
        }

        protected override void OnSleep()
        {
            (CurrentPage as BasePage)?.OnAppSleep();

            // Saved before the handlers go, so the file holds the job and settings current at the
            // moment the app sleeps.
            StoreApplicationState();
            RemoveEventHandlers();

            // Restores the status bar through the platform service while the app is in the
            // background.
            DependencyService.Get<IStatusBar>().ShowStatusBar();
            base.OnSleep();
        }

        protected override void OnResume()
        {
            // Mirrors OnStart, then lets the current page react once the app state and connections
            // are back.
            RestoreApplicationState();
            AddEventHandlers();
            Restart();

            (CurrentPage as BasePage)?.OnAppResume();
        }

        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Forwards the event's values rather than re-reading Connectivity, so the status
            // matches the change that was reported.
            RefreshConnectivityStatus(e.NetworkAccess, e.ConnectionProfiles);
        }

        /// <summary>
        /// Refreshes display and network state, then starts remote services only when both a web
        /// root URL and an internet connection are present.
        /// </summary>
        void Restart()
        {
            RefreshScreenMetrics();
            RefreshConnectivityStatus(Connectivity.NetworkAccess, Connectivity.ConnectionProfiles);

               // WebRootURL fills in the client's default URL if the stored one is empty, so this
               // test is made against the effective address.
               if (!string.IsNullOrEmpty(WebRootURL) && IsNetworkAvailable)
                {
                    SetupSignalrHubs();
                    // Fire-and-forget: SetupGeolocator is async void, so Restart does not wait for
                    // a location.
                    SetupGeolocator();
                }
        }


        #region Exception logging
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Recovers by rerunning Restart, which re-reads metrics and connectivity and, when
            // online, creates or renews the hub client.
            Restart();
        }

        void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            // Only rotation is refreshed here; height, width and density are refreshed by Restart.
            RefreshScreenRotation(e.DisplayInfo);
        }

        #endregion

        /// <summary>
        /// Stores the access level and picks one connection profile; checks run in a fixed order
        /// and a later match overwrites an earlier one.
        /// </summary>
        void RefreshConnectivityStatus(NetworkAccess access, IEnumerable<ConnectionProfile> profiles)
        {
            NetworkAccess = access;
            // With profiles WiFi and Cellular the result is Cellular, because Cellular is tested
            // after WiFi; if none of the four is present the previous profile stays.
            if (profiles.Contains(ConnectionProfile.WiFi))
                ConnectionProfile = ConnectionProfile.WiFi;
            if (profiles.Contains(ConnectionProfile.Cellular))
                ConnectionProfile = ConnectionProfile.Cellular;
            if (profiles.Contains(ConnectionProfile.Ethernet))
                ConnectionProfile = ConnectionProfile.Ethernet;
            if (profiles.Contains(ConnectionProfile.Bluetooth))
                ConnectionProfile = ConnectionProfile.Bluetooth;
            // Constrained internet still counts as online, so a captive or metered link keeps
            // remote features enabled.
            _hasInternet = NetworkAccess == NetworkAccess.Internet || NetworkAccess == NetworkAccess.ConstrainedInternet;

        }


        #region Location
        /// <summary>
        /// Most recent location read by SetupGeolocator; stays null until a read succeeds.
        /// </summary>
        static Xamarin.Essentials.Location _lastLocation;

        internal async static void SetupGeolocator()
        {
            try
            {
                // Any failure, such as a denied permission or no fix, lands in the catch and
                // leaves the previous location in place.
                _lastLocation = await Xamarin.Essentials.Geolocation.GetLocationAsync();
            }
            catch (Exception ex)
            {
                Debug.Print(ex.Message);
                LogException(ex);
            }
        }

        #endregion

        #region Job

        #region Load Job
        /// <summary>
        /// Curent Capture Summaries
        /// The capture details of a job can be updated separately from the basic job.
        /// Typically, the basic is kicked off from job load or different selection lsting.
        /// This can be consumed while in progress, and individual recprds are comitted
        /// incrementally.
        /// If the consumer is expecting async, it will run after the update.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task RefreshJobCapturesAsync(int id)
        {
            // Uses the in-memory CurrentJob when the id matches, so its loaded graph is updated;
            // any other id is eager-loaded from the repository.
            Job job = null;

            if (CurrentJob != null && CurrentJob.Id == id)
            {
                job = CurrentJob;
            }
            else
            {
                job = JobsRepository.EagerLoad(id);
            }

            if (job != null)
            {
                // Works only on the first folder's first photo log; First throws when either
                // collection is empty.
                PhotoLog log = job.JobFolders.First().PhotoLogs.First();
                if (log != null)
                {
                    // Pulls the server's capture list for the job by code; the merge below runs
                    // once per returned summary.
                    var response = await GetCaptureListAsync(job.Code);
                    int captureCount = response.Count;

                    foreach (var summary in response)
                    {
                        // Each summary has its own try, so a summary whose photo code is not in
                        // the log throws out of First and is skipped without stopping the rest.
                        try
                        {
                            var photoUpdated = false;
                            var photoCode = summary.PhotoCode;
                            var photo = log.AllPhotos.First(e => e.Code == photoCode);

                            if (photo == null) throw new KeyNotFoundException();

                            // Matches by capture code: an unknown code creates a new record, a
                            // known one is updated in place.
                            var dbCapture = log.AllPhotoCaptures.FirstOrDefault(e => e.Code == summary.Code);
                            if (dbCapture == null)
                            {
                                // Location is not in the summary, so new records start at 0, 0.
                                var newCapture = new PhotoCapture
                                {
                                    PhotoId = photo.Id,
                                    Code = summary.Code,
                                    Latitude = 0,
                                    Longitude = 0,
                                    CapturedDate = summary.CapturedDateTime,
                                    FileName = summary.FileName,
                                    ExportRotate = summary.ExportRotate,
                                    CaptureNumber = photo.CaptureCount,
                                    ReviewStatus = summary.Status,
                                    Notes = summary.Notes
                                };

                                photo.PhotoCaptures.Add(newCapture);

                                // Sets completion for a new capture from its status; statuses not
                                // listed leave IsComplete unchanged.
                                switch (summary.Status)
                                {
                                    case PhotoCaptureStatus.AwaitingReview:
                                        // Awaiting review completes a non-series photo right away,
                                        // while a series photo stays open for more captures.
                                        photo.IsComplete = !photo.IsSeries;  //don't auto complete non-series captures
                                        break;
                                    case PhotoCaptureStatus.ReviewAccepted:
                                        photo.IsComplete = true;
                                        break;
                                    case PhotoCaptureStatus.ReviewRejected:
                                    case PhotoCaptureStatus.ResubmitRequested:
                                        photo.IsComplete = false;
                                        break;
                                }

                                photo.CaptureCount = photo.PhotoCaptures.Count();
                                photoUpdated = true;
                                // The new capture is saved on its own; the photo with its new
                                // count is saved further down.
                                await App.Database.SaveAsync(newCapture);
                            }
                            else
                            {
                                var recordChanged = false;

                                // Status Any in a summary means no status information, so the
                                // stored status is kept.
                                if (summary.Status != PhotoCaptureStatus.Any)
                                    if (dbCapture.ReviewStatus != summary.Status)
                                    {
                                        dbCapture.ReviewStatus = summary.Status;
                                        recordChanged = true;

                                        // Relies on the enum order: any status numerically above
                                        // AwaitingReview takes this branch, anything at or below
                                        // it takes the else.
                                        if (summary.Status > PhotoCaptureStatus.AwaitingReview)  //approved
                                        {
                                            // Only a non-series photo that is not yet complete is
                                            // marked complete; a series photo's completion is left
                                            // as is.
                                            if (!photo.IsComplete && !photo.IsSeries)  //don't auto complete non-series captures
                                            {
                                                photo.IsComplete = true;
                                                photoUpdated = true;
                                            }
                                        }
                                        else if (photo.IsComplete)  //pending or rejected
                                        {
                                            photo.IsComplete = false;
                                            photoUpdated = true;
                                        }
                                    }

                                // Incoming notes replace stored notes only when the stored notes
                                // are empty or differ in length: stored "OK" and incoming "No" are
                                // both two characters, so no update.
                                if (!string.IsNullOrEmpty(summary.Notes))
                                {
                                    if (string.IsNullOrEmpty(dbCapture.Notes)
                                    || (dbCapture.Notes.Length != summary.Notes.Length))
                                    {
                                        dbCapture.Notes = summary.Notes;
                                        recordChanged = true;
                                    }
                                }

                                // Saving first and then copying into the view keeps the open view
                                // consistent with what is stored.
                                if (recordChanged)
                                {
                                    await App.Database.SaveAsync(dbCapture);

                                    // ViewPhotoLog is built on demand from the current job, so
                                    // this also covers captures of a job that is not the current
                                    // one only if their code appears in the current log.
                                    if (ViewPhotoLog != null)
                                    {
                                        var viewCapture = ViewPhotoLog.AllPhotoCaptures.Find(e => e.Code == summary.Code);
                                        if (viewCapture != null)
                                        {
                                            //copy over any current values....
                                            viewCapture.Notes = dbCapture.Notes;
                                            viewCapture.ReviewStatus = dbCapture.ReviewStatus;
                                        }
                                    }
                                }
                            }

                            // Saved once per summary, after both the new-capture and the update
                            // branches have had their say.
                            if (photoUpdated)
                                await App.Database.SaveAsync(photo);
                        }
                        catch (Exception ex)
                        {
                            // The loop continues with the next summary after logging.
                            LogException(ex);
                        }
                    }
                }
            }
        }


        static async Task RefreshCurrentJobCapturesAsync()
        {
            // Requires CurrentJob to be set; LoadJob only calls this after checking that.
            await RefreshJobCapturesAsync(App.CurrentJob.Id);
        }

        /// <summary>
        /// Same merge as RefreshJobCapturesAsync but always against CurrentJob and its capture
        /// list, and without copying changed captures into ViewPhotoLog.
        /// </summary>
        static async Task RefreshCurrentJobCapturesAsync_Old()
        {
            Job job = App.CurrentJob;

            if (job != null)
            {
                PhotoLog log = job.JobFolders.First().PhotoLogs.First();
                if (log != null)
                {

                    // Reads the list for CurrentJob's code, so CurrentJob must not be null here.
                    var response = await GetCurrentCaptureListAsync();
                    int captureCount = response.Count;
                    foreach (var summary in response)
                    {
                        try
                        {
                            var photoUpdated = false;
                            var photoCode = summary.PhotoCode;
                            // A summary for a photo code not in the log throws here and is skipped
                            // by the catch below.
                            var photo = log.AllPhotos.First(e => e.Code == photoCode);

                            if (photo == null) throw new KeyNotFoundException();

                            var dbCapture = log.AllPhotoCaptures.FirstOrDefault(e => e.Code == summary.Code);

                            if (dbCapture == null)
                            {
                                var newCapture = new PhotoCapture
                                {
                                    PhotoId = photo.Id,
                                    Code = summary.Code,
                                    Latitude = 0,
                                    Longitude = 0,
                                    CapturedDate = summary.CapturedDateTime,
                                    FileName = summary.FileName,
                                    ExportRotate = summary.ExportRotate,
                                    CaptureNumber = photo.CaptureCount,
                                    ReviewStatus = summary.Status,
                                    Notes = summary.Notes
                                };

                                photo.PhotoCaptures.Add(newCapture);

                                switch (summary.Status)
                                {
                                    case PhotoCaptureStatus.AwaitingReview:
                                        photo.IsComplete = !photo.IsSeries;  //don't auto complete non-series captures
                                        break;
                                    case PhotoCaptureStatus.ReviewAccepted:
                                        photo.IsComplete = true;
                                        break;
                                    case PhotoCaptureStatus.ReviewRejected:
                                    case PhotoCaptureStatus.ResubmitRequested:
                                        photo.IsComplete = false;
                                        break;
                                }
                                photo.CaptureCount = photo.PhotoCaptures.Count();
                                photoUpdated = true;
                                await App.Database.SaveAsync(newCapture);
                            }
                            else
                            {
                                var recordChanged = false;

                                if (summary.Status != PhotoCaptureStatus.Any)
                                    if (dbCapture.ReviewStatus != summary.Status)
                                    {
                                        dbCapture.ReviewStatus = summary.Status;
                                        recordChanged = true;
                                        // Relies on enum order: statuses above AwaitingReview
                                        // count as approved.
                                        if (summary.Status > PhotoCaptureStatus.AwaitingReview)  //approved
                                        {
                                            if (!photo.IsComplete && !photo.IsSeries)  //don't auto complete non-series captures
                                            {
                                                photo.IsComplete = true;
                                                photoUpdated = true;
                                            }
                                        }
                                        else if (photo.IsComplete)  //pending or rejected
                                        {
                                            photo.IsComplete = false;
                                            photoUpdated = true;
                                        }
                                    }

                                // Replaces stored notes only when they are empty or differ in
                                // length from the incoming ones.
                                if (!string.IsNullOrEmpty(summary.Notes))
                                    if (string.IsNullOrEmpty(dbCapture.Notes) || (dbCapture.Notes.Length != summary.Notes.Length))
                                    {
                                        dbCapture.Notes = summary.Notes;
                                        recordChanged = true;
                                    }

                                if (recordChanged)
                                    await App.Database.SaveAsync(dbCapture);
                            }

                            if (photoUpdated)
                                await App.Database.SaveAsync(photo);
                        }
                        catch (Exception ex)
                        {
                            // Logs and moves to the next summary.
                            LogException(ex);
                        }
                    }
                }
            }
        }

        #endregion Load Job

        #region Load Flags
        public static bool IsJobReady
        {
            get { return _isJobReady; }
            // Raises PropertyChanged so bound pages can switch out of their loading state.
            set { SetProperty(ref _isJobReady, value); }
        }

        public static bool IsJobLoading
        {
            get { return _isJobLoading; }
            // Set true at the start of LoadJob and false when it finishes or finds nothing to
            // load.
            set { SetProperty(ref _isJobLoading, value); }
        }
        #endregion Load Flags

        #region Load Job
        /// <summary>
        /// Loads a new job from the database into 4App state.
        /// This load will also ensure that all higher level DAO models are also loaded.
        /// The method is expected to be run in a refresh UI thread.
        /// </summary>
        /// <param name="id"></param>
        public static void LoadJob(int id)
        {
            // Loading flags go up before the repository call, so bound UI shows a load in progress
            // during the synchronous eager load.
            IsJobReady = false;
            IsJobLoading = true;
            // Synchronous on the caller's thread; the remote capture refresh below is the only
            // part moved off it.
            var job = JobsRepository.EagerLoad(id);

            // Cleared before the job switches so a code from the previous job is never applied to
            // the new one.
            SelectedPhotoCode = "";
            // Setting a different job also drops the cached view log, so it is rebuilt from the
            // new job.
            CurrentJob = job;    //Load the static job pointer

            // A missing job or a job with no photo log ends the load here with IsJobReady still
            // false.
            if (CurrentJob != null && CurrentPhotoLog != null)
            {
                JobTitle = CurrentJob.Name;
                // The web service call and database writes run on a worker thread so the caller is
                // not held up.
                Task.Run(async () =>
                {
                    // A failed refresh leaves the captures as stored, and the log is still built.
                    try
                    {
                        await RefreshCurrentJobCapturesAsync();
                    }
                    catch (Exception ex)
                    {
                        LogException(ex);
                    }
                    // The log is rebuilt on the main thread, where the job is set and the pages
                    // read it, and only while this job is current: a job loaded since then is
                    // rebuilt, and made ready, by its own load.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (CurrentJob != job)
                            return;
                        // Forces the view log to be rebuilt from the job after the refresh wrote
                        // new captures into it.
                        _viewPhotoLog = null;

                        // Selects the first photo of the new log, if any, unless a saved selection was
                        // reapplied since the empty code was set above.
                        if (string.IsNullOrEmpty(SelectedPhotoCode))
                            SelectedPhotoCode = ViewPhotoLog.AllPhotos.FirstOrDefault()?.Code;

                        // Dashboard sections are built from the rebuilt log before the view models
                        // are invalidated and the job is flagged ready.
                        PhotoLogDashboardViewModel.Instance.CreateAllSectionControls(ViewPhotoLog, null);
                        PhotoLogDashboardViewModel.Instance.InvalidateJob();
                        JobInfoViewModel.Instance.InvalidateJob();
                        JobDetailsViewModel.Instance.InvalidateJob();
                        // Ready goes up before loading goes down, so observers never see both
                        // false once a job has loaded.
                        IsJobReady = true;
                        IsJobLoading = false;
                    });
                });
            }
            else
            {
                // Nothing to load, so only the loading flag is reset.
                IsJobLoading = false;
            }
        }
        #endregion Load Job
        #endregion Job

        #region Job Current Detail from WS
        static async Task<List<PhotoCaptureSummary>> GetCurrentCaptureListAsync()
        {
            // Throws if no job is loaded, since it reads CurrentJob.Code.
            return await GetCaptureListAsync(CurrentJob.Code);
        }

        /// <summary>
        /// Get the current capture listing for a job.
        /// </summary>
        /// <param name="jobCode">job code</param>
        /// <returns>capture listing</returns>
        public async static Task<List<PhotoCaptureSummary>> GetCaptureListAsync(string jobCode)
        {
            // A new client is made per call; its address comes from the static WebRootUrl that
            // WebRootURL keeps in step.
            CmdCentralWSClient wsClient = new CmdCentralWSClient();

            return await wsClient.GetCaptureListAsync(jobCode);
        }

        #endregion

        #region CurrentJob, PhotoLog, Summary and Current
        public static bool IsJobLoaded
        {
            // True as soon as CurrentJob is assigned, even while LoadJob is still refreshing
            // captures.
            get { return (_currentJob != null); }
        }

        static Job _currentJob = null;
        /// <summary>
        /// Cache behind ViewPhotoLog; null means rebuild on next read.
        /// </summary>
        static ViewPhotoLog _viewPhotoLog = null;

        public static Job CurrentJob
        {
            get
            {
                return _currentJob;
            }
            set
            {
                // Reference comparison: assigning the same job object keeps the cached view log, a
                // different object clears it.
                if (_currentJob != value)
                {
                    _currentJob = value;
                    _viewPhotoLog = null; //kicks off conversion
                }
            }
        }

        /// <summary>
        /// Walks to the first folder's first photo log and returns null at the first missing step
        /// instead of throwing.
        /// </summary>
        public static PhotoLog CurrentPhotoLog
        {
            get
            {
                PhotoLog result = null;
                if (CurrentJob != null)
                {
                    if (CurrentJob.JobFolders != null)
                    {
                        // An empty folder list or empty log list gives null, which LoadJob treats
                        // as nothing to load.
                        if (CurrentJob.JobFolders.Count() > 0)
                        {
                            JobFolder f = CurrentJob.JobFolders.First();
                            if (f != null)
                                if (f.PhotoLogs != null)
                                {
                                    if (f.PhotoLogs.Count() > 0)
                                    {
                                        result = f.PhotoLogs.First();
                                    }
                                }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// When the current job is used a photo log in its current state is exposed.
        /// The well is currently empty when no job is loaded.
        /// </summary>
        public static ViewPhotoLog ViewPhotoLog
        {
            // Built on first read from CurrentPhotoLog and then reused until CurrentJob changes or
            // the cache is cleared; stays null while there is no log.
            get
            {
                if (_viewPhotoLog == null)
                {
                    if (CurrentPhotoLog != null)
                    {
                        _viewPhotoLog = new ViewPhotoLog(CurrentPhotoLog);
                    }
                }
                return _viewPhotoLog;
            }
            set
            {
                // Allows a caller to replace or clear the cached view directly; null makes the
                // next read rebuild it.
                _viewPhotoLog = value;
            }
        }

        static ViewPhotoCapture _selectedCapture = null;
        /// <summary>
        /// Plain holder with no change notification; bindings are not told when it changes.
        /// </summary>
        public static ViewPhotoCapture SelectedCapture
        {
            get
            {
                return _selectedCapture;
            }
            set
            {
                if (_selectedCapture != value)
                {
                    _selectedCapture = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Set by pages; OnSleep and OnResume forward lifecycle calls to it when it is a BasePage.
        /// </summary>
        public static Xamarin.Forms.Page CurrentPage { get; set; }
        #region AppState

        /// <summary>
        /// Written by RefreshScreenMetrics from the main display info.
        /// </summary>
        public static int ScreenHeight { get; private set; }
        public static int ScreenWidth { get; private set; }
        public static double ScreenDensity { get; private set; }
        public static string DeviceCode { get; set; }  //typically Android or Id hex string
        public static string DeviceName { get; set; }
        public static string CurrentUserName { get; set; }

        #region AppState Properties
        /// <summary>
        /// Held in memory only; StoreApplicationState does not write it.
        /// </summary>
        public static string DeviceRegistrationURL
        {
            get { return _deviceRegistrationURL; }
            set { _deviceRegistrationURL = value; }
        }
        public static bool HasAcceptedEULA
        {
            // Reads and writes the registration bundle field, so acceptance is saved with the
            // persisted state.
            get { return TheAppState.RegisterBundle.HasAcceptedEULA; }
            set { SetProperty(ref TheAppState.RegisterBundle.HasAcceptedEULA, value); }
        }

        public static string WebRootURL
        {
            get
            {
                
                    // Empty stored URL is replaced by the client's default through the setter, so
                    // the default is persisted from then on.
                    if (string.IsNullOrEmpty(TheAppState.RegisterBundle.WebRootURL))
                    {
                        //Default value
                        WebRootURL = CmdCentralWSClient.WebRootUrl;
                        
                    }
                    return TheAppState.RegisterBundle.WebRootURL;

            }
            set
            {
                // Only a real change is pushed to the web service client, keeping the two
                // addresses in step.
                if (SetProperty(ref TheAppState.RegisterBundle.WebRootURL, value))
                {
                    CmdCentralWSClient.WebRootUrl = value;
                }
            }
        }

        /// <summary>
        /// The flags below change only on a differing value and raise no notification;
        /// StoreApplicationState copies them into the saved state.
        /// </summary>
        public static bool CanUploadHighResolution
        {
            get { return _canUploadHighResolution; }
            set
            {
                if (value != _canUploadHighResolution)
                {
                    _canUploadHighResolution = value;
                }
            }
        }

        public static bool CanCreateJob
        {
            get { return _canCreateJob; }
            set
            {
                if (value != _canCreateJob)
                {
                    _canCreateJob = value;
                }
            }
        }

        public static bool IsPushEnabled
        {
            get { return _isPushEnabled; }
            set
            {
                if (value != _isPushEnabled)
                {
                    _isPushEnabled = value;
                }
            }
        }

        public static string SubscriberType
        {
            get { return _subscriberType; }
            set
            {
                if (value != _subscriberType)
                {
                    _subscriberType = value;
                }
            }
        }

        public static string WebAccessToken
        {
            // Plain pass-through with no change check or notification.
            get { return _webAccessToken; }
            set { _webAccessToken = value; }
        }

        public static Size CaptureLowResolution
        {
            get { return _captureLowResolution; }
            set { _captureLowResolution = value; }
        }

        public static Size CaptureHighResolution
        {
            get { return _captureHighResolution; }
            set { _captureHighResolution = value; }
        }

        public static string WebSiteVersion
        {
            get { return _webSiteVersion; }
            set { _webSiteVersion = value; }
        }
        #endregion

        #region Transition properties  
        //AppState time stamp of last checking    
        static DateTime _lastCheckinUtcTime;
        /// <summary>
        /// Plain time stamp holder; nothing in this class sets it.
        /// </summary>
        public static DateTime LastCheckinUtcTime
        {
            get { return _lastCheckinUtcTime; }
            set { _lastCheckinUtcTime = value; }
        }
        #endregion

        #region Persistent Font Sizes
        /// <summary>
        /// Storage for large Design font type used for labels
        /// </summary>
        public static int LabelTextSize
        {
            // Font sizes live in the UI bundle of the persisted state and raise PropertyChanged
            // when changed.
            get { return TheAppState.UIBundle.LabelTextSize; }
            set { SetProperty(ref TheAppState.UIBundle.LabelTextSize, value); }
        }
        
        public static int CaptionTextSize
        {
            get { return TheAppState.UIBundle.CaptionTextSize; }
            set { SetProperty(ref TheAppState.UIBundle.CaptionTextSize, value); }
        }

        #endregion
        #endregion
        public static void RefreshScreenRotation(DisplayInfo di)
        {
            // Assigns only on a real change of rotation.
            if (ScreenRotation != di.Rotation)
                ScreenRotation = di.Rotation;
        }


        /// <summary>
        /// Reads the main display once and stores its values; callers use these static values
        /// instead of querying the display.
        /// </summary>
        internal static void RefreshScreenMetrics()
        {
            DisplayInfo di = DeviceDisplay.MainDisplayInfo;
            // Casting truncates, so a height of 1919.6 is stored as 1919.
            ScreenHeight = (int)(di.Height);
            ScreenWidth = (int)(di.Width);
            ScreenRotation = di.Rotation;
            ScreenDensity = di.Density;
        }

        #region SignalR Clients

        /// <summary>
        /// Single hub client for the app; replaced when SetupPhotoReviewHubClient runs while one
        /// already exists.
        /// </summary>
        static PhotoReviewHubClient _photoReviewHubClient;

        static PhotoReviewHubClient PhotoReviewHubClient
        {
            get { return _photoReviewHubClient; }
            set { _photoReviewHubClient = value; }
        }

        /// <summary>
        /// Repeats the Restart check so a direct caller also skips the hub when offline or without
        /// a URL.
        /// </summary>
        internal void SetupSignalrHubs()
        {
            if (!string.IsNullOrEmpty(WebRootURL) && IsNetworkAvailable)
            {
                SetupPhotoReviewHubClient();
            }
        }


        /// <summary>
        /// Shared between the monitor timer and StopPhotoReviewHubClient; writes in the timer and
        /// stop paths happen under locker.
        /// </summary>
        static bool IsPhotoReviewHubMonitorRunning = false;
        static object locker = new object();
        /// <summary>
        /// The first call creates a client; any later call stops the existing one and creates a
        /// fresh one.
        /// </summary>
        internal static void SetupPhotoReviewHubClient()
        {
            if (_photoReviewHubClient != null)
            {
                RenewPhotoReviewHubClient();
                return;
            }
            else
            {
                CreatePhotoReviewHubClient();
            }

        }

        static void RenewPhotoReviewHubClient()
        {
            // Stop runs first, clearing the monitor flag so the old timer ends on its next tick
            // before the new client starts.
            StopPhotoReviewHubClient();
            CreatePhotoReviewHubClient();
        }

        static void CreatePhotoReviewHubClient()
        {
            // Creation awaits a network connection, so it runs on a worker thread; handlers are
            // attached to the new client only after it exists.
            Task.Run(async () =>
            {
                await CreatePhotoReviewHubClientAsync();
                // Handlers are attached to this client instance; a later renew creates a new
                // instance and attaches them again.
                PhotoReviewHubClient.OnUpdateReceived += PhotoReviewHubClient_OnUpdateReceived;
                PhotoReviewHubClient.OnImageReceived += PhotoReviewHubClient_OnImageReceived;
                StartPhotoReviewHubMonitor();
            });
        }

        static async Task CreatePhotoReviewHubClientAsync()
        {
            // Push stays off until the new client reports connected or connecting.
            IsPushEnabled = false;
            // CreateAndStart both builds and starts the client against the current web root URL.
            PhotoReviewHubClient = await PhotoReviewHubClient.CreateAndStart(WebRootURL);
            StartPhotoReviewHubMonitor();
            if (PhotoReviewHubClient.IsConnectedOrConnecting)
            {
                IsPushEnabled = true;
            }
        }

        static void StopPhotoReviewHubClient()
        {
            // The lock keeps a stop from interleaving with a timer tick that might restart the
            // client.
            lock (locker)
            {
                // Clearing the flag makes the monitor callback return false, which ends the timer.
                IsPhotoReviewHubMonitorRunning = false;
                if (PhotoReviewHubClient.IsConnectedOrConnecting)
                {
                    PhotoReviewHubClient.Stop();
                }
            }
        }

        /// <summary>
        /// Marks the monitor running, starts the client if it is down, then checks it every 10
        /// seconds.
        /// </summary>
        static void StartPhotoReviewHubMonitor()
        {
            IsPhotoReviewHubMonitorRunning = true;
            if (!PhotoReviewHubClient.IsConnectedOrConnecting)
            {
                PhotoReviewHubClient.Start();
            }

            // Device.StartTimer repeats the callback for as long as it returns true.
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                lock (locker)
                {
                    if (IsPhotoReviewHubMonitorRunning)
                    {
                        // Reconnects a dropped client on each tick while the monitor is running.
                        if (!PhotoReviewHubClient.IsConnectedOrConnecting)
                        {
                            PhotoReviewHubClient.Start();
                        }
                    }
                    // Returning the flag ties the timer's life to it: false after a stop ends the
                    // repetition.
                    return IsPhotoReviewHubMonitorRunning;
                }
            });
        }
        #endregion

        #region SignalR Event Handlers

        /// <summary>
        /// Raised on the main thread after the database has been updated for the received image.
        /// </summary>
        public static event PhotoReviewHubClient.ImageReceived OnPhotoReviewImageReceived;

        static void PhotoReviewHubClient_OnImageReceived(string id)
        {
            // Checks the first eight characters of the id against the photo log repository; ids
            // from other logs are ignored, and an id shorter than eight characters makes Substring
            // throw.
            if (PhotoLogsRepository.Exists(id.Substring(0, 8)))
            {
                async Task NotifyPhotoReviewListener()
                {
                    // A new image is stored as awaiting review with no notes, markup or rotation.
                    await UpsertPhotoCapture(id, PhotoCaptureStatus.AwaitingReview, "", "", 0, "");

                    // Listeners are UI code, so they are called on the main thread, and only after
                    // the database write has finished.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OnPhotoReviewImageReceived?.Invoke(id);
                    });
                }

                // Runs off the hub's callback thread so the handler returns without waiting for
                // the database.
                Task.Run(async () => await NotifyPhotoReviewListener());
            }
        }

        public static event PhotoReviewHubClient.UpdateReceived OnPhotoReviewUpdateReceived;
        static void PhotoReviewHubClient_OnUpdateReceived(string id,
            int status,
            string newNote,
            string overlayMetadata,
            int rotation,
            string formattedNotes,
            string allNotes
            )
        {
            // Same first-eight-characters check as the image handler.
            if (PhotoLogsRepository.Exists(id.Substring(0, 8)))
            {
                // The hub sends the status as an int; it is cast to the enum with no range check.
                var newStatus = (PhotoCaptureStatus)status;
                async Task NotifyPhotoReviewListener()
                {
                    //This overlay data needs to get processed by export.  It is just a copy of what the user did in the mark up.
                    await UpsertPhotoCapture(id,
                        newStatus,
                        newNote,
                        overlayMetadata,
                        rotation,
                        allNotes
                        );

                    // Listeners get every argument from the hub, including formattedNotes, which
                    // the database update does not use.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        //This notification causes  all the important UI updates in job review including status and 
                        //list of captions.
                        OnPhotoReviewUpdateReceived?.Invoke(
                            id,
                            status,
                            newNote,
                            overlayMetadata,
                            rotation,
                            formattedNotes,
                            allNotes
                        );
                    });
                }

                // Queued to a worker thread so the hub callback is not blocked.
                Task.Run(async () => await NotifyPhotoReviewListener());
            }
        }

        
        /// <summary>
        /// This method will update the status and captions on a given capture.
        /// While the captions will be a historical list, the status presumes the new state that will excuse doing
        /// anything with exiting tables including notifications etc.  This should be performed after completely
        /// committing the status information.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="status"></param>
        /// <param name="newNote"></param>
        /// <returns></returns>
        static async Task UpsertPhotoCapture(string code, PhotoCaptureStatus status, string newNote, string markupData, int rotation, string allNotes)
        {
            // Notes are chosen by precedence: allNotes when present, else stored notes followed by
            // newNote, else newNote alone.
            string notes = "";  //if there are any messages, this is to concatenate all messages list
            var recordChanged = false;
            var photoUpdated = false;

            // A known code is updated in place; an unknown code gets a placeholder record in the
            // else branch.
            if (CapturesRepository.Exists(code))
            {
                var dbCapture = CapturesRepository.Get(code);
                if (dbCapture != null)
                {
                    var photoCode = dbCapture.PhotoCode;
                    // The photo is loaded so its completion can follow the capture's status.
                    var dbPhoto = PhotosRepository.Get(photoCode);

                    // Status Any leaves the stored status as it is.
                    if (status != PhotoCaptureStatus.Any)
                        if (dbCapture.ReviewStatus != status)
                        {
                            dbCapture.ReviewStatus = status;
                            recordChanged = true;
                            // Relies on enum order: statuses above AwaitingReview count as
                            // approved, anything else reopens a completed photo.
                            if (status > PhotoCaptureStatus.AwaitingReview)  //approved
                            {
                                if (!dbPhoto.IsComplete && !dbPhoto.IsSeries)  //don't auto complete non-series captures
                                {
                                    dbPhoto.IsComplete = true;
                                    photoUpdated = true;
                                }
                            }
                            else if (dbPhoto.IsComplete)  //pending or rejected
                            {
                                dbPhoto.IsComplete = false;
                                photoUpdated = true;
                            }
                        }

                    // With stored "A;", newNote "B;" and no allNotes, notes becomes "A;B;"; with
                    // allNotes given, it replaces the history outright.
                    if (!string.IsNullOrEmpty(allNotes))
                    {
                        notes = allNotes;
                    }
                    else if (!string.IsNullOrEmpty(dbCapture.Notes))
                    {
                        notes = dbCapture.Notes + newNote;
                    }
                    else
                    {
                        notes = newNote;
                    }

                    if (!string.IsNullOrEmpty(notes))
                    {

                        if (string.IsNullOrEmpty(dbCapture.Notes))
                        {
                            dbCapture.Notes = notes;
                            recordChanged = true;
                        }
                        else
                        {
                            // Change is detected by length only, so a replacement of equal length
                            // is not written.
                            if (dbCapture.Notes.Length != notes.Length)
                            {
                                dbCapture.Notes = notes;
                                recordChanged = true;
                            }
                        }
                    }

                    // Empty markup never clears stored markup; only a different non-empty value
                    // replaces it.
                    if (!string.IsNullOrEmpty(markupData) && markupData != dbCapture.MarkupData)
                    {
                        dbCapture.MarkupData = markupData;
                        recordChanged = true;
                    }

                    if (recordChanged)
                    {
                        // Database first, then the open view, so the view only shows what has been
                        // stored.
                        await Database.SaveAsync(dbCapture);

                        if (ViewPhotoLog != null)
                        {
                            // Copies the stored values, not the arguments, so the view matches
                            // exactly what was saved.
                            var viewCapture = ViewPhotoLog.AllPhotoCaptures.Find(e => e.Code == code);
                            if (viewCapture != null)
                            {
                                //copy over any current values....
                                viewCapture.Notes = dbCapture.Notes;
                                viewCapture.MarkupData = dbCapture.MarkupData;
                                viewCapture.ReviewStatus = dbCapture.ReviewStatus;
                            }
                        }

                    }

                    // The photo is saved only when its completion flag changed above.
                    if (photoUpdated)
                    {
                        await Database.SaveAsync(dbPhoto);

                        if (ViewPhotoLog != null)
                        {
                            // Keeps the view's completion flag in step so the log shows the photo
                            // as open or complete.
                            var viewPhoto = ViewPhotoLog.AllPhotos.Find(e => e.Code == photoCode);
                            if (viewPhoto != null)
                            {
                                viewPhoto.IsComplete = dbPhoto.IsComplete;
                            }
                        }
                    }
                }
            }
            else
            {
                //make a PhotoCapture with the code  - provides a location to stash changes
                var newCapture = new PhotoCapture
                {
                    Code = code,
                    Latitude = 0,
                    Longitude = 0,
                    FileName = code + ".jpg",
                    CaptureNumber = 0,
                    Notes = "",
                    ExportRotate = 0
                };

                // Links the placeholder to its photo when that photo is stored; otherwise it is
                // saved without a photo link. The status, notes and markup of this call are not
                // copied into it.
                if (PhotosRepository.Exists(newCapture.PhotoCode))
                {
                    var dbPhoto = PhotosRepository.Get(newCapture.PhotoCode);
                    if (dbPhoto != null)
                    {
                        newCapture.Photo = dbPhoto;
                        newCapture.PhotoId = dbPhoto.Id;
                    }

                }
                await Database.SaveAsync(newCapture);
            }
        }
        #endregion


        #region Helper functions
        public static void InvokeNativeTakePicture()
        {
            // Raises the static event that platform code subscribes to for taking a picture.
            NativeTakePicture?.Invoke();
        }

        public static string GetVersion()
        {
            // Version text comes from the platform's IVersionNumber service.
            return DependencyService.Get<IVersionNumber>().GetVersion();
        }

        public static void DumpDatabase()
        {
            // Delegates to the platform SQLite service's file dump.
            DependencyService.Get<ISQLite>().DumpFile();
        }

        #endregion

        #region Event(s) to Pages
        public static event ImageAvailableEventHandler ImageAvailable;
        public static void NotifyImageAvailable(byte[] imageBytes = null, string filePath = "")
        {
            // Marshals to the main thread so page handlers can touch the UI; both arguments are
            // optional.
            Device.BeginInvokeOnMainThread(() =>   ImageAvailable?.Invoke(new ImageAvailableEventArgs(imageBytes, filePath)));
        }
        #endregion

        #region PersistentAppState EventHandling

        /// <summary>
        /// PersistentAppstate is applcation scope container for a set of other application scope data containers.
        /// On creation of a new content the containers are instantiated.
        /// </summary>
        private SelteNor.Lib.AppState _persistentAppState;
        /// <summary>
        /// Created empty on first read so TheAppState never returns null; RestoreApplicationState
        /// replaces it with the loaded state.
        /// </summary>
        public SelteNor.Lib.AppState PersistentAppState
        {
            get
            {
                if (_persistentAppState == null)
                {
                    _persistentAppState = new SelteNor.Lib.AppState();
                }

                return _persistentAppState;
            }
            set
            {
                // Reference comparison: assigning a different object raises
                // PersistentAppStateChanged, assigning the same one does nothing.
                if (value != _persistentAppState)
                {
                    _persistentAppState = value;
                    OnPersistentAppStateChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler PersistentAppStateChanged;

        protected void OnPersistentAppStateChanged(EventArgs e)
        {

            // Handlers registered here are told when the whole state object is swapped.
            if (PersistentAppStateChanged != null)
            {
                PersistentAppStateChanged(this, e);
            }
        }
        #endregion

        #region State Management

        /// <summary>
        /// Restores the application state from the AppState.xml
        /// The consumer of these properties must also subscribe to PersistentAppStateChanged to get the change notification.
        /// You want to do this in the .xaml.cs constructor
        /// </summary>
        public void RestoreApplicationState()
        {
            //If the file doesn't exist this method creates a new AppState without error.

            Debug.Print($"{DateTime.UtcNow.ToLongTimeString()}: Restoring AppState");

            // Reads from the same path that StoreApplicationState writes to.
            FileHelper fh = new FileHelper();
            string path = fh.GetLocalFilePath(_appStateFileName, "AppState", "");
            Debug.Print($"Path is {path}");
            if (File.Exists(path))
            {
                // Assigning a new object raises PersistentAppStateChanged, so subscribers re-read
                // their values.
                PersistentAppState = SelteNor.Lib.AppState.Load(path);
            }
            else
            {
                PersistentAppState = new SelteNor.Lib.AppState();

            }

            //seeding
            if (!string.IsNullOrEmpty(WebRootURL))
            {
                // Reading WebRootURL fills in the client default when the stored URL is empty, so
                // the client always gets an address here.
                CmdCentralWSClient.WebRootUrl = WebRootURL;
            }

            ResumeBundle bundle = TheAppState.ResumeBundle;

            // A stored job id above 0 reloads that job on the main thread, as the Jobs page loads
            // one, once the start is done, so a job opened after it loads after it. LoadJob clears
            // SelectedPhotoCode in this same bundle, so the saved code is read first and reapplied
            // afterwards.
            if (bundle.JobId > 0)
            {
                // Queued rather than run inline, so it happens after the current start or resume
                // work completes.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var selectedPhotoCode = bundle.SelectedPhotoCode;
                    LoadJob(bundle.JobId);
                    if (!string.IsNullOrEmpty(selectedPhotoCode))
                    {
                        SelectedPhotoCode = selectedPhotoCode;
                    }

                });
            }
        }

        /// <summary>
        /// Copies live values into the state object and writes it out as XML; called from OnSleep.
        /// </summary>
        public void StoreApplicationState()
        {
            SelteNor.Lib.AppState state = PersistentAppState;
            // Without a loaded job the previous job id and code are kept, so the last job still
            // reopens on the next start.
            if (CurrentJob != null)
            {
                state.ResumeBundle.JobId = CurrentJob.Id;
                state.ResumeBundle.JobCode = CurrentJob.Code;
            }

            // Reading WebRootURL stores the effective address, including the client default when
            // none was set.
            state.RegisterBundle.WebRootURL = WebRootURL;
            state.CanUploadHighResolution = CanUploadHighResolution;
            state.CanCreateJob = CanCreateJob;
            state.IsPushEnabled = IsPushEnabled;

            //Store UI Preferences
            state.UIBundle.LabelTextSize = LabelTextSize;
            state.UIBundle.CaptionTextSize = CaptionTextSize;

            FileHelper fh = new FileHelper();
            string path = fh.GetLocalFilePath(_appStateFileName, "AppState", "");
            // Overwrites the state file with the whole state object.
            SerializeHelper.WriteToXmlFile(state, path);
        }

        #endregion

        /// <summary>
        /// Generic Display Alerts function used across 4App.
        /// All pages show basic error windows -
        /// Alert the user - call this method with one of the enum values for Display Alert.  Optionally pass a page.
        /// Alert:  connectionText = AppResources.NetworkUnavailableTitle; connectionMessage = AppResources.NetworkUnavailableMessage; connectionCancel = AppResources.OKText;
        /// </summary>
        public static void DisplayAlert(Page parentPage, DisplayAlerts alertType, int variant = DisplayAlertAction.Default)
        {

            // Strings start empty; only NetworkUnavailable fills them, so other alert types show
            // an alert with empty title, message and button text.
            var title = "";
            var message = "";
            var cancel = "";

            switch (alertType)
            {
                case DisplayAlerts.NetworkUnavailable:
                    {
                        title = AppResources.NetworkUnavailableTitle;
                        cancel = AppResources.OKText;
                        // Background selects the alternate message. Any other value uses the
                        // default message.
                        switch (variant)
                        {
                            case DisplayAlertAction.Background:
                                message = AppResources.NetworkUnavailableMessage1;
                                break;
                            default:
                                message = AppResources.NetworkUnavailableMessage;
                                break;
                        }
                        break;
                    }
            }

            // The alert is queued on the main thread and not awaited by the caller; parentPage
            // must not be null.
            Device.BeginInvokeOnMainThread(async () =>
             {
                 await parentPage.DisplayAlert(
                                                title,
                                                message,
                                                cancel);
             });
        }

        /// <summary>
        /// Alert kinds accepted by DisplayAlert; NetworkUnavailable is the one with text assigned
        /// there.
        /// </summary>
        public enum DisplayAlerts
        {
            Default,
            Info,
            Warning,
            Danger,
            Success,
            Failure,
            NetworkUnavailable
        }

    }

}
