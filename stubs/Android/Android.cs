// Stand-in for the Android platform classes that src/ calls (Android.App, Android.Content, Android.OS,
// Android.Net, Android.Provider, Android.Widget, AndroidX.Core.Content), doing plainly what Android does
// with them on the stand-in device (Android.StandIn.Device). See shared/standin.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;

namespace _Microsoft.Android.Resource.Designer
{
    // The Android build generates the resource ids here; src/ uses none.
    public class ResourceConstant { }
}

namespace Android.OS
{
    public interface IParcelable { }

    public sealed class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { N = 24, P = 28 }

    public static class Build
    {
        public static string Manufacturer => Device.Manufacturer;
        public static string Model => Device.Model;

        public static class VERSION
        {
            public static string Release => Device.Release;
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Device.SdkInt;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, IParcelable
    {
        private readonly string _value;

        private Uri(string value) => _value = value;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file);

        public string? Scheme => _value.IndexOf(':') > 0 ? _value.Substring(0, _value.IndexOf(':')) : null;

        public string? LastPathSegment
        {
            get
            {
                var rest = _value.Split('?', '#')[0];
                var start = rest.IndexOf("://", StringComparison.Ordinal);
                if (start >= 0)
                {
                    var pathStart = rest.IndexOf('/', start + 3);
                    rest = pathStart < 0 ? "" : rest.Substring(pathStart);
                }
                return rest.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
            }
        }

        public override string ToString() => _value;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, GrantWriteUriPermission = 0x2, NewTask = 0x10000000 }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class Context : Java.Lang.Object
    {
        public const string DownloadService = "download";

        public string PackageName => Device.PackageName;

        public PackageManager PackageManager { get; } = new PackageManager();

        /// <summary>
        /// Only the download service name gives an object; this stub returns null for every other
        /// name, while Android returns the matching system service.
        /// </summary>
        public Java.Lang.Object? GetSystemService(string name) => name == DownloadService ? Device.DownloadManager : null;

        public void StartActivity(Intent intent) => Device.Start(intent, -1);
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";

        public Intent() { }

        public Intent(string? action, Android.Net.Uri? data = null)
        {
            Action = action;
            Data = data;
        }

        public string? Action { get; private set; }
        public Android.Net.Uri? Data { get; }
        public string? Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public List<string> Categories { get; } = new List<string>();
        public Dictionary<string, object?> Extras { get; } = new Dictionary<string, object?>();

        public static Intent CreateChooser(Intent target, string? title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent SetAction(string? action) { Action = action; return this; }
        public Intent SetType(string? type) { Type = type; return this; }
        public Intent PutExtra(string name, string? value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable? value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable[]? value) { Extras[name] = value; return this; }

        public override string ToString() => $"{Action} {Data}".Trim();
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { SingleTop = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000 }

    [Flags]
    public enum PackageInfoFlags { MetaData = 0x80 }

    public sealed class ResolveInfo : Java.Lang.Object { }

    public class PackageManager : Java.Lang.Object
    {
        // One ResolveInfo for each installed app that handles the intent's data scheme.
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            Device.AppsFor(intent.Data?.Scheme).Select(_ => new ResolveInfo()).ToList();
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    public class Application : Context
    {
        // The running application, set when it is created.
        public static Context Context { get; internal set; } = null!;

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle? savedInstanceState) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent? data) { }

        // How the system calls the protected callbacks, as performCreate and dispatchActivityResult do.
        public void PerformCreate(Bundle? savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformActivityResult(int requestCode, Result resultCode, Intent? data) => OnActivityResult(requestCode, resultCode, data);

        /// <summary>
        /// Only records the intent, and no result ever comes back by itself: Android later calls
        /// OnActivityResult, but here that needs PerformActivityResult.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => Device.Start(intent, requestCode);

        public Java.IO.File? GetExternalFilesDir(string? type)
        {
            // Creates the folder under the host's temp directory, not under the app's external
            // storage folder that Android returns.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), PackageName, "files", type ?? "");
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public enum DownloadVisibility { VisibleNotifyCompleted = 1 }

    [Flags]
    public enum DownloadNetwork { Mobile = 0x1, Wifi = 0x2 }

    public class DownloadManager : Java.Lang.Object
    {
        /// <summary>
        /// Nothing is downloaded. The id is the count of requests so far, for example 1, then 2,
        /// while Android fetches the file and hands out its own ids.
        /// </summary>
        public long Enqueue(Request request)
        {
            Device.Downloads.Add(request);
            Device.Log($"[Download] {request.Uri} -> {request.Destination}");
            return Device.Downloads.Count;
        }

        public class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri) => Uri = uri;

            public Android.Net.Uri Uri { get; }
            public string? MimeType { get; private set; }
            public List<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();
            public DownloadVisibility NotificationVisibility { get; private set; }
            public DownloadNetwork AllowedNetworkTypes { get; private set; }
            public bool AllowedOverMetered { get; private set; }
            public bool AllowedOverRoaming { get; private set; }
            public string? Title { get; private set; }
            public string? Description { get; private set; }
            public string? Destination { get; private set; }

            public Request SetMimeType(string? mimeType) { MimeType = mimeType; return this; }
            public Request AddRequestHeader(string header, string value) { Headers.Add(new KeyValuePair<string, string>(header, value)); return this; }
            public Request SetNotificationVisibility(DownloadVisibility visibility) { NotificationVisibility = visibility; return this; }
            public Request SetAllowedNetworkTypes(DownloadNetwork flags) { AllowedNetworkTypes = flags; return this; }
            public Request SetAllowedOverMetered(bool allow) { AllowedOverMetered = allow; return this; }
            public Request SetAllowedOverRoaming(bool allow) { AllowedOverRoaming = allow; return this; }
            public Request SetTitle(string? title) { Title = title; return this; }
            public Request SetDescription(string? description) { Description = description; return this; }
            /// <summary>
            /// Stores only the joined text, for example "Download/a.pdf". Android resolves it to a
            /// file in the shared public folder.
            /// </summary>
            public Request SetDestinationInExternalPublicDir(string dirType, string? subPath) { Destination = dirType + "/" + subPath; return this; }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text) => _text = text;

        /// <summary>
        /// The context and duration are ignored here; Android uses both to show the toast.
        /// </summary>
        public static Toast MakeText(Context? context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// Records and logs the text instead of drawing anything on screen.
        /// </summary>
        public void Show()
        {
            Device.Toasts.Add(_text);
            Device.Log($"[Toast] {_text}");
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>
        /// Builds the URI from the authority and the bare file name alone. Android's FileProvider
        /// maps the file through the provider's configured paths and throws
        /// IllegalArgumentException for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse($"content://{authority}/{System.IO.Path.GetFileName(file.ToString())}");
    }
}
