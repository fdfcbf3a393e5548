/*
 * Defines a MAUI view with a bindable address and navigation command, plus argument types carrying
 * a navigated address, its cookies and a navigation mode. OnNavigated passes those arguments to
 * NavigateCommand when one is bound and does nothing otherwise.
 */
using static Microsoft.Maui.Controls.Element;
using System.Net;

namespace AgenciaVirtualApp.CustomControls
{
    public class CustomWebView : View
    {
        public static readonly BindableProperty NavigateCommandProperty = BindableProperty.Create(
            propertyName: "NavigateCommand",
            returnType: typeof(Command<CookieNavigationEventArgs>),
            declaringType: typeof(CustomWebView));

        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(CustomWebView));

        /// <summary>
        /// Starts empty for each instance; only subclasses can swap the collection, but any caller
        /// can change its contents.
        /// </summary>
        public CookieCollection Cookies { get; protected set; } = new CookieCollection();
        

        public Command<CookieNavigationEventArgs> NavigateCommand {
            get => (Command<CookieNavigationEventArgs>)GetValue(NavigateCommandProperty);
            set => SetValue(NavigateCommandProperty, value);
        }

        public string Uri {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        /// <summary>
        /// The derived argument type can be passed to a command typed for
        /// CookieNavigationEventArgs.
        /// </summary>
        public virtual void OnNavigated(CookieNavigatedEventArgs args)
        {
            NavigateCommand?.Execute(args);
        }
    }

    public class CookieNavigationEventArgs : EventArgs
    {
        public string Url { get; set; }
    }

    public class CookieNavigatedEventArgs : CookieNavigationEventArgs
    {
        public CookieCollection Cookies { get; set; }
        public CookieNavigationMode NavigationMode { get; set; }
    }

    public enum CookieNavigationMode
    {
        Back,
        Forward,
        New,
        Refresh,
        Reset
    }
}
