// Stand-in for the phone's Xamarin.Forms platform (Android or iOS), which is not served here: the
// services Forms asks the platform for, and one UI thread that runs what is posted to it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PelnoVo.Phone
{
    /// <summary>The UI thread's queue; counts the async void methods still running on it.</summary>
    class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        int running;

        public int Running => running;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override void OperationStarted() => Interlocked.Increment(ref running);

        public override void OperationCompleted() => Interlocked.Decrement(ref running);

        public void BeginInvoke(Action action) => queue.Add(action);

        /// <summary>Runs the next posted item, waiting up to the timeout for one; false when none came.</summary>
        public bool RunNext(int timeoutMs)
        {
            if (!queue.TryTake(out var action, timeoutMs))
                return false;
            action();
            return true;
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;
        readonly Thread thread;

        public PlatformServices(UiThread ui, Thread thread)
        {
            this.ui = ui;
            this.thread = thread;
        }

        public Action<Uri> OpenUri { get; set; }

        /// <summary>The app's own folder on the phone.</summary>
        public string Storage { get; set; }

        public bool IsInvokeRequired => Thread.CurrentThread != thread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, where a real phone reports the theme its user has set.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => ui.BeginInvoke(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => GetHash(input);

        /// <summary>
        /// Each NamedSize gets one fixed size and the element type and useOldSizes are ignored,
        /// where Android works the size out per control from the device.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 20, _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage(Storage);

        public void OpenUriAction(Uri uri) => OpenUri?.Invoke(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.BeginInvoke(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() { }

        /// <summary>
        /// Every view measures 100 by 20 here whatever its kind and constraints, where a real
        /// platform measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
    }

    /// <summary>The app's store (Forms caches downloaded images there): a folder of the phone's.</summary>
    class AppStorage : IIsolatedStorageFile
    {
        readonly string root;

        public AppStorage(string root) => this.root = root;

        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTime(Full(path)));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>Nothing animates on a text screen: the ticker's timer never runs.</summary>
    class PhoneTicker : Ticker
    {
        protected override void EnableTimer() { }

        protected override void DisableTimer() { }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// A fixed 1080 by 1920 screen at a factor of 3, where a real phone reports its own
        /// display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }
}
