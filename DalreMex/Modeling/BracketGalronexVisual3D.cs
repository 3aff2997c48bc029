/*
 * Shows a bracket mesh in the 3D viewport and keeps it tied to one tooth and, optionally, to the
 * arch wire of the same arch. Bracket landmark points come either from a web API query keyed by
 * mesh statistics or from a saved cloud revision. Those points drive the direction vectors used
 * for nudges and the wing points used for wire alignment and torque. Most edits follow the same
 * order: switch MainViewModel to section 0 or 100, combine a step into Transform, record a
 * revision relative to the tooth, refresh Transform from FinalTransform3D, then switch back.
 * Outside section 0, or in simulate-post mode, FinalTransform3D appends the tooth's own final
 * transform, so moving the tooth carries the bracket with it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Newtonsoft.Json;
using DalreMex.Extensions;
using DalreMex.Helpers;
using DalreMex.Modifications;
using HelixToolkit.Wpf;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;

namespace DalreMex.Modeling
{
    /// <summary>
    /// Implements ISurface through the explicit Transform property at the end of the class, which
    /// forwards to the visual's own Transform.
    /// </summary>
    public sealed class BracketGalronexVisual3D : GalronexVisual3D, IWireScrollable, ICloudSaveable, ISurface
    {
        /// <summary>
        /// Marker set whose center-flagged point is the only thing read from it, through
        /// CenterVector3D.
        /// </summary>
        private readonly BracketMarkers _markers;
        /// <summary>
        /// Tooth returned by AssociatedTooth; separate from _myTooth, which backs MyTooth.
        /// </summary>
        private ToothGalronexVisual3D _toothGalronexVisual3D;
        private readonly MainWindow _mainWindow;
        private readonly string _markersFilePath;
        /// <summary>
        /// Set to true once the mesh editor has been opened on this bracket.
        /// </summary>
        private bool _refreshPoints;
        /// <summary>
        /// Backing field for MyTooth. It is set by the ray hit in DownloadBracketPoints, by the ALB
        /// object id in UpdateMyObject, or by the nearest-center search in MyTooth.
        /// </summary>
        public ToothGalronexVisual3D _myTooth;

        public ToothGalronexVisual3D AssociatedTooth
        {
            get
            {
                return _toothGalronexVisual3D ?? GetMyTooth();
            }
        }

        public override Color Color
        {
            // Checks run in order: test mode without landmarks gives PaleGreen. Holding T while
            // the bracket still has its constructor defaults (torque 0, separation 0.5) and the
            // default color gives Yellow. Otherwise the default tooth color is swapped for
            // LightBlue.
            get
            {
                if (MainWindow.Test && BracketPoints == null)
                {
                    return Colors.PaleGreen;
                }

                if (base.Color == ToothNormal && Torque.Equals(0) && WingSeparation.Equals(0.5) &&
                    Keyboard.IsKeyDown(Key.T))
                {
                    return Colors.Yellow;
                }
                if (base.Color == ToothNormal) return Colors.LightBlue;
                return base.Color;
            }
        }

        public override bool Editable
        {
            // Editing is allowed exactly when MaxVersion is true.
            get
            {
                return MaxVersion;
            }
        }

        public Vector3D? CenterVector3D
        {
            // Returns null when there are no marker points. First throws InvalidOperationException
            // when the list exists but no point has IsCenter set.
            get
            {
                if (_markers.MarkerPoints != null)
                {
                    var center = _markers.MarkerPoints.First(p => p.IsCenter);
                    return center.Vector3D;
                }
                return null;
            }
        }

        /// <summary>
        /// Every bracket subscribes to this event in its constructor, so the IsSelected check
        /// limits the work to the bracket the user picked. Section 0 takes the tooth-side path
        /// instead.
        /// </summary>
        private void ReviseSetupControl_ReapplyBracket(object sender, EventArgs e)
        {
            if (IsSelected)
            {
                var section = MainViewModel.ModelStatus.Section;
                if (section == 0)
                {
                    ReapplyTooth();
                }
                else
                {
                    ReapplyBracket();
                }
            }
        }

        /// <summary>
        /// Outside section 100, both the tooth and the bracket are switched into simulate-post mode
        /// first, so that FinalTransform3D includes the tooth's post transform while the tooth
        /// moves to the bracket and the new bracket revision is recorded. Pre mode is restored
        /// afterwards. In section 100 the move happens without that switch.
        /// </summary>
        private void ReapplyTooth()
        {
            var section = MainViewModel.ModelStatus.Section;
            if (section != 100)
            {
                SimulatePost();
            }
            MyTooth.MoveToBracket();

            AddBracketRevision();

            if (section != 100)
            {
                SimulatePre();
            }
        }

        /// <summary>
        /// In section 0 this defers to ReapplyTooth. Otherwise the tooth's last revision is saved
        /// and a copy is pushed onto its list. MoveToBracket then works on that copy, and
        /// AddBracketRevision records the bracket relative to the moved tooth. Finally the saved
        /// copy is written back as the tooth's LastRevision. Transforms are refreshed both before
        /// and after the section change, and jigs are updated last.
        /// </summary>
        public void ReapplyBracket()
        {
            var section = MainViewModel.ModelStatus.Section;
            if (section == 0)
            {
                ReapplyTooth();
                return;
            }
            var previousTransformation = MyTooth.LastRevision.Clone();
            MyTooth.RevisedTransformationList.Add(MyTooth.LastRevision.Clone());
            MyTooth.MoveToBracket();
            var lastTransformation = MyTooth.RevisedTransformationList.Last().Clone();
            AddBracketRevision();
            MyTooth.LastRevision = previousTransformation;
            MyTooth.Transform = MyTooth.FinalTransform3D;
            if (section != 100)
            {
                MainViewModel.MoveTo(section);
            }
            Transform = FinalTransform3D;
            MyTooth.Transform = MyTooth.FinalTransform3D;
            UpdateJigsTransformations();
        }

        /// <summary>
        /// Raw vertex count of the mesh. It is one of the three keys sent to the bracket API.
        /// </summary>
        public int TotalPositions
        {
            get
            {
                return Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.Count;
            }
        }

        /// <summary>
        /// Counts positions that are exactly equal by coordinates, so duplicated vertices collapse.
        /// For example, a cube built from 12 triangles with unshared vertices gives 36 total but 8
        /// distinct positions.
        /// </summary>
        public int DistinctPositions
        {
            get
            {
                return Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.Distinct().Count();
            }
        }

        /// <summary>
        /// Unit vector in the bracket's local space from WingPoint1 to WingPoint2. Distal is its
        /// negation. If the two points coincide, Normalize divides by zero and the components
        /// become NaN.
        /// </summary>
        public Vector3D Mesial
        {
            get
            {
                var p = BracketPoints.WingPoint2 - BracketPoints.WingPoint1;
                p.Normalize();
                return p;
            }
        }

        public Vector3D Distal
        {
            get
            {
                var p = BracketPoints.WingPoint1 - BracketPoints.WingPoint2;
                p.Normalize();
                return p;
            }
        }

        /// <summary>
        /// Local unit vector from BasePoint14 toward BasePoint23; Extrude is the reverse.
        /// TransformBracket maps these through FinalTransform3D before using them.
        /// </summary>
        public Vector3D Intrude
        {
            get
            {
                var intrude = BracketPoints.BasePoint23 - BracketPoints.BasePoint14;
                intrude.Normalize();
                return intrude;
            }
        }

        public Vector3D Extrude
        {
            get
            {
                var extrude = BracketPoints.BasePoint14 - BracketPoints.BasePoint23;
                extrude.Normalize();
                return extrude;
            }
        }

        /// <summary>
        /// Normalized AxisVector. TransformBracket uses it as the rotation axis for both
        /// RotateRight (+1 degree) and RotateLeft (-1 degree).
        /// </summary>
        public Vector3D RotateRight
        {
            get
            {
                var rotateRight = BracketPoints.AxisVector;
                rotateRight.Normalize();
                return rotateRight;
            }
        }

        /// <summary>
        /// Torque 0 and WingSeparation 0.5 are the defaults that the Color getter tests for. The
        /// cast throws unless the application's main window is a MainWindow. Starting
        /// PreviousAppliedTransform at identity makes the first TransformBracketToPlane apply the
        /// whole wire plane transform.
        /// </summary>
        public BracketGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort,
            Model3D content) : base(index, parentTheModel, galronexViewPort, content)
        {
            Torque = 0;
            WingSeparation = 0.5;
            MesialWingMargin = 0;
            DistalWingMargin = 0;
            _mainWindow = (MainWindow)Application.Current.MainWindow;
            _mainWindow.ReviseSetupControl.ReapplyBracket += ReviseSetupControl_ReapplyBracket;
            _mainWindow.ReviseSetupControl.ReapplyTooth += ReviseSetupControl_ReapplyTooth;
            PreviousAppliedTransform = Transform3D.Identity;
            Paint();
        }

        /// <summary>
        /// Looks up bracket landmarks by sending mesh statistics: TotalPositions, DistinctPositions
        /// and TotalDistance. The response is parsed on a continuation thread, then all viewport
        /// and model changes are marshalled to the UI thread with Dispatcher.Invoke.
        /// </summary>
        public void DownloadBracketPoints()
        {
            var bracketApiUrl = String.Format("/api/BigData/BigData?totalPositions={0}&distinctPositions={1}&totalDistance={2}", TotalPositions, DistinctPositions, TotalDistance);
            var client = new GalronexApiHttpClient();
            client.GetAsync(
                bracketApiUrl)
                .ContinueWith(
                postTask =>
                {
                    try
                    {
                        // EnsureSuccessStatusCode throws on a non-success status. The outer catch
                        // then ends the call with nothing updated.
                        postTask.Result.EnsureSuccessStatusCode();
                        postTask.Result.Content.ReadAsStringAsync().ContinueWith(pt =>
                        {
                            var response = pt.Result;
                            // DataContractJsonSerializer maps the JSON text onto Bracket's data
                            // contract from a UTF-8 memory stream.
                            var ds = new DataContractJsonSerializer(typeof(Bracket));
                            var ms = new MemoryStream(Encoding.UTF8.GetBytes(response));
                            var bracket = (Bracket)ds.ReadObject(ms);
                            try
                            {
                                Dispatcher.Invoke(() =>
                                {
                                    // BracketPoints matches the API marker points against this
                                    // bracket's own mesh positions and geometry.
                                    BracketPoints = new BracketPoints(bracket.MarkerPoints,
                                        Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions, Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D());

                                    BracketPointsFromApi = bracket;
                                    // The API torque is taken only while Torque is still 0, so a
                                    // value already set (for example from a cloud revision) is
                                    // kept. Separation and margins are always overwritten.
                                    if (Torque == 0)
                                    {
                                        Torque = bracket.Torque;
                                    }
                                    WingSeparation = bracket.WingSeparation;
                                    DistalWingMargin = bracket.DistalWingMargin;
                                    MesialWingMargin = bracket.MesialWingMargin;
                                    var section = MainViewModel.ModelStatus.Section;
                                    // The tooth search runs in section 0 so the ray uses those
                                    // transforms; the previous section is restored on both
                                    // branches below.
                                    if (section != 0)
                                    {
                                        MainViewModel.MoveTo(0);
                                    }
                                    if (!Coupled)
                                    {
                                        // Casts a ray from the base center along BasePoint1 minus
                                        // AxisPoint, both in original-transform space. It keeps
                                        // only tooth hits on the same arch and takes the nearest
                                        // one by distance.
                                        var firstOrDefault = Extensions.Extensions.FindRayHits(MainWindow.MainViewModel.Model, OriginalTransform3D.Transform(BracketPoints.BasePointCenter), OriginalTransform3D.Transform(BracketPoints.BasePoint1) - OriginalTransform3D.Transform(BracketPoints.AxisPoint)).Where(p => p.Visual is ToothGalronexVisual3D && (p.Visual as ToothGalronexVisual3D).ParentTheModel.Arch == ParentTheModel.Arch).OrderBy(p => p.Distance).FirstOrDefault();
                                        if (section != 0)
                                        {
                                            MainViewModel.MoveTo(section);
                                        }
                                        if (firstOrDefault != null && firstOrDefault.Visual is ToothGalronexVisual3D)
                                        {
                                            var meshBuilder = new MeshBuilder();
                                            meshBuilder.AddEllipsoid(firstOrDefault.Position, 0.2, 0.2, 0.2, 20, 10);
                                            // Links both directions: this bracket points at the
                                            // hit tooth, and the tooth's _myBracket points back.
                                            // IdentifyIfBracketIsInverted runs before the back
                                            // link is set.
                                            _myTooth = (ToothGalronexVisual3D)firstOrDefault.Visual;
                                            MyTooth.IdentifyIfBracketIsInverted();
                                            ((ToothGalronexVisual3D)firstOrDefault.Visual)._myBracket = this;
                                        }
                                    }
                                    else if (section != 0)
                                    {
                                        MainViewModel.MoveTo(section);
                                    }
                                    // With attachToPointOnly, AlignToWire only records the nearest
                                    // wire index and sets FixedToWire. Nothing is moved.
                                    if (!FixedToWire && MyWire != null)
                                    {
                                        AlignToWire(attachToPointOnly: true);
                                    }
                                    Paint();
                                    // A pending reset runs the reset button handler with null
                                    // arguments, then clears the tooth's transformations.
                                    if (ResetWhenPossible)
                                    {
                                        MainWindow.ReviseSetupControl.ButtonReset_OnClick(null, null);
                                        MyTooth.ResetTransformations();
                                    }
                                });
                            }
                            catch (Exception ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }
                        });
                    }
                    catch
                    {
                    }
                });
        }

        /// <summary>
        /// Landmark record from the API or from a cloud revision. SaveBracketTorque writes the
        /// current parameters back into it and posts it.
        /// </summary>
        public Bracket BracketPointsFromApi { get; set; }

        public override bool ShouldBeOnScreen
        {
            // Outside test mode, a coupled bracket stays hidden until either it or its tooth has
            // API data. It is also hidden when the tooth is extracted or the bracket is Removed.
            get
            {
                if (!MainWindow.Test && MyTooth != null && BracketPointsFromApi == null && MyTooth.ToothApiData == null) return false;
                if (MyTooth != null && MyTooth.Extracted)
                {
                    return false;
                }
                return MainViewModel.ModelStatus.ShowBrackets && base.ShouldBeOnScreen && !Removed;
            }
        }

        public override void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e)
        {
            // Three views are shown before base selection handling runs, using the IsSelected
            // state from before the base call.
            if (IsSelected && MyTooth != null)
            {
                MyTooth.Show3Views();
            }

            base.GalronexViewPort_VisualSelected(sender, e);
            if (MyTooth != null)
            {
                // When bracket precision display is on and the tooth has an axis visual, the
                // tooth's box is redrawn with the same arguments in both branches.
                if (IsSelected && MyTooth.AxisToothVisual != null && GalronexViewPort.ShowBracketPrecision)
                {
                    if (MyTooth.AxisVisualBox == null)
                    {
                        MyTooth.AddBox(false, false, false, false, false);
                    }
                    else
                    {
                        MyTooth.AddBox(false, false, false, false, false);
                    }
                }
            }
        }

        private int? _totalDistance { get; set; }
        /// <summary>
        /// Computed on first read and cached in _totalDistance. It sums the distances between
        /// consecutive positions in stored order, each rounded to 4 decimals, then truncates to
        /// int. The loop stops at Count - 2, so the last pair is not counted. For points (0,0,0),
        /// (1,0,0), (1,2,0), (1,2,5), only 1 + 2 is summed, giving 3. With fewer than three
        /// positions the result is 0.
        /// </summary>
        public int TotalDistance
        {
            get
            {
                if (_totalDistance == null)
                {
                    var meshGeometry3d = Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions;
                    double totalDistance = 0;
                    for (int i = 0; i < meshGeometry3d.Count - 2; i++)
                    {
                        var p = meshGeometry3d[i];
                        var next = meshGeometry3d[i + 1];
                        var distance = Math.Round(p.DistanceTo(next), 4);
                        totalDistance += distance;
                    }
                    _totalDistance = (int)totalDistance;
                }
                return _totalDistance.Value;
            }
        }

        /// <summary>
        /// As with ReapplyBracket, only the selected bracket reacts; it delegates to its tooth.
        /// </summary>
        private void ReviseSetupControl_ReapplyTooth(object sender, EventArgs e)
        {
            if (IsSelected)
            {
                MyTooth.ReapplyTooth();
            }
        }

        /// <summary>
        /// Returns _toothGalronexVisual3D, so AssociatedTooth stays null until that field is set.
        /// </summary>
        private ToothGalronexVisual3D GetMyTooth()
        {

            if (_toothGalronexVisual3D != null)
                return _toothGalronexVisual3D;
            return _toothGalronexVisual3D;
        }


        /// <summary>
        /// Adds a hidden "test" menu item whose handler draws the landmark markers.
        /// </summary>
        protected override void CreateContextMenu()
        {
            base.CreateContextMenu();
            var item = _galronexContextMenu.CreateItem("test");
            item.Click += new RoutedEventHandler(test_Click);
            item.Visibility = Visibility.Collapsed;
        }

        void test_Click(object sender, RoutedEventArgs e)
        {
            // Places spheres at each landmark point, mapped through the current FinalTransform3D.
            // The axis point gets a larger 0.3 radius. The spheres are added to the viewport as
            // one green visual, and they need BracketPoints to be loaded.
            var meshBuilder = new MeshBuilder();
            var meshGeometry3d = Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions;
            var content = Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D();
            double totalDistance = 0;
            for (int i = 0; i < meshGeometry3d.Count - 2; i++)
            {
                var p = meshGeometry3d[i];
                var next = meshGeometry3d[i + 1];
                var distance = Math.Round(p.DistanceTo(next), 4);
                totalDistance += distance;
            }
            meshBuilder.AddEllipsoid(FinalTransform3D.Transform(BracketPoints.BasePoint1), 0.2, 0.2, 0.2, 20, 10);
            meshBuilder.AddEllipsoid(FinalTransform3D.Transform(BracketPoints.AxisPoint), 0.3, 0.3, 0.3, 20, 10);
            meshBuilder.AddEllipsoid(FinalTransform3D.Transform(BracketPoints.BasePoint2), 0.2, 0.2, 0.2, 20, 10);
            meshBuilder.AddEllipsoid(FinalTransform3D.Transform(BracketPoints.BasePoint3), 0.2, 0.2, 0.2, 20, 10);
            meshBuilder.AddEllipsoid(FinalTransform3D.Transform(BracketPoints.BasePoint4), 0.2, 0.2, 0.2, 20, 10);
            meshBuilder.AddEllipsoid(FinalTransform3D.Transform(BracketPoints.BasePointCenter), 0.2, 0.2, 0.2, 20, 10);
            meshBuilder.AddEllipsoid(FinalTransform3D.Transform(BracketPoints.BasePoint12), 0.2, 0.2, 0.2, 20, 10);
            meshBuilder.AddEllipsoid(FinalTransform3D.Transform(BracketPoints.BasePoint23), 0.2, 0.2, 0.2, 20, 10);
            meshBuilder.AddEllipsoid(FinalTransform3D.Transform(BracketPoints.BasePoint34), 0.2, 0.2, 0.2, 20, 10);
            meshBuilder.AddEllipsoid(FinalTransform3D.Transform(BracketPoints.BasePoint14), 0.2, 0.2, 0.2, 20, 10);
            GalronexViewPort.Children.Add(Extensions.Extensions.ToModelVisual3D(meshBuilder, Materials.Green));
        }



        /// <summary>
        /// Only moves the check mark to the clicked menu item.
        /// </summary>
        void MoveBracketWithTooth_Click(object sender, RoutedEventArgs e)
        {
            UncheckAllContextMenus();
            CheckContextMenu(sender);
        }

        /// <summary>
        /// Expresses the bracket pose relative to its tooth: the inverse of Transform, combined
        /// with OriginalTransform3D and the inverse of MyTooth.FinalTransform3D. A first entry is
        /// appended and Transform is refreshed from FinalTransform3D. LastRevision is then removed,
        /// and a second entry is computed from the refreshed Transform and appended. MyTooth must
        /// be non-null.
        /// </summary>
        public void AddBracketRevision()
        {
            var firstTransformation = new Transform3DGroup();
            var delta = ((Transform3D)Transform.Clone().Inverse).CombineTransform(OriginalTransform3D);
            firstTransformation.Children.Add(delta.CombineTransform((Transform3D)MyTooth.FinalTransform3D.Inverse));
            RevisedTransformationList.Add(firstTransformation);
            Transform = FinalTransform3D;
            RevisedTransformationList.Remove(LastRevision);
            var secondTransformation = new Transform3DGroup();
            delta = ((Transform3D)Transform.Clone().Inverse).CombineTransform(OriginalTransform3D);
            secondTransformation.Children.Add(delta.CombineTransform((Transform3D)MyTooth.FinalTransform3D.Inverse));
            RevisedTransformationList.Add(secondTransformation);
        }

        /// <summary>
        /// Puts the given step on top of the current final pose, then records it as a
        /// tooth-relative revision.
        /// </summary>
        public void AddBracketRevision(Transform3D transformation)
        {
            Transform = Transform = FinalTransform3D.CombineTransform(transformation);
            AddBracketRevision();
        }

        /// <summary>
        /// Looks up the tooth in the supplied list or, when none is given, in all visuals. The ALB
        /// file's object id decides the match; if no tooth matches, the existing link is kept.
        /// CatalogId is copied whenever an ALB file exists.
        /// </summary>
        public override void UpdateMyObject(List<GalronexVisual3D> visuals = null)
        {
            base.UpdateMyObject();
            var allVisuals = visuals ?? MainViewModel.AllVisuals;
            if (ParentTheModel.ALBFile != null && ParentTheModel.ALBFile.MyObject != null)
            {
                var tooth = allVisuals.OfType<ToothGalronexVisual3D>().FirstOrDefault(p => p.ObjectId == ParentTheModel.ALBFile.MyObject);
                if (tooth != null)
                {
                    _myTooth = tooth;
                }
            }

            if (ParentTheModel.ALBFile != null)
            {
                CatalogId = ParentTheModel.ALBFile.CatalogId;
            }
        }

        /// <summary>
        /// For bracket moves with the move-tooth-with-bracket box checked, section 0 is temporarily
        /// switched to 100 around TransformBracket. Non-bracket events transform the tooth instead,
        /// and the tooth's selection text is refreshed either way.
        /// </summary>
        public override void ReviseSetupControl_TransformClick(object sender, TransformEventArgs e)
        {
            if (IsSelected)
            {
                if (e.ModelType == TheModel.ModelTypes.Bracket)
                {
                    if (MainWindow.ReviseSetupControl.MoveToothWithBracketCb.IsChecked.Value)
                    {
                        var currentSection = MainViewModel.ModelStatus.Section;
                        if (currentSection == 0)
                        {
                            MainViewModel.MoveTo(100);
                        }
                        TransformBracket(e);
                        if (currentSection == 0)
                        {
                            MainViewModel.MoveTo(currentSection);
                        }
                    }
                    else
                    {
                        TransformBracket(e);
                    }
                }
                else
                {
                    MyTooth.TransformTooth(e);
                }
                MyTooth.UpdateSelectedText();
            }
        }

        /// <summary>
        /// Reset on a selected bracket resets its tooth's transformation.
        /// </summary>
        public override void ReviseSetupControl_ResetTransformations(object sender, EventArgs e)
        {
            if (IsSelected)
            {
                MyTooth.ToothResetTransformation();
            }
        }

        /// <summary>
        /// The as cast passes null to the editor when the geometry is not a MeshGeometry3D.
        /// </summary>
        public void EditBracketOnClick()
        {
            var editor = new Editor(Visual3DModel.ToGeometryModel3D().Geometry as MeshGeometry3D);
            editor.Show();
            _refreshPoints = true;
        }


        /// <summary>
        /// Null until DownloadBracketPoints or LoadCloudRevision fills it. The Get* helpers return
        /// zero values when it is null, but the direction properties read it directly.
        /// </summary>
        public BracketPoints BracketPoints { get; set; }

        void moveBracket_Click(object sender, RoutedEventArgs e)
        {
            UncheckAllContextMenus();
            CheckContextMenu(sender);
        }

        /// <summary>
        /// Lazily picks the arch tooth whose Center is nearest this bracket's Center. The strict
        /// comparison keeps the earliest tooth on ties: distances 3.0, 1.2, 1.2 pick the second
        /// tooth. When ArchTeeth is empty the result stays null and the search repeats on the next
        /// read.
        /// </summary>
        public ToothGalronexVisual3D MyTooth
        {
            get
            {
                if (_myTooth == null)
                {
                    var first = ArchTeeth.FirstOrDefault(); //First porque pode ser o primeiro molar mesio
                    if (first != null)
                    {
                        var minDistance = first.Center.DistanceTo(Center);
                        var secondTooth = ArchTeeth.First();
                        foreach (var tooth in ArchTeeth)
                        {
                            var distance = tooth.Center.DistanceTo(Center);
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                secondTooth = tooth;
                            }
                        }
                        _myTooth = secondTooth;
                    }
                }
                return _myTooth;
            }
        }

        public override Transform3D FinalTransform3D
        {
            get
            {
                // The base is OriginalTransform3D combined with LastRevision when doctor
                // transformations are shown, otherwise PrevoiusTransform. Because revisions are
                // stored relative to the tooth, the tooth's final transform is appended in
                // simulate-post mode or in any section other than 0.
                if (SimulatePostMode || MainViewModel.ModelStatus.Section != 0)
                    return (GalronexViewPort.ShowDoctorsTransformation ? OriginalTransform3D.CombineTransform(LastRevision) : PrevoiusTransform).CombineTransform(MyTooth.FinalTransform3D);
                return GalronexViewPort.ShowDoctorsTransformation ? OriginalTransform3D.CombineTransform(LastRevision) : PrevoiusTransform;
            }
        }

        public IEnumerable<JigGalronexVisual3D> MyJigs
        {
            get
            {
                // This query is evaluated anew each time it is enumerated, so Dispose copies it to
                // a list before disposing jigs.
                return AllVisuals.OfType<JigGalronexVisual3D>().Where(p => Equals(p.MyBracket, this));
            }
        }

        /// <summary>
        /// The tooth is updated before the bracket because the bracket's FinalTransform3D reads the
        /// tooth's. SimulatePre undoes this, and the alignment helpers always call the two as a
        /// pair.
        /// </summary>
        public void SimulatePost()
        {
            MyTooth.SimulatePostMode = true;
            MyTooth.Transform = MyTooth.FinalTransform3D;
            SimulatePostMode = true;
            Transform = FinalTransform3D;
        }

        public void SimulatePre()
        {
            MyTooth.SimulatePostMode = false;
            MyTooth.Transform = MyTooth.FinalTransform3D;
            SimulatePostMode = false;
            Transform = FinalTransform3D;
        }

        public void UpdateJigsTransformations()
        {
            foreach (var jig in MyJigs)
            {
                jig.Transform = jig.FinalTransform3D;
            }
        }

        /// <summary>
        /// Option names containing "wire" (case-insensitive) go to TransformWire. All other options
        /// are applied in section 0. When landmarks exist, directional options become 0.1-unit
        /// steps along world-mapped bracket directions, and rotations become ±1 degree; scaling the
        /// axis does not change the angle.
        /// </summary>
        public void TransformBracket(TransformEventArgs e)
        {
            var previousSection = MainViewModel.ModelStatus.Section;
            Transform3D newTransform;
            Transform3D newTransformTooth;
            if (e.TransformationOption.ToString().ToLower().Contains("wire"))
            {
                TransformWire(e);
            }
            else
            {
                if (MainViewModel.ModelStatus.Section != 0)
                {
                    MainViewModel.MoveTo(0);
                }
                newTransform = GetNewTransform3D(e);
                newTransformTooth = GetNewTransform3D(e);
                if (BracketPoints != null)
                {
                    if (e.TransformationOption == TransformationOption.Mesial)
                    {
                        // The tooth-side step uses the same world direction mapped through the
                        // tooth's SimulatedPreTreatmenTransform3D(100).
                        newTransform = new TranslateTransform3D(FinalTransform3D.Transform(Mesial) * 0.1);
                        newTransformTooth = new TranslateTransform3D(MyTooth.SimulatedPreTreatmenTransform3D(100).Transform(FinalTransform3D.Transform(Mesial)) * 0.1);
                    }
                    if (e.TransformationOption == TransformationOption.Distal)
                    {
                        newTransform = new TranslateTransform3D(FinalTransform3D.Transform(Distal) * 0.1);
                        newTransformTooth = new TranslateTransform3D(MyTooth.SimulatedPreTreatmenTransform3D(100).Transform(FinalTransform3D.Transform(Distal)) * 0.1);
                    }
                    if (e.TransformationOption == TransformationOption.Intrude)
                    {
                        newTransform = new TranslateTransform3D(FinalTransform3D.Transform(Intrude) * 0.1);
                        newTransformTooth = new TranslateTransform3D(MyTooth.SimulatedPreTreatmenTransform3D(100).Transform(FinalTransform3D.Transform(Intrude)) * 0.1);
                    }
                    if (e.TransformationOption == TransformationOption.Extrude)
                    {
                        newTransform = new TranslateTransform3D(FinalTransform3D.Transform(Extrude) * 0.1);
                        newTransformTooth = new TranslateTransform3D(MyTooth.SimulatedPreTreatmenTransform3D(100).Transform(FinalTransform3D.Transform(Extrude)) * 0.1);
                    }
                    if (e.TransformationOption == TransformationOption.RotateRight)
                    {
                        // The bracket rotates about its Center. The tooth-side rotation pivots on
                        // the bracket mesh center mapped through the bracket's
                        // SimulatedPreTreatmenTransform3D(100).
                        newTransform = new RotateTransform3D(new AxisAngleRotation3D(FinalTransform3D.Transform(RotateRight) * 0.1, 1), Center);
                        newTransformTooth = new RotateTransform3D(new AxisAngleRotation3D(MyTooth.SimulatedPreTreatmenTransform3D(100).Transform(FinalTransform3D.Transform(RotateRight)) * 0.1, 1), SimulatedPreTreatmenTransform3D(100).Transform(Content.Bounds.GetCenter()));
                    }
                    if (e.TransformationOption == TransformationOption.RotateLeft)
                    {
                        newTransform = new RotateTransform3D(new AxisAngleRotation3D(FinalTransform3D.Transform(RotateRight) * 0.1, -1), Center);
                        newTransformTooth = new RotateTransform3D(new AxisAngleRotation3D(MyTooth.SimulatedPreTreatmenTransform3D(100).Transform(FinalTransform3D.Transform(RotateRight)) * 0.1, -1), SimulatedPreTreatmenTransform3D(100).Transform(Content.Bounds.GetCenter()));
                    }
                }
                Transform = FinalTransform3D.CombineTransform(newTransform);

                if (MainViewModel.ModelStatus.Section == 0)
                {
                    // The inverse step is recorded on the tooth before AddBracketRevision. That
                    // revision is computed relative to MyTooth.FinalTransform3D, so it already
                    // reflects the tooth change.
                    MyTooth.AddRevision((Transform3D)newTransformTooth.Inverse);
                }

                AddBracketRevision();
                Transform = FinalTransform3D;

                // When the tooth is not meant to follow, it is put back on the bracket:
                // ReapplyBracket in section 100, ReapplyTooth in section 0.
                if (!MainWindow.ReviseSetupControl.MoveToothWithBracketCb.IsChecked.Value)
                {
                    if (MainViewModel.ModelStatus.Section == 100)
                    {
                        ReapplyBracket();
                    }
                    else if (MainViewModel.ModelStatus.Section == 0)
                    {
                        ReapplyTooth();
                    }
                }
                LastRevision = GalronexHelpers.ReNew(LastRevision);
                MyTooth.LastRevision = GalronexHelpers.ReNew(MyTooth.LastRevision);
                UpdateJigsTransformations();
                if (previousSection != 0)
                {
                    MainViewModel.MoveTo(previousSection);
                }
                MyTooth.AddBox(false, false, false, false, false);
            }
        }

        /// <summary>
        /// Each ±100 becomes one wire-index step in Scroll. Distal is -100 on the right quadrant
        /// and +100 on the left, and mesial is the reverse. Torque options pass ±100, which
        /// ApplyTorque turns into ±100/240 ≈ 0.42 degrees, with the sign flipped on the lower arch.
        /// Bracket-only slides use the same sign on both quadrants.
        /// </summary>
        public void TransformWire(TransformEventArgs e)
        {
            if (e.TransformationOption == TransformationOption.WireToothDistal)
            {
                if (MyTooth.ToothQuadrant == Quadrant.Right)
                {
                    Scroll(-100, false);
                }
                else
                {
                    Scroll(100, false);
                }
            }

            if (e.TransformationOption == TransformationOption.WireToothMesial)
            {
                if (MyTooth.ToothQuadrant == Quadrant.Right)
                {
                    Scroll(100, false);
                }
                else
                {
                    Scroll(-100, false);
                }
            }

            if (e.TransformationOption == TransformationOption.WireTorquePlus)
            {
                if (ParentTheModel.Arch == TheModel.Arches.Upper)
                {
                    ApplyTorque(100);
                }
                else
                {
                    ApplyTorque(-100);
                }
            }

            if (e.TransformationOption == TransformationOption.WireTorqueMinus)
            {
                if (ParentTheModel.Arch == TheModel.Arches.Upper)
                {
                    ApplyTorque(-100);
                }
                else
                {
                    ApplyTorque(100);
                }
            }

            if (e.TransformationOption == TransformationOption.WireBracketDistal)
            {
                Scroll(100, false, bracketOnly: true);
            }
            if (e.TransformationOption == TransformationOption.WireBracketMesial)
            {
                Scroll(-100, false, bracketOnly: true);
            }
            MyTooth.AddBox(false, false, false, false, false);
        }

        /// <summary>
        /// Tube of the wire that MyWire finds for this bracket's arch; the alignment code indexes
        /// its Path.
        /// </summary>
        public ArchWireVisual3D UpperWireTube3D
        {
            get
            {
                return MyWire.Drawer.Tube;
            }
        }

        /// <summary>
        /// Works out the move that seats the bracket on the wire at pathPointIndex. It temporarily
        /// edits the tooth's post-treatment transform in simulate-post mode, then restores it. The
        /// returned translation plus rotation is left for the caller to record.
        /// </summary>
        public Transform3D AlignToWirePointIndex(int pathPointIndex)
        {
            var previousPreTransform = MyTooth.PostTreatmentTransform.Clone();
            SimulatePost();
            var currentPoint = MyWire.Transform.Transform(UpperWireTube3D.Path[pathPointIndex]);
            var wingDistalPointd = GetWingDistalPoint();
            // This translation moves the tooth so that the distal wing point lands on the chosen
            // wire point.
            var delta = new TranslateTransform3D(currentPoint - wingDistalPointd);
            MyTooth.AddTransformationToPostTreatment(delta);
            wingDistalPointd = GetWingDistalPoint();
            var wingMesialPoint = GetWingMesialPoint();
            var wingDeltaDistance = wingDistalPointd.DistanceTo(wingMesialPoint);
            double currentMinimum = 1000;
            int j;
            // Walks along the path (upward for the right quadrant, downward otherwise) while the
            // chord from currentPoint tracks the wing span. The signed minimum stops the walk one
            // step after the distance passes the span. With span 1.0 and points 0.3 apart
            // (distances 0, 0.3, 0.6, 0.9, 1.2), the minimum falls 1.0, 0.7, 0.4, 0.1. At 1.2,
            // |−0.2| > 0.1 stops the walk with j = 4.
            if (MyTooth.BracketQuadrant == Quadrant.Right)
            {
                for (j = pathPointIndex; j < UpperWireTube3D.Path.Count; j++)
                {
                    var next = MyWire.Transform.Transform(UpperWireTube3D.Path[j]);
                    var minDistance = currentPoint.DistanceTo(next);
                    if (Math.Abs(wingDeltaDistance - minDistance) <= currentMinimum)
                    {
                        currentMinimum = wingDeltaDistance - minDistance;

                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                for (j = pathPointIndex; j > 0; j--)
                {
                    var next = MyWire.Transform.Transform(UpperWireTube3D.Path[j]);
                    var minDistance = currentPoint.DistanceTo(next);
                    if (Math.Abs(wingDeltaDistance - minDistance) <= currentMinimum)
                    {
                        currentMinimum = wingDeltaDistance - minDistance;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            var referenceTransform = Transform3D.Identity;
            // When j stays inside the path, the distal-to-mesial wing vector is rotated about
            // currentPoint onto the chord toward Path[j - 1]. At either end, no rotation is
            // applied.
            if (j > 0 && j < UpperWireTube3D.Path.Count)
            {
                var nextpPoint = MyWire.Transform.Transform(UpperWireTube3D.Path[j - 1]);
                var angle = Vector3D.AngleBetween(wingMesialPoint - wingDistalPointd, nextpPoint - currentPoint);
                referenceTransform = new RotateTransform3D(new AxisAngleRotation3D(Vector3D.CrossProduct(wingMesialPoint - wingDistalPointd, nextpPoint - currentPoint), angle), currentPoint);
                MyTooth.AddTransformationToPostTreatment(referenceTransform);
            }

            SimulatePre();
            MyTooth.PostTreatmentTransform = previousPreTransform.Clone();

            return delta.CombineTransform(referenceTransform);
        }

        /// <summary>
        /// Returns a zero vector without landmarks. Mapping a vector through a transform ignores
        /// the translation part.
        /// </summary>
        public Vector3D GetBracketAxis()
        {
            if (BracketPoints == null)
            {
                return new Vector3D();
            }
            return FinalTransform3D.Transform(BracketPoints.AxisVector);
        }

        public Vector3D GetBracketBaseAxis()
        {
            if (BracketPoints == null)
            {
                return new Vector3D();
            }
            return FinalTransform3D.Transform(BracketPoints.BaseAxisVector);
        }

        /// <summary>
        /// Shifts the final pose by WingSeparation times the bracket axis and by DistalWingMargin
        /// times the base axis, then evaluates the distal wing under that shifted transform. The
        /// axes are not normalized here, so their lengths scale both offsets.
        /// </summary>
        public Point3D GetWingDistalPoint()
        {
            if (BracketPoints == null)
            {
                return new Point3D();
            }
            var simulatedTransform = FinalTransform3D.CombineTransform(new TranslateTransform3D(GetBracketAxis() * WingSeparation));
            simulatedTransform = simulatedTransform.CombineTransform(new TranslateTransform3D(GetBracketBaseAxis() * DistalWingMargin));
            return BracketPoints.GetWingDistal(simulatedTransform);
        }

        /// <summary>
        /// Same construction as the distal point, but with MesialWingMargin in place of
        /// DistalWingMargin.
        /// </summary>
        public Point3D GetWingMesialPoint()
        {
            if (BracketPoints == null)
            {
                return new Point3D();
            }
            var simulatedTransform = FinalTransform3D.CombineTransform(new TranslateTransform3D(GetBracketAxis() * WingSeparation));
            simulatedTransform = simulatedTransform.CombineTransform(new TranslateTransform3D(GetBracketBaseAxis() * MesialWingMargin));
            return BracketPoints.GetWingMesial(simulatedTransform);
        }

        /// <summary>
        /// In simulate-post mode, scans every wire point and returns the index closest to the
        /// distal wing. The strict comparison keeps the lowest index on ties.
        /// </summary>
        public int NearestPointInWire()
        {
            SimulatePost();
            var minDistance = MyWire.GetPointInWireByIndex(0).DistanceTo(GetWingDistalPoint());
            int nearestIndex = 0;
            for (int i = 0; i < UpperWireTube3D.Path.Count; i++)
            {
                var distance = MyWire.GetPointInWireByIndex(i).DistanceTo(GetWingDistalPoint());
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearestIndex = i;
                }
            }
            SimulatePre();
            return nearestIndex;
        }

        /// <summary>
        /// Evaluated on every access: returns the first wire visual on this bracket's arch, or null
        /// when there is none.
        /// </summary>
        public WireGalronexVisual3D MyWire
        {
            get
            {
                return MainViewModel.AllVisuals.OfType<WireGalronexVisual3D>().FirstOrDefault(p => p.ParentTheModel.Arch == ParentTheModel.Arch);
            }
        }

        /// <summary>
        /// Returns without changes when there is no wire or no landmarks. The plane transform is
        /// stored so later plane moves apply only their difference. With onlyBrackets the bracket
        /// takes the alignment and the tooth is then re-seated, unless noReapplyTooth is set.
        /// Otherwise the tooth takes it, and the bracket follows through FinalTransform3D.
        /// </summary>
        public void AlignToWire(bool onlyBrackets = false,
            bool attachToPointOnly = false, bool noReapplyTooth = false, bool useExistingWirePoint = false)
        {
            if ((MyWire == null || BracketPoints == null))
                return;
            var index = WireIndex;
            if (!useExistingWirePoint)
            {
                index = NearestPointInWire();
            }
            FixedToWire = true;
            PreviousAppliedTransform = MyWire.Plane.Transform.Clone();
            WireIndex = index;
            if (attachToPointOnly) return;
            var newTransform = AlignToWirePointIndex(index);
            if (onlyBrackets)
            {
                AddBracketRevision(newTransform);
                if (!noReapplyTooth)
                {
                    MyTooth.ReapplyTooth();
                }
            }
            else
            {
                MyTooth.AddRevision(newTransform);
            }
            if (MyTooth.AxisToothVisual != null)
            {
                MyTooth.AxisToothVisual.Transform = MyTooth.AxisToothVisual.FinalTransform3D;
            }
            MyTooth.Transform = MyTooth.FinalTransform3D;
            Transform = FinalTransform3D;
            LastRevision = GalronexHelpers.ReNew(LastRevision);
            MyTooth.LastRevision = GalronexHelpers.ReNew(MyTooth.LastRevision);
        }

        public int WireIndex { get; set; }
        public bool FixedToWire { get; set; }

        /// <summary>
        /// Works in section 100. Integer division turns delta into whole wire steps: ±100 gives ±1,
        /// 50 gives 0 and 250 gives 2. For example, WireIndex 10 with delta -100 aligns to index 9
        /// and stores 9. With Shift held, every tooth in the same arch and quadrant with a higher
        /// ToothIdIndex gets the same scroll without Shift.
        /// </summary>
        public void Scroll(int delta, bool isShiftDown, bool bracketOnly = false)
        {
            DelayGum();
            var previousSection = MainViewModel.ModelStatus.Section;
            if (previousSection != 100)
            {
                MainViewModel.MoveTo(100);
            }
            if (FixedToWire)
            {
                var newTransform = AlignToWirePointIndex(WireIndex + (delta / 100));
                if (!bracketOnly)
                {
                    MyTooth.AddRevision(newTransform);
                }
                else
                {
                    Show();
                    Transform = Transform.Clone().CombineTransform(newTransform);
                    AddBracketRevision();
                }
                WireIndex += delta / 100;
                Show();
                MyTooth.Show();
            }
            if (isShiftDown)
            {
                var distalTeeth = MainViewModel.Tooths.Where(p => p.ToothIdIndex > MyTooth.ToothIdIndex && p.ToothQuadrant == MyTooth.ToothQuadrant && p.ParentTheModel.Arch == ParentTheModel.Arch);
                foreach (var tooth in distalTeeth)
                {
                    tooth.Scroll(delta, false);
                }
            }
            if (previousSection != 100)
            {
                MainViewModel.MoveTo(previousSection);
            }
            else
            {
                MainViewModel.Update();
            }

        }

        /// <summary>
        /// Wire plane transform that was last applied; TransformBracketToPlane applies only the
        /// change since then.
        /// </summary>
        public Transform3D PreviousAppliedTransform { get; set; }

        public void TransformBracketToPlane()
        {
            // The inverse of the previous plane transform combined with the current one gives just
            // the plane's change. If the previous transform is identity, the full plane transform
            // is applied.
            var transform = ((Transform3D)PreviousAppliedTransform.Inverse).CombineTransform(MyWire.Plane.Transform);
            MyTooth.AddRevision(transform);
            PreviousAppliedTransform = MyWire.Plane.Transform.Clone();
            MainViewModel.Update();
        }

        /// <summary>
        /// Torque builds up in steps of delta/240 (100 gives about 0.42 degrees). Two candidate
        /// rotations about the wing line through the wing midpoint, by ±(90 minus the angle between
        /// the bracket axis and the plane's Y axis), are compared. The one leaving the axis closer
        /// to perpendicular is kept, then the full Torque is added on top. Because of this squaring
        /// step, the stored Torque is applied from the squared pose rather than piling onto the
        /// previous tilt.
        /// </summary>
        public void ApplyTorque(int? delta = null)
        {
            if (MyWire == null) return;
            if (delta != null)
            {
                Torque += delta.Value / 240.0;
            }
            var wingPointSingle = Extensions.Extensions.GetCenterPoint3D(GetWingMesialPoint(), GetWingDistalPoint());
            var rotate =
                new RotateTransform3D(
                    new AxisAngleRotation3D(GetWingMesialPoint() - GetWingDistalPoint(),
                        90 - Vector3D.AngleBetween(GetBracketAxis(),
                            MyWire.Plane.Transform.Transform(new Vector3D(0, 1, 0)))),
                    wingPointSingle);
            var rotate2 =
                new RotateTransform3D(
                    new AxisAngleRotation3D(GetWingMesialPoint() - GetWingDistalPoint(),
                        (90 - Vector3D.AngleBetween(GetBracketAxis(),
                            MyWire.Plane.Transform.Transform(new Vector3D(0, 1, 0)))) *
                        -1), wingPointSingle);
            var angle1 =
                Vector3D.AngleBetween(rotate.Transform(GetBracketAxis()),
                    MyWire.Plane.Transform.Transform(new Vector3D(0, 1, 0)));
            var angle2 =
                Vector3D.AngleBetween(rotate2.Transform(GetBracketAxis()),
                    MyWire.Plane.Transform.Transform(new Vector3D(0, 1, 0)));
            Transform3D selectedTransform = Math.Abs(angle1 - 90) < Math.Abs(angle2 - 90) ? rotate : rotate2;
            selectedTransform = selectedTransform.CombineTransform(new RotateTransform3D(new AxisAngleRotation3D(GetWingMesialPoint() - GetWingDistalPoint(), Torque), wingPointSingle));
            // The rotation goes to the tooth; the bracket follows through FinalTransform3D when
            // Transform is refreshed.
            MyTooth.AddRevision(selectedTransform);
            if (MyTooth.AxisToothVisual != null)
            {
                MyTooth.AxisToothVisual.Transform = MyTooth.AxisToothVisual.FinalTransform3D;
            }
            MyTooth.Transform = MyTooth.FinalTransform3D;
            Transform = FinalTransform3D;
            LastRevision = GalronexHelpers.ReNew(LastRevision);
            MyTooth.LastRevision = GalronexHelpers.ReNew(MyTooth.LastRevision);
            UpdateJigsTransformations();
        }

        /// <summary>
        /// Degrees about the wing line. A value of 0 means "not set", which lets API and cloud
        /// loads fill it in.
        /// </summary>
        public double Torque { get; set; }

        /// <summary>
        /// Multiplier on the bracket axis when placing wing points; the constructor sets it to 0.5.
        /// </summary>
        public double WingSeparation { get; set; }

        public double MesialWingMargin { get; set; }

        public double DistalWingMargin { get; set; }


        /// <summary>
        /// Writes the current parameters into BracketPointsFromApi, which must be non-null, and
        /// posts it. Only the tooth's own quadrant gets an invert flag, set to true when the forced
        /// bracket quadrant differs. The post task is not awaited, so the method returns before the
        /// request finishes.
        /// </summary>
        public void SaveBracketTorque()
        {
            BracketPointsFromApi.Torque = Torque;
            BracketPointsFromApi.WingSeparation = WingSeparation;
            BracketPointsFromApi.DistalWingMargin = DistalWingMargin;
            BracketPointsFromApi.MesialWingMargin = MesialWingMargin;
            if (MyTooth.ToothQuadrant == Quadrant.Left) BracketPointsFromApi.InvertOnLeftQuadrant = MyTooth.ToothQuadrant != MyTooth.ForcedBracketQuadrant;
            if (MyTooth.ToothQuadrant == Quadrant.Right) BracketPointsFromApi.InvertOnRightQuadrant = MyTooth.ToothQuadrant != MyTooth.ForcedBracketQuadrant;
            if (CustomJig != null)
            {
                // The stored jig matrix is what ImportGalronexJig reads back as the jig's original
                // transform.
                BracketPointsFromApi.CustomJig = new CustomJigData()
                {
                    Slot = "022",
                    OriginalTransform = CustomJig.OriginalTransform3D.Value
                };
            }
            var client = new GalronexApiHttpClient();

            try
            {
                client.PostJsonAsync("/api/BigData/BigData", BracketPointsFromApi, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Detaches the bracket from the wire so later scrolls stop realigning it, and resets the
        /// index to the start of the path.
        /// </summary>
        public void UnFixToWire()
        {
            FixedToWire = false;
            WireIndex = 0;
        }

        /// <summary>
        /// Copies the jig query to a list first, then disposes each jig and clears the tooth's back
        /// link; MyTooth must be non-null.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            var myJigs = MyJigs.ToList();
            foreach (var jig in myJigs)
            {
                jig.Dispose();
            }
            MyTooth._myBracket = null;
        }

        public bool Removed { get; set; }

        /// <summary>
        /// Toggles Removed, which both ShouldBeOnScreen and the cloud revision read, then disposes
        /// and refreshes the view.
        /// </summary>
        public void Remove()
        {
            Removed = !Removed;
            Dispose();
            MainViewModel.Update();
        }

        /// <summary>
        /// Does nothing if a jig already exists. The second child of the STL group becomes the jig
        /// content. The jig is first placed by moving its untransformed center onto the bracket's,
        /// and a saved jig matrix in the API record replaces that placement.
        /// </summary>
        public void ImportGalronexJig()
        {
            if (CustomJig != null) return;
            StLReader reader = new StLReader();
            var group = reader.Read(@"C:\GalronexJig.stl");
            var theModelBuilder = new TheModelBuilder("Jig", ParentTheModel.Arch, TheModel.ModelTypes.CustomJig);
            var customJigGalronexVisual3D = new CustomJigGalronexVisual3D(0, theModelBuilder.TheModel, GalronexViewPort, reader.ToModel3D().VisualToModel3DGroup().Content) { Content = group.Children[1], MyBracket = this };
            var delta = new TranslateTransform3D(NotTransformedCenter - customJigGalronexVisual3D.NotTransformedCenter);
            customJigGalronexVisual3D.OriginalTransform3D = delta.Clone();
            if (BracketPointsFromApi != null && BracketPointsFromApi.CustomJig != null)
            {
                customJigGalronexVisual3D.OriginalTransform3D = BracketPointsFromApi.CustomJig.OriginalTransformMatrix;
            }
            CustomJig = customJigGalronexVisual3D;
            MainViewModel.AddGalronexVisual(theModelBuilder.AddVisualGetFinalTheModel(customJigGalronexVisual3D));
        }

        public CustomJigGalronexVisual3D CustomJig { get; set; }

        public int ExtraAngulation { get; set; }

        /// <summary>
        /// When true, DownloadBracketPoints skips the ray-cast tooth search.
        /// </summary>
        public bool Coupled { get; set; }

        /// <summary>
        /// When set, the next completed landmark download runs a reset of the setup and the tooth.
        /// </summary>
        public bool ResetWhenPossible { get; set; }

        public bool ManuallyImported { get; set; }

        /// <summary>
        /// Copied from the ALB file in UpdateMyObject.
        /// </summary>
        public string CatalogId { get; set; }



        /// <summary>
        /// Captures the tooth-relative LastRevision matrix, the tooth id, the wire index, flags,
        /// torque and the landmark record. Errors are shown in a message box and then rethrown.
        /// </summary>
        public CloudItemRevision GetCloudRevision()
        {
            try
            {
                var cloudRevision = new CloudItemRevision()
                {
                    ObjectID = ObjectId,
                    Revision = new CloudBracketRevision()
                    {
                        PostTreatmentTransform3D = LastRevision.Value,
                        MyTooth = MyTooth.ObjectId,
                        NearestWirePoint = WireIndex,
                        Quadrant = MyTooth.ForcedBracketQuadrant,
                        Removed = Removed,
                        Torque = Torque,
                        BracketPointsFromCloud = BracketPointsFromApi
                    }
                };
                return cloudRevision;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                throw;
            }

        }

        /// <summary>
        /// Accepts a CloudBracketRevision directly, or any object whose ToString yields its JSON,
        /// such as a parsed JSON token. Errors are shown in a message box and not rethrown.
        /// </summary>
        public void LoadCloudRevision(object revision)
        {
            try
            {
                CloudBracketRevision pocoRevision;
                if (revision is CloudBracketRevision)
                {
                    pocoRevision = (CloudBracketRevision)revision;
                }
                else
                {
                    dynamic data = revision;
                    pocoRevision = JsonConvert.DeserializeObject<CloudBracketRevision>(data.ToString());
                }
                if (pocoRevision != null)
                {
                    // The saved matrix is appended as a new revision, which FinalTransform3D reads
                    // through LastRevision.
                    RevisedTransformationList.Add(new Transform3DGroup() { Children = new Transform3DCollection() { new MatrixTransform3D(pocoRevision.PostTreatmentTransform3D) } });
                    var tooth = AllVisuals.OfType<ToothGalronexVisual3D>().FirstOrDefault(p => p.ObjectId == pocoRevision.MyTooth);
                    // The tooth is matched by ObjectId and may be null if no visual has that id.
                    MainViewModel.CoupleToothAndBracket(tooth, this);
                    WireIndex = pocoRevision.NearestWirePoint;
                    Removed = pocoRevision.Removed;
                    Torque = pocoRevision.Torque;
                    // Cloud landmarks are used only when the API has not already supplied them.
                    // Torque keeps the cloud value unless that value is 0.
                    if (BracketPointsFromApi == null && pocoRevision.BracketPointsFromCloud != null)
                    {
                        BracketPointsFromApi = pocoRevision.BracketPointsFromCloud;
                        BracketPoints = new BracketPoints(BracketPointsFromApi.MarkerPoints,
                                        Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions, Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D());
                    }
                    if (BracketPointsFromApi != null)
                    {
                        WingSeparation = BracketPointsFromApi.WingSeparation;
                        DistalWingMargin = BracketPointsFromApi.DistalWingMargin;
                        MesialWingMargin = BracketPointsFromApi.MesialWingMargin;
                        if (Torque == 0)
                        {
                            Torque = BracketPointsFromApi.Torque;
                        }
                    }

                    Paint();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns to one empty revision group and zeroes every parameter, including
        /// WingSeparation, which the constructor sets to 0.5. BracketPointsFromApi and
        /// BracketPoints are left as they are.
        /// </summary>
        public void RemoveCloudRevision()
        {
            RevisedTransformationList = new ObservableCollection<Transform3DGroup>() { new Transform3DGroup() };
            WireIndex = 0;
            Removed = false;
            Torque = 0;
            WingSeparation = 0;
            DistalWingMargin = 0;
            MesialWingMargin = 0;
            Torque = 0;
        }

        Transform3D ISurface.Transform
        {
            get => Transform;
            set => Transform = value;
        }
    }
}
