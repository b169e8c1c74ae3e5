// Stand-in for the phone platform, which can't run here. It does the platform's part for the
// shared code: main-thread calls, real timers, named sizes, system resources, the app's properties
// kept in a file, the status bar, and the answers to alerts and action sheets. Pages are not drawn.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FollowerMonitor.Platform
{
    public static class Phone
    {
        private static readonly object subscriber = new object();
        private static bool started;
        private static readonly List<Timer> running = new List<Timer>();

        /// <summary>The folder of the app's properties; the setting FOLLOWERMONITOR_DATA names it.</summary>
        public static string PropertiesFolder { get; private set; }

        /// <summary>Each alert and action sheet shown, as "title: message" or "title: buttons".</summary>
        public static List<string> Dialogs { get; } = new List<string>();

        /// <summary>The buttons the user will choose in the next action sheets; else cancel.</summary>
        public static Queue<string> Answers { get; } = new Queue<string>();

        /// <summary>The interval of each timer started.</summary>
        public static List<TimeSpan> Timers { get; } = new List<TimeSpan>();

        public static bool StatusBarVisible { get; internal set; } = true;

        public static void Start(string propertiesFolder = null)
        {
            PropertiesFolder = propertiesFolder
                ?? Environment.GetEnvironmentVariable("FOLLOWERMONITOR_DATA")
                ?? Path.Combine(Path.GetTempPath(), "followermonitor");
            lock (Dialogs)
                Dialogs.Clear();
            Answers.Clear();
            Timers.Clear();
            // A start is a new process of the app: the timers of an earlier start end with it.
            lock (running)
            {
                running.ForEach(timer => timer.Dispose());
                running.Clear();
            }
            StatusBarVisible = true;
            if (started)
                return;
            started = true;

            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            DependencyService.Register<IStatusBar, StatusBar>();
            // Each alert is answered at once with false, its cancel result, and logged, where on a
            // phone the task waits for the user's tap.
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, alert) =>
            {
                Show($"{alert.Title}: {alert.Message}", alert.Cancel);
                alert.SetResult(false);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, sheet) =>
            {
                // An action sheet takes the next queued answer as given, or else its cancel text,
                // instead of waiting for a tap.
                var answer = Answers.Count > 0 ? Answers.Dequeue() : sheet.Cancel;
                Show($"{sheet.Title}: {string.Join(", ", sheet.Buttons)}", answer);
                sheet.SetResult(answer);
            });
        }

        /// <summary>Waits for what the app does in the background, as a user waits on the screen.</summary>
        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("The app did not get there in time");
                Thread.Sleep(20);
            }
        }

        private static void Show(string dialog, string answer)
        {
            Console.WriteLine($"[dialog] {dialog} -> {answer}");
            lock (Dialogs)
                Dialogs.Add(dialog);
        }

        private class StatusBar : IStatusBar
        {
            public void ShowStatusBar() => StatusBarVisible = true;

            public void HideStatusBar() => StatusBarVisible = false;
        }

        private class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Keeps each property with its type, so an int or a bool comes back as one.</summary>
        private class PropertiesStore : IDeserializer
        {
            private static string FilePath => Path.Combine(PropertiesFolder, "properties.json");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> properties = new ConcurrentDictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    // Each property is stored as a type name with invariant text and rebuilt with
                    // Convert.ChangeType, so only convertible values come back; on a phone,
                    // Xamarin.Forms serializes the dictionary with a DataContractSerializer
                    // instead.
                    foreach (var entry in JsonConvert.DeserializeObject<Dictionary<string, string[]>>(File.ReadAllText(FilePath)))
                        properties[entry.Key] = Convert.ChangeType(entry.Value[1], Type.GetType(entry.Value[0]), CultureInfo.InvariantCulture);
                }
                return Task.FromResult(properties);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                var entries = properties.ToDictionary(p => p.Key, p => new[] { p.Value.GetType().FullName, Convert.ToString(p.Value, CultureInfo.InvariantCulture) });
                Directory.CreateDirectory(PropertiesFolder);
                lock (subscriber)
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(entries));
                return Task.CompletedTask;
            }
        }

        private class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// The action runs at once on the calling thread rather than being posted to the UI
            /// thread, matching IsInvokeRequired being false.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();

            /// <summary>
            /// This ticker never ticks, so Xamarin.Forms animations do not advance here as they
            /// would on a phone.
            /// </summary>
            public Ticker CreateTicker() => new NoTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new UserStore();

            public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                lock (Timers)
                    Timers.Add(interval);
                Timer timer = null;
                // Callbacks run on thread-pool threads, not on the main thread as on a phone; a
                // false return still stops the timer.
                timer = new Timer(_ =>
                {
                    if (!callback())
                        timer.Dispose();
                }, null, interval, interval);
                lock (running)
                    running.Add(timer);
            }

            public void QuitApplication()
            {
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        }

        /// <summary>The app's own files (the image cache), in a folder of the temporary folder.</summary>
        private class UserStore : IIsolatedStorageFile
        {
            private static string Full(string path) => Path.Combine(Path.GetTempPath(), "followermonitor-store", path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        private class NoTicker : Ticker
        {
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }
}
