/*
 * Contract for a jig that can be displayed by calling Show.
 */
namespace DalreMex
{
    public interface IJig
    {
        void Show();
    }
}
