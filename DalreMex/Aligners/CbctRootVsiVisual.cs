/*
 * Copies its tooth's FinalTransform3D when constructed and again on every Show. Show then adds the
 * root to the scene or removes it, based on its own hidden flag, the tooth's visibility and the
 * CBCT root checkbox.
 */
using System.Windows.Media.Media3D;
using DalreMex.Modeling;

namespace DalreMex.Aligners
{
    /// <summary>
    /// A root segmented from the CBCT, moved with its tooth.
    /// </summary>
    public class CbctRootVsiVisual : VsiVisual, IHaveTooth, IShowable
    {
        public CbctRootVsiVisual(ToothGalronexVisual3D myTooth, GalronexViewPort galronexViewPort, ModelVisual3D parentVisual,
            Model3D content)
            : base(galronexViewPort, parentVisual, content)
        {
            MyTooth = myTooth;
            UpdateTransform();
        }

        public ToothGalronexVisual3D MyTooth { get; set; }

        public override TheModel.Arches Arch => MyTooth.ParentTheModel.Arch;

        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate checkbox counts as off.
        /// </summary>
        public bool ShouldBeOnScreen
            =>
                IsHidden == false && MyTooth.ShouldBeOnScreen &&
                GalronexViewPort.MainWindow.control.ShowCbctRoot.IsChecked == true;

        public void Show()
        {
            UpdateTransform();
            if (ShouldBeOnScreen)
            {
                AddVisualToScreen();
            }
            else
            {
                RemoveFromScreen();
            }
        }

        public bool IsHidden { get; set; }

        public void UpdateTransform()
        {
            // The clone gives the root its own transform, so it follows later tooth moves only
            // when UpdateTransform or Show runs again.
            Transform = MyTooth.FinalTransform3D.Clone();
        }
    }
}
