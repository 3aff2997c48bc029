// Stand-in for the Transform3DTransformedEventArgs of the project's HelixToolkit.Wpf build (not served by any registry here).
using System;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class Transform3DTransformedEventArgs : EventArgs
    {
        public Transform3DTransformedEventArgs(Transform3D delta)
        {
            Delta = delta;
        }

        // The transform of the last drag step alone.
        public Transform3D Delta { get; }
    }
}
