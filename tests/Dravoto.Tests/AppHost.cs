using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Resources;
using System.Threading;
using Dravoto.SelteNor;
using Dravoto.SelteNor.Droid;
using Dravoto.SelteNor.Lib;
using Dravoto.SelteNor.Pages;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

// App.Database, DependencyService and the Forms host are process-wide, so the app tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dravoto.Tests
{
    /// <summary>
    /// The host of the app tests: one files folder for the process (DRAVOTO_FILES_DIR,
    /// DRAVOTO_STORAGE_DIR), the web site stand-in in-process on a free loopback port with its
    /// sample data in a temp folder, and the app started as Android starts it (MainActivity).
    /// </summary>
    public static class AppHost
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "dravoto-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string FilesDir = Path.Combine(Root, "files");
        public static readonly string WebRoot;
        public static readonly string WebDataDir = Path.Combine(Root, "website");

        static readonly ResourceManager s_resources = new ResourceManager("Dravoto.SelteNor.Resources.AppResources", typeof(App).Assembly);

        static readonly StringWriter s_errors = new StringWriter();

        static AppHost()
        {
            // The UI thread reports an exception it catches on standard error (E/AndroidRuntime).
            Console.SetError(TextWriter.Synchronized(s_errors));
            Environment.SetEnvironmentVariable("DRAVOTO_FILES_DIR", FilesDir);
            Environment.SetEnvironmentVariable("DRAVOTO_STORAGE_DIR", Path.Combine(Root, "storage"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            WebRoot = $"http://127.0.0.1:{port}/";
            WebSite.Program.Start(WebRoot, WebDataDir);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
        }

        public static string AppStatePath => Path.Combine(FilesDir, "AppState", "AppState.xml");

        /// <summary>The text of an AppResources key.</summary>
        public static string Resx(string key) => s_resources.GetString(key);

        public static IEnumerable<DictionaryEntry> ResxEntries() =>
            s_resources.GetResourceSet(CultureInfo.InvariantCulture, true, true).Cast<DictionaryEntry>();

        /// <summary>What was written on standard error (exceptions on the UI thread) since the last call.</summary>
        public static string TakeUiErrors()
        {
            lock (s_errors)
            {
                var text = s_errors.ToString();
                s_errors.GetStringBuilder().Clear();
                return text;
            }
        }

        /// <summary>
        /// Starts the app as a fresh process would: with AppState.xml holding webRoot (null: a new
        /// install, no AppState.xml), no job loaded and the web client on its resx root; then
        /// MainActivity is created and resumed. UI errors of earlier tests are dropped.
        /// </summary>
        public static MainActivity Start(string webRoot = null)
        {
            TakeUiErrors();
            if (File.Exists(AppStatePath))
                File.Delete(AppStatePath);
            if (webRoot != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(AppStatePath));
                new AppState { RegisterBundle = new RegisterBundle { WebRootURL = webRoot } }.Save(AppStatePath);
            }
            App.CurrentJob = null;
            // The web client's root is process-wide: the setter puts it back to the resx root.
            if (App.Instance != null)
                App.WebRootURL = Resx("WebRootUrl");

            var activity = new MainActivity();
            activity.Create();
            activity.Resume();
            return activity;
        }

        public const string SampleJob = "NN24A001";

        /// <summary>A new job that a web user makes on the site from a template (the sample's); its record locator.</summary>
        public static string NewJobOnSite(string template = "TWRINSP")
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["JobTemplateName"] = template, ["Code"] = "{auto}", ["Name"] = "{auto}", ["ProjectCode"] = "NORTHNET",
                ["CustomerJobCode"] = Guid.NewGuid().ToString("N").Substring(0, 8), ["SiteCode"] = "NEW-" + Guid.NewGuid().ToString("N").Substring(0, 8), ["SiteName"] = "New site"
            });
            var log = new HttpClient().PostAsync(WebRoot + "api/Jobs/Create", form).Result.Content.ReadAsStringAsync().Result;
            return (string)JObject.Parse(log)["Code"];
        }

        /// <summary>
        /// Start(WebRoot), then the job loaded from the Jobs page as the user loads it (Open when it
        /// is stored, else Download by its record locator); returns once it is ready.
        /// </summary>
        public static MainActivity StartWithJob(string job = SampleJob)
        {
            var activity = Start(WebRoot);
            var jobs = WaitForPage<JobsAdminPage>(activity).ViewModel;
            if (OnUi(activity, () => jobs.AvailableJobsList.Any(j => j.Code == job)))
            {
                activity.InvokeOnUiThread(() => jobs.OpenCommand.Execute(job));
            }
            else
            {
                activity.InvokeOnUiThread(() =>
                {
                    jobs.DownloadCommand.Execute(null);
                    jobs.RecordLocator = job;
                    jobs.SubmitCommand.Execute(null);
                });
                AnswerAlert(activity, true);
                AnswerAlert(activity, true);
            }
            WaitForPage<JobInfoPage>(activity);
            Assert.True(SpinWait.SpinUntil(() => App.IsJobReady && App.CurrentJob?.Code == job, TimeSpan.FromSeconds(20)), "The job was not loaded.");
            return activity;
        }

        /// <summary>The photo log tab, as its tab is tapped.</summary>
        public static PhotoLogDashboard ShowPhotoLog(MainActivity activity)
        {
            OnUi(activity, () => Shell.Current.GoToAsync("//photolog")).Wait(TimeSpan.FromSeconds(20));
            return WaitForPage<PhotoLogDashboard>(activity);
        }

        public static void Stop(MainActivity activity)
        {
            activity.Pause();
            activity.Stop();
            // A page's timers (20 ms and less) post their last work to the UI thread: let it run
            // before the next start resets the job it reads.
            Thread.Sleep(100);
            activity.InvokeOnUiThread(() => { });
        }

        /// <summary>Waits until the shown page is a T, then until the UI thread is idle; fails on timeout.</summary>
        public static T WaitForPage<T>(MainActivity activity, int timeoutSeconds = 20) where T : Page
        {
            SpinWait.SpinUntil(() => activity.ShownPage is T, TimeSpan.FromSeconds(timeoutSeconds));
            activity.InvokeOnUiThread(() => { });
            if (!(activity.ShownPage is T))
                Assert.Fail($"{typeof(T).Name} was not shown (shown: {activity.ShownPage?.GetType().Name}). {TakeUiErrors()}");
            return (T)activity.ShownPage;
        }

        /// <summary>Waits for an alert over the page and answers it (true: accept); the alert, or null on timeout.</summary>
        public static AlertArguments AnswerAlert(MainActivity activity, bool accept, int timeoutSeconds = 20)
        {
            AlertArguments alert = null;
            if (!SpinWait.SpinUntil(() => (alert = activity.ShownAlert) != null && !alert.Result.Task.IsCompleted, TimeSpan.FromSeconds(timeoutSeconds)))
                return null;
            alert.SetResult(accept);
            return alert;
        }

        public static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        /// <summary>The first control of type T on screen (it and its layouts visible), with the text if one is given.</summary>
        public static T Find<T>(Page page, string text = null) where T : View =>
            Descendants(page).OfType<T>().First(v => (text == null || (v as Button)?.Text == text) && Shown(v));

        public static bool Shown(Element element) => element is Page || element is VisualElement view && view.IsVisible && Shown(view.Parent);

        /// <summary>Runs the function on the UI thread and returns its result.</summary>
        public static TResult OnUi<TResult>(MainActivity activity, Func<TResult> function)
        {
            TResult result = default;
            activity.InvokeOnUiThread(() => result = function());
            return result;
        }
    }
}
