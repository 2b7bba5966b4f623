// Stand-in for the phone's shell: starts the app on the stand-in runtime and feeds it a person's
// taps, one command a line from standard input (the README lists them). Message boxes and
// launched tasks print as they happen; "screen" prints the current page as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using BrendanGrant.WP7.TheObamaCountdown;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    static class Program
    {
        const string KeptPagesFile = "__KeptPages";
        static App app;

        static void Main(string[] args)
        {
            OnUi(() =>
            {
                app = new App();
                if (args.Contains("--activated"))
                {
                    PhoneApplicationService.Current.RaiseActivated();
                    foreach (string page in ReadKeptPages())
                    {
                        // Each kept page is navigated to in turn, so every page is created and
                        // gets its navigation events again; on the phone, only the page on top is
                        // re-created at activation, and earlier pages are built when Back reaches
                        // them.
                        app.RootFrame.Navigate(new Uri(page, UriKind.Relative));
                    }
                }
                else
                {
                    PhoneApplicationService.Current.RaiseLaunching();
                    app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                }
            });

            for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
            {
                Console.WriteLine("> " + line);
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                string argument = words.Length > 1 ? words[1] : string.Empty;
                switch (words[0])
                {
                    case "screen":
                        OnUi(() => PrintScreen());
                        break;
                    case "menu":
                        OnUi(() => ClickMenu(argument));
                        break;
                    case "tap":
                        OnUi(() => Tap(argument));
                        break;
                    case "back":
                        OnUi(() =>
                        {
                            if (app.RootFrame.CanGoBack)
                            {
                                app.RootFrame.GoBack();
                            }
                            else
                            {
                                Close();
                            }
                        });
                        break;
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(argument, CultureInfo.InvariantCulture)));
                        break;
                    case "deactivate":
                        OnUi(() =>
                        {
                            PhoneApplicationService.Current.RaiseDeactivated();
                            KeepPages();
                            Environment.Exit(0);
                        });
                        break;
                    case "close":
                        OnUi(Close);
                        break;
                    case "":
                        break;
                    default:
                        Console.WriteLine("commands: screen, menu <text>, tap <name>, back, wait <seconds>, deactivate, close");
                        break;
                }
            }
            OnUi(Close);
        }

        /// <summary>
        /// Runs action on the UI thread and waits; an exception there takes the phone's way.
        /// </summary>
        static void OnUi(Action action)
        {
            Deployment.Current.Dispatcher.BeginInvoke(action);
            Deployment.Current.Dispatcher.Invoke(() => { });
        }

        static void Close()
        {
            PhoneApplicationService.Current.RaiseClosing();
            Environment.Exit(0);
        }

        static PhoneApplicationPage CurrentPage
        {
            get { return (PhoneApplicationPage)app.RootFrame.Content; }
        }

        static void ClickMenu(string text)
        {
            ApplicationBarMenuItem item = CurrentPage.ApplicationBar == null ? null
                : CurrentPage.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().FirstOrDefault(i => i.Text == text);
            if (item == null || !item.IsEnabled)
            {
                Console.WriteLine(item == null ? "no menu item '{0}' here" : "menu item '{0}' is disabled", text);
                return;
            }
            item.RaiseClick();
        }

        static void Tap(string name)
        {
            var element = CurrentPage.FindName(name) as UIElement;
            if (element == null)
            {
                Console.WriteLine("nothing named '{0}' on this page", name);
                return;
            }
            // Only MouseLeftButtonDown is raised here; a real tap also raises MouseLeftButtonUp
            // and, on a button, its Click event.
            element.RaiseMouseLeftButtonDown();
        }

        static void PrintScreen()
        {
            Console.WriteLine("[{0}]", app.RootFrame.CurrentSource);
            Print(CurrentPage, string.Empty, false);
            if (CurrentPage.ApplicationBar != null)
            {
                Console.WriteLine("menu: " + string.Join(", ", CurrentPage.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>()
                    .Select(i => i.Text + (i.IsEnabled ? string.Empty : " (disabled)"))));
            }
        }

        /// <summary>
        /// One line an element that shows something: text, a pivot's title or header, a border's
        /// background. What is collapsed is marked hidden.
        /// </summary>
        static void Print(FrameworkElement element, string indent, bool hidden)
        {
            hidden |= element.Visibility == Visibility.Collapsed;
            string shown = null;
            if (element is TextBlock)
            {
                shown = "\"" + ((TextBlock)element).Text + "\"";
            }
            else if (element is Pivot)
            {
                shown = "pivot: " + ((Pivot)element).Title;
            }
            else if (element is PivotItem)
            {
                shown = "pivot item: " + ((PivotItem)element).Header;
            }
            else if (element is Border && ((Border)element).Background is System.Windows.Media.SolidColorBrush)
            {
                shown = "background " + ((System.Windows.Media.SolidColorBrush)((Border)element).Background).Color;
            }
            if (shown != null)
            {
                Console.WriteLine(indent + (hidden ? "(hidden) " : string.Empty) + shown);
                indent += "  ";
            }
            foreach (FrameworkElement child in element.LogicalChildren)
            {
                Print(child, indent, hidden);
            }
        }

        /// <summary>
        /// The phone keeps the pages of a deactivated app and returns to them on activation.
        /// </summary>
        static void KeepPages()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile(KeptPagesFile)))
            {
                foreach (Uri page in app.RootFrame.History)
                {
                    writer.WriteLine(page.OriginalString);
                }
            }
        }

        static IEnumerable<string> ReadKeptPages()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(KeptPagesFile))
                {
                    return new[] { "/MainPage.xaml" };
                }
                using (var reader = new StreamReader(store.OpenFile(KeptPagesFile, FileMode.Open)))
                {
                    return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
        }
    }
}
