using System.Net;
using System.Threading.Tasks;
using System.Web;
using Android.App;
using Android.Content; // Required for ShouldOverrideUrlLoading and OnActivityResult (Intent)
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Webkit;
using Android.Widget; // Added for Toast
using AndroidX.Core.Content;
using AgenciaVirtualApp.CustomControls; // You'll need this for your CustomWebView
using Java.Interop; // Required for [Export]
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using AgenciaVirtualApp.Services;

namespace AgenciaVirtualApp.Handlers
{
    /// <summary>
    /// Android handler for CustomWebView. It owns the platform WebView together with its client,
    /// chrome client, download listener and script bridge, and detaches all of them on disconnect.
    /// </summary>
    public class CustomWebViewHandler : ViewHandler<CustomWebView, Android.Webkit.WebView>
    {
        private CookieWebViewClient _webViewClient;
        private FileChooserWebChromeClient _webChromeClient;
        /// <summary>
        /// Created once per platform view. The web view client builds a fresh launcher if this is
        /// still null.
        /// </summary>
        private BankAppLauncher _bankAppLauncher;
         // Request code for file chooser intent
        private const int FileChooserRequestCode = 1;

        // Internal fields to store the callback and URI, accessible by the OnActivityResult logic
        internal IValueCallback UploadMessage;
        /// <summary>
        /// Camera output target kept until the chooser returns, because a camera result usually
        /// carries no data URI.
        /// </summary>
        internal Android.Net.Uri CapturedImageURI;

        /// <summary>
        /// Uses the static mappers below, so changes to Uri reach MapUri.
        /// </summary>
        public CustomWebViewHandler() : base(PropertyMapper, CommandMapper)
        {
        }

        protected override Android.Webkit.WebView CreatePlatformView()
        {
            var webView = new Android.Webkit.WebView(Context);
            
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.DomStorageEnabled = true; // Enable DOM Storage for modern web apps
            webView.Settings.AllowFileAccess = true;
            webView.Settings.AllowContentAccess = true;
            webView.Settings.AllowUniversalAccessFromFileURLs = false; // Pages loaded from file URLs stay within their own origin
            webView.Settings.AllowFileAccessFromFileURLs = false;
            webView.Settings.MediaPlaybackRequiresUserGesture = false; // Allow autoplay if needed
            webView.Settings.LoadWithOverviewMode = true;
            webView.Settings.UseWideViewPort = true;
            // ConnectHandler turns multiple-window support off again after creation, so this value
            // does not last once the view is connected.
            webView.Settings.SetSupportMultipleWindows(true);
            webView.Settings.JavaScriptCanOpenWindowsAutomatically = true; // Important for handling popups

            // Optional: Customize User-Agent if the website needs it
            webView.Settings.UserAgentString = webView.Settings.UserAgentString?.Trim() + " GARLALINDevice/AppMobile-Android";

            // Create and set the custom WebViewClient
            _webViewClient = new CookieWebViewClient(this);
            // The client keeps a back-reference to this handler, which DisconnectHandler clears.
            webView.SetWebViewClient(_webViewClient);

            // Create and set the custom WebChromeClient for file chooser support
            _webChromeClient = new FileChooserWebChromeClient(this);
            webView.SetWebChromeClient(_webChromeClient);

            _bankAppLauncher = new BankAppLauncher(Context);

            var jsHandler = new CopyClipboard(Context); // Pass Context
            // Page script sees this as the global NativeAndroid. DisconnectHandler removes it by
            // the same name, so the two strings must match.
            webView.AddJavascriptInterface(jsHandler, "NativeAndroid");

            // Set the custom Download Listener
            webView.SetDownloadListener(new CustomDownloadListener(this));

            return webView;
        }

        protected override void ConnectHandler(Android.Webkit.WebView platformView)
        {
            // Called when the handler is attached to a new view
            
            platformView.Settings.SetSupportMultipleWindows(false);
            platformView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            platformView.Settings.JavaScriptEnabled = true;
            base.ConnectHandler(platformView);

            // Setup the OnActivityResult listener for file chooser
            SetupFileChooserCallback();
        }

