/*
 * Contract for visuals that decide and apply their own visibility.
 */
namespace DalreMex.Aligners
{
    public interface IShowable
    {
        bool ShouldBeOnScreen { get; }
        void Show();
        bool IsHidden { get; set; }
    }
}
