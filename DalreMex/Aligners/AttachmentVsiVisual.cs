/*
 * Displays an attachment mesh on a tooth in the 3D viewport and keeps it placed relative to that
 * tooth. Its placement is stored in PreTreatmentTransform3D, a transform relative to the tooth,
 * and the displayed Transform is normally rebuilt by GetFinalTransform, which combines it with the
 * tooth's FinalTransform3D. Several edits compute a new Transform, strip the tooth transform back
 * off into PreTreatmentTransform3D, then call UpdateTransform. A rotate manipulator and three
 * single-axis scale manipulators are built in the constructor and shown or hidden together by
 * selection state. Bracket marker points fetched from a web API drive automatic angulation and
 * rotation alignment, and ApplySurface seats the attachment on the tooth in simulated post mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using DalreMex.Extensions;
using DalreMex.Helpers;
using DalreMex.Modeling;
using DalreMex.Modifications;
using HelixToolkit.Wpf;
using Color = System.Windows.Media.Color;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace DalreMex.Aligners
{
    public sealed class AttachmentVsiVisual : VsiVisual, ISelectable, IClickable, IListable, IHaveTooth, IMirrorable, ITransformable, IPaintable, IShowable, ISurface
    {
        #region Props

        public bool IsSelected { get; set; }

        /// <summary>
        /// The arch is taken from the owning tooth's model, so an attachment always reports the
        /// same arch as its tooth.
        /// </summary>
        public override TheModel.Arches Arch => MyTooth.ParentTheModel.Arch;

        public ToothGalronexVisual3D MyTooth { get; set; }
        public CombinedManipulator RotateManipulator { get; set; }
        /// <summary>
        /// Manipulators are only wanted when this attachment is selected and the approve panel in
        /// the main window is visible; both Show and the selection handler consult this before
        /// adding them.
        /// </summary>
        private bool ManipulatorShouldBeOnScreen => IsSelected && GalronexViewPort.MainWindow.ApprovePanel.Visibility == Visibility.Visible;

        #endregion

        #region EventHandlers
        /// <summary>
        /// Hides this attachment while the single-object view is active, unless it or its tooth is
        /// the current selection, in which case it stays visible so the selected item is not
        /// hidden.
        /// </summary>
        public void SingleObject_Checked(object sender, RoutedEventArgs e)
        {
            if (MyTooth.IsSelected || IsSelected) return;
            IsHidden = true;
            Show();
        }

        /// <summary>
        /// Clears the hidden flag unconditionally and lets Show decide from the tooth's own state
        /// whether the attachment goes back on screen.
        /// </summary>
        public void SingleObject_Unchecked(object sender, RoutedEventArgs e)
        {
            IsHidden = false;
            Show();

        }
        /// <summary>
        /// Removes all four manipulators from the parent visual, using the rotate manipulator's
        /// presence as the test for the whole set; this relies on the four always being added and
        /// removed together.
        /// </summary>
        public void RemoveManipulatorFromScreen()
        {
            if (RotateManipulator == null)
            {
                return;
            }

            if (ParentVisual.Children.Contains(RotateManipulator))
            {
                ParentVisual.Children.Remove(RotateManipulator);
                ParentVisual.Children.Remove(ScaleXManipulator);
                ParentVisual.Children.Remove(ScaleYManipulator);
                ParentVisual.Children.Remove(ScaleZManipulator);
            }
        }

        public bool SimulatePostMode = false;
        /// <summary>
        /// Runs for every selection change in the viewport. When this attachment is chosen it goes
        /// on screen, gets its manipulators if the approve panel is open, shows its options and the
        /// tooth's three views, and resyncs the scale handles to the current final transform.
        /// Otherwise its manipulators are removed, and the delete option is only hidden when the
        /// new selection is not another attachment, so moving between attachments keeps it
        /// available. Paint runs in both cases to refresh the colour.
        /// </summary>
        public void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e)
        {
            if (Equals(e.SelectedVisual, this))
            {
                AddVisualToScreen();
                if (ManipulatorShouldBeOnScreen)
                {
                    AddManipulatorToScreen();
                }
                ShowOptions();
                MyTooth.Show3Views();

                UpdateScaleManipulatos();
            }
            else
            {
                RemoveManipulatorFromScreen();
                if (!(e.SelectedVisual is AttachmentVsiVisual))
                {
                    HideOptions();
                }

               
            }

             Paint();

        }

        /// <summary>
        /// Each scale handle gets its own MatrixTransform3D built from the current final transform,
        /// so after any move or rotation the handles follow the attachment; call this after
        /// PreTreatmentTransform3D or the tooth transform changes.
        /// </summary>
        public void UpdateScaleManipulatos()
        {
            ScaleXManipulator.TargetTransform = new MatrixTransform3D(GetFinalTransform().Value);
            ScaleYManipulator.TargetTransform = new MatrixTransform3D(GetFinalTransform().Value);
            ScaleZManipulator.TargetTransform = new MatrixTransform3D(GetFinalTransform().Value);
        }
        /// <summary>
        /// Clears selection, hides the delete option and collapses the whole revise setup control,
        /// then Show re-evaluates visibility and drops the manipulators since IsSelected is now
        /// false.
        /// </summary>
        public void GalronexViewPort_AllDeselected(object sender, MouseEventArgs e)
        {

            IsSelected = false;
            HideOptions();
            GalronexViewPort.MainWindow.ReviseSetupControl.Visibility = Visibility.Collapsed;
            Show();
        }

        public void HideOptions()
        {
            GalronexViewPort.MainWindow.ReviseSetupControl.DeleteAttachmentBn.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Adds all four manipulators only when the rotate manipulator is absent, so repeated calls
        /// do not insert duplicates.
        /// </summary>
        public void AddManipulatorToScreen()
        {
            if (RotateManipulator == null)
            {
                return;
            }

            if (!ParentVisual.Children.Contains(RotateManipulator))
            {
                ParentVisual.Children.Add(RotateManipulator);
                ParentVisual.Children.Add(ScaleXManipulator);
                ParentVisual.Children.Add(ScaleYManipulator);
                ParentVisual.Children.Add(ScaleZManipulator);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// File and MyTooth are assigned before BuildManipulator because the scale builders call
        /// GetFinalTransform, which reads MyTooth.FinalTransform3D. Penetration starts at 0.2 and
        /// is later passed to MyTooth.MoveToBracket by ApplySurface.
        /// </summary>
        public AttachmentVsiVisual(string file, ToothGalronexVisual3D myTooth, GalronexViewPort galronexViewPort, ModelVisual3D parentVisual3D, Model3D content) : base(galronexViewPort, parentVisual3D, content)
        {
            File = file;
            MyTooth = myTooth;
            BuildManipulator();
            StartStage = galronexViewPort.MainWindow.DefaultStartStage;
            Penetration = 0.2;
        } 
        #endregion



        #region Context Menu

        public GalronexContextMenu GalronexContextMenu { get; set; }

        #endregion

        #region Rotate manipulator
        /// <summary>
        /// Builds the rotate handle first, then the X, Y and Z scale handles; each builder also
        /// adds its manipulator to the parent visual, so a new attachment starts with all four in
        /// its children.
        /// </summary>
        public void BuildManipulator()
        {
            BuildRotateManipulator();
            BuildScaleXManipulator();
            BuildScaleYManipulator();
            BuildScaleZManipulator();
        }

        /// <summary>
        /// The Z scale handle may only translate along Z. Position is first set to the bounds
        /// centre and then moved 3.5 units up the Z axis so the handle sits off the mesh, while the
        /// pivot stays at the centre. The handle is drawn at 0.3 opacity and shares the hover
        /// handlers that raise it to full opacity.
        /// </summary>
        private void BuildScaleZManipulator()
        {
            ScaleZManipulator = new CombinedManipulator
            {
                TargetTransform = Transform,
                CanTranslateX = false,
                CanTranslateY = false,
                CanTranslateZ = true,
                CanRotateX = false,
                CanRotateY = false,
                CanRotateZ = false,
            };
            ScaleZManipulator.Transform3DTransformed += ScaleZManipulator_Transform3DTransformed;
            ScaleZManipulator.translateZManipulator.Length = 2; 
            ScaleZManipulator.Position = Content.Bounds.GetCenter();
            ScaleZManipulator.Pivot = Content.Bounds.GetCenter();
            ScaleZManipulator.Position = new Point3D(Content.Bounds.GetCenter().X, Content.Bounds.GetCenter().Y, Content.Bounds.GetCenter().Z + 3.5);

            ScaleZManipulator.Pivot = Content.Bounds.GetCenter();
            ScaleZManipulator.TargetTransform = new MatrixTransform3D(GetFinalTransform().Value);
            
            MaterialHelper.ChangeOpacity(ScaleZManipulator.translateZManipulator.Material, 0.3);
            ScaleZManipulator.translateZManipulator.MouseEnter += TranslateYManipulator_MouseEnter;
            ScaleZManipulator.translateZManipulator.MouseLeave += TranslateYManipulator_MouseLeave;
            ParentVisual.Children.Add(ScaleZManipulator);
        }

        /// <summary>
        /// Scaling is incremental: delta is measured from the handle value at the previous event,
        /// turned into a factor of 1 + delta/4, and the current value is stored for the next event.
        /// For example a drag from 0 to 0.4 gives a factor of 1.1, and a further step to 0.6 gives
        /// 1.05.
        /// </summary>
        private void ScaleZManipulator_Transform3DTransformed(object sender, Transform3DTransformedEventArgs e)
        {
            double delta = ScaleZManipulator.translateZManipulator.Value - OriginalScaleZ;
            GalronexViewPort.MainWindow.ScaleAttachment(this, 1 + (delta/4), "Z");
            OriginalScaleZ = ScaleZManipulator.translateZManipulator.Value;
            OnRevisionTransformed(new EventArgs());
                
        }

        /// <summary>
        /// Last Z handle value seen by the scale handler; it starts at 0 and is the baseline for
        /// the next delta.
        /// </summary>
        public double OriginalScaleZ { get; set; }

        public CombinedManipulator ScaleZManipulator { get; set; }

        /// <summary>
        /// Same layout as the Z handle but constrained to Y, with the handle offset 3.5 units along
        /// +Y from the bounds centre.
        /// </summary>
        private void BuildScaleYManipulator()
        {
            ScaleYManipulator = new CombinedManipulator
            {
                TargetTransform = Transform,
                CanTranslateX = false,
                CanTranslateY = true,
                CanTranslateZ = false,
                CanRotateX = false,
                CanRotateY = false,
                CanRotateZ = false,
            };
            ScaleYManipulator.Transform3DTransformed += ScaleYManipulator_Transform3DTransformed;
            ScaleYManipulator.translateYManipulator.Length = 2;
            ScaleYManipulator.Position = Content.Bounds.GetCenter();
            ScaleYManipulator.Pivot = Content.Bounds.GetCenter();
            ScaleYManipulator.Position = new Point3D(Content.Bounds.GetCenter().X, Content.Bounds.GetCenter().Y + 3.5, Content.Bounds.GetCenter().Z);

            ScaleYManipulator.Pivot = Content.Bounds.GetCenter();
            ScaleYManipulator.TargetTransform = new MatrixTransform3D(GetFinalTransform().Value);
            
            MaterialHelper.ChangeOpacity(ScaleYManipulator.translateYManipulator.Material, 0.3);
            ScaleYManipulator.translateYManipulator.MouseEnter += TranslateYManipulator_MouseEnter;
            ScaleYManipulator.translateYManipulator.MouseLeave += TranslateYManipulator_MouseLeave;
            ParentVisual.Children.Add(ScaleYManipulator);
        }

        /// <summary>
        /// Same incremental rule as the Z handler, applied to the Y axis: factor 1 + (value -
        /// previous value)/4.
        /// </summary>
        private void ScaleYManipulator_Transform3DTransformed(object sender, Transform3DTransformedEventArgs e)
        {
            double delta = ScaleYManipulator.translateYManipulator.Value - OriginalScaleY;
            GalronexViewPort.MainWindow.ScaleAttachment(this, 1 + (delta / 4), "Y");
            OriginalScaleY = ScaleYManipulator.translateYManipulator.Value;
            OnRevisionTransformed(new EventArgs());
        }

        public double OriginalScaleY { get; set; }

        public CombinedManipulator ScaleYManipulator { get; set; }

        /// <summary>
        /// Same layout as the Z handle but constrained to X, with the handle offset 3.5 units along
        /// +X from the bounds centre.
        /// </summary>
        private void BuildScaleXManipulator()
        {
            ScaleXManipulator = new CombinedManipulator
            {
                TargetTransform = Transform,
                CanTranslateX = true,
                CanTranslateY = false,
                CanTranslateZ = false,
                CanRotateX = false,
                CanRotateY = false,
                CanRotateZ = false,
            };
            ScaleXManipulator.Transform3DTransformed += ScaleXManipulator_Transform3DTransformed;
            ScaleXManipulator.translateXManipulator.Length = 2;
            ScaleXManipulator.Position = Content.Bounds.GetCenter();
            ScaleXManipulator.Pivot = Content.Bounds.GetCenter();
            ScaleXManipulator.Position = new Point3D(Content.Bounds.GetCenter().X + 3.5, Content.Bounds.GetCenter().Y, Content.Bounds.GetCenter().Z);
             
            ScaleXManipulator.Pivot = Content.Bounds.GetCenter();
            ScaleXManipulator.TargetTransform = new MatrixTransform3D(GetFinalTransform().Value);
            MaterialHelper.ChangeOpacity(ScaleXManipulator.translateXManipulator.Material, 0.3);
            ScaleXManipulator.translateXManipulator.MouseEnter += TranslateYManipulator_MouseEnter;
            ScaleXManipulator.translateXManipulator.MouseLeave += TranslateYManipulator_MouseLeave;
            ParentVisual.Children.Add(ScaleXManipulator);
        }

        /// <summary>
        /// Shared by every handle of all four manipulators: the sender is cast to Manipulator and
        /// dropped back to 0.3 opacity when the mouse leaves.
        /// </summary>
        private void TranslateYManipulator_MouseLeave(object sender, MouseEventArgs e)
        {
            var rotateYManipulator = (Manipulator)sender;

            MaterialHelper.ChangeOpacity(rotateYManipulator.Material, 0.3);
        }

        /// <summary>
        /// Raises the hovered handle to full opacity; the cast assumes only Manipulator instances
        /// are wired to this handler.
        /// </summary>
        private void TranslateYManipulator_MouseEnter(object sender, MouseEventArgs e)
        {
            var rotateYManipulator = (Manipulator)sender;

            MaterialHelper.ChangeOpacity(rotateYManipulator.Material, 1);
        }

        /// <summary>
        /// Same incremental rule as the other scale handlers, applied to the X axis.
        /// </summary>
        private void ScaleXManipulator_Transform3DTransformed(object sender, Transform3DTransformedEventArgs e)
        {
            double delta = ScaleXManipulator.translateXManipulator.Value - OriginalScaleX;
            GalronexViewPort.MainWindow.ScaleAttachment(this, 1 + (delta / 4), "X");
            OriginalScaleX = ScaleXManipulator.translateXManipulator.Value;
            OnRevisionTransformed(new EventArgs());
        }

        public double OriginalScaleX { get; set; }

        public CombinedManipulator ScaleXManipulator { get; set; }


        /// <summary>
        /// The ring size follows the largest bounding-box extent: for extents 4, 6 and 5 the outer
        /// diameter is 9 and the inner 8. Translation and X/Y rotation are switched off, leaving
        /// CanRotateZ at its default, and only the Z ring gets the fade and hover handlers.
        /// </summary>
        private void BuildRotateManipulator()
        {
            double radiusRatio = (new List<double> { Content.Bounds.SizeX, Content.Bounds.SizeY, Content.Bounds.SizeZ }).Max();
            RotateManipulator = new CombinedManipulator
            {
                TargetTransform = Transform,
                Diameter = radiusRatio + 3,
                InnerDiameter = radiusRatio + 2,
                CanTranslateX = false,
                CanTranslateY = false,
                CanTranslateZ = false,
                CanRotateX = false,
                CanRotateY = false, 
            };
            RotateManipulator.Transform3DTransformed += Manipulator_Transform3DTransformed;
            RotateManipulator.rotateYManipulator.InnerDiameter = 4;
            RotateManipulator.Position = Content.Bounds.GetCenter();
            RotateManipulator.Bind(this);

            RotateManipulator.Pivot = Content.Bounds.GetCenter();
            MaterialHelper.ChangeOpacity(RotateManipulator.rotateZManipulator.Material, 0.3);
            RotateManipulator.rotateZManipulator.MouseEnter += TranslateYManipulator_MouseEnter;
            RotateManipulator.rotateZManipulator.MouseLeave += TranslateYManipulator_MouseLeave;
            ParentVisual.Children.Add(RotateManipulator);
        }

        /// <summary>
        /// After a ring drag the manipulator has written into Transform; combining a clone of it
        /// with the tooth's inverse final transform stores the result relative to the tooth, then
        /// UpdateTransform rebuilds Transform from it and the scale handles are resynced.
        /// </summary>
        private void Manipulator_Transform3DTransformed(object sender, Transform3DTransformedEventArgs e)
        {
            PreTreatmentTransform3D = Transform3DHelper.CombineTransform(Transform.Clone(),MyTooth.FinalTransform3D.Inverse);
            OnRevisionTransformed(new EventArgs());
            UpdateTransform();
            UpdateScaleManipulatos();


        }

        /// <summary>
        ///  all chage transformation occur to this transfom
        /// </summary>
        public Transform3D PreTreatmentTransform3D { get; set; }

        /// <summary>
        /// A null PreTreatmentTransform3D is treated as identity, so before any edit the attachment
        /// simply follows the tooth's final transform. Both inputs are cloned before combining.
        /// </summary>
        public Transform3D GetFinalTransform()
        {
            return Transform3DHelper.CombineTransform(PreTreatmentTransform3D != null ? PreTreatmentTransform3D.Clone() : Transform3D.Identity, MyTooth.FinalTransform3D.Clone());
        }

        public void UpdateTransform()
        {
            // Every change to PreTreatmentTransform3D or to the tooth has to be followed by this
            // call, or the visual keeps showing the old placement.
            Transform = GetFinalTransform().Clone();
        }

        public Color Color
        {
            get
            {
                // Selected takes priority over hover: selected and hovered gives
                // ToothSelectedHover, selected only ToothSelected, hovered only ToothHover,
                // otherwise IndianRed.
                return IsSelected ? (IsHover ? ToothSelectedHover : ToothSelected) : IsHover ? ToothHover : Colors.IndianRed;
            }
        }

        /// <summary>
        /// Derived from the tooth's opacity: with a tooth opacity of 1 this gives 0.8 when the
        /// attachment is printed at the current section and 0.2 when it is not.
        /// </summary>
        public double Opacity => ShouldPrint ? MyTooth.Opacity - 0.2 : MyTooth.Opacity - 0.8;

        /// <summary>
        /// A new diffuse material is built from the current Color on every read; the setter
        /// discards assigned values, so the colour can only be changed through selection and hover
        /// state.
        /// </summary>
        public Material Material
        {
            get
            {
                var brush = new SolidColorBrush(Color);
                return MaterialHelper.CreateMaterial(brush, 0);
            }
            set
            {
            }
        }


        public bool IsHover { get; set; }

        /// <summary>
        /// Sections are compared against the start stage times 100; with StartStage 3 the
        /// attachment counts as printed from section 300 onward.
        /// </summary>
        public bool ShouldPrint => GalronexViewPort.MainViewModel.ModelStatus.Section >= StartStage * 100;
        /// <summary>
        /// The attachment is visible only when it is not hidden itself and its tooth would also be
        /// on screen.
        /// </summary>
        public bool ShouldBeOnScreen => !IsHidden && MyTooth.ShouldBeOnScreen;

        #endregion

        #region ball and socket

        public string File { get; set; }

        /// <summary>
        /// When visible, the visual is added, the scale handles resynced, the manipulators shown or
        /// removed by the selection rule, and the transform and colour refreshed; when not visible
        /// both the visual and its manipulators are removed.
        /// </summary>
        public void Show()
        {
            if (ShouldBeOnScreen)
            {
                AddVisualToScreen();
                UpdateScaleManipulatos();

                if (ManipulatorShouldBeOnScreen)
                {
                    AddManipulatorToScreen();
                }
                else
                {
                    RemoveManipulatorFromScreen();
                }

                UpdateTransform();
                Paint();
            }
            else
            {
                RemoveFromScreen();
                RemoveManipulatorFromScreen();
            }
        }

        public bool IsHidden { get; set; }

        #endregion



        #region ISelectable

        public ModelVisual3D Model => this;

        public int StartStage { get; set; }

        #endregion


        /// <summary>
        /// Temporarily switches the model status to the given section, reads the final transform,
        /// then puts the original section back, so the result reflects that section without
        /// changing what the viewport shows.
        /// </summary>
        public Transform3D SimulatedPreTreatmenTransform3D(int section = 0)
        {

            var tempSection = GalronexViewPort.MainViewModel.ModelStatus.Section;
            GalronexViewPort.MainViewModel.ModelStatus.Section = section;
            var result = GetFinalTransform();
            GalronexViewPort.MainViewModel.ModelStatus.Section = tempSection;

            return result;
        }
 
        /// <summary>
        /// Aligns the bracket's BasePoint1-to-AxisPoint direction with the tooth's In axis (Out for
        /// left-quadrant teeth). The current angle is measured, then rotations by plus and minus
        /// that angle about the tooth's Intrude axis through the transformed base centre are each
        /// tried on PreTreatmentTransform3D and undone, and whichever leaves the smaller angle is
        /// kept. Example: a 12° misalignment where +12° leaves 24° and -12° leaves 0° keeps the
        /// -12° rotation. Returns without change when bracket points or the tooth axis are missing.
        /// </summary>
        public void RotateBracketAngulation()
        { 
            if (BracketPoints == null) return;
            if (MyTooth.AxisToothVisual == null) return;
            var toothIn = MyTooth.AxisToothVisual.In;

            // Left-quadrant teeth use the tooth's Out direction in place of In as the reference
            // for the bracket direction.
            if (MyTooth.ToothQuadrant == Quadrant.Left)
            {
                toothIn = MyTooth.AxisToothVisual.Out;
            }
            var angle = Vector3D.AngleBetween(toothIn, GetFinalTransform().Transform(BracketPoints.BasePoint1) - GetFinalTransform().Transform(BracketPoints.AxisPoint));
           
            var rotationAroundPositionNegativ = new RotateTransform3D(new AxisAngleRotation3D(MyTooth.AxisToothVisual.Intrude, angle + 0), Transform.Transform(BracketPoints.BasePointCenter));
        
            var animationPointsTransform = Transform3DHelper.CombineTransform(SimulatedPreTreatmenTransform3D(100), MyTooth.AxisToothVisual.OriginalTransform3D);
            var rotationAxisRotationT = MyTooth.AxisToothVisual.SimulatedPreTreatmenTransform3D(100).Transform(new Vector3D(0, 1, 0));

            if (Arch == TheModel.Arches.Lower)
            {
                rotationAxisRotationT = MyTooth.AxisToothVisual.SimulatedPreTreatmenTransform3D(100).Transform(new Vector3D(0, -1, 0));
            }
            rotationAxisRotationT.Normalize();
            var rotationNormalPositive = new RotateTransform3D(new AxisAngleRotation3D(rotationAxisRotationT, angle + 0), SimulatedPreTreatmenTransform3D(100).Transform(BracketPoints.BasePointCenter));

            // A missing placement becomes identity so the trial rotations below can clone and
            // combine it.
            if (PreTreatmentTransform3D == null) PreTreatmentTransform3D = Transform3D.Identity;
            var tempPreTreatmentTransform3D = PreTreatmentTransform3D.Clone();

            // First trial: rotate by +angle, rebuild Transform and measure the remaining angle in
            // testAngle2, then restore the saved placement.
            PreTreatmentTransform3D= Transform3DHelper.CombineTransform(PreTreatmentTransform3D, rotationAroundPositionNegativ);
            UpdateTransform();

            var testAngle2 = Vector3D.AngleBetween(toothIn, GetFinalTransform().Transform(BracketPoints.BasePoint1) - GetFinalTransform().Transform(BracketPoints.AxisPoint));
       
            PreTreatmentTransform3D = tempPreTreatmentTransform3D;
            UpdateTransform();


             var rotationAroundPositionPositiv = new RotateTransform3D(new AxisAngleRotation3D(MyTooth.AxisToothVisual.Intrude, angle * -1 + 0), GetFinalTransform().Transform(BracketPoints.BasePointCenter));
          
            var rotationNormalNegative = new RotateTransform3D(new AxisAngleRotation3D(rotationAxisRotationT, angle * -1   + 0), SimulatedPreTreatmenTransform3D(100).Transform(BracketPoints.BasePointCenter));


         
          // Second trial: rotate by -angle about the same axis, measure testAngle3, and restore
          // again before choosing.
          tempPreTreatmentTransform3D = PreTreatmentTransform3D.Clone();
            PreTreatmentTransform3D= Transform3DHelper.CombineTransform(PreTreatmentTransform3D, rotationAroundPositionPositiv);
            UpdateTransform();
            var testAngle3 = Vector3D.AngleBetween(toothIn, GetFinalTransform().Transform(BracketPoints.BasePoint1) - GetFinalTransform().Transform(BracketPoints.AxisPoint));
      
           PreTreatmentTransform3D = tempPreTreatmentTransform3D;
            UpdateTransform();


            // A strictly smaller angle after the -angle trial selects it; ties and every other
            // case apply the +angle rotation.
            if (testAngle3 < testAngle2)
            {
                Transform = Transform3DHelper.CombineTransform(GetFinalTransform(), rotationAroundPositionPositiv);
                PreTreatmentTransform3D= Transform3DHelper.CombineTransform(PreTreatmentTransform3D, rotationAroundPositionPositiv);
                UpdateTransform();
            }
            else
            {
                PreTreatmentTransform3D= Transform3DHelper.CombineTransform(PreTreatmentTransform3D, rotationAroundPositionNegativ);
                UpdateTransform();
            }

        }


        /// <summary>
        /// Extra rotation in degrees applied about the tooth's In axis at the end of
        /// RotateBracketRotation; ShiftPressed sets it to 90 or 0.
        /// </summary>
        public int ExtraAngulation { get; set; }

        /// <summary>
        /// Aligns the bracket's BasePoint14-to-BasePoint23 direction with the tooth's Intrude axis
        /// by trying rotations of plus and minus the current angle about the tooth's In axis and
        /// keeping the better one. If the starting angle is already smaller than both trial results
        /// nothing changes, including ExtraAngulation. PreTreatmentTransform3D has to be set before
        /// this runs, because it is cloned without a null check.
        /// </summary>
        public void RotateBracketRotation()
        {
            if (BracketPoints == null) return;
            if (MyTooth.AxisToothVisual == null) return;
            var testAngle1 = Vector3D.AngleBetween(MyTooth.AxisToothVisual.Intrude, GetFinalTransform().Transform(BracketPoints.BasePoint14) - GetFinalTransform().Transform(BracketPoints.BasePoint23));
  
            var rotationAroundPositionPositiv = new RotateTransform3D(new AxisAngleRotation3D(MyTooth.AxisToothVisual.In, testAngle1 + 0), Transform.Transform(BracketPoints.BasePointCenter));
          
            var rotationCenter = MyTooth.FinalTransform3D.Transform(new Vector3D(1,0,0));
            rotationCenter.Normalize();
            var rotationNormalPositive = new RotateTransform3D(new AxisAngleRotation3D(rotationCenter, testAngle1 + 0), GetFinalTransform().Transform(BracketPoints.BasePointCenter));
          
          var tempPreTreatmentTransform3D = PreTreatmentTransform3D.Clone();
            PreTreatmentTransform3D = Transform3DHelper.CombineTransform(PreTreatmentTransform3D, rotationAroundPositionPositiv);
            UpdateTransform();

            var testAngle2 = Vector3D.AngleBetween(MyTooth.AxisToothVisual.Intrude, GetFinalTransform().Transform(BracketPoints.BasePoint14) - GetFinalTransform().Transform(BracketPoints.BasePoint23));

            PreTreatmentTransform3D = tempPreTreatmentTransform3D;
            UpdateTransform();

            var rotationAroundPositionNegatic = new RotateTransform3D(new AxisAngleRotation3D(MyTooth.AxisToothVisual.In, testAngle1 * -1), GetFinalTransform().Transform(BracketPoints.BasePointCenter));

            var rotationNormalNegative = new RotateTransform3D(new AxisAngleRotation3D(rotationCenter, testAngle1 * -1), SimulatedPreTreatmenTransform3D(100).Transform(BracketPoints.BasePointCenter));


       
            // Second trial with the negative angle, centred on the transformed base centre; its
            // result is testAngle3 and the saved placement is restored afterwards.
            tempPreTreatmentTransform3D = PreTreatmentTransform3D.Clone();
            PreTreatmentTransform3D = Transform3DHelper.CombineTransform(PreTreatmentTransform3D, rotationAroundPositionNegatic);
            UpdateTransform();
            var testAngle3 = Vector3D.AngleBetween(MyTooth.AxisToothVisual.Intrude, GetFinalTransform().Transform(BracketPoints.BasePoint14) - GetFinalTransform().Transform(BracketPoints.BasePoint23));
           
            PreTreatmentTransform3D = tempPreTreatmentTransform3D;
            UpdateTransform();



            

            if (testAngle1 < testAngle2 && testAngle1 < testAngle3)
            {
                return;
            }

            if (testAngle3 < testAngle2)
            {
                PreTreatmentTransform3D = Transform3DHelper.CombineTransform(PreTreatmentTransform3D, rotationAroundPositionNegatic);
            }
            else
            {
                PreTreatmentTransform3D = Transform3DHelper.CombineTransform(PreTreatmentTransform3D, rotationAroundPositionPositiv);
            }

            UpdateTransform();

            // The extra angulation is added on top of the chosen rotation, about the tooth's In
            // axis through the newly transformed base centre.
            if (ExtraAngulation != 0)
            {
                var rotationAroundPositionRotationAngle = new RotateTransform3D(new AxisAngleRotation3D(MyTooth.AxisToothVisual.In, ExtraAngulation), Transform.Transform(BracketPoints.BasePointCenter));
                PreTreatmentTransform3D = Transform3DHelper.CombineTransform(PreTreatmentTransform3D, rotationAroundPositionRotationAngle); 
                UpdateTransform();
            }
           
        }

        /// <summary>
        /// Corrects the stored placement after the tooth has been moved in post mode. A correction
        /// is built from the inverse of the current Transform, the stored placement and the tooth's
        /// inverse final transform; it is applied once to rebuild Transform, then the original
        /// placement is restored, the correction is recomputed from the rebuilt Transform, and that
        /// second correction is appended to PreTreatmentTransform3D. ApplySurface calls this right
        /// after MoveToBracket.
        /// </summary>
        public void AddBracketRevision()
        {
            if (PreTreatmentTransform3D == null)
            {
                PreTreatmentTransform3D = Transform3D.Identity;
            }
            var tempTranform = new Transform3DGroup();
            var tempTransform3D = Transform3DHelper.CombineTransform(Transform.Clone().Inverse, PreTreatmentTransform3D);
            tempTranform.Children.Add(Transform3DHelper.CombineTransform(tempTransform3D, MyTooth.FinalTransform3D.Inverse));
            var temp = PreTreatmentTransform3D.Clone();
            PreTreatmentTransform3D = Transform3DHelper.CombineTransform(Transform.Clone(), tempTranform);

            UpdateTransform();
            PreTreatmentTransform3D = temp;

            tempTranform = new Transform3DGroup();
            tempTransform3D = Transform3DHelper.CombineTransform( Transform.Clone().Inverse,  PreTreatmentTransform3D);
            tempTranform.Children.Add(Transform3DHelper.CombineTransform(tempTransform3D, MyTooth.FinalTransform3D.Inverse));
            PreTreatmentTransform3D = Transform3DHelper.CombineTransform(PreTreatmentTransform3D, tempTranform);
        }

        /// <summary>
        /// The constructor always builds all four manipulators, so their handlers can be detached
        /// here without null checks after they are taken off screen.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            RemoveManipulatorFromScreen();
            RotateManipulator.Transform3DTransformed -= Manipulator_Transform3DTransformed;
            ScaleXManipulator.Transform3DTransformed -= ScaleXManipulator_Transform3DTransformed;
            ScaleYManipulator.Transform3DTransformed -= ScaleYManipulator_Transform3DTransformed;
            ScaleZManipulator.Transform3DTransformed -= ScaleZManipulator_Transform3DTransformed;
        }

        /// <summary>
        /// The tooth's post-mode flag is set before its FinalTransform3D is read, both for the
        /// tooth's own Transform and inside GetFinalTransform for this attachment.
        /// </summary>
        public void SimulatePost()
        {
            MyTooth.SimulatePostMode = true;
            MyTooth.Transform = MyTooth.FinalTransform3D;
            SimulatePostMode = true;
            Transform = GetFinalTransform();
        }

        /// <summary>
        /// Mirror of SimulatePost: returns both the tooth and this attachment to pre mode and
        /// recomputes their transforms in the same order.
        /// </summary>
        public void SimulatePre()
        {
            MyTooth.SimulatePostMode = false;
            MyTooth.Transform = MyTooth.FinalTransform3D;
            SimulatePostMode = false;
            Transform = GetFinalTransform();
        }
        /// <summary>
        /// Translate requests use the event vector directly; rotate requests use it as the axis
        /// with the angle scaled by ten, so 0.5 becomes 5° about Center. Any other type yields an
        /// empty MatrixTransform3D, which is identity.
        /// </summary>
        public Transform3D GetNewTransform3D(TransformEventArgs e)
        {
            Transform3D newTransform = new MatrixTransform3D();
            if (e.TransformType == TransformType.Translate)
            {
                newTransform = new TranslateTransform3D(e.TranslateVector3D);
            }
            else if (e.TransformType == TransformType.Rotate)
            {
                newTransform = new RotateTransform3D(new AxisAngleRotation3D(e.TranslateVector3D, e.RotationAngle*10), Center);
            }

            return newTransform;
        }


        #region TransformBracket

        /// <summary>
        /// Unit vector from wing point 1 to wing point 2 in the bracket's own coordinates; Distal
        /// is its exact opposite. If the two points coincide, normalising gives NaN components.
        /// </summary>
        public Vector3D Mesial
        {
            get
            {
                var result = BracketPoints.WingPoint2 - BracketPoints.WingPoint1;
                result.Normalize();
                return result;
            }
        }
        public Vector3D Distal
        {
            get
            {
                var result = BracketPoints.WingPoint1 - BracketPoints.WingPoint2;
                result.Normalize();
                return result;
            }
        }
        /// <summary>
        /// Unit vector from BasePoint14 to BasePoint23; Extrude is its exact opposite.
        /// </summary>
        public Vector3D Intrude
        {
            get
            {
                var result = BracketPoints.BasePoint23 - BracketPoints.BasePoint14;
                result.Normalize();
                return result;
            }
        }
        public Vector3D Extrude
        {
            get
            {
                var result = BracketPoints.BasePoint14 - BracketPoints.BasePoint23;
                result.Normalize();
                return result;
            }
        }
        /// <summary>
        /// Normalised copy of the bracket's axis vector, used as the rotation axis for both
        /// RotateRight and RotateLeft.
        /// </summary>
        public Vector3D RotateRight
        {
            get
            {
                var result = BracketPoints.AxisVector;
                result.Normalize();
                return result;
            }
        }

 
        #endregion
        /// <summary>
        /// When bracket points are present, the direction options replace the generic transform
        /// with a 0.1-unit step along the bracket axis mapped into world space, where transforming
        /// a Vector3D ignores translation, or a 1° rotation either way about the mapped axis. The
        /// result is applied on top of the final transform, stored relative to the tooth, announced
        /// through the revision event, and the attachment is reseated on the surface with
        /// ApplySurface.
        /// </summary>
        public void TransformBracket(TransformEventArgs e)
        {
            var newTransform = GetNewTransform3D(e);
            if (BracketPoints != null)
            {
                if (e.TransformationOption == TransformationOption.Mesial)
                {
                    newTransform = new TranslateTransform3D(GetFinalTransform().Transform(Mesial) * 0.1);
                }
                if (e.TransformationOption == TransformationOption.Distal)
                {
                    newTransform = new TranslateTransform3D(GetFinalTransform().Transform(Distal) * 0.1);
                }
                if (e.TransformationOption == TransformationOption.Intrude)
                {
                    newTransform = new TranslateTransform3D(GetFinalTransform().Transform(Intrude) * 0.1);
                }
                if (e.TransformationOption == TransformationOption.Extrude)
                {
                    newTransform = new TranslateTransform3D(GetFinalTransform().Transform(Extrude) * 0.1);
                }
                if (e.TransformationOption == TransformationOption.RotateRight)
                {
                    newTransform = new RotateTransform3D(new AxisAngleRotation3D(GetFinalTransform().Transform(RotateRight) * 0.1, 1), Center);
                }
                if (e.TransformationOption == TransformationOption.RotateLeft)
                {
                    newTransform = new RotateTransform3D(new AxisAngleRotation3D(GetFinalTransform().Transform(RotateRight) * 0.1, -1), Center);
                }
            }
            Transform = Transform3DHelper.CombineTransform(GetFinalTransform(), newTransform);

            PreTreatmentTransform3D= Transform3DHelper.CombineTransform(Transform.Clone(), MyTooth.FinalTransform3D.Inverse);
            OnRevisionTransformed(new EventArgs());
            UpdateTransform();


            ApplySurface();
        }

        public BracketPoints BracketPoints { get; set; }
        public Bracket BracketPointsFromApi { get; set; }
        public double Penetration { get; set; }
        /// <summary>
        /// Places the attachment at a point clicked on its own tooth; clicks on other visuals are
        /// ignored. On the first such placement with bracket points loaded, the angulation is
        /// aligned once and changedDirection stops it from repeating. The translation moves the
        /// transformed bounds centre onto the clicked point, and the combined result is stored
        /// relative to the tooth before Transform is rebuilt.
        /// </summary>
        public void ApplyTransformToVisual(DependencyObject _visual, Point3D _point)
        {

            var toothGalronexVisual = _visual as ToothGalronexVisual3D;
            if (toothGalronexVisual != null && Equals(toothGalronexVisual, MyTooth))
            {
                if (BracketPoints != null && ! changedDirection)
                {
                    RotateBracketAngulation();
                    changedDirection = true;
                }

                Transform3D translateTransform3D = new TranslateTransform3D(_point - Transform.Transform(Content.Bounds.GetCenter()));
            
                translateTransform3D = new MatrixTransform3D(Transform3DHelper.CombineTransform(Transform, translateTransform3D).Value);
                var tempRevisionTransform = Transform3DHelper.CombineTransform(translateTransform3D, MyTooth.FinalTransform3D.Inverse);
               PreTreatmentTransform3D = tempRevisionTransform;
                Transform = GetFinalTransform();
                RemoveAddVisual();
            }
        }

        /// <summary>
        /// Adds this attachment to the cutting-plane children only if it is not already listed, so
        /// repeated placement does not duplicate it.
        /// </summary>
        private void RemoveAddVisual()
        {
            if (!GalronexViewPort.CuttingPlaneChildrens.Contains(this))
            {
                GalronexViewPort.CuttingPlaneChildrens.Add(this);
            }
        }

        /// <summary>
        /// Opens the point editor on the mesh of the first child when the visual's model is a
        /// group; other model types are ignored, and an empty group makes First throw.
        /// </summary>
        public void EditAttachmentPoints()
        {
            if (Visual3DModel is Model3DGroup)
            {
                var model = ((Model3DGroup)Visual3DModel).Children.First();
                Editor ed = new Editor((model.ToGeometryModel3D().Geometry as MeshGeometry3D));
                ed.Show();
            }
        }

   
        /// <summary>
        /// Set after the first automatic angulation in ApplyTransformToVisual so later placements
        /// keep the user's orientation.
        /// </summary>
        public bool changedDirection = false;
      

        #region In Sevice
        /// <summary>
        /// Seats the attachment on the tooth surface at section 0. If another section is showing,
        /// the tooth is moved to 0 first. The tooth's aligner transformation for that section is
        /// saved, post mode is entered, MoveToBracket moves the tooth using Penetration,
        /// AddBracketRevision records the attachment's corrected placement, and pre mode is
        /// restored. Putting back the saved aligner transformation undoes the tooth move, so only
        /// the attachment's placement keeps the result; the original section is then restored.
        /// </summary>
        public void ApplySurface()
        {
          
            var temSetion = GalronexViewPort.MainWindow.MainViewModel.ModelStatus.Section;
            if (temSetion != 0)
            {
                GalronexViewPort.MainViewModel.MoveToothAndSectionTo(MyTooth, 0);
                UpdateTransform();
            }

            // Saved before MoveToBracket alters the tooth, and written back after SimulatePre.
            var finalTransformFor0 = MyTooth.Aligners[GalronexViewPort.MainWindow.MainViewModel.ModelStatus.Section].Transformation.Clone();
      
            SimulatePost();

            MyTooth.MoveToBracket(this, Penetration);
            AddBracketRevision();

            SimulatePre();

            
            MyTooth.Aligners[GalronexViewPort.MainWindow.MainViewModel.ModelStatus.Section].Transformation = finalTransformFor0;
            MyTooth.Transform = MyTooth.FinalTransform3D;


            UpdateTransform();
            if (temSetion != 0)
            {
                GalronexViewPort.MainViewModel.MoveToothAndSectionTo(MyTooth, temSetion);
                UpdateTransform();
            }

            UpdateScaleManipulatos();
        }
        #endregion



        #region Markerpoints
            /// <summary>
            /// Requests marker points with the position and distance statistics in the query
            /// string. The continuation runs off the UI thread: a failed request or a non-success
            /// status throws inside the try and is swallowed by the empty catch, leaving
            /// BracketPoints unchanged. A successful body is deserialised as a Bracket, and only
            /// when it has marker points are BracketPoints and BracketPointsFromApi replaced
            /// through Dispatcher.Invoke, because the mesh geometry belongs to the UI thread.
            /// </summary>
            public void DownloadMarkerPoints()
        {
            var client = new GalronexApiHttpClient();

            client.GetAsync($"/api/BigData/BigData?totalPositions={TotalPositions}&distinctPositions={DistinctPositions}&totalDistance={TotalDistance}").ContinueWith(
                       (postTask) =>
                       {
                           try
                           {


                               postTask.Result.EnsureSuccessStatusCode();

                               postTask.Result.Content.ReadAsStringAsync().ContinueWith(pt =>
                               {
                                   var result = pt.Result;
                                   var ser = new DataContractJsonSerializer(typeof(Bracket));
                                   MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(result));

                                   Bracket bp = (Bracket)ser.ReadObject(stream);

                                   if (bp.MarkerPoints != null)
                                   {

                                       try
                                       {
                                           Dispatcher.Invoke(new Action(() =>
                                           {
                                               BracketPoints = new BracketPoints(bp.MarkerPoints, Positions, this.Geometry.ToMeshGeometry3D());
                                               BracketPointsFromApi = bp;
                                           }));
                                       }
                                       catch (Exception e)
                                       {

                                           MessageBox.Show(e.Message);
                                       }
                                   }

                               });

                           }
                           catch
                           {
                           }
                       });

        }
        #endregion

        /// <summary>
        /// Each press toggles a quarter turn about the tooth's In axis through the transformed
        /// bounds centre: the first press adds +90° and sets ExtraAngulation to 90, the next adds
        /// -90° and resets it to 0, so two presses return to the start. ApplySurface then reseats
        /// the attachment on the tooth.
        /// </summary>
        public void ShiftPressed()
        {
            IsShifted = ! IsShifted;
            if (IsShifted)
            {
                ExtraAngulation = 90;
            }
            else
            {
                ExtraAngulation = 0;
            }
            var tempAngulation = new RotateTransform3D(new AxisAngleRotation3D(MyTooth.AxisToothVisual.In, IsShifted ? 90 : -90), Transform.Transform(Content.Bounds.GetCenter()));
         
            PreTreatmentTransform3D = Transform3DHelper.CombineTransform(PreTreatmentTransform3D, tempAngulation);
           
            UpdateTransform();

            ApplySurface();
        }


       public  bool IsShifted { get; set; }

        /// <summary>
        /// The explicit ISurface implementation reads and writes the same Transform the visual
        /// displays, so surface code bypasses PreTreatmentTransform3D unless UpdateTransform runs
        /// afterwards.
        /// </summary>
        System.Windows.Media.Media3D.Transform3D ISurface.Transform
        {
            get => Transform;
            set => Transform = value;
        }
    }
}
