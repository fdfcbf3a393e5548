/*
 * Hosts the MAUI app as the Android launcher activity. It rethrows startup failures with device
 * details. It also passes activity results to callbacks that callers register by request code
 * before starting an activity for a result.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace AgenciaVirtualApp
{
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
        /// <summary>
        /// Keyed by request code. While this stays null, results are ignored after the base call.
        /// </summary>
        public Dictionary<int, Action<int, Result, Intent?>>? OnActivityResultCallback;

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
            }
            catch (Exception ex)
            {
                // Wraps the failure with the OS release, SDK level, manufacturer and model, and
                // keeps the original as the inner exception.
                throw new InvalidOperationException(
                    $"Falha ao inicializar MainActivity no Android {(global::Android.OS.Build.VERSION.Release)} (SDK {((int)global::Android.OS.Build.VERSION.SdkInt)}). " +
                    $"Dispositivo: {(global::Android.OS.Build.Manufacturer)} {(global::Android.OS.Build.Model)}. " +
                    $"Erro original: {ex.Message}", ex);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent? data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (OnActivityResultCallback == null)
                return;

            // An unregistered code gives null from GetValueOrDefault, so that result is dropped
            // without error.
            OnActivityResultCallback.GetValueOrDefault(requestCode)?.Invoke(requestCode, resultCode, data);
        }
    }
}
