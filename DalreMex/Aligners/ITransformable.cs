/*
 * Contract for visuals with a pre-treatment transform and a final one.
 */
using System.Windows.Media.Media3D;

namespace DalreMex.Aligners
{
    public interface ITransformable
    {
        Transform3D PreTreatmentTransform3D { get; set; }

        Transform3D GetFinalTransform();
        void UpdateTransform();
    }
}
