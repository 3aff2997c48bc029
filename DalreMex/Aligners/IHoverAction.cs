/*
 * Contract for objects that react to a hover change.
 */
namespace DalreMex.Aligners
{
    public interface IHoverAction
    {
        void ChangeHover(bool hover);
    }
}
