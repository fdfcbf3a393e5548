/*
 * Tracks whether the app can reach its server and exposes the result to bound UI through
 * HasConnection, Url and LastError, each of which raises PropertyChanged on every set. The
 * constructor schedules work on the main thread that subscribes to connectivity changes, takes a
 * quick reading from the OS network state, then makes an HTTP GET to Url. Connectivity events and
 * RetryCommand repeat those same two steps. CheckConnection writes HasConnection first, then
 * TestRealConnectivityAsync overwrites it from the HTTP outcome, so the request has the final say.
 * LastError carries progress and success text as well as errors.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using System.Threading.Tasks;

namespace AgenciaVirtualApp
{
    public class MainPageViewModel : INotifyPropertyChanged
    {
        private bool _hasConnection = true;
        private string _url = "https://portal.example/mobile/check-login";
        private string _lastError = "";

        /// <summary>
        /// The constructor only schedules work; until the main thread runs it, a new instance
        /// reports HasConnection true and an empty LastError.
        /// </summary>
        public MainPageViewModel()
        {
            //   COMPLETAMENTE PROTEGIDO: Lambda async para não bloquear construtor
            try
            {
                Utils.DebugLogger.Log("MainPageViewModel construtor iniciado");
                
                // Executar inicialização assíncrona no MainThread
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Exceptions in the scheduled lambda land here rather than in the outer catch,
                    // because the lambda runs after the constructor has returned.
                    try
                    {
                        Utils.DebugLogger.Log("Iniciando setup de conectividade no MainThread");
                        
                        Connectivity.ConnectivityChanged += OnConnectivityChanged;
                        // The OS reading gives a quick value first; the awaited HTTP test below
                        // then replaces it.
                        CheckConnection();
                        await TestRealConnectivityAsync();
                        
                        Utils.DebugLogger.Log("Setup de conectividade concluído com sucesso");
                    }
                    catch (Exception ex)
                    {
                        Utils.DebugLogger.Log($"Erro: {ex.Message}");
                        LastError = $"Erro de inicialização: {ex.Message}";
                        HasConnection = false;
                    }
                });
            }
            catch (Exception ex)
            {
                // This catch only sees exceptions from the logging call or from
                // BeginInvokeOnMainThread itself.
                Utils.DebugLogger.Log($"CRASH no construtor: {ex.Message}");
                // Fallback mínimo para evitar crash total
                HasConnection = false;
                LastError = "Erro ao inicializar aplicação";
            }
        }

        private async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // An async void handler has no caller to observe its exceptions, so they are caught
            // and logged here.
            try
            {
                Utils.DebugLogger.Log($"Conectividade mudou: {e.NetworkAccess}");
                CheckConnection();
                await TestRealConnectivityAsync();
            }
            catch (Exception ex)
            {
                Utils.DebugLogger.Log($"Erro ao processar mudança de conectividade: {ex.Message}");
            }
        }

        /// <summary>
        /// Any 2xx status sets HasConnection true. Any other status, HttpRequestException, timeout
        /// or other exception sets it false, with a matching message. For example, a 404 response
        /// gives "Servidor retornou HTTP NotFound".
        /// </summary>
        private async Task TestRealConnectivityAsync()
        {
            try
            {
                Utils.DebugLogger.Log($"Testando conectividade real com URL: {Url}");
                // Shown while the request is pending; every branch below replaces it.
                LastError = "Testando conexão...";

                //   HTTP request direto sem Connectivity API
                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    // Past 10 seconds the request is cancelled, and the cancellation arrives as
                    // the TaskCanceledException handled below.
                    httpClient.Timeout = TimeSpan.FromSeconds(10);
                    var response = await httpClient.GetAsync(Url);
                    
                    Utils.DebugLogger.Log($"HTTP Status: {response.StatusCode}");

                    if (response.IsSuccessStatusCode)
                    {
                        Utils.DebugLogger.Log("Conectividade real OK - servidor acessível");
                        LastError = "Conectado com sucesso!";
                        HasConnection = true;
                    }
                    else
                    {
                        Utils.DebugLogger.Log($"Servidor retornou erro: {response.StatusCode}");
                        LastError = $"Servidor retornou HTTP {response.StatusCode}";
                        HasConnection = false;
                    }
                }
            }
            catch (HttpRequestException httpEx)
            {
                Utils.DebugLogger.Log($"Erro HTTP: {httpEx.Message}");
                LastError = $"Erro HTTP: {httpEx.Message}";
                HasConnection = false;
            }
            catch (TaskCanceledException)
            {
                Utils.DebugLogger.Log("Timeout na requisição (>10s)");
                LastError = "Timeout: O servidor não respondeu em 10 segundos";
                HasConnection = false;
            }
            catch (Exception ex)
            {
                Utils.DebugLogger.Log($"Erro inesperado: {ex.GetType().Name} - {ex.Message}");
                LastError = $"Erro: {ex.GetType().Name} - {ex.Message}";
                HasConnection = false;
            }
        }

        private void CheckConnection()
        {
            // Only Internet and Local count as connected; every other NetworkAccess value yields
            // false.
            var networkAccess = Connectivity.Current.NetworkAccess;
            Utils.DebugLogger.Log($"NetworkAccess: {networkAccess}");
            
            var profiles = Connectivity.Current.ConnectionProfiles;
            // Joins the profile enum names, for example "WiFi, Cellular", or an empty string when
            // there are none.
            Utils.DebugLogger.Log($"Perfis de conexão: {string.Join(", ", profiles)}");
            
            HasConnection = networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.Local;
            Utils.DebugLogger.Log($"HasConnection definido como: {HasConnection}");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling setter's name. Because the setters never compare
        /// values, assigning an unchanged value still raises the event.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public bool HasConnection
        {
            get => _hasConnection;
            set { _hasConnection = value; RaisePropertyChanged(); }
        }

        public string Url
        {
            get => _url;
            set { _url = value; RaisePropertyChanged(); }
        }

        public string LastError
        {
            get => _lastError;
            set { _lastError = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Each read creates a new Command that awaits RetryConnection.
        /// </summary>
        public Command RetryCommand => new Command(async () =>
        {
            await RetryConnection();
        });

        public Command<CustomControls.CookieNavigationEventArgs> NavigatedCommand => new Command<CustomControls.CookieNavigationEventArgs>(args =>
        {
            // args may be null; the null-conditional then logs an empty URL.
            Utils.DebugLogger.Log($"Página carregada: {args?.Url}");
        });

        /// <summary>
        /// Runs the same two-step check as startup. "Tentando reconectar..." is quickly replaced by
        /// the HTTP test's own "Testando conexão..." status.
        /// </summary>
        private async Task RetryConnection()
        {
            Utils.DebugLogger.Log("Botão Retry pressionado");
            LastError = "Tentando reconectar...";
            
            // Tentar primeiro checar conectividade local
            CheckConnection();
            
            // Depois testar conectividade real
            await TestRealConnectivityAsync();
        }
    }
}
