using System.Windows;
using Mindscape.Raygun4Net;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// A single static client, reachable from anywhere as App._client, for sending error
        /// reports.
        /// </summary>
        public static RaygunClient _client = new RaygunClient("SERVICE_KEY_PLACEHOLDER");

        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            // MainWindow reads the command line (CaseID=..., exportvideo) itself.
            new MainWindow().Show();
        }

        /// <summary>
        /// e.Handled is left false, so the exception still ends the application once the revisions
        /// are saved.
        /// </summary>
        private void App_OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Keeps the unsaved revisions in %TEMP%\AViewer\Crash\<caseid>.rev; MainWindow_OnLoaded offers them at the next start.
            // Only once the case's revisions were loaded: before that the file would hold an empty set.
            if (MainWindow is MainWindow mainWindow && mainWindow.CloudRevisions)
                mainWindow.MainViewModel?.SaveRevisionsToDisk();
        }
    }
}
