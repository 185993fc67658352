// Stand-in for the browser page that hosts the plug-in: it starts Galtevik.App, shows the root
// visual, then reads "command<TAB>argument" lines from standard input and passes each to the
// scriptable MainPage.Call, printing what onComplete receives.
// Options: --page URL (the page address and its query), --init key=value (an init parameter, may
// repeat), --file PATH (the file that the file dialogs pick).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Threading;

public static class Host
{
    public static int Main(string[] args)
    {
        var initParams = new Dictionary<string, string>();
        HtmlPage.Document.DocumentUri = new Uri("http://localhost/Galtevik.html");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--page") HtmlPage.Document.DocumentUri = new Uri(args[i + 1]);
            else if (args[i] == "--file") OpenFileDialog.PickedFile = SaveFileDialog.PickedFile = args[i + 1];
            else if (args[i] == "--init") { string[] kv = args[i + 1].Split('=', 2); initParams[kv[0]] = kv.Length > 1 ? kv[1] : ""; }
            else { Console.Error.WriteLine("unknown option " + args[i]); return 2; }
        }
        Application.Current.Host.InitParams = initParams;

        Galtevik.MainPage page = null;
        Run(() =>
        {
            var app = new Galtevik.App();
            app.RaiseStartup();
            page = (Galtevik.MainPage)app.RootVisual;
            Console.WriteLine("shown: " + page.GetType().FullName);
            page.RaiseLoaded();
        });

        string line;
        int n = 0;
        while (page != null && (line = Console.ReadLine()) != null)
        {
            string[] parts = line.Split('\t', 2);
            Run(() => page.Call(parts[0], parts.Length > 1 ? parts[1] : "", "state" + n++,
                new ScriptObject(result => { Console.WriteLine("onComplete: " + string.Join("\t", result)); return null; })));
        }
        return 0;
    }

    /// <summary>Runs a step on the dispatcher queue (the UI thread, as the browser calls the
    /// plug-in), with what it queues and the background work it starts; an exception the program
    /// does not catch is printed with its stack, as the plug-in reports it, and the host goes on.</summary>
    static void Run(Action step)
    {
        try
        {
            Deployment.Current.Dispatcher.BeginInvoke(step);
            Deployment.Current.Dispatcher.Run();
        }
        catch (Exception e)
        {
            Console.WriteLine("unhandled: " + e);
        }
    }
}
