/*
 * Draws a measurement arrow in the 3D viewport as a red tube with a turquoise cone at each end,
 * plus a thin marker tube used as a guide line. The constructor subscribes to the viewport's
 * hover, mouse-down and mouse-up events. Mouse-down marks the arrow Selected and records the
 * nearest hit point, but only while Hover is true. Mouse-up clears Selected. When a bar value
 * arrives through distalBracketHeightArrow_BarUpdated, both tube ends take that value as their Z.
 * The whole geometry is then rebuilt by RefreshTube and the markers are dropped. RefreshTube
 * always redraws from TubeStartPoint and TubeEndPoint, so those two points decide where the arrow
 * appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Extensions;
using HelixToolkit.Wpf;

namespace DalreMex.Modeling
{
    public partial class BracketMeasurementArrow : ModelVisual3D
    {
        /// <summary>
        /// Used as the tube diameter and also as the base radius of both cones.
        /// </summary>
        private const double Diameter = 0.2;

        private bool CancelMovement = false;

        #region Constructors

        public BracketMeasurementArrow(GalronexViewPort viewport, Point3D startPoint3D, Point3D finishPoint3D, Direction direction, double maxMovement, bool doubleHead = false, bool invertMovement = false)
        {
            Viewport = viewport;
            StartPoint3D = startPoint3D;
            FinishPoint3D = finishPoint3D;
            MaxMovement = maxMovement;
            InvertMovement = invertMovement;
            // The backups keep the constructor's endpoints after StartPoint3D and FinishPoint3D
            // change.
            StartPoint3DBackup = startPoint3D;
            FinishPoint3DBackup = finishPoint3D;

            Viewport.VisualHover += Viewport_VisualHover;
            
            Viewport.MouseDown += Viewport_MouseDown;
            viewport.MouseUp += viewport_MouseUp;
            
            MeshBuilder meshBuilder = new MeshBuilder();
            List<Point3D> points = new List<Point3D>();
            double x = startPoint3D.X;
            double y = startPoint3D.Y;
            double z = startPoint3D.Z;
            // With doubleHead and Up, the tube starts 0.5 above the start point, leaving room for
            // the start cone. Example: start (0,0,0) and finish (0,10,0) give a tube from
            // (0,0.5,0) to (0,9.5,0), with cones 0.5→0 and 9.5→10.
            if (doubleHead)
            {

                if (direction == Direction.Up)
                {
                    y = y + 0.5;
                }

            }
            TubeStartPoint = new Point3D(x, y, z);
            points.Add(TubeStartPoint);
            x = finishPoint3D.X;
            y = finishPoint3D.Y;
            z = finishPoint3D.Z;
            // For Up, the tube stops 0.5 short of the finish. For other directions the tube runs
            // end to end and the cone spans are zero length.
            if (direction == Direction.Up)
            {
                y -= 0.5;
            }
            TubeEndPoint = new Point3D(x, y, z);
            points.Add(TubeEndPoint);

            // The tube uses 18 divisions around its circumference and is not closed into a loop.
            meshBuilder.AddTube(points, Diameter, 18, false);
            Tube = meshBuilder.ToModelVisual3D(Materials.Red);
            Children.Add(Tube);

            meshBuilder = new MeshBuilder();

            // The cone points from the tube end out to the finish point, forming the arrowhead.
            meshBuilder.AddCone(TubeEndPoint, finishPoint3D, Diameter, true, 18);

            ConeA = meshBuilder.ToModelVisual3D(MaterialHelper.CreateMaterial(System.Windows.Media.Colors.DarkTurquoise));
            Children.Add(ConeA);

            meshBuilder = new MeshBuilder();

            meshBuilder.AddCone(TubeStartPoint, startPoint3D, Diameter, true, 18);

            ConeB = meshBuilder.ToModelVisual3D(MaterialHelper.CreateMaterial(System.Windows.Media.Colors.DarkTurquoise));
            Children.Add(ConeB);

            TubeStartPointBackup = TubeStartPoint;
            TubeEndPointBackup = TubeEndPoint;

            // The marker is created here but not added to Children; only RefreshTube with move set
            // adds a marker.
            Marker = new MarkerTube { Path = new Point3DCollection(new List<Point3D>() { startPoint3D, finishPoint3D }), Diameter = 0.1 };
        }

        #endregion

        #region Public Methods

        public void distalBracketHeightArrow_BarUpdated(object sender, BoxBarUpdatedEventArgs e)
        {


            // Only Z moves. X and Y of both tube ends are kept, and the new number is used as an
            // absolute Z.
            TubeStartPoint = new Point3D(TubeStartPoint.X, TubeStartPoint.Y, e.NewNumber);
            TubeEndPoint = new Point3D(TubeEndPoint.X, TubeEndPoint.Y, e.NewNumber);

            // Passing move=true forces a redraw even when Hover is unchanged. It also rebuilds the
            // marker and draws the tube in the hover color.
            RefreshTube(true, true);

            // Removes every MarkerTube child, including the one RefreshTube just added.
            RemoveMarker();

        }

        void viewport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Fires for a release anywhere in the viewport, not only over this arrow.
            Selected = false;
        }

        #endregion

        #region Properties

        public GalronexViewPort Viewport { get; set; }

        public Point3D StartPoint3D { get; set; }

        public Point3D FinishPoint3D { get; set; }

        public double MaxMovement { get; set; }

        public bool InvertMovement { get; set; }

        public Point3D FinishPoint3DBackup { get; set; }
        public Point3D StartPoint3DBackup { get; set; }
        public MarkerTube Marker { get; set; }

        private Point3D TubeEndPointBackup { get; set; }

        private Point3D TubeStartPointBackup { get; set; }

        void Viewport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Hover)
            {
                Selected = true;
                // The hit point is nullable, which is why SelectedPoint is declared as Point3D?.
                SelectedPoint = Viewport.FindNearestPoint(e.GetPosition(Viewport));
            }
        }

        public Point3D? SelectedPoint { get; set; }

        public bool Selected { get; set; }

        private Point3D TubeStartPoint { get; set; }
        private Point3D TubeEndPoint { get; set; }
        private ModelVisual3D ConeB { get; set; }
        private ModelVisual3D ConeA { get; set; }

        private void RemoveMarker()
        {
            // Copying to a list first lets Children be modified while looping over the copy.
            List<MarkerTube> todelte = Children.OfType<MarkerTube>().ToList();
            foreach (MarkerTube marker in todelte) { Children.Remove(marker); }

        }
        // RefreshTube
        private void RefreshTube(bool hover, bool move = false)
        {
            // don't redraw if not necessary
            if (hover == Hover && !move) return;
            // Storing the new state first makes the next call's early-exit comparison use it.
            Hover = hover;

            Children.Remove(Tube);
            Children.Remove(ConeA);
            Children.Remove(ConeB);
            // The marker is removed only when it is about to be rebuilt below.
            if (move)
                Children.Remove(Marker);
            List<Point3D> points = new List<Point3D>() { TubeStartPoint, TubeEndPoint };

            // Tube
            MeshBuilder meshBuilder = new MeshBuilder();
            meshBuilder.AddTube(points, Diameter, 18, false);
            Material material = Materials.Red;
            if (hover)
            {
                material = MaterialHelper.CreateMaterial(System.Windows.Media.Colors.Pink);
            }
            Tube = meshBuilder.ToModelVisual3D(material);
            Children.Add(Tube);
            meshBuilder = new MeshBuilder();

            // The cone apex takes X and Y from FinishPoint3D but Z from the tube end, so the
            // arrowheads follow Z changes from bar updates.
            meshBuilder.AddCone(TubeEndPoint, new Point3D(FinishPoint3D.X, FinishPoint3D.Y, TubeEndPoint.Z), Diameter, true, 18);

            ConeA = meshBuilder.ToModelVisual3D(MaterialHelper.CreateMaterial(System.Windows.Media.Colors.DarkTurquoise));
            Children.Add(ConeA);
            meshBuilder = new MeshBuilder();
            meshBuilder.AddCone(TubeStartPoint, new Point3D(StartPoint3D.X, StartPoint3D.Y, TubeStartPoint.Z), Diameter, true, 18);

            ConeB = meshBuilder.ToModelVisual3D(MaterialHelper.CreateMaterial(System.Windows.Media.Colors.DarkTurquoise));
            Children.Add(ConeB);

            if (move)
            {
                // The guide line runs from Y −100 to 100 at StartPoint3D's Z, from the start X to
                // the finish X.
                Marker = new MarkerTube { Path = new Point3DCollection(new List<Point3D>() { new Point3D(StartPoint3D.X, -100, StartPoint3D.Z), new Point3D(FinishPoint3D.X, 100, StartPoint3D.Z) }), Diameter = 0.1 };
                Children.Add(Marker);

            }


        }
        // Hover
        public bool Hover { get; set; }
        // Tube
        private Visual3D Tube { get; set; }

        #endregion


        #region Event escalation

        /// <summary>
        /// Occurs when the value changes.
        /// </summary>
        public event EventHandler<BoxBarUpdatedEventArgs> BarUpdated;

        /// <summary>
        /// Called when the value changes.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnBarUpdated(BoxBarUpdatedEventArgs e)
        {
            // Copying the delegate to a local avoids a race where the last subscriber detaches
            // between the null check and the call.
            var handler = BarUpdated;
            if (handler != null) handler(this, e);
        }


        #endregion
    }
}
