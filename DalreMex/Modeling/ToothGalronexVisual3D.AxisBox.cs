/*
 * Handles a tooth's axis box and bracket placement: manipulator drags, quadrant logic, extraction
 * state, box and bracket-height overlays, and aligner speeds. A drag on the manipulator stores a
 * new transformation for the current aligner section, redraws the tooth and resyncs every
 * manipulator to the box. AddBox builds or refreshes the axis box from CalculateBox, which
 * measures the tooth's geometry in the frame returned by GetAxisTransform3D. AddBox can then place
 * the bracket relative to that box and draws the height overlays. Several steps switch
 * MainViewModel to another section and back, so the visible section is shared state during these
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using DalreMex.Aligners;
using DalreMex.Annotations;
using DalreMex.Extensions;
using DalreMex.Helpers;
using TorviLio;
using HelixToolkit.Wpf;

namespace DalreMex.Modeling
{
    /// <summary>
    /// GalronexVisual3D specialized for teeth.
    /// </summary>
    public partial class ToothGalronexVisual3D : GalronexVisual3D, IWireScrollable, ISuperImposable, ICloudSaveable
    {
        private void Manipulator_Transform3DTransformed(object sender, Transform3DTransformedEventArgs e)
        {
            // Only rotation deltas update the displayed angles; any other delta skips straight to
            // storing the new transformation.
            var rotateTransform = e.Delta as RotateTransform3D;
            if (rotateTransform != null)
            {
                var rotation = (AxisAngleRotation3D)rotateTransform.Rotation;
                // Exact vector equality is used, so only drags about the pure +Y, +X or +Z axis
                // add to Rotate, CrownTip or TorqueUp. A rotation about any other axis, including
                // a reversed one, changes none of the three readouts.
                if (rotation.Axis == new Vector3D(0, 1, 0))
                {
                    Rotate += rotation.Angle;
                    MainWindow.SelectedToothRotationTb.Text = string.Format("Rotation: {0}°", Rotate.ToString("0.00"));
                }
                if (rotation.Axis == new Vector3D(1, 0, 0))
                {
                    CrownTip += rotation.Angle;
                    MainWindow.SelectedToothAngulationTb.Text = string.Format("Angulation: {0}°", CrownTip.ToString("0.00"));
                }
                if (rotation.Axis == new Vector3D(0, 0, 1))
                {
                    TorqueUp += rotation.Angle;
                    MainWindow.SelectedToothTorqqueTb.Text = string.Format("Torque: {0}°", TorqueUp.ToString("0.00"));
                }
            }

            var manipulator = (CombinedManipulator)sender;
            // The inverse of the box's original axis placement is combined with the manipulator's
            // target transform, so the stored transformation does not include the box's starting
            // frame.
            var transformation = Transform3DHelper.CombineTransform((Transform3D)AxisVisualBox.OriginalTransform3D.Inverse, manipulator.TargetTransform);
            Aligners[MainViewModel.ModelStatus.Section].Transformation = transformation;
            Show();
            MainWindow.SplitBn_Click(null, null);
            ShowSymetry();
            if (Manipulator != null)
                Manipulator.TargetTransform = new MatrixTransform3D(AxisVisualBox.FinalTransform3D.Value);
            ScaleXManipulator.TargetTransform = new MatrixTransform3D(AxisVisualBox.FinalTransform3D.Value);
            ScaleYManipulator.TargetTransform = new MatrixTransform3D(AxisVisualBox.FinalTransform3D.Value);
            ScaleZManipulator.TargetTransform = new MatrixTransform3D(AxisVisualBox.FinalTransform3D.Value);
            AxisToothVisual.Show();

            // Any root visual tied to this tooth in AllVisuals2 has its transform recomputed so
            // that it follows the move. If there is none, nothing happens.
            var rootVisual = MainViewModel.AllVisuals2.OfType<CbctRootVsiVisual>().FirstOrDefault(p => Equals(p.MyTooth, this));
            if (rootVisual != null)
                rootVisual.UpdateTransform();
        }

        /// <summary>
        /// The manipulator used to manipulate the tooth.
        /// </summary>
        [XmlIgnore]
        public CombinedManipulator Manipulator { get; set; }

        /// <summary>
        /// The actual Z axis of the tooth.
        /// </summary>
        [XmlIgnore]
        public Vector3D ToothAxis { get; set; }

        public void PostToPre()
        {
        }

        public override void ReviseSetupControl_ResetTransformations(object sender, EventArgs e)
        {
            // The reset is shared by all teeth, so only the selected tooth responds to it.
            if (IsSelected)
                ToothResetTransformation();
        }

        public void ToothResetTransformation()
        {
            ResetTransformations();
            // After resetting, the previous transform is stored as a frozen matrix in
            // RevisedTransformationList before the visuals are pointed back at their final
            // transforms.
            RevisedTransformationList.Add(new Transform3DGroup
            {
                Children = new Transform3DCollection { new MatrixTransform3D(PrevoiusTransform.Value) }
            });
            if (AxisToothVisual != null)
                AxisToothVisual.Transform = AxisToothVisual.FinalTransform3D;
            Transform = FinalTransform3D;
            // Clearing both bracket offsets makes the AddBox call below refill them by centering
            // the bracket on the box, because it is called with centerBracket true.
            SpecifiedBracketHeight = null;
            SpecifiedBracketMesialDistal = null;
            AddBox(false, true, false, false, false);
            if (MyBracket != null)
                MyBracket.AlignToWire(false, false, false, true);
        }

        private void ApplyTransform(Transform3D transform3D)
        {
            // The existing content transform comes first and the new one second, so each call
            // nests one more group around the previous result.
            var transformGroup = new Transform3DGroup();
            transformGroup.Children.Add(Content.Transform);
            transformGroup.Children.Add(transform3D);
            Content.Transform = transformGroup;
        }

        public void AddTransformationToPostTreatment(Transform3D transform)
        {
            // Both transforms are cloned, so the stored post-treatment transform shares no
            // instance with the caller's transform or with its own previous value.
            PostTreatmentTransform = Transform3DHelper.CombineTransform(PostTreatmentTransform.Clone(), transform.Clone());
        }

        public void Scroll(int delta, bool isShiftDown, bool bracketOnly = false)
        {
            // Scrolling only affects the bracket, and a tooth without a bracket ignores it.
            if (MyBracket != null)
                MyBracket.Scroll(delta, isShiftDown, bracketOnly);
        }

        /// <summary>
        /// The forced quadrant of the bracket. used when tooth is IVsBridgePart and quadrant Differentiator is not reliable (Default: null).
        /// </summary>
        [XmlIgnore]
        public Quadrant? ForcedBracketQuadrant { get; private set; }

        /// <summary>
        /// Returns the quadrant of the bracket of tooth.
        /// </summary>
        public Quadrant BracketQuadrant
        {
            get
            {
                // Reads MyBracket.BracketPointsFromApi, so a bracket with API points must exist.
                // The invert flag for the tooth's side swaps the bracket to the opposite quadrant.
                if (ToothQuadrant == Quadrant.Left)
                    return MyBracket.BracketPointsFromApi.InvertOnLeftQuadrant ? Quadrant.Right : Quadrant.Left;
                if (ToothQuadrant == Quadrant.Right)
                    return MyBracket.BracketPointsFromApi.InvertOnRightQuadrant ? Quadrant.Left : Quadrant.Right;
                return ForcedBracketQuadrant ?? ToothQuadrant;
            }
        }

        /// <summary>
        /// Returns the quadrant of the tooth.
        /// </summary>
        public Quadrant ToothQuadrant
        {
            get
            {
                // Only the second character of ToothId is checked. For example, "UL3" gives Left
                // and "UR3" gives Right, and a null or empty id also gives Right.
                return ToothId != null && ToothId != "" && ToothId[1] == 'L' ? Quadrant.Left : Quadrant.Right;
            }
        }

        /// <summary>
        /// Tooth points on gumline, provided from CloudGalronex 
        /// </summary>
        public List<int> GumPoints { get; set; }

        /// <summary>
        /// Dictionary of previous positions, 
        /// </summary>
        public IDictionary<string, Setup> PreviousSetups { get; set; }

        /// <summary>
        /// If true tooth is extracted.
        /// </summary>
        public bool Extracted { get; set; }

        /// <summary>
        /// Set opacity indicated of future extraction.
        /// </summary>
        public void Extract()
        {
            // This toggles the flag rather than setting it, so a second call reverses the first.
            // Opacity reads the flag on the next update.
            Extracted = !Extracted;
            MainViewModel.Update();
        }

        /// <summary>
        /// Set opacity indicated of future extraction.
        /// </summary>
        public void UnExtract()
        {
            Extracted = false;
            Show();
            if (MyBracket != null)
                MyBracket.Show();
        }

        public override double Opacity
        {
            // An extracted tooth is drawn at half opacity only in section 0. In every other
            // section the base opacity applies.
            get { return (Extracted && MainViewModel.ModelStatus.Section == 0 ? 0.5 : base.Opacity); }
        }

        /// <summary>
        /// Identift if bracket is inverted. If inverted set invert field.
        /// </summary>
        public void IdentifyIfBracketIsInverted()
        {
            // Only sets ForcedBracketQuadrant and never clears it, so a value forced by an earlier
            // call persists if the flags later turn false.
            if (MyBracket == null || MyBracket.BracketPointsFromApi == null) return;
            if (ToothQuadrant == Quadrant.Right &&
                MyBracket.BracketPointsFromApi.InvertOnRightQuadrant)
                ForcedBracketQuadrant = Quadrant.Left;
            if (ToothQuadrant == Quadrant.Left &&
                MyBracket.BracketPointsFromApi.InvertOnLeftQuadrant)
                ForcedBracketQuadrant = Quadrant.Right;
        }

        /// <summary>
        /// Method used for get the transforms of Axis System of ToothVisual.
        /// </summary>
        /// <returns>The Transform.</returns>
        public Transform3D GetAxisTransform3D(int? section = null)
        {
            // Returns null without an axis visual. Otherwise it gives the axis manipulator's
            // transform relative to the tooth, using the final transform when no section is given
            // and the simulated pre-treatment transform of that section when one is given.
            return (AxisToothVisual != null
                ? section == null
                    ? Transform3DHelper.CombineTransform(((ModelVisual3D)AxisToothVisual.Manipulator).Transform.Clone(), (Transform3D)FinalTransform3D.Inverse)
                    : Transform3DHelper.CombineTransform(((ModelVisual3D)AxisToothVisual.Manipulator).Transform.Clone(), (Transform3D)SimulatedPreTreatmenTransform3D(section.Value).Inverse)
                    : null);
        }

        /// <summary>
        /// Calculates box representing tooth.
        /// </summary>
        /// <returns>The box</returns>
        private Rect3D CalculateBox()
        {
            // Once an axis box exists its stored box is reused, so the geometry is measured only
            // the first time.
            if (AxisVisualBox != null) return AxisVisualBox.Box;

            var axisTransform3D = GetAxisTransform3D();

            // Mapping the positions through the inverse axis transform expresses the tooth in its
            // own axis frame, so the bounds are aligned to the tooth axis and not to world axes.
            GeometryModel3D geoRelativeToAxisSystem = Geometry.Positions.ToList().TransformGeometry((Transform3D)axisTransform3D.Inverse);

            Rect3D x = geoRelativeToAxisSystem.Bounds;

            // Without edge points the raw geometry bounds are the box.
            if (EdgePoints == null) return x;

            var edgeRelativeToAxisSystem = EdgePoints.TransformGeometry((Transform3D)axisTransform3D.Inverse);

            // Upper arch: the top is moved to the top of the edge points. Example: box Y 0 with
            // SizeY 10, edges at Y 6 with SizeY 2, gives SizeY 6+2=8, so the box spans 0..8.
            if (ParentTheModel.Arch == TheModel.Arches.Upper)
            {
                x.SizeY = (Math.Abs(edgeRelativeToAxisSystem.Bounds.Y - x.Y) + edgeRelativeToAxisSystem.Bounds.SizeY);
            }
            else
            {
                // Lower arch: the bottom is raised to the lowest edge point. Example: box Y 0 with
                // SizeY 10, edge Y 3, gives y 3, Y 3 and SizeY 7, so the box spans 3..10.
                var y = Math.Abs(edgeRelativeToAxisSystem.Bounds.Y - x.Y);
                x.Y = edgeRelativeToAxisSystem.Bounds.Y;
                x.SizeY -= y;
            }
            return x;
        }

        /// <summary>
        /// Calculate box and add it.
        /// </summary>
        /// <param name="transformed">True if teeth has been transformed since last Box creating</param>
        public void AddBox(bool fixRotationAndAngulation = false, bool centerBracket = false, bool adjustBracket = false, bool indicatedPosition = false, bool transformed = false)
        {
            // Without an axis visual there is no frame to build the box in, and GetAxisTransform3D
            // would return null.
            if (AxisToothVisual == null) return;

            var axisTransform3D = GetAxisTransform3D();

            var meshBuilder = new MeshBuilder();

            Rect3D x = CalculateBox();

            // Speeds are recomputed only when the caller reports a transform since the last box.
            if (transformed)
                CalculateSpeed();

            UpdateStatus();
            // Draws the box as a wireframe with edges 0.2 thick.
            meshBuilder.AddBoundingBox(x, 0.2);
            var mv3 = meshBuilder.ToModelVisual3D(Materials.Red);

            // An existing box visual is updated in place. Otherwise a new ToothBox model is built
            // and registered once with MainViewModel.
            if (AxisVisualBox != null)
            {
                AxisVisualBox.BoxVisual = mv3;
                AxisVisualBox.Box = x;
                AxisVisualBox.Content = mv3.Content;
                // Clone gives the box its own copy of the axis transform, so later changes to the
                // axis manipulator do not move the box.
                AxisVisualBox.OriginalTransform3D = axisTransform3D.Clone();
                AxisVisualBox.Transform = AxisVisualBox.FinalTransform3D;
                AxisVisualBox.Show();
                AxisVisualBox.UpdateBox();
            }
            else
            {
                var toothBoxModelBuilder = new TheModelBuilder("ToothBox", ParentTheModel.Arch, TheModel.ModelTypes.ToothBox);

                AxisVisualBox = new ToothBoxGalronexVisual(0, 
                    toothBoxModelBuilder.TheModel, GalronexViewPort, mv3.Content, this, x, mv3)
                {
                    OriginalTransform3D = axisTransform3D.Clone()
                };

                MainViewModel.AddGalronexVisual(toothBoxModelBuilder.AddVisualGetFinalTheModel(AxisVisualBox));
            }

            meshBuilder = new MeshBuilder();

            var section = MainViewModel.ModelStatus.Section;


            if (MyBracket != null && (adjustBracket | centerBracket))
            {
                // Bracket placement works in section 0, and the original section is restored once
                // it is done.
                if (section != 0) MainViewModel.MoveTo(0);

                // Midpoint of the occlusal edge in world space. The next point is the midpoint of
                // the gingival edge.
                var indicatedPoint =
                    AxisVisualBox.FinalTransform3D.Transform(AxisVisualBox.ToothBox.DistalOcclussal)
                        .GetMidPoint3D(AxisVisualBox.FinalTransform3D.Transform(AxisVisualBox.ToothBox.MesialOcclussal));

                var indicatedCenterPoint =
                    AxisVisualBox.FinalTransform3D.Transform(AxisVisualBox.ToothBox.DistalGingival)
                        .GetMidPoint3D(AxisVisualBox.FinalTransform3D.Transform(AxisVisualBox.ToothBox.MesialGingival));

                // Midpoint of the two edge midpoints, which is the centre of the box face.
                var updatedSpecifiedCenterPoint = indicatedPoint.GetMidPoint3D(indicatedCenterPoint);

                // Half the occlusal-gingival height. Example: occlusal midpoint at Y 0 and
                // gingival midpoint at Y 9 give a centre at 4.5 and a height of 4.5.
                var indicatedHeightByTip = indicatedPoint.DistanceTo(updatedSpecifiedCenterPoint);

                // Half the mesial-distal width. Example: an occlusal edge 8 long gives 4.0.
                var indicatedMesialDistalByTip =
                    indicatedPoint.DistanceTo(AxisVisualBox.FinalTransform3D.Transform(AxisVisualBox.ToothBox.DistalOcclussal));

                // Centering always overwrites the height with the rounded face-centre value.
                // Otherwise a height is only filled in, from the bracket's current position, when
                // none exists.
                if (!SpecifiedBracketHeight.HasValue || centerBracket)
                {
                    SpecifiedBracketHeight = (centerBracket ? Math.Round(indicatedHeightByTip, 1) : GetBracketHeight());
                }

                if (!SpecifiedBracketMesialDistal.HasValue || centerBracket)
                {
                    SpecifiedBracketMesialDistal =
                        (centerBracket
                            ? Math.Round(indicatedMesialDistalByTip, 1)
                            : GetBracketMesialDistal());
                }

                // The target is rebuilt in box coordinates as CenterOcclussal shifted by the
                // height along Y, then mapped to world space.
                if (SpecifiedBracketHeight.HasValue)
                {
                    updatedSpecifiedCenterPoint =
                        AxisVisualBox.FinalTransform3D.Transform(
                            new Point3D(AxisVisualBox.ToothBox.CenterOcclussal.X,
                                AxisVisualBox.ToothBox.CenterOcclussal.Y + SpecifiedBracketHeight.Value, AxisVisualBox.ToothBox.CenterOcclussal.Z));
                }

                // When a mesial-distal offset exists, this replaces the height-only target: Z is
                // measured from DistalOcclussal, and Y keeps the same height shift.
                if (SpecifiedBracketMesialDistal.HasValue)
                {
                    updatedSpecifiedCenterPoint =
                        AxisVisualBox.FinalTransform3D.Transform(
                            new Point3D(AxisVisualBox.ToothBox.CenterOcclussal.X,
                                AxisVisualBox.ToothBox.CenterOcclussal.Y + SpecifiedBracketHeight.Value, AxisVisualBox.ToothBox.DistalOcclussal.Z + SpecifiedBracketMesialDistal.Value));
                }

                // Alignment and centering run twice, so the second pass starts from the bracket
                // pose the first pass produced.
                if (fixRotationAndAngulation || centerBracket)
                {
                    RotateBracketAngulation();
                    RotateBracketRotation();
                }
                CenterBracket(updatedSpecifiedCenterPoint);

                if (fixRotationAndAngulation || centerBracket)
                {
                    RotateBracketAngulation();
                    RotateBracketRotation();
                }
                CenterBracket(updatedSpecifiedCenterPoint);

                if (section != 0) MainViewModel.MoveTo(section);

            }

            // Unless rotation is being fixed or an indicated position is kept, both offsets are
            // re-read from where the bracket actually ended up. This overwrites the values set
            // above.
            if (!fixRotationAndAngulation && !indicatedPosition)
            {
                SpecifiedBracketHeight = GetBracketHeight();
                SpecifiedBracketMesialDistal = GetBracketMesialDistal();
            }

            // Arrows and both measurement overlays are only drawn when a bracket exists.
            if (MyBracket != null)
            {
                DrawAxisBoxArrows();
                DrawBracketHeightBox();
                DrawBracketMesialDistalBox();
            }

            AxisVisualBox.OnBoxUpdated();
        }

        /// <summary>
        /// Calculates how much far actual aligner is from last aligner.
        /// </summary>
        public void CalculateSpeed()
        {
            // Speeds are only tracked when MainWindow.Aligner is set.
            if (!MainWindow.Aligner) return;

            if (MainWindow.ReviseSetupControl.OverrideAfterAlignersCb.IsChecked == false)
            {
                // Each aligner from the current section onward has its speed computed with the
                // view moved to that section. The starting section is then restored.
                var currentAligner = MainWindow.MainViewModel.ModelStatus.Section;
                foreach (int alignerKey in Aligners.Keys.Where(p => p >= MainWindow.MainViewModel.ModelStatus.Section))
                {
                    if (MainWindow.MainViewModel.ModelStatus.Section != alignerKey)
                        MainViewModel.MoveTo(alignerKey);
                    Aligners[alignerKey].Speed = MovementsCalculator.CalculateSpeed();
                }
                if (MainWindow.MainViewModel.ModelStatus.Section != currentAligner)
                    MainViewModel.MoveTo(currentAligner);
            }
            else
            {
                // Override mode: the current aligner keeps its own speed, and every later aligner
                // copies its transformation.
                CurrentAligner.Speed = MovementsCalculator.CalculateSpeed();

                var lastAligner = (int)MainWindow.SectionsSlider.Ticks.Max();

                // Aligners strictly between the current and last tick get speed 0 and a copy of
                // the current transformation. Example: current 3 and last 8 change 4..7, and 8 is
                // recomputed below.
                foreach (int alignerKey in Aligners.Keys.Where(p => p > MainWindow.MainViewModel.ModelStatus.Section && p < lastAligner))
                {
                    Aligners[alignerKey].Speed = 0;
                    Aligners[alignerKey].Transformation = CurrentAligner.Transformation.Clone();
                }

                var currentAligner = MainWindow.MainViewModel.ModelStatus.Section;
                if (MainWindow.MainViewModel.ModelStatus.Section != lastAligner)
                    MainViewModel.MoveTo(lastAligner);
                // Aligners must contain a key for the highest slider tick, or this lookup throws.
                Aligners[lastAligner].Speed = MovementsCalculator.CalculateSpeed();
                if (MainWindow.MainViewModel.ModelStatus.Section != currentAligner)
                    MainViewModel.MoveTo(currentAligner);
            }

            // Repaints once after all speeds are updated.
            Paint();

        }

        /// <summary>
        /// Add Record under tooth brackets to indicate bracket height.
        /// </summary>
        public void DrawBracketHeightBox()
        {
            if (AxisVisualBox != null)
            {
                var meshBuilder = new MeshBuilder();

                var bracketHeight = GetBracketHeight();

                // Nothing is drawn when the bracket height cannot be determined.
                if (bracketHeight == null) return;

                // The marker is a slab 0.05 thick spanning height+0.025 to height+0.075 above the
                // distal occlusal corner. Its X size and Z size are the box depth and the occlusal
                // length, which are distances and so never negative.
                Rect3D x = new Rect3D(AxisVisualBox.ToothBox.DistalOcclussal.X, AxisVisualBox.ToothBox.DistalOcclussal.Y + bracketHeight.Value + 0.025, AxisVisualBox.ToothBox.DistalOcclussal.Z, AxisVisualBox.ToothBox.DistalOcclussal.DistanceTo(AxisVisualBox.ToothBox.BackDistalOcclussal), 0.05, AxisVisualBox.ToothBox.DistalOcclussal.DistanceTo(AxisVisualBox.ToothBox.MesialOcclussal));

                // Left teeth start the slab from the back distal corner, so that it still grows in
                // +X and +Z over the same area.
                if (ToothQuadrant == Quadrant.Left)
                    x = new Rect3D(AxisVisualBox.ToothBox.BackDistalOcclussal.X, AxisVisualBox.ToothBox.BackDistalOcclussal.Y + bracketHeight.Value + 0.025, AxisVisualBox.ToothBox.BackDistalOcclussal.Z, AxisVisualBox.ToothBox.BackDistalOcclussal.DistanceTo(AxisVisualBox.ToothBox.DistalOcclussal), 0.05, AxisVisualBox.ToothBox.BackDistalOcclussal.DistanceTo(AxisVisualBox.ToothBox.BackMesialOcclussal));

                meshBuilder.AddBox(x);

                var materialGroup = new MaterialGroup();
                materialGroup.Children.Add(new DiffuseMaterial(new SolidColorBrush(Colors.Red)));
                // The marker is drawn semi-transparent at 0.6 opacity.
                MaterialHelper.ChangeOpacity(materialGroup, 0.6);

                AxisVisualBox.Children.Add(meshBuilder.ToModelVisual3D(materialGroup));

                // Remaining span from the bracket to the gingival edge. Example: a mesial length
                // of 9 and height 4.4 give 4.6.
                double distanceMesialGingivalFromOcclussal = AxisVisualBox.ToothBox.MesialOcclussal.DistanceTo(AxisVisualBox.ToothBox.MesialGingival) - bracketHeight.Value;

                // The label sits 1.4 left of the mesial occlusal corner, halfway up the bracket
                // height. The background switches colour when height and remaining span differ by
                // at most 0.1: 4.4 against 4.6 gives 0.2, which takes the second colour.
                var visual3D = new BillboardTextVisual3D
                {
                    Material = Materials.White,
                    FontFamily = new FontFamily("Comic Sans MS"),
                    Text = (bracketHeight.Value.ToString("F1") + " mm"),
                    Foreground = new SolidColorBrush(Colors.Black),
                    Background = new SolidColorBrush(Math.Abs(bracketHeight.Value - distanceMesialGingivalFromOcclussal) <= 0.1 ? Color.FromArgb(180, 239, 228, 176) : Color.FromArgb(180, 179, 249, 166)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(255, 49, 54, 46)),
                    DepthOffset = 0.001,
                    Position = new Point3D(AxisVisualBox.ToothBox.MesialOcclussal.X - 1.4, AxisVisualBox.ToothBox.MesialOcclussal.Y + bracketHeight.Value / 2, AxisVisualBox.ToothBox.MesialOcclussal.Z)
                };

                visual3D.SetName("bracketHeightText");

                AxisVisualBox.Children.Add(visual3D);

                // The second label shows the remaining span and is placed at the midpoint between
                // the bracket and the gingival edge. It uses the same colour test as the first
                // label.
                var visual3D2 = new BillboardTextVisual3D
                {
                    Material = Materials.White,
                    FontFamily = new FontFamily("Comic Sans MS"),
                    Text = (distanceMesialGingivalFromOcclussal.ToString("F1") + " mm"),
                    Foreground = new SolidColorBrush(Colors.Black),
                    Background = new SolidColorBrush(Math.Abs(bracketHeight.Value - distanceMesialGingivalFromOcclussal) <= 0.1 ? Color.FromArgb(180, 239, 228, 176) : Color.FromArgb(180, 179, 249, 166)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(255, 49, 54, 46)),
                    DepthOffset = 0.001,
                    Position = new Point3D(AxisVisualBox.ToothBox.MesialOcclussal.X - 1.4, AxisVisualBox.ToothBox.MesialOcclussal.Y + (bracketHeight.Value + (distanceMesialGingivalFromOcclussal / 2)), AxisVisualBox.ToothBox.MesialOcclussal.Z)
                };

                visual3D2.SetName("bracketHeightText2");

                AxisVisualBox.Children.Add(visual3D2);


            }

        }
    }
}
