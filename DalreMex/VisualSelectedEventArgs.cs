/*
 * Carries a selected 3D visual to handlers, together with the mouse event that chose it, a vector,
 * and an optional hit point, mesh position index and ray hit result, all set by the constructor.
 */
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace DalreMex
{
    public class VisualSelectedEventArgs : System.EventArgs
    {
        public Visual3D SelectedVisual { get; set; }
        public MouseEventArgs MouseButtonEventArgs { get; set; }
        public Vector3D Vector { get; set; }
        /// <summary>
        /// Point and PositionIndex are nullable, so handlers check HasValue before reading them.
        /// </summary>
        public Point3D? Point { get; set; }
        public int? PositionIndex { get; set; }
        public RayMeshGeometry3DHitTestResult Hit { get; set; }

        public VisualSelectedEventArgs(Visual3D selectedVisual, MouseEventArgs mouseButtonEventArgs, Vector3D vector, Point3D? point, int? positionIndex, RayMeshGeometry3DHitTestResult hit)
        {
            SelectedVisual = selectedVisual;
            MouseButtonEventArgs = mouseButtonEventArgs;
            Vector = vector;
            Point = point;
            PositionIndex = positionIndex;
            Hit = hit;
        }
    }
}
