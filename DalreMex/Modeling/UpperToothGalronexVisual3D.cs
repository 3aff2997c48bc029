using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    /// <summary>
    /// A tooth of the upper arch.
    /// </summary>
    public class UpperToothGalronexVisual3D : ToothGalronexVisual3D
    {
        /// <summary>
        /// Everything goes to the base constructor; only the type differs.
        /// </summary>
        public UpperToothGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content)
            : base(index, parentTheModel, galronexViewPort, content)
        {
        }
    }
}
