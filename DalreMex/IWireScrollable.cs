namespace DalreMex
{
    /// <summary>
    /// A visual that slides along the arch wire.
    /// </summary>
    public interface IWireScrollable
    {
        /// <summary>
        /// Moves the item by delta; bracketOnly defaults to false.
        /// </summary>
        void Scroll(int delta, bool isShiftDown, bool bracketOnly = false);
    }
}
