/*
 * Holds a tooth visual and a 3D transform together as two settable properties.
 */
namespace DalreMex.Modeling
{
    public class GumLastRefreshData
    {

        public ToothGalronexVisual3D ToothGalronexVisual3D { get; set; }
        public System.Windows.Media.Media3D.Transform3D Transform3D { get; set; }
    }

    
}
