/*
 * Shows a Helix ClonedVisual3D copy of another visual's model and keeps the copy's Transform in
 * step with that model. The constructor subscribes to bracket, tooth-box, attachment or general
 * revision events depending on the model's type. Each handler then resets Transform, mostly to the
 * model's pre-treatment transform for section 0. Children whose names are listed in IgnoredNames
 * are pruned from the clone whenever the source changes or the list is replaced.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Media.Media3D;
using DalreMex.Modeling;
using HelixToolkit.Wpf;

namespace DalreMex.Aligners
{
    public class WindowedVisual : ClonedVisual3D, System.IDisposable
    {
        public WindowedVisual(IMirrorable galronexVisual3D)
        {
            // The stored GalronexVisual3D is the argument's Model cast to IMirrorable, and the
            // clone's Source is in turn that object's Model.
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
            // Only models that are none of the three types fall back to RevisionTransformed on the
            // constructor argument itself, whose handler applies GetFinalTransform.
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
                // After the box changes, Source is reassigned and OnSourceChanged is run so the
                // clone reflects the updated model with ignored children pruned again. Only then
                // is the transform reapplied.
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

        /// <summary>
        /// Names of the source's child visuals that are not shown in the clone.
        /// </summary>
        public List<string> IgnoredNames
        {
            get { return _ignoredNames; }
            set
            {
                _ignoredNames = value;
                RemoveIgnored(Source, this);
            }
        }

        private List<string> _ignoredNames = new List<string>();

        protected override void OnSourceChanged()
        {
            base.OnSourceChanged();
            RemoveIgnored(Source, this);
        }

        /// <summary>
        /// Walks the source and clone trees in parallel and relies on matching child indexes, which
        /// is why a level whose child counts differ is left untouched. Iterating backwards stops
        /// RemoveAt from shifting children not yet visited. For example, with source children A, B,
        /// C and B ignored: C is recursed into, clone index 1 is removed, then A is recursed into.
        /// </summary>
        private void RemoveIgnored(Visual3D source, Visual3D clone)
        {
            var sourceChildren = (source as ModelVisual3D)?.Children;
            var cloneChildren = (clone as ModelVisual3D)?.Children;
            if (sourceChildren == null || cloneChildren == null || sourceChildren.Count != cloneChildren.Count)
                return;
            for (var i = sourceChildren.Count - 1; i >= 0; i--)
            {
                if (IgnoredNames.Contains(AttachedProperties.GetName(sourceChildren[i])))
                    cloneChildren.RemoveAt(i);
                else
                    RemoveIgnored(sourceChildren[i], cloneChildren[i]);
            }
        }

        /// <summary>
        /// Removes the bracket and tooth-box subscriptions made in the constructor.
        /// </summary>
        public void Dispose()
        {
            var bracket = GalronexVisual3D as BracketGalronexVisual3D;
            if (bracket != null) bracket.RevisedTransformationList.CollectionChanged -= RevisedTransformationList_CollectionChanged;
            var axis = GalronexVisual3D as ToothBoxGalronexVisual;
            if (axis != null) axis.BoxUpdated -= axis_BoxUpdated;
        }
    }
}
