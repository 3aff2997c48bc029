/*
 * Contract for objects that carry a settable string ObjectId.
 */
namespace DalreMex
{
    public interface IId
    {
        string ObjectId { get; set; }
    }
}
