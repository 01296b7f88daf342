// The phone stand-in's platform: what Xamarin.Forms' Android or iOS platform gives the shared
// project (UI thread, timers, animation ticker, screen, renderers' IsPlatformEnabled) and the
// platform services the app asks DependencyService for. No real device is behind it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using footprint;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// The one UI thread, with its own SynchronizationContext loop.
    /// </summary>
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        public event Action Processed;
        /// <summary>
        /// An exception thrown by posted work goes here and the loop carries on, where on Android
        /// or iOS an unhandled exception on the UI thread ends the app.
        /// </summary>
        public Action<Exception> Crashed = e => Console.Error.WriteLine("app error: " + e);

        public UiThread()
        {
            thread = new Thread(run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public void Post(Action action) => Post(_ => action(), null);

        /// <summary>
        /// Runs the function on the UI thread and waits for its result.
        /// </summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        void run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception e) { Crashed(e); }
                if (queue.Count == 0)
                    Processed?.Invoke();
            }
        }
    }

    class PhoneTicker : Ticker
    {
        readonly UiThread ui;
        Timer timer;
        public volatile bool Running;

        public PhoneTicker(UiThread ui) { this.ui = ui; }

        protected override void EnableTimer()
        {
            Running = true;
            // Signals come every 16 ms from a thread-pool timer that posts to the UI queue, not
            // from the display's refresh callback as on Android and iOS.
            timer = new Timer(_ => ui.Post(() => SendSignals()), null, 0, 16);
        }

        protected override void DisableTimer()
        {
            Running = false;
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>
    /// A changed measure goes to the native layout pass, as on Android and iOS, which lays the
    /// element out again at its current bounds: no Forms-side relayout of its parents.
    /// </summary>
    class PhoneInvalidator : IPlatformInvalidate
    {
        public void Invalidate(VisualElement visualElement) { }
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The screen is fixed: 375 by 667 at scale 2 gives 750 by 1334 pixels, where a device
        /// reports its own display.
        /// </summary>
        public override Size PixelScreenSize => new Size(Platform.ScreenWidth * ScalingFactor, Platform.ScreenHeight * ScalingFactor);
        public override Size ScaledScreenSize => new Size(Platform.ScreenWidth, Platform.ScreenHeight);
        public override double ScalingFactor => Platform.ScalingFactor;
    }

    class PhonePlatformServices : IPlatformServices
    {
        readonly UiThread ui;
        public PhoneTicker Ticker;

        public PhonePlatformServices(UiThread ui) { this.ui = ui; }

        public bool IsInvokeRequired => !ui.IsCurrent;
        /// <summary>
        /// Always light, whatever the host, where a device reports the user's system theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform { get; } = Environment.GetEnvironmentVariable("FOOTPRINT_PLATFORM") == Device.Android ? Device.Android : Device.iOS;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(action);
        public Ticker CreateTicker() => Ticker = new PhoneTicker(ui);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

        /// <summary>
        /// The phone's browser: the address is printed.
        /// </summary>
        public void OpenUriAction(Uri uri) => Platform.Print("[browser] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(() =>
            {
                if (timer != null && !callback())
                {
                    timer.Dispose();
                    timer = null;
                }
            }), null, interval, interval);
        }

        public void QuitApplication() { }

        /// <summary>
        /// What a renderer measures: text at an average glyph width, everything else empty.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Width is characters times font size times 0.6, capped by the width constraint, and
            // height is 1.25 times font size, so "Hello" at 14 gives 42 by 17.5. Unlike a
            // renderer's measure, this ignores the height constraint and the font's real glyphs.
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as InputView as Entry)?.Text;
            double fontSize = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? (view as Entry)?.FontSize ?? 14;
            if (string.IsNullOrEmpty(text))
                return new SizeRequest(new Size(0, view is Entry ? fontSize * 1.5 : 0));
            return new SizeRequest(new Size(Math.Min(text.Length * fontSize * 0.6, widthConstraint), fontSize * 1.25));
        }
    }

    /// <summary>
    /// The app's own storage (Forms keeps its image cache there): a folder in the phone's data.
    /// </summary>
    class AppStore : IIsolatedStorageFile
    {
        static string full(string path) => Path.Combine(new FileManager().getFullPath(), "appstore", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(full(path), mode, access, share));
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty here, so lookups of Device.Styles keys such as BodyStyle find nothing, where
        /// Android and iOS fill this dictionary with their text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class Utilities : IUtilities
    {
        public void WriteLine(string str) => Console.Error.WriteLine(str);
        public string bundleVersion() => typeof(App).Assembly.GetName().Version.ToString(3);
        public double screenWidth() => Platform.ScreenWidth;
        public double screenHeight() => Platform.ScreenHeight;
        public void hideStatusBar(bool hide) { }
        public double getStatusBarHeight() => Device.RuntimePlatform == Device.iOS ? 20 : 24;
        public double nonStaticConvertDpToPixels(double dp) => dp * Platform.ScalingFactor;
        public double nonStaticConvertPixelsToDp(double pixels) => pixels / Platform.ScalingFactor;
        public string getHardwareVersion() => "phone stand-in";
        public string baseAppUrl() => "";
        public void CopyToClipboard(string text)
        {
            Platform.Clipboard = text;
            Platform.Print("[clipboard] " + text);
        }
    }

    /// <summary>
    /// HttpClient for the app's requests; counts those in flight so the phone knows when the app
    /// is waiting on the network.
    /// </summary>
    class HttpManager : IHttpManager
    {
        class CountingHandler : DelegatingHandler
        {
            public CountingHandler() : base(new HttpClientHandler()) { }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Interlocked.Increment(ref Platform.RequestsInFlight);
                try { return await base.SendAsync(request, cancellationToken); }
                finally { Interlocked.Decrement(ref Platform.RequestsInFlight); }
            }
        }

        public HttpClient createClient(string BaseUrl) => new HttpClient(new CountingHandler()) { BaseAddress = new Uri(BaseUrl) };
    }

    class FileManager : IFileManager
    {
        string file(string filename, string path = "") => Path.Combine(getFullPath(), path ?? "", filename);

        public string getFullPath()
        {
            string dir = Environment.GetEnvironmentVariable("FOOTPRINT_DATA_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".footprint-phone");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public bool SaveText(string filename, string text, bool overWrite = true)
        {
            if (!overWrite && File.Exists(file(filename)))
                return false;
            File.WriteAllText(file(filename), text);
            return true;
        }

        public string LoadText(string filename) => File.Exists(file(filename)) ? File.ReadAllText(file(filename)) : null;
        public Stream LoadFile(string filename) => File.Exists(file(filename)) ? File.OpenRead(file(filename)) : null;
        public bool exist(string filename, string path = "") => File.Exists(file(filename, path));

        public bool delete(string filename, string documentsPath = "")
        {
            if (!File.Exists(file(filename, documentsPath)))
                return false;
            File.Delete(file(filename, documentsPath));
            return true;
        }
    }

    /// <summary>
    /// Camera and photo library: the user names an image file and the phone returns its stream.
    /// </summary>
    class MediaManager : IMediaManager
    {
        public Task<MediaResult> takePictureAsync(bool onlyPhoto = false, bool original = false, bool editing = false) => pick("Camera");
        public Task<MediaResult> selectPictureAsync(bool onlyPhoto = false, bool original = false, bool editing = false) => pick("Photo library");

        static async Task<MediaResult> pick(string source)
        {
            string path = await Application.Current.MainPage.DisplayPromptAsync(source, "Image file", "OK", "Cancel");
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path.Trim()))
                return null;
            return new MediaResult { ImageStream = new MemoryStream(File.ReadAllBytes(path.Trim())), FileUri = Path.GetFullPath(path.Trim()) };
        }
    }

    class AndroidUtilities : IAndroidUtilities
    {
        public SKTypeface GetSKTypeface(string filename) => SKTypeface.FromFile(filename);
    }

    public static class Platform
    {
        public const double ScreenWidth = 375, ScreenHeight = 667, ScalingFactor = 2;
        public static int RequestsInFlight;
        public static string Clipboard;
        public static UiThread Ui;
        internal static PhonePlatformServices Services;
        /// <summary>
        /// Where the phone prints what it shows (dialogs, browser, clipboard).
        /// </summary>
        public static Action<string> Output = Console.WriteLine;

        public static void Print(string line) => Output(line);

        /// <summary>
        /// What Forms.Init and the head project's start do: platform services, device info and the
        /// app's platform services in DependencyService. Once per process.
        /// </summary>
        public static void Init()
        {
            if (Ui != null)
                return;
            Ui = new UiThread();
            Services = new PhonePlatformServices(Ui);
            Device.PlatformServices = Services;
            Device.Info = new PhoneDeviceInfo();
            Device.PlatformInvalidator = new PhoneInvalidator();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IUtilities>(new Utilities());
            DependencyService.RegisterSingleton<IHttpManager>(new HttpManager());
            DependencyService.RegisterSingleton<IFileManager>(new FileManager());
            DependencyService.RegisterSingleton<IMediaManager>(new MediaManager());
            if (Device.RuntimePlatform == Device.Android)
                DependencyService.RegisterSingleton<IAndroidUtilities>(new AndroidUtilities());
        }

        /// <summary>
        /// No request in flight and no animation running.
        /// </summary>
        public static bool Quiet => RequestsInFlight == 0 && !(Services.Ticker?.Running ?? false);
    }
}
