namespace DalreMex.Modeling
{
    public partial class BracketMeasurementArrow
    {
        /// <summary>
        /// Highlights the arrow while the mouse is over it, unless it is being dragged.
        /// </summary>
        private void Viewport_VisualHover(object sender, VisualSelectedEventArgs e)
        {
            if (Selected) return;
            var visual = e.SelectedVisual;
            // Children.Contains checks direct children only, so hovering a deeper descendant
            // removes the highlight.
            RefreshTube(visual != null && (Equals(visual, this) || Children.Contains(visual)));
        }
    }
}
