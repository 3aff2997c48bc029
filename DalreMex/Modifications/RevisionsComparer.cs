/*
 * Treats two revisions as equal when their Visual3D values are equal and hashes by that visual, so
 * sets and lookups group revisions per visual.
 */
using System.Collections.Generic;

namespace DalreMex.Modifications
{
    public class RevisionsComparer : IEqualityComparer<IRevision>
    {
        public bool Equals(IRevision x, IRevision y)
        {
            return Equals(x.Visual3D, y.Visual3D);
        }

        public int GetHashCode(IRevision obj)
        {
            return obj.Visual3D.GetHashCode();
        }
    }
}
