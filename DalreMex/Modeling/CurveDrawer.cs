/*
 * Builds an arch-wire tube from 2D control points. It interpolates them with a quadratic Bezier,
 * maps each result into 3D at the wire plane's height, and adds the tube to the main model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace DalreMex.Modeling
{
    public class CurveDrawer
    {
        public CurveDrawer(GalronexViewPort viewPort, WirePlaneGalronexVisual3D plane, MainWindow mainWindow)
        {
            // Every path point gets this Y, so the whole curve lies in one horizontal plane.
            CoordinateY = plane.OriginalCenter.Y;
            ViewPort = viewPort;
            WirePlane = plane;
            MainWindow = mainWindow;

        }

        public WirePlaneGalronexVisual3D WirePlane { get; set; }

        public MainWindow MainWindow { get; set; }

        public GalronexViewPort ViewPort { get; set; }

        public double CoordinateY { get; set; }

        List<Point> CapturedPoints { get; set; }




        public ArchWireVisual3D Draw(IEnumerable<Point> points)
        {


            // numPoint is set to the input count before interpolation.
            BezierMath b = new BezierMath() { numPoint = points.Count() };

            b.calculateBezierQuadCurve(points.ToList());

            // Distinct drops repeated interpolated points so the tube path has no duplicate
            // vertices.
            IEnumerable<Point> plotPoints = b.interpolated.Distinct();




            int segments = 0;
            var materialGroup = new MaterialGroup();
            materialGroup.Children.Add(new DiffuseMaterial(new SolidColorBrush(Color.FromArgb(255, 230, 230, 230))));
            materialGroup.Children.Add(new SpecularMaterial(new SolidColorBrush(Color.FromArgb(50, 255, 255, 255)), 5));
            materialGroup.Children.Add(new EmissiveMaterial(new SolidColorBrush(Color.FromArgb(5, 200, 200, 200))));

            // Cloning keeps the tube's transform independent of later changes to the plane's
            // transform.
            Tube = new ArchWireVisual3D(.4826, .635) { Diameter = 0.65, Transform = WirePlane.FinalTransform3D.Clone() };
            Tube.SetName("Tube");
            Point3DCollection p3DC = new Point3DCollection();
            foreach (var p in plotPoints)
            {
                segments++;
                // The 2D X becomes 3D X, and the 2D Y becomes 3D Z.
                Point3D p3d = new Point3D(p.X, CoordinateY, p.Y);
                p3DC.Add(p3d);
            }
            Tube.Path = p3DC;
            Tube.Material = materialGroup;
            Tube.BackMaterial = materialGroup;
            // Each call adds a new tube; the tube from a previous call is only replaced in the
            // Tube property, not removed from the model.
            MainWindow.MainViewModel.Model.Children.Add(Tube);

            return Tube;
        }

        public ArchWireVisual3D Tube { get; set; }
    }
}
