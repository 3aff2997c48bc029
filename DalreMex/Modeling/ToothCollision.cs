/*
 * Computes collision values between a tooth and its distal and mesial neighbours for each section,
 * caching them with the transforms they were computed at. GetCollision first makes sure this tooth
 * and both neighbours hold a record for the section, then runs the distal step and the mesial
 * step. Each step returns early when the stored transforms still match, copies the neighbour's
 * opposite-side value when that neighbour's record is current, and otherwise calls
 * CalculateCollission and writes the result into both teeth's records. Triangulate keeps one
 * collision shape per section, cached by transform. CalculateCollission also draws contact and
 * axis markers in the tooth's viewport.
 */
using System.Collections.Generic;
using System.Linq;
using DalreMex.Extensions;
using DigitalRune.Geometry;
using DigitalRune.Geometry.Collisions;
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;
using DigitalRune.Geometry.Shapes;


namespace DalreMex.Modeling
{
    public class ToothCollision
    {
        private readonly ToothGalronexVisual3D MyTooth;
        /// <summary>
        /// Marker visuals this instance last added to the viewport. CalculateCollission removes
        /// them before adding new ones, so markers from earlier calls do not pile up.
        /// </summary>
        private readonly List<Visual3D> debugMarkers = new List<Visual3D>();

        public ToothCollision(ToothGalronexVisual3D toothGalronexVisual3D)
        {
            MyTooth = toothGalronexVisual3D;
            CalculatedCollisions = new Dictionary<int, ToothCollisionData>();
            TriangulatedTooth = new Dictionary<int, TriangulatedData>();
        }

        public IDictionary<int, TriangulatedData> TriangulatedTooth { get; set; }
        public Dictionary<int, ToothCollisionData> CalculatedCollisions { get; set; }

        public ToothCollisionData GetCollision(int section)
        {
            // Records must exist for the neighbours too. The distal and mesial steps index the
            // neighbours' CalculatedCollisions[section] directly and would throw
            // KeyNotFoundException otherwise.
            AddSection(section);
            var toothCollision = CalculatedCollisions[section];

            CalculateDistalCollission(section);
            CalculateMesialCollission(section);
            // Transform3D is stored only after both steps because IsDistalUpdated and
            // IsMesialUpdated both compare against it. Storing it between the steps would make the
            // mesial step treat a stale mesial value as current after this tooth moved.
            toothCollision.Transform3D = MyTooth.SimulatedPreTreatmenTransform3D(section).Value;
            return toothCollision;
        }
        
