/*
 * A distinct tube type, letting marker tubes be found by type.
 */
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace DalreMex.Modeling
{
    public class MarkerTube : TubeVisual3D
    {
        public MarkerTube()
        {

        }
    }
}
