/*
 * Plain data holders: one groups texture coordinates, a transform and a list of visual/transform
 * pairs, and the other pairs a single visual with its transform.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    public class Intersection
    {
        public PointCollection TextureCoordinates { get; set; }
        public Transform3D Transform3D { get; set; }
        public List<VisualTransformation> OpositVisualTransformation { get; set; }
    }

    public class VisualTransformation {
        public GalronexVisual3D GalronexVisual3D { get; set; }
        public Transform3D Transform3D { get; set; }
    }
}
