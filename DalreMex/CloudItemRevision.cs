/*
 * Holds an object identifier paired with a revision value of any type.
 */
namespace DalreMex
{
    public class CloudItemRevision
    {
        public string ObjectID { get; set; }
        public object Revision { get; set; }

    }
}
