// Stand-in for the Android system's part of starting the app: it creates the application and the
// launcher activity, then reports which panel the page shows once the connection check has ended.
using AgenciaVirtualApp;
using AgenciaVirtualApp.CustomControls;
using Android.Runtime;

new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
new MainActivity().PerformCreate(null);

var page = (MainPage)Microsoft.Maui.Controls.Application.Current!.MainPage!;
var viewModel = (MainPageViewModel)page.BindingContext;
var deadline = DateTime.UtcNow.AddSeconds(15);
while (viewModel.LastError is "" or "Testando conexão..." && DateTime.UtcNow < deadline)
    Thread.Sleep(100);

var webView = page.GetVisualTreeDescendants().OfType<CustomWebView>().Single();
Console.WriteLine(webView.IsVisible ? "Panel: portal (CustomWebView)" : "Panel: offline (Verifique a sua conexão com a internet...)");
Console.WriteLine($"HasConnection: {viewModel.HasConnection}");
Console.WriteLine($"LastError: {viewModel.LastError}");
