/*
 * One marker entry: when BracketHit is null, BracketPoints reads the vertex at GeometryPosition
 * instead.
 */
using DalreMex.Extensions;

namespace DalreMex.Modifications
{
    public class MarkerPoint
    {
        public int Index { get; set; }
        public int GeometryPosition { get; set; }
        public BracketHit BracketHit { get; set; }
    }
}
