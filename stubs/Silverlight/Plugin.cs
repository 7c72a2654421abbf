// Stand-in for the Silverlight plug-in's start: given a program's assembly name, it creates the program's
// Application, raises Startup, runs the one UI thread and shows RootVisual as a text screen on stdout,
// printed again whenever it changes. Input lines: "Name" clicks a button, "Name=text" types into a text
// box, "Name=N" selects item N of a list box. End of input raises Exit and ends the program.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace System.Windows
{
    public partial class Application
    {
        private static void Main(string[] args)
        {
            // Run from the program's folder, where its build puts this plug-in beside it.
            var type = Assembly.Load(args[0]).GetTypes().First(t => t.IsSubclassOf(typeof(Application)));
            var dispatcher = Deployment.Current.Dispatcher;
            var running = true;
            string screen = null;
            dispatcher.BeginInvoke(() =>
            {
                var app = (Application)Activator.CreateInstance(type);
                app.Startup?.Invoke(app, new StartupEventArgs());
            });
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null; )
                {
                    var input = line;
                    dispatcher.BeginInvoke(() => Input(input));
                }
                dispatcher.BeginInvoke(() => { Current.Exit?.Invoke(Current, EventArgs.Empty); running = false; });
            }) { IsBackground = true }.Start();
            while (running)
            {
                var work = dispatcher.Work.Take();
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    // As in the plug-in, an exception out of an event handler goes to UnhandledException.
                    var unhandled = new ApplicationUnhandledExceptionEventArgs(e);
                    Current.UnhandledException?.Invoke(Current, unhandled);
                    if (!unhandled.Handled) throw;
                }
                if (dispatcher.Work.Count > 0) continue;
                var now = "----\n" + string.Concat(Shown().Where(e => e.Line != null).Select(e => e.Line + "\n"));
                if (now != screen) Console.Write(screen = now);
            }
        }

        /// <summary>The visible elements, in XAML order.</summary>
        private static List<FrameworkElement> Shown()
        {
            var shown = new List<FrameworkElement>();
            Current.RootVisual?.Show(shown);
            return shown;
        }

        private static void Input(string line)
        {
            var parts = line.Split('=', 2);
            var element = Shown().FirstOrDefault(e => e.Name == parts[0].Trim());
            if (element == null) Console.Error.WriteLine("Not on the screen: " + parts[0]);
            else element.Input(parts.Length > 1 ? parts[1] : null);
        }
    }
}
