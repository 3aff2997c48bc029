/*
 * Contract for objects that save themselves and return a bool from Save.
 */
namespace DalreMex.Modifications
{
    public interface ISaveable
    {
        bool Save();
    }
}
