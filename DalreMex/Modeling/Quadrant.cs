namespace DalreMex.Modeling
{
    /// <summary>
    /// The side of the arch a tooth or bracket is on.
    /// </summary>
    public enum Quadrant
    {
        /// <summary>
        /// Left is 0, so an unset Quadrant reads as Left.
        /// </summary>
        Left,
        Right
    }
}
