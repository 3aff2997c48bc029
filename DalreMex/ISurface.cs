using System.Windows.Media.Media3D;
using DalreMex.Modifications;

namespace DalreMex
{
    /// <summary>
    /// Something laid onto the tooth surface (bracket or attachment).
    /// </summary>
    public interface ISurface
    {
        Transform3D Transform { get; set; }

        /// <summary>
        /// Placement of the item on the tooth and its bracket points.
        /// </summary>
        BracketPoints BracketPoints { get; set; }
    }
}
