using System.IO;
using System.Windows.Media.Media3D;
using DalreMex.Aligners;
using HelixToolkit.Wpf;
using DalreMex.Modeling;

namespace DalreMex
{
    /// <summary>
    /// Puts an attachment of the gallery on a tooth: the attachment STL is loaded, centred on the tooth and shown
    /// with its manipulators, so that the user drags it into place.
    /// </summary>
    public class AttachmentPositioner
    {
        public AttachmentVsiVisual Attachment { get; private set; }

        public AttachmentPositioner(string stlFile, GalronexViewPort viewport, ToothGalronexVisual3D tooth)
        {
            // The translation moves the attachment's bounds centre onto the tooth's bounds centre.
            // Example on X: tooth from 10 with size 8 has centre 14, attachment from 0 with size 2
            // has centre 1, so the shift is 13.
            var model = new StLReader().Read(stlFile);
            var toothBounds = tooth.Content.Bounds;
            var attachmentBounds = model.Bounds;
            var matrix = Matrix3D.Identity;
            matrix.Translate(new Vector3D(
                toothBounds.X + toothBounds.SizeX / 2 - (attachmentBounds.X + attachmentBounds.SizeX / 2),
                toothBounds.Y + toothBounds.SizeY / 2 - (attachmentBounds.Y + attachmentBounds.SizeY / 2),
                toothBounds.Z + toothBounds.SizeZ / 2 - (attachmentBounds.Z + attachmentBounds.SizeZ / 2)));

            Attachment = new AttachmentVsiVisual(Path.GetFileName(stlFile), tooth, viewport, viewport.CuttingPlaneGroup, model)
            {
                PreTreatmentTransform3D = new MatrixTransform3D(matrix),
                changedDirection = true
            };
            // The attachment is shown first, and its manipulators are added after that.
            Attachment.Show();
            Attachment.AddManipulatorToScreen();
        }
    }
}
