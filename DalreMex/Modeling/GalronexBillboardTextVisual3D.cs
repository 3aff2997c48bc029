using DalreMex.Aligners;
using HelixToolkit.Wpf;

namespace DalreMex.Modeling
{
    /// <summary>
    /// A text label that belongs to another visual (its parent) and hovers with it.
    /// </summary>
    public class GalronexBillboardTextVisual3D : BillboardTextVisual3D
    {
        public GalronexBillboardTextVisual3D(object parent)
        {
            Owner = parent;
        }

        public object Owner { get; }

        public void GalronexViewPort_VisualHover(object sender, VisualSelectedEventArgs e)
        {
            // Owners that don't implement IHoverAction are not told. Hovering any other visual
            // reports false.
            var hoverAction = Owner as IHoverAction;
            hoverAction?.ChangeHover(Equals(e.SelectedVisual, this));
        }
    }
}
