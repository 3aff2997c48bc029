/*
 * A sealed GalronexVisual3D that paints itself when constructed; it has no mesh-size check, so it
 * is shown whenever the base allows it and Visible is true.
 */
using DalreMex.Modifications;
using DalreMex.Extensions;
using System.Windows.Media.Media3D;
using System.Windows;


namespace DalreMex.Modeling
{
    public sealed class TemporaryRootGalronexVisual3D : GalronexVisual3D
    {
        public bool Visible = true;
        public TemporaryRootGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content) : base(index, parentTheModel, galronexViewPort, content)
        {
            Paint();
        }
        public override bool ShouldBeOnScreen
        {
            get
            {
                return base.ShouldBeOnScreen && Visible;
            }
        }
    }
}
