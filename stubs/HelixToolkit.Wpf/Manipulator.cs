// Stand-in for HelixToolkit.Wpf's Manipulator (not served by any registry here): a 3D handle whose drag changes TargetTransform.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public abstract class Manipulator : UIElement3D
    {
        public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register(
            "Material", typeof(Material), typeof(Manipulator), new PropertyMetadata(null, (d, e) => ((Manipulator)d).model.Material = (Material)e.NewValue));

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Color), typeof(Manipulator), new PropertyMetadata(Colors.Gray, (d, e) => ((Manipulator)d).Material = MaterialHelper.CreateMaterial((Color)e.NewValue)));

        public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register(
            "Diameter", typeof(double), typeof(Manipulator), new PropertyMetadata(0.2, GeometryChanged));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(Point3D), typeof(Manipulator), new PropertyMetadata(new Point3D(), GeometryChanged));

        public static readonly DependencyProperty TargetTransformProperty = DependencyProperty.Register(
            "TargetTransform", typeof(Transform3D), typeof(Manipulator), new PropertyMetadata(null));

        private readonly GeometryModel3D model = new GeometryModel3D();
        private Viewport3D viewport;

        protected Manipulator()
        {
            Visual3DModel = model;
            Material = MaterialHelper.CreateMaterial(Color);
        }

        // Raised after a drag step with the step's own transform.
        internal event Action<Manipulator, Transform3D> Transformed;

        public Material Material
        {
            get { return (Material)GetValue(MaterialProperty); }
            set { SetValue(MaterialProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double Diameter
        {
            get { return (double)GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }

        public Point3D Position
        {
            get { return (Point3D)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public Transform3D TargetTransform
        {
            get { return (Transform3D)GetValue(TargetTransformProperty); }
            set { SetValue(TargetTransformProperty, value); }
        }

        // The sum of all drag steps: distance along the arrow, or degrees around the ring.
        public double Value { get; set; }

        internal Viewport3D FallbackViewport { get; set; }

        protected static void GeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Manipulator)d).UpdateGeometry();
        }

        protected void UpdateGeometry()
        {
            model.Geometry = Tessellate();
        }

        protected abstract MeshGeometry3D Tessellate();

        // Starts a drag at the given ray (in the manipulator's own space).
        protected abstract void OnDragStarted(Point3D origin, Vector3D direction);

        // Continues a drag; returns the step's transform or null.
        protected abstract Transform3D OnDrag(Point3D origin, Vector3D direction);

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            viewport = Viewport3DHelper.GetViewport(this) ?? FallbackViewport;
            Point3D origin;
            Vector3D direction;
            if (viewport != null && GetRay(e, out origin, out direction))
            {
                OnDragStarted(origin, direction);
                CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point3D origin;
            Vector3D direction;
            if (!IsMouseCaptured || !GetRay(e, out origin, out direction))
            {
                return;
            }

            var step = OnDrag(origin, direction);
            if (step != null)
            {
                TargetTransform = Transform3DHelper.CombineTransform(TargetTransform, step);
                Transformed?.Invoke(this, step);
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
        }

        private bool GetRay(MouseEventArgs e, out Point3D origin, out Vector3D direction)
        {
            Point3D near, far;
            origin = new Point3D();
            direction = new Vector3D();
            if (!Viewport3DHelper.Point2DtoPoint3D(viewport, e.GetPosition(viewport), out near, out far))
            {
                return false;
            }

            // From the viewport's space into the space the manipulator's geometry is given in.
            var matrix = Viewport3DHelper.GetWorldMatrix(this);
            if (!matrix.HasInverse)
            {
                return false;
            }

            matrix.Invert();
            origin = matrix.Transform(near);
            direction = matrix.Transform(far) - origin;
            direction.Normalize();
            return true;
        }
    }
}
