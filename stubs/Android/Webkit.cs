// Stand-in for Android.Webkit: a WebView that keeps its settings, clients and interfaces and loads
// nothing from the network, plus the plain calls for what a page and its user do. See shared/standin.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.StandIn;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object? value);
    }

    public interface IDownloadListener
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public abstract class FileChooserParams : Java.Lang.Object { }
    }

    public class WebSettings : Java.Lang.Object
    {
        private bool _supportMultipleWindows;

        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public string? UserAgentString { get; set; } =
            $"Mozilla/5.0 (Linux; Android {Device.Release}; {Device.Model}; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/120.0.0.0 Mobile Safari/537.36";

        public void SetSupportMultipleWindows(bool support) => _supportMultipleWindows = support;

        public bool SupportMultipleWindows() => _supportMultipleWindows;
    }

    public class WebView : Java.Lang.Object
    {
        private WebViewClient? _client;
        private WebChromeClient? _chromeClient;
        private readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();

        public WebView(Context context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string? Url { get; private set; }
        public IDownloadListener? DownloadListener { get; private set; }
        public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => _interfaces;

        public void SetWebViewClient(WebViewClient? client) => _client = client;
        public void SetWebChromeClient(WebChromeClient? client) => _chromeClient = client;
        public void SetDownloadListener(IDownloadListener? listener) => DownloadListener = listener;
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => _interfaces[name] = obj;
        public void RemoveJavascriptInterface(string name) => _interfaces.Remove(name);
        public void StopLoading() { }
        public void Destroy() { }

        // Loads nothing from the network: the page is taken as loaded at once.
        public void LoadUrl(string url)
        {
            Url = url;
            Device.Log($"[WebView] LoadUrl {url}");
            // OnPageFinished runs synchronously inside LoadUrl here, whereas Android calls it
            // later on the UI thread once the page has loaded.
            _client?.OnPageFinished(this, url);
        }

        // The user follows a link: the client may take it over, else the WebView loads it.
        public void FollowLink(string url)
        {
            if (_client?.ShouldOverrideUrlLoading(this, new ResourceRequest(Android.Net.Uri.Parse(url))) != true)
                LoadUrl(url);
        }

        // The user taps an <input type="file">; the returned callback keeps what the app answers.
        public ValueCallback PickFile()
        {
            var callback = new ValueCallback();
            _chromeClient?.OnShowFileChooser(this, callback, new ChooserParams());
            return callback;
        }

        public void StartDownload(string url, string userAgent, string contentDisposition, string mimetype, long contentLength) =>
            DownloadListener?.OnDownloadStart(url, userAgent, contentDisposition, mimetype, contentLength);

        // Page script calls window.<name>.<method>(args): only methods marked [JavascriptInterface] are reachable.
        public object? CallJavascriptInterface(string name, string method, params object?[] args)
        {
            var target = _interfaces[name];
            var found = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Single(m => m.Name == method && m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null);
            return found.Invoke(target, args);
        }

        private sealed class ResourceRequest : Java.Lang.Object, IWebResourceRequest
        {
            public ResourceRequest(Android.Net.Uri url) => Url = url;
            public Android.Net.Uri Url { get; }
        }

        private sealed class ChooserParams : WebChromeClient.FileChooserParams { }
    }

    public sealed class ValueCallback : Java.Lang.Object, IValueCallback
    {
        public bool Received { get; private set; }
        public Java.Lang.Object? Value { get; private set; }

        public void OnReceiveValue(Java.Lang.Object? value)
        {
            Received = true;
            Value = value;
        }
    }

    public sealed class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, List<KeyValuePair<string, string>>> _byHost = new Dictionary<string, List<KeyValuePair<string, string>>>();

        public static CookieManager Instance { get; private set; } = new CookieManager();

        internal static void Reset() => Instance = new CookieManager();

        public void SetCookie(string url, string value)
        {
            // Only the first name=value pair is kept. Attributes such as Path, Domain, Expires or
            // Max-Age are dropped, which Android's CookieManager honours.
            var pair = value.Split(';')[0].Split('=', 2);
            var host = new System.Uri(url).Host;
            if (!_byHost.TryGetValue(host, out var cookies))
                _byHost[host] = cookies = new List<KeyValuePair<string, string>>();
            cookies.RemoveAll(c => c.Key == pair[0].Trim());
            cookies.Add(new KeyValuePair<string, string>(pair[0].Trim(), pair.Length > 1 ? pair[1].Trim() : ""));
        }

        /// <summary>
        /// Matches the exact host only, unlike Android, which also returns cookies set for a parent
        /// domain and filters them by path.
        /// </summary>
        public string? GetCookie(string url) =>
            _byHost.TryGetValue(new System.Uri(url).Host, out var cookies) && cookies.Count > 0
                ? string.Join("; ", cookies.Select(c => $"{c.Key}={c.Value}"))
                : null;
    }

    public static class URLUtil
    {
        /// <summary>
        /// Uses only the last path segment, ignoring Content-Disposition and the MIME type. Android
        /// takes the file name from the header first and can add an extension from the type.
        /// </summary>
        public static string GuessFileName(string url, string? contentDisposition, string? mimeType) =>
            Android.Net.Uri.Parse(url).LastPathSegment ?? "downloadfile";
    }
}
