/*
 * Models one tooth in the 3D setup: it colours the tooth by its distance to the opposite arch,
 * moves or rotates it on button clicks, and reacts to being selected. DrawOcclussogram casts rays
 * from the tooth's vertices toward the intersecting opposite-arch visuals. It turns each signed
 * distance into a texture coordinate and keeps each new result in Intersections. TransformTooth
 * either scrolls along the wire, sends a transform to the aligner, or builds an axis-based
 * translation or rotation that it records as a revision. When the model section is not 100, it
 * runs that work between SimulatePost and SimulatePre and then copies every FinalTransform3D back
 * into Transform. The selection handler assigns tooth numbers, flips the forced bracket quadrant,
 * sets the axis, places orientation points and sizes the three detail viewports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using HelixToolkit.Wpf;
using System.Reflection;
using System.IO;
using DalreMex.Helpers;
using DalreMex.Aligners;
using DalreMex;
using DalreMex.Extensions;

namespace DalreMex.Modeling
{
    public partial class ToothGalronexVisual3D : GalronexVisual3D, IWireScrollable, ISuperImposable, ICloudSaveable
    {
        /// <summary>
        /// GetExistingOcclussionDistance takes the first entry whose Transform3D equals a given
        /// matrix and reads a per-vertex distance from its Data.
        /// </summary>
        public List<StoredOcclussionPoint> StoredOcclussionPoint { get; set; }

        /// <summary>
        /// DrawOcclussogram appends one entry here each time it computes a new occlusogram, so this
        /// list must be non-null before that call. Each entry holds this tooth's transform, the
        /// texture coordinates and the transforms of the opposite-arch visuals used.
        /// </summary>
        public List<Intersection> Intersections
        {
            get;
            set; 
        }

        /// <summary>
        /// DrawOcclussogram first adds 0.05 to this value, then overwrites it for every triangle,
        /// so afterwards it holds the last texture U value written.
        /// </summary>
        public double DistancePoint { get; set; }
        /// <summary>
        /// Passing null makes the method look up the intersecting opposite-arch visuals itself. A
        /// result from GetExistingOcclussogram is reused as is, and only an empty result triggers
        /// the ray casting below.
        /// </summary>
        public void DrawOcclussogram(IEnumerable<GalronexVisual3D> intersections = null)
        {
            DistancePoint += 0.05;

            var wireframeBuilder = new MeshBuilder();
            if (intersections == null)
            {
                intersections = GetIntersectingOpositArchVisual3Ds().ToList();
            }
            var imageBrush = new ImageBrush()
            {
                ImageSource =
                    new BitmapImage(new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Images/OcclussionTexture.png"),
                                            UriKind.Absolute))
            };
            var diffuseMaterial = new DiffuseMaterial(imageBrush);
            // Absolute viewport units on the brush, with the texture coordinates written below,
            // pick the colour stripe of the occlusion image for each vertex.
            imageBrush.ViewportUnits = BrushMappingMode.Absolute;
            Content.ToGeometryModel3D().Material = diffuseMaterial;
            var collection = GetExistingOcclussogram(intersections);
            if (collection.Count > 0)
            {
                Geometry.TextureCoordinates = collection;
            }
            else
            {
                // WPF lets a visual have only one parent, so scene members are detached here
                // before being added to this private container; rays cast against it hit only the
                // opposite-arch visuals.
                var modelVisual3D = new ModelVisual3D(); 
                var parenTempModels = new List<Visual3D>();
                foreach (GalronexVisual3D item in intersections)
                {
                    if (MainViewModel.Model.Children.Contains(item))
                    {
                        MainViewModel.Model.Children.Remove(item);
                        parenTempModels.Add(item);
                    }

                    modelVisual3D.Children.Add(item);
                }

                // One bounding box per opposite visual limits which vertices get a ray. For the
                // upper arch the box grows 1 unit in height; for the lower arch its origin moves
                // down 1 unit.
                var list = new List<Rect3D>();
                foreach (GalronexVisual3D item in intersections)
                {
                    Rect3D bounds = item.GetBounds();
                    if (ParentTheModel.Arch == TheModel.Arches.Upper)
                    {
                        bounds.SizeY += 1;
                    }
                    else
                    {
                        bounds.Y -= 1;
                    }
                    list.Add(bounds);
                }

                // Caches the hit per transformed vertex position, so vertices that share a
                // position cast only one ray.
                var dictionary = new Dictionary<Point3D, Viewport3DHelper.HitResult>();
                 Vector3D opositArchRayVector 
                = GetOpositArchRayVector();
                int num=0, num2 = 0;
                // Steps three positions at a time and uses the first vertex of each triple for the
                // whole triple. Three texture coordinates are added per step, so a position count
                // that is a multiple of 3 yields one coordinate per position.
                for (int i = 0; i < Geometry.Positions.Count - 2; i += 3)
                {
                    
                    // Vertices outside every box, or whose ray hits nothing, keep the distance
                    // 100.0.
                    double item2 = 100.0;
                    Point3D p = Transform.Transform(Geometry.Positions[i]);
                    if (IsPositionConsideredForOcclussogram(list, p))
                    {
                        Viewport3DHelper.HitResult hitResult = null;
                        if (dictionary.ContainsKey(p))
                        {
                            hitResult = dictionary[p];
                        }
                        else
                        {
                            num++;
                            var p2 = p;
                            // The ray starts 100 units along Y from the vertex (up for the upper
                            // arch, down for the lower) and travels along GetOpositArchRayVector;
                            // the hit with the smallest absolute distance wins.
                            if (ParentTheModel.Arch == TheModel.Arches.Upper)
                            {
                                p2.Y += 100.0;
                            }
                            else
                            {
                                p2.Y -= 100.0;
                            }
                            var ss = modelVisual3D.FindRayHitsFast<ModelVisual3D>(p2, opositArchRayVector, this).ToList();
                            hitResult = 
                           ss.OrderBy((Viewport3DHelper.HitResult p1) => Math.Abs(p1.Distance)).FirstOrDefault();
                            dictionary[p] = hitResult;
                        }
                        if (hitResult != null)
                        {
                                
                            // The distance becomes negative when the hit lies beyond the vertex
                            // toward the opposite arch. Example: an upper-arch vertex at Y=5 with
                            // a hit at Y=6 gives -1, and a hit at Y=4 gives +1; lower-arch signs
                            // are the mirror.
                            double num4 = hitResult.Position.DistanceTo(p);
                            if (ParentTheModel.Arch == TheModel.Arches.Upper && hitResult.Position.Y > p.Y)
                            {
                                num4 *= -1;
                            }
                            if (ParentTheModel.Arch == TheModel.Arches.Lower && hitResult.Position.Y < p.Y)
                            {
                                num4 *= -1;
                            }
                            item2 = num4;
                        }
                    }

                    // GetOcclussionColor maps the signed distance to the U coordinate. V runs 0,
                    // 1, 0 across the triple, so the whole triangle samples the same U column.
                    DistancePoint = item2.GetOcclussionColor();
                    collection.Add(new Point(DistancePoint, 0.0));
                    collection.Add(new Point(DistancePoint, 1.0));
                    collection.Add(new Point(DistancePoint, 0.0));
                }

                // The private container must lose its children before they go back into the scene,
                // or WPF would reject the second parent.
                modelVisual3D.Children.Clear();
                foreach (Visual3D item in parenTempModels)
                {
                    MainViewModel.Model.Children.Add(item);
                }

                Geometry.TextureCoordinates = collection;

                // Keeps the computed coordinates together with this tooth's transform and each
                // opposite visual's transform.
                Intersections.Add(new Intersection()
                                      {
                                          Transform3D = Transform.Clone(), 
                                          TextureCoordinates = collection,
                                          OpositVisualTransformation =   intersections.Select(p=> new VisualTransformation()
                                                                                                      {
                                                                                                          GalronexVisual3D = p,
                                                                                                          Transform3D = p.Transform.Clone()
                                                                                                      }).ToList()
                                                  
                                      });

             
            }
        }

        /// <summary>
        /// Matrix3D equality compares every element exactly, so even a tiny change in the transform
        /// finds no entry. The method returns null when no entry matches or when the index is
        /// missing from Data.
        /// </summary>
        private double? GetExistingOcclussionDistance(Matrix3D globalTransform, int index)
        {
            StoredOcclussionPoint storedOcclussionPoint 
          = StoredOcclussionPoint.FirstOrDefault(p => p.Transform3D == globalTransform);
            if (storedOcclussionPoint != null)
            {
                if (storedOcclussionPoint.Data.ContainsKey(index))
                {
                    return storedOcclussionPoint.Data[index];
                }
            }
            return null;
        }

        /// <summary>
        /// An empty rectangle list returns false, so every vertex then keeps the 100.0 default.
        /// </summary>
        private bool IsPositionConsideredForOcclussogram(IEnumerable<Rect3D> rects, Point3D position)
        {
            return rects.Any(item => item.Contains(position));
        }

        /// <summary>
        /// When OriginalTransform3D has an inverse, the inverse of FinalTransform3D is appended to
        /// LastRevision while SimulatePostMode is true, and then the mode is reset. After that the
        /// transform is reapplied, the bracket is re-placed and then unfixed from the wire.
        /// </summary>
        public void ReferenceTooth_Click(object sender, RoutedEventArgs e)
        {
            if (OriginalTransform3D.Inverse != null)
            {
                 SimulatePost();
                if (FinalTransform3D != null)
                LastRevision.Children.Add((Transform3D)FinalTransform3D.Inverse);
                SimulatePre();
            }
            Transform = FinalTransform3D;
            ReviseSetupControl_ReapplyBracket(this, e);
            if (MyBracket != null)
            {
                MyBracket.UnFixToWire();
            }
        }

        /// <summary>
        /// Unchecking all menus before checking the sender leaves just the clicked item checked.
        /// </summary>
        private void moveToothWithBracket_Click(object sender, RoutedEventArgs e)
        {
            UncheckAllContextMenus();
            CheckContextMenu(sender);
        }

        /// <summary>
        /// Sets the post-simulation flag on the tooth and its bracket and reassigns each Transform
        /// from FinalTransform3D, so the view reflects the new mode at once.
        /// </summary>
        public void SimulatePost()
        {
            SimulatePostMode = true;
            Transform = FinalTransform3D;
            if (MyBracket != null)
            {
                MyBracket.SimulatePostMode = true;
                MyBracket.Transform = MyBracket.FinalTransform3D;

            }
        }

        /// <summary>
        /// Mirror of SimulatePost: clears the flag on the tooth and its bracket and reassigns their
        /// transforms.
        /// </summary>
        public void SimulatePre()
        {
            SimulatePostMode = false;
            Transform = FinalTransform3D;
            if (MyBracket != null)
            {
                MyBracket.SimulatePostMode = false;
                MyBracket.Transform = MyBracket.FinalTransform3D;
            }
        }

        public void TransformTooth(TransformEventArgs e)
        {
            // With move-along-wire checked, Distal and Mesial become wire scrolls of -100 and
            // +100. Every other option falls through to the geometric handling below.
            if (this.MainWindow.ReviseSetupControl.MoveToothAlongTheArchWire.IsChecked == true
                        && e.TransformationOption == TransformationOption.Distal)
            {
                Scroll(-100, false);
            }
            else
                if (this.MainWindow.ReviseSetupControl.MoveToothAlongTheArchWire.IsChecked == true
                      && e.TransformationOption == TransformationOption.Mesial)
                {
                    Scroll(100, false); ;
                }
                else
                {
                  // The section is read once, so the SimulatePost here and the SimulatePre further
                  // down are paired on the same value.
                  var section =    this.MainViewModel.ModelStatus.Section;
                    if (section != 100)
                    {
                        SimulatePost();
                    }

                    // Without an axis, or for a manual event, the only action is adding
                    // GetNewTransform3D(e) to the current section's aligner. No revision is
                    // recorded on that path.
                    if (AxisToothVisual == null || e.Manual)
                    {
                        if (this.MainWindow.Aligner)
                        {
                            Aligners[MainViewModel.ModelStatus.Section].AddTransformation(GetNewTransform3D(e));
                        }
                    }
                    else
                    {
                        // Starts as the intrusion translation. The checks below replace it for
                        // their own option, so Intrude, and any option with no branch below, keep
                        // this value. Translations are the axis direction scaled by
                        // MovementsSpeed.
                        Transform3D pTransform = new TranslateTransform3D(AxisToothVisual.Intrude * this.MainWindow.MovementsSpeed);
                        if (e.TransformationOption == TransformationOption.Extrude)
                        {
                            pTransform = new TranslateTransform3D(AxisToothVisual.Extrude * this.MainWindow.MovementsSpeed);
                        }
                        if (e.TransformationOption == TransformationOption.Distal)
                        {
                            pTransform = new TranslateTransform3D(AxisToothVisual.Distal * this.MainWindow.MovementsSpeed);
                        }
                        if (e.TransformationOption == TransformationOption.Mesial)
                        {
                            pTransform = new TranslateTransform3D(AxisToothVisual.Mesial * this.MainWindow.MovementsSpeed);
                        }
                        if (e.TransformationOption == TransformationOption.In)
                        {
                            pTransform = new TranslateTransform3D(AxisToothVisual.In * this.MainWindow.MovementsSpeed);
                        }
                        if (e.TransformationOption == TransformationOption.Out)
                        {
                            pTransform = new TranslateTransform3D(AxisToothVisual.Out * this.MainWindow.MovementsSpeed);
                        }
                        if (e.TransformationOption == TransformationOption.RotateLeft)
                        {
                            
                            // AxisAngleRotation3D takes degrees, so a speed of 0.5 gives a 5°
                            // turn. The pivot is the axis centre point placed by the axis visual's
                            // FinalTransform3D.
                            pTransform = new RotateTransform3D(new AxisAngleRotation3D( AxisToothVisual.Intrude, this.MainWindow.MovementsSpeed * -10 ),
                                                               AxisToothVisual.FinalTransform3D.Transform(AxisToothVisual.CenterPoint));
                            // Rotate, CrownTip and TorqueUp add up the signed degrees applied, and
                            // only feed the text shown to the user.
                            Rotate +=
                                this.MainWindow.MovementsSpeed*-10;
                        }
                        if (e.TransformationOption == TransformationOption.RotateRight)
                        {
                            pTransform = new RotateTransform3D(new AxisAngleRotation3D( AxisToothVisual.Intrude, this.MainWindow.MovementsSpeed * 10 ),
                                                               AxisToothVisual.FinalTransform3D.Transform(AxisToothVisual.CenterPoint));
                            Rotate +=
                               this.MainWindow.MovementsSpeed * 10;
                        }
                        if (e.TransformationOption == TransformationOption.CrownTipLeft)
                        {
                            pTransform = new RotateTransform3D(new AxisAngleRotation3D( AxisToothVisual.CrownTip, this.MainWindow.MovementsSpeed * -10 ),
                                                               AxisToothVisual.FinalTransform3D.Transform(AxisToothVisual.CenterPoint));
                            CrownTip +=
                               this.MainWindow.MovementsSpeed * -10;
                        }
                        if (e.TransformationOption == TransformationOption.CrownTipRight)
                        {
                            pTransform = new RotateTransform3D(new AxisAngleRotation3D( AxisToothVisual.CrownTip, this.MainWindow.MovementsSpeed * 10 ),
                                                               AxisToothVisual.FinalTransform3D.Transform(AxisToothVisual.CenterPoint));
                            CrownTip +=
                              this.MainWindow.MovementsSpeed * 10;
                        }
                        // On the left quadrant, torque up and torque down are swapped, so the same
                        // button turns a left tooth the opposite way around the mesial axis.
                        // Example: TorqueUp on a left tooth runs the TorqueDown branch and adds
                        // +10×speed.
                        TransformationOption pOption = e.TransformationOption;
                        if (ToothQuadrant == Quadrant.Left && pOption == TransformationOption.TorqueUp)
                        {
                        pOption = TransformationOption.TorqueDown;
                        }
                        else 
                            if (this.ToothQuadrant == Quadrant.Left && pOption == TransformationOption.TorqueDown)
                            {
                            pOption = TransformationOption.TorqueUp;
                            }

                        if (pOption == TransformationOption.TorqueUp)
                        {
                            
                           pTransform = new RotateTransform3D(new AxisAngleRotation3D( AxisToothVisual.Mesial, this.MainWindow.MovementsSpeed * -10 ),
                                                               AxisToothVisual.FinalTransform3D.Transform(AxisToothVisual.CenterPoint));
                                 TorqueUp +=
                              this.MainWindow.MovementsSpeed * -10;
                        }
                        if (pOption == TransformationOption.TorqueDown)
                        {
                            
                            pTransform = new RotateTransform3D(new AxisAngleRotation3D( AxisToothVisual.Mesial, this.MainWindow.MovementsSpeed * 10 ),
                                                               AxisToothVisual.FinalTransform3D.Transform(AxisToothVisual.CenterPoint));
                                 TorqueUp +=
                              this.MainWindow.MovementsSpeed * 10;
                        }

                        // Shows the running totals with two decimals, for example "Rotation:
                        // 5.00°".
                        this.MainWindow.SelectedToothRotationTb.Text = string.Format("Rotation: {0}°", Rotate.ToString("0.00"));
                         this.MainWindow.SelectedToothAngulationTb.Text = string.Format("Angulation: {0}°", CrownTip.ToString("0.00"));
                         this.MainWindow.SelectedToothTorqqueTb.Text = string.Format("Torque: {0}°", TorqueUp.ToString("0.00"));

                         AddRevision(pTransform);


                         // The bracket gets its own revision only when the move-with-bracket box
                         // is unchecked; when it is checked, nothing extra happens here.
                         if (this.MainWindow.ReviseSetupControl.MoveToothWithBracketCb.IsChecked == true)
                        {
                        }
                        else
                        {
                            if (MyBracket != null)
                            {
                                MyBracket.AddBracketRevision();
                            }
                        }

                        if (this.MainWindow.Aligner)
                        {
                            Aligners[MainViewModel.ModelStatus.Section].AddTransformation(pTransform);
                        }
                    }

                    // ReapplyTooth runs after the revision, and only while move-on-surface is
                    // checked.
                    if (this.MainWindow.ReviseSetupControl.MoveToothOnSurfaceCb.IsChecked == true)
                    {
                        ReapplyTooth();
                    }

                    // The axis, tooth and bracket Transform values are reassigned from
                    // FinalTransform3D after the new revision, so all three show the updated pose.
                    if (AxisToothVisual != null)
                    {
                        AxisToothVisual.Transform = AxisToothVisual.FinalTransform3D;
                    }
                    Transform = FinalTransform3D;

                   


                    if (MyBracket != null)
                    {
                        MyBracket.Transform = MyBracket.FinalTransform3D;

                    }


                    // Restores the pre-simulation mode that was entered at the start of this
                    // branch.
                    if (section != 100)
                    {
                        SimulatePre();
                    }

                    // LastRevision is replaced by its ReNew result for the tooth and the bracket
                    // once the transforms are applied.
                    LastRevision = LastRevision.ReNew();

                    if (MyBracket != null)
                    {
                        MyBracket.LastRevision = MyBracket.LastRevision.ReNew();
                    }

                    AddBox(false, false, false, false, true);
                    ShowSymetry();
                    // In aligner mode, the split handler runs and the CBCT root visual tied to
                    // this tooth updates its transform; otherwise the whole view model updates.
                    if (this.MainWindow.Aligner)
                    {
                        this.MainWindow.SplitBn_Click(null, null);
                        var result = MainViewModel.AllVisuals2.OfType<CbctRootVsiVisual>().FirstOrDefault(p => Equals(p.MyTooth, this));
                        result?.UpdateTransform();
                    }
                    else
                    {
                        this.MainViewModel.Update();
                    }
                }
            
        }

        /// <summary>
        /// Sum of torque steps in degrees. The TorqueUp branch subtracts 10×speed and the
        /// TorqueDown branch adds it, after the left-quadrant swap.
        /// </summary>
        public double TorqueUp { get; set; }

        public double CrownTip { get; set; }

        public double Rotate { get; set; }

        /// <summary>
        /// Acts only on the selected tooth. Tooth events move the tooth; any other model type goes
        /// to the bracket. Selected text is refreshed in either case.
        /// </summary>
        public override void ReviseSetupControl_TransformClick(object sender, TransformEventArgs e)
        {
            if (IsSelected)
            {
                if (e.ModelType == TheModel.ModelTypes.Tooth)
                {
                    TransformTooth(e);
                }
                else
                {
                    if (this.MainWindow.ReviseSetupControl.MoveToothWithBracketCb.IsChecked == true)
                    {
                        // With move-with-bracket checked at section 0, the model jumps to section
                        // 100 for the bracket transform and then returns to section 0.
                        var section = this.MainViewModel.ModelStatus.Section;
                        if (section == 0)
                        {
                            MainViewModel.MoveTo(100);
                        }
                        MyBracket?.TransformBracket(e);
                        if (section == 0)
                        {
                            MainViewModel.MoveTo(section);
                        }

                    }
                    else
                    {
                        if (MyBracket != null)
                        {
                            MyBracket.TransformBracket(e);
                        }
                    }

                }

                UpdateSelectedText();
            }
        }

        /// <summary>
        /// Pontics are hidden below section 100. Otherwise the tooth shows when the base says so
        /// and it is not extracted, or when the section is 0. Example: an extracted tooth shows
        /// only at section 0.
        /// </summary>
        public override bool ShouldBeOnScreen
        {
            get
            {

                if (MainViewModel.ModelStatus.Section < 100 && IsPontic) return false;

                return ((base.ShouldBeOnScreen) && (!Extracted)) 
                    || ((base.ShouldBeOnScreen) && MainViewModel.ModelStatus.Section == 0);
            }
        }

        /// <summary>
        /// Uses the bounds of the mesh under FinalTransform3D. Upper teeth return the smallest Y
        /// and lower teeth the largest Y (Y plus SizeY).
        /// </summary>
        public double ToothHeight
        {
            get 
            {
                var bounds = HelixToolkit.Wpf.Visual3DHelper.FindBounds2( this ,this.FinalTransform3D, Geometry.ToMeshGeometry3D().Positions.ToList());
                var result = bounds.Y;
                if (ParentTheModel.Arch == TheModel.Arches.Lower)
                {
                    result += bounds.SizeY;
                }
                
                return result;
            }
        }

        /// <summary>
        /// The reverse edge of ToothHeight. Upper teeth return the largest Y and lower teeth the
        /// smallest Y, taken from the EdgePoints bounds when EdgePoints is set and from the mesh
        /// bounds otherwise.
        /// </summary>
        public double ToothGingivalHeight
        {
            get
            {
                var bounds = HelixToolkit.Wpf.Visual3DHelper.FindBounds2(this, this.FinalTransform3D, Geometry.ToMeshGeometry3D().Positions.ToList());
                var result = bounds.Y;
                if (ParentTheModel.Arch == TheModel.Arches.Upper)
                {
                    result += bounds.SizeY;
                    if (EdgePoints != null)
                    {
                        var bounds2 = HelixToolkit.Wpf.Visual3DHelper.FindBounds2(this, this.FinalTransform3D, EdgePoints);
                        return bounds2.Y + bounds2.SizeY;
                    }
                }
                else
                {
                    if (EdgePoints != null)
                    {
                        return
                         HelixToolkit.Wpf.Visual3DHelper.FindBounds2(this, this.FinalTransform3D, EdgePoints).Y;
                    }
                }

   

                return result;
            }
        }

        /// <summary>
        /// The base handler runs first, so IsSelected already reflects this click in every check
        /// below.
        /// </summary>
        public override void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e)
        {
            base.GalronexViewPort_VisualSelected(sender, e);
            ShowSymetry();
            if (IsSelected)
            {
                Show3Views();
            }

            // In numbering mode, a click without left Shift gives this tooth the current ID and
            // index and then advances the counter for the next click.
            if (IsSelected
                && GalronexViewPort.ToothNumberingMode.IsChecked
                && !Keyboard.IsKeyDown(Key.LeftShift))
            {
                ToothId =  MainViewModel.CurrentToothID;
                ToothIdIndex = MainViewModel.CurrentToothIdIndex;
                MainViewModel.CurrentToothIdNext();
                MainViewModel.DownloadingStatus = this.ToothId;
                MainViewModel.OnApplicationStatusChanged();
            }

            else if (IsSelected
                &&  GalronexViewPort.ToothNumberingMode.IsChecked
                && Keyboard.IsKeyDown(Key.LeftShift))
            {
                // A left-Shift click in numbering mode toggles the forced bracket quadrant,
                // starting from the tooth's own quadrant the first time.
                if (ForcedBracketQuadrant == null)
                {
                    ForcedBracketQuadrant = ToothQuadrant;
                }
                // Right becomes Left and Left becomes Right; any other value stays as it is.
                // Example: the first Shift-click on a right tooth goes null→Right→Left, and the
                // next goes back to Right.
                switch (ForcedBracketQuadrant.Value)
                {
                        case Quadrant.Right:
                        ForcedBracketQuadrant = Quadrant.Left;
                        break;
                        case Quadrant.Left:
                        ForcedBracketQuadrant = Quadrant.Right;
                        break;
                }

                // The invert flag for the tooth's own quadrant is true only while the forced
                // quadrant differs from the real one.
                if (ToothQuadrant == Quadrant.Left)
                {
                    MyBracket.BracketPointsFromApi.InvertOnLeftQuadrant =
                        ToothQuadrant == Quadrant.Left &&
                        ForcedBracketQuadrant != ToothQuadrant;
                }

                if (ToothQuadrant == Quadrant.Right)
                {
                    MyBracket.BracketPointsFromApi.InvertOnRightQuadrant =
                        ToothQuadrant == Quadrant.Right &&
                       ForcedBracketQuadrant != ToothQuadrant;
                }

                MainViewModel.DownloadingStatus = ForcedBracketQuadrant.ToString();
                MainViewModel.OnApplicationStatusChanged();
            }

            // In axis mode, the clicked point becomes the incisal point and the hit vector sets
            // the axis.
            if (IsSelected && GalronexViewPort.ToothAxisMode)
            {
                IncisalPoint = e.Point;
                SetAxis(e.Vector);
            }
            // Deselection takes the axis manipulator out of the scene and shows the axis box.
            if (!IsSelected && AxisToothVisual != null)
            {
                if (MainViewModel.Model.Children.Contains(AxisToothVisual.Manipulator))
                {
                    MainViewModel.Model.Children.Remove(AxisToothVisual.Manipulator);
                }
            }
            if (!IsSelected && AxisVisualBox != null)
            {
                AxisVisualBox.Show();
            }
            if (IsSelected && AxisToothVisual != null && GalronexViewPort.ShowToothAxis)
            {
                ShowAxisManipulator();

            }

            if (IsSelected)
            {
                AddBox(false, false, false, false,false);
            }

            if (IsSelected && MyBracket != null && AxisToothVisual != null)
            {
                UpdateSelectedText();
            }

            // In CBCT orientation mode, each click with a point adds to OrientationPoints. The
            // list is not cleared here, so the points build up and are all redrawn.
            if(this.GalronexViewPort.MainWindow.CBCTOrientationMode)
            {
                if (e.Point != null) OrientationPoints.Add(e.Point.Value);
                

                PaintOrientationPoints();

            }

            UpdateManipulator();
        }

        /// <summary>
        /// Removes the previous marker visuals from the cutting-plane children, then builds a fresh
        /// blue 0.1-radius sphere for every stored point and adds them all. Redrawing everything
        /// keeps exactly one marker per point.
        /// </summary>
        public void PaintOrientationPoints()
        {
            foreach (var pVisual in OrientationPointVisuals)
            {
                var result = this.GalronexViewPort.CuttingPlaneChildrens.FirstOrDefault(p => p.Equals(pVisual));
                if (result != null)
                {
                    this.GalronexViewPort.CuttingPlaneChildrens.Remove(result);
                }

            }

            OrientationPointVisuals.Clear();

            foreach (var point3D in OrientationPoints)
            {
                        var meshBuilder = new MeshBuilder();

                        meshBuilder.AddEllipsoid(point3D, 0.1, 0.1, 0.1, 20, 10);
                        var m = meshBuilder.ToModelVisual3D(Materials.Blue);

                        OrientationPointVisuals.Add(m);
            }

            foreach (var visukaVisual3D in OrientationPointVisuals)
            {
                this.GalronexViewPort.CuttingPlaneChildrens.Add(visukaVisual3D);
            }


        }

        /// <summary>
        /// The Contains check stops the manipulator from being added twice, which WPF would reject.
        /// </summary>
        public void ShowAxisManipulator()
        {
            if (!MainViewModel.Model.Children.Contains(AxisToothVisual.Manipulator))
            {
                MainViewModel.Model.Children.Add(AxisToothVisual.Manipulator);
            }
        }

        /// <summary>
        /// Sizes three detail viewports: bounds of the neighbouring tooth alone, then with this
        /// tooth, then with its bracket.
        /// </summary>
        public async void Show3Views()
        {
            

                // Only tooth visuals whose CenterPoint equals this one's are examined for
                // neighbours.
                var tempVisual3Ds = MainViewModel.AllToothVisual3Ds.Where(p => Equals(CenterPoint, p.CenterPoint)).ToList();

                var adjacentVisual3Ds = new List<GalronexVisual3D>();

                // A neighbour shares the quadrant and sits at index −1 on the right quadrant or +1
                // on the left. Example: right tooth at index 4 pairs with index 3.
                foreach (ToothGalronexVisual3D visual3d in tempVisual3Ds)
                {
                    if (visual3d.ToothQuadrant == this.ToothQuadrant)
                    {
                        if (this.ToothQuadrant == Quadrant.Right)
                        {
                            if (visual3d.ToothIdIndex + 1 == this.ToothIdIndex)
                            {
                                adjacentVisual3Ds.Add(visual3d);
                            }
                        }
                        else
                        {
                            if (visual3d.ToothIdIndex - 1 == this.ToothIdIndex)
                            {
                                adjacentVisual3Ds.Add(visual3d);
                            }
                        }
                    }
                }

                var firstBounds = MainViewModel.FindViewPortBounds(adjacentVisual3Ds, this.FinalTransform3D);

                adjacentVisual3Ds.Add(this);
                var secondaBounds = MainViewModel.FindViewPortBounds(adjacentVisual3Ds, this.FinalTransform3D);

                GalronexViewPort.ViewPort23.Width = secondaBounds.Width/2d;
                GalronexViewPort.ViewPort21.Width = secondaBounds.Width / 2d;

                adjacentVisual3Ds.Add(MyBracket);
                var thirdaBounds = MainViewModel.FindViewPortBounds(adjacentVisual3Ds, this.FinalTransform3D);

                // An infinite height in the neighbour-only bounds switches to sizing each viewport
                // from the smaller side of its box, with the width set to half of that side.
                if (double.IsInfinity(firstBounds.Height))
                {
                    var firstMeasure = Math.Min(firstBounds.Width, firstBounds.Height);

                    var secondMeasure = Math.Min(secondaBounds.Width, secondaBounds.Height);

                    var thirdMeasure = Math.Min(thirdaBounds.Width, secondaBounds.Height);

                    GalronexViewPort.ViewPort21.Height = firstMeasure;

                    GalronexViewPort.ViewPort22.Height = secondMeasure;

                    GalronexViewPort.ViewPort23.Height = thirdMeasure;

                    GalronexViewPort.ViewPort22.Width = secondMeasure / 2d; ;
                    GalronexViewPort.ViewPort21.Width = firstMeasure / 2d;
                }
                else
                {
                    GalronexViewPort.ViewPort21.Height = firstBounds.Height;

                    GalronexViewPort.ViewPort22.Height = secondaBounds.Height;

                    GalronexViewPort.ViewPort23.Height = secondaBounds.Height;

                    GalronexViewPort.ViewPort22.Width = secondaBounds.Width / 2d; ;
                    GalronexViewPort.ViewPort21.Width = firstBounds.Width / 2d;
                }

                GalronexViewPort.ViewPort23.Width = thirdaBounds.Width/2d;
        }



        /// <summary>
        /// Teeth on different arches always give false. In the same quadrant, a right-quadrant
        /// tooth with a lower index, or a left-quadrant tooth with a higher index, gives true.
        /// Across quadrants, the result is true only when this tooth is in the left quadrant.
        /// Example: right index 2 against right index 5 gives true.
        /// </summary>
        public bool IsRightSideOf(ToothGalronexVisual3D tooth)
        {
            if (this.ParentTheModel.Arch != tooth.ParentTheModel.Arch) return false;

            if (this.ToothQuadrant == tooth.ToothQuadrant)
            {
                if (this.ToothQuadrant == Quadrant.Right)
                {
                    if (this.ToothIdIndex < tooth.ToothIdIndex) return true;
                }
                else
                {
                    if (this.ToothIdIndex > tooth.ToothIdIndex) return true;
                }
            }
            else
            {
                if (this.ToothQuadrant == Quadrant.Left)
                    return true;
            }
            return false;
        }


    }
}
