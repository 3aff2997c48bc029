/*
 * Derives from ModelVisual3D without adding any members, so it behaves exactly like its base.
 */
using System.Windows.Media.Media3D;

namespace DalreMex
{
    internal class SuperImposedModelVisual3D : ModelVisual3D
    {
    }
}
