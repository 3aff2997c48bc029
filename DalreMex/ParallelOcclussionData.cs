using System.Collections.Generic;
using DalreMex.Modeling;

namespace DalreMex
{
    /// <summary>
    /// A tooth and the visuals of the opposite arch it meets, for the occlusogram.
    /// </summary>
    public class ParallelOcclussionData
    {
        public ToothGalronexVisual3D Tooth { get; set; }

        /// <summary>
        /// This may be a deferred query; materialize it if it is enumerated more than once.
        /// </summary>
        public IEnumerable<GalronexVisual3D> Intersections { get; set; }
    }
}
