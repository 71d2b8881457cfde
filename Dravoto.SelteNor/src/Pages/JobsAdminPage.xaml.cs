/*
 * Drives a jobs admin screen that lists jobs stored on the device and lets the user open one,
 * create a new job on the server from a chosen project and template, or download an existing job
 * by record locator or by site code and job reference. Commands, flags and form fields all live on
 * a shared view model singleton, which the page rewires each time it appears. Submit runs on a
 * pool thread and posts validation and confirmation dialogs to the main thread. It then calls the
 * web service client, saves the returned job through the repository, refreshes the list and offers
 * to load the job. Downloads also mark approved non-series photos complete, reload the job with
 * its captures and prefetch tile thumbnails before the list refresh.
 */
using JobModels = Dravoto.Models.JobModels;
using Dravoto.SelteNor.Data;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Services;
using Dravoto.SelteNor.ViewModels;
using Dravoto.SelteNor.ViewModels.JobViewModels;
using Dravoto.SelteNor.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PhotoLogModels = Dravoto.Models.PhotoLogModels;
using MagicGradients;
using System.Linq;
using Dravoto.Models.JobModels;

namespace Dravoto.SelteNor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobsAdminPage : ContentPage
    {
        #region Local Fields

        Task _tskSyncTasks;

        #endregion

        /// <summary>
        /// Returns the static JobsAdminViewModel.Instance rather than a per-page object, so state
        /// set here is shared with every other reader of that instance and stays after the page is
        /// left.
        /// </summary>
        public JobsAdminViewModel ViewModel
        {
            get
            {
                return JobsAdminViewModel.Instance;
            }
        }

        public JobsAdminPage()
        {
            // Builds the XAML tree first, because InitializeViewModel reaches named controls such
            // as jobsListView through RefreshAvailableJobList.
            InitializeComponent();
            InitializeViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs the setup again on every appearance, so commands are rebound to this page
            // instance, the form fields are emptied and the job list is reread from the local
            // database.
            InitializeViewModel();

            // Subscribed here and removed in OnDisappearing, so the handler is attached once per
            // visible period instead of piling up across visits.
            LayoutChanged += JobsAdminPage_LayoutChanged;

        }

        protected override void OnDisappearing()
        {
            LayoutChanged -= JobsAdminPage_LayoutChanged;
            base.OnDisappearing();

            // force this to be false in event leaving page while busy is active.
            ViewModel.IsBusy = false;
        }

        private void JobsAdminPage_LayoutChanged(object sender, EventArgs e)
        {
            // Refreshes the screen metrics held by App on each layout change, so
            // App.ScreenRotation is current when the switch below reads it.
            App.RefreshScreenMetrics();

            switch (App.ScreenRotation)
            {
                case DisplayRotation.Rotation0:
                    break;
                case DisplayRotation.Rotation90:
                    break;
                case DisplayRotation.Rotation180:
                    break;
                case DisplayRotation.Rotation270:
                    break;
            }
        }

        /// <summary>
        /// Rebinds every command to handlers on this page and resets the form to browsing mode with
        /// both pickers closed. The project selector gets a single placeholder item keyed
        /// "{search}". Site code, job reference and record locator become empty strings, which
        /// CanSubmit treats as not filled in.
        /// </summary>
        private void InitializeViewModel()
        {
            if (ViewModel != null)
            {

                ViewModel.OpenCommand = new Command<string>(DoOpen);
                // CanAudit and CanComplete return false, so these two commands stay disabled.
                ViewModel.AuditCommand = new Command(DoAudit, CanAudit);
                ViewModel.CompleteCommand = new Command(DoComplete, CanComplete);
                ViewModel.CreateCommand = new Command(DoCreate, CanCreate);
                ViewModel.DownloadCommand = new Command(DoDownload, CanDownload);
                ViewModel.SubmitCommand = new Command(DoSubmit, CanSubmit);
                ViewModel.CancelCommand = new Command(DoCancel, CanCancel);
                // Built without a CanExecute delegate, so this command is always enabled.
                ViewModel.CancelSelectionCommand = new Command(DoCancelSelection);

                ViewModel.SelectedProjectItemList.Clear();
                ViewModel.SelectedProjectItemList.Add(new LookupItem("{search}", AppResources.SelectProjectText));

                ViewModel.IsBrowsing = true;
                ViewModel.IsSelectingProject = false;
                ViewModel.IsSelectingTemplate = false;

                ViewModel.SiteCode = "";
                ViewModel.JobRef = "";
                ViewModel.RecordLocator = "";

                RefreshAvailableJobList();
            }

        }
        private bool CanAudit()
        {
            return false;
        }
        private bool CanComplete()
        {
            return false;
        }
        /// <summary>
        /// Create and Download are always enabled; their handlers check the network themselves
        /// instead.
        /// </summary>
        private bool CanCreate()
        {
            return true;
        }
        private bool CanDownload()
        {
            return true;
        }
        /// <summary>
        /// Enables Submit when both site code and job reference are non-blank after trimming, or,
        /// in download mode, when the record locator is non-blank. Example: SiteCode " " and JobRef
        /// "A1" trim to empty and "A1", so the first clause fails, and Submit is enabled only if
        /// IsDownloading is set and RecordLocator holds text. The ?. before Trim lets null fields
        /// count as empty.
        /// </summary>
        private bool CanSubmit()
        {
            string recordLocator = ViewModel.RecordLocator?.Trim();
            string siteCode = ViewModel.SiteCode?.Trim();
            string jobRef = ViewModel.JobRef?.Trim();

            return (!(string.IsNullOrEmpty(siteCode)) && !(string.IsNullOrEmpty(jobRef))) || (ViewModel.IsDownloading && !(string.IsNullOrEmpty(recordLocator)));
        }
        private bool CanCancel()
        {
            return true;
        }

        /// <summary>
        /// Finds a job in the full local list by exact, case-sensitive code match and loads the
        /// first match; if none matches, nothing happens. This handler is bound as OpenCommand,
        /// which RefreshAvailableJobList hands to ViewJob.CreateList.
        /// </summary>
        private void DoOpen(string code)
        {
            // locate local job by code
            JobModels.Job localJob = App.Database.GetList<JobModels.Job>().Find(job => job.Code == code);

            if (localJob != null)
            {
                LoadJob(localJob);
            }
        }

        private void DoAudit()
        {

        }
        private void DoComplete()
        {

        }
        private void DoCreate()
        {
            // Without a network only the shared alert is shown. Otherwise create mode is set and
            // the project fetch starts without being awaited, so this method returns before
            // ProjectLookupList is filled.
            if (!App.IsNetworkAvailable)
            {
                App.DisplayAlert(this, App.DisplayAlerts.NetworkUnavailable);
                return;
            }

            ViewModel.IsCreating = true;

            FetchProjectLookupListAsync();
        }

        private void DoDownload()
        {

            if (!App.IsNetworkAvailable)
            {
                App.DisplayAlert(this, App.DisplayAlerts.NetworkUnavailable);
                return;
            }

            // Only switches the form to download mode; the download itself starts from Submit.
            ViewModel.IsDownloading = true;
        }
        private void DoSubmit()
        {
            // This runs on a pool thread. The UI work in the download path is marshalled back
            // through BeginInvokeOnMainThread. Submit downloads or creates by the mode.
            Task.Run(async () =>
            {
                // IsDownloading is checked before IsCreating, so if both flags are set the
                // download path runs; with neither set, Submit does nothing.
                if (ViewModel.IsDownloading)
                {
                    await SubmitDownloadPhotoLogAsync();
                }
                else if (ViewModel.IsCreating)
                {
                    await SubmitCreatePhotoLogAsync();
                }

            });

        }
        private void DoCancel()
        {
            // Returns the form to browsing mode; the entered site code, job reference and locator
            // are left as they are.
            ViewModel.IsBrowsing = true;
        }
        private void DoCancelSelection()
        {
            // Closes the project and template pickers without changing the current selections.
            ViewModel.IsSelectingProject = false;
            ViewModel.IsSelectingTemplate = false;
        }

        private void LoadJob(JobModels.Job job)
        {
            // Null jobs are ignored. The work is posted to the main thread because one caller runs
            // on the pool thread started by Submit. The dashboard is reset before App.LoadJob
            // switches the current job, and the navigation to the job dashboard route is not
            // awaited.
            if (job != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    // switch context to selected job.
                    PhotoLogDashboard.ResetPage();
                    App.LoadJob(job.Id);

                    // Go to Job detail page
                    Shell.Current.GoToAsync("//job/dashboard");

                });
            }
        }

        private async Task ExitPage()
        {
            await Shell.Current.GoToAsync("//..");
        }


        private void jobsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Any selection change, including a cleared one, sets IsJobSelected; nothing on this
            // page resets it.
            ViewModel.IsJobSelected = true;
        }

        private void selectedProjectItemListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Tapping the selected-project row opens the project picker;
            // projectsListView_ItemSelected closes it again.
            ViewModel.IsSelectingProject = true;
        }

        private void selectedTemplateItemListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ViewModel.IsSelectingTemplate = true;
        }

        /// <summary>
        /// Closes the picker first. Without a network the form drops back to browsing. With one,
        /// the chosen project is stored, the template slot shows a "{loading}" placeholder and that
        /// project's templates are fetched; fetch errors are shown with message and stack trace.
        /// The first template then becomes the default choice, and HasJobTemplates is true only
        /// when the list holds more than one item.
        /// </summary>
        private async void projectsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = (ListView)sender;
            var searchItem = listView.SelectedItem as LookupItem;
            ViewModel.IsSelectingProject = false;

            if (!App.IsNetworkAvailable)
            {
                // If cancelled due to lack of network connectivity, reset UI state.
                DoCancel();
            }
            else
            {
                // FetchJobTemplateLookupListAsync reads projectsListView.SelectedItem itself, so
                // the project code it sends comes from the list view rather than from this
                // property.
                ViewModel.SelectedProjectItem = searchItem;
                // Clear any prior item templates from drop-down
                ViewModel.SelectedTemplateItem = new LookupItem("{loading}", AppResources.LoadingCaption);

                try
                {
                    // Locate server-side project associated with job
                    await FetchJobTemplateLookupListAsync();
                }
                catch (Exception error)
                {
                    // Probably a network error so just advise and return
                    await DisplayAlert("Download error", $"Exception:{error.Message}\nStack Trace:{error.StackTrace}", "OK");
                }
                // For create option: Default the drop-down selection to the first item in the list.
                LookupItem defaultItem = ViewModel.JobTemplateLookupList.ElementAt(0);
                ViewModel.SelectedTemplateItem = defaultItem;
                // Template drop-down has 2 item minimum:  "{none}" and "{loading}"
                ViewModel.HasJobTemplates = (ViewModel.JobTemplateLookupList.Count > 1);
            }
        }
        private async void templatesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = (ListView)sender;
            var searchItem = listView.SelectedItem as LookupItem;

            // Stores the chosen template and closes the template picker; a null selection is
            // stored as null.
            ViewModel.SelectedTemplateItem = searchItem;
            ViewModel.IsSelectingTemplate = false;
        }

        /// <summary>
        /// Rechecks CanSubmit on every keystroke, since the Submit button's enabled state depends
        /// on the entry text.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((Command)ViewModel.SubmitCommand).ChangeCanExecute();
        }

        private async void ShowJobActions(object sender, EventArgs e)
        {
            string action = await DisplayActionSheet("Title", "Cancel", "Download", "New");
            await DisplayAlert("Response", action, "OK");

        }
        /// <summary>
        /// Picks the message by whether a locator was given: a locator yields
        /// DownloadDialogMessage1 with the locator alone; otherwise DownloadDialogMessage2 with
        /// site code and job reference. The ternary binds the long-operation warning to the second
        /// branch only. Returns true when the user taps OK.
        /// </summary>
        private async Task<bool> ShowDownloadJobAlert(string recordLocator, string siteCode = "", string ticketNum = "")
        {
            string alertTitle = AppResources.DownloadJobDialogTitle;
            string alertMsg = (!(string.IsNullOrEmpty(recordLocator)))
                ? string.Format(AppResources.DownloadDialogMessage1, recordLocator)
                : string.Format(AppResources.DownloadDialogMessage2, siteCode, ticketNum)
                    + "\n\n" + AppResources.LongOperationWarning;

            return await DisplayAlert(alertTitle, alertMsg, AppResources.OKText, AppResources.CancelText);
        }

        private async Task<bool> ShowLoadJobAlert(string name)
        {
            string alertTitle = AppResources.AlertSuccessTitle;
            string alertMsg = string.Format(AppResources.DownloadJobSuccessMessage, name);

            // Returns true when the user answers Yes to loading the named job.
            return await DisplayAlert(alertTitle, alertMsg, AppResources.YesText, AppResources.NoText);
        }

        /// <summary>
        /// Clears the view model list, then reloads from the database, keeping jobs whose status is
        /// neither Exported nor Canceled, highest Id first. Example: Ids 3, 7 and 9 with 7 Exported
        /// give 9 then 3. When all are filtered out, the list view gets a single disabled "{empty}"
        /// placeholder. When the database returns null or no jobs, only the clear happens and
        /// ItemsSource is left as it was.
        /// </summary>
        private void RefreshAvailableJobList()
        {
            ViewModel.AvailableJobsList.Clear();

            List<JobModels.Job> jobs = App.Database.GetList<JobModels.Job>();
            if (jobs != null && jobs.Count > 0)
            {
                var items = new List<JobModels.Job>(jobs.Where(e => e.JobStatus != JobModels.JobStatus.Exported && e.JobStatus != JobModels.JobStatus.Canceled).OrderByDescending(e => e.Id));

                if (items == null || items.Count == 0)
                {
                    jobsListView.ItemsSource = new List<LookupItem>() { new LookupItem("{empty}", AppResources.NoJobsOnDeviceText) };
                    jobsListView.IsEnabled = false;
                }
                else
                {
                    // Replaces the collection rather than filling the cleared one, which is why
                    // ItemsSource is reassigned on the next line.
                    ViewModel.AvailableJobsList = ViewJob.CreateList(items, ViewModel.OpenCommand);

                    jobsListView.ItemsSource = ViewModel.AvailableJobsList;
                    jobsListView.IsEnabled = true;
                }
            }
        }

        private Task FetchProjectLookupListAsync()
        {
            // Runs the web call on a pool thread and blocks that thread on Result, storing the
            // project lookup list on the view model when it completes.
            return Task.Run(() =>
            {
                CmdCentralWSClient service = new CmdCentralWSClient();
                ViewModel.ProjectLookupList = service.GetAvailableProjectsLookupList().Result;
            });
        }

        private Task FetchJobTemplateLookupListAsync()
        {
            return Task.Run(() =>
            {
                // Codes that are empty or start with "{", such as the "{search}" placeholder,
                // return without calling the service, and JobTemplateLookupList keeps its previous
                // contents.
                string projectCode = ((LookupItem)projectsListView.SelectedItem).Code;
                if (string.IsNullOrEmpty(projectCode) || projectCode.StartsWith("{"))
                {
                    return;
                }

                CmdCentralWSClient service = new CmdCentralWSClient();
                ViewModel.JobTemplateLookupList = service.GetJobTemplatesLookupList(projectCode).Result;
            });
        }

        /// <summary>
        /// Copies project, template and form values on the calling thread, then posts validation,
        /// confirmation and the create call to the main thread. isCreate is true when a project key
        /// is present; without one the confirmation uses the download title and wording. The method
        /// returns as soon as the work is posted, not when it finishes.
        /// </summary>
        private async Task SubmitCreatePhotoLogAsync()
        {
            List<string> errors = new List<string>();
            string projectCode = ViewModel.SelectedProjectItem?.Key;
            string projectName = ViewModel.SelectedProjectItem?.Value;
            string templateCode = ViewModel.SelectedTemplateItem?.Key;
            string templateName = ViewModel.SelectedTemplateItem?.Value;
            string siteCode = ViewModel.SiteCode;
            string ticketNum = ViewModel.JobRef;
            bool isCreate = !(string.IsNullOrEmpty(projectCode));

            Device.BeginInvokeOnMainThread(async () =>
            {
                //---- Chk for network connectivity:
                if (!App.IsNetworkAvailable)
                {
                    App.DisplayAlert(this, App.DisplayAlerts.NetworkUnavailable);
                    return;
                }

                //---- Validate form values:
                if (string.IsNullOrEmpty(siteCode))
                {
                    // Errors are collected rather than returned at once, so a form missing both
                    // fields shows both messages in one alert.
                    errors.Add(AppResources.FormErrorMissingSiteCode);
                }
                if (string.IsNullOrEmpty(ticketNum))
                {
                    errors.Add(AppResources.FormErrorMissingJobRef);
                }

                //---- Check for any [validation] errors to report:
                if (errors.Count > 0)
                {
                    // Display error list
                    await DisplayAlert(
                        AppResources.ValidationErrorTitle,
                        string.Format(AppResources.ValidationErrorMessage, string.Join("\n", errors.ToArray())),
                        AppResources.OKText);
                    return;
                }

                //---- Request confirmation hito creating/downloading job
                string title = "";
                string msg = "";
                if (isCreate)
                {
                    title = AppResources.CreateJobDialogTitle;
                    // The template is named in the message only when a template name exists and
                    // its code is not "default" in a case-insensitive compare; otherwise
                    // CreateJobDialogMessage1 omits it. Example: code "DEFAULT" takes the second
                    // branch.
                    if (!string.IsNullOrEmpty(templateName) && string.Compare(templateCode, "default", StringComparison.CurrentCultureIgnoreCase) !=0)
                    {
                        msg = string.Format(
                            AppResources.CreateJobDialogMessage,
                            projectName,
                            templateCode,
                            siteCode,
                            ticketNum);
                    }
                    else
                    {
                        msg = string.Format(
                            AppResources.CreateJobDialogMessage1,
                            projectName,
                            siteCode,
                            ticketNum);
                    }
                }
                else
                {
                    title = AppResources.DownloadJobDialogTitle;
                    msg = string.Format(
                            AppResources.DownloadDialogMessage2,
                            siteCode,
                            ticketNum);

                }
                // The long-operation warning is appended to every variant of the message.
                msg = msg + "\n\n" + AppResources.LongOperationWarning;

                bool proceed = await DisplayAlert(
                                        title,
                                        msg,
                                        AppResources.OKText,
                                        AppResources.CancelText);

                if (!proceed)
                {
                    return;
                }

                ViewModel.BusyText = AppResources.BusyText;
                // IsBusy is cleared once the create call returns, including after
                // PostJobCreateAsync set it again before loading a job.
                ViewModel.IsBusy = true;
                await PostJobCreateAsync();
                ViewModel.IsBusy = false;
            });
            return;
        }

        /// <summary>
        /// Reads the selection and form values from the view model again and calls CreateJobAsync
        /// with "{auto}" for job type and route code, passing siteCode for two arguments. A null
        /// result leaves the form unchanged and shows no message.
        /// </summary>
        private async Task PostJobCreateAsync()
        {
            string projectCode = ViewModel.SelectedProjectItem?.Key;
            string templateCode = ViewModel.SelectedTemplateItem?.Key;
            string siteCode = ViewModel.SiteCode;
            string ticketNum = ViewModel.JobRef;
            string jobType = "{auto}";
            string routeCode = "{auto}";

            // Pass phrases sent to server for processing:
            // Standard Project Templates: create fresh data:
            ViewModel.BusyText = AppResources.AdminJobsCreatingJobCaption;
            CmdCentralWSClient service = new CmdCentralWSClient();
            // This returns job with embedded status:
            JobModels.Job newJob = await service.CreateJobAsync(
                                        projectCode,
                                        templateCode,
                                        jobType,
                                        routeCode,
                                        ticketNum,
                                        siteCode,
                                        siteCode);

            if (newJob != null)
            {
                ViewModel.BusyText = AppResources.AdminJobsSavingJobCaption;
                // The save is awaited before the list refresh, so the new job appears in the list.
                // A failed save is reported and the job is not offered to load.
                try
                {
                    await JobsRepository.SaveAsync(newJob, true);
                }
                catch (Exception error)
                {
                    await DisplayAlert(AppResources.AlertFailedTitle, error.Message, AppResources.OKText);
                    return;
                }

                // Update "Manage Jobs" list collection
                RefreshAvailableJobList();

                // Prompt to use download
                if (await ShowLoadJobAlert(newJob.Name))
                {
                    // IsBusy is set again before navigating, so the overlay stays until the caller
                    // clears it. LoadJob goes to the job's pages once the job is loaded.
                    ViewModel.IsBusy = true;
                    LoadJob(newJob);
                }
                // Browsing mode is restored whether or not the user chose to load the job, but not
                // when the save failed or the server returned null.
                ViewModel.IsBrowsing = true;
            }
        }

        private async Task SubmitDownloadPhotoLogAsync()
        {
            // Follows the same split as the create path: reading the form, validation and dialogs
            // all run on the main thread inside the posted lambda, and the method returns as soon
            // as it is posted.
            Device.BeginInvokeOnMainThread(async () =>
            {
                List<string> errors = new List<string>();
                string locator = ViewModel.RecordLocator;
                string siteCode = ViewModel.SiteCode;
                string ticketNum = ViewModel.JobRef;

                //---- Chk for network connectivity:
                if (!App.IsNetworkAvailable)
                {
                    App.DisplayAlert(this, App.DisplayAlerts.NetworkUnavailable);
                    return;
                }

                //---- Validate form values:
                if (string.IsNullOrEmpty(locator))
                {
                    // Site code and job reference are required only when no record locator was
                    // entered, so a locator alone is enough. Example: empty locator, site code
                    // "S1" and empty job reference yield one error.
                    if (string.IsNullOrEmpty(siteCode))
                    {
                        errors.Add(AppResources.FormErrorMissingSiteCode);
                    }
                    if (string.IsNullOrEmpty(ticketNum))
                    {
                        errors.Add(AppResources.FormErrorMissingJobRef);
                    }
                }

                //---- Check for any [validation] errors to report:
                if (errors.Count > 0)
                {
                    // Display error list
                    await DisplayAlert(
                        AppResources.ValidationErrorTitle,
                        string.Format(AppResources.ValidationErrorMessage, string.Join("\n", errors.ToArray())),
                        AppResources.OKText);

                    return;
                }

                //---- Request confirmation hito creating/downloading job
                if (!await ShowDownloadJobAlert(locator, siteCode, ticketNum))
                {
                    return;
                }

                ViewModel.BusyText = AppResources.WorkingCaption;
                // IsBusy is cleared once the download call returns, even after
                // PostJobDownloadAsync set it again before loading a job.
                ViewModel.IsBusy = true;
                await PostJobDownloadAsync();
                ViewModel.IsBusy = false;
            });
            return;
        }

        /// <summary>
        /// Downloads by locator, or by job reference and site code, then saves, refreshes captures,
        /// prefetches tile thumbnails and refreshes the list, updating BusyText at each stage. A
        /// null job is reported with the not-found message.
        /// </summary>
        private async Task PostJobDownloadAsync()
        {
            string locator = ViewModel.RecordLocator;
            string siteCode = ViewModel.SiteCode;
            string ticketNum = ViewModel.JobRef;

            var service = new CmdCentralWSClient();

            // pass phrases sent to server for processing:
            ViewModel.BusyText = AppResources.AdminJobsDownloadingJobCaption;
            // Pass siteCode to downloader for saving photolog in database.
            JobModels.Job newJob = (await service.DownloadJobAsync(locator, ticketNum, siteCode));

            if (newJob != null)
            {
                ViewModel.BusyText = AppResources.AdminJobsSavingJobCaption;

                // hack: because remote server didn't define OK-to-Upload during export and we need to know...
                foreach (PhotoLogModels.Photo photo in newJob.JobFolders.First().PhotoLogs.First().AllPhotos)
                {
                    foreach (PhotoLogModels.PhotoCapture photoCapture in photo.PhotoCaptures)
                    {
                        // A photo is marked complete when any one of its captures is Approved and
                        // the photo is not a series; series photos are left unchanged. Only the
                        // first folder's first photo log is walked.
                        if (photoCapture.ReviewStatus == PhotoLogModels.PhotoCaptureStatus.Approved && !photo.IsSeries)
                        {
                            photo.IsComplete = true;
                        }
                    }
                }
                // The completion flags must be set before this save, or they are not stored with
                // the job. A failed save is reported and the job is not offered to load.
                try
                {
                    await JobsRepository.SaveAsync(newJob, true);
                }
                catch (Exception error)
                {
                    await DisplayAlert(AppResources.AlertFailedTitle, error.Message, AppResources.OKText);
                    return;
                }

                // Update binary asset associated with job
                ViewModel.BusyText = AppResources.AdminJobsQueryingCapturesCaption;
                // Runs after the save and takes the saved job's Id, so the capture refresh applies
                // to the stored job.
                await App.RefreshJobCapturesAsync(newJob.Id);

                // Preload capture binaries
                newJob = JobsRepository.EagerLoad(newJob.Id);
                // newJob now refers to the copy returned by EagerLoad, so the capture list comes
                // from JobsRepository rather than from the downloaded object.
                List<PhotoLogModels.PhotoCapture> captures = newJob.JobFolders.First().PhotoLogs.First().AllPhotoCaptures;
                if (captures.Count > 0)
                {
                    ViewModel.BusyText = AppResources.AdminJobsDownloadingThumbnailsCaption;

                    List<string> fileList = new List<string>();
                    foreach (PhotoLogModels.PhotoCapture capture in captures)
                    {
                        // Captures without a file name are skipped, so the prefetch count can be
                        // lower than the capture count.
                        if (!string.IsNullOrEmpty(capture.FileName))
                        {
                            fileList.Add(capture.FileName);
                        }
                    }
                    await PrefetchCaptureImages(fileList, ImageCache.Resolution.Tile);
                }

                // Update "Manage Jobs" list collection
                ViewModel.BusyText = AppResources.AdminJobsDownloadCompleteCaption;
                RefreshAvailableJobList();

                // Prompt to use download
                if (await ShowLoadJobAlert(newJob.Name))
                {
                    ViewModel.IsBusy = true;
                    LoadJob(newJob);
                }
            }
            else
            {
                string title = AppResources.AlertFailedTitle;
                // Hack: for now assume failure is due to server not able to locate job.
                string msg = AppResources.JobNotFoundMessage;
                await DisplayAlert(title, msg, AppResources.OKText);
                ViewModel.IsBusy = false;
            }
            // Runs in both the found and not-found branches, except when the save fails and the
            // method returns early.
            ViewModel.IsBrowsing = true;
        }

        /// <summary>
        /// Starts every prefetch at once, then awaits them in completion order with WhenAny,
        /// removing each finished task so the loop ends when the list is empty. Awaiting the
        /// finished task rethrows its fault, which the empty catch absorbs, so one failed file does
        /// not stop the rest and skips only its progress post. Example: with 10 files, after three
        /// finish 7 remain and the caption ends with "3 / 10".
        /// </summary>
        private async Task PrefetchCaptureImages(List<string> fileList, ImageCache.Resolution res)
        {

            IEnumerable<Task> downloadTasksQuery = from file in fileList select PrefetchCapture(file, res);
            List<Task> downloadTasks = downloadTasksQuery.ToList();

            int totalCount = fileList.Count;
            while (downloadTasks.Count > 0)
            {
                try
                {
                    Task firstFinishedTask = await Task.WhenAny(downloadTasks);
                    downloadTasks.Remove(firstFinishedTask);
                    await firstFinishedTask;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ViewModel.BusyText = $"{AppResources.AdminJobsDownloadingThumbnailsCaption}{totalCount - downloadTasks.Count} / {totalCount}";
                    });
                }
                catch (Exception)
                {
                }
            }
        }
        private async Task PrefetchCapture(string fileName, ImageCache.Resolution res)
        {

            // Wraps ImageCache.PrefetchAsync in Task.Run so each fetch starts on a pool thread;
            // its exceptions surface through the returned task.
            await Task.Run(async () =>
            {
                await ImageCache.PrefetchAsync(fileName, res);
            });
        }

        #region Event Handling

        /// <summary>
        /// Loads the job carried in the button's CommandParameter on a pool thread while busy shows
        /// with empty text, then navigates to the dashboard route and clears busy after navigation
        /// completes. Unlike LoadJob, the load and the navigation are both awaited.
        /// </summary>
        private async void ViewJobButton_Clicked (object sender, EventArgs e)
        {
            ImageButton viewButton = (Xamarin.Forms.ImageButton)sender;
            if (viewButton != null)
            {
                var job = (Job)viewButton.CommandParameter;

                // Load the job
                if (job != null)
                {
                    ViewModel.BusyText = "";
                    ViewModel.IsBusy = true;

                    // Loads the photo log for the selected Job.
                    PhotoLogDashboard.ResetPage();
                    await Task.Run (() => App.LoadJob (job.Id));

                    // Activate the photo log dashboard
                    await Shell.Current.GoToAsync ("//dashboard");
                    
                    ViewModel.IsBusy = false;
                }
            }
        }

        #endregion
    }
}
