// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android), which needs a phone:
// Forms.Init, the platform services that Xamarin.Forms asks for, and FormsAppCompatActivity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.App.Activity activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(Looper.MainLooper);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            PhoneScreen.Current = new PhoneScreen(Looper.MainLooper);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            PhoneScreen.Current.Load(application);
        }

        protected override void OnActivityResult(int requestCode, global::Android.App.Result resultCode, global::Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        static readonly List<Timer> timers = new List<Timer>();
        readonly Looper looper;

        public AndroidPlatformServices(Looper looper)
        {
            this.looper = looper;
        }

        public bool IsInvokeRequired => !looper.IsCurrentThread;

        /// <summary>
        /// Always Light in this stub, unlike Android, where the value follows the phone's dark
        /// theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => looper.Post(action);

        public Ticker CreateTicker() => new LooperTicker(looper);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// These are fixed sizes that ignore targetElementType and useOldSizes, whereas on Android
        /// both of these change the size returned.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Body: case NamedSize.Subtitle: return 16;
                case NamedSize.Large: case NamedSize.Header: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

        /// <summary>The phone hands the link to its browser or dialler; here it is printed.</summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine(">> open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => looper.Post(() =>
            {
                if (!callback())
                {
                    lock (timers) timers.Remove(timer);
                    timer.Dispose();
                }
            }), null, interval, interval);
            lock (timers) timers.Add(timer);
        }

        public void QuitApplication() => looper.Quit();

        /// <summary>
        /// No native view is measured here, unlike Android: every view asks for a height of 40 and
        /// the constraint's width capped at the 360-wide screen, so a 500 constraint gives 360 by
        /// 40.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, PhoneScreen.Width), 40));
    }

    /// <summary>The app's private storage: a folder under the user's local data.</summary>
    class AppStorage : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "SelnoNia");

        static string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    class LooperTicker : Ticker
    {
        readonly Looper looper;
        Timer timer;

        public LooperTicker(Looper looper)
        {
            this.looper = looper;
        }

        /// <summary>
        /// Ticks come from a 16 ms thread-pool timer posted to the looper, not from the display's
        /// frame callbacks as on Android.
        /// </summary>
        protected override void EnableTimer() => timer = new Timer(_ => looper.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }
}
