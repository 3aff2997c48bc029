/*
 * A ModelVisual3D that mirrors one section of a GalronexVisual3D by taking its Transform from
 * SimulatedPreTreatmenTransform3D(Section). It recomputes that transform when the source's revised
 * transformation list changes or its transformations are reset. Viewport hover and selection
 * events that hit this replica are raised again with the source visual in its place, so handlers
 * see the source and not the replica.
 */
using DalreMex.Modifications;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    class ReplicatedModelVisual3D : ModelVisual3D, IClickable
    {
        public GalronexVisual3D GalronexVisual3D { get; set; }
        public GalronexContextMenu GalronexContextMenu{ get; private set; }
        public int Section;
        public ReplicatedModelVisual3D( GalronexVisual3D galronexVisual3D, int section) {

            GalronexVisual3D = galronexVisual3D;
            Section = section;
            // Transform is not set here, so it keeps its default until the first list change or
            // reset.
            GalronexVisual3D.RevisedTransformationList.CollectionChanged += new NotifyCollectionChangedEventHandler(RevisedTransformationList_CollectionChanged);
            GalronexVisual3D.TransformationsResseted += new EventHandler<EventArgs>(GalronexVisual3D_TransformationsResseted);
            GalronexVisual3D.GalronexViewPort.VisualHover += new EventHandler<VisualSelectedEventArgs>(GalronexViewPort_VisualHover);
            GalronexVisual3D.GalronexViewPort.VisualSelected += new EventHandler<VisualSelectedEventArgs>(GalronexViewPort_VisualSelected);

        }

        private void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e) {
            if (object.Equals(e.SelectedVisual, this))
            {
                // The replica is swapped for its source, while the mouse args, vector, point,
                // position index and hit pass through unchanged.
                GalronexVisual3D.GalronexViewPort.OnVisualSelected(GalronexVisual3D, e.MouseButtonEventArgs, e.Vector, e.Point, e.PositionIndex, e.Hit);
            }

        }

        private void GalronexViewPort_VisualHover(object sender, VisualSelectedEventArgs e) {
            if (object.Equals(e.SelectedVisual, this))
            {
                GalronexVisual3D.GalronexViewPort.OnVisualHover(GalronexVisual3D, e.MouseButtonEventArgs, e.Vector, e.Point, e.PositionIndex, e.Hit);
            }
        }

        private void GalronexVisual3D_TransformationsResseted(object sender, EventArgs e){
            // The handler is attached to RevisedTransformationList again, and the transform is
            // then recomputed at once; null event args are harmless because the handler never
            // reads its arguments.
            GalronexVisual3D.RevisedTransformationList.CollectionChanged += new NotifyCollectionChangedEventHandler(RevisedTransformationList_CollectionChanged);
            RevisedTransformationList_CollectionChanged(sender, null);
        }



        void RevisedTransformationList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e){
            Transform = GalronexVisual3D.SimulatedPreTreatmenTransform3D(Section);
        }

    }
}
