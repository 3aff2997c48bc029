/*
 * Builds and edits a curve across a jaw in a HelixToolkit viewport, starting from 2D control
 * points whose X and Y map to the scene's X and Z at a fixed height. Show loads the points from
 * XML once, recenters them on the scene bounds, adds blue control spheres and a red tube along a
 * Bezier interpolation, and records the tube's length; later calls only unhide these visuals.
 * MovePoint and StopPointMove drag a sphere, write its position back into the point list and
 * rebuild the tube path. SavePoints writes the list back to XML. Visuals are found again by the
 * names MainPointN and Tube, not by stored references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml;
using System.Xml.Serialization;
using DalreMex.Extensions;
using HelixToolkit.Wpf;

namespace DalreMex
{
    internal class DrawSpacesCurve
    {
        public HelixViewport3D ViewPort { get; set; }
        public double Length { get; private set; }

        public enum Jaws
        {
            UpperJaw,
            LowerJaw
        }

        /// <summary>
        /// Height of the curve plane; every sphere and tube point uses it as its Y.
        /// </summary>
        private readonly double _coordinateY;
        /// <summary>
        /// Control points in the plane, where X is scene X and Y is scene Z. The list stays null
        /// until Show loads it.
        /// </summary>
        private List<Point> _capturedPoints = null;
        private bool _pointPressed;
        private SphereVisual3D _pointToMove;
        /// <summary>
        /// The file LoadPoints reads, chosen at construction.
        /// </summary>
        private readonly string _path;
        /// <summary>
        /// Per-case temp folder that saved points go to.
        /// </summary>
        private readonly string _pathToSave;
        private Rect3D _bounds;
        private readonly MainWindow _window;
        private readonly IEnumerable<Modeling.ToothGalronexVisual3D> _teeth;

        /// <summary>
        /// Set after the first Show so the visuals are built only once.
        /// </summary>
        private bool _drawn = false;
        private string _pointsFileName = "";

        /// <summary>
        /// Uses the main window's viewport and, for both jaws, sets the curve height to the lowest
        /// Y among the on-screen tooth models. Min throws if no tooth model is on screen.
        /// </summary>
        public DrawSpacesCurve(MainWindow mainWindow, Jaws j, int caseId)
        {
            this._window = mainWindow;
            this.ViewPort = this._window.ViewPort1;
            _bounds = Visual3DHelper.FindBounds(this.ViewPort.Viewport.Children);
            _teeth = this._window.MainViewModel.AllVisuals.OfType<Modeling.ToothGalronexVisual3D>().Where(p => p.OnScreen);

            var teethMinY = _teeth.Min(p => p.Geometry.Bounds.Y);

            switch (j)
            {
                case Jaws.LowerJaw:
                    _coordinateY = teethMinY;
                    this._pointsFileName = "pointsLower.xml";
                    break;
                case Jaws.UpperJaw:

                    _coordinateY = teethMinY;
                    this._pointsFileName = "pointsUpper.xml";
                    break;
            }

            // A points file saved earlier for this case takes priority. Otherwise the file of the
            // same name next to the executing assembly is read.
            _pathToSave = Path.GetTempPath() + "\\AViewer\\" + caseId + "\\";
            if (File.Exists(_pathToSave + this._pointsFileName))
            {
                _path = _pathToSave + this._pointsFileName;
            }
            else
            {
                this._path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + _pointsFileName;
            }
        }

        /// <summary>
        /// Places the curve just outside the scene bounds. For bounds starting at Y -10 with height
        /// 20, the lower jaw curve sits at 13 and the upper at -15.
        /// </summary>
        public DrawSpacesCurve(HelixViewport3D _viewPort, Jaws j, int CaseId)
        {
            this.ViewPort = _viewPort;
            _bounds = Visual3DHelper.FindBounds(this.ViewPort.Viewport.Children);
            switch (j)
            {
                case Jaws.LowerJaw:
                    var boundsY = _bounds.Location.Y + _bounds.SizeY;
                    _coordinateY = boundsY + 3;
                    this._pointsFileName = "pointsLower.xml";
                    break;
                case Jaws.UpperJaw:
                    _coordinateY = _bounds.Y - 5;
                    this._pointsFileName = "pointsUpper.xml";
                    break;
            }
            _pathToSave = Path.GetTempPath() + "\\AViewer\\" + CaseId + "\\";
            if (File.Exists(_pathToSave + this._pointsFileName))
            {
                _path = _pathToSave + this._pointsFileName;
            }
            else
            {
                this._path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + _pointsFileName;
            }
            
        }

        private void CalculatePoints()
        {
        }

        public void Show()
        {
            if (!_drawn)
            {
                // Both branches load the points; only the main-window branch also runs
                // CalculatePoints.
                if (_window == null)
                    LoadPoints();
                else
                {
                    this.LoadPoints();
                    this.CalculatePoints();
                }

                var mb = new MeshBuilder();
                foreach (var p in _capturedPoints)
                {
                    mb.AddEllipsoid(new Point3D(p.X, _coordinateY, p.Y), 0.1, 0.1, 0.1, 20, 10);
                }
                var m = mb.ToMesh();
                // The points are shifted so the center of their bounds matches the scene's center
                // in X and Z. If the points center at (2, 1) and the scene at (5, -3), every point
                // moves by (3, -4).
                var rCptPtsCenterPt = m.Bounds.GetCenter();
                var rBoundsCenterPt = _bounds.GetCenter();
                double x = rBoundsCenterPt.X - rCptPtsCenterPt.X;
                double y = rBoundsCenterPt.Z - rCptPtsCenterPt.Z;
                for (int i = 0; i < _capturedPoints.Count; i++)
                {
                    _capturedPoints[i] = new Point(_capturedPoints[i].X + x, _capturedPoints[i].Y + y);
                }

                var bz = new BezierMath(_capturedPoints);
                bz.calculateBezierQuadCurve(_capturedPoints);
                // Duplicate interpolated points are dropped before the tube path is built.
                var plotPoints = bz.interpolated.Distinct();

                Draw(plotPoints.ToList());
                _drawn = true;
            }
            else
            {
                UnHide();
            }
        }

        public void SavePoints(string fileName)
        {
            // Saving goes to the temp case folder under the given name plus .xml, and
            // FileMode.Create overwrites any earlier file there. _path is left unchanged.
            _pointsFileName = this._pathToSave + fileName + ".xml";
            savePoints(_capturedPoints);
        }

        private void savePoints(List<Point> pp)
        {
            using (System.IO.FileStream fs = new System.IO.FileStream(_pointsFileName, System.IO.FileMode.Create))
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Point>));
                serializer.Serialize(fs, pp);
            }
        }

        private void LoadPoints()
        {
            // The list is rebuilt on each load. DTDs are rejected and no external resolver is used
            // while reading.
            _capturedPoints = new List<Point>();

            if (File.Exists(_path))
            {
                using (var r = new StreamReader(_path))
                using (var xr = XmlReader.Create(r, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<Point>));
                    _capturedPoints.AddRange((List<Point>)serializer.Deserialize(xr));
                }
            }
            this.CheckCapturePointsPosition();
        }
        /// <summary>
        /// Checks if the capture points are inside Teeth. If so, they are moved couple pixels
        /// </summary>
        private void CheckCapturePointsPosition()
        {
            // Reads the fourth point, so the list must hold at least four. If its Y lies beyond
            // the far Z edge of the scene, every point is pulled back by the overshoot plus 10:
            // with maxZ 20 and a Y of 25, all points move by -15.
            var maxZ = _bounds.Z + _bounds.SizeZ;
            if (_capturedPoints[3].Y > maxZ)
            {
                var distance = (_capturedPoints[3].Y - maxZ) + 10;
                var countPoints = _capturedPoints.Count;
                if (countPoints > 0)
                {
                    for (int i = 0; i < countPoints; i++)
                    {
                        var p = _capturedPoints.ElementAt(i);
                        p.Y = p.Y - distance;
                        _capturedPoints[i] = p;
                    }
                }
            }
        }

        private void Draw(List<Point> plotPoints)
        {
            //Láminas de curva de espacios
            int i = 0;
            // Spheres are named MainPoint1, MainPoint2 and so on in list order, and RefreshCurve
            // maps a name back to its index.
            foreach (var p in this._capturedPoints)
            {
                i++;
                var sphereColor = MaterialHelper.CreateMaterial(Colors.Blue); 
                var sphere = new SphereVisual3D { Center = new Point3D(p.X, 
                    _coordinateY, p.Y), 
                    Radius = 0.5, Material = sphereColor };
                sphere.SetName("MainPoint" + i);
                this.ViewPort.Children.Add(sphere);
            }
            i = 0;
            var m = MaterialHelper.CreateMaterial(Colors.Red);
            var tube = new TubeVisual3D();
            tube.SetName("Tube");
            var path = new Point3DCollection();
            foreach (var p in plotPoints)
            {
                i++;
                var xx = new Point3D(p.X, _coordinateY, p.Y);
                path.Add(xx);
            }
            // The eighth control point is appended as the final tube point, so Draw needs at least
            // eight points.
            path.Add(new Point3D(_capturedPoints[7].X, _coordinateY, _capturedPoints[7].Y));

            tube.Path = path;
            tube.Material = m;
            tube.Diameter = 0.4;
            this.ViewPort.Children.Add(tube);

            // The length covers the whole tube path, including that appended point.
            CurveLength(path.ToList());
            
        }

        public void Hide()
        {
            // Only visibility changes, so UnHide can restore the same visuals. Any child whose
            // name contains MainPoint must be a SphereVisual3D, or the loop's cast throws.
            var tube = (TubeVisual3D)(this.ViewPort.Children.Where(p => p.GetName() != null).FirstOrDefault(p => p.GetName().Contains("Tube")));
            if (tube != null)
            {
                tube.Visible = false;
            }
            var points = this.ViewPort.Children.Where(p => p.GetName() != null).Where(p => p.GetName().Contains("MainPoint"));
            foreach (SphereVisual3D p in points)
            {
                p.Visible = false;
            }
        }

        private void UnHide()
        {
            var tube = (TubeVisual3D)(this.ViewPort.Children.Where(p => p.GetName() != null).FirstOrDefault(p => p.GetName().Contains("Tube")));
            if (tube != null)
            {
                tube.Visible = true;
            }
            var points = this.ViewPort.Children.Where(p => p.GetName() != null).Where(p => p.GetName().Contains("MainPoint"));
            foreach (SphereVisual3D p in points)
            {
                p.Visible = true;
            }
        }

        /// <summary>
        /// The first call of a drag only grabs the main sphere under the cursor and enlarges it to
        /// 0.7; if none is hit, nothing happens. Later calls move the grabbed sphere to the X and Z
        /// of the nearest scene point under the cursor and keep its height.
        /// </summary>
        public void MovePoint(Point newPosition)
        {
            if (!_pointPressed)
            {
                _pointToMove = FindNearestMainPoint(newPosition);
                if (_pointToMove != null)
                {
                    _pointToMove.Radius = 0.7;
                    _pointPressed = true;
                }
            }
            else
            {
                // When no scene point is hit, the exception from reading the result is swallowed.
                // The curve is still refreshed, using the unchanged sphere.
                try
                {
                    var result = this.ViewPort.FindNearestPoint(newPosition);
                    var nPosition= result.Value;
                    var point = _pointToMove.Center;
                    _pointToMove.Center = new Point3D(nPosition.X, point.Y, nPosition.Z);
                }
                catch (Exception)
                {
                }
                finally
                {
                    RefreshCurve();
                }
                
            }
        }

        /// <summary>
        /// Shrinks the released sphere to the 0.6 hover size and rebuilds the curve once more. With
        /// no grabbed sphere, nothing changes.
        /// </summary>
        public void StopPointMove()
        {
            if (_pointToMove != null)
            {
                _pointToMove.Radius = 0.6;
                _pointPressed = false;
                this.RefreshCurve();
            }
        }

        private void RefreshCurve()
        {
            // Only the last character of the name is parsed, so MainPoint3 updates index 2. The
            // sphere's X and Z become that point's X and Y.
            var pointName = _pointToMove.GetName();
            var index = int.Parse(pointName.Substring(pointName.Length - 1)) - 1; //Get the number of the point, to modify the List<Point> _capturePoints
            _capturedPoints[index] = new Point(_pointToMove.Center.X, _pointToMove.Center.Z); //Modify the corresponding index in _capturedPoints
            var bz = new BezierMath(_capturedPoints);
            bz.calculateBezierQuadCurve(_capturedPoints);
            // Only the existing tube's path is replaced; the spheres stay as they are.
            var t = (TubeVisual3D)(this.ViewPort.Children.Where(p => p.GetName() != null).FirstOrDefault(p => p.GetName().Contains("Tube")));
            if (t != null)
            {
                var plotPoints = bz.interpolated.Distinct().ToList();

                var path = new Point3DCollection();
                foreach (var p in plotPoints)
                {
                    path.Add(new Point3D(p.X, _coordinateY, p.Y));
                }
                path.Add(new Point3D(_capturedPoints[7].X, _coordinateY, _capturedPoints[7].Y));
                t.Path = path;
                this.CurveLength(t.Path.ToList());
            }
        }

        /// <summary>
        /// Returns whether a main sphere is under the cursor and grows it to 0.6. Otherwise, unless
        /// a drag is in progress, every main sphere goes back to 0.5.
        /// </summary>
        public bool HighLightPoint(Point p)
        {
            var nearestMainPoint = FindNearestMainPoint(p);
            if (nearestMainPoint != null)
            {
                nearestMainPoint.Radius = 0.6;
            }
            else
            {
                if (!_pointPressed)
                {
                    var mainpoints = this.ViewPort.Children.Where(v => v.GetName() != null).Where(v => v.GetName().Contains("MainPoint"));
                    foreach (var sp in mainpoints)
                    {
                        var mp = (SphereVisual3D) sp;
                        mp.Radius = 0.5;
                    }
                }
            }

            return nearestMainPoint != null;
        }

        private SphereVisual3D FindNearestMainPoint(Point p)
        {
            // Only the single nearest visual is checked, and a hit on anything not named MainPoint
            // gives null.
            var mainPoint = this.ViewPort.FindNearestVisual(p);
            if (mainPoint != null)
            {
                if (mainPoint.GetName() != null && mainPoint.GetName().Contains("MainPoint"))
                {
                    return (SphereVisual3D) mainPoint;
                }
            }
            return null;
        }

        public void Remove()
        {
            //Remove the Tube
            var t = (TubeVisual3D)
                (this.ViewPort.Children.Where(p => p.GetName() != null)
                    .FirstOrDefault(p => p.GetName().Contains("Tube")));
            // Only the tube is taken out; the control spheres stay in the viewport.
            if (t != null)
            {
                this.ViewPort.Children.Remove(t);
            }
        }

        /// <summary>
        /// Sum all the points to get the curve lenght
        /// </summary>
        private void CurveLength(IList<Point3D> points)
        {
            // Sums the straight segments between consecutive points: (0,0,0), (3,4,0), (3,4,12)
            // give 5 + 13 = 18. Fewer than two points give 0.
            Length = 0;
            for (int i = 1; i < points.Count; i++)
            {
                Length += this.distance3D(points[i - 1], points[i]);
            }
        }

        private double distance3D(Point3D point1, Point3D point2)
        {
            var dx = point1.X - point2.X;
            var dy = point1.Y - point2.Y;
            var dz = point1.Z - point2.Z;
            var d = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2) + Math.Pow(dz, 2));
            return d;
        }
    }
}
