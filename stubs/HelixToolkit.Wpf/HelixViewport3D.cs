// Stand-in for HelixToolkit.Wpf's HelixViewport3D (not served by any registry here): a control hosting
// a WPF Viewport3D with a camera that the mouse rotates, pans and zooms.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    [ContentProperty("Children")]
    public class HelixViewport3D : Control
    {
        public static readonly DependencyProperty CameraProperty = DependencyProperty.Register(
            "Camera", typeof(ProjectionCamera), typeof(HelixViewport3D), new PropertyMetadata(null, (d, e) => ((HelixViewport3D)d).OnCameraChanged(e)));

        public static readonly DependencyProperty RotateGestureProperty = DependencyProperty.Register(
            "RotateGesture", typeof(MouseGesture), typeof(HelixViewport3D), new PropertyMetadata(new MouseGesture(MouseAction.RightClick)));

        public static readonly DependencyProperty ZoomExtentsGestureProperty = DependencyProperty.Register(
            "ZoomExtentsGesture", typeof(InputGesture), typeof(HelixViewport3D), new PropertyMetadata(new MouseGesture(MouseAction.MiddleDoubleClick)));

        public static readonly DependencyProperty IsZoomEnabledProperty = DependencyProperty.Register(
            "IsZoomEnabled", typeof(bool), typeof(HelixViewport3D), new PropertyMetadata(true));

        public static readonly DependencyProperty IsHeadLightEnabledProperty = DependencyProperty.Register(
            "IsHeadLightEnabled", typeof(bool), typeof(HelixViewport3D), new PropertyMetadata(false, (d, e) => ((HelixViewport3D)d).UpdateHeadLight()));

        public static readonly DependencyProperty ZoomExtentsWhenLoadedProperty = DependencyProperty.Register(
            "ZoomExtentsWhenLoaded", typeof(bool), typeof(HelixViewport3D), new PropertyMetadata(false));

        /// <summary>
        /// In this stub CameraInertiaFactor, TouchMode, ShowCameraTarget, ShowViewCube and
        /// ShowCoordinateSystem only store a value. No inertia or touch handling is applied, and no
        /// target marker, view cube or axes are drawn, unlike HelixToolkit, which acts on each of
        /// them.
        /// </summary>
        public static readonly DependencyProperty CameraInertiaFactorProperty = DependencyProperty.Register(
            "CameraInertiaFactor", typeof(double), typeof(HelixViewport3D), new PropertyMetadata(0.9));

        public static readonly DependencyProperty TouchModeProperty = DependencyProperty.Register(
            "TouchMode", typeof(TouchMode), typeof(HelixViewport3D), new PropertyMetadata(TouchMode.Hover));

        public static readonly DependencyProperty CameraRotationModeProperty = DependencyProperty.Register(
            "CameraRotationMode", typeof(CameraRotationMode), typeof(HelixViewport3D), new PropertyMetadata(CameraRotationMode.Turntable));

        /// <summary>
        /// This stub defaults to true, and its constructor starts with an orthographic camera.
        /// HelixToolkit defaults Orthographic to false and starts with a perspective camera.
        /// </summary>
        public static readonly DependencyProperty OrthographicProperty = DependencyProperty.Register(
            "Orthographic", typeof(bool), typeof(HelixViewport3D), new PropertyMetadata(true, (d, e) => ((HelixViewport3D)d).OnOrthographicChanged()));

        public static readonly DependencyProperty ShowCameraTargetProperty = DependencyProperty.Register(
            "ShowCameraTarget", typeof(bool), typeof(HelixViewport3D), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowViewCubeProperty = DependencyProperty.Register(
            "ShowViewCube", typeof(bool), typeof(HelixViewport3D), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowCoordinateSystemProperty = DependencyProperty.Register(
            "ShowCoordinateSystem", typeof(bool), typeof(HelixViewport3D), new PropertyMetadata(false));

        public static readonly RoutedEvent CameraChangedEvent = EventManager.RegisterRoutedEvent(
            "CameraChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HelixViewport3D));

        private readonly Border border;
        private readonly DirectionalLight headLight = new DirectionalLight(Colors.White, new Vector3D(0, 0, -1));
        private ModelVisual3D lightsVisual;
        private Point lastPosition;
        private bool rotating;
        private bool panning;

        static HelixViewport3D()
        {
            BackgroundProperty.OverrideMetadata(typeof(HelixViewport3D), new FrameworkPropertyMetadata(Brushes.Transparent));
            FocusableProperty.OverrideMetadata(typeof(HelixViewport3D), new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// This stub builds its Border and Viewport3D in code and reports that border as its single
        /// visual child. HelixToolkit's HelixViewport3D takes its parts from a control template.
        /// </summary>
        public HelixViewport3D()
        {
            Viewport = new Viewport3D();
            border = new Border { Child = Viewport };
            border.SetBinding(Border.BackgroundProperty, new Binding("Background") { Source = this });
            border.SetBinding(Border.BorderBrushProperty, new Binding("BorderBrush") { Source = this });
            border.SetBinding(Border.BorderThicknessProperty, new Binding("BorderThickness") { Source = this });
            AddVisualChild(border);
            Camera = new OrthographicCamera(new Point3D(0, 0, 100), new Vector3D(0, 0, -100), new Vector3D(0, 1, 0), 100);
            Loaded += (s, e) =>
            {
                if (ZoomExtentsWhenLoaded)
                {
                    Camera.ZoomExtents(Viewport, 0);
                }
            };
        }

        public event RoutedEventHandler CameraChanged
        {
            add { AddHandler(CameraChangedEvent, value); }
            remove { RemoveHandler(CameraChangedEvent, value); }
        }

        public Viewport3D Viewport { get; }

        public Visual3DCollection Children
        {
            get { return Viewport.Children; }
        }

        // Added to the scene when first asked for, so that Children keeps only what the program adds.
        public Model3DGroup Lights
        {
            get
            {
                if (lightsVisual == null)
                {
                    lightsVisual = new ModelVisual3D { Content = new Model3DGroup() };
                    Viewport.Children.Add(lightsVisual);
                }

                return (Model3DGroup)lightsVisual.Content;
            }
        }

        public ProjectionCamera Camera
        {
            get { return (ProjectionCamera)GetValue(CameraProperty); }
            set { SetValue(CameraProperty, value); }
        }

        public MouseGesture RotateGesture
        {
            get { return (MouseGesture)GetValue(RotateGestureProperty); }
            set { SetValue(RotateGestureProperty, value); }
        }

        public InputGesture ZoomExtentsGesture
        {
            get { return (InputGesture)GetValue(ZoomExtentsGestureProperty); }
            set { SetValue(ZoomExtentsGestureProperty, value); }
        }

        public bool IsZoomEnabled
        {
            get { return (bool)GetValue(IsZoomEnabledProperty); }
            set { SetValue(IsZoomEnabledProperty, value); }
        }

        public bool IsHeadLightEnabled
        {
            get { return (bool)GetValue(IsHeadLightEnabledProperty); }
            set { SetValue(IsHeadLightEnabledProperty, value); }
        }

        public bool ZoomExtentsWhenLoaded
        {
            get { return (bool)GetValue(ZoomExtentsWhenLoadedProperty); }
            set { SetValue(ZoomExtentsWhenLoadedProperty, value); }
        }

        public double CameraInertiaFactor
        {
            get { return (double)GetValue(CameraInertiaFactorProperty); }
            set { SetValue(CameraInertiaFactorProperty, value); }
        }

        public TouchMode TouchMode
        {
            get { return (TouchMode)GetValue(TouchModeProperty); }
            set { SetValue(TouchModeProperty, value); }
        }

        public CameraRotationMode CameraRotationMode
        {
            get { return (CameraRotationMode)GetValue(CameraRotationModeProperty); }
            set { SetValue(CameraRotationModeProperty, value); }
        }

        public bool Orthographic
        {
            get { return (bool)GetValue(OrthographicProperty); }
            set { SetValue(OrthographicProperty, value); }
        }

        public bool ShowCameraTarget
        {
            get { return (bool)GetValue(ShowCameraTargetProperty); }
            set { SetValue(ShowCameraTargetProperty, value); }
        }

        public bool ShowViewCube
        {
            get { return (bool)GetValue(ShowViewCubeProperty); }
            set { SetValue(ShowViewCubeProperty, value); }
        }

        public bool ShowCoordinateSystem
        {
            get { return (bool)GetValue(ShowCoordinateSystemProperty); }
            set { SetValue(ShowCoordinateSystemProperty, value); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        // Positive delta zooms out, negative zooms in.
        public void Zoom(double delta)
        {
            var camera = Camera;
            StopAnimations(camera);
            var orthographic = camera as OrthographicCamera;
            if (orthographic != null)
            {
                orthographic.Width *= 1 + delta;
                return;
            }

            var target = camera.Position + camera.LookDirection;
            camera.LookDirection *= 1 + delta;
            camera.Position = target - camera.LookDirection;
        }

        public Point3D? FindNearestPoint(Point position)
        {
            return Viewport3DHelper.FindNearestPoint(Viewport, TranslatePoint(position, Viewport));
        }

        public Point3D? FindNearestPoint<T>(Point position)
        {
            Point3D point;
            Vector3D normal;
            DependencyObject visual;
            int faceIndex;
            RayMeshGeometry3DHitTestResult hit;
            return Viewport3DHelper.FindNearest<T>(Viewport, TranslatePoint(position, Viewport), out point, out normal, out visual, out faceIndex, out hit, false)
                ? point : (Point3D?)null;
        }

        public Visual3D FindNearestVisual(Point position)
        {
            return Viewport3DHelper.FindNearestVisual(Viewport, TranslatePoint(position, Viewport));
        }

        protected override Visual GetVisualChild(int index)
        {
            return border;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            border.Measure(constraint);
            return border.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            border.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.OriginalSource is Manipulator || Camera == null)
            {
                return;
            }

            if (ZoomExtentsGesture != null && ZoomExtentsGesture.Matches(this, e))
            {
                Camera.ZoomExtents(Viewport, 500);
                return;
            }

            rotating = RotateGesture != null && RotateGesture.Matches(this, e);
            panning = !rotating && e.ChangedButton == MouseButton.Middle;
            if (rotating || panning)
            {
                StopAnimations(Camera);
                lastPosition = e.GetPosition(this);
                CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!rotating && !panning)
            {
                return;
            }

            var position = e.GetPosition(this);
            var delta = position - lastPosition;
            lastPosition = position;
            if (rotating)
            {
                Rotate(delta);
            }
            else
            {
                Pan(delta);
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (rotating || panning)
            {
                rotating = panning = false;
                ReleaseMouseCapture();
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (IsZoomEnabled && Camera != null)
            {
                Zoom(-e.Delta / 1200.0);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (ZoomExtentsGesture != null && Camera != null && ZoomExtentsGesture.Matches(this, e))
            {
                Camera.ZoomExtents(Viewport, 500);
            }
        }

        private void Rotate(Vector delta)
        {
            var camera = Camera;
            Vector3D right, up, look;
            if (!Viewport3DHelper.GetBasis(camera, out right, out up, out look))
            {
                return;
            }

            bool trackball = CameraRotationMode == CameraRotationMode.Trackball;
            var target = camera.Position + camera.LookDirection;
            var matrix = Matrix3D.Identity;
            matrix.Rotate(new Quaternion(trackball ? up : camera.UpDirection, -delta.X * 0.5));
            matrix.Rotate(new Quaternion(right, -delta.Y * 0.5));
            var newLook = matrix.Transform(camera.LookDirection);
            if (trackball)
            {
                camera.UpDirection = matrix.Transform(camera.UpDirection);
            }

            camera.LookDirection = newLook;
            camera.Position = target - newLook;
        }

        private void Pan(Vector delta)
        {
            var camera = Camera;
            Vector3D right, up, look;
            if (ActualWidth <= 0 || !Viewport3DHelper.GetBasis(camera, out right, out up, out look))
            {
                return;
            }

            double scale = 2 * Viewport3DHelper.HalfWidth(camera, camera.LookDirection.Length) / ActualWidth;
            camera.Position += (right * -delta.X + up * delta.Y) * scale;
        }

        private void OnCameraChanged(DependencyPropertyChangedEventArgs e)
        {
            var old = e.OldValue as ProjectionCamera;
            if (old != null && !old.IsFrozen)
            {
                old.Changed -= Camera_Changed;
            }

            var camera = e.NewValue as ProjectionCamera;
            if (camera != null && !camera.IsFrozen)
            {
                camera.Changed += Camera_Changed;
            }

            Viewport.Camera = camera;
            Camera_Changed(this, null);
        }

        private void Camera_Changed(object sender, System.EventArgs e)
        {
            UpdateHeadLight();
            RaiseEvent(new RoutedEventArgs(CameraChangedEvent, this));
        }

        private void UpdateHeadLight()
        {
            if (Camera != null)
            {
                headLight.Direction = Camera.LookDirection;
            }

            if (IsHeadLightEnabled != (lightsVisual != null && Lights.Children.Contains(headLight)))
            {
                if (IsHeadLightEnabled)
                {
                    Lights.Children.Add(headLight);
                }
                else
                {
                    Lights.Children.Remove(headLight);
                }
            }
        }

        private void OnOrthographicChanged()
        {
            var camera = Camera;
            if (camera == null || Orthographic == camera is OrthographicCamera)
            {
                return;
            }

            double halfWidth = Viewport3DHelper.HalfWidth(camera, camera.LookDirection.Length);
            if (Orthographic)
            {
                Camera = new OrthographicCamera(camera.Position, camera.LookDirection, camera.UpDirection, 2 * halfWidth);
            }
            else
            {
                var perspective = new PerspectiveCamera(camera.Position, camera.LookDirection, camera.UpDirection, 45);
                var target = camera.Position + camera.LookDirection;
                perspective.LookDirection *= halfWidth / Viewport3DHelper.HalfWidth(perspective, camera.LookDirection.Length);
                perspective.Position = target - perspective.LookDirection;
                Camera = perspective;
            }
        }

        private static void StopAnimations(ProjectionCamera camera)
        {
            var position = camera.Position;
            var direction = camera.LookDirection;
            var up = camera.UpDirection;
            camera.BeginAnimation(ProjectionCamera.PositionProperty, null);
            camera.BeginAnimation(ProjectionCamera.LookDirectionProperty, null);
            camera.BeginAnimation(ProjectionCamera.UpDirectionProperty, null);
            camera.Position = position;
            camera.LookDirection = direction;
            camera.UpDirection = up;
            var orthographic = camera as OrthographicCamera;
            if (orthographic != null)
            {
                double width = orthographic.Width;
                orthographic.BeginAnimation(OrthographicCamera.WidthProperty, null);
                orthographic.Width = width;
            }
        }
    }
}
