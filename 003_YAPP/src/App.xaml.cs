using System;
using System.Windows;
using log4net.Config;

namespace YAPP
{
    /// <summary>
    /// Starts the program: logging from App.config, the executable's folder as working directory
    /// (add-ins are looked up relative to it), then the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            XmlConfigurator.Configure();
            new MainWindow().Show();
        }
    }
}
