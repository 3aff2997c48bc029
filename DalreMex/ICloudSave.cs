/*
 * Contract for objects with an ObjectId that produce, load and remove cloud revisions.
 */
using DalreMex.Modeling;

namespace DalreMex
{
    interface ICloudSaveable
    {
        string ObjectId { get; set; }
        CloudItemRevision GetCloudRevision();

        void LoadCloudRevision(object revision);

        void RemoveCloudRevision();
    }
}
