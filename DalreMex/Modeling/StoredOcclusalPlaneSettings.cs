/*
 * Holds a matrix transform together with a map from integer keys to double values.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    public class StoredOcclussionPoint
    {
        public Matrix3D Transform3D { get; set; }
        public Dictionary<int, double> Data { get; set; }        
    }        
}