        protected override void DisconnectHandler(Android.Webkit.WebView platformView)
        {
            // Called when the handler is detached from a view
            // Crucial cleanup to prevent memory leaks
            platformView.SetDownloadListener(null); // Clear listener
            platformView.RemoveJavascriptInterface("NativeAndroid");

            if (_webViewClient != null)
            {
                platformView.SetWebViewClient(null);
                // With the back-reference cleared, late callbacks see a null Handler and return
                // early instead of reaching a detached handler.
                _webViewClient.Handler = null;
                _webViewClient = null;
            }

            if (_webChromeClient != null)
            {
                platformView.SetWebChromeClient(null);
                _webChromeClient.Handler = null;
                _webChromeClient = null;
            }
            // Clean up the file chooser callback if still active
            ClearFileChooserCallback();

            platformView.StopLoading();
            // Destroy comes after detaching the listeners and clients, because the WebView cannot
            // be used once it is destroyed.
            platformView.Destroy();

            base.DisconnectHandler(platformView);
        }

        public static void MapUri(CustomWebViewHandler handler, CustomWebView webView) 
        {
            // A null or empty Uri leaves the current page loaded.
            if (handler.PlatformView != null && !string.IsNullOrEmpty(webView.Uri))
            {
                handler.PlatformView.LoadUrl(webView.Uri);
            }
        }

        /// <summary>
        /// Keyed by the property name, so setting CustomWebView.Uri calls MapUri.
        /// </summary>
        public static PropertyMapper<CustomWebView , CustomWebViewHandler> PropertyMapper = new(ViewMapper)
        {
            ["Uri"] = MapUri,
        };
        public static CommandMapper<CustomWebView , CustomWebViewHandler> CommandMapper = new(ViewCommandMapper);

        // --- File Chooser (Input type="file") ---
        private void SetupFileChooserCallback()
        {
            // Registers only when the current activity is MainActivity. Under any other activity,
            // chooser results never reach this handler.
            if (Platform.CurrentActivity is MainActivity activity)
            {
                // Ensure callbacks dictionary is initialized in MainActivity
                 if (activity.OnActivityResultCallback == null)
                 {
                    activity.OnActivityResultCallback = new Dictionary<int, Action<int, Android.App.Result, Android.Content.Intent>>();
                 }
                // Register the callback handler in MainActivity
                activity.OnActivityResultCallback[FileChooserRequestCode] = OnActivityResult;
            }
        }

        private void ClearFileChooserCallback()
        {
             if (Platform.CurrentActivity is MainActivity activity && activity.OnActivityResultCallback != null)
             {
                 activity.OnActivityResultCallback.Remove(FileChooserRequestCode); // Unregister callback
             }
             // Clear the stored callback and URI
             UploadMessage = null;
             CapturedImageURI = null;
        }

        // Internal method called from WebChromeClient
        internal async void OpenFileChooser(IValueCallback uploadMsg)
        {
            if (Platform.CurrentActivity == null) return;

             // Stored before any await so that both the result path and the error path can answer
             // it.
             this.UploadMessage = uploadMsg; // Store the callback

            // Check camera permission before proceeding
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (cameraStatus != PermissionStatus.Granted)
            {
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            }

            try
            {
                // Create image storage directory
                Java.IO.File imageStorageDir = Platform.CurrentActivity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                 // GetExternalFilesDir can return null, for example when shared storage is
                 // unavailable. Mkdirs is skipped in that case.
                 if (imageStorageDir != null && !imageStorageDir.Exists())
                 {
                    imageStorageDir.Mkdirs();
                 }

                // Create a file for the captured image
                Java.IO.File imageFile = new Java.IO.File(imageStorageDir + Java.IO.File.Separator + "IMG_" + DateTime.Now.Ticks + ".jpg");

                // Get content URI using FileProvider for Android 7.0+ (requires setup in AndroidManifest.xml)
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    // The authority must match a FileProvider declared in the manifest as the
                    // package name plus .fileprovider. Otherwise GetUriForFile throws and the
                    // catch cancels the upload.
                    string authority = Platform.CurrentActivity.PackageName + ".fileprovider"; // Standard FileProvider authority format
                    CapturedImageURI = FileProvider.GetUriForFile(Platform.CurrentActivity, authority, imageFile);
                }
                else
                {
                    // Use standard file URI for older Android versions
                    CapturedImageURI = Android.Net.Uri.FromFile(imageFile);
                }

                // Intent for capturing an image
                Intent captureIntent = new Intent(MediaStore.ActionImageCapture);
                // The camera app writes the full image to this URI, and its result intent then
                // usually has no data.
                captureIntent.PutExtra(MediaStore.ExtraOutput, CapturedImageURI);
                // These grants let the camera app write to the FileProvider URI.
                captureIntent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission); // Grant permissions

