using DalreMex.Modeling;

namespace DalreMex
{
    public static class TheTooth
    {
        /// <summary>
        /// The quadrants a tooth's ToothQuadrant is compared with; Upper is the first quadrant of the
        /// dental numbering (upper right).
        /// </summary>
        public static class ToothQuadrants
        {
            /// <summary>
            /// This compares by value, so a tooth in Quadrant.Right counts as Upper.
            /// </summary>
            public const Quadrant Upper = Quadrant.Right;
        }
    }
}
