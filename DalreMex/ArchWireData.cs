/*
 * Serializable data contract for an arch wire: left and right manipulator point sets, a plane
 * transform, and the user name and date stored with it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Media.Media3D;

namespace DalreMex
{
    [DataContract]
    public class ArchWireData
    {

        [DataMember]
        public IEnumerable<Point3D> LeftManipulators { get; set; }

        [DataMember]
        public IEnumerable<Point3D> RightManipulators { get; set; }

        [DataMember]
        public Matrix3D PlaneTransform { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public DateTime SavedDate { get; set; }
    
    }
}
