/*
 * Android entry point for the MAUI app: the runtime builds this application object, which gets its
 * app definition from MauiProgram.CreateMauiApp.
 */
using System;
using Android.App;
using Android.Runtime;

namespace AgenciaVirtualApp
{
    [Application]
    public class MainApplication : Microsoft.Maui.MauiApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
