namespace DalreMex.Modeling
{
    /// <summary>
    /// The side of the arch wire a WireManipulatorVisual3D handle controls.
    /// </summary>
    public enum ManipulatorType
    {
        /// <summary>
        /// Left is 0, so an unset ManipulatorType reads as Left.
        /// </summary>
        Left,
        Right
    }
}
