// Stand-in for HelixToolkit.Wpf's CombinedManipulator (not served by any registry here): arrows and rings that move the bound visual.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class CombinedManipulator : ModelVisual3D
    {
        public static readonly DependencyProperty TargetTransformProperty = DependencyProperty.Register(
            "TargetTransform", typeof(Transform3D), typeof(CombinedManipulator), new PropertyMetadata(null, (d, e) => ((CombinedManipulator)d).OnTargetTransformChanged()));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(Point3D), typeof(CombinedManipulator), new PropertyMetadata(new Point3D(), (d, e) => ((CombinedManipulator)d).ForEach(m => m.Position = (Point3D)e.NewValue)));

        public static readonly DependencyProperty PivotProperty = DependencyProperty.Register(
            "Pivot", typeof(Point3D), typeof(CombinedManipulator), new PropertyMetadata(new Point3D(), (d, e) => ((CombinedManipulator)d).ForEachRing(m => m.Pivot = (Point3D)e.NewValue)));

        public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register(
            "Diameter", typeof(double), typeof(CombinedManipulator), new PropertyMetadata(2.0, (d, e) => ((CombinedManipulator)d).ForEachRing(m => m.Diameter = (double)e.NewValue)));

        public static readonly DependencyProperty InnerDiameterProperty = DependencyProperty.Register(
            "InnerDiameter", typeof(double), typeof(CombinedManipulator), new PropertyMetadata(1.6, (d, e) => ((CombinedManipulator)d).ForEachRing(m => m.InnerDiameter = (double)e.NewValue)));

        public static readonly DependencyProperty CanTranslateXProperty = RegisterCan("CanTranslateX", 0);
        public static readonly DependencyProperty CanTranslateYProperty = RegisterCan("CanTranslateY", 1);
        public static readonly DependencyProperty CanTranslateZProperty = RegisterCan("CanTranslateZ", 2);
        public static readonly DependencyProperty CanRotateXProperty = RegisterCan("CanRotateX", 3);
        public static readonly DependencyProperty CanRotateYProperty = RegisterCan("CanRotateY", 4);
        public static readonly DependencyProperty CanRotateZProperty = RegisterCan("CanRotateZ", 5);

        public readonly TranslateManipulator translateXManipulator;
        public readonly TranslateManipulator translateYManipulator;
        public readonly TranslateManipulator translateZManipulator;
        public readonly RotateManipulator rotateXManipulator;
        public readonly RotateManipulator rotateYManipulator;
        public readonly RotateManipulator rotateZManipulator;

        private readonly Manipulator[] all;

        public CombinedManipulator()
        {
            translateXManipulator = new TranslateManipulator { Direction = new Vector3D(1, 0, 0), Color = Colors.Red };
            translateYManipulator = new TranslateManipulator { Direction = new Vector3D(0, 1, 0), Color = Colors.Green };
            translateZManipulator = new TranslateManipulator { Direction = new Vector3D(0, 0, 1), Color = Colors.Blue };
            rotateXManipulator = new RotateManipulator { Axis = new Vector3D(1, 0, 0), Color = Colors.Red };
            rotateYManipulator = new RotateManipulator { Axis = new Vector3D(0, 1, 0), Color = Colors.Green };
            rotateZManipulator = new RotateManipulator { Axis = new Vector3D(0, 0, 1), Color = Colors.Blue };
            all = new Manipulator[] { translateXManipulator, translateYManipulator, translateZManipulator, rotateXManipulator, rotateYManipulator, rotateZManipulator };
            foreach (var manipulator in all)
            {
                manipulator.Transformed += Manipulator_Transformed;
                Children.Add(manipulator);
            }
        }

        // size: the bound object's extent; direction: the X arrow's direction.
        public CombinedManipulator(Point3D size, Viewport3D viewport, Vector3D direction)
            : this()
        {
            double extent = Math.Max(size.X, Math.Max(size.Y, size.Z));
            Diameter = extent * 1.2;
            InnerDiameter = extent;
            foreach (var manipulator in all)
            {
                manipulator.FallbackViewport = viewport;
            }

            foreach (var arrow in new[] { translateXManipulator, translateYManipulator, translateZManipulator })
            {
                arrow.Length = extent * 0.8;
            }

            translateXManipulator.Direction = direction;
        }

        public event EventHandler<Transform3DTransformedEventArgs> Transform3DTransformed;

        public Visual3D Visual { get; private set; }

        public Transform3D TargetTransform
        {
            get { return (Transform3D)GetValue(TargetTransformProperty); }
            set { SetValue(TargetTransformProperty, value); }
        }

        public Point3D Position
        {
            get { return (Point3D)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public Point3D Pivot
        {
            get { return (Point3D)GetValue(PivotProperty); }
            set { SetValue(PivotProperty, value); }
        }

        public double Diameter
        {
            get { return (double)GetValue(DiameterProperty); }
            set { SetValue(DiameterProperty, value); }
        }

        public double InnerDiameter
        {
            get { return (double)GetValue(InnerDiameterProperty); }
            set { SetValue(InnerDiameterProperty, value); }
        }

        public bool CanTranslateX
        {
            get { return (bool)GetValue(CanTranslateXProperty); }
            set { SetValue(CanTranslateXProperty, value); }
        }

        public bool CanTranslateY
        {
            get { return (bool)GetValue(CanTranslateYProperty); }
            set { SetValue(CanTranslateYProperty, value); }
        }

        public bool CanTranslateZ
        {
            get { return (bool)GetValue(CanTranslateZProperty); }
            set { SetValue(CanTranslateZProperty, value); }
        }

        public bool CanRotateX
        {
            get { return (bool)GetValue(CanRotateXProperty); }
            set { SetValue(CanRotateXProperty, value); }
        }

        public bool CanRotateY
        {
            get { return (bool)GetValue(CanRotateYProperty); }
            set { SetValue(CanRotateYProperty, value); }
        }

        public bool CanRotateZ
        {
            get { return (bool)GetValue(CanRotateZProperty); }
            set { SetValue(CanRotateZProperty, value); }
        }

        // From now on a drag moves this visual.
        public void Bind(ModelVisual3D source)
        {
            // Bind copies the source's Transform once and keeps the visual, and later
            // TargetTransform values are written back to it; HelixToolkit's Bind instead sets data
            // bindings from the source's Transform to both TargetTransform and the manipulator's
            // own Transform, so there the handles follow the object, which this stub does only by
            // shifting Position and Pivot on translation steps.
            Visual = source;
            TargetTransform = source.Transform;
        }

        private static DependencyProperty RegisterCan(string name, int index)
        {
            return DependencyProperty.Register(name, typeof(bool), typeof(CombinedManipulator), new PropertyMetadata(true, (d, e) =>
            {
                var combined = (CombinedManipulator)d;
                var manipulator = combined.all[index];
                if ((bool)e.NewValue && !combined.Children.Contains(manipulator))
                {
                    combined.Children.Add(manipulator);
                }
                else if (!(bool)e.NewValue)
                {
                    combined.Children.Remove(manipulator);
                }
            }));
        }

        private void ForEach(Action<Manipulator> action)
        {
            foreach (var manipulator in all)
            {
                action(manipulator);
            }
        }

        private void ForEachRing(Action<RotateManipulator> action)
        {
            action(rotateXManipulator);
            action(rotateYManipulator);
            action(rotateZManipulator);
        }

        private void OnTargetTransformChanged()
        {
            ForEach(m => m.TargetTransform = TargetTransform);
            if (Visual != null && TargetTransform != null)
            {
                Visual.Transform = TargetTransform;
            }
        }

        private void Manipulator_Transformed(Manipulator sender, Transform3D step)
        {
            TargetTransform = sender.TargetTransform;
            var translation = step as TranslateTransform3D;
            if (translation != null)
            {
                // The handles go along with what they move.
                var offset = new Vector3D(translation.OffsetX, translation.OffsetY, translation.OffsetZ);
                Position += offset;
                Pivot += offset;
            }

            Transform3DTransformed?.Invoke(this, new Transform3DTransformedEventArgs(step));
        }
    }
}
