/*
 * Builds a running app for each test. It resets the shared Device, runs the application's OnCreate
 * and the activity's PerformCreate, and takes the MainPage and its view model. It then waits until
 * the first connection check has finished, so every test starts from a settled page.
 */
global using Device = Android.StandIn.Device;
using AgenciaVirtualApp.CustomControls;
using AgenciaVirtualApp.Handlers;
using Android.Runtime;
using Xunit;

// The device and MAUI's Application.Current are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AgenciaVirtualApp.Tests;

// Starts the app on a fresh stand-in device exactly as stubs/Launcher does.
public sealed class AppHost
{
    public MainActivity Activity { get; } = new();
    public MainPage Page { get; }
    public MainPageViewModel ViewModel { get; }

    public AppHost()
    {
        Device.Reset();
        new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
        Activity.PerformCreate(null);
        Page = (MainPage)Microsoft.Maui.Controls.Application.Current!.MainPage!;
        ViewModel = (MainPageViewModel)Page.BindingContext;
        // An empty or "Testando conexão..." LastError means the startup check is still running. If
        // the check takes longer than 15 seconds, WaitFor throws TimeoutException here.
        WaitFor(() => ViewModel.LastError is not ("" or "Testando conexão..."));
    }

    public CustomWebView CustomWebView => Page.GetVisualTreeDescendants().OfType<CustomWebView>().Single();

    public CustomWebViewHandler Handler => (CustomWebViewHandler)CustomWebView.Handler!;

    public Android.Webkit.WebView WebView => Handler.PlatformView;

    /// <summary>
    /// Polls the condition every 20 ms. The condition is checked before the deadline on each pass,
    /// so a condition that becomes true just before the deadline still passes.
    /// </summary>
    public static void WaitFor(Func<bool> condition, int seconds = 15)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException("The condition was not met in time.");
            Thread.Sleep(20);
        }
    }
}
