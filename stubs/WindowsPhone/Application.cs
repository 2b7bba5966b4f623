// Stand-in for the Windows Phone 7 (Silverlight) runtime: the application object, the one UI
// thread and its dispatcher, message boxes, the designer flag and the application settings kept in
// the app's isolated store.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; private set; }
        public ResourceDictionary Resources { get; private set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public UIElement RootVisual { get; set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Loads the XAML embedded at resourceLocator ("/Assembly;component/Path.xaml", or a path
        /// in the app's own assembly) into component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(XamlLoader.ReadResource(resourceLocator), component);
        }

        internal bool OnUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (UnhandledException != null)
            {
                UnhandledException(this, args);
            }
            return args.Handled;
        }
    }

    public sealed class Deployment
    {
        static readonly Deployment current = new Deployment();

        Deployment()
        {
            Dispatcher = new Dispatcher();
        }

        public static Deployment Current
        {
            get { return current; }
        }

        public Dispatcher Dispatcher { get; private set; }
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    /// <summary>
    /// Prints the box and answers OK, as a person who taps it would.
    /// </summary>
    public static class MessageBox
    {
        /// <summary>
        /// The button argument is ignored, so an OKCancel box also answers OK here; on the phone,
        /// the person can tap Cancel instead and get Cancel.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[message box] {0}: {1}", caption, messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Settings = new Settings();
        }

        public Settings Settings { get; private set; }
    }

    public class Settings
    {
        /// <summary>
        /// This is only stored here; on the phone, setting it to true draws the frame rate counters
        /// over the app.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The one UI thread. An exception there goes to Application.UnhandledException; left
    /// unhandled, it ends the app as the phone does.
    /// </summary>
    public sealed class Dispatcher
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        internal Dispatcher()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        /// <summary>
        /// This returns nothing here, whereas Silverlight's BeginInvoke returns a
        /// DispatcherOperation for the queued call.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            queue.Add(a);
        }

        /// <summary>
        /// For the host: runs action on the UI thread and waits for it; its exception is thrown
        /// here. On the UI thread itself it runs at once.
        /// </summary>
        internal void Invoke(Action action)
        {
            if (Thread.CurrentThread == thread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                BeginInvoke(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        void Run()
        {
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    if (Application.Current == null || !Application.Current.OnUnhandledException(ex))
                    {
                        Console.Error.WriteLine("[unhandled exception, the app ends] " + ex);
                        Environment.Exit(1);
                    }
                }
            }
        }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool
        {
            // This is fixed at false here, whereas Silverlight gives true while the code runs
            // inside a design tool.
            get { return false; }
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The app's settings: a dictionary that Save() writes into the app's isolated store, and that
    /// the next process reads back.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> settings = new Dictionary<string, object>();

        internal IsolatedStorageSettings()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(FileName))
                {
                    using (Stream stream = store.OpenFile(FileName, FileMode.Open))
                    {
                        settings = (Dictionary<string, object>)Serializer().ReadObject(stream);
                    }
                }
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings ?? (applicationSettings = new IsolatedStorageSettings()); }
            internal set { applicationSettings = value; }
        }

        public object this[string key]
        {
            get { return settings[key]; }
            set { settings[key] = value; }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            bool found = settings.TryGetValue(key, out stored);
            value = found ? (T)stored : default(T);
            return found;
        }

        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.CreateFile(FileName))
            {
                Serializer().WriteObject(stream, settings);
            }
        }

        static DataContractSerializer Serializer()
        {
            return new DataContractSerializer(typeof(Dictionary<string, object>), new[] { typeof(object[]) });
        }
    }
}
