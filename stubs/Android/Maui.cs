// Stand-in for MAUI's Android-only part (MauiApplication, MauiAppCompatActivity, the Android ViewHandler,
// Platform, Permissions) and for the Essentials platform services, on top of MAUI's real net10.0 build.
// See shared/standin.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Platform;
using Device = Android.StandIn.Device;

// Android's ViewHandler adds the Android Context (here: the current activity).
public abstract class ViewHandler<TVirtualView, TPlatformView> : Microsoft.Maui.Handlers.ViewHandler<TVirtualView, TPlatformView>
    where TVirtualView : class, IView
    where TPlatformView : class
{
    protected ViewHandler(IPropertyMapper mapper, CommandMapper? commandMapper = null) : base(mapper, commandMapper) { }

    public Android.Content.Context Context => Platform.CurrentActivity!;
}

public static class Platform
{
    public static Android.App.Activity? CurrentActivity { get; internal set; }
}

// Runtime permissions: a request gets the device's answer; a check gives what was last answered.
public static class Permissions
{
    public sealed class Camera { }

    public sealed class StorageWrite { }

    /// <summary>
    /// A permission never requested gives Denied here, whereas MAUI on Android asks the system,
    /// which may already have granted it.
    /// </summary>
    public static Task<PermissionStatus> CheckStatusAsync<TPermission>() =>
        Task.FromResult(Device.Permissions.TryGetValue(typeof(TPermission), out var status) ? status : PermissionStatus.Denied);

    /// <summary>
    /// Answers at once with Device.PermissionAnswer, with no prompt; on Android the user is asked.
    /// </summary>
    public static Task<PermissionStatus> RequestAsync<TPermission>()
    {
        Device.Permissions[typeof(TPermission)] = Device.PermissionAnswer;
        Device.Log($"[Permission] {typeof(TPermission).Name}: {Device.PermissionAnswer}");
        return Task.FromResult(Device.PermissionAnswer);
    }
}

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        public static MauiApplication? Current { get; internal set; }

        public IServiceProvider Services { get; private set; } = null!;

        public IApplication Application { get; private set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            DispatcherProvider.SetCurrent(new StandInDispatcher());
            // MainThread then takes every thread for the main one and runs queued actions inline,
            // where Android posts them to the UI thread.
            Internal(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => true), (Action<Action>)(action => action()));
            Internal(typeof(Connectivity), "SetCurrent", new StandInConnectivity());
            Internal(typeof(Clipboard), "SetDefault", new StandInClipboard());
            Android.App.Application.Context = this;
            Current = this;
            IPlatformApplication.Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }

        private static void Internal(Type type, string method, params object[] args) =>
            type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var app = MauiApplication.Current ?? throw new InvalidOperationException("The MauiApplication has not been created.");
            global::Platform.CurrentActivity = this;
            var context = new MauiContext(new ActivityServices(app.Services));
            var window = app.Application.CreateWindow(new ActivationState(context));
            var handler = new StandInWindowHandler();
            handler.SetMauiContext(context);
            window.Handler = handler;
        }
    }

    // The activity's services: the app's, plus the device's alert under the key MAUI asks for.
    internal sealed class ActivityServices : IKeyedServiceProvider
    {
        private readonly IServiceProvider _services;

        public ActivityServices(IServiceProvider services) => _services = services;

        public object? GetService(Type serviceType) => _services.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            Equals(serviceKey, "Microsoft.Maui.Controls.DisplayAlert") && serviceType == typeof(Func<Page, AlertArguments, Task<bool>>)
                ? new Func<Page, AlertArguments, Task<bool>>(ShowAlert)
                : (_services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType}.");

        // The device shows the alert; the user taps its cancel button.
        private static Task<bool> ShowAlert(Page page, AlertArguments arguments)
        {
            Device.Alerts.Add((arguments.Title, arguments.Message));
            Device.Log($"[Alert] {arguments.Title}: {arguments.Message}");
            return Task.FromResult(false);
        }
    }

    // Renders the window's page: the page gets a plain handler, each view in it its registered one.
    internal sealed class StandInWindowHandler : ElementHandler<IWindow, object>
    {
        private static readonly PropertyMapper<IWindow, StandInWindowHandler> Mapper = new PropertyMapper<IWindow, StandInWindowHandler>
        {
            [nameof(IWindow.Content)] = (handler, window) => handler.Render(window.Content),
        };

        public StandInWindowHandler() : base(Mapper) { }

        protected override object CreatePlatformElement() => new object();

        private void Render(IView? page)
        {
            if (page is not Page element)
                return;
            element.Handler = new StandInPageHandler();
            foreach (var view in element.GetVisualTreeDescendants().OfType<IView>().Where(v => v != page))
            {
                try { view.ToHandler(MauiContext!); }
                catch (NotImplementedException) { }
            }
        }
    }

    internal sealed class StandInPageHandler : Microsoft.Maui.Handlers.ViewHandler<IView, object>
    {
        public StandInPageHandler() : base(new PropertyMapper<IView, StandInPageHandler>()) { }

        protected override object CreatePlatformView() => new object();
    }

    internal sealed class StandInDispatcher : IDispatcher, IDispatcherProvider
    {
        /// <summary>
        /// Always false here, whereas MAUI's Android dispatcher reports true off the UI thread.
        /// </summary>
        public bool IsDispatchRequired => false;

        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            // The delayed action runs on a thread-pool thread; Android posts it to the UI looper.
            Task.Delay(delay).ContinueWith(_ => action());
            return true;
        }

        /// <summary>
        /// Throws here, while MAUI's Android dispatcher returns a working timer.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException("The stand-in dispatcher has no timers.");

        public IDispatcher? GetForCurrentThread() => this;
    }

    internal sealed class StandInConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => Device.ConnectionProfiles;

        public NetworkAccess NetworkAccess => Device.NetworkAccess;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add => Device.ConnectivityChanged += value;
            remove => Device.ConnectivityChanged -= value;
        }
    }

    internal sealed class StandInClipboard : IClipboard
    {
        public bool HasText => !string.IsNullOrEmpty(Device.ClipboardText);

        public event EventHandler<EventArgs>? ClipboardContentChanged;

        public Task SetTextAsync(string? text)
        {
            Device.ClipboardText = text;
            Device.Log($"[Clipboard] {text}");
            ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task<string?> GetTextAsync() => Task.FromResult(Device.ClipboardText);
    }
}
