/*
 * Eight directions plus an Unasigned value for no direction.
 */
namespace DalreMex
{
    public enum Direction
    {
        Up,
        Down,
        Left,
        Right,
        UpRight,
        UpLeft,
        DownRight,
        DownLeft,
        Unasigned,
    }
}
