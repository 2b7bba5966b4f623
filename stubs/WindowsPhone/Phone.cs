// Stand-in for the Windows Phone 7 SDK (Microsoft.Phone): the frame and its navigation, pages,
// the pivot, the application service and bar, the launchers and the device's properties. The
// launchers print what the phone would open.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }
    }
}

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Shows one page at a time; the pages left behind wait on a back stack.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<KeyValuePair<Uri, object>> backStack = new Stack<KeyValuePair<Uri, object>>();
        readonly NavigationService navigationService;

        public PhoneApplicationFrame()
        {
            navigationService = new NavigationService(this);
        }

        public Uri CurrentSource { get; private set; }

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        /// <summary>
        /// The addresses of the pages on the back stack, oldest first, then the current one.
        /// </summary>
        internal IEnumerable<Uri> History
        {
            get { return backStack.Select(entry => entry.Key).Reverse().Concat(new[] { CurrentSource }); }
        }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        /// <summary>
        /// Finds the page's XAML (in the app's assembly, or the one that the address names),
        /// creates its x:Class and shows it.
        /// </summary>
        public bool Navigate(Uri source)
        {
            // Navigation here finishes inside Navigate: Navigated is raised before it returns, and
            // a failure the NavigationFailed handlers leave unhandled is rethrown to the caller.
            // On the phone the frame navigates asynchronously, and Navigate returns before the new
            // page is shown.
            object page;
            try
            {
                page = XamlLoader.CreateClass(source);
            }
            catch (Exception ex)
            {
                var args = new NavigationFailedEventArgs(source, ex);
                if (NavigationFailed != null)
                {
                    NavigationFailed(this, args);
                }
                if (!args.Handled)
                {
                    throw;
                }
                return false;
            }
            if (Content != null)
            {
                backStack.Push(new KeyValuePair<Uri, object>(CurrentSource, Content));
            }
            Show(source, page);
            return true;
        }

        public void GoBack()
        {
            KeyValuePair<Uri, object> entry = backStack.Pop();
            Show(entry.Key, entry.Value);
        }

        void Show(Uri source, object page)
        {
            ((Page)page).NavigationService = navigationService;
            CurrentSource = source;
            Content = page;
            if (Navigated != null)
            {
                Navigated(this, new NavigationEventArgs(page, source));
            }
        }
    }

    public class PhoneApplicationPage : Page
    {
        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }
    }

    public class NavigatingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public Uri Uri { get; set; }
    }

    [ContentProperty("Items")]
    public class Pivot : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Pivot), null);

        public Pivot()
        {
            Items = new UIElementCollection(this);
        }

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public UIElementCollection Items { get; private set; }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Items.Cast<FrameworkElement>(); }
        }
    }

    public class PivotItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(PivotItem), null);

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The app's lifetime events, raised by the host as the phone starts, leaves and ends the app.
    /// </summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            Launching(this, new LaunchingEventArgs());
        }

        internal void RaiseActivated()
        {
            Activated(this, new ActivatedEventArgs());
        }

        internal void RaiseDeactivated()
        {
            Deactivated(this, new DeactivatedEventArgs());
        }

        internal void RaiseClosing()
        {
            Closing(this, new ClosingEventArgs());
        }
    }

    public class ApplicationBar
    {
        public ApplicationBar()
        {
            MenuItems = new List<object>();
        }

        public IList MenuItems { get; private set; }
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public string Text { get; set; }
        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public sealed class MarketplaceReviewTask
    {
        public void Show()
        {
            // Only writes the app assembly's name to the console, where the phone opens the
            // Marketplace review page for the app.
            Console.WriteLine("[marketplace review] {0}", Application.Current.GetType().Assembly.GetName().Name);
        }
    }

    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            // Only prints the three fields, where the phone opens an e-mail draft filled with
            // them.
            Console.WriteLine("[e-mail] to: {0}; subject: {1}; body: {2}", To, Subject, Body);
        }
    }

    public sealed class WebBrowserTask
    {
        public string URL { get; set; }

        public void Show()
        {
            // Prints the address instead of opening it in the phone's browser; a URL that is null,
            // relative or malformed throws here.
            Console.WriteLine("[browser] {0}", new Uri(URL, UriKind.Absolute));
        }
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>
    /// Answers from this machine: its name, its maker and version as the firmware gives them, and
    /// the memory that the runtime sees.
    /// </summary>
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "DeviceName":
                    // Gives the host machine's name, where the phone reports its own device name.
                    return Environment.MachineName;
                case "DeviceManufacturer":
                    // Reads the Linux DMI file and gives an empty string where it is absent; on
                    // the phone this is the maker's name.
                    return ReadFirmware("sys_vendor");
                case "DeviceHardwareVersion":
                    return ReadFirmware("product_version");
                case "DeviceTotalMemory":
                    // The memory the garbage collector reports for this process, not the phone's
                    // physical memory.
                    return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
                default:
                    throw new ArgumentOutOfRangeException("propertyName");
            }
        }

        static string ReadFirmware(string name)
        {
            string path = "/sys/class/dmi/id/" + name;
            return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        }
    }
}
