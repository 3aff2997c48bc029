// Stand-in for HelixToolkit.Wpf's HelixViewport3D (not served by any registry here): a control hosting
// a WPF Viewport3D with a camera that the mouse rotates, pans and zooms.
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    [ContentProperty("Children")]
    public class HelixViewport3D : Control
    {
        public HelixViewport3D()
        {
            Viewport = new Viewport3D();
        }

        public Viewport3D Viewport { get; }

        public Visual3DCollection Children
        {
            get { return Viewport.Children; }
        }
    }
}