        /// <summary>
        /// Returns true when this tooth's transform for the section equals the stored Transform3D
        /// and either there is no distal neighbour or the neighbour's transform equals the stored
        /// DistalTransform3D. Matrix3D equality compares every element.
        /// </summary>
        private bool IsDistalUpdated(int section)
        {
            if (MyTooth.SimulatedPreTreatmenTransform3D(section).Value ==
                CalculatedCollisions[section].Transform3D)
            {
                if (MyTooth.DistalTooth == null)
                {
                    return true;
                }
                if (MyTooth.DistalTooth.SimulatedPreTreatmenTransform3D(section).Value ==
                    CalculatedCollisions[section].DistalTransform3D)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mesial counterpart of IsDistalUpdated. It is also called on a neighbour to decide
        /// whether that neighbour's mesial value can be reused as this tooth's distal value.
        /// </summary>
        private bool IsMesialUpdated(int section)
        {
            if (MyTooth.SimulatedPreTreatmenTransform3D(section).Value ==
                CalculatedCollisions[section].Transform3D)
            {
                if (MyTooth.MesialTooth == null)
                {
                    return true;
                }
                if (MyTooth.MesialTooth.SimulatedPreTreatmenTransform3D(section).Value ==
                    CalculatedCollisions[section].MesialTransform3D)
                {
                    return true;
                }
            }
            return false;
        }

        private void AddSection(int section)
        {
            if (!CalculatedCollisions.ContainsKey(section))
            {
                CalculatedCollisions.Add(section, new ToothCollisionData());
            }

            if (MyTooth.DistalTooth!=null && !MyTooth.DistalTooth.ToothCollision.CalculatedCollisions.ContainsKey(section))
            {
                MyTooth.DistalTooth.ToothCollision.CalculatedCollisions.Add(section, new ToothCollisionData());
            }

            if (MyTooth.MesialTooth != null && !MyTooth.MesialTooth.ToothCollision.CalculatedCollisions.ContainsKey(section))
            {
                MyTooth.MesialTooth.ToothCollision.CalculatedCollisions.Add(section, new ToothCollisionData());
            }
        }

        private void CalculateDistalCollission(int section)
        {

            if (IsDistalUpdated(section))
            {
                return;
            }


            // When the distal neighbour's mesial record is current, its value is copied rather
            // than recomputed.
            if (MyTooth.DistalTooth!=null &&  MyTooth.DistalTooth.ToothCollision.IsMesialUpdated(
                section)
                )
            {
                CalculatedCollisions[section].DistalTransform3D =
                    MyTooth.DistalTooth.SimulatedPreTreatmenTransform3D(section).Value;
                CalculatedCollisions[section].DistalCollision =
                    MyTooth.DistalTooth.ToothCollision.CalculatedCollisions[section].MesialCollision;
            }
            else
            {
                if (MyTooth.DistalTooth != null)
                {
                    // Otherwise the pair is computed here, and the value is also written into the
                    // distal neighbour's mesial record, so both records of the pair hold the same
                    // number.
                    CalculatedCollisions[section].DistalTransform3D =
                        MyTooth.DistalTooth.SimulatedPreTreatmenTransform3D(section).Value;
                    CalculatedCollisions[section].DistalCollision = CalculateCollission(section, MyTooth,
                        MyTooth.DistalTooth);

                    MyTooth.DistalTooth.ToothCollision.CalculatedCollisions[section].MesialTransform3D =
                        MyTooth.DistalTooth.SimulatedPreTreatmenTransform3D(section).Value;
                    MyTooth.DistalTooth.ToothCollision.CalculatedCollisions[section].MesialCollision =
                        CalculatedCollisions[section].DistalCollision;
                }
                else
                {
                    // With no distal neighbour, the collision is 0 and the identity matrix is
                    // stored as the neighbour transform.
                    CalculatedCollisions[section].DistalTransform3D =
                        Transform3D.Identity.Value;
                    CalculatedCollisions[section].DistalCollision = 0;
                }
            }
        }


       
        /// <summary>
        /// Both teeth are triangulated at the section's transform through their own cached
        /// Triangulate, wrapped as CollisionObjects in one CollisionDomain, and queried for
        /// contacts. Each contact's point on object A is drawn as a small blue sphere of radius
        /// 0.1.
        /// </summary>
        public double CalculateCollission(int section,
            ToothGalronexVisual3D objectA,
            ToothGalronexVisual3D objectB)
        {

            var geometricObjectA = objectA.ToothCollision.Triangulate(section);
            var geometricObjectB = objectB.ToothCollision.Triangulate(section);



            var collObjectA = new CollisionObject(geometricObjectA);
            var collObjectB = new CollisionObject(geometricObjectB);

            var collisionDetection = new CollisionDetection();

            var collisionDomain = new CollisionDomain(collisionDetection);

            collisionDomain.CollisionObjects.Add(collObjectA);
            collisionDomain.CollisionObjects.Add(collObjectB);




            var distance = collisionDetection.GetContacts(collObjectA, collObjectB);

            double maxDistance = 0;
            MeshBuilder mb = new MeshBuilder();
            if (distance != null)
            {
                foreach (var item in distance)
                {
                    mb.AddEllipsoid(new Point3D(item.PositionAWorld.X,
                        item.PositionAWorld.Y,
                        item.PositionAWorld.Z),
                        0.1, 0.1, 0.1, 20, 10);
                    if (item.PenetrationDepth > maxDistance)
                    {
                        maxDistance = item.PenetrationDepth;
                    }
                }
            }

            // Only this instance's markers from its previous call are removed; markers added
            // through other teeth's ToothCollision stay in the viewport.
            foreach (var marker in debugMarkers)
            {
                MyTooth.GalronexViewPort.Children.Remove(marker);
            }
            debugMarkers.Clear();
            var contactMarker = mb.ToModelVisual3D(Materials.Blue);
            MyTooth.GalronexViewPort.Children.Add(contactMarker);
            debugMarkers.Add(contactMarker);

            mb = new MeshBuilder();

            // The mesh is brought into the tooth's axis frame with the inverse axis transform, so
            // the point with the largest Z there lies furthest along that frame's Z direction.
            // That point is then mapped back by the axis transform and placed with
            // FinalTransform3D.
            var axisO = MyTooth.GetAxisTransform3D();
            var geometry = Visual3DHelper.TransformGeometry(MyTooth.Geometry.Positions.ToList(), (Transform3D)axisO.Inverse);

            var middlePointAxis =
               MyTooth.FinalTransform3D.Transform(
                axisO.Transform(geometry.Geometry.ToMeshGeometry3D().Positions.OrderByDescending(p => p.Z).First()));

            mb.AddEllipsoid(middlePointAxis, 0.1, 0.1, 0.1, 20, 10);
            var axisMarker = mb.ToModelVisual3D(Materials.Blue);
            MyTooth.GalronexViewPort.Children.Add(axisMarker);
            debugMarkers.Add(axisMarker);



            var value = 0d;
            return value;
        }

        private void CalculateMesialCollission(int section)
        {

            if (IsMesialUpdated(section))
            {
                return;
            }



            // Same logic as the distal step, with the neighbour's distal record supplying or
            // receiving the value.
            if (MyTooth.MesialTooth!=null && MyTooth.MesialTooth.ToothCollision.IsDistalUpdated(
                section) 
                )
            {
                CalculatedCollisions[section].MesialTransform3D =
                    MyTooth.MesialTooth.SimulatedPreTreatmenTransform3D(section).Value;
                CalculatedCollisions[section].MesialCollision =
                    MyTooth.MesialTooth.ToothCollision.CalculatedCollisions[section].DistalCollision;
            }
            else
            {
                if (MyTooth.MesialTooth != null)
                {
                    CalculatedCollisions[section].MesialTransform3D =
                        MyTooth.MesialTooth.SimulatedPreTreatmenTransform3D(section).Value;
                    CalculatedCollisions[section].MesialCollision = CalculateCollission(
                        section,
                        MyTooth,
                        MyTooth.MesialTooth);

                    MyTooth.MesialTooth.ToothCollision.CalculatedCollisions[section].DistalTransform3D =
                        MyTooth.MesialTooth.SimulatedPreTreatmenTransform3D(section).Value;
                    MyTooth.MesialTooth.ToothCollision.CalculatedCollisions[section].DistalCollision =
                        CalculatedCollisions[section].MesialCollision;
                }
                else
                {
                    CalculatedCollisions[section].MesialTransform3D =
                        Transform3D.Identity.Value;
                    CalculatedCollisions[section].MesialCollision = 0;
                }
            }
        }

        /// <summary>
        /// Builds the collision shape at the tooth's transform for the section and reuses it while
        /// that transform is unchanged. A different transform triggers a new triangulation and
        /// updates the stored matrix, so each section keeps exactly one shape.
        /// </summary>
        public GeometricObject Triangulate(int section)
        {
            if (!TriangulatedTooth.ContainsKey(section))
            {
                TriangulatedTooth.Add(section, new TriangulatedData
                {
                    GeometricObject = MyTooth.Triangulate(MyTooth.SimulatedPreTreatmenTransform3D(section)),
                    Transform3D = MyTooth.SimulatedPreTreatmenTransform3D(section).Value
                });
            }
            else if (TriangulatedTooth[section].Transform3D != MyTooth.SimulatedPreTreatmenTransform3D(section).Value)
            {
                TriangulatedTooth[section].GeometricObject =
                    MyTooth.Triangulate(MyTooth.SimulatedPreTreatmenTransform3D(section));
                TriangulatedTooth[section].Transform3D = MyTooth.SimulatedPreTreatmenTransform3D(section).Value;
            }

            return TriangulatedTooth[section].GeometricObject;
        }
    }

    /// <summary>
    /// Cache entry that pairs a collision shape with the transform matrix it was built for.
    /// </summary>
    public class TriangulatedData
    {
        public GeometricObject GeometricObject { get; set; }
        public Matrix3D Transform3D { get; set; }
    }

    /// <summary>
    /// Per-section record holding this tooth's transform as last stored by GetCollision and, for
    /// each side, the collision value and the neighbour transform stored with it.
    /// </summary>
    public class ToothCollisionData
    {
        public Matrix3D Transform3D { get; set; }

        public double DistalCollision { get; set; }

        public Matrix3D DistalTransform3D { get; set; }

        public double MesialCollision { get; set; }

        public Matrix3D MesialTransform3D { get; set; }
    }

    public class ToothPenetrationData
    {
        public bool Mesial { get; set; }
        public Matrix3D Transformation { get; set; }
        public Matrix3D SideTransformation { get; set; }
        public double Penetration { get; set; }
        public bool SelfCalculated { get; set; }
        public Point3D? MiddlePoint { get; set; }
    }
}
