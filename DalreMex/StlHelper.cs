using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace DalreMex
{
    /// <summary>
    /// Loads an STL file of one arch as a model of the case.
    /// </summary>
    public static class StlHelper
    {
        public static TheModel Load(string path, TheModel.Arches arch)
        {
            // Meshes that carry no material of their own are shown white.
            var reader = new StLReader { DefaultMaterial = MaterialHelper.CreateMaterial(Colors.White) };
            return Load(path, arch, reader.Read(path));
        }

        /// <summary>
        /// The Base model of one arch whose meshes were read from the file at path.
        /// </summary>
        public static TheModel Load(string path, TheModel.Arches arch, Model3DGroup content)
        {
            // The model is marked Downloaded because its content is already read from a local
            // file.
            var model = new TheModel
            {
                Arch = arch,
                ModelType = TheModel.ModelTypes.Base,
                Path = path,
                Name = Path.GetFileNameWithoutExtension(path),
                Downloaded = true
            };
            // This requires the application's main window to be MainWindow, otherwise the cast
            // throws.
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            model.Models.LoadChilds(content, model, mainWindow.ViewPort1);
            return model;
        }
    }
}
