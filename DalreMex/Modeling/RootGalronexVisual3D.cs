/*
 * A sealed GalronexVisual3D that paints itself when constructed. It is shown only when the base
 * allows it, its mesh has more than 1000 positions and Visible is true. It adds a Cut item to the
 * inherited context menu.
 */
using DalreMex.Extensions;
using DalreMex.Modifications;
using System.Windows;
using Key = System.Windows.Input.Key;
using HitTestResult = System.Windows.Media.HitTestResult;
using Model3D = System.Windows.Media.Media3D.Model3D;

namespace DalreMex.Modeling
{
    public sealed class RootGalronexVisual3D : GalronexVisual3D
    {
        /// <summary>
        /// Setting this to false hides the visual whatever its mesh size.
        /// </summary>
        public bool Visible = true;
        public RootGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content) : base(index, parentTheModel, galronexViewPort, content)
        {
            Paint();
        }
        public override bool ShouldBeOnScreen
        {
            get
            {
                return base.ShouldBeOnScreen && Valid && Visible;
            }
        }
        public bool Valid
        {
            get
            {
                // A mesh with 1000 positions gives false and one with 1001 gives true, so small
                // meshes are kept off screen through ShouldBeOnScreen.
                return Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.Count > 1000;
            }
        }
        public int PositionsCount
        {
            get
            {
                return Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.Count;
            }
        }
        public ToothGalronexVisual3D MyTooth { get; set; }
        protected override void CreateContextMenu()
        {
            base.CreateContextMenu();
            var cut = _galronexContextMenu.CreateItem("Cut");
            cut.Click += new RoutedEventHandler(cut_Click);
        }

        void cut_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
