/*
 * Places and edits a two-point distance measure in a HelixToolkit 3D viewport. It draws a sphere
 * at each end, a red tube between them, two cones and a cross tick near each end, and a billboard
 * label showing the rounded length. GetPoint builds points from the shared scratch field
 * _tmpPoint, replacing one axis with a stored coordinate, so every caller sets _tmpPoint first and
 * the whole measure lies in one plane (Y by default). DrawPoint handles clicks: the first click
 * creates both spheres and the hidden cones, and later clicks drag a sphere through MoveMeasures.
 * DrawLine runs ShowDistance, which runs DrawSegmentDelimiters; SetEndPoint builds the same
 * visuals in one step from known points.
 */
using HelixToolkit.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DalreMex
{
    /// <summary>
    /// An instance finds its visuals again through attached names that start with its Name, because
    /// it keeps no references to them; Show and HighLightMeasures also reach visuals with other
    /// names.
    /// </summary>
    public class ToothWidth
    {
        /// <summary>
        /// Scratch input for GetPoint. Hits, DrawLine, DrawSegmentDelimiters, GetConeOrigin and
        /// SetEndPoint all overwrite it, so afterwards it holds whatever point was last projected;
        /// assign it right before each GetPoint call.
        /// </summary>
        private Point3D _tmpPoint;

        /// <summary>
        /// Null after the (name, point) constructor until SetEndPoint assigns it, and every drawing
        /// method dereferences it.
        /// </summary>
        public HelixViewport3D DrawVp { get; set; }
        public Point3D StartPoint { get; set; }
        public Point3D EndPoint { get; set; }

        /// <summary>
        /// These values replace X, Y or Z in a projected point when that axis is fixed; each
        /// constructor resets _coordinateY, and GetNewPoint swaps all three for the duration of one
        /// projection.
        /// </summary>
        public double CoordinateX = 0;
        private double _coordinateY = -5;
        private double _coordinateZ = 1;

        /// <summary>
        /// _point1Done and _point2Done record which end spheres exist and choose the branch
        /// DrawPoint takes; the fixed flags choose the projection plane and, through _fixedY, the
        /// large or small sizes.
        /// </summary>
        private bool _fixedX, _fixedY, _fixedZ, _point1Done,_point2Done;
        
        /// <summary>
        /// Drag target found on the first MoveMeasures call and reused afterwards, so a drag keeps
        /// moving the same sphere even when the cursor leaves it; only DrawPoint2 clears it.
        /// </summary>
        private Visual3D _visualToMove;
        private bool _xInitialized;

        #region [CONSTANTS]
        /// <summary>
        /// Each pair gives the size used when Y is fixed (the "1" value) and otherwise (the "2"
        /// value); a sphere radius, for example, is 0.4 on the Y plane and 0.15 elsewhere.
        /// </summary>
        private const double SphereRadio1 = 0.4;
        private const double SphereRadio2 = 0.15;
        private const double ConeBaseRadius1 = 0.5;
        private const double ConeBaseRadius2 = 0.15;
        private const double ConeHeight1 = 2.5;
        private const double ConeHeight2 = 0.25;
        private const double LineDiameter1 = 0.2;
        private const double LineDiameter2 = 0.075   ;

        #endregion

        #region [APROPIATED MEMBERS]
        /// <summary>
        /// Each setter clears the other two flags even when it assigns false, so FixedX = false
        /// leaves no axis fixed and GetPoint then passes hit points through unchanged.
        /// </summary>
        public bool FixedY { get { return _fixedY; } set { _fixedY = value; _fixedX = false; _fixedZ = false; } }
        public bool FixedX { get { return _fixedX; } set { _fixedX = value; _fixedY = false; _fixedZ = false; } }
        public bool FixedZ { get { return _fixedZ; } set { _fixedZ = value; _fixedY = false; _fixedX = false; } }
        public string Name { get; set; }
        /// <summary>
        /// Distance between StartPoint and EndPoint, rounded to two decimals each time a label is
        /// refreshed.
        /// </summary>
        public double ToothSize { get; set; }
        /// <summary>
        /// True while MoveMeasures drags an end sphere, and false once the visual under the cursor
        /// is something else.
        /// </summary>
        public bool Moving{ get; set; }
        #endregion

        #region [CONSTRUCTORS]
        /// <summary>
        /// Interactive constructor. Names starting with "U" put the measure on the plane Y = -25
        /// and all others on Y = 25; it sets the Y flag directly, leaving the X and Z flags at
        /// false.
        /// </summary>
        public ToothWidth(HelixViewport3D viewPort, string name)
        {
            DrawVp = viewPort;            
            Name = name;
            if (Name.StartsWith("U")) { _coordinateY = -25; }
            else { _coordinateY = 25; }
            _fixedY = true;
            Moving = false;
        }
        /// <summary>
        /// Constructor for a measure with a known start: the plane is Y = -5 for "U" names and Y =
        /// 5 otherwise, and no viewport exists until SetEndPoint supplies one.
        /// </summary>
        public ToothWidth(string name, Point3D stPoint)
        {
            Name = name;
            StartPoint = stPoint;
            if (Name.StartsWith("U")) { _coordinateY = -5; }
            else { _coordinateY = 5; }
            _fixedY = true;
            Moving = false;
        }
        #endregion

        /// <summary>
        /// Euclidean length; for (0,0,0) and (4,0,3) the squared differences are 16, 0 and 9,
        /// giving sqrt(25) = 5.
        /// </summary>
        private double distance3D(Point3D point1, Point3D point2)
        {
            double xDist = point1.X - point2.X;
            double yDist = point1.Y - point2.Y;
            double zDist = point1.Z - point2.Z;
            double distance = Math.Sqrt(Math.Pow(xDist, 2) + Math.Pow(yDist, 2) + Math.Pow(zDist, 2));

            return distance;
        }
        #region [DRAW POINTS]
        /// <summary>
        /// Handles one click at screen point p, and a click that hits no geometry changes nothing.
        /// The first hit creates sphere 1, both cones (hidden) and, through DrawPoint2, sphere 2 at
        /// the same spot, so the measure starts with zero length; once both spheres exist, clicks
        /// go to MoveMeasures.
        /// </summary>
        public void DrawPoint(System.Windows.Point p)
        {
            var hit = DrawVp.FindNearestPoint(p);
            if (!hit.HasValue)
                return;
            else
                _tmpPoint = (Point3D)hit;

            if (!_fixedY && !_xInitialized)
            {
                _xInitialized = true;
            }

            if (!_point1Done)
            {
                //Es el primer punto del translineal
                var material = MaterialHelper.CreateMaterial(Colors.CadetBlue, 1);
                var pointRadious = (_fixedY == true ? SphereRadio1 : SphereRadio2);
                SphereVisual3D sphereVisual = new SphereVisual3D { Center = GetPoint(), Radius = pointRadious,Material = material};
                AttachedProperties.SetName(sphereVisual, Name + "TeethWidthPoint1");
                DrawVp.Children.Add(sphereVisual);
                _point1Done = true;

                // StartPoint takes the projected center, so on the Y plane its Y is _coordinateY
                // rather than the hit's Y.
                StartPoint = sphereVisual.Center;
                var coneHeight = (_fixedY == true ? ConeHeight1 : ConeHeight2);
                var coneBaseRadio = (_fixedY == true ? ConeBaseRadius1 : ConeBaseRadius2);
                // Both cones start hidden. DrawSegmentDelimiters later sets their normal, origin
                // and visibility, finding them by the names Cone1 and Cone2, so both must exist
                // before any line is drawn.
                TruncatedConeVisual3D truncatedCone = 
                    new TruncatedConeVisual3D() { 
                        Origin = sphereVisual.Center, BaseRadius = coneBaseRadio, Height = coneHeight,
                        Material= material,BackMaterial = MaterialHelper.CreateMaterial(Colors.Green),
                        Visible= false};

                AttachedProperties.SetName(truncatedCone, Name + "Cone1");                
                DrawVp.Children.Add(truncatedCone);
                TruncatedConeVisual3D truncatedCone1 = 
                    new TruncatedConeVisual3D() {
                        Origin = sphereVisual.Center, BaseRadius = coneBaseRadio, Height = coneHeight,
                        Material = material, BackMaterial = MaterialHelper.CreateMaterial(Colors.Green),
                        Visible = false};

                AttachedProperties.SetName(truncatedCone1, Name + "Cone2"); 
                DrawVp.Children.Add(truncatedCone1);
                // EndPoint equals StartPoint here because _tmpPoint has not changed since sphere 1
                // was placed.
                EndPoint = GetPoint();
                DrawPoint2(p);                
            }
            else
            {
                // Reached when sphere 2 was not placed; each such click moves EndPoint to the last
                // hit and redraws, still without a second sphere.
                if (!_point2Done)
                {
                    EndPoint = GetPoint();
                    DrawLine();
                }
                else
                {
                    MoveMeasures(p);
                }
            }
        }

        /// <summary>
        /// Moves the cached end sphere to the projection of the new hit and updates the matching
        /// endpoint: a name ending in "1" is the start, any other is the end. DrawLine then
        /// rebuilds the line, label, ticks and cones.
        /// </summary>
        private void MoveMeasures(System.Windows.Point p)
        {
            // The lookup happens only when no target is cached, so the first point of a drag
            // decides which visual moves.
            if (_visualToMove == null)              
            _visualToMove = DrawVp.FindNearestVisual(p);

            if (_visualToMove != null && AttachedProperties.GetName(_visualToMove) != null)
            {
                string visualName = AttachedProperties.GetName(_visualToMove);

                // A visual whose name is not an end sphere's, such as the line or a cone, ends the
                // drag instead of being moved.
                if (visualName.Contains("TeethWidthPoint") )
                {
                    Moving = true;
                    var sphere = (SphereVisual3D)_visualToMove;
                    // Restores the normal radius, undoing the larger radius HighLightMeasures may
                    // have set.
                    sphere.Radius = _fixedY ? SphereRadio1 : SphereRadio2;
                    try
                    {
                        // GetNewPoint keeps the sphere's own coordinate on the fixed axis and
                        // takes the other two from the hit.
                        sphere.Center = GetNewPoint(p, sphere.Center);

                        
                        if (AttachedProperties.GetName(sphere).EndsWith("1"))
                        {
                            StartPoint = sphere.Center;
                        }
                        else
                        {
                            EndPoint = sphere.Center;
                        }
                        DrawLine();
                    }
                    catch (Exception)
                    {
                    }

                }
                else
                {
                    Moving = false;
                }
            }
            else
            {

                Moving = false;
            }
        }

        /// <summary>
        /// Projects StartPoint and EndPoint through GetPoint into a two-point path, reuses the tube
        /// named Name+"Line" if one exists or creates a red one, then refreshes the label. When Y
        /// is not fixed, this also overwrites _coordinateY with each endpoint's Y.
        /// </summary>
        private void DrawLine()
        {
            Point3DCollection a = new Point3DCollection();

            if(!FixedY) _coordinateY = StartPoint.Y;
            _tmpPoint = StartPoint;
            a.Add(GetPoint());

            if (!FixedY) _coordinateY = EndPoint.Y;
            _tmpPoint = EndPoint;
            a.Add(GetPoint());

            // The direct cast assumes the first child whose name contains Name+"Line" is a tube.
            TubeVisual3D visualLine = (TubeVisual3D)DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains(Name + "Line")).FirstOrDefault();

            if (visualLine != null)
            {
                visualLine.Path = a;
            }
            else
            {
                var material= MaterialHelper.CreateMaterial(Colors.Red, 1);
                visualLine = new TubeVisual3D();
                AttachedProperties.SetName(visualLine, Name + "Line");                
                visualLine.Path = a;
                visualLine.Material = material;
                // The diameter is set only when the tube is created; later calls change only the
                // path.
                var diameter = (_fixedY == true ? LineDiameter1: LineDiameter2);                
                visualLine.Diameter = diameter;
                DrawVp.Children.Add(visualLine);
                
            }

            ShowDistance();
        }

        
        /// <summary>
        /// Recomputes ToothSize from the unrounded endpoints, then positions and fills the label.
        /// The label joins the viewport only when Y is fixed; otherwise it is created and filled
        /// but never added.
        /// </summary>
        private void ShowDistance()
        {

            ToothSize = distance3D(StartPoint, EndPoint);

            var visualText = (BillboardTextVisual3D)DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains(Name + "Text")).FirstOrDefault();
            if (visualText == null)
            {
                visualText = new BillboardTextVisual3D();
                var material = MaterialHelper.CreateMaterial(Colors.Red);
                visualText.Material = material;
                visualText.FontSize = 18;
                visualText.FontFamily = new System.Windows.Media.FontFamily("Comic Sans MS");
                AttachedProperties.SetName(visualText, Name + "Text");
                if (_fixedY) DrawVp.Children.Add(visualText);

            }
            // textPosition still holds the value from the previous DrawSegmentDelimiters call,
            // because that method runs at the end of this one; before any such call it is (0,0,0).
            var xDist = Math.Abs(textPosition.X - EndPoint.X);
            var zDist = Math.Abs(textPosition.Z - EndPoint.Z);

            // A label within 1 unit of EndPoint on X or Z is pushed 2 units away on that axis and
            // moved 2 in Y, down for "U" names and up otherwise. Example: textPosition (10,-25,3)
            // and EndPoint (10.5,-25,8) give xDist 0.5, so X becomes 12, while zDist 5 leaves Z
            // alone, and a "U" label lands at (12,-27,3).
            if (Name.StartsWith("U"))
            {                
                textPosition.X = (xDist < 1 ? textPosition.X + 2 : textPosition.X);
                textPosition.Z = (zDist < 1 ? textPosition.Z + 2 : textPosition.Z);
                visualText.Position = new Point3D(textPosition.X, textPosition.Y - 2, textPosition.Z);
            }
            else
            {
                textPosition.X = (xDist < 1 ? textPosition.X + 2 : textPosition.X);
                textPosition.Z = (zDist < 1 ? textPosition.Z - 2 : textPosition.Z);
                visualText.Position = new Point3D(textPosition.X, textPosition.Y + 2, textPosition.Z);
            }
            // Rounding happens before formatting, so 7.3456 shows as 7.35; ToString uses the
            // current culture's decimal separator.
            ToothSize = Math.Round(ToothSize, 2);
            visualText.Text = ToothSize.ToString();

            // Runs last, so the label anchor it computes is used on the next refresh.
            DrawSegmentDelimiters();
        }
        /// <summary>
        /// Places sphere 2 at the hit for p unless it already exists, then always clears the cached
        /// drag target so the next MoveMeasures call looks up a fresh visual.
        /// </summary>
        public void DrawPoint2(System.Windows.Point p)
        {
            if (!_point2Done)
            {
                //Buscando el punto 2 del translineal
                var hit = DrawVp.FindNearestPoint(p);
                if (hit.HasValue)
                {
                    _tmpPoint = (Point3D)hit;
                    var material = MaterialHelper.CreateMaterial(Colors.CadetBlue,1);
                    var pointRadious = (_fixedY == true ? SphereRadio1 : SphereRadio2);
                    SphereVisual3D sphereVisual = new SphereVisual3D { Center = GetPoint(), Radius= pointRadious, Material=material };
                    AttachedProperties.SetName(sphereVisual, Name + "TeethWidthPoint2");
                    DrawVp.Children.Add(sphereVisual);
                    _point2Done = true;                    
                }
            }
            _visualToMove = null;
        }

        /// <summary>
        /// Label anchor that DrawSegmentDelimiters sets from the cone origin with the larger Z, and
        /// that ShowDistance reads and shifts.
        /// </summary>
        Point3D textPosition;
        /// <summary>
        /// Draws a 3-unit tick across the line at each end (1.5 to each side), aims and places both
        /// cones, and picks the label anchor. The cone lookups are cast without a null check, so
        /// both cones must already be in DrawVp. Example: Start (0,y,0) and End (4,y,3) give an
        /// angle of atan(0.75) ≈ 0.6435; angle + π/2 yields offset (-0.9, 1.2), so the start tick
        /// runs from (-0.9,y,1.2) to (0.9,y,-1.2).
        /// </summary>
        private void DrawSegmentDelimiters()
        {
            double angle = GetAngle();
            var segmentDelimiter1 = (TubeVisual3D)DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains(Name + "Delimiter1")).FirstOrDefault();
            var segmentDelimiter2 = (TubeVisual3D)DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains(Name + "Delimiter2")).FirstOrDefault();
            Point3DCollection a = new Point3DCollection();
            Point3DCollection b = new Point3DCollection();
            
            var delimiterPoint = getDelimiterPoint(angle + (Math.PI / 2), 1.5);


            if (!FixedY) _coordinateY = StartPoint.Y;
            _tmpPoint = StartPoint;
            // The 2D offset's X goes to world X and its Y to world Z, so the ticks are
            // perpendicular to the line only within the XZ plane.
            a.Add(new Point3D(StartPoint.X + delimiterPoint.X, _coordinateY, StartPoint.Z + delimiterPoint.Y));
            if (!FixedY) _coordinateY = EndPoint.Y;
            b.Add(new Point3D(EndPoint.X + delimiterPoint.X, _coordinateY, EndPoint.Z + delimiterPoint.Y));

            delimiterPoint = getDelimiterPoint(angle - (Math.PI / 2), 1.5);
            if (!FixedY) _coordinateY = StartPoint.Y;
            a.Add(new Point3D(StartPoint.X + delimiterPoint.X, _coordinateY, StartPoint.Z + delimiterPoint.Y));
            if (!FixedY) _coordinateY = EndPoint.Y;
            b.Add(new Point3D(EndPoint.X + delimiterPoint.X, _coordinateY, EndPoint.Z + delimiterPoint.Y));

            var cone1 =(TruncatedConeVisual3D) DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains(Name + "Cone1")).FirstOrDefault();
            var cone2 = (TruncatedConeVisual3D)DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains(Name + "Cone2")).FirstOrDefault();
            cone1.Normal=GetConeNormal(1);
            cone2.Normal = GetConeNormal(2);
            cone1.Origin = GetConeOrigin(1);
            cone2.Origin = GetConeOrigin(2);

            // The label follows whichever cone origin has the larger Z, and cone 2 on a tie.
            if (cone1.Origin.Z > cone2.Origin.Z)
            {
                _tmpPoint = cone1.Origin;
                textPosition = GetPoint();
                
            }
            else
            {
                _tmpPoint = cone2.Origin;
                textPosition = GetPoint();
            }

                if (segmentDelimiter1 == null)
            {
                var material= MaterialHelper.CreateMaterial(Colors.Red,1);
                segmentDelimiter1 = new TubeVisual3D();
                AttachedProperties.SetName(segmentDelimiter1, Name + "Delimiter1");
                segmentDelimiter1.Path = a;
                segmentDelimiter1.Material = material;
                segmentDelimiter1.Diameter = LineDiameter1;
                DrawVp.Children.Add(segmentDelimiter1);
            }
            else
            {
                segmentDelimiter1.Path = a;
            }

            if (segmentDelimiter2 == null)
            {
                var material = MaterialHelper.CreateMaterial(Colors.Red, 1);
                segmentDelimiter2 = new TubeVisual3D();
                AttachedProperties.SetName(segmentDelimiter2, Name + "Delimiter2");
                segmentDelimiter2.Path = b;
                segmentDelimiter2.Material = material;
                segmentDelimiter2.Diameter = LineDiameter1;
                DrawVp.Children.Add(segmentDelimiter2);
            }
            else
            {
                segmentDelimiter2.Path = b;
            }
            
            // Cones are shown in both cases, and the ticks are hidden when Y is not fixed.
            if (FixedY)
            {
                cone1.Visible = true;
                cone2.Visible = true;
            }
            else
            {
                cone1.Visible = true;
                cone2.Visible = true;
                segmentDelimiter1.Visible =false;
                segmentDelimiter2.Visible = false;
            }
        }

        #endregion
        
        /// <summary>
        /// Converts polar to Cartesian: radius 2 at angle 0 gives (2, 0), and at π/2 gives about
        /// (0, 2).
        /// </summary>
        private Point getDelimiterPoint(double ang,double radious=1.5)
        {
            Point p = new Point();
            double x =  radious * Math.Cos(ang);
            double y =  radious * Math.Sin(ang);
            p.X = x;
            p.Y = y;

            return p;
        }
               
        /// <summary>
        /// Shows or hides every child whose name contains "Line", "TeethWidthPoint" or "Cone"
        /// without filtering by Name, so all such visuals in the viewport change together. Each
        /// foreach casts to a fixed type, so a matching child of another type throws. Ticks and
        /// labels are handled only when Y is fixed: hiding blanks a label's text, and showing
        /// refills it with the rounded distance.
        /// </summary>
        public void Show(bool show)
        {
            var tubs = DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains("Line"));

            foreach (TubeVisual3D item in tubs)
            {
                item.Visible = show;
            }


            var spheres = DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains("TeethWidthPoint"));
            foreach (SphereVisual3D item in spheres)
            {
                item.Visible = show;
            }

            var cones = DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains("Cone"));
            foreach (TruncatedConeVisual3D item in cones)
            {
                item.Visible = show;
            }
            if (_fixedY)
            {
                var dels = DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains("Delimiter"));
                foreach (TubeVisual3D item in dels)
                {
                    item.Visible = show;
                }

                var texts = DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains(Name + "Text"));
                ToothSize = distance3D(StartPoint, EndPoint);
                foreach (BillboardTextVisual3D item in texts)
                {
                    if(show)
                    {
                        ToothSize = Math.Round(ToothSize, 2);
                        item.Text = ToothSize.ToString();
                    }
                    else
                    {
                        item.Text = string.Empty;
                    }
                }
            }
        }

        
        /// <summary>
        /// Highlights visuals whose names contain the given name and resets every other
        /// keyword-named visual to normal color and size. The string "null", which is the default,
        /// stands for this instance's Name. The method returns true if any line, sphere or tick
        /// matched; a cone match alone does not set it. Sizes follow this instance's _fixedY even
        /// for visuals of other measures.
        /// </summary>
        public bool HighLightMeasures(string _name="null")
        {
            bool hit = false;

            string name = (_name.Equals("null") == true ? Name : _name);
            var tubs = DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains("Line"));

            foreach (TubeVisual3D item in tubs)
            {
                if (AttachedProperties.GetName(item).Contains(name))
                {
                    item.Diameter = (_fixedY == true ? LineDiameter1 : LineDiameter2);
                    item.Material = MaterialHelper.CreateMaterial(Colors.DeepPink, 1);
                    hit = true;
                }
                else
                {
                    item.Diameter = (_fixedY == true ? LineDiameter1 : LineDiameter2);
                    item.Material = MaterialHelper.CreateMaterial(Colors.Red, 1);
                }
            }


           var spheres = DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains("TeethWidthPoint"));
            foreach (SphereVisual3D item in spheres)
            {
                if (AttachedProperties.GetName(item).Contains(name))
                {
                    // A highlighted sphere grows to 0.5 on the Y plane, and MoveMeasures restores
                    // the normal radius when that sphere is dragged.
                    item.Radius = (_fixedY == true ? 0.5 : SphereRadio2);
                    item.Material = MaterialHelper.CreateMaterial(Colors.LightPink, 1);
                    hit = true;
                }
                else
                {
                    item.Radius = (_fixedY == true ? SphereRadio1 : SphereRadio2);
                    item.Material = MaterialHelper.CreateMaterial(Colors.CadetBlue, 1);
                }
            }

            var dels = DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains("Delimiter"));
            foreach (TubeVisual3D item in dels)
            {
                if (AttachedProperties.GetName(item).Contains(name))
                {
                    item.Diameter = (_fixedY == true ? LineDiameter1 : LineDiameter2);
                    item.Material = MaterialHelper.CreateMaterial(Colors.DeepPink, 1);
                    hit = true;
                }
                else
                {
                    item.Diameter = (_fixedY == true ? LineDiameter1 : LineDiameter2);
                    item.Material = MaterialHelper.CreateMaterial(Colors.Red, 1);
                }
            }

            var cones = DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains("Cone"));
            foreach (TruncatedConeVisual3D item in cones)
            {
                if (AttachedProperties.GetName(item).Contains(name))
                {
                    item.Material = MaterialHelper.CreateMaterial(Colors.DarkBlue, 1);
                }
                else
                {
                    item.Material = MaterialHelper.CreateMaterial(Colors.CadetBlue, 1);
                }
            }
            return hit;
        }
        /// <summary>
        /// Builds the whole measure at once for an instance made with the (name, point)
        /// constructor. It adopts VP as DrawVp, projects both points onto the fixed plane for the
        /// spheres and cones, and draws everything. StartPoint and EndPoint keep the given
        /// coordinates, so ToothSize is the unprojected distance: start (1,0,0) and end (4,0,4) on
        /// a Y = -5 plane put both spheres at Y = -5 and the length is 5. Each call adds new
        /// spheres and cones.
        /// </summary>
        public void SetEndPoint(HelixViewport3D VP, Point3D ePoint)
        {
            _tmpPoint = StartPoint;            
            Point3D stPoint = GetPoint();

            EndPoint = ePoint;
            _tmpPoint = EndPoint;

            Point3D eP = GetPoint();

            ToothSize = distance3D(StartPoint, EndPoint);
            DrawVp = VP;

            var material = MaterialHelper.CreateMaterial(Colors.CadetBlue, 1);
            var pointRadious = (_fixedY == true ? SphereRadio1 : SphereRadio2);
            SphereVisual3D sphere1 = new SphereVisual3D { Center = stPoint, Radius = pointRadious, Material = material };
            AttachedProperties.SetName(sphere1, Name + "TeethWidthPoint1");
            DrawVp.Children.Add(sphere1);
            _point1Done = true;

            var coneRadious = (_fixedY == true ? ConeBaseRadius1 : ConeBaseRadius2);
            var coneHeight = (_fixedY == true ? ConeHeight1 : ConeHeight2);


            TruncatedConeVisual3D cone1 =
                new TruncatedConeVisual3D()
                {
                    Origin = sphere1.Center, BaseRadius = coneRadious, Height = coneHeight,
                    Material = material, BackMaterial = MaterialHelper.CreateMaterial(Colors.Green), Visible = false
                };

            AttachedProperties.SetName(cone1, Name + "Cone1");
            DrawVp.Children.Add(cone1);

            
            var sphere2 = new SphereVisual3D { Center = eP, Radius = pointRadious, Material = material };
            AttachedProperties.SetName(sphere2, Name + "TeethWidthPoint2");
            DrawVp.Children.Add(sphere2);
            _point2Done = true;

            TruncatedConeVisual3D cone2 =
                new TruncatedConeVisual3D()
                {
                    Origin = sphere2.Center, BaseRadius = coneRadious, Height = coneHeight,
                    Material = material, BackMaterial = MaterialHelper.CreateMaterial(Colors.Green), Visible = false
                };

            AttachedProperties.SetName(cone2, Name + "Cone2");
            DrawVp.Children.Add(cone2);
            // DrawSegmentDelimiters runs before DrawLine so that textPosition is set before
            // ShowDistance reads it; DrawLine then runs it a second time at the end.
            DrawSegmentDelimiters();
            DrawLine();
        }
        #region [COORD. HANDLERS]
        /// <summary>
        /// Projects _tmpPoint onto the fixed plane: the fixed axis takes its stored coordinate and
        /// the other two come from _tmpPoint. With Y fixed at -25 and _tmpPoint (3,7,2), the result
        /// is (3,-25,2).
        /// </summary>
        private Point3D GetPoint()
        {
            return new Point3D() { X = GetX(), Y = GetY(), Z = GetZ() };
        }
        private double GetX()
        {
            if (!_xInitialized) 
            {
                _xInitialized = true;
            }
            return _fixedX ? CoordinateX : _tmpPoint.X;
        }
        private double GetY()
        {
            return _fixedY ? _coordinateY : _tmpPoint.Y;
        }
        private double GetZ()
        {
            return _fixedZ ? _coordinateZ : _tmpPoint.Z;
        }
        #endregion

        /// <summary>
        /// Slope angle of the line in the plane of the two free axes, taken with Atan, so it lies
        /// in [-π/2, π/2] and loses which way the line runs; GetConeOrigin recovers the direction
        /// from the sign of a coordinate difference. A zero divisor with a nonzero numerator gives
        /// ±infinity and therefore ±π/2.
        /// </summary>
        private double GetAngle()
        {
            double angle = 0;
            if (_fixedY)
            {
                angle = Math.Atan((EndPoint.Z - StartPoint.Z) / (EndPoint.X - StartPoint.X));
            }
            else if (_fixedX)
            {
                angle = Math.Atan((EndPoint.Y - StartPoint.Y) / (EndPoint.Z - StartPoint.Z));
            }
            else
            {
                angle = Math.Atan((EndPoint.Y - StartPoint.Y) / (EndPoint.X - StartPoint.X));
            }
                 
            return angle;
        }

        /// <summary>
        /// Cone 1's normal points from StartPoint toward EndPoint and cone 2's the opposite way,
        /// with the fixed axis component set to zero; when no flag is set, Z is the component
        /// dropped.
        /// </summary>
        private Vector3D GetConeNormal(int index)
        {
            Vector3D normal;
            if (index == 1)
            {
                if (_fixedX)
                {
                    normal = new Vector3D(0, EndPoint.Y - StartPoint.Y, EndPoint.Z - StartPoint.Z);
                }
                else if (_fixedY)
                {
                    normal = new Vector3D(EndPoint.X - StartPoint.X, 0, EndPoint.Z - StartPoint.Z);
                }
                else
                {
                    normal = new Vector3D(EndPoint.X - StartPoint.X, EndPoint.Y - StartPoint.Y, 0);
                }
            }
            else
            {
                if (_fixedX)
                {
                    normal = new Vector3D(0, StartPoint.Y - EndPoint.Y, StartPoint.Z - EndPoint.Z);
                }
                else if (_fixedY)
                {
                    normal = new Vector3D(StartPoint.X - EndPoint.X, 0, StartPoint.Z - EndPoint.Z);
                }
                else
                {
                    normal = new Vector3D(StartPoint.X - EndPoint.X, StartPoint.Y - EndPoint.Y, 0);
                }
            }
            return normal;
        }

        /// <summary>
        /// Places cone 1 a fixed distance back from EndPoint toward StartPoint, and cone 2 the same
        /// distance in from StartPoint: 2 units on the Y plane and ConeHeight2 on the X plane. The
        /// offset from Atan always points toward positive X (positive Z on the X plane), so the
        /// sign branch flips it when the line runs the other way. Example on Y: Start (0,y,0) and
        /// End (4,y,3) give offset (1.6,1.2), so cone 1 sits at (2.4,y,1.8) and cone 2 at
        /// (1.6,y,1.2). Overwrites _tmpPoint, and returns (0,0,0) when neither X nor Y is fixed.
        /// </summary>
        private Point3D GetConeOrigin(int index)
        {
            Point3D origin;

            if (_fixedY)
            {
                Point delimiterPoint = getDelimiterPoint(GetAngle(), 2);

                if (EndPoint.X - StartPoint.X < 0)
                {
                    if (index == 1)
                    {
                        _tmpPoint = EndPoint;
                        origin = GetPoint();
                        origin = new Point3D(origin.X + delimiterPoint.X, origin.Y, origin.Z + delimiterPoint.Y);
                    }
                    else
                    {
                        _tmpPoint = StartPoint;
                        origin = GetPoint();
                        origin = new Point3D(origin.X - delimiterPoint.X, origin.Y, origin.Z - delimiterPoint.Y);
                    }
                }
                else
                {
                    if (index == 1)
                    {
                        _tmpPoint = EndPoint;
                        origin = GetPoint();
                        origin = new Point3D(origin.X - delimiterPoint.X, origin.Y, origin.Z - delimiterPoint.Y);
                    }
                    else
                    {
                        _tmpPoint = StartPoint;
                        origin = GetPoint();
                        origin = new Point3D(origin.X + delimiterPoint.X, origin.Y, origin.Z + delimiterPoint.Y);
                    }
                }
            }
            else if (_fixedX)
            {
                Point delimiterPoint = getDelimiterPoint(GetAngle(),ConeHeight2 );

                if (EndPoint.Z - StartPoint.Z < 0)
                {
                    if (index == 1)
                    {
                        _tmpPoint = EndPoint;
                        origin = GetPoint();
                        origin = new Point3D(origin.X, origin.Y + delimiterPoint.Y, origin.Z + delimiterPoint.X);
                    }
                    else
                    {
                        _tmpPoint = StartPoint;
                        origin = GetPoint();
                        origin = new Point3D(origin.X, origin.Y - delimiterPoint.Y, origin.Z - delimiterPoint.X);
                    }
                }
                else
                {
                    if (index == 1)
                    {
                        _tmpPoint = EndPoint;
                        origin = GetPoint();
                        origin = new Point3D(origin.X, origin.Y - delimiterPoint.Y, origin.Z - delimiterPoint.X);
                    }
                    else
                    {
                        _tmpPoint = StartPoint;
                        origin = GetPoint();
                        origin = new Point3D(origin.X, origin.Y + delimiterPoint.Y, origin.Z + delimiterPoint.X);
                    }
                }
            }
            else
            {
                origin = new Point3D();
            }

            return origin;
        }

        /// <summary>
        /// Projects the hit for p1 while temporarily using center's coordinates as the fixed
        /// values, so a dragged sphere stays on its own plane even if the stored value differs; all
        /// three stored coordinates are restored afterwards. With no hit, _tmpPoint keeps its last
        /// value and the sphere moves there.
        /// </summary>
        private Point3D GetNewPoint(System.Windows.Point p1, Point3D center)
        {
            var hit = DrawVp.FindNearestPoint(p1);
            if (hit.HasValue)
                _tmpPoint = (Point3D)hit;

            var CXt = CoordinateX;
            var CYt = _coordinateY;
            var CZt = _coordinateZ;
            CoordinateX = center.X;
            _coordinateY = center.Y;
            _coordinateZ = center.Z;

            var p = GetPoint();

            CoordinateX = CXt;
            _coordinateY = CYt;
            _coordinateZ = CZt;

            return p;
        }


        #region[MOVE MEASURE ELEMENTS]



        /// <summary>
        /// Sets each of this measure's end spheres straight to StartPoint or EndPoint without
        /// projection; names ending in "1" take the start.
        /// </summary>
        private void MoveSpheres()
        {
            var spheres = DrawVp.Children.Where(p => AttachedProperties.GetName(p) != null).Where(p => AttachedProperties.GetName(p).Contains("TeethWidthPoint"));
            foreach (var item in spheres)
            {
                var sphere = (SphereVisual3D)item;
                if (AttachedProperties.GetName(sphere).Contains(Name))
                {
                    sphere.Center = AttachedProperties.GetName(sphere).EndsWith("1") ? StartPoint : EndPoint;
                }
            }
        }

        /// <summary>
        /// Forces both endpoints to X = x, redraws the line, label, ticks and cones, then moves the
        /// spheres to match. CoordinateX affects later projections only while X is fixed.
        /// </summary>
        public void SetXCoord(double x)
        {
            CoordinateX = x;
            StartPoint = new Point3D(x, StartPoint.Y, StartPoint.Z);
            EndPoint = new Point3D(x, EndPoint.Y, EndPoint.Z);
            DrawLine();
            MoveSpheres();
            _xInitialized = true;
        }
        #endregion        
    }
}
