/*
 * Models a jig attached to a bracket. It is shown only in the Finishing section while the "Show
 * Jigs" menu item is checked. Selecting it lazily builds a single combined manipulator and adds it
 * to the model, and deselecting removes it. Each manipulator move rewrites OriginalTransform3D so
 * that the jig's final transform, composed with the bracket's, reproduces where the user dragged
 * it. MyBracket must be set before the manipulator moves or FinalTransform3D is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Extensions;
using HelixToolkit.Wpf;

namespace DalreMex.Modeling
{
    public sealed class CustomJigGalronexVisual3D : GalronexVisual3D, IJig
    {
        public CustomJigGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content)
            : base(index, parentTheModel, galronexViewPort, content)
        {
            Paint();
        }

        public override bool ShouldBeOnScreen
        {
            get
            {
                // Both conditions must hold before the base visibility rules are consulted.
                if (!GalronexViewPort.GalronexContextMenu.GetMenuItem("Show Jigs").IsChecked || MainViewModel.ModelStatus.Section != Section.Finishing)
                    return false;

                return base.ShouldBeOnScreen;
            }
        }

        public override void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e)
        {
            if (IsSelected)
                UpdateManipulator();
        }

        void UpdateManipulator()
        {
            // Built once and reused; later selections only re-add it to the model.
            if (Manipulator == null)
            {
                Manipulator = new CombinedManipulator
                {
                    TargetTransform = Transform,
                    Diameter = 12,
                    InnerDiameter = 10
                };
                Manipulator.translateXManipulator.Length = 10;
                Manipulator.translateYManipulator.Length = 10;
                Manipulator.translateZManipulator.Length = 10;

                Manipulator.translateXManipulator.Diameter = 0.5;
                Manipulator.translateYManipulator.Diameter = 0.5;
                Manipulator.translateZManipulator.Diameter = 0.5;

                Manipulator.rotateYManipulator.InnerDiameter = 4;

                // The handle position and the rotation pivot both sit at the untransformed center,
                // so rotations turn the jig about its own center.
                Manipulator.Position = NotTransformedCenter;
                Manipulator.Bind(this);
                Manipulator.Pivot = NotTransformedCenter;
                Manipulator.Transform3DTransformed += Manipulator_Transform3DTransformed;

            }
            // The Contains check prevents adding the same manipulator twice on repeated
            // selections.
            if (!MainViewModel.Model.Children.Contains(Manipulator)) MainViewModel.Model.Children.Add(Manipulator);
        }

        public override void galronexViewPort_AllDeselected(object sender, MouseEventArgs e)
        {
            if (MainViewModel.Model.Children.Contains(Manipulator)) MainViewModel.Model.Children.Remove(Manipulator);
        }

        void Manipulator_Transform3DTransformed(object sender, Transform3DTransformedEventArgs e)
        {

            // This is the bracket's original transform followed by its last revision.
            Transform3D combinedRevision =
                Transform3DHelper.CombineTransform(MyBracket.OriginalTransform3D,
                                                   (Transform3D)MyBracket.LastRevision.Clone());



            // Appending the inverse of the bracket's combined transform means OriginalTransform3D
            // followed by that combined transform gives back the manipulated Transform.
            OriginalTransform3D =
                Transform3DHelper.CombineTransform(Transform.Clone(), (Transform3D)combinedRevision.Inverse);
        }

        public CombinedManipulator Manipulator { get; set; }


        public override Transform3D FinalTransform3D
        {
            get
            {
                // The jig's own transform, with LastRevision when the doctor's transformation is
                // shown, is applied before the bracket's final transform, so the jig moves with
                // the bracket.
                return Transform3DHelper.CombineTransform((GalronexViewPort.ShowDoctorsTransformation ? Transform3DHelper.CombineTransform(OriginalTransform3D,
                                                                               LastRevision) : OriginalTransform3D),
                                                          MyBracket.FinalTransform3D);
            }
        }


        public BracketGalronexVisual3D MyBracket { get; set; }
    }
}
