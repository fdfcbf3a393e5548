/*
 * Builds the MAUI app with App as its root and registers three bundled fonts under short aliases.
 * It maps CustomWebView to CustomWebViewHandler so every instance of that control renders through
 * the custom handler.
 */
using Microsoft.Extensions.Logging;
using AgenciaVirtualApp.CustomControls;
using AgenciaVirtualApp.Handlers;

namespace AgenciaVirtualApp;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                fonts.AddFont("fa-solid-900.ttf", "FontAwesome");
            })
            .ConfigureMauiHandlers(handlers =>
            {
                handlers.AddHandler<CustomWebView, CustomWebViewHandler>();
            });
        return builder.Build();
    }
}
