/*
 * Contract for visuals with colour, opacity, material and hover state, a Paint method, and
 * handlers for viewport hover and view-model opacity events.
 */
using HelixToolkit.Wpf;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DalreMex.Aligners
{
    public interface IPaintable
    {
        Color Color { get; }

        double Opacity { get; }

        Material Material { get; set; }

        bool IsHover { get; set; }

        void Paint();

        void GalronexViewPort_VisualHover(object sender, VisualSelectedEventArgs e);

        void MainViewModel_OpacityChanged(object sender, OpacityEventArgs e);

        
    }
}
