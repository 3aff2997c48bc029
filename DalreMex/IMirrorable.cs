using System;
using System.Windows.Media.Media3D;

namespace DalreMex
{
    /// <summary>
    /// A visual that can be shown cloned in another viewport (WindowedVisual).
    /// </summary>
    public interface IMirrorable
    {
        ModelVisual3D Model { get; }

        event EventHandler<EventArgs> RevisionTransformed;

        /// <summary>
        /// Transform a clone copies. RevisionTransformed tells it when to read again.
        /// </summary>
        Transform3D GetFinalTransform();
    }
}
