/*
 * Defines a rectangular-tube visual whose two constructor values are passed straight to its base,
 * plus a settable reference to a wire visual.
 */
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace DalreMex.Modeling
{
    public class ArchWireVisual3D : RectangularTubeVisual3D
    {
        #region Constructors

        public ArchWireVisual3D(double x, double y)
            : base(x, y)
        {
        }

        #endregion

        public WireGalronexVisual3D Wire { get; set; }
    }
}
