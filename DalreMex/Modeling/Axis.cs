namespace DalreMex.Modeling
{
    /// <summary>
    /// The axis a measurement bar measures along (BoxBarUpdatedEventArgs).
    /// </summary>
    public enum Axis
    {
        /// <summary>
        /// The members number 0, 1, 2 in this order, so reordering changes any value cast to or
        /// from int.
        /// </summary>
        X,
        Y,
        Z
    }
}
