// Stand-in for the Silverlight plug-in's application model: Application, its events, the UI thread's
// Dispatcher and the browser's script engine. Only the members the two programs call.
using System;
using System.Collections.Concurrent;
using System.Windows.Threading;

namespace System.Windows
{
    public partial class Application
    {
        public static Application Current { get; private set; }

        public Application()
        {
            Current = this;
        }

        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public FrameworkElement RootVisual { get; set; }

        /// <summary>Builds the component from its XAML, shipped in its assembly under the name after ";component/".</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var name = resourceLocator.OriginalString.Split(";component/")[1];
            var xaml = Xml.Linq.XElement.Load(component.GetType().Assembly.GetManifestResourceStream(name));
            if (component is FrameworkElement element) Xaml.Build(xaml, element, element);
        }
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; }
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }
}

namespace System.Windows.Threading
{
    /// <summary>The one UI thread: its work runs one item at a time, in order.</summary>
    public class Dispatcher
    {
        internal readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        public void BeginInvoke(Action work) => Work.Add(work);
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    /// <summary>The browser's script engine: the script goes to stderr, as its error console would show it.</summary>
    public class HtmlWindow
    {
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            return null;
        }
    }
}
