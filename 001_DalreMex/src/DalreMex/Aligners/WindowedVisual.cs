using System.Collections.Specialized;
using HelixToolkit.Wpf;

namespace DalreMex.Aligners
{
    public class WindowedVisual : ClonedVisual3D, System.IDisposable
    {
        public WindowedVisual(IMirrorable galronexVisual3D)
        {
            GalronexVisual3D = (IMirrorable) galronexVisual3D.Model;
            Source = GalronexVisual3D.Model;
            var bracket = GalronexVisual3D as BracketGalronexVisual3D;
            if (bracket != null)
            {
                bracket.RevisedTransformationList.CollectionChanged += RevisedTransformationList_CollectionChanged;
                bracket.RevisionReset += bracket_RevisionReset;
            }
            var axis = GalronexVisual3D as ToothBoxGalronexVisual;
            if (axis != null)
            {
                axis.BoxUpdated += axis_BoxUpdated;
            }
            var attachment = GalronexVisual3D as AttachmentVsiVisual;
            if (attachment != null)
            {
                attachment.RevisionTransformed += Attachment_RevisionTransformed;
            }
            if (axis == null && bracket == null && attachment == null)
            {
                galronexVisual3D.RevisionTransformed += galronexVisual3D_RevisionTransformed;
            }
        }

        private void Attachment_RevisionTransformed(object sender, System.EventArgs e)
        {
            var attachment = GalronexVisual3D as AttachmentVsiVisual;
            Transform = attachment.SimulatedPreTreatmenTransform3D(0);
        }

        private void galronexVisual3D_RevisionTransformed(object sender, System.EventArgs e)
        {
            Transform = GalronexVisual3D.GetFinalTransform();
        }

        private void bracket_RevisionReset(object sender, System.EventArgs e)
        {
            var bracket = GalronexVisual3D as BracketGalronexVisual3D;
            if (bracket != null)
            {
                Transform = bracket.SimulatedPreTreatmenTransform3D(0);
                bracket.RevisedTransformationList.CollectionChanged += RevisedTransformationList_CollectionChanged;
            }
        }

        private void axis_BoxUpdated(object sender, System.EventArgs e)
        {
            var axis = GalronexVisual3D as ToothBoxGalronexVisual;
            if (axis != null)
            {
                Source = GalronexVisual3D.Model;
                OnSourceChanged();
                Transform = axis.SimulatedPreTreatmenTransform3D(0);
            }
        }

        private void RevisedTransformationList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var bracket = GalronexVisual3D as BracketGalronexVisual3D;
            if (bracket != null)
            {
                Transform = bracket.SimulatedPreTreatmenTransform3D(0);
            }
        }

        public IMirrorable GalronexVisual3D { get; set; }

        public void Dispose()
        {
            var bracket = GalronexVisual3D as BracketGalronexVisual3D;
            if (bracket != null) bracket.RevisedTransformationList.CollectionChanged -= RevisedTransformationList_CollectionChanged;
            var axis = GalronexVisual3D as ToothBoxGalronexVisual;
            if (axis != null) axis.BoxUpdated -= axis_BoxUpdated;
        }
    }
}
