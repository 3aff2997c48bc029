// Stand-in for HelixToolkit.Wpf's BillboardTextVisual3D (not served by any registry here): a text label that faces the camera.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class BillboardTextVisual3D : ModelVisual3D
    {
        public static readonly DependencyProperty TextProperty = Register("Text", typeof(string), null);
        public static readonly DependencyProperty PositionProperty = Register("Position", typeof(Point3D), new Point3D());
        public static readonly DependencyProperty FontFamilyProperty = Register("FontFamily", typeof(FontFamily), new FontFamily("Segoe UI"));
        public static readonly DependencyProperty FontSizeProperty = Register("FontSize", typeof(double), 12.0);
        public static readonly DependencyProperty ForegroundProperty = Register("Foreground", typeof(Brush), Brushes.Black);
        public static readonly DependencyProperty BackgroundProperty = Register("Background", typeof(Brush), null);
        public static readonly DependencyProperty BorderBrushProperty = Register("BorderBrush", typeof(Brush), null);
        public static readonly DependencyProperty DepthOffsetProperty = Register("DepthOffset", typeof(double), 0.0);
        public static readonly DependencyProperty MaterialProperty = Register("Material", typeof(Material), null);

        private readonly GeometryModel3D model = new GeometryModel3D();
        private Size textSize;
        private string lastLayout;

        public BillboardTextVisual3D()
        {
            Content = model;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Point3D Position
        {
            get { return (Point3D)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        // Moves the label this far towards the camera, so that it is not hidden by the surface it labels.
        public double DepthOffset
        {
            get { return (double)GetValue(DepthOffsetProperty); }
            set { SetValue(DepthOffsetProperty, value); }
        }

        // Drawn under the text where Background leaves the plate open.
        public Material Material
        {
            get { return (Material)GetValue(MaterialProperty); }
            set { SetValue(MaterialProperty, value); }
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            CompositionTarget.Rendering -= OnRendering;
            if (System.Windows.Media.VisualTreeHelper.GetParent(this) != null)
            {
                CompositionTarget.Rendering += OnRendering;
            }
        }

        private static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(BillboardTextVisual3D), new PropertyMetadata(defaultValue, (d, e) => ((BillboardTextVisual3D)d).UpdateText()));
        }

        private void UpdateText()
        {
            lastLayout = null;
            if (string.IsNullOrEmpty(Text))
            {
                model.Material = null;
                textSize = Size.Empty;
                return;
            }

            var text = new FormattedText(Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily ?? new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), FontSize, Foreground ?? Brushes.Black, 1.0);
            // This stub fixes the padding at 2 and the border pen at 1. HelixToolkit's
            // BillboardTextVisual3D takes both from its Padding and BorderThickness properties.
            const double padding = 2;
            textSize = new Size(text.Width + 2 * padding, text.Height + 2 * padding);
            var drawing = new DrawingGroup();
            using (var context = drawing.Open())
            {
                context.DrawRectangle(Background ?? Brushes.Transparent, BorderBrush != null ? new Pen(BorderBrush, 1) : null, new Rect(textSize));
                context.DrawText(text, new Point(padding, padding));
            }

            var material = new MaterialGroup();
            if (Material != null)
            {
                material.Children.Add(Material);
            }

            material.Children.Add(new DiffuseMaterial(new DrawingBrush(drawing)));
            material.Children.Add(new EmissiveMaterial(new DrawingBrush(drawing) { Opacity = 0.5 }));
            model.Material = material;
            model.BackMaterial = material;
        }

        // Turns the plate towards the camera whenever the camera, the size of the view or the label has changed.
        private void OnRendering(object sender, EventArgs e)
        {
            var viewport = Viewport3DHelper.GetViewport(this);
            var camera = viewport?.Camera as ProjectionCamera;
            Vector3D right, up, look;
            if (camera == null || textSize.IsEmpty || viewport.ActualWidth <= 0 || !Viewport3DHelper.GetBasis(camera, out right, out up, out look))
            {
                return;
            }

            var world = Viewport3DHelper.GetWorldMatrix(this);
            var worldPosition = world.Transform(Position);
            double depth = Vector3D.DotProduct(worldPosition - camera.Position, look);
            double unitsPerPixel = 2 * Viewport3DHelper.HalfWidth(camera, depth) / viewport.ActualWidth;
            string layout = string.Join(";", worldPosition, right, up, unitsPerPixel, world);
            if (layout == lastLayout || !world.HasInverse)
            {
                return;
            }

            lastLayout = layout;
            world.Invert();
            var center = worldPosition - look * DepthOffset;
            var halfRight = right * (textSize.Width / 2 * unitsPerPixel);
            var halfUp = up * (textSize.Height / 2 * unitsPerPixel);
            model.Geometry = new MeshGeometry3D
            {
                Positions = new Point3DCollection
                {
                    world.Transform(center - halfRight - halfUp), world.Transform(center + halfRight - halfUp),
                    world.Transform(center + halfRight + halfUp), world.Transform(center - halfRight + halfUp)
                },
                TextureCoordinates = new PointCollection { new Point(0, 1), new Point(1, 1), new Point(1, 0), new Point(0, 0) },
                TriangleIndices = new Int32Collection { 0, 1, 2, 0, 2, 3 }
            };
        }
    }
}
