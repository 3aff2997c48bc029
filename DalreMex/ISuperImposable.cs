/*
 * Contract giving a per-section transform and whether the object is shown.
 */
using System.Windows.Media.Media3D;

namespace DalreMex
{
    interface ISuperImposable
    {
        Transform3D SimulatedPreTreatmenTransform3D(int section);

        bool OnScreen { get; }
    }
}
