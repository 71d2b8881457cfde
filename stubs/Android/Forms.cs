// Stand-in for Xamarin.Forms.Platform.Android (Forms, FormsMaterial, FormsAppCompatActivity, the renderer base classes), AndroidX.AppCompat, the support FileProvider and Xamarin.Essentials.Platform: Xamarin.Forms core runs on the main looper, and the activity plays the platform's part (application lifecycle, the shown Shell page, custom renderers, alerts).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>The device's screen: DRAVOTO_DISPLAY_WIDTH × DRAVOTO_DISPLAY_HEIGHT pixels at DRAVOTO_DISPLAY_DENSITY (1920, 1080, 2), the settings the Essentials stand-in reads too.</summary>
    internal static class DisplayMetrics
    {
        static double Number(string name, double fallback) =>
            double.TryParse(System.Environment.GetEnvironmentVariable(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : fallback;

        internal static double WidthPixels => Number("DRAVOTO_DISPLAY_WIDTH", 1920);
        internal static double HeightPixels => Number("DRAVOTO_DISPLAY_HEIGHT", 1080);
        internal static double Density => Number("DRAVOTO_DISPLAY_DENSITY", 2);
    }

    public static class Forms
    {
        static string[] s_flags;
        static bool s_initialized;

        // Flags count only before Init; later calls are ignored.
        public static void SetFlags(params string[] flags)
        {
            // Android's Forms.SetFlags throws InvalidOperationException when called after Init;
            // this stub ignores such a call.
            if (!s_initialized)
                s_flags = flags;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(Assembly.GetCallingAssembly());
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(Device.Info.ScaledScreenSize.Width >= 600 && Device.Info.ScaledScreenSize.Height >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
            if (s_initialized)
                return;
            Device.SetFlags(s_flags ?? new string[0]);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            // Scans the assemblies for [assembly: ExportRenderer] and, through DependencyService, [assembly: Dependency].
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            s_initialized = true;
        }

        sealed class ResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// The dictionary has no system styles, so keys such as Device.Styles.TitleStyle find
            /// no entry here. Forms on Android fills them from the platform theme.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        sealed class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(DisplayMetrics.WidthPixels, DisplayMetrics.HeightPixels);
            public override Size ScaledScreenSize => new Size(DisplayMetrics.WidthPixels / DisplayMetrics.Density, DisplayMetrics.HeightPixels / DisplayMetrics.Density);
            public override double ScalingFactor => DisplayMetrics.Density;
        }

        /// <summary>Animation frames, posted to the main looper about 60 times a second while an animation runs.</summary>
        sealed class AndroidTicker : Ticker
        {
            Timer _timer;
            protected override void EnableTimer() => _timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 0, 16);
            protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            static readonly HashSet<Timer> s_timers = new HashSet<Timer>();
            readonly Assembly _appAssembly;

            public AndroidPlatformServices(Assembly appAssembly) { _appAssembly = appAssembly; }

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
            /// <summary>
            /// The theme is always Light. Forms on Android follows the device's night-mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new AndroidTicker();

            public Assembly[] GetAssemblies() =>
                AppDomain.CurrentDomain.GetAssemblies().Append(_appAssembly).Append(typeof(Xamarin.Forms.Xaml.Extensions).Assembly).Distinct().ToArray();

            public string GetHash(string input) =>
                string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            public string GetMD5Hash(string input) => GetHash(input);

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Default:
                        if (typeof(Label).IsAssignableFrom(targetElementType)) return 12;
                        if (typeof(Button).IsAssignableFrom(targetElementType)) return 14;
                        if (typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) || typeof(SearchBar).IsAssignableFrom(targetElementType)) return 18;
                        return 14;
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 14;
                    case NamedSize.Large: return 18;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 14;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Title: return 24;
                    default: throw new ArgumentOutOfRangeException(nameof(size));
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// Every native size is an empty SizeRequest. Forms on Android measures the view's
            /// native control, so layouts that rely on a control's natural size can come out
            /// differently here.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using var client = new HttpClient();
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
            }

            // No isolated storage on this device (Application.Properties is not used).
            public IIsolatedStorageFile GetUserStoreForApplication() => null;

            // There is no browser on this device.
            public void OpenUriAction(Uri uri) { }

            public void QuitApplication() { }

            /// <summary>Runs the callback on the main looper after each interval while it returns true.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        lock (s_timers) { s_timers.Remove(timer); timer.Dispose(); }
                }));
                lock (s_timers) s_timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class FormsMaterial
    {
        // The Material visual brings only renderers, and nothing is drawn on this host.
        public static void Init(Context context, Bundle bundle) { }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // The Essentials stand-in reads its device from settings; it needs no activity.
        public static void Init(Activity activity, Bundle bundle) { }

        // Every permission is granted, so no Essentials request is ever waiting for a result.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace Android.Support.V4.Content
{
    public static class FileProvider
    {
        /// <summary>A content URI for the file; this provider keeps the file's own path as the URI's path.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            new Android.Net.Uri("content", authority, file.AbsolutePath);
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity { }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public class FormsViewGroup : global::Android.Views.ViewGroup
    {
        public FormsViewGroup(Context context) : base(context) { }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public global::Android.Views.View View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }
    }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        readonly Dictionary<VisualElement, IVisualElementRenderer> _renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        Application _application;
        Shell _shell;
        bool _started, _asleep;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>The page on screen, and the alert shown over it (answered with ShownAlert.SetResult).</summary>
        public Page ShownPage { get; private set; }
        public AlertArguments ShownAlert { get; private set; }
        public event Action<Page> PageShown;
        public event Action<AlertArguments> AlertShown;

        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            _application = application;
            application.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Application.MainPage)) SetMainPage(); };
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, arguments) =>
            {
                ShownAlert = arguments;
                arguments.Result.Task.ContinueWith(_ => { if (ShownAlert == arguments) ShownAlert = null; });
                AlertShown?.Invoke(arguments);
            });
            SetMainPage();
        }

        // The application starts with the first resume, sleeps when the activity is stopped and resumes when it comes back.
        protected override void OnResume()
        {
            base.OnResume();
            if (_application == null)
                return;
            if (!_started)
            {
                _started = true;
                _application.SendStart();
            }
            else if (_asleep)
            {
                _asleep = false;
                _application.SendResume();
            }
            // As AppCompat does by default (SendAppearingEventOnResume), the page appears again on resume.
            ShownPage?.SendAppearing();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // ... and disappears on pause (SendDisappearingEventOnPause).
            ShownPage?.SendDisappearing();
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (_application == null || !_started || _asleep)
                return;
            _asleep = true;
            _application.SendSleep();
        }

        void SetMainPage()
        {
            if (_shell != null)
            {
                _shell.PropertyChanged -= OnShellPropertyChanged;
                _shell.Navigated -= OnShellNavigated;
                foreach (var item in _shell.Items) item.PropertyChanged -= OnShellPropertyChanged;
            }
            _shell = _application.MainPage as Shell;
            if (_shell != null)
            {
                _shell.PropertyChanged += OnShellPropertyChanged;
                _shell.Navigated += OnShellNavigated;
                // A tab chosen within an item changes that item's CurrentItem, not the Shell's.
                foreach (var item in _shell.Items) item.PropertyChanged += OnShellPropertyChanged;
            }
            ShowCurrentPage();
        }

        void OnShellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Shell.CurrentItemProperty.PropertyName || e.PropertyName == Shell.CurrentStateProperty.PropertyName)
                ShowCurrentPage();
        }

        void OnShellNavigated(object sender, ShellNavigatedEventArgs e) => ShowCurrentPage();

        /// <summary>What the Shell renderer does: creates the current item's page, sends it Appearing and the page it replaces Disappearing.</summary>
        void ShowCurrentPage()
        {
            var page = PresentedPage();
            var content = _shell?.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController;
            // While Shell changes items its current content may be missing for a moment: the shown page stays.
            if ((page == ShownPage && page != null) || (page == null && content == null && _shell != null))
                return;

            var oldPage = ShownPage;
            ShownPage = null;
            if (oldPage != null)
            {
                oldPage.DescendantAdded -= OnDescendantAdded;
                oldPage.DescendantRemoved -= OnDescendantRemoved;
                foreach (var element in _renderers.Keys.ToList())
                    RemoveRenderer(element);
                oldPage.SendDisappearing();
            }
            if (page == null && content != null)
            {
                content.GetOrCreateContent();
                // Creating the content raises Shell's own change events, which may have shown it already.
                if (ShownPage != null)
                    return;
                page = PresentedPage();
            }
            ShownPage = page;
            if (page != null)
            {
                page.DescendantAdded += OnDescendantAdded;
                page.DescendantRemoved += OnDescendantRemoved;
                foreach (var element in Descendants(page))
                    AddRenderer(element);
                // The page is on screen: what it asked of the platform (alerts) is sent now.
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            PageShown?.Invoke(page);
        }

        Page PresentedPage() => _shell == null ? _application.MainPage : (_shell.CurrentItem?.CurrentItem as IShellSectionController)?.PresentedPage;

        static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        void OnDescendantAdded(object sender, ElementEventArgs e) => AddRenderer(e.Element);

        void OnDescendantRemoved(object sender, ElementEventArgs e) => RemoveRenderer(e.Element);

        /// <summary>A view with a registered (ExportRenderer) renderer gets one, laid out at the view's size in pixels.</summary>
        void AddRenderer(Element element)
        {
            // A view without an exported renderer gets none. Forms on Android gives every view a
            // default renderer.
            if (!(element is VisualElement view) || _renderers.ContainsKey(view))
                return;
            var rendererType = Registrar.Registered.GetHandlerType(view.GetType());
            if (rendererType == null || !typeof(IVisualElementRenderer).IsAssignableFrom(rendererType))
                return;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, this);
            _renderers[view] = renderer;
            renderer.SetElement(view);
            view.PropertyChanged += OnRenderedViewPropertyChanged;
            LayoutRenderer(view);
        }

        void RemoveRenderer(Element element)
        {
            if (!(element is VisualElement view) || !_renderers.Remove(view, out var renderer))
                return;
            view.PropertyChanged -= OnRenderedViewPropertyChanged;
            renderer.View.DispatchDetachedFromWindow();
            renderer.SetElement(null);
        }

        void OnRenderedViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.WidthRequestProperty.PropertyName || e.PropertyName == VisualElement.HeightRequestProperty.PropertyName
                || e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
                LayoutRenderer((VisualElement)sender);
        }

        void LayoutRenderer(VisualElement view)
        {
            if (!_renderers.TryGetValue(view, out var renderer))
                return;
            double width = view.Width > 0 ? view.Width : view.WidthRequest, height = view.Height > 0 ? view.Height : view.HeightRequest;
            // Every renderer is laid out at 0,0 with the view's size in pixels, so a view 100 wide
            // at density 2 gets 200. Forms on Android places it at the view's own X and Y within
            // its parent.
            renderer.View.Layout(0, 0, (int)Math.Max(0, width * DisplayMetrics.Density), (int)Math.Max(0, height * DisplayMetrics.Density));
        }
    }
}
