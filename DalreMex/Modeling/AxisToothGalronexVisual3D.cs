/*
 * A visual for one tooth's axis, tied to its tooth through MyTooth. It places a combined rotate
 * and translate manipulator in the viewport model. When the manipulator moves, or a drag on any
 * handle ends, the current Transform is stored in OriginalTransform3D relative to the tooth, by
 * combining it with the inverse of the tooth's final transform. FinalTransform3D then combines
 * that stored transform with the tooth's transform in nonzero sections. The direction vectors
 * below are all derived from FinalTransform3D, so they follow the tooth. The constructor must call
 * UpdateManipulator before it subscribes to the handles.
 */
using HelixToolkit.Wpf;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    public sealed class AxisToothGalronexVisual3D : GalronexVisual3D
    {
        public AxisToothGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content, ToothGalronexVisual3D tooth, Point3D centerPoint3D)
            : base(index, parentTheModel, galronexViewPort, content)
        {
            this.MyTooth = tooth;
            // UpdateManipulator creates Manipulator on its first call, and the handle
            // subscriptions below dereference it, so this call has to come first.
            UpdateManipulator();
            // All six handles route MouseUp to the same handler, so releasing any of them stores
            // the tooth-relative transform again.
            this.Manipulator.rotateXManipulator.MouseUp += new MouseButtonEventHandler(rotateXManipulator_MouseUp);
            this.Manipulator.rotateYManipulator.MouseUp += new MouseButtonEventHandler(rotateXManipulator_MouseUp);
            this.Manipulator.rotateZManipulator.MouseUp += new MouseButtonEventHandler(rotateXManipulator_MouseUp);
            this.Manipulator.translateXManipulator.MouseUp += new MouseButtonEventHandler(rotateXManipulator_MouseUp);
            this.Manipulator.translateYManipulator.MouseUp += new MouseButtonEventHandler(rotateXManipulator_MouseUp);
            this.Manipulator.translateZManipulator.MouseUp += new MouseButtonEventHandler(rotateXManipulator_MouseUp);

            CenterPoint = centerPoint3D;
            Paint();

        }


        public Point3D CenterPoint { get; set; }

        /// <summary>
        /// Keeps the axis as it is: the selected tooth is not exported again.
        /// </summary>
        public bool KeepUp { get; set; }

        /// <summary>
        /// Parses the third character of ToothId as a single digit. A ToothId shorter than three
        /// characters, or one with a non-digit in that position, throws.
        /// </summary>
        public int ToothNumber => int.Parse(MyTooth.ToothId[2].ToString());

        /// <summary>
        /// The axis model where it is shown.
        /// </summary>
        public Model3D GetModel3D()
        {
            // The clone gets the content's own transform combined with FinalTransform3D, and the
            // shared Content keeps its transform unchanged.
            var model = Content.Clone();
            model.Transform = Transform3DHelper.CombineTransform(Content.Transform, FinalTransform3D);
            return model;
        }

        #region Axis Directions

        /// <summary>
        /// Inverted for lower teeth
        /// </summary>
        public Vector3D Intrude
        {
            get
            {
                // Local +Y is mapped through FinalTransform3D and normalized, and -Y is used for
                // the Lower arch. Extrude below is its exact opposite.
                var matrix = FinalTransform3D.Transform(new Vector3D(0, 1, 0));
                if (this.MyTooth.ParentTheModel.Arch == TheModel.Arches.Lower)
                {
                    matrix = FinalTransform3D.Transform(new Vector3D(0, -1, 0));
                }
                matrix.Normalize();
                return matrix;
            }
        }

        /// <summary>
        /// Inverted for lower teeth
        /// </summary>
        public Vector3D Extrude
        {
            get
            {
                var matrix = FinalTransform3D.Transform(new Vector3D(0, -1, 0));
                if (this.MyTooth.ParentTheModel.Arch == TheModel.Arches.Lower)
                {
                    matrix = FinalTransform3D.Transform(new Vector3D(0, 1, 0));
                }
                matrix.Normalize();
                return matrix;
            }
        }

        /// <summary>
        /// Revise Control Panel Reset
        /// </summary>
        public override void ReviseSetupControl_ResetTransformations(object sender, EventArgs e)
        {

        }

        public Vector3D Mesial
        {
            get
            {
                // Mesial is local +Z and Distal is local -Z, each mapped through FinalTransform3D
                // and normalized.
                var m = FinalTransform3D.Transform(new Vector3D(0, 0, 1));
                m.Normalize();
                return m;
            }
        }

        public Vector3D Distal
        {
            get
            {
                var m = FinalTransform3D.Transform(new Vector3D(0, 0, -1));
                m.Normalize();
                return m;
            }
        }


        public Vector3D CrownTip
        {
            get
            {
                // CrownTip and In both return the mapped local +X axis, and Out returns -X.
                var matrix = FinalTransform3D.Transform(new Vector3D(1, 0, 0));
                matrix.Normalize();
                return matrix;
            }
        }

        public Vector3D In
        {
            get
            {
                var matrix = FinalTransform3D.Transform(new Vector3D(1, 0, 0));
                matrix.Normalize();
                return matrix;
            }
        }

        public Vector3D Out
        {
            get
            {
                var matrix = FinalTransform3D.Transform(new Vector3D(-1, 0, 0));
                matrix.Normalize();
                return matrix;
            }
        }

        #endregion


        #region Manipulator

        private void rotateXManipulator_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The current Transform is combined with the inverse of the tooth's final transform,
            // which leaves the axis placement stored relative to the tooth; FinalTransform3D
            // re-applies the tooth part in nonzero sections.
            this.OriginalTransform3D = Transform3DHelper.CombineTransform(this.Transform.Clone(), (Transform3D)this.MyTooth.FinalTransform3D.Inverse);
        }

        public override bool ShouldBeOnScreen
        {
            get
            {
                // The axis is on screen only while its tooth is, and only when the viewport's axis
                // toggle is set or MandatoryOnScreen is true.
                return MyTooth.ShouldBeOnScreen && (this.GalronexViewPort.ShowToothAxis || MandatoryOnScreen);
            }
        }

        public bool MandatoryOnScreen { get; set; }

        public override void Show()
        {
            base.Show();

            // If the axis ended up off screen while its manipulator is still in the model, the
            // tooth is asked to hide the manipulator.
            if (!OnScreen && this.MainViewModel.Model.Children.Contains(Manipulator))
            {
                MyTooth.HideToothAxisManipulator();
            }
        }

        public void UpdateManipulator()
        {
            // The manipulator is created and added to the model once. Later calls only retarget it
            // to this Transform and reset its sizes, position and pivot.
            if (this.Manipulator == null)
            {
                this.Manipulator = new CombinedManipulator();
                this.Manipulator.Transform3DTransformed += new EventHandler<Transform3DTransformedEventArgs>(Manipulator_Transform3DTransformed);
                this.MainViewModel.Model.Children.Add(Manipulator);
            }
            this.Manipulator.TargetTransform = this.Transform;
            this.Manipulator.Diameter = 12;
            this.Manipulator.InnerDiameter = 10;
            this.Manipulator.translateXManipulator.Length = 10;
            this.Manipulator.translateYManipulator.Length = 10;
            this.Manipulator.translateZManipulator.Length = 10;
            this.Manipulator.translateXManipulator.Diameter = 0.5;
            this.Manipulator.translateYManipulator.Diameter = 0.5;
            this.Manipulator.translateZManipulator.Diameter = 0.5;
            this.Manipulator.rotateYManipulator.InnerDiameter = 4;

            // Position and Pivot both use Center, so rotations turn the axis about its own center.
            this.Manipulator.Position = Center;
            this.Manipulator.Bind(this);
            this.Manipulator.Pivot = Center;
        }

        private void Manipulator_Transform3DTransformed(object sender, Transform3DTransformedEventArgs e)
        {
            // Records this manipulator on the viewport as the one currently being dragged.
            this.GalronexViewPort.DownManipulator = Manipulator;

            this.OriginalTransform3D = Transform3DHelper.CombineTransform(Transform.Clone(), (Transform3D)this.MyTooth.FinalTransform3D.Inverse);

            if (this.MyTooth != null)
            {
                // The tooth's box is rebuilt, with a flag telling whether left Shift is held, and
                // its camera views are refreshed.
                this.MyTooth.AddBox(true, false, Keyboard.IsKeyDown(Key.LeftShift), false, false);
                this.MyTooth.ChangeCamera3Views();
            }
        }

        public CombinedManipulator Manipulator { get; set; }

        #endregion

        public ToothGalronexVisual3D MyTooth { get; set; }

        public override Transform3D FinalTransform3D
        {
            get
            {
                // In section 0 the stored transform is returned as is. In any other section it is
                // combined with the tooth's final transform, so the axis moves with the tooth.
                if (this.MainViewModel.ModelStatus.Section == 0)
                {
                    return this.OriginalTransform3D;
                }
                else
                {
                    if (this.MyTooth == null)
                    {
                        return this.OriginalTransform3D;
                    }
                    return Transform3DHelper.CombineTransform(this.OriginalTransform3D, this.MyTooth.FinalTransform3D);
                }
            }
        }
    }
}
