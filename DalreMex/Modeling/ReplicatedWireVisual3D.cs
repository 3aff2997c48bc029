/*
 * Wraps an arch wire visual in a plain ModelVisual3D and carries a public Section number that
 * starts at 0.
 */
using DalreMex.Extensions;
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    class ReplicatedWireVisual3D : ModelVisual3D
    {
        public ReplicatedWireVisual3D(ArchWireVisual3D galronexVisual3D)
        {
            ArchWireVisual3D = galronexVisual3D;

        }

        public ArchWireVisual3D ArchWireVisual3D { get; set; }
        public int Section = 0;
    }
}
