/*
 * Contract for objects tied to one tooth and an arch.
 */
using DalreMex.Modeling;

namespace DalreMex.Aligners
{
    public interface IHaveTooth
    {
        ToothGalronexVisual3D MyTooth { get; set; }

        TheModel.Arches Arch { get; }
    }
}
