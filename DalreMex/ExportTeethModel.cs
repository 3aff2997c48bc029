/*
 * Copies each tooth visual's mesh, moves the copy to where the tooth stands by applying the
 * tooth's own transform, and turns it into ASCII STL text with Exporter. The files go into a
 * per-case temp folder named after the main window's caseid, one per tooth. Files keeps the
 * written paths, and ExportBracketModel.ExportToConfigProj lists them in the export project, so
 * Export should run first. Files is replaced only after every write has finished.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using DalreMex.Extensions;
using DalreMex.Modeling;

namespace DalreMex
{
    /// <summary>
    /// Writes each tooth of the case, where it stands at the current stage, as an STL file to %TEMP%\AViewer\&lt;caseid&gt;\Export\.
    /// </summary>
    public static class ExportTeethModel
    {
        public static List<string> Files { get; private set; } = new List<string>();

        public static string ExportFolder
        {
            get { return Path.GetTempPath() + "\\AViewer\\" + ((MainWindow)Application.Current.MainWindow).caseid + "\\Export\\"; }
        }

        public static async Task<List<string>> Export()
        {
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            var folder = ExportFolder;
            Directory.CreateDirectory(folder);

            var stls = new Dictionary<string, string>();
            foreach (var tooth in mainWindow.MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>())
            {
                // Clone gives an editable copy, so moving its positions leaves the displayed tooth
                // untouched; the cast expects the content's geometry to be a MeshGeometry3D.
                var mesh = ((MeshGeometry3D)tooth.Content.ToGeometryModel3D().Geometry).Clone();
                var transform = tooth.Transform;
                for (int i = 0; i < mesh.Positions.Count; i++)
                {
                    mesh.Positions[i] = transform.Transform(mesh.Positions[i]);
                }
                // Keyed by path, so two teeth sharing a ToothId produce one file, the later
                // tooth's.
                stls[Path.Combine(folder, tooth.ToothId + ".stl")] = Exporter.ExportToString(mesh);
            }

            // The meshes and STL text are built on the calling thread, where the visuals live;
            // only the file writes move to a pool thread.
            await Task.Run(() =>
            {
                foreach (var stl in stls)
                {
                    File.WriteAllText(stl.Key, stl.Value);
                }
            });

            Files = stls.Keys.ToList();
            return Files;
        }
    }
}
