/*
 * Shows a small blue sphere that the user drags across a wire plane, and moves a partner sphere in
 * a mirrored way as it goes. The constructor takes the window and viewport from the owning wire
 * visual, hooks viewport selection and mouse-move events, builds the mesh and adds itself to the
 * scene. While this sphere is the pressed visual, each mouse move sets its own offset and its
 * partner's, then raises Transformed on both.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Modifications;
using HelixToolkit.Wpf;
using DalreMex.Extensions;


namespace DalreMex.Modeling
{
    /// <summary>
    /// Sphere handle owned by a wire visual; its placement is the plane's transform combined with
    /// OriginalTransform3D, an offset from the plane-transformed center.
    /// </summary>
    public class WireManipulatorVisual3D : ModelVisual3D, IClickable
    {
        readonly Point3D _centerPoint3D;

        readonly ManipulatorType _manipulatorType;
        readonly WireGalronexVisual3D _wireGalronexVisual3D;

        public event EventHandler<EventArgs> Transformed;
        protected virtual void OnTransformed()
        {
            EventHandler<EventArgs> handler = Transformed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public WireManipulatorVisual3D(Point3D centerPoint3D, ManipulatorType manipulatorType,
       WireGalronexVisual3D wireGalronexVisual3D)
        {
            // Starts as an identity offset so OriginalTransformCenter works before any drag.
            OriginalTransform3D = new MatrixTransform3D();

            _centerPoint3D = centerPoint3D;
            _manipulatorType = manipulatorType;

            _wireGalronexVisual3D = wireGalronexVisual3D;

            MainWindow = _wireGalronexVisual3D.MainWindow;
            GalronexViewPort = _wireGalronexVisual3D.GalronexViewPort;

            GalronexViewPort.VisualSelected += GalronexViewPort_VisualSelected;
            GalronexViewPort.MouseMove += GalronexViewPort_MouseMove;


            var meshBuilder = new MeshBuilder();
            // Unit-radius ellipsoid with 20 by 10 divisions, centred on centerPoint3D in local
            // coordinates.
            meshBuilder.AddEllipsoid(centerPoint3D, 1, 1, 1, 20, 10);
            var subtractedMesh = meshBuilder.ToModelVisual3D(Materials.Blue).Content;
            Content = subtractedMesh;

            Paint();
        }



        public MainWindow MainWindow { get; set; }



        /// <summary>
        /// Does nothing when the sphere is not in the scene, so repeated calls are harmless.
        /// </summary>
        public void Hide()
        {
            if (MainWindow.MainViewModel.Model.Children.Contains(this))
            {
                MainWindow.MainViewModel.Model.Children.Remove(this);
            }
        }



        public Point3D Center
        {
            get { return Transform.Transform(Content.Bounds.GetCenter()); }
        }

        public Point3D CenterNoTransform
        {
            // Centre of the tessellated sphere's bounds, which is about centerPoint3D.
            get { return Content.Bounds.GetCenter(); }
        }

        public Point3D OriginalTransformCenter
        {
            get { return OriginalTransform3D.Transform(Content.Bounds.GetCenter()); }
        }




        void GalronexViewPort_MouseMove(object sender, MouseEventArgs e)
        {
            // Acts only while this sphere is the one the mouse went down on.
            if (Equals(GalronexViewPort.DownVisual, this))
            {
                var ray = GalronexViewPort.FindNearestPoint<WirePlaneGalronexVisual3D>(e.GetPosition(GalronexViewPort));
                if (ray != null)
                {
                    Point3D point = ray.Value;

                    // The offset is the hit point minus the plane-transformed center, e.g. center
                    // (0,0,0) and hit (2,3,1) give (2,3,1).
                    OriginalTransform3D = new TranslateTransform3D(
                        point.X - _wireGalronexVisual3D.Plane.Transform.Transform(_centerPoint3D).X,
                        point.Y - _wireGalronexVisual3D.Plane.Transform.Transform(_centerPoint3D).Y,
                        point.Z - _wireGalronexVisual3D.Plane.Transform.Transform(_centerPoint3D).Z);
                    Transform = _wireGalronexVisual3D.Plane.Transform.Clone().CombineTransform(OriginalTransform3D);

                    // X and Y are negated but Z is kept, so the partner mirrors through the center
                    // in the plane's X and Y; the example above gives (-2,-3,1).
                    // PartnerManipulator is dereferenced without a check and must be set before a
                    // drag.
                    PartnerManipulator.OriginalTransform3D = new TranslateTransform3D(
                        _wireGalronexVisual3D.Plane.Transform.Transform(_centerPoint3D).X - point.X,
                        _wireGalronexVisual3D.Plane.Transform.Transform(_centerPoint3D).Y - point.Y,
                        point.Z - _wireGalronexVisual3D.Plane.Transform.Transform(_centerPoint3D).Z);

                    PartnerManipulator.Transform = _wireGalronexVisual3D.Plane.Transform.CombineTransform(
                        PartnerManipulator.OriginalTransform3D);

                    OnTransformed();
                    PartnerManipulator.OnTransformed();
                }
            }
        }

        public Transform3D OriginalTransform3D { get; set; }

        void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e)
        {
            if (Equals(e.SelectedVisual, this))
            {
                // Turns pink on selection; nothing here restores the original colour.
                Content.ToGeometryModel3D().Material = MaterialHelper.CreateMaterial(Colors.LightPink);
            }
        }

        public GalronexViewPort GalronexViewPort { get; set; }
        public WireManipulatorVisual3D PartnerManipulator { get; set; }

        public void Paint()
        {
            // The Contains check keeps the sphere from being added to the scene twice.
            if (!MainWindow.MainViewModel.Model.Children.Contains(this))
            {
                MainWindow.MainViewModel.Model.Children.Add(this);
            }
        }

        public GalronexContextMenu GalronexContextMenu { get; private set; }
    }
}
