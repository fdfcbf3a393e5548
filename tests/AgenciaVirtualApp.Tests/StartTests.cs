/*
 * Checks the state right after startup. The page must be bound to MainPageViewModel with a
 * CustomWebViewHandler on its web view. The platform WebView must have JavaScript and DOM storage
 * on, the user-agent suffix, the NativeAndroid bridge, a download listener and the view model's
 * Url loaded. The activity must hold a result callback for request code 1.
 */
using AgenciaVirtualApp.Handlers;
using Xunit;

namespace AgenciaVirtualApp.Tests;

public class StartTests
{
    [Fact]
    public void StartShowsThePortalInTheConfiguredWebView()
    {
        var app = new AppHost();

        Assert.IsType<MainPageViewModel>(app.Page.BindingContext);
        Assert.IsType<CustomWebViewHandler>(app.CustomWebView.Handler);
        var webView = app.WebView;
        Assert.True(webView.Settings.JavaScriptEnabled);
        Assert.True(webView.Settings.DomStorageEnabled);
        Assert.EndsWith(" GARLALINDevice/AppMobile-Android", webView.Settings.UserAgentString);
        Assert.Contains("NativeAndroid", webView.JavascriptInterfaces.Keys);
        Assert.NotNull(webView.DownloadListener);
        Assert.Equal(app.ViewModel.Url, webView.Url);
        Assert.Contains(1, app.Activity.OnActivityResultCallback!.Keys);
    }
}
