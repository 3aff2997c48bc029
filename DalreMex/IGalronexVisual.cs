using System;

namespace DalreMex
{
    /// <summary>
    /// Every 3D object of a case: a GalronexVisual3D or a VsiVisual.
    /// </summary>
    public interface IGalronexVisual
    {
        /// <summary>
        /// Members that let the viewport and revisions reach any case object.
        /// </summary>
        GalronexViewPort GalronexViewPort { get; }

        bool OnScreen { get; }

        void OnRevisionTransformed(EventArgs e);
    }
}
