/*
 * A gold visual that shows a tooth's box corner markers while the tooth or its bracket is
 * selected. The constructor stores the tooth and the box, then paints and builds the markers
 * through a ToothBox, and UpdateBox can be called again to replace them.
 */
using DalreMex.Extensions;
using DalreMex.Helpers;
using DalreMex.Modeling;

using HelixToolkit.Wpf;

using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    public class ToothBoxGalronexVisual : GalronexVisual3D
    {
        #region Constructors
        public ToothBoxGalronexVisual(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort,
          Model3D content, ToothGalronexVisual3D tooth, Rect3D box, ModelVisual3D boxVisual)
            : base(index, parentTheModel, galronexViewPort, content)
        {
            // MyTooth and Box have to be set before UpdateBox runs, because it reads the tooth's
            // quadrant and the box.
            MyTooth = tooth;
            Box = box;
            BoxVisual = boxVisual;
            ToothBox = new ToothBox();
            Paint();
            UpdateBox();
        }
        #endregion

        #region Properties Overrides
        public override Color Color => Colors.Gold;
        public override bool ShouldBeOnScreen
        {
            get
            {
                if (!base.ShouldBeOnScreen)
                    return false;
                // A missing bracket counts as not selected, because null == true is false.
                if (!(MyTooth.IsSelected || MyTooth.MyBracket?.IsSelected == true))
                    return false;
                if (MyTooth.AxisToothVisual == null || MyTooth.AxisToothVisual.Manipulator == null)
                    return false;
                if (!GalronexViewPort.ShowBracketPrecision)
                    return false;
                return true;
            }
        }

        public ToothGalronexVisual3D MyTooth
        { get; set; }
        public override Transform3D FinalTransform3D
        {
            get
            {
                // At section 0, or with no tooth, only the visual's own original transform
                // applies; otherwise that transform is combined with the tooth's final transform,
                // so the box moves with the tooth.
                if(MainViewModel.ModelStatus.Section==0)
                    return OriginalTransform3D;
                if (MyTooth == null)
                    return this.OriginalTransform3D;
                return Transform3DHelper.CombineTransform(OriginalTransform3D, MyTooth.FinalTransform3D);
            }
        }
        public ModelVisual3D BoxVisual 
        { get; set; }
        public ToothBox ToothBox
        { get; set; }
        public Rect3D Box { get; set; }
        #endregion

        #region Events
        public event EventHandler<EventArgs> BoxUpdated;
        #endregion

        #region Public API
        public void UpdateBox()
        {
            ToothBox.UpdateBox(MyTooth, Box, FinalTransform3D);
            // Clearing first leaves exactly one child, the newly built marker container.
            Children.Clear();
            Children.Add(ToothBox.ModelVisual3Ds);
        }
        #endregion

        #region Events API

        public virtual void OnBoxUpdated()
        {
            // Raises BoxUpdated with empty arguments, and does nothing when there are no
            // subscribers.
            BoxUpdated?.Invoke(this, EventArgs.Empty);
        }
       
        #endregion







    }
}
