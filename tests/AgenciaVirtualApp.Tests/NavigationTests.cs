/*
 * Checks two things about a page loaded in the platform WebView. The cookies the CookieManager
 * holds for that URL reach CustomWebView.Cookies, each with its value and the URL's host as
 * domain, and the navigation shows up in the DebugLogger output.
 */
using AgenciaVirtualApp.Utils;
using Xunit;

namespace AgenciaVirtualApp.Tests;

public class NavigationTests
{
    [Fact]
    public void FinishedPageHandsItsCookiesToTheViewAndRunsNavigatedCommand()
    {
        var app = new AppHost();
        const string url = "https://portal.example/faturas";
        Android.Webkit.CookieManager.Instance.SetCookie(url, "session=abc123");
        Android.Webkit.CookieManager.Instance.SetCookie(url, "lang=pt-BR; Path=/");

        app.WebView.LoadUrl(url);

        var cookies = app.CustomWebView.Cookies;
        Assert.Equal(2, cookies.Count);
        Assert.Equal(("abc123", "portal.example"), (cookies["session"]!.Value, cookies["session"]!.Domain));
        Assert.Equal(("pt-BR", "portal.example"), (cookies["lang"]!.Value, cookies["lang"]!.Domain));
        // Initialize fills the new label with the log that already exists, so the URL appearing
        // there shows that the load was logged.
        var label = new Microsoft.Maui.Controls.Label();
        DebugLogger.Initialize(label);
        Assert.Contains(url, label.Text);
    }
}
