/*
 * Starts the app, and if startup or any later crash fails, shows a diagnostic page instead of the
 * normal one. The constructor hooks two process-wide exception events and then builds the normal
 * main page. If that build throws, or either event fires later, MainPage is replaced with a page
 * from CreateDiagnosticPage. The event handlers make that swap through BeginInvokeOnMainThread
 * because the events can be raised on background threads. The diagnostic page can copy its text to
 * the clipboard or try building MainPage again.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;

namespace AgenciaVirtualApp
{
    public partial class App : Microsoft.Maui.Controls.Application
    {
        public App()
        {
            // Registrar handlers para erros não capturados
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            // Both handlers are hooked before InitializeComponent, so a failure raised on another
            // thread during startup also reaches them.
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            // An exception thrown here on the constructor's own thread does not reach the events
            // above, so this catch is what turns a startup failure into a visible page.
            try
            {
                InitializeComponent();
                
                // Tenta carregar MainPage normalmente
                MainPage = new MainPage();
            }
            catch (Exception ex)
            {
                // Se houver erro na inicialização, mostra uma tela de diagnóstico
                MainPage = CreateDiagnosticPage(ex, "App Initialization");
            }
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so a thrown value that is not an Exception shows
            // no page. The runtime may still end the process after this event, so the page may
            // never appear.
            if (e.ExceptionObject is Exception ex)
            {
                // Tenta mostrar a página de erro na main thread
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    // The empty catch stops a failure while building or assigning the page from
                    // raising a fresh unhandled exception that would come back into this handler.
                    try
                    {
                        MainPage = CreateDiagnosticPage(ex, "Unhandled Exception");
                    }
                    catch { }
                });
            }
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marking the exception observed stops the runtime from escalating it under a policy
            // that ends the process on unobserved task faults.
            e.SetObserved();
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // e.Exception is an AggregateException wrapping the task's faults, so the page
                    // reports that type and the real causes appear among its inner exceptions.
                    MainPage = CreateDiagnosticPage(e.Exception, "Unobserved Task Exception");
                }
                catch { }
            });
        }

        private Microsoft.Maui.Controls.ContentPage CreateDiagnosticPage(Exception ex, string context)
        {
            // ToString already holds the type, message, inner exceptions and stack trace, so the
            // header lines below repeat type and message only for quick reading.
            var stackTrace = ex.ToString();
            // Montando a mensagem completa
            string diagnosticInfo = $"CRASH DETECTADO - {context}\n\n" +
                                    $"Exception Type: {ex.GetType().Name}\n\n" +
                                    $"Message: {ex.Message}\n\n" +
                                    $"Stack Trace:\n{stackTrace}";

            // The page uses only built-in colours and no resource lookups, so it does not depend
            // on InitializeComponent having succeeded.
            return new Microsoft.Maui.Controls.ContentPage
            {
                BackgroundColor = Microsoft.Maui.Graphics.Colors.Black,
                Content = new Microsoft.Maui.Controls.ScrollView
                {
                    Content = new Microsoft.Maui.Controls.VerticalStackLayout
                    {
                        Padding = 20,
                        Spacing = 15,
                        Children =
                        {
                            new Microsoft.Maui.Controls.Label
                            {
                                Text = "⚠️ ERRO DE DIAGNÓSTICO",
                                FontSize = 24,
                                FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold,
                                TextColor = Microsoft.Maui.Graphics.Colors.Red,
                                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center
                            },
                            new Microsoft.Maui.Controls.Label
                            {
                                Text = diagnosticInfo,
                                TextColor = Microsoft.Maui.Graphics.Colors.LimeGreen,
                                FontSize = 12, // Font menor para render já que o Stack Trace é grande
                                FontFamily = "Courier",
                                LineBreakMode = Microsoft.Maui.LineBreakMode.WordWrap,
                                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Start
                            },
                            new Microsoft.Maui.Controls.Button
                            {
                                Text = "Copiar Informações",
                                BackgroundColor = Microsoft.Maui.Graphics.Colors.DarkGreen,
                                TextColor = Microsoft.Maui.Graphics.Colors.White,
                                Command = new Microsoft.Maui.Controls.Command(async () =>
                                {
                                    try
                                    {
                                        // The lambda captures the same diagnosticInfo string as
                                        // the label, so the copied text matches what is shown.
                                        await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.SetTextAsync(diagnosticInfo);
                                    }
                                    catch (Exception) { }
                                })
                            },
                            new Microsoft.Maui.Controls.Button
                            {
                                Text = "Tentar Reiniciar",
                                BackgroundColor = Microsoft.Maui.Graphics.Colors.DarkOrange,
                                TextColor = Microsoft.Maui.Graphics.Colors.White,
                                Command = new Microsoft.Maui.Controls.Command(() => 
                                {
                                    try
                                    {
                                        // Retry builds a fresh MainPage. If that throws again, the
                                        // catch leaves the current diagnostic page in place, still
                                        // showing the earlier error.
                                        MainPage = new MainPage(); 
                                    }
                                    catch { }
                                })
                            }
                        }
                    }
                }
            };
        }
    }
}
