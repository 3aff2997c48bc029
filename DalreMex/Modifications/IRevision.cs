using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace DalreMex.Modifications
{
    /// <summary>
    /// A doctor's revision of a visual: its note, its transform and its manipulator.
    /// </summary>
    public interface IRevision
    {
        Visual3D Visual3D { get; set; }

        Transform3D Transform { get; set; }

        CombinedManipulator Manipulator { get; set; }

        /// <summary>
        /// This has only a getter, so the implementer decides when the note window exists.
        /// </summary>
        ToothRevision ToothRevision { get; }

        double RevisionNumber { get; set; }
    }
}
