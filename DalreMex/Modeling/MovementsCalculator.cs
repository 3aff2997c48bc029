/*
 * Measures how far a tooth moves between two placements by tracking six extreme points of its
 * mesh. Initialize maps the tooth's positions into its axis-local frame and stores the points with
 * the smallest and largest X, Y and Z in the public fields. CalculateSpeed sends each stored point
 * back through the axis transform and then through a before and an after transform, and reports
 * the largest of the six displacements rounded to two decimals. CalculateSpeed2 does the same, but
 * picks its extremes from a point set the caller supplies.
 */
using DalreMex.Extensions;

using HelixToolkit.Wpf;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    public class MovementsCalculator
    {

        /// <summary>
        /// Extreme points in axis-local coordinates: A, B and C have the smallest X, Y and Z, and
        /// A1, B1 and C1 the largest. They stay at the origin until Initialize succeeds, and the
        /// speed methods treat A at the origin as not yet computed.
        /// </summary>
        public Point3D A;
        public Point3D B;
        public Point3D C;
        public Point3D A1;
        public Point3D B1;
        public Point3D C1;
        public ToothGalronexVisual3D MyTooth { get; set; }

        public MovementsCalculator(ToothGalronexVisual3D myTooth)
        {
            MyTooth = myTooth;
            Initialize();
        }
        /// <summary>
        /// Picks the extremes from transformedPositions in their own coordinates, then sends each
        /// one through the axis transform and through both the previous section's simulated
        /// pre-treatment transform and the tooth's final transform. The locals A to C1 shadow the
        /// fields, so the stored points stay unchanged. An empty collection makes First throw
        /// InvalidOperationException.
        /// </summary>
        public double CalculateSpeed2(Point3DCollection transformedPositions)
        {
            var axisTransform = MyTooth.GetAxisTransform3D();
            // The previous section is the largest aligner key strictly below the current section,
            // or the key type's default when no key is smaller; for keys 0, 3 and 6 and section 6
            // this gives 3.
            var previousSection = MyTooth.Aligners.Keys.OrderByDescending(p => p).FirstOrDefault(p => p < MyTooth.MainWindow.MainViewModel.ModelStatus.Section);
            var myPreInverseTransform = MyTooth.SimulatedPreTreatmenTransform3D(previousSection);

            Point3D A = myPreInverseTransform.Transform(axisTransform.Transform(transformedPositions.OrderBy ( p => p.X).First()));
            Point3D B = myPreInverseTransform.Transform(axisTransform.Transform(transformedPositions.OrderBy ( p => p.Y).First()));
            Point3D C = myPreInverseTransform.Transform(axisTransform.Transform(transformedPositions.OrderBy ( p => p.Z).First()));
            Point3D A1 = myPreInverseTransform.Transform(axisTransform.Transform(transformedPositions.OrderByDescending ( p => p.X).First()));
            Point3D B1 = myPreInverseTransform.Transform(axisTransform.Transform(transformedPositions.OrderByDescending ( p => p.Y).First()));
            Point3D C1 = myPreInverseTransform.Transform(axisTransform.Transform(transformedPositions.OrderByDescending ( p => p.Z).First()));


            var postInverseTransform = MyTooth.FinalTransform3D ;
            Point3D D = postInverseTransform .Transform(axisTransform.Transform(transformedPositions.OrderBy(p => p.X).First()));
            Point3D E = postInverseTransform .Transform(axisTransform.Transform(transformedPositions.OrderBy(p => p.Y).First()));
            Point3D F = postInverseTransform .Transform(axisTransform.Transform(transformedPositions.OrderBy(p => p.Z).First()));
            Point3D D1 = postInverseTransform .Transform(axisTransform.Transform(transformedPositions.OrderByDescending(p => p.X).First()));
            Point3D E1 = postInverseTransform .Transform(axisTransform.Transform(transformedPositions.OrderByDescending(p => p.Y).First()));
            Point3D F1 = postInverseTransform .Transform(axisTransform.Transform(transformedPositions.OrderByDescending(p => p.Z).First()));

            var list = new List<double>()
            {
                /// We use 6 points to approximate the movement. If we only used the first 3, this is correct for translation, but for rotations it can get the rotation right but the speed wrong. 
                Point3DExtensions.DistanceTo(A,D),
                Point3DExtensions.DistanceTo(B,E),
                Point3DExtensions.DistanceTo(C,F),
               Point3DExtensions.DistanceTo(A1,D1),
                Point3DExtensions.DistanceTo(B1,E1),
                Point3DExtensions.DistanceTo(C1,F1),
            };
            // Only the largest displacement counts: distances 0.4, 1.2345 and 0.9 give 1.23.
            return Math.Round(list.Max(), 2);

        }
        public double CalculateSpeed()
        {
            if (A == default(Point3D))
                Initialize();
            // If Initialize could not run because the tooth has no axis transform, A stays at the
            // origin and the speed is reported as 0.
            if (A == default(Point3D))
                return 0;
            var previousSection = MyTooth.Aligners.Keys.OrderByDescending(p => p).FirstOrDefault(p => p < MyTooth.MainWindow.MainViewModel.ModelStatus.Section);
            return CalculateSpeed(MyTooth.SimulatedPreTreatmenTransform3D(previousSection), MyTooth.FinalTransform3D);
            
        }
        public double CalculateSpeed(Transform3D preTransform, Transform3D postTransform)
        {

            // A null preTransform is treated as identity, so the before positions are just the
            // axis-mapped points.
            if (preTransform == null)
                preTransform = Transform3D.Identity;
            if (A == default(Point3D))
                Initialize();
            if (A == default(Point3D))
                return 0;
            var axisTransform = MyTooth.GetAxisTransform3D();
            Point3D D = preTransform.Transform(axisTransform.Transform( A));
            Point3D E = preTransform.Transform(axisTransform.Transform( A1));
            Point3D F = preTransform.Transform(axisTransform.Transform( B));
            Point3D G = preTransform.Transform(axisTransform.Transform( B1));
            Point3D H = preTransform.Transform(axisTransform.Transform( C));
            Point3D I = preTransform.Transform(axisTransform.Transform( C1));

            Point3D A2 = postTransform.Transform(axisTransform.Transform(A));
            Point3D B2 = postTransform.Transform(axisTransform.Transform(B));
            Point3D C2 = postTransform.Transform(axisTransform.Transform(C));
            Point3D D2 = postTransform.Transform(axisTransform.Transform(A1));
            Point3D E2 = postTransform.Transform(axisTransform.Transform(B1));
            Point3D F2 = postTransform.Transform(axisTransform.Transform(C1));

           

            var list = new List<double>()
            {
                Point3DExtensions.DistanceTo(D, A2),
                Point3DExtensions.DistanceTo(F, B2),
                Point3DExtensions.DistanceTo(H, C2),
                Point3DExtensions.DistanceTo(E, D2),
                Point3DExtensions.DistanceTo(G, E2),
                Point3DExtensions.DistanceTo(I, F2),
            };
            return Math.Round(list.Max(), 2);


        }



        public void Initialize()
        {
            var axisTransform = MyTooth.GetAxisTransform3D();
            // Without an axis transform the fields keep their current values, which are still the
            // origin on a first call.
            if (axisTransform == null)
                return;

            // Applying the inverse of the axis transform expresses the mesh in the tooth's own
            // axis frame, so the speed methods can reapply the axis transform and then each
            // placement.
            var transformed = HelixToolkit.Wpf.Visual3DHelper.TransformGeometry(MyTooth.Geometry.Positions.ToList(), (Transform3D)axisTransform.Inverse);
            var geometry = transformed.Geometry.ToMeshGeometry3D();
            var positions = geometry.Positions;
            // OrderBy is stable, so on a tie the earliest position in the mesh wins; an empty mesh
            // makes First throw.
            A = positions.OrderBy(p => p.X).First();
            B = positions.OrderBy(p => p.Y).First();
            C = positions.OrderBy(p => p.Z).First();
            A1 = positions.OrderByDescending(p => p.X).First();
            B1 = positions.OrderByDescending(p => p.Y).First();
            C1 = positions.OrderByDescending(p => p.Z).First();
        }








    }
}
