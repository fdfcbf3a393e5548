/*
 * Exercises the CustomWebView's platform behavior: link routing, bank app links, file upload,
 * downloads and the clipboard bridge. Each test starts a fresh AppHost and acts on the platform
 * WebView through FollowLink, PickFile, StartDownload or a JavaScript interface call. It then
 * reads what Device recorded: started intents with request codes, alerts, toasts and download
 * requests. Device.Install, SdkInt and PermissionAnswer set which apps exist, the Android version
 * and how permission prompts are answered.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using Microsoft.Maui.ApplicationModel;
using Xunit;
using AndroidUri = Android.Net.Uri;

namespace AgenciaVirtualApp.Tests;

public class WebViewTests
{
    /// <summary>
    /// Returns the intent of the most recent StartedIntents entry. It throws if no intent was
    /// started.
    /// </summary>
    private static Intent LastStarted() => Device.StartedIntents.Last().Intent;

    // --- Link routing ---

    [Fact]
    public void PortalLinkLoadsInTheWebView()
    {
        var app = new AppHost();

        // A link on the portal's own host stays in the WebView: Url changes and no intent is
        // started.
        app.WebView.FollowLink("https://portal.example/faturas");

        Assert.Equal("https://portal.example/faturas", app.WebView.Url);
        Assert.Empty(Device.StartedIntents);
    }

    [Fact]
    public void ExternalSiteOpensInTheBrowser()
    {
        var app = new AppHost();

        // A link to another host goes to the system as an ActionView intent with NewTask, and the
        // WebView keeps its current page.
        app.WebView.FollowLink("https://www.facebook.com/agencia");

        var intent = LastStarted();
        Assert.Equal((Intent.ActionView, "https://www.facebook.com/agencia"), (intent.Action, intent.Data?.ToString()));
        Assert.True(intent.Flags.HasFlag(ActivityFlags.NewTask));
        Assert.NotEqual("https://www.facebook.com/agencia", app.WebView.Url);
    }

    [Theory]
    [InlineData("whatsapp", "whatsapp://send?phone=5511999990000")]
    [InlineData("market", "market://details?id=com.whatsapp")]
    [InlineData(null, null)]
    public void WhatsAppLinkOpensTheAppElseTheStore(string? installedScheme, string? expected)
    {
        var app = new AppHost();
        if (installedScheme != null)
            Device.Install("com.example." + installedScheme, installedScheme);

        app.WebView.FollowLink("https://api.whatsapp.com/send?phone=5511999990000");

        Assert.Equal(expected, Device.StartedIntents.Select(s => s.Intent.Data?.ToString()).SingleOrDefault());
    }

    [Fact]
    public void ShareLinkStartsAChooserAroundTheText()
    {
        var app = new AppHost();

        app.WebView.FollowLink("share:?Ol%C3%A1%20mundo");

        var chooser = LastStarted();
        Assert.Equal(Intent.ActionChooser, chooser.Action);
        var send = Assert.IsType<Intent>(chooser.Extras[Intent.ExtraIntent]);
        Assert.Equal((Intent.ActionSend, "text/plain", "Olá mundo"), (send.Action, send.Type, send.Extras[Intent.ExtraText]));
    }

    // --- Bank apps ---

    [Theory]
    [InlineData("santanderpf", "santanderpf://pagar")]
    [InlineData("market", "market://details?id=com.santander.app")]
    [InlineData(null, "https://play.google.com/store/apps/details?id=com.santander.app")]
    public void BankLinkOpensTheBankAppElseItsStorePage(string? installedScheme, string expected)
    {
        var app = new AppHost();
        if (installedScheme != null)
            Device.Install("com.example." + installedScheme, installedScheme);

        // The text after "appbancos?" is the bank app URL. If its scheme is installed, that URL
        // opens. Otherwise the market link for the bank's package opens, and failing that the
        // store web page for the package.
        app.WebView.FollowLink("https://portal.example/appbancos?santanderpf://pagar");

        // Bank links are handled asynchronously, so the test waits for the first started intent
        // before checking it.
        AppHost.WaitFor(() => Device.StartedIntents.Count > 0);
        Assert.Equal((Intent.ActionView, expected), (LastStarted().Action, LastStarted().Data?.ToString()));
        Assert.True(LastStarted().Flags.HasFlag(ActivityFlags.NewTask));
    }

    [Theory]
    [InlineData("nubank://pagar")]
    [InlineData("banrisul://pagar?codigo=abba")]
    public void UnknownBankShowsTheNotInstalledAlert(string bankAppUrl)
    {
        var app = new AppHost();

        // A scheme with no known package, with or without a query, ends in the not-installed alert
        // and starts no intent.
        app.WebView.FollowLink("https://portal.example/appbancos?" + bankAppUrl);

        AppHost.WaitFor(() => Device.Alerts.Count > 0);
        Assert.Equal(("App não encontrado", "Favor verificar se o app do Banco está instalado"), Device.Alerts.Single());
        Assert.Empty(Device.StartedIntents);
    }

    [Fact]
    public void BankLinkWithNothingAfterTheQuestionMarkStartsNothing()
    {
        var app = new AppHost();

        app.WebView.FollowLink("https://portal.example/appbancos?");

        // There is nothing to wait on here, so a fixed 300 ms pause gives any asynchronous
        // handling time to act. The test then checks that no intent or alert appeared and that the
        // WebView did not load the link.
        Thread.Sleep(300);
        Assert.Empty(Device.StartedIntents);
        Assert.Empty(Device.Alerts);
        Assert.NotEqual("https://portal.example/appbancos?", app.WebView.Url);
    }

    // --- File upload ---

    [Fact]
    public void PickingAFileAsksForTheCameraAndOffersPickerAndCamera()
    {
        var app = new AppHost();

        // PickFile returns the callback the page receives. Camera permission is asked and granted.
        // A single chooser is started with request code 1, the same code as the activity-result
        // callback registered at startup.
        var callback = app.WebView.PickFile();

        Assert.Equal(PermissionStatus.Granted, Permissions.CheckStatusAsync<Permissions.Camera>().Result);
        var (chooser, requestCode) = Device.StartedIntents.Single();
        Assert.Equal((Intent.ActionChooser, 1), (chooser.Action, requestCode));
        var picker = Assert.IsType<Intent>(chooser.Extras[Intent.ExtraIntent]);
        Assert.Equal((Intent.ActionGetContent, "*/*"), (picker.Action, picker.Type));
        Assert.Contains(Intent.CategoryOpenable, picker.Categories);
        // The camera intent is the chooser's only initial intent. Its output is a content URI
        // under the package's fileprovider authority.
        var camera = Assert.IsType<Intent>(Assert.Single(Assert.IsType<Android.OS.IParcelable[]>(chooser.Extras[Intent.ExtraInitialIntents])));
        Assert.Equal(Android.Provider.MediaStore.ActionImageCapture, camera.Action);
        Assert.StartsWith($"content://{Device.PackageName}.fileprovider/", camera.Extras[Android.Provider.MediaStore.ExtraOutput]!.ToString());

        var picked = AndroidUri.Parse("content://media/external/file/42");
        // Delivering the result through the activity with request code 1 passes the picked URI to
        // the callback as a one-item array.
        app.Activity.PerformActivityResult(1, Result.Ok, new Intent(null, picked));

        Assert.Same(picked, Assert.Single(Assert.IsType<Android.Runtime.JavaArray>(callback.Value).Items));
    }

    [Theory]
    [InlineData(34, Result.Ok, "content://")]
    [InlineData(23, Result.Ok, "file://")]
    [InlineData(34, Result.Canceled, null)]
    public void CameraResultGivesTheCapturedImageAndCancelGivesNull(int sdk, Result result, string? expectedPrefix)
    {
        var app = new AppHost();
        // With a null result intent and Ok, the captured image is returned: a content URI on SDK
        // 34 and a file URI on SDK 23. A cancelled result gives null, but the callback is still
        // called.
        Device.SdkInt = sdk;

        var callback = app.WebView.PickFile();
        app.Activity.PerformActivityResult(1, result, null);

        Assert.True(callback.Received);
        if (expectedPrefix == null)
            Assert.Null(callback.Value);
        else
            Assert.StartsWith(expectedPrefix, Assert.Single(Assert.IsType<Android.Runtime.JavaArray>(callback.Value).Items).ToString());
    }

    // --- Downloads ---

    [Fact]
    public void DownloadEnqueuesTheFileWithCookieAndUserAgent()
    {
        var app = new AppHost();
        CookieManager.Instance.SetCookie("https://portal.example/boleto/123", "session=abc");

        // The name comes from the Content-Disposition filename and the file is saved under
        // Download/. The URL's cookie and the given user agent are sent as headers, and one toast
        // announces the download.
        app.WebView.StartDownload("https://portal.example/boleto/123", "AgenteTeste", "attachment; filename=fatura.pdf", "application/pdf", 1024);

        var request = Assert.Single(Device.Downloads);
        Assert.Equal(("fatura.pdf", "Download/fatura.pdf", "application/pdf"), (request.Title, request.Destination, request.MimeType));
        Assert.Contains(new KeyValuePair<string, string>("cookie", "session=abc"), request.Headers);
        Assert.Contains(new KeyValuePair<string, string>("User-Agent", "AgenteTeste"), request.Headers);
        Assert.Equal("Fazendo download...", Device.Toasts.Single());
    }

    [Theory]
    [InlineData("https://portal.example/boleto/123?inline=true", "application/pdf")]
    [InlineData("https://portal.example/pdfjs/web/viewer.html?file=boleto.pdf", "text/html")]
    public void InlinePdfIsNotDownloaded(string url, string mimetype)
    {
        var app = new AppHost();

        // An inline=true PDF URL and the PDF viewer page are both left to the WebView, so no
        // download is enqueued.
        app.WebView.StartDownload(url, "AgenteTeste", "", mimetype, 1024);

        Assert.Empty(Device.Downloads);
    }

    [Fact]
    public void DownloadWithoutContentDispositionTakesTheLastSegment()
    {
        var app = new AppHost();

        // With an empty Content-Disposition, the name falls back to the URL's last path segment,
        // here 123.
        app.WebView.StartDownload("https://portal.example/boleto/123", "AgenteTeste", "", "application/pdf", 1024);

        Assert.Equal("Download/123", Assert.Single(Device.Downloads).Destination);
    }

    [Fact]
    public void RefusedStoragePermissionOnSdk28StopsTheDownload()
    {
        var app = new AppHost();
        // On SDK 28 a storage permission is requested. A denied answer shows the "Permissão
        // Negada" alert and enqueues nothing.
        Device.SdkInt = 28;
        Device.PermissionAnswer = PermissionStatus.Denied;

        app.WebView.StartDownload("https://portal.example/boleto/123", "AgenteTeste", "attachment; filename=fatura.pdf", "application/pdf", 1024);

        Assert.Equal("Permissão Negada", Device.Alerts.Single().Title);
        Assert.Empty(Device.Downloads);
    }

    // --- Clipboard bridge ---

    [Theory]
    [InlineData("copyToClipboard")]
    [InlineData("CopyToClipboard")]
    public void ClipboardBridgeCopiesTheText(string method)
    {
        var app = new AppHost();

        // The NativeAndroid bridge accepts both capitalizations of the method name. Each copies
        // its argument to the clipboard and shows one toast.
        app.WebView.CallJavascriptInterface("NativeAndroid", method, "123456");

        Assert.Equal("123456", Clipboard.Default.GetTextAsync().Result);
        Assert.Equal("Copiado para a área de transferência", Device.Toasts.Single());
    }
}
