// Stand-in for the Android device: one static device with its installed apps, network, Build values
// and permission answer, recording what the app starts and shows. Reset() puts it back for tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Android.Content;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;

namespace Android.StandIn
{
    public static class Device
    {
        private static readonly Dictionary<string, string[]> Apps = new Dictionary<string, string[]>();
        private static NetworkAccess _networkAccess;

        static Device() => ResetDevice();

        public static string PackageName { get; } = "com.companyname.agenciavirtualapp";
        public static string Manufacturer { get; set; } = "";
        public static string Model { get; set; } = "";
        public static string Release { get; set; } = "";
        public static int SdkInt { get; set; }
        public static PermissionStatus PermissionAnswer { get; set; }
        internal static string? ClipboardText { get; set; }

        public static List<(Intent Intent, int RequestCode)> StartedIntents { get; } = new List<(Intent, int)>();
        public static List<string> Toasts { get; } = new List<string>();
        public static List<(string Title, string Message)> Alerts { get; } = new List<(string, string)>();
        public static List<Android.App.DownloadManager.Request> Downloads { get; } = new List<Android.App.DownloadManager.Request>();
        public static Android.App.DownloadManager DownloadManager { get; } = new Android.App.DownloadManager();
        internal static Dictionary<Type, PermissionStatus> Permissions { get; } = new Dictionary<Type, PermissionStatus>();
        internal static event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

        public static NetworkAccess NetworkAccess
        {
            get => _networkAccess;
            set
            {
                _networkAccess = value;
                Log($"[Network] {value}");
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value, ConnectionProfiles));
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            _networkAccess == NetworkAccess.None ? Array.Empty<ConnectionProfile>() : new[] { ConnectionProfile.WiFi };

        // Puts the device back as new, with no application running.
        public static void Reset()
        {
            ResetDevice();
            Microsoft.Maui.MauiApplication.Current = null;
            Platform.CurrentActivity = null;
        }

        private static void ResetDevice()
        {
            Apps.Clear();
            Install("com.android.chrome", "http", "https");
            StartedIntents.Clear();
            Toasts.Clear();
            Alerts.Clear();
            Downloads.Clear();
            Permissions.Clear();
            PermissionAnswer = PermissionStatus.Granted;
            ClipboardText = null;
            ConnectivityChanged = null;
            _networkAccess = NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;
            (Manufacturer, Model, Release, SdkInt) = ("Google", "Pixel 8", "14", 34);
            Android.Webkit.CookieManager.Reset();
        }

        public static void Install(string packageName, params string[] schemes) => Apps[packageName] = schemes;

        internal static IEnumerable<string> AppsFor(string? scheme) =>
            Apps.Where(app => scheme != null && app.Value.Contains(scheme.ToLowerInvariant())).Select(app => app.Key);

        // Resolves the intent as Android does: a chooser always; ACTION_VIEW when an installed app handles the data's scheme.
        internal static void Start(Intent intent, int requestCode)
        {
            // Only chooser and ACTION_VIEW intents resolve here, so any other action, such as SEND
            // or GET_CONTENT, throws ActivityNotFoundException, whereas Android starts whichever
            // installed app declares a matching intent filter.
            var resolves = intent.Action == Intent.ActionChooser
                || (intent.Action == Intent.ActionView && AppsFor(intent.Data?.Scheme).Any());
            if (!resolves)
                throw new ActivityNotFoundException($"No Activity found to handle Intent {{ act={intent.Action} dat={intent.Data} }}");
            StartedIntents.Add((intent, requestCode));
            Log($"[Activity] StartActivity {intent}");
        }

        internal static void Log(string line) => Console.WriteLine(line);
    }
}
