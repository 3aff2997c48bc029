/*
 * Declares a ModelVisual3D subtype that adds nothing but a parameterless constructor.
 */
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    public class SmilePhotoPlaneVisual : ModelVisual3D
    {
        public SmilePhotoPlaneVisual() : base()
        {
        }
    }
}
