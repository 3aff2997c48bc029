using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    /// <summary>
    /// A tooth of the lower arch.
    /// </summary>
    public class LowerToothGalronexVisual3D : ToothGalronexVisual3D
    {
        /// <summary>
        /// Forwards every argument to ToothGalronexVisual3D unchanged and adds no behaviour of its
        /// own.
        /// </summary>
        public LowerToothGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content)
            : base(index, parentTheModel, galronexViewPort, content)
        {
        }
    }
}
