// Stand-in for HelixToolkit.Wpf's TranslateManipulator (not served by any registry here): an arrow that moves the target along Direction.
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class TranslateManipulator : Manipulator
    {
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register(
            "Direction", typeof(Vector3D), typeof(TranslateManipulator), new PropertyMetadata(new Vector3D(1, 0, 0), GeometryChanged));

        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register(
            "Length", typeof(double), typeof(TranslateManipulator), new PropertyMetadata(2.0, GeometryChanged));

        private double lastOffset;
        private Point3D anchor;

        public TranslateManipulator()
        {
            UpdateGeometry();
        }

        public Vector3D Direction
        {
            get { return (Vector3D)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        public double Length
        {
            get { return (double)GetValue(LengthProperty); }
            set { SetValue(LengthProperty, value); }
        }

        // The point of the axis under the mouse during the last drag.
        public Point3D? MousePosition { get; set; }

        protected override MeshGeometry3D Tessellate()
        {
            var builder = new MeshBuilder();
            var direction = Direction;
            direction.Normalize();
            builder.AddArrow(Position, Position + direction * Length, Diameter, 2, 12);
            return builder.ToMesh();
        }

        protected override void OnDragStarted(Point3D origin, Vector3D direction)
        {
            anchor = Position;
            lastOffset = OffsetOnAxis(origin, direction) ?? 0;
        }

        protected override Transform3D OnDrag(Point3D origin, Vector3D direction)
        {
            var offset = OffsetOnAxis(origin, direction);
            if (offset == null)
            {
                return null;
            }

            double delta = offset.Value - lastOffset;
            lastOffset = offset.Value;
            Value += delta;
            var axis = Direction;
            axis.Normalize();
            MousePosition = anchor + axis * offset.Value;
            return new TranslateTransform3D(axis * delta);
        }

        // Where along the axis (from where the drag began) the mouse ray passes closest; null when the ray runs along the axis.
        private double? OffsetOnAxis(Point3D origin, Vector3D direction)
        {
            var axis = Direction;
            axis.Normalize();
            var w = origin - anchor;
            double b = Vector3D.DotProduct(axis, direction);
            double denominator = 1 - b * b;
            if (Math.Abs(denominator) < 1e-9)
            {
                return null;
            }

            return (Vector3D.DotProduct(w, axis) - Vector3D.DotProduct(w, direction) * b) / denominator;
        }
    }
}
