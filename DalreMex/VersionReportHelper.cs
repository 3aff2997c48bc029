/*
 * Renders the main window's 3D viewport to a PNG named after the case id in the export folder and
 * reports whether the file then exists.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace DalreMex
{
    public static class VersionReportHelper
    {
        /// <summary>Saves the view of the case's current version as Report_&lt;caseid&gt;.png beside the exported teeth.</summary>
        public static Task<bool> CreateReportpng()
        {
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            var folder = ExportTeethModel.ExportFolder;
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "Report_" + mainWindow.caseid + ".png");
            // File.Create overwrites an earlier report.
            using (var stream = File.Create(file))
            {
                PrintView.SaveAsPng(PrintView.GetImage(mainWindow.ViewPort1), stream);
            }

            // The work runs on the calling thread, and the task is already complete when it is
            // returned.
            return Task.FromResult(File.Exists(file));
        }
    }
}
