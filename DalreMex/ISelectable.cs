using System.Windows;
using System.Windows.Input;

namespace DalreMex
{
    /// <summary>
    /// A visual that reacts to selection in the viewport.
    /// </summary>
    public interface ISelectable
    {
        bool IsSelected { get; set; }

        /// <summary>
        /// Handlers exposed so checkbox and viewport events can be attached to them.
        /// </summary>
        void SingleObject_Checked(object sender, RoutedEventArgs e);

        void SingleObject_Unchecked(object sender, RoutedEventArgs e);

        void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e);

        void GalronexViewPort_AllDeselected(object sender, MouseEventArgs e);
    }
}
