/*
 * Drives the per-tooth view and editing aids for a tooth visual. It aims the front, side and
 * occlusal cameras along the tooth's own axes and draws two translucent planes at the tooth's
 * crown and gingival heights. It reports a marginal-ridge angle between the bracket wings and the
 * axis, and paints an occlusion texture when a stored contact pattern matches the current pose.
 * The tooth axis is an arrow visual registered both in a cloned arch model and in the scene, and
 * the hide and remove methods undo that registration. A rotation manipulator plus single-axis X, Y
 * and Z handles are built lazily, re-placed around the axis visual's untransformed center on every
 * UpdateManipulator call, and taken out of the scene together when they should no longer show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using DalreMex;
using DalreMex.Aligners;
using DigitalRune.Geometry;
using HelixToolkit.Wpf;
using Modeling;
using DalreMex.Extensions;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;
using Control = System.Windows.Controls.Control;
using C3D = System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    public partial class ToothGalronexVisual3D : GalronexVisual3D, IWireScrollable, ISuperImposable, ICloudSaveable
    {
        /// <summary>
        /// Each camera direction is a fixed local axis pushed through the axis visual's simulated
        /// pre-treatment transform at step 0, so the views follow the tooth's orientation rather
        /// than world axes. All calls share the trailing arguments 0, 600, the viewport and
        /// NotTransformedCenter. AxisToothVisual is used without a check, so it must exist before
        /// this runs.
        /// </summary>
        public void ChangeCamera3Views()
        {
            // The left quadrant looks along local -X and the right along +X. Any other quadrant
            // value leaves the front camera as it was.
            if (ToothQuadrant == Quadrant.Left)
            {
                CameraHelper.ChangeDirection(MainWindow.FrontViewViewPort.Camera, this.AxisToothVisual.SimulatedPreTreatmenTransform3D(0).Transform(new Vector3D(-1, 0, 0)), new Vector3D(0, 1, 0), 0, 600, MainWindow.FrontViewViewPort.Viewport, NotTransformedCenter);
            }
            else if (ToothQuadrant == Quadrant.Right)
            {
                CameraHelper.ChangeDirection(MainWindow.FrontViewViewPort.Camera, this.AxisToothVisual.SimulatedPreTreatmenTransform3D(0).Transform(new Vector3D(1, 0, 0)), new Vector3D(0, 1, 0), 0, 600, MainWindow.FrontViewViewPort.Viewport, NotTransformedCenter);
            }

            // Upper arch: the side view looks along local -Z with Y up, and the occlusal view
            // looks along local +Y with Z up.
            if (ParentTheModel.Arch == TheModel.Arches.Upper)
            {
                CameraHelper.ChangeDirection(MainWindow.SideViewViewPort.Camera, this.AxisToothVisual.SimulatedPreTreatmenTransform3D(0).Transform(new Vector3D(0, 0, -1)), new Vector3D(0, 1, 0), 0, 600, MainWindow.SideViewViewPort.Viewport, NotTransformedCenter);
                CameraHelper.ChangeDirection(MainWindow.OclussalViewViewPort.Camera, this.AxisToothVisual.SimulatedPreTreatmenTransform3D(0).Transform(new Vector3D(0, 1, 0)), new Vector3D(0, 0, 1), 0, 600, MainWindow.OclussalViewViewPort.Viewport, NotTransformedCenter);
            }

            // Lower arch mirrors the upper case: side along +Z and occlusal along -Y, with the
            // occlusal up vector set to (-0.01, 0, -0.99) rather than exactly -Z. Only one of the
            // two arch branches can match, so an arch that is neither leaves both cameras
            // unchanged.
            if (ParentTheModel.Arch == TheModel.Arches.Lower)
            {
                CameraHelper.ChangeDirection(MainWindow.SideViewViewPort.Camera, this.AxisToothVisual.SimulatedPreTreatmenTransform3D(0).Transform(new Vector3D(0, 0, 1)), new Vector3D(0, 1, 0), 0, 600, MainWindow.SideViewViewPort.Viewport, NotTransformedCenter);
                CameraHelper.ChangeDirection(MainWindow.OclussalViewViewPort.Camera, this.AxisToothVisual.SimulatedPreTreatmenTransform3D(0).Transform(new Vector3D(0, -1, 0)), new Vector3D(-0.01, 0, -0.99), 0, 600, MainWindow.OclussalViewViewPort.Viewport, NotTransformedCenter);
            }


        }

        /// <summary>
        /// Any earlier plane is always removed first, so repeated calls never stack copies. A new
        /// one is built only while the viewport's symmetry flag is on and this tooth is selected,
        /// so after deselection the plane simply stays removed.
        /// </summary>
        public void ShowSymetry()
        {
            if (SimetryPlane != null && GalronexViewPort.Children.Contains(SimetryPlane))
            {
                GalronexViewPort.Children.Remove(SimetryPlane);
            }

            if (GalronexViewPort.ShowToothSymmetry && IsSelected)
            {
                // Every arch value other than Lower maps to Upper here.
                var ownArch = ParentTheModel.Arch == TheModel.Arches.Lower ? TheModel.Arches.Lower : TheModel.Arches.Upper;
                // X and Z come from the center of the first BaseGalronexVisual3D on the same arch,
                // and First throws if there is none. Y comes from this tooth's own heights.
                var point = AllVisuals.OfType<BaseGalronexVisual3D>().First(p => p.ParentTheModel.Arch == ownArch).Center;

                var bm = new HelixToolkit.Wpf.MeshBuilder();
                // Two flat 100 by 0.1 by 100 boxes, one at ToothHeight and one at
                // ToothGingivalHeight, go into one mesh, so a single visual holds both planes.
                bm.AddBox(new Point3D(point.X, ToothHeight, point.Z), 100, 0.1, 100);
                bm.AddBox(new Point3D(point.X, ToothGingivalHeight, point.Z), 100, 0.1, 100);
                MaterialGroup materialGroup = new MaterialGroup();

                // Blue at alpha 60 of 255, about 24 percent opaque, so the teeth stay visible
                // through the planes.
                materialGroup.Children.Add(new DiffuseMaterial(new SolidColorBrush(Color.FromArgb(60, 0, 0, 255))));
                SimetryPlane = bm.ToModelVisual3D(materialGroup);
                GalronexViewPort.Children.Add(SimetryPlane);
            }


        }

        /// <summary>
        /// Holds the current plane visual so the next ShowSymetry call can find and remove it.
        /// </summary>
        private ModelVisual3D SimetryPlane { get; set; }
        public int ToothIdIndex { get; set; }
        public string ToothId { get; set; }

        /// <summary>
        /// Both direction vectors are projected onto the XY plane before measuring, so Z components
        /// are ignored. Vector.AngleBetween returns a signed angle in degrees: wing (1,0) against
        /// axis (0,1) gives 90, and swapping the two gives -90.
        /// </summary>
        public void UpdateSelectedText()
        {
                if (MyBracket != null && AxisToothVisual != null)
                    if (MyBracket.BracketPoints != null && MyBracket != null && AxisToothVisual != null)
                    {
                        // The wing direction is the difference of the two wing points after the
                        // bracket's final transform, so it follows the bracket's current
                        // placement. If the two points coincide, Normalize produces NaN and the
                        // text shows NaN.
                        var BracketAngle = MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.WingPoint1) -
                                           MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.WingPoint2);



                        BracketAngle.Normalize();

                        // Uses local -Z under the axis visual's current Transform, not the
                        // simulated pre-treatment transform that the cameras use.
                        var marginalvector = AxisToothVisual.Transform.Transform(new Vector3D(0, 0, -1));
                        marginalvector.Normalize();

                        Vector v1 = new Vector(BracketAngle.X, BracketAngle.Y);
                        Vector v2 = new Vector(marginalvector.X, marginalvector.Y);

                        // Calculate the angle.
                        double angleDiff = Vector.AngleBetween(v1, v2);
                        // F1 keeps one decimal, so 12.345 is shown as 12.3.
                        MainWindow.SelectedDetailsTb.Text = "Marginal Ridge: "+ angleDiff.ToString("F1") + " degrees";




                    }


        }



        #region Make Axis

        /// <summary>
        /// Creates the tooth axis only in axis mode and only when none exists yet, so repeated
        /// calls keep the existing axis instead of rebuilding it.
        /// </summary>
        private void SetAxis(Vector3D vector)
        {

            if (GalronexViewPort.ToothAxisMode)
            {
                if (AxisToothVisual == null)
                {
                    ShowToothAxis();
                }

            }

        }
        #endregion Make Axis

        /// <summary>
        /// Texturing is attempted only when the occlussogram overlay is on, the tooth is not
        /// selected, and the section is at or below 0 or at or above 100. For example, section 50
        /// uses base painting, while 0 or 100 tries the texture lookup.
        /// </summary>
        public sealed override void Paint()
        {
            // Off-screen teeth skip painting entirely, base.Paint included, so their material
            // stays as it was.
            if (!ShouldBeOnScreen)
            {
                return;

            }
        
                

                        if (GalronexViewPort.Occlussogram && !IsSelected && (MainViewModel.ModelStatus.Section <= 0 || MainViewModel.ModelStatus.Section >= 100))
                        {
                            // Looks for a stored texture-coordinate set recorded with this tooth's
                            // current pose and the current poses of the opposite-arch visuals it
                            // intersects. An empty result means no match and falls back to base
                            // painting.
                            var textures = GetExistingOcclussogram(GetIntersectingOpositArchVisual3Ds());
                            if (textures.Count > 0)
                            {
                                // The texture file is read from an Images folder next to the
                                // executing assembly through an absolute file URI, and a new
                                // BitmapImage is created every time this branch runs.
                                var myVisualBrush = new ImageBrush
                                {
                                    ImageSource =
                                        new BitmapImage(
                                            new Uri(
                                                Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                    "Images/OcclussionTexture.png"), UriKind.Absolute))

                                };
                                var myDiffuseMaterial = new DiffuseMaterial(myVisualBrush);

                                myVisualBrush.ViewportUnits = BrushMappingMode.Absolute;


                                // Replaces the mesh material outright with the textured material.
                                Content.ToGeometryModel3D().Material = myDiffuseMaterial;

                                // While hovered, a half-opacity material in the tooth's Color is
                                // layered over the texture, replacing the plain texture material
                                // set just above.
                                if (IsHover)
                                {
                                    MaterialGroup materialGroup = new MaterialGroup();
                                    materialGroup.Children.Add(myDiffuseMaterial);
                                    materialGroup.Children.Add(MaterialHelper.CreateMaterial(Color, 0.5));
                                    Content.ToGeometryModel3D().Material = materialGroup;
                                }
                            }
                            else
                            {
                                base.Paint();
                            }


                        }
                        else
                        {
                            base.Paint();
                        }
                    }

        /// <summary>
        /// Acts only for a selected tooth and hides nothing when the tooth is unselected.
        /// </summary>
        public void UpdateStatus()
        {
            if (IsSelected)
            {
                MainWindow.SelectedToothTb.Visibility = Visibility.Visible;
                MainWindow.SelectedToothTextTb.Visibility = Visibility.Visible;
                MainWindow.SelectedToothTb.Text = ToothId;

                if (CurrentAligner != null)
                {
                    MainWindow.SelectedToothSpeedTb.Visibility = Visibility.Visible;
                    // Speeds are shown with two decimals, so 1.5 appears as 1.50.
                    MainWindow.SelectedToothSpeedTb.Text = String.Format("Selected Tooth Speed: {0}",
                        CurrentAligner.Speed.ToString("0.00"));
                    MainWindow.SelectedToothTranslationSpeedTb.Text = String.Format("Translation Speed: {0}",
                        CurrentAligner.TranslationSpeed.ToString("0.00"));
                    MainWindow.SelectedToothRotationSpeedTb.Text =
                        String.Format("Rotation/Angulation/Torque Speed: {0}",
                            CurrentAligner.AngulationRotationSpeed.ToString("0.00"));

                    // The last aligner is keyed by the slider's highest tick cast to int; ticks 0
                    // to 24 give key 24. If no aligner has that key, the last-speed text is left
                    // unchanged. An empty Ticks collection makes Max throw.
                    if (Aligners.ContainsKey((int)MainWindow.SectionsSlider.Ticks.Max()))
                    {
                        MainWindow.SelectedToothLastAlignerSpeedTb.Visibility = Visibility.Visible;
                        MainWindow.SelectedToothLastAlignerSpeedTb.Text =
                            String.Format("Selected Tooth Last Speed: {0}",
                                Aligners[(int)MainWindow.SectionsSlider.Ticks.Max()].Speed.ToString("0.00"));
                    }
                }

                MainViewModel.UpdateAlignerStatus(true);
            }
        }


        /// <summary>
        /// First keeps only stored intersections recorded with this tooth's exact current transform
        /// matrix. It then returns the texture coordinates of the first one whose recorded
        /// opposite-visual poses all appear in the given set. Matrix comparison is exact, so any
        /// floating-point drift in a pose means no match.
        /// </summary>
        public PointCollection GetExistingOcclussogram(IEnumerable<GalronexVisual3D> intersections)
        {
            var listOfOcclussions = Intersections.Where(p => p.Transform3D.Value == Transform.Value);
            foreach (var item in listOfOcclussions)
            {
                bool containsItem = CompareIntersectionsGroup(item.OpositVisualTransformation, intersections);
                if (containsItem)
                {
                    return item.TextureCoordinates;
                }
            }
            // An empty collection signals no match, and Paint treats it that way.
            return new PointCollection();
        }

        /// <summary>
        /// True only if every recorded opposite visual appears in the current set with an identical
        /// matrix. Extra current visuals do not matter, and an empty recorded list returns true.
        /// Example: recorded {A at M1} against current {A at M1, B at M2} gives true, and against
        /// {A at M2} gives false.
        /// </summary>
        private static bool CompareIntersectionsGroup(IEnumerable<VisualTransformation> opositVisualTransformation, IEnumerable<GalronexVisual3D> intersections)
        {
            foreach (var visualTransformation in opositVisualTransformation)
            {
                // Object.Equals tolerates a null on either side.
                var equivalentVisual = intersections.FirstOrDefault(p => Object.Equals(p, visualTransformation.GalronexVisual3D) && p.Transform.Value == visualTransformation.Transform3D.Value);
                if (equivalentVisual == null)
                {
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Always rebuilds the axis: an existing one is fully removed first, so the tooth keeps
        /// only one axis visual.
        /// </summary>
        public void ShowToothAxis()
        {
            if (AxisToothVisual != null)
                RemoveToothAxis();
            MeshBuilder meshBuilder = new MeshBuilder(true, false);

            // The arrow runs along -Y for lower teeth and +Y for upper teeth.
            Vector3D axis = new Vector3D(0, -1, 0);
            // The axis is registered in the Models list of a clone of the arch, not in the tooth's
            // own ParentTheModel. RemoveToothAxis later finds it through the axis visual's
            // ParentTheModel.
            var arch = (TheModel)ParentTheModel.Clone();
            if (arch.Arch == TheModel.Arches.Upper)
            {
                axis = new Vector3D(0, 1, 0);
            }
            // A 20-unit arrow with diameter 0.3, head length 3 and 18 segments. The head sits at
            // the second point, so for an upper tooth it runs from 10 above the center down to 10
            // below.
            meshBuilder.AddArrow(this.Center + axis * 10, this.Center + axis * -10, 0.3, 3, 18);

            AxisToothVisual = new AxisToothGalronexVisual3D(Index,arch, GalronexViewPort,
                meshBuilder.ToModelVisual3D(Materials.ToothNormal).Content, this, Center);


            arch.Models.Childrens.Add(new global::Modeling.Model
                                          {
                                              Visual3D = AxisToothVisual
                                          });
            // The scene add is skipped if the viewport already shows the axis, so it is not added
            // twice.
            if (!GalronexViewPort.GalronexScreenVisuals().Contains(AxisToothVisual))
                MainViewModel.Model.Children.Add(AxisToothVisual);
            AxisToothVisual.Transform = AxisToothVisual.FinalTransform3D;
        }

        /// <summary>
        /// AxisToothVisual is used without a check, so callers must ensure it exists, as
        /// ShowToothAxis does. The visual is disposed only if it was found in its model's children,
        /// but the reference is cleared in every case.
        /// </summary>
        public void RemoveToothAxis()
        {
            HideToothAxis();
            HideToothAxisManipulator();
            if (AxisToothVisual.ParentTheModel.Models.Childrens.Any(p => object.Equals(p.Visual3D, AxisToothVisual)))
            {
                var item = AxisToothVisual.ParentTheModel.Models.Childrens.First(p => object.Equals(p.Visual3D, AxisToothVisual));
                AxisToothVisual.ParentTheModel.Models.Childrens.Remove(item);
                if (MainViewModel.Model.Children.Contains(AxisToothVisual))
                {
                    MainViewModel.Model.Children.Remove(AxisToothVisual);
                }

                AxisToothVisual.Dispose();
            }

            AxisToothVisual = null;
        }
        /// <summary>
        /// AxisVisualBox is shown again only when the manipulator was actually in the scene and got
        /// removed.
        /// </summary>
        public void HideToothAxisManipulator()
        {
            if (AxisToothVisual != null)
            {
                if (MainViewModel.Model.Children.Contains(AxisToothVisual.Manipulator))
                {
                    MainViewModel.Model.Children.Remove(AxisToothVisual.Manipulator);

                    if (AxisVisualBox != null)
                    {
                        AxisVisualBox.Show();
                    }
                }

            }
        }

        /// <summary>
        /// Removes the axis from the scene only. The visual and its model entry are kept, so the
        /// axis object survives until RemoveToothAxis runs.
        /// </summary>
        public void HideToothAxis()
        {
            HideToothAxisManipulator();

            if (AxisToothVisual != null)
            {
                if (MainViewModel.Model.Children.Contains(AxisToothVisual))
                {
                    MainViewModel.Model.Children.Remove(AxisToothVisual);

                }
            }


        }

        public override void galronexViewPort_AllDeselected(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The base handler runs first. ShowSymetry and UpdateManipulator run after it and
            // re-check the selection state it leaves behind.
            base.galronexViewPort_AllDeselected(sender, e);
            HideToothAxisManipulator();
            if (AxisVisualBox != null)
            {
                AxisVisualBox.Show();
            }
            ShowSymetry();
            UpdateManipulator();
        }

        public Point3D? IncisalPoint { get; set; }
        public AxisToothGalronexVisual3D AxisToothVisual { get; set; }

        public bool ShouldManipulatorBeOnScreen
        {
            get
            {
                // Seven conditions must all hold: axis display off, section above 0, aligner mode
                // on, tooth on screen, tooth selected, an aligner for the section, and that
                // aligner set up. Short-circuiting runs ContainsKey before the indexer, so a
                // missing key never throws.
                return !GalronexViewPort.ShowToothAxis && MainViewModel.ModelStatus.Section > 0 && MainWindow.Aligner && OnScreen && IsSelected &&
                       Aligners.ContainsKey(MainViewModel.ModelStatus.Section) &&
                       Aligners[MainViewModel.ModelStatus.Section].IsSetup;
            }
        }
        public void UpdateManipulator()
        {
            // While the approve panel is hidden, nothing happens at all, not even removal of an
            // existing manipulator.
            if (MainWindow.ApprovePanel.Visibility != Visibility.Visible)
                return;
            if (!ShouldManipulatorBeOnScreen)
            {
                RemoveManipulator();
                return;
            }

            if (Manipulator == null)
            {
                // The manipulator is created once and then re-sized on each call. The initial
                // sizes here are overwritten below whenever AxisVisualBox exists.
                Manipulator = new CombinedManipulator();
                Manipulator.Transform3DTransformed += Manipulator_Transform3DTransformed;
                Manipulator.Diameter = 12;
                Manipulator.InnerDiameter = 11;
                Manipulator.translateXManipulator.Length = 10;
                Manipulator.translateYManipulator.Length = 10;
                Manipulator.translateZManipulator.Length = 10;
                // The main manipulator only rotates. Movement along single axes goes through the
                // separate X, Y and Z handles.
                Manipulator.CanTranslateX = false;
                Manipulator.CanTranslateY = false;
                Manipulator.CanTranslateZ = false;
                Manipulator.translateXManipulator.Diameter = 0.5;
                Manipulator.translateYManipulator.Diameter = 0.5;
                Manipulator.translateZManipulator.Diameter = 0.5;
                HelixToolkit.Wpf.MaterialHelper.ChangeOpacity(Manipulator.translateXManipulator.Material, 0.1);
                HelixToolkit.Wpf.MaterialHelper.ChangeOpacity(Manipulator.translateYManipulator.Material, 0.1);
                HelixToolkit.Wpf.MaterialHelper.ChangeOpacity(Manipulator.translateZManipulator.Material, 0.1);
                HelixToolkit.Wpf.MaterialHelper.ChangeOpacity(Manipulator.rotateXManipulator.Material, 0.1);
                HelixToolkit.Wpf.MaterialHelper.ChangeOpacity(Manipulator.rotateYManipulator.Material, 0.1);
                HelixToolkit.Wpf.MaterialHelper.ChangeOpacity(Manipulator.rotateZManipulator.Material, 0.1);

                // Every part shares the same hover handler pair, whatever axis it controls.
                Manipulator.translateXManipulator.MouseEnter += TranslateYManipulator_MouseEnter;

                Manipulator.translateXManipulator.MouseLeave += TranslateYManipulator_MouseLeave;
                Manipulator.translateYManipulator.MouseEnter += TranslateYManipulator_MouseEnter;

                Manipulator.translateYManipulator.MouseLeave += TranslateYManipulator_MouseLeave;

                Manipulator.translateZManipulator.MouseEnter += TranslateYManipulator_MouseEnter;

                Manipulator.translateZManipulator.MouseLeave += TranslateYManipulator_MouseLeave;


                Manipulator.rotateXManipulator.MouseEnter += TranslateYManipulator_MouseEnter;

                Manipulator.rotateXManipulator.MouseLeave += TranslateYManipulator_MouseLeave;
                Manipulator.rotateYManipulator.MouseEnter += TranslateYManipulator_MouseEnter;

                Manipulator.rotateYManipulator.MouseLeave += TranslateYManipulator_MouseLeave;

                Manipulator.rotateZManipulator.MouseEnter += TranslateYManipulator_MouseEnter;

                Manipulator.rotateZManipulator.MouseLeave += TranslateYManipulator_MouseLeave;

                // Builds the handles at creation only when both the box and the axis exist. The
                // box branch below rebuilds them on every call anyway.
                if (AxisVisualBox != null && AxisToothVisual != null)
                {
                    BuildScaleXManipulator();

                    BuildScaleYManipulator();

                    BuildScaleZManipulator();
                }


            }
            if (!MainViewModel.Model.Children.Contains(Manipulator))
            {
                MainViewModel.Model.Children.Add(Manipulator);
            }

            if (AxisVisualBox != null)
            {
                // Sizes derive from the box's SizeY: SizeY 8 gives diameter 11, inner diameter 10
                // and arm length 9.
                Manipulator.Diameter = AxisVisualBox.Box.SizeY + 3;
                Manipulator.InnerDiameter = AxisVisualBox.Box.SizeY + 2;

                Manipulator.translateXManipulator.Length = (AxisVisualBox.Box.SizeY / 2) + 5;
                Manipulator.translateYManipulator.Length = (AxisVisualBox.Box.SizeY / 2) + 5;
                Manipulator.translateZManipulator.Length = (AxisVisualBox.Box.SizeY / 2) + 5;
                // Position and pivot sit at the axis visual's untransformed center. The target
                // gets a fresh MatrixTransform3D built from the box's final matrix, and
                // AxisToothVisual is expected to exist whenever the box does.
                Manipulator.Position = AxisToothVisual.NotTransformedCenter;

                Manipulator.Pivot = AxisToothVisual.NotTransformedCenter;
                Manipulator.TargetTransform = new MatrixTransform3D(AxisVisualBox.FinalTransform3D.Value);

                BuildScaleXManipulator();

                BuildScaleYManipulator();

                BuildScaleZManipulator();
            }




        }

        /// <summary>
        /// The handle ends at the axis center shifted +X by half the box's SizeY: center (0,0,0)
        /// with SizeY 8 gives (4,0,0). The target transform is replaced by a copy of the box's
        /// final matrix on every call.
        /// </summary>
        private void BuildScaleXManipulator()
        {
            if (ScaleXManipulator == null)
            {
                ScaleXManipulator = new CombinedManipulator
                                        {
                                            TargetTransform = Transform,

                                            CanTranslateX = true,
                                            CanTranslateY = false,
                                            CanTranslateZ = false,
                                            CanRotateX = false,
                                            CanRotateY = false,
                                            CanRotateZ = false
                                        };



                ScaleXManipulator.Transform3DTransformed += Manipulator_Transform3DTransformed;
                ScaleXManipulator.translateXManipulator.MouseEnter += TranslateYManipulator_MouseEnter;

                ScaleXManipulator.translateXManipulator.MouseLeave += TranslateYManipulator_MouseLeave;
            }

            ScaleXManipulator.translateXManipulator.Length = 5;
            ScaleXManipulator.translateXManipulator.Diameter = 0.5;
            ScaleXManipulator.Position = Content.Bounds.GetCenter();
            ScaleXManipulator.Pivot = Content.Bounds.GetCenter();


            ScaleXManipulator.Position = new Point3D(AxisToothVisual.NotTransformedCenter.X + (AxisVisualBox.Box.SizeY / 2),
                                                     AxisToothVisual.NotTransformedCenter.Y, AxisToothVisual.NotTransformedCenter.Z);

            ScaleXManipulator.Pivot = AxisToothVisual.NotTransformedCenter;
            ScaleXManipulator.TargetTransform = new MatrixTransform3D(AxisVisualBox.FinalTransform3D.Value);
            // Idle opacity is 0.3. Hovering raises it to 1, and leaving drops it to 0.15.
            HelixToolkit.Wpf.MaterialHelper.ChangeOpacity(ScaleXManipulator.translateXManipulator.Material, 0.3);
            if (!MainViewModel.Model.Children.Contains(ScaleXManipulator))
            {
                MainViewModel.Model.Children.Add(ScaleXManipulator);
            }
        }
        private void BuildScaleYManipulator()
        {
            if (ScaleYManipulator == null)
            {
                ScaleYManipulator = new CombinedManipulator
                {
                    TargetTransform = Transform,

                    CanTranslateX = false,
                    CanTranslateY = true,
                    CanTranslateZ = false,
                    CanRotateX = false,
                    CanRotateY = false,
                    CanRotateZ = false
                };



                ScaleYManipulator.Transform3DTransformed += Manipulator_Transform3DTransformed;
                ScaleYManipulator.translateYManipulator.MouseEnter += TranslateYManipulator_MouseEnter;

                ScaleYManipulator.translateYManipulator.MouseLeave += TranslateYManipulator_MouseLeave;
            }

            ScaleYManipulator.translateYManipulator.Length = 5;
            ScaleYManipulator.translateYManipulator.Diameter = 0.5;

            ScaleYManipulator.Position = Content.Bounds.GetCenter();
            ScaleYManipulator.Pivot = Content.Bounds.GetCenter();



            // The Y handle is offset 4 units in X by quadrant, +4 for the left quadrant and -4
            // otherwise. A right-quadrant tooth centered at (0,0,0) with SizeY 8 puts it at
            // (-4,4,0).
            int sign = -4;
            if (ToothQuadrant == Quadrant.Left) sign = 4;
            ScaleYManipulator.Position = new Point3D(AxisToothVisual.NotTransformedCenter.X + sign,
                                                     AxisToothVisual.NotTransformedCenter.Y + (AxisVisualBox.Box.SizeY / 2),
                                                     AxisToothVisual.NotTransformedCenter.Z);
            ScaleYManipulator.Pivot = AxisToothVisual.NotTransformedCenter;
            ScaleYManipulator.TargetTransform = new MatrixTransform3D(AxisVisualBox.FinalTransform3D.Value);
            HelixToolkit.Wpf.MaterialHelper.ChangeOpacity(ScaleYManipulator.translateYManipulator.Material, 0.3);
            if (!MainViewModel.Model.Children.Contains(ScaleYManipulator))
            {
                MainViewModel.Model.Children.Add(ScaleYManipulator);
            }
        }

        public CombinedManipulator ScaleYManipulator { get; set; }

        private void BuildScaleZManipulator()
        {
            if (ScaleZManipulator == null)
            {
                ScaleZManipulator = new CombinedManipulator
                {
                    TargetTransform = Transform,

                    CanTranslateX = false,
                    CanTranslateY = false,
                    CanTranslateZ = true,
                    CanRotateX = false,
                    CanRotateY = false,
                    CanRotateZ = false
                };



                ScaleZManipulator.Transform3DTransformed += Manipulator_Transform3DTransformed;
                ScaleZManipulator.translateZManipulator.MouseEnter += TranslateYManipulator_MouseEnter;

                ScaleZManipulator.translateZManipulator.MouseLeave += TranslateYManipulator_MouseLeave;
            }

            ScaleZManipulator.translateZManipulator.Length = 5;
            ScaleZManipulator.translateZManipulator.Diameter = 0.5;

            ScaleZManipulator.Position = Content.Bounds.GetCenter();
            ScaleZManipulator.Pivot = Content.Bounds.GetCenter();


            // Same X offset as the Y handle, with the shift along Z: a left-quadrant tooth at
            // (0,0,0) with SizeY 8 puts it at (4,0,4).
            int sign = -4;
            if (ToothQuadrant == Quadrant.Left) sign = 4;
            ScaleZManipulator.Position = new Point3D(AxisToothVisual.NotTransformedCenter.X + sign,
                                                     AxisToothVisual.NotTransformedCenter.Y, AxisToothVisual.NotTransformedCenter.Z + (AxisVisualBox.Box.SizeY / 2));

            ScaleZManipulator.Pivot = AxisToothVisual.NotTransformedCenter;
            ScaleZManipulator.TargetTransform = new MatrixTransform3D(AxisVisualBox.FinalTransform3D.Value);
            HelixToolkit.Wpf.MaterialHelper.ChangeOpacity(ScaleZManipulator.translateZManipulator.Material, 0.3);
            if (!MainViewModel.Model.Children.Contains(ScaleZManipulator))
            {
                MainViewModel.Model.Children.Add(ScaleZManipulator);
            }
        }
        public CombinedManipulator ScaleZManipulator { get; set; }
        public CombinedManipulator ScaleXManipulator { get; set; }


        /// <summary>
        /// The three handles leave the scene only together with a main manipulator that was in it.
        /// Their references are kept, so the next UpdateManipulator reuses them, while Manipulator
        /// itself is nulled and later rebuilt with a fresh event subscription.
        /// </summary>
        public void RemoveManipulator()
        {
            if (Manipulator != null)
            {
                if (MainViewModel.Model.Children.Contains(Manipulator))
                {
                    MainViewModel.Model.Children.Remove(Manipulator);
                    MainViewModel.Model.Children.Remove(ScaleXManipulator);
                    MainViewModel.Model.Children.Remove(ScaleYManipulator);
                    MainViewModel.Model.Children.Remove(ScaleZManipulator);
                }
                Manipulator = null;
            }

        }




        private void TranslateYManipulator_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Sender is cast to Manipulator, so this pair fits only manipulator parts. Leaving
            // sets opacity to 0.15, not back to the build-time 0.1 or 0.3.
            var manipulator = (Manipulator)sender;
            HelixToolkit.Wpf.MaterialHelper.ChangeOpacity(manipulator.Material, 0.15);
        }

        private void TranslateYManipulator_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var manipulator = (Manipulator)sender;
            // Entering makes the hovered part fully opaque.
            HelixToolkit.Wpf.MaterialHelper.ChangeOpacity(manipulator.Material, 1);
        }






    }
}
