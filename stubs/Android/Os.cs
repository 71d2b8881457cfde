// Stand-in for Android.OS of Mono.Android: Bundle, the main looper and handler threads, and the device's storage folders (named by settings).
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IParcelable { }

    public static class Environment
    {
        public static readonly string DirectoryPictures = "Pictures";
        public static readonly string DirectoryDownloads = "Download";

        // DRAVOTO_STORAGE_DIR: the device's shared storage; default <temp>/dravoto/storage.
        internal static string StorageDirectory => Setting("DRAVOTO_STORAGE_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dravoto", "storage"));

        // DRAVOTO_FILES_DIR: the app's external files folder (GetExternalFilesDir(null)); default <temp>/dravoto/files.
        internal static string FilesDirectory => Setting("DRAVOTO_FILES_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dravoto", "files"));

        /// <summary>
        /// This stub creates the folder; on Android the directory may not exist yet, and the caller
        /// must create it.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = System.IO.Path.Combine(StorageDirectory, type);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal static string Setting(string name, string fallback)
        {
            var value = System.Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }

    /// <summary>A thread that runs the actions posted to it one at a time, in order; the main looper is the UI thread.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        static Looper s_main;
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        internal Looper(string name)
        {
            _thread = new Thread(Loop) { Name = name, IsBackground = true };
            _thread.Start();
        }

        public static Looper MainLooper => LazyInitializer.EnsureInitialized(ref s_main, () => new Looper("main"));

        public Thread Thread => _thread;

        internal bool IsCurrentThread => System.Threading.Thread.CurrentThread == _thread;

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                // An exception in a posted action is only logged, and the loop goes on; on Android
                // an uncaught exception on a looper thread ends the process.
                try { action(); }
                catch (Exception ex) { Console.Error.WriteLine($"E/AndroidRuntime: exception on thread {_thread.Name}: {ex}"); }
            }
        }

        internal void Post(Action action)
        {
            try { _queue.Add(action); } catch (InvalidOperationException) { }
        }

        /// <summary>Runs the action on this looper's thread and waits for it; exceptions come back to the caller.</summary>
        internal void Send(Action action)
        {
            if (IsCurrentThread) { action(); return; }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); } finally { done.Set(); } });
                done.Wait();
            }
            error?.Throw();
        }

        public void QuitSafely() => _queue.CompleteAdding();

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;
            public LooperSynchronizationContext(Looper looper) { _looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => _looper.Send(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { Looper = looper; }
        public Looper Looper { get; }
        /// <summary>
        /// This always returns true; after QuitSafely the action is dropped silently, unlike
        /// Android, which returns false when the looper is exiting.
        /// </summary>
        public bool Post(Action action) { Looper.Post(action); return true; }
    }

    public class HandlerThread : Java.Lang.Object
    {
        readonly string _name;
        public HandlerThread(string name) { _name = name; }
        public Looper Looper { get; private set; }
        public void Start() => Looper = new Looper(_name);
        public bool QuitSafely() { Looper?.QuitSafely(); return Looper != null; }
        public void Join() => Looper?.Thread.Join();
    }
}
