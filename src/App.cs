using System.Windows;

namespace Galtevik
{
    /// <summary>
    /// The application that the plug-in starts: it shows MainPage.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            Startup += (sender, e) => { RootVisual = new MainPage(); };
        }
    }
}
