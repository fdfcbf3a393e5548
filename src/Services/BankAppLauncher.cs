/*
 * Opens a bank app from a web link that contains "appbancos". The text after the first '?' is used
 * as the app URI and launched with a view intent when an installed activity can handle it. When
 * none can, substring keys in that URI pick a store package and its store page is opened. If no
 * key matches, an alert asks the user to check that the app is installed. Intents are started from
 * the stored Context with NewTask, which Android requires when the context is not an Activity.
 */
using Android.Content;
using Android.Content.PM;

namespace AgenciaVirtualApp.Services;

public class BankAppLauncher
{
    private readonly Context _context;

    public BankAppLauncher(Context context)
    {
        _context = context;
    }

    public async Task<bool> TryLaunchBankApp(string url)
    {
        if (string.IsNullOrEmpty(url) || !url.Contains("appbancos"))
            return false;

        try
        {
            var bankAppUrl = ExtractBankAppUrl(url);
            
            if (string.IsNullOrEmpty(bankAppUrl))
                return false;

            Intent bankIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(bankAppUrl));
            bankIntent.AddFlags(ActivityFlags.NewTask);

            // A null PackageManager gives null here, which falls through to the store path below.
            var bankApps = _context.PackageManager?.QueryIntentActivities(bankIntent, PackageInfoFlags.MetaData);
            
            if (bankApps != null && bankApps.Count > 0)
            {
                _context.StartActivity(bankIntent);
                return true;
            }
            else
            {
                var packageName = GetPackageNameForBank(bankAppUrl);
                
                if (!string.IsNullOrEmpty(packageName))
                {
                    await OpenPlayStore(packageName);
                    return true;
                }
                else
                {
                    await ShowBankAppNotInstalledAlert(GetBankName(bankAppUrl));
                    return false;
                }
            }
        }
        catch (ActivityNotFoundException)
        {
            // Maps the full incoming url rather than the extracted URI. It returns false even when
            // the store page opens.
            var packageName = GetPackageNameForBank(url);
            
            if (!string.IsNullOrEmpty(packageName))
            {
                await OpenPlayStore(packageName);
            }
            
            return false;
        }
        catch (Exception ex)
        {
            // Any other failure is written to debug output and shown to the user as a generic
            // alert.
            System.Diagnostics.Debug.WriteLine($"Erro ao abrir app do banco: {ex.Message}");
            await ShowBankAppErrorAlert();
            return false;
        }
    }

    /// <summary>
    /// Returns everything after the first '?'. It returns empty when there is no '?' or it is the
    /// last character; for example, "a?b?c" gives "b?c".
    /// </summary>
    private string ExtractBankAppUrl(string url)
    {
        try
        {
            var questionMarkIndex = url.IndexOf('?');
            if (questionMarkIndex >= 0 && questionMarkIndex < url.Length - 1)
            {
                return url.Substring(questionMarkIndex + 1);
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Erro ao extrair URL do banco: {ex.Message}");
        }
        
        return string.Empty;
    }

    /// <summary>
    /// Lowercases the URI, then runs substring checks in a fixed order where the first match wins.
    /// An empty result means no known key was found.
    /// </summary>
    private string GetPackageNameForBank(string bankAppUrl)
    {
        var urlLower = bankAppUrl.ToLower();

        // Itaú
        if (urlLower.Contains("itauvarejo") || urlLower.Contains("itau://"))
            return "com.itau";

        // Itaú Personnalité
        if (urlLower.Contains("itaupersonnalite"))
            return "com.itau.pers";

        // Santander
        if (urlLower.Contains("santanderpf"))
            return "com.santander.app";

        if (urlLower.Contains("santanderpj"))
            return "com.santandermovelempresarial.app";

        // Banco do Brasil
        if (urlLower.Contains("bb://") || urlLower.Contains("bancodobrasil"))
            return "br.com.bb.android";

        // Caixa
        if (urlLower.Contains("caixa"))
            return "br.com.gabba.Caixa";

        // Bradesco
        if (urlLower.Contains("bradescopf") || urlLower.Contains("bradesco://"))
            return "com.bradesco";

        // Bradesco Net Empresa
        if (urlLower.Contains("bradescopj"))
            return "br.com.bradesco.netempresa";

        return string.Empty;
    }

    /// <summary>
    /// Gives the display name for the alert, using the same keys as the package map and falling
    /// back to a generic "Banco".
    /// </summary>
    private string GetBankName(string bankAppUrl)
    {
        var urlLower = bankAppUrl.ToLower();

        if (urlLower.Contains("itauvarejo")) return "Itaú";
        if (urlLower.Contains("itaupersonnalite")) return "Itaú Personnalité";
        if (urlLower.Contains("santanderpf")) return "Santander";
        if (urlLower.Contains("santanderpj")) return "Santander Empresas";
        if (urlLower.Contains("bb://") || urlLower.Contains("bancodobrasil")) return "Banco do Brasil";
        if (urlLower.Contains("caixa")) return "Caixa";
        if (urlLower.Contains("bradescopf")) return "Bradesco";
        if (urlLower.Contains("bradescopj")) return "Bradesco Net Empresa";

        return "Banco";
    }

    /// <summary>
    /// Tries the market: URI first. If no activity handles it, it opens the web store page, and any
    /// failure there is swallowed. Other exceptions from the first attempt propagate to
    /// TryLaunchBankApp's general handler.
    /// </summary>
    private async Task OpenPlayStore(string packageName)
    {
        try
        {
            var playStoreIntent = new Intent(Intent.ActionView,
                Android.Net.Uri.Parse($"market://details?id={packageName}"));
            playStoreIntent.AddFlags(ActivityFlags.NewTask);
            _context.StartActivity(playStoreIntent);
        }
        catch (ActivityNotFoundException)
        {
            try
            {
                var webIntent = new Intent(Intent.ActionView,
                    Android.Net.Uri.Parse($"https://play.google.com/store/apps/details?id={packageName}"));
                webIntent.AddFlags(ActivityFlags.NewTask);
                _context.StartActivity(webIntent);
            }
            catch (Exception)
            {
            }
        }

        // Nothing here is actually asynchronous; this await only gives the async method something
        // to await.
        await Task.CompletedTask;
    }

    private async Task ShowBankAppNotInstalledAlert(string bankName)
    {
        // Dialogs must be shown on the UI thread. Nothing is shown while there is no main page.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            if (Application.Current?.MainPage != null)
            {
                await Application.Current.MainPage.DisplayAlert(
                    "App não encontrado",
                    $"Favor verificar se o app do {bankName} está instalado",
                    "OK");
            }
        });
    }

    private async Task ShowBankAppErrorAlert()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            if (Application.Current?.MainPage != null)
            {
                await Application.Current.MainPage.DisplayAlert(
                    "Erro",
                    "Não foi possível abrir o aplicativo do banco. Verifique se está instalado.",
                    "OK");
            }
        });
    }
}
