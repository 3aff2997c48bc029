// Stand-in for HelixToolkit.Wpf's RotateManipulator (not served by any registry here): a ring that turns the target around Axis through Pivot.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class RotateManipulator : Manipulator
    {
        public static readonly DependencyProperty AxisProperty = DependencyProperty.Register(
            "Axis", typeof(Vector3D), typeof(RotateManipulator), new PropertyMetadata(new Vector3D(0, 0, 1), GeometryChanged));

        public static readonly DependencyProperty InnerDiameterProperty = DependencyProperty.Register(
            "InnerDiameter", typeof(double), typeof(RotateManipulator), new PropertyMetadata(1.6, GeometryChanged));

        public static readonly DependencyProperty PivotProperty = DependencyProperty.Register(
            "Pivot", typeof(Point3D), typeof(RotateManipulator), new PropertyMetadata(new Point3D()));

        private Vector3D? lastArm;

        public RotateManipulator()
        {
            Diameter = 2;
            UpdateGeometry();
        }

        public Vector3D Axis
        {
            get { return (Vector3D)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }

        public double InnerDiameter
        {
            get { return (double)GetValue(InnerDiameterProperty); }
            set { SetValue(InnerDiameterProperty, value); }
        }

        public Point3D Pivot
        {
            get { return (Point3D)GetValue(PivotProperty); }
            set { SetValue(PivotProperty, value); }
        }

        protected override MeshGeometry3D Tessellate()
        {
            var axis = Axis;
            axis.Normalize();
            var u = MeshBuilder.FindPerpendicular(axis);
            var v = Vector3D.CrossProduct(axis, u);
            double radius = (Diameter + InnerDiameter) / 4;
            var path = new List<Point3D>();
            for (int i = 0; i < 60; i++)
            {
                double a = 2 * Math.PI * i / 60;
                path.Add(Position + (u * Math.Cos(a) + v * Math.Sin(a)) * radius);
            }

            var builder = new MeshBuilder();
            builder.AddTube(path, Math.Max((Diameter - InnerDiameter) / 2, 0.01), 8, true);
            return builder.ToMesh();
        }

        protected override void OnDragStarted(Point3D origin, Vector3D direction)
        {
            lastArm = Arm(origin, direction);
        }

        protected override Transform3D OnDrag(Point3D origin, Vector3D direction)
        {
            var arm = Arm(origin, direction);
            if (arm == null || lastArm == null)
            {
                lastArm = arm;
                return null;
            }

            var axis = Axis;
            axis.Normalize();
            double angle = Vector3D.AngleBetween(lastArm.Value, arm.Value);
            if (Vector3D.DotProduct(Vector3D.CrossProduct(lastArm.Value, arm.Value), axis) < 0)
            {
                angle = -angle;
            }

            lastArm = arm;
            Value += angle;
            return new RotateTransform3D(new AxisAngleRotation3D(axis, angle), Pivot);
        }

        // From the pivot to where the mouse ray meets the ring's plane.
        private Vector3D? Arm(Point3D origin, Vector3D direction)
        {
            double along = Vector3D.DotProduct(direction, Axis);
            if (Math.Abs(along) < 1e-9)
            {
                return null;
            }

            var hit = origin + direction * (Vector3D.DotProduct(Position - origin, Axis) / along);
            var arm = hit - Pivot;
            arm -= Axis * (Vector3D.DotProduct(arm, Axis) / Axis.LengthSquared);
            return arm.Length > 1e-9 ? arm : (Vector3D?)null;
        }
    }
}
