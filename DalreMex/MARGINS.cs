namespace DalreMex
{
    /// <summary>
    /// Structs lay out sequentially by default, keeping the four ints in declared order.
    /// </summary>
    public struct MARGINS
    {
        public int cxLeftWidth;      // width of left border that retains its size
        public int cxRightWidth;     // width of right border that retains its size
        public int cyTopHeight;      // height of top border that retains its size
        public int cyBottomHeight;   // height of bottom border that retains its size
    }
}
