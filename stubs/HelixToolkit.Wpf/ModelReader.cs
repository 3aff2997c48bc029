// Stand-in for HelixToolkit.Wpf's ModelReader (not served by any registry here): base of the model file readers.
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public abstract class ModelReader
    {
        public Material DefaultMaterial { get; set; }

        public abstract Model3DGroup Read(string path);
    }
}