                // Create the file chooser intent
                Intent fileSelectIntent = new Intent(Intent.ActionGetContent);
                fileSelectIntent.AddCategory(Intent.CategoryOpenable);
                fileSelectIntent.SetType("*/*"); // Accept all file types, or specify like "image/*"
                fileSelectIntent.AddFlags(ActivityFlags.GrantReadUriPermission); // Grant read permission

                // Create a chooser dialog including the camera intent
                Intent chooserIntent = Intent.CreateChooser(fileSelectIntent, "Selecione uma opção");
                // Add camera option as an initial intent in the chooser
                chooserIntent.PutExtra(Intent.ExtraInitialIntents, [captureIntent]);

                // Launch the chooser
                Platform.CurrentActivity.StartActivityForResult(chooserIntent, FileChooserRequestCode);
            }
            catch (Exception ex)
            {
                // Handle exceptions during file/intent setup
                 // Ensure callback is cancelled on error
                UploadMessage?.OnReceiveValue(null);
                // The WebView expects each callback to be answered exactly once. Null signals
                // cancellation and lets the page open a chooser again.
                UploadMessage = null; // Clear callback after error
            }
        }

        // Method to handle the result from MainActivity
        private void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent intent)
        {
             // Ignores results for other request codes, and results that arrive after the callback
             // was cleared.
             if (requestCode == FileChooserRequestCode && UploadMessage != null)
            {
                Android.Net.Uri resultUri = null;
                 // A picked file arrives in intent.Data. The camera returns no data, so the
                 // capture URI prepared earlier is used instead.
                 if (resultCode == Android.App.Result.Ok) // Use the correct Result type
                {
                     // Check if the data is from the camera intent or file picker
                    if (intent != null && intent.Data != null)
                    {
                         // Result from file picker (gallery or file manager)
                        resultUri = intent.Data;
                    }
                     else if (CapturedImageURI != null)
                    {
                        // Result might be from the camera (intent.Data could be null)
                        resultUri = CapturedImageURI; // Use the pre-saved URI
                    }
                }

                 // Send the result back to the WebView
                if (resultUri != null)
                {
                    // Always a single URI, even when the page input accepts several files.
                    UploadMessage.OnReceiveValue(new Android.Net.Uri[] { resultUri });
                }
                else
                {
                    // Cancelled or error - send null back
                    UploadMessage.OnReceiveValue(null);
                }

                // Reset for next use
                UploadMessage = null;
                // Both are reset so the next chooser cannot reuse a stale capture URI.
                CapturedImageURI = null;
            }
        }

        // --- Nested Classes for WebViewClients ---
        protected class CookieWebViewClient : WebViewClient
        {
            public CustomWebViewHandler Handler { get; set; }

            public CookieWebViewClient(CustomWebViewHandler handler)
            {
                Handler = handler;
            }

            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
            {
                // Returning false lets the WebView load the URL itself.
                if (view == null || request?.Url == null || Handler?.Context == null)
                return false;

                var url = request.Url.ToString();
                
                // if the URL is a bank app link, launch the bank app instead of loading it in the WebView.
                if (url.Contains("appbancos"))
                {
                    var bankLauncher = Handler._bankAppLauncher ?? new BankAppLauncher(Handler.Context);
                    // The launch runs off the UI thread and is not awaited. True is returned at
                    // once, so the WebView never loads this link.
                    Task.Run(async () => await bankLauncher.TryLaunchBankApp(url));
                    return true;
                }
                else if (url.Contains("edpbr.com") || url.Contains("garlalin.com") || url.Contains("facebook.com") || url.Contains("twitter.com") || url.Contains("linkedin.com") || url.Contains("play.google") || url.Contains("itunes.apple") || url.Contains("flexpag.com"))
                {
                    // Contains matches the text anywhere in the URL, including query strings.
                    // Matching URLs open in an external app or browser instead of the WebView.
                    var i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                    // NewTask is required because the application context, not an activity, starts
                    // the intent.
                    i.AddFlags(ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(i);
                }
                else if (url.Contains("api.whatsapp")) 
                {
                    try {
                        // Rewrites the web link to the app scheme. If no app handles it, the store
                        // page is tried next, and a failure there is ignored.
                        string urlWhatsapp = url.Replace("https://api.whatsapp.com/", "whatsapp://");
                        var i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(urlWhatsapp));
                        i.AddFlags(ActivityFlags.NewTask);
                        Android.App.Application.Context.StartActivity(i);
                    } catch(Android.Content.ActivityNotFoundException ex) {
                        try { 
                            var i = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.whatsapp"));
                            i.AddFlags(ActivityFlags.NewTask);
                            Android.App.Application.Context.StartActivity(i);
                        } catch (Android.Content.ActivityNotFoundException ex1) {}
                    } catch (Exception ex) { }
                }
                else if (url.StartsWith("share:")) 
                {
                    // Everything after share:? is URL-decoded and handed to the system share sheet
                    // as plain text.
                    var whatsappText = HttpUtility.UrlDecode(url.Replace("share:?", ""));

                    var sendIntent = new Intent();
                    sendIntent.SetAction(Intent.ActionSend);
                    sendIntent.PutExtra(Android.Content.Intent.ExtraText, whatsappText);
                    sendIntent.SetType("text/plain");
                    sendIntent.AddFlags(ActivityFlags.NewTask);

                    // Chooser for sharing
                    var shareIntent = Intent.CreateChooser(sendIntent, "Selecione uma opção");
                    if (shareIntent != null) {
                        shareIntent.AddFlags(ActivityFlags.NewTask);
                    }
                    Android.App.Application.Context.StartActivity(shareIntent);
                }
                else
                {
                    return false;
                }
                
                // Every branch except the last else reaches this line, so these URLs never load in
                // the WebView.
                return true; // Explicitly handled
                
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);
                 // Returns early once the handler has been disconnected.
                 if (Handler?.VirtualView == null || url == null) return;

                // Basic cookie parsing (ensure correct delimiter parsing)
                var cookieCollection = ParseCookieStringAndroid(Android.Webkit.CookieManager.Instance.GetCookie(url), url);

                 // Cleared and then refilled so that Cookies holds only the cookies for the URL
                 // that just finished.
                 Handler.VirtualView.Cookies?.Clear();
                 Handler.VirtualView.Cookies?.Add(cookieCollection);

                var navigatedArgs = new CookieNavigatedEventArgs
                {
                    Url = url,
                    Cookies = cookieCollection,
                    NavigationMode = CookieNavigationMode.New,
                };
                // Always reported as New. Back, forward and reload are not told apart here.
                Handler.VirtualView.OnNavigated(navigatedArgs);
            }
            private static CookieCollection ParseCookieStringAndroid(string cookieHeader, string url)
            {
                var collection = new CookieCollection();
                if (!string.IsNullOrEmpty(cookieHeader))
                {
                    // CookieManager returns name=value pairs joined by semicolons. For example,
                    // "a=1; b=x=y" gives a=1 and b=x=y, because only the first = splits each pair.
                    var cookies = cookieHeader.Split(';'); // Android usually uses ";" then space
                    var baseUri = new Uri(url);
                    foreach (var cookieString in cookies)
                    {
                        var parts = cookieString.Split(new[] { '=' }, 2);
                        if (parts.Length == 2)
                        {
                            try
                            {
                            var cookieName = parts[0].Trim();
                            var cookieValue = parts[1].Trim();
                            // The string carries no attributes, so path and domain are fixed to /
                            // and the page host. Invalid names throw CookieException and are
                            // skipped.
                            var netCookie = new Cookie(cookieName, cookieValue, "/", baseUri.Host); // Assuming path=/
                            collection.Add(netCookie);
                            }
                            catch (CookieException)
                            {
                            }
                        }
                    }
                }
                return collection;
            }
        }

         // Nested class for WebChromeClient to handle JS dialogs and other UI
        protected class FileChooserWebChromeClient : WebChromeClient
        {
            public CustomWebViewHandler Handler { get; set; }

             public FileChooserWebChromeClient(CustomWebViewHandler handler)
            {
                Handler = handler;
            }

             // This method handles input type="file"
            public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
            {
                // Returning false tells the WebView that no chooser is shown, so it drops the
                // request.
                if (Handler == null || filePathCallback == null) return false;

                 Handler.OpenFileChooser(filePathCallback);
                 // Returning true commits to answering filePathCallback later, which
                 // OpenFileChooser or OnActivityResult does.
                 return true; // Indicate that we are handling it
            }
         }

        protected class CustomDownloadListener : Java.Lang.Object, Android.Webkit.IDownloadListener
        {
            public CustomWebViewHandler Handler { get; set; }

            public CustomDownloadListener(CustomWebViewHandler handler)
            {
                Handler = handler;
            }

            /// <summary>
            /// This is async void, so an exception thrown outside the try is never seen by the
            /// caller.
            /// </summary>
            public async void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
            {
                if (Handler?.Context == null || url == null) return;

                // --- Filter: Skip downloads that are meant for inline viewing ---
                if (url.Contains("inline=true"))
                {
                    // PDFs with inline=true are left for viewing in the page. Other types with
                    // inline=true still download.
                    if (mimetype != null && mimetype.ToLowerInvariant().Contains("pdf"))
                    {
                        // Don't treat as download if inline=true is there and it's a PDF request
                        return;
                    }
                }
                // Requests coming from a PDF.js viewer are skipped as well.
                if (url.Contains("mozilla.github.io/pdf.js") || url.Contains("pdfjs"))
                {
                    return;
                }

                // --- Permission Handling ---
                // Note: WRITE_EXTERNAL_STORAGE needed only for API < 29. Granted automatically at install/runtime for app-specific dirs.
                // For DownloadManager, the system handles storage permissions at API >= 29 if saving to public dirs.
                // Check and request permission only if needed for older versions.

                if (Build.VERSION.SdkInt <= BuildVersionCodes.P)
                {
                    // Storage permission is only requested up to Android 9. Newer versions save to
                    // the public Downloads folder through DownloadManager without it.
                    var permissionStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                    if (permissionStatus != PermissionStatus.Granted)
                    {
                        permissionStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
                        if (permissionStatus != PermissionStatus.Granted)
                        {
                            // Permission denied, inform user
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                if (Microsoft.Maui.Controls.Application.Current?.MainPage != null)
                                {
                                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Permissão Negada", "Permissão de escrita é necessária para baixar arquivos.", "OK");
                                }
                            });
                            return; // Stop download process if permission denied
                        }
                    }
                }

                // Permission is granted (or not needed for this API level) - proceed with DownloadManager
                try
                {
                    var request = new Android.App.DownloadManager.Request(Android.Net.Uri.Parse(url));

                    // Tentar obter o MIME type mais apropriado
                    string mimeToUse = mimetype ?? "application/pdf";

                    // Definir o MIME type explicitamente na requisição
                    request.SetMimeType(mimeToUse);

                    // Copiar cookies para garantir autenticação
                    string cookies = Android.Webkit.CookieManager.Instance.GetCookie(url);
                    // DownloadManager fetches outside the WebView, so the session cookies and user
                    // agent are copied to keep authenticated links working.
                    if (!string.IsNullOrEmpty(cookies))
                    {
                        request.AddRequestHeader("cookie", cookies);
                    }
                    if (!string.IsNullOrEmpty(userAgent))
                    {
                        request.AddRequestHeader("User-Agent", userAgent);
                    }

                    // Configurar o download
                    request.SetNotificationVisibility(Android.App.DownloadVisibility.VisibleNotifyCompleted);
                    request.SetAllowedNetworkTypes(Android.App.DownloadNetwork.Wifi | Android.App.DownloadNetwork.Mobile);
                    request.SetAllowedOverMetered(true);
                    request.SetAllowedOverRoaming(true);

                    // Definir nome e destino do arquivo
                    string fileName;
                    // Name order is the Content-Disposition filename, then GuessFileName, then the
                    // last path segment. Without a header, the path segment is tried first; for
                    // example, /docs/report.pdf gives report.pdf.
                    if (!string.IsNullOrEmpty(contentDisposition))
                    {
                        try
                        {
                            // ContentDisposition throws on headers it cannot parse, and the catch
                            // then retries without it.
                            fileName = new System.Net.Mime.ContentDisposition(contentDisposition).FileName ?? Android.Webkit.URLUtil.GuessFileName(url, contentDisposition, mimetype) ?? Android.Net.Uri.Parse(url).LastPathSegment ?? "downloadfile";
                        }
                        catch (Exception)
                        {
                            fileName = Android.Webkit.URLUtil.GuessFileName(url, contentDisposition, mimetype) ?? Android.Net.Uri.Parse(url).LastPathSegment ?? "downloadfile";
                        }
                    }
                    else
                    {
                        fileName = Android.Net.Uri.Parse(url).LastPathSegment ?? Android.Webkit.URLUtil.GuessFileName(url, contentDisposition, mimetype) ?? "downloadfile";
                    }

                    request.SetTitle(fileName);
                    request.SetDescription("Baixando arquivo...");

                    // Definir destino nos Downloads públicos
                    request.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, fileName);

                    // Obter o serviço de download
                    var downloadManager = Android.App.Application.Context.GetSystemService(Context.DownloadService) as Android.App.DownloadManager;

                    // Iniciar o download
                    downloadManager?.Enqueue(request);
                    Toast.MakeText(Android.App.Application.Context, "Fazendo download...", ToastLength.Long)?.Show();
                }
                catch (Exception ex)
                {
                    // Show error
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        if (Microsoft.Maui.Controls.Application.Current?.MainPage != null)
                        {
                            await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Erro Download", "Não foi possível iniciar o download: " + ex.Message, "OK");
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Bridge object exposed to page script. Both method casings route to the same copy.
        /// </summary>
        public class CopyClipboard : Java.Lang.Object
        {
            private Context context;

            public CopyClipboard(Context context)
            {
                this.context = context;
            }

            [Export] // Exporta para o uso no js
            [JavascriptInterface] // Exporta para o uso no js
            public void CopyToClipboard(string text)
            {
                CopyToClipboardInternal(text);
            }

            /// <summary>
            /// Lower-camel alias for scripts that call copyToClipboard.
            /// </summary>
            [Export] // Exporta para o uso no js
            [JavascriptInterface] // Exporta para o uso no js
            public void copyToClipboard(string text)
            {
                CopyToClipboardInternal(text);
            }

            private void CopyToClipboardInternal(string text)
            {
                try
                {
                    // Script interface calls arrive on a background thread, so the clipboard and
                    // toast work is posted to the main thread. Failures are swallowed.
                    MainThread.BeginInvokeOnMainThread(async () => 
                    {
                        try
                        {
                            await Clipboard.Default.SetTextAsync(text);
                            if (context != null) // Use Android.Widget.Toast
                            {
                                Toast.MakeText(context, "Copiado para a área de transferência", ToastLength.Short)?.Show();
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    });
                }
                catch (Exception ex)
                {
                }
            }
        }
    }
}
