using System.IO;
using System.Windows;
using System.Windows.Media;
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
            var model = new TheModel
            {
                Arch = arch,
                ModelType = TheModel.ModelTypes.Base,
                Path = path,
                Name = Path.GetFileNameWithoutExtension(path),
                Downloaded = true
            };
            var reader = new StLReader { DefaultMaterial = MaterialHelper.CreateMaterial(Colors.White) };
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            model.Models.LoadChilds(reader.Read(path), model, mainWindow.ViewPort1);
            return model;
        }
    }
}
