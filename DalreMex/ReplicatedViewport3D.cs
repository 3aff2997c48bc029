using System.Windows;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace DalreMex
{
    /// <summary>
    /// The side-by-side viewport: a HelixViewport3D whose camera follows the one of the viewport it is given.
    /// Its visuals are added by the caller.
    /// </summary>
    public class ReplicatedViewport3D : HelixViewport3D
    {
        private readonly HelixViewport3D _source;

        public ReplicatedViewport3D(HelixViewport3D source)
        {
            _source = source;
            // The handler is never removed, so the source keeps this viewport reachable while it
            // lives.
            _source.CameraChanged += Source_CameraChanged;
        }

        private void Source_CameraChanged(object sender, RoutedEventArgs e)
        {
            var from = _source.Camera as ProjectionCamera;
            var to = Camera as ProjectionCamera;
            // Skips cameras that aren't projection cameras, and a shared camera object, where
            // copying onto itself would change nothing.
            if (from == null || to == null || ReferenceEquals(from, to)) return;
            to.Position = from.Position;
            to.LookDirection = from.LookDirection;
            to.UpDirection = from.UpDirection;
        }
    }
}
