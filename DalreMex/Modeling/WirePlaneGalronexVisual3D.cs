/*
 * Wraps a model as the plane that wire manipulators are dragged across and measures how far it is
 * tilted. It is drawn only in wire plane edit mode. Its final transform is its own Transform, and
 * the plane's normal is taken as local +Z passed through that transform.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using DalreMex.Extensions;
namespace DalreMex.Modeling
{
    public sealed class WirePlaneGalronexVisual3D : GalronexVisual3D
    {
        public override bool ShouldBeOnScreen
        {
            get { return base.ShouldBeOnScreen && GalronexViewPort.WirePlaneEditMode.IsChecked; }
        }

        public Transform3D OriginalTransform { get; set; }

        public WirePlaneGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content)
            : base(index, parentTheModel, galronexViewPort, content)
        {
            Paint();
        }

        /// <summary>
        /// Left empty, so the base class handling of this event does not run for planes.
        /// </summary>
        protected override void SingleObject_Checked(object sender, RoutedEventArgs e)
        {
        }

        public override void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e)
        {
            base.GalronexViewPort_VisualSelected(sender, e);
            if (IsSelected && e.Point != null)
            {
                var meshBuilder = new MeshBuilder();
                meshBuilder.AddEllipsoid(e.Point.Value, 0.7, 0.7, 0.7, 20, 10);
            }
        }

        public override Transform3D FinalTransform3D
        {
            get
            {
                return Transform;
            }
        }

        public Point3D Location { get; set; }
        public Size3D Size { get; set; }
        public Model3D BackupContent { get; set; }

        public Vector3D GetPlaneVector3D()
        {
            // A transformed vector ignores translation, so only rotation and scale affect the
            // normal.
            return FinalTransform3D.Transform(new Vector3D(0, 0, 1));
        }

        /// <summary>
        /// Angle in degrees, from 0 to 180, between world +Z and the normal: 0 when there is no
        /// rotation, and 90 when the plane is turned a quarter turn about X.
        /// </summary>
        public double GetInclination()
        {
            Vector3D planeVector3D = GetPlaneVector3D();
            var angleBetween = Vector3D.AngleBetween(new Vector3D(0, 0, 1), planeVector3D);

            return angleBetween;
        }


    }
}
