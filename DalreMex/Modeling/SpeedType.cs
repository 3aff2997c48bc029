namespace DalreMex.Modeling
{
    /// <summary>
    /// Which part of the movement Aligner.CalculateSpeed measures.
    /// </summary>
    public enum SpeedType
    {
        /// <summary>
        /// Combined is 0, so an unset SpeedType reads as Combined.
        /// </summary>
        Combined,
        RotationAngulation,
        Translation
    }
}
