/*
 * Drives the connection screen against loopback endpoints: an HttpListener that answers every
 * request with a fixed status, or a TCP port that is closed or accepts without answering. Retry
 * sets the view model's Url, runs RetryCommand and waits for a final LastError before the panels
 * are checked. Other tests cover a network change that re-runs the check, the diagnostic page
 * shown for an unobserved task exception, the MainActivity failure message and the DebugLogger's
 * ten-entry window.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using AgenciaVirtualApp.Utils;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Xunit;

namespace AgenciaVirtualApp.Tests;

public class ScreenTests
{
    /// <summary>
    /// Port 0 makes the OS choose an unused port, which is read back from LocalEndpoint. Stopping
    /// the listener frees the port for the caller to bind.
    /// </summary>
    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // Plays the portal on 127.0.0.1, answering every request with the given status.
    private static HttpListener Portal(HttpStatusCode status, out string url)
    {
        url = $"http://127.0.0.1:{FreePort()}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // Requests are served on a background task while the listener is running. Once it is
        // stopped, GetContextAsync throws, which ends the loop through the catch.
        Task.Run(async () =>
        {
            try
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    context.Response.StatusCode = (int)status;
                    context.Response.Close();
                }
            }
            catch (Exception) { } // stopped: the task must not fault, or the diagnostic page would show it
        });
        return listener;
    }

    /// <summary>
    /// Waits up to 20 seconds, longer than the 10-second timeout reported for a silent server, for
    /// LastError to leave the reconnecting and testing messages.
    /// </summary>
    private static void Retry(AppHost app, string url)
    {
        app.ViewModel.Url = url;
        app.ViewModel.RetryCommand.Execute(null);
        AppHost.WaitFor(() => app.ViewModel.LastError is not ("Tentando reconectar..." or "Testando conexão..."), 20);
    }

    /// <summary>
    /// The first VerticalStackLayout in the visual tree is taken as the offline panel.
    /// </summary>
    private static bool OfflinePanelVisible(AppHost app) => app.Page.GetVisualTreeDescendants().OfType<VerticalStackLayout>().First().IsVisible;

    [Theory]
    [InlineData(HttpStatusCode.OK, true, "Conectado com sucesso!")]
    [InlineData(HttpStatusCode.InternalServerError, false, "Servidor retornou HTTP InternalServerError")]
    public void RetryShowsThePortalOnlyWhenItAnswersSuccess(HttpStatusCode status, bool connected, string message)
    {
        // A 200 answer connects, shows the web view and hides the offline panel. A 500 answer does
        // the reverse and puts the status name in LastError.
        var app = new AppHost();
        using var portal = Portal(status, out var url);

        Retry(app, url);

        Assert.Equal(connected, app.ViewModel.HasConnection);
        Assert.Equal(message, app.ViewModel.LastError);
        Assert.Equal(connected, app.CustomWebView.IsVisible);
        Assert.Equal(!connected, OfflinePanelVisible(app));
    }

    [Theory]
    [InlineData(false, "Erro HTTP:")]
    [InlineData(true, "Timeout: O servidor não respondeu em 10 segundos")]
    public void UnreachablePortalReportsWhy(bool listenWithoutAnswering, string expected)
    {
        var app = new AppHost();
        var port = FreePort();
        var silent = new TcpListener(IPAddress.Loopback, port);
        // If the listener is not started, the port refuses connections and LastError begins with
        // "Erro HTTP:". If it is started, the connection is accepted but never answered, so the
        // check reports its 10-second timeout.
        if (listenWithoutAnswering)
            silent.Start();

        Retry(app, $"http://127.0.0.1:{port}/");
        silent.Stop();

        Assert.False(app.ViewModel.HasConnection);
        Assert.StartsWith(expected, app.ViewModel.LastError);
    }

    [Fact]
    public void NetworkChangeRetestsThePortal()
    {
        var app = new AppHost();
        using var portal = Portal(HttpStatusCode.InternalServerError, out var url);
        Retry(app, url);

        // Changing NetworkAccess makes the view model test the portal again. The wait ends once
        // the testing message is replaced, and the same 500 result is expected.
        Device.NetworkAccess = NetworkAccess.Local;
        AppHost.WaitFor(() => app.ViewModel.LastError != "Testando conexão...", 20);

        Assert.False(app.ViewModel.HasConnection);
        Assert.Equal("Servidor retornou HTTP InternalServerError", app.ViewModel.LastError);
    }

    /// <summary>
    /// NoInlining keeps the faulted task referenced only inside this frame. After it returns,
    /// GC.Collect and WaitForPendingFinalizers can finalize the task and raise the unobserved
    /// exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void LeaveFaultedTask() => Task.FromException(new InvalidOperationException("falha de teste"));

    [Fact]
    public void UnobservedTaskExceptionShowsTheDiagnosticPageThatCopiesAndRestarts()
    {
        new AppHost();

        LeaveFaultedTask();
        GC.Collect();
        GC.WaitForPendingFinalizers();

        var page = Assert.IsType<ContentPage>(Application.Current!.MainPage);
        var report = page.GetVisualTreeDescendants().OfType<Label>().Single(l => l.Text.StartsWith("CRASH DETECTADO")).Text;
        Assert.StartsWith("CRASH DETECTADO - Unobserved Task Exception", report);
        Assert.Contains("falha de teste", report);
        // Buttons are keyed by their text. Copying must put exactly the report on the clipboard.
        // Restarting must set a new MainPage whose web view has a handler, and the final wait lets
        // its connection check finish before the next test.
        var buttons = page.GetVisualTreeDescendants().OfType<Button>().ToDictionary(b => b.Text);
        buttons["Copiar Informações"].Command.Execute(null);
        Assert.Equal(report, Clipboard.Default.GetTextAsync().Result);
        buttons["Tentar Reiniciar"].Command.Execute(null);
        var restarted = Assert.IsType<MainPage>(Application.Current.MainPage);
        Assert.NotNull(restarted.GetVisualTreeDescendants().OfType<CustomControls.CustomWebView>().Single().Handler);
        var viewModel = (MainPageViewModel)restarted.BindingContext;
        AppHost.WaitFor(() => viewModel.LastError is not ("" or "Testando conexão..."));
    }

    [Fact]
    public void MainActivityFailureNamesTheDevice()
    {
        // Only Device.Reset runs first, with no MainApplication created. The thrown message names
        // the Android version, SDK and device model, and it keeps the cause as InnerException.
        Device.Reset();

        var error = Assert.Throws<InvalidOperationException>(() => new MainActivity().PerformCreate(null));

        Assert.StartsWith("Falha ao inicializar MainActivity no Android 14 (SDK 34). Dispositivo: Google Pixel 8.", error.Message);
        Assert.NotNull(error.InnerException);
    }

    [Fact]
    public void DebugLoggerShowsTheLastTenEntries()
    {
        new AppHost();
        var label = new Label();
        DebugLogger.Initialize(label);
        Assert.False(string.IsNullOrEmpty(label.Text));

        // Twelve entries are logged but the label keeps the last ten, so the first line is entry 3
        // and the tenth is entry 12.
        for (var i = 1; i <= 12; i++)
            DebugLogger.Log($"entrada {i};");

        var lines = label.Text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(10, lines.Length);
        Assert.EndsWith("entrada 3;", lines[0].TrimEnd());
        Assert.EndsWith("entrada 12;", lines[9].TrimEnd());
    }
}
