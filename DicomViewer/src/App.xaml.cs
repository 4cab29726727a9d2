using System.Windows;
using DicomViewer.ViewModel;

namespace DicomViewer
{
    /// <summary>
    /// Starts the native viewer, prepares the messenger's UI dispatcher and shows the main window
    /// with the command-line paths.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            GlobalVal.OpenGLCanUse = ImageHost.ImageHost.Init();
            new MessageManager();
            MainWindow mainWindow = new MainWindow(e.Args);
            this.MainWindow = mainWindow;
            mainWindow.Show();
        }
    }
}
