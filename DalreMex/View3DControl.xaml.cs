/*
 * Lets a set of buttons announce a camera view by raising ViewChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for View3DControl.xaml: the camera view buttons.
    /// </summary>
    public partial class View3DControl : UserControl
    {
        public enum Views
        {
            FrontView,
            LeftView,
            RightView,
            LowerRightView,
            LowerLeftView,
            BackView,
            Center3D
        }

        public event Action<Views> ViewChanged;

        public View3DControl()
        {
            InitializeComponent();
        }

        private void ViewBn_Click(object sender, RoutedEventArgs e)
        {
            // Each button's Tag must be a string naming a Views member exactly. Enum.Parse throws
            // on any other text.
            ViewChanged?.Invoke((Views)Enum.Parse(typeof(Views), (string)((Button)sender).Tag));
        }
    }
}
