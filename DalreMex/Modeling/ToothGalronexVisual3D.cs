/*
 * Controls a single tooth model in the 3D view. At construction it restores a saved post-treatment
 * transform, it works out the transform shown for the current section, and it can snap the tooth
 * onto its bracket. MyBracket finds that bracket, either lazily as the nearest arch bracket or
 * through UpdateMyObject. MoveToBracket then appends translations and rotations to LastRevision,
 * which FinalTransform3D combines with PostTreatmentTransform. In aligner mode the transform comes
 * instead from the per-section Aligners list, and MoveToBracket writes its result back there.
 * Transform events from the view either translate the tooth or rotate its content about its
 * bounding-box center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows;
using DalreMex.Extensions;
using System.Xml.Serialization;
using System.ServiceModel;
using System.Windows.Input;
using HelixToolkit.Wpf;
using DalreMex.Modifications;
using DalreMex.Helpers;
using DynamicProperty;
using System.Windows.Controls;
using System.IO;
namespace DalreMex.Modeling
{
    public partial class ToothGalronexVisual3D : GalronexVisual3D, IWireScrollable, ISuperImposable, ICloudSaveable
    {
        /// <summary>
        /// Cache behind MyBracket. UpdateMyObject sets it, or the MyBracket getter fills it with
        /// the nearest arch bracket.
        /// </summary>
        public BracketGalronexVisual3D _myBracket;
        public Transform3D _previousTransform;
        private Matrix3D sgModelTransform;

        /// <summary>
        /// a visual to represent the orientation points
        /// </summary>
        /// <remarks>is used to remove the visuals later</remarks>
        public List<Visual3D> OrientationPointVisuals { get; set; } = new List<Visual3D>();
        /// <summary>
        /// The orientation points for the setup
        /// use AddBracketOrientationPoints in AlbFile base to add the bracket points
        /// </summary>
        public List<Point3D> OrientationPoints { get; set; } = new List<Point3D>();

        /// <summary>
        /// Creates the tooth's lists and helpers, then hooks the reapply events from the
        /// revise-setup control. It restores a saved post-treatment transform, and calls Paint only
        /// after all of this state exists.
        /// </summary>
        public ToothGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content)
            : base(index, parentTheModel, galronexViewPort, content)
        {
            this.PenetrationData = new List<ToothPenetrationData>();
            this.Strippers = new List<DalreMex.Aligners.Stripper>();
            this.MovementsCalculator = new MovementsCalculator(this);

            this.Aligners = new DalreMex.Aligners.AlignersLinkedList(this);

            // -1 marks "no strip stage". ToothIdIndex below uses the same -1 convention, and Color
            // checks it.
            StripStage = -1;
            this.StoredOcclussionPoint = new List<StoredOcclussionPoint>();
            Intersections = new List<Intersection>();
            GumPoints = new List<int>();
            Transformed += new EventHandler<TransformEventArgs>(ToothGalronexVisual3D_Transformed);
            PostTreatmentTransform = new MatrixTransform3D();
            this.MainWindow.ReviseSetupControl.ReapplyBracket += ReviseSetupControl_ReapplyBracket;
            this.MainWindow.ReviseSetupControl.ReapplyTooth += ReviseSetupControl_ReapplyTooth;
            ToothIdIndex = -1;
            // Searches the loaded transformation records for this tooth. An entry matches when its
            // file name equals the model file name, its index equals this tooth's Index, its
            // section is 100 and its revision equals the model version. The loop never breaks, so
            // if several entries match, the last one wins. int.Parse throws if any Index, Section
            // or Revision value is not numeric.
            if (MainViewModel.Transformations != null)
            {
                foreach (DataProperty model in MainViewModel.Transformations.ExtendedProperties)
                {
                    if (model.ExtendedProperties["Filename"].Value == Path.GetFileName(ParentTheModel.Path))
                    {
                        if (int.Parse(model.ExtendedProperties["Index"].Value) == this.Index)
                        {
                            foreach (DataProperty data in model.ExtendedProperties["TransformationsCollection"].ExtendedProperties)
                            {
                                // Only section-100 entries hold the post-treatment transform, so
                                // every other section is skipped.
                                if (int.Parse(data.ExtendedProperties["Section"].Value) != 100)
                                    continue;

                                if (int.Parse(data.ExtendedProperties["Revision"].Value) == ParentTheModel.Version)
                                {
                                    // Each property gets its own ToTransform3D call, so the live
                                    // transform and the original one are built as separate
                                    // objects.
                                    PostTreatmentTransform = data.ExtendedProperties["Transformation"].ExtendedProperties.ToTransform3D();
                                    OriginalPostTreatmentTransform = data.ExtendedProperties["Transformation"].ExtendedProperties.ToTransform3D();
                                }
                            }
                        }
                    }
                }
            }

            Paint();
        }

        public List<ToothPenetrationData> PenetrationData { get; set; }
        public ToothCollision ToothCollision { get; set; }
        public MovementsCalculator MovementsCalculator { get; set; }
        #region Methods Area

        public Rect3D ToothBox
        {
            // Recomputed on every read; nothing is cached.
            get { return this.CalculateBox(); }
        }
        public void CalculateEdgePoints()
        {
        }

        /// <summary>
        /// Center the compeles model independed of parts selected to treat
        /// </summary>
        public Point3D PreTreatmentCenter
        {
            get
            {
                // Uses the bounds of the whole content, regardless of which teeth are selected for
                // treatment.
                return DalreMex.Extensions.Extensions.GetCenter(this.Content.Bounds);
            }
        }

        public List<Point3D> EdgePoints { get; set; }
        #endregion

        public override Transform3D FinalTransform3D
        {
            get
            {
                // In aligner mode, the current section's aligner transform is used directly if one
                // exists. Otherwise the section-100 aligner transform is passed to
                // GetDividedTransform3DGroup with the current section (or 100 under
                // SimulatePostMode). With no aligner at all, the identity is returned.
                if (this.MainWindow.Aligner)
                {
                    if (this.Aligners.ContainsKey(MainViewModel.ModelStatus.Section))
                        return this.Aligners[MainViewModel.ModelStatus.Section].Transformation;
                    else if (this.Aligners.ContainsKey(100))
                        return GalronexHelpers.GetDividedTransform3DGroup(OriginalTransform3D, this.Aligners[100].Transformation, 100d, SimulatePostMode ? 100 : MainViewModel.ModelStatus.Section);
                    else
                        return Transform3D.Identity;
                }
                // Outside aligner mode, the post-treatment transform is combined with either
                // LastRevision or PrevoiusTransform, depending on the viewport's
                // ShowDoctorsTransformation flag. The result is passed with OriginalTransform3D to
                // GetDividedTransform3DGroup, using section 100 under SimulatePostMode.
                return GalronexHelpers.GetDividedTransform3DGroup(OriginalTransform3D, Transform3DHelper.CombineTransform(PostTreatmentTransform, this.GalronexViewPort.ShowDoctorsTransformation ? LastRevision : PrevoiusTransform), 100d, SimulatePostMode ? 100 : MainViewModel.ModelStatus.Section);
            }
        }

        private void ReviseSetupControl_ReapplyTooth(object sender, EventArgs e)
        {
            // The event reaches every tooth, so only the selected ones react.
            if (this.IsSelected)
            {
                this.ReapplyTooth();
            }
        }

        /// <summary>
        /// Re-snaps the tooth to its bracket in post mode and records a bracket revision. It then
        /// returns to pre mode and refreshes both transforms. Nothing happens when MyBracket is
        /// null.
        /// </summary>
        public void ReapplyTooth()
        {
            if (MyBracket != null)
            {
                SimulatePost();
                this.MoveToBracket(null, 0);
                MyBracket.AddBracketRevision();
                SimulatePre();
                // MyBracket is read again because it is computed on each access and can come back
                // null.
                if (this.MyBracket != null)
                {
                    MyBracket.Transform = MyBracket.FinalTransform3D;
                }

                // LastRevision is renewed before Transform is rebuilt from it through
                // FinalTransform3D.
                LastRevision = LastRevision.ReNew();
                Transform = FinalTransform3D;
            }
        }

        public Aligner CurrentAligner
        {
            get
            {
                // Returns null when the current section has no aligner.
                if (this.Aligners.ContainsKey(MainViewModel.ModelStatus.Section))
                    return this.Aligners[MainViewModel.ModelStatus.Section];
                else
                    return null;
            }
        }

        public override Color Color
        {
            get
            {
                // Holding T highlights in yellow any tooth that still has the normal color and no
                // tooth id (ToothIdIndex == -1). Otherwise the normal tooth color is shown as
                // FloralWhite, and any other color passes through unchanged.
                if (base.Color == GalronexVisual3D.ToothNormal && ToothIdIndex == -1 && System.Windows.Input.Keyboard.IsKeyDown(Key.T))
                {
                    return Colors.Yellow;
                }
                else
                {
                    if (base.Color == GalronexVisual3D.ToothNormal)
                    {
                        return Colors.FloralWhite;
                    }
                    return base.Color;
                }
            }
        }

        /// <summary>
        /// Forwards the reapply request to the bracket only for a selected tooth that has a
        /// bracket.
        /// </summary>
        public void ReviseSetupControl_ReapplyBracket(object sender, EventArgs e)
        {
            if (IsSelected)
            {
                if (MyBracket != null)
                {
                    MyBracket.ReapplyBracket();
                }
            }
        }

        /// <summary>
        /// Fits the tooth onto a bracket's base in three steps, by appending transforms to
        /// LastRevision. First it translates, then it rotates about four base edge points, then it
        /// moves along the bracket axis by the closest signed gap plus penetration. With no bracket
        /// argument it uses MyBracket, and it returns early when neither a bracket nor its
        /// BracketPoints exist.
        /// </summary>
        public void MoveToBracket(ISurface bracket = null, double penetration = 0d)
        {
            if (bracket == null)
            {
                if (MyBracket == null) return;
                bracket = MyBracket;
            }
            if (bracket.BracketPoints == null)
                return;

            // Snapshot restored at the end if any edge point finds no hit.
            Transform3DGroup back = LastRevision.Clone();

            bool mini = false;
            // Aligner mode is switched off so FinalTransform3D uses LastRevision. LastRevision is
            // seeded with the current section's aligner transform, and the mode is switched back
            // on at the end.
            if (MainWindow.Aligner)
            {
                mini = true;
                MainWindow.Aligner = false;
                LastRevision = new Transform3DGroup();
                LastRevision.Children.Add(this.Aligners[this.MainViewModel.ModelStatus.Section].Transformation);
            }


            bool DoMovement = true;

            // Finds the point on the tooth nearest the bracket base center, in the bracket's axis
            // direction. The tooth is then translated so that this hit point lands on the base
            // center.
            var target = this.MainWindow.MainViewModel.Model.GetNearestHitPoint(this, bracket.Transform.Transform(bracket.BracketPoints.BasePointCenter), bracket.Transform.Transform(bracket.BracketPoints.AxisPoint), bracket.Transform.Transform(bracket.BracketPoints.BasePoint1));
            if (target != null)
            {
                this.LastRevision.Children.Add(new TranslateTransform3D(bracket.Transform.Transform(bracket.BracketPoints.BasePointCenter) - ((GalronexVisual3D)target.Visual).FinalTransform3D.Transform(target.Position)));
                Transform = FinalTransform3D;
            }
            MeshBuilder builder = new MeshBuilder();
            List<SurfacePoints> points = new List<SurfacePoints>();
            // Four edge points of the bracket base are paired with rotation axes. Points 14 and 23
            // rotate about the line through the midpoints of sides 1-2 and 3-4; points 12 and 34
            // rotate about the line through the midpoints of sides 1-4 and 2-3. Points 23 and 34
            // are flagged Half, so they rotate by only half their angle.
            points.Add(new SurfacePoints()
            {
                Point3D = bracket.Transform.Transform(bracket.BracketPoints.BasePoint14),
                RotationAxis = bracket.Transform.Transform(bracket.BracketPoints.BasePoint1).
                  GetCenterPoint3D(bracket.Transform.Transform(bracket.BracketPoints.BasePoint2)) -
                  bracket.Transform.Transform(bracket.BracketPoints.BasePoint3).
                  GetCenterPoint3D(bracket.Transform.Transform(
                  bracket.BracketPoints.BasePoint4))
            });
            points.Add(new SurfacePoints()
            {
                Point3D = bracket.Transform.Transform(bracket.BracketPoints.BasePoint23),
                Half = true,
                RotationAxis = bracket.Transform.Transform(bracket.BracketPoints.BasePoint1).
                GetCenterPoint3D(bracket.Transform.Transform(bracket.BracketPoints.BasePoint2)) -
                bracket.Transform.Transform(bracket.BracketPoints.BasePoint3).
              GetCenterPoint3D(bracket.Transform.Transform(bracket.BracketPoints.BasePoint4))

            });
            points.Add(new SurfacePoints()
            {
                Point3D = bracket.Transform.Transform(bracket.BracketPoints.BasePoint12),
                RotationAxis = bracket.Transform.Transform(bracket.BracketPoints.BasePoint1).
                GetCenterPoint3D(bracket.Transform.Transform(bracket.BracketPoints.BasePoint4)) -
                bracket.Transform.Transform(bracket.BracketPoints.BasePoint2).
                GetCenterPoint3D(bracket.Transform.Transform(bracket.BracketPoints.BasePoint3))
            });
            points.Add(new SurfacePoints()
            {
                Point3D = bracket.Transform.Transform(bracket.BracketPoints.BasePoint34),
                Half = true,
                RotationAxis = bracket.Transform.Transform(bracket.BracketPoints.BasePoint1).
                GetCenterPoint3D(bracket.Transform.Transform(bracket.BracketPoints.BasePoint4)) -
                bracket.Transform.Transform(bracket.BracketPoints.BasePoint2).
                GetCenterPoint3D(bracket.Transform.Transform(bracket.BracketPoints.BasePoint3))
            });
            // For each edge point the tooth is rotated about the base center by the angle between
            // the edge point and its hit point. The sign is tried as negative first. If the gap
            // (l) grows afterwards, the rotation is replaced by the positive angle. For example,
            // with a 6° angle, -6° is tried; if the gap rises from 0.5 to 0.7, +6° is used
            // instead.
            foreach (var item in points)
            {
                Point3D BasePoint = item.Point3D;
                var Target = this.MainWindow.MainViewModel.Model.GetNearestHitPoint(this,
                    BasePoint, bracket.Transform.Transform(bracket.BracketPoints.AxisPoint),
                bracket.Transform.Transform(bracket.BracketPoints.BasePoint1));
                if (Target != null)
                {
                    builder.AddEllipsoid(((GalronexVisual3D)Target.Visual).FinalTransform3D.Transform(Target.Position), 1, 1, 1, 20, 10);
                    var l = BasePoint.DistanceTo(((GalronexVisual3D)Target.Visual).FinalTransform3D.Transform(Target.Position));

                    var angle = Vector3D.AngleBetween(bracket.Transform.Transform(bracket.BracketPoints.BasePointCenter) - BasePoint,
                        bracket.Transform.Transform(bracket.BracketPoints.BasePointCenter) - ((GalronexVisual3D)Target.Visual).FinalTransform3D.Transform(Target.Position));
                    this.LastRevision.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(item.RotationAxis, (item.Half ? angle / 2 : angle) * -1), bracket.Transform.Transform(bracket.BracketPoints.BasePointCenter)));

                    Transform = FinalTransform3D;
                    if (l < BasePoint.DistanceTo(((GalronexVisual3D)Target.Visual).FinalTransform3D.Transform(Target.Position)))
                    {
                        this.LastRevision.Children.RemoveAt(this.LastRevision.Children.Count - 1);
                        this.LastRevision.Children.Add(new RotateTransform3D(new AxisAngleRotation3D(item.RotationAxis, item.Half ? angle / 2 : angle), bracket.Transform.Transform(bracket.BracketPoints.BasePointCenter)));

                        Transform = FinalTransform3D;
                    }
                }
                else
                {
                    // A missing hit stops all rotation and later undoes every change made to
                    // LastRevision.
                    DoMovement = false;
                    break;
                }

            }
            if (DoMovement)
            {
                // The untransformed base points are gathered here; each one is moved into world
                // space inside the loop.
                List<Point3D> Puntos = new List<Point3D>(){
                bracket.BracketPoints.BasePoint12,
                bracket.BracketPoints.BasePoint23,
                bracket.BracketPoints.BasePoint34,
                bracket.BracketPoints.BasePoint14,

                bracket.BracketPoints.BasePoint1,
                bracket.BracketPoints.BasePoint2,
                bracket.BracketPoints.BasePoint3,
                bracket.BracketPoints.BasePoint4,};
                // Tracks the smallest signed gap over the eight base points. A gap counts as
                // negative when the hit is not marked Inverse. For example, gaps of 0.4 (not
                // inverse) and 0.2 (inverse) give -0.4 and 0.2, so distanceF is -0.4.
                Double distanceF = 1000;
                foreach (var item in Puntos)
                {
                    Point3D bp = bracket.Transform.Transform(item);
                    var t = this.MainWindow.MainViewModel.Model.GetNearestHitPoint(this,
                        bp, bracket.Transform.Transform(bracket.BracketPoints.AxisPoint),
                        bracket.Transform.Transform(bracket.BracketPoints.BasePoint1));
                    if (t != null)
                    {
                        Double distance = bp.DistanceTo(((GalronexVisual3D)t.Visual).FinalTransform3D.Transform(t.Position));
                        if (!t.Inverse)
                        {
                            distance = distance * -1;
                        }
                        if (distance < distanceF)
                        {
                            distanceF = distance;
                        }
                    }
                }
                // The final move runs along the unit vector from BasePoint1 toward AxisPoint. With
                // distanceF -0.4 and penetration 0.1, the tooth moves -0.3 along it.
                Vector3D Normalizado = bracket.Transform.Transform(bracket.BracketPoints.AxisPoint) - bracket.Transform.Transform(bracket.BracketPoints.BasePoint1);
                Normalizado.Normalize();
                distanceF += penetration;
                this.LastRevision.Children.Add(new TranslateTransform3D(Normalizado * distanceF));
                // In aligner mode the finished revision is stored as the current section's aligner
                // transform.
                if (this.Aligners.ContainsKey(MainViewModel.ModelStatus.Section))
                {
                    this.Aligners[this.MainViewModel.ModelStatus.Section].Transformation = LastRevision;
                }
            }
            else
            {
                LastRevision = back;
            }
            if (mini)
            {
                MainWindow.Aligner = true;
            }
        }
        /// <summary>
        /// When we make a post treatment and we need to keep the information for to open the file in the future
        /// </summary>
        public Transform3D PostTreatmentTransform { get; set; }

        /// <summary>
        /// The post treatment transform value from web server
        /// </summary>
        public Transform3D OriginalPostTreatmentTransform { get; set; }

        /// <summary>
        /// Runs the base update, then links the bracket whose ObjectId equals the ALB file's
        /// MyObject. The bracket is searched in the given visuals, or all visuals when none are
        /// given. The cache is left unchanged when no visual matches, and is set to null when the
        /// match is not a bracket.
        /// </summary>
        public override void UpdateMyObject(List<GalronexVisual3D> visuals = null)
        {
            base.UpdateMyObject();
            IEnumerable<GalronexVisual3D> All = visuals ?? this.MainViewModel.AllVisuals;
            if (ParentTheModel.ALBFile != null && ParentTheModel.ALBFile.MyObject != null)
            {
                GalronexVisual3D Current = All.FirstOrDefault(p => p.ObjectId == ParentTheModel.ALBFile.MyObject);
                if (Current != null)
                {
                    _myBracket = Current as BracketGalronexVisual3D;
                }
                else
                {
                }
            }
        }
        public BracketGalronexVisual3D MyBracket
        {
            get
            {
                // With no cached bracket, the arch bracket whose center is nearest this tooth's
                // center is picked and cached. The strict comparison keeps the earlier bracket on
                // a tie.
                if (_myBracket == null)
                {
                    BracketGalronexVisual3D Closest = this.ArchBrackets.FirstOrDefault();
                    if (Closest != null)
                    {
                        Double DistanceToSurface = Closest.Center.DistanceTo(this.Center);
                        var bb = this.ArchBrackets.First();
                        foreach (BracketGalronexVisual3D item in this.ArchBrackets)
                        {
                            if (item.Center.DistanceTo(this.Center) < DistanceToSurface)
                            {
                                DistanceToSurface = item.Center.DistanceTo(this.Center);
                                bb = item;
                            }
                        }
                        this._myBracket = bb;
                    }
                    else
                    {
                        return null;
                    }
                }
                // A bracket is returned only if it points back to this tooth; otherwise null is
                // returned, but the cached bracket is kept.
                if (Object.Equals(_myBracket.MyTooth, this))
                {
                    return _myBracket;
                }
                return null;
            }
        }

        #region Events Area
        void ToothGalronexVisual3D_Transformed(object sender, TransformEventArgs e)
        {
            // Translate events go through ApplyTransform. Every other event rotates
            // Content.Transform directly, by e.RotationAngle.
            if (e.TransformType == TransformType.Translate)
            {
                var xc = new TranslateTransform3D(e.TranslateVector3D);
                ApplyTransform(xc);
            }
            else
            {
                Vector3D vector3D = e.TranslateVector3D;
                
                // For Left and Right rotations under an orthographic camera, the axis is the
                // camera's look direction; otherwise it is the event's vector.
                if (e.Direction == Direction.Right || e.Direction == Direction.Left)
                {
                    OrthographicCamera camera = this.GalronexViewPort.Camera as OrthographicCamera;
                    if (camera != null)
                    {
                        vector3D = camera.LookDirection;
                    }
                }
           
                Point3D CenterRoot = this.Content.Bounds.GetCenter();
                RotateTransform3D rotateTransform3D = new RotateTransform3D(new AxisAngleRotation3D(vector3D, e.RotationAngle))
                {
                    CenterX = CenterRoot.X,
                    CenterY = CenterRoot.Y,
                    CenterZ = CenterRoot.Z
                };
                // The existing content transform and the new rotation are wrapped in a new group,
                // so each rotation adds one more level of nesting.
                Transform3DGroup transform3DGroup = new Transform3DGroup();
                transform3DGroup.Children.Add(Content.Transform);
                transform3DGroup.Children.Add(rotateTransform3D);
                Content.Transform = transform3DGroup;
            }
        }
        #endregion


        #region ContextMenu Area
        /// <summary>
        /// Adds a "Test" menu item that stays collapsed, so it is never visible. Its click handler
        /// is still attached.
        /// </summary>
        protected override void CreateContextMenu()
        {
            base.CreateContextMenu();
            MenuItem Test = _galronexContextMenu.CreateItem("Test");
            Test.Click += new System.Windows.RoutedEventHandler(test_Click);
            Test.Visibility = System.Windows.Visibility.Collapsed;
        }

        void test_Click(object sender, RoutedEventArgs e)
        {
            // Draws the content's bounding box as a blue wireframe, one unit thick, and adds it to
            // the viewport.
            MeshBuilder B = new MeshBuilder();
            B.AddBoundingBox(this.Content.Bounds, 1);
            this.GalronexViewPort.Children.Add(B.ToModelVisual3D(Materials.Blue));
        }
        #endregion
    }
}
