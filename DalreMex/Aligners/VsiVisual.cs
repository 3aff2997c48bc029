/*
 * Base class for 3D visuals that sit under a parent ModelVisual3D in a GalronexViewPort. The
 * constructor stores the viewport, the parent and the model, then subscribes the instance to
 * viewport and view-model events according to which of ISelectable, IListable and IPaintable it
 * implements. Dispose removes those subscriptions and takes the visual off its parent. Hover and
 * opacity events lead to Paint, which rebuilds the front and back materials from the IPaintable
 * state. Read-only properties report mesh statistics from the first child of the visual's
 * Model3DGroup, and RevisionTransformed lets other objects follow this visual's revision
 * transform.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DalreMex.Extensions;
using HelixToolkit.Wpf;
using static DalreMex.TheModel;
using System.Windows.Media.Media3D;
using DalreMex.Modeling;
using Point3DCollection = System.Windows.Media.Media3D.Point3DCollection;

namespace DalreMex.Aligners
{
    public abstract class VsiVisual : ModelVisual3D, IDisposable, IGalronexVisual
    {
        public GalronexViewPort GalronexViewPort { get; set; }

        /// <summary>
        /// Requires ParentVisual to be set. It is true while this instance is one of the parent's
        /// direct children, which is the state AddVisualToScreen and RemoveFromScreen switch.
        /// </summary>
        public bool OnScreen => ParentVisual.Children.Contains(this);

        public ModelVisual3D ParentVisual { get; set; }

        public void RemoveFromScreen()
        {
            // The Contains check makes repeated calls harmless, so callers need not track whether
            // the visual is currently shown.
            if (ParentVisual.Children.Contains(this))
            {
                ParentVisual.Children.Remove(this);
            }
        }

        public void AddVisualToScreen()
        {
            // This is the same guard as in RemoveFromScreen: a second add is skipped.
            if (!ParentVisual.Children.Contains(this))
            {
                ParentVisual.Children.Add(this);
            }
        }

        protected VsiVisual(GalronexViewPort galronexViewPort, ModelVisual3D parentVisual, Model3D content)
        {
            Content = content;
            GalronexViewPort = galronexViewPort;
            ParentVisual = parentVisual;
            // The fields must be assigned before RunBehaviours, because the subscriptions it makes
            // read GalronexViewPort and its MainViewModel. Creating a visual therefore registers
            // it at once, and Dispose is the matching step that releases it.
            RunBehaviours();
        }
        private void RunBehaviours()
        {
            // Handlers are chosen by the runtime interfaces of the derived class, so a subclass
            // opts into selection, listing and painting just by implementing them. Dispose tests
            // the same interfaces to remove exactly these subscriptions.
            if(this is ISelectable)
            {
                GalronexViewPort.SingleObject.Checked += ((ISelectable)this).SingleObject_Checked;
                GalronexViewPort.SingleObject.Unchecked += ((ISelectable)this).SingleObject_Unchecked;
                GalronexViewPort.VisualSelected += ((ISelectable)this).GalronexViewPort_VisualSelected;
                GalronexViewPort.AllDeselected += ((ISelectable)this).GalronexViewPort_AllDeselected;
            }
            if (this is IListable)
            {
                GalronexViewPort.MainViewModel.VsiList.Add(this);
            }
            if (this is IPaintable)
            {
                GalronexViewPort.VisualHover += ((IPaintable)this).GalronexViewPort_VisualHover;
                GalronexViewPort.MainViewModel.OpacityChanged += ((IPaintable)this).MainViewModel_OpacityChanged;
            }
        }

        /// <summary>
        /// Tints shared with derived classes for the selected, selected-and-hovered and hovered
        /// states.
        /// </summary>
        protected static readonly Color ToothSelected = Color.FromRgb(217, 255, 219);
        protected static readonly Color ToothSelectedHover = Color.FromRgb(179, 255, 183);
        protected static readonly Color ToothHover = Color.FromRgb(202, 255, 248);

        public Point3DCollection Positions
        {
            get
            {
                // Positions and Geometry read only the first child of the Model3DGroup from
                // Visual3DModel. They yield null when that model is not a group, and First throws
                // if the group is empty.
                var content = Visual3DModel as Model3DGroup;
                var geometryModel3D = content?.Children.First();
                return geometryModel3D?.ToGeometryModel3D().Geometry
                    .ToMeshGeometry3D().Positions;
            }
        }

        public Geometry3D Geometry
        {
            get
            {
                var content = Visual3DModel as Model3DGroup;
                var geometryModel3D = content?.Children.First();
                return geometryModel3D?.ToGeometryModel3D().Geometry;
            }
        }

        /// <summary>
        /// The centre of the content's bounding box is mapped through this visual's own Transform,
        /// so it moves with the visual instead of staying in model coordinates.
        /// </summary>
        public Point3D Center => Transform.Transform(Content.Bounds.GetCenter());

        public int TotalPositions
        {
            get
            {
                // The result is -1 when the model is not a Model3DGroup.
                var content = Visual3DModel as Model3DGroup;
                if (content != null)
                {
                    var geometryModel3D = content.Children.First();
                    return geometryModel3D.ToGeometryModel3D().Geometry
                        .ToMeshGeometry3D().Positions.Count;
                }
                return -1;
            }
        }
        public int DistinctPositions
        {
            get
            {
                // Distinct compares Point3D values, so a vertex repeated for several triangles
                // counts once. For example, two triangles stored as six positions that share an
                // edge give TotalPositions 6 and DistinctPositions 4.
                var content = Visual3DModel as Model3DGroup;
                if (content != null)
                {
                    var geometryModel3D = content.Children.First();
                    return geometryModel3D.ToGeometryModel3D().Geometry
                        .ToMeshGeometry3D().Positions.Distinct().Count();
                }
                return -1;
            }
        }

        /// <summary>
        /// Cache for TotalDistance. It stays null until the first successful computation; after
        /// that the stored value is returned without reading the mesh again.
        /// </summary>
        private int? _totalDistance { get; set; }

        public int TotalDistance
        {
            get
            {
                // When the model is not a group nothing is cached and -1 is returned, so a later
                // call tries again.
                if (!_totalDistance.HasValue)
                {
                    
                    var content = Visual3DModel as Model3DGroup;
                    if (content != null)
                    {
                        var geometryModel3D = content.Children.First();
                        var positions = geometryModel3D.ToGeometryModel3D().Geometry
                            .ToMeshGeometry3D().Positions;

                        double disSum = 0;

                        for (int i = 0; i < positions.Count - 2; i++)
                        {
                            var a = positions[i];
                            var b = positions[i + 1];
                            // Each step is rounded to four decimals before summing, and the int
                            // cast truncates the sum. For example, steps of 1.23456 and 2.5 give
                            // 1.2346 + 2.5 = 3.7346, which is stored as 3.
                            var dis = Math.Round(Point3DExtensions.DistanceTo(a, b),4);

                            disSum += dis;
                        }
                        _totalDistance = (int)disSum;
                    }
                }
                return _totalDistance ?? -1;
            }
        }
        public void Paint()
        {
            // Paint expects the instance to implement IPaintable. A set Material takes precedence
            // over Color, and Opacity is applied in both cases.
            var paintable = this as IPaintable;

            if (Content == null)
            {
                return;
            }
            if (paintable.Material != null)
            {
                // The material is cloned so that the opacity change leaves the IPaintable's own
                // Material untouched. One clone is then shared as front and back material by every
                // geometry it is assigned to.
                var cmat = paintable.Material.Clone();
                MaterialHelper.ChangeOpacity(cmat, paintable.Opacity);
                // Content may be a single GeometryModel3D or a Model3DGroup. In a group, only
                // direct children that are geometry models are painted; nested groups are not
                // visited.
                if (Content?.ToGeometryModel3D() != null)
                {
                    Content.ToGeometryModel3D().Material = cmat;
                    Content.ToGeometryModel3D().BackMaterial = cmat;
                }
                else if (Content is Model3DGroup)
                {
                    var group = Content as Model3DGroup;
                    foreach (var item in group.Children)
                    {
                        var itemgm = item.ToGeometryModel3D();
                        if (itemgm != null)
                        {
                            itemgm.Material = cmat;
                            itemgm.BackMaterial = cmat;
                        }
                    }
                }
            }
            else
            {
                if (Content != null)
                {
                    if (Content.ToGeometryModel3D()!=null)
                    {
                        Content.ToGeometryModel3D().Material = MaterialHelper.CreateMaterial(
                       paintable.Color, paintable.Opacity);
                        Content.ToGeometryModel3D().BackMaterial = Content.ToGeometryModel3D().Material;
                    }
                    else
                    {
                        var group = Content as Model3DGroup;
                        if (group != null)
                        {
                            foreach (var item in group.Children)
                            {
                                var itemgm = item.ToGeometryModel3D();
                                if (itemgm != null)
                                {
                                    // Without a Material, a new material is built from Color and
                                    // Opacity for each child, and the back face reuses the same
                                    // instance as the front face.
                                    itemgm.Material = MaterialHelper.CreateMaterial(
                                    paintable.Color, paintable.Opacity);
                                    itemgm.BackMaterial = itemgm.Material;
                                }
                            }
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Every IPaintable visual receives VisualHover for every hover, so the non-matching branch
        /// is what clears the hover state on all visuals other than e.SelectedVisual.
        /// </summary>
        public void GalronexViewPort_VisualHover(object sender, VisualSelectedEventArgs e)
        {
            
            var paintable = this as IPaintable;
            if (Equals(this, e.SelectedVisual))
            {
                // IHoverAction implementers set their hover state through ChangeHover; other
                // visuals only have IsHover set.
                if (this is IHoverAction)
                {
                    var hoverAction = this as IHoverAction;
                    hoverAction.ChangeHover(true);
                }
                else
                {
                    paintable.IsHover = true;
                }
                Paint();
            }
            else
            {
                if (this is IHoverAction)
                {
                    var hoverAction = this as IHoverAction;
                    hoverAction.ChangeHover(false);
                }
                else
                {
                    paintable.IsHover = false;
                }

                // Repainting here as well is what removes the hover tint from the visual that was
                // previously hovered.
                Paint();
            }
        }

        /// <summary>
        /// Paint reads opacity from IPaintable itself, so the event arguments are not needed.
        /// </summary>
        public void MainViewModel_OpacityChanged(object sender, OpacityEventArgs e)
        {
            Paint();
        }

        public virtual void Dispose()
        {
            // Each handler added in RunBehaviours is removed here, so the viewport and view model
            // drop their references to this visual before it leaves the screen.
            if (this is ISelectable)
            {
                GalronexViewPort.SingleObject.Checked -= ((ISelectable)this).SingleObject_Checked;
                GalronexViewPort.SingleObject.Unchecked -= ((ISelectable)this).SingleObject_Unchecked;
                GalronexViewPort.VisualSelected -= ((ISelectable)this).GalronexViewPort_VisualSelected;
                GalronexViewPort.AllDeselected -= ((ISelectable)this).GalronexViewPort_AllDeselected;
            }
            if (this is IListable)
            {
                GalronexViewPort.MainViewModel.VsiList.Remove(this);
            }
            if (this is IPaintable)
            {
                GalronexViewPort.VisualHover -= ((IPaintable)this).GalronexViewPort_VisualHover;
                GalronexViewPort.MainViewModel.OpacityChanged -= ((IPaintable)this).MainViewModel_OpacityChanged;
            }
            if (OnScreen)
            {
                RemoveFromScreen();
            }
        }


        public abstract Arches Arch { get; }

        public event EventHandler<EventArgs> RevisionTransformed;

        public void OnRevisionTransformed(EventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the invocation on the same
            // handler list, even if a subscriber is removed in between.
            var handler = RevisionTransformed;
            handler?.Invoke(this, e);
        }

        public void ShowOptions()
        {
            // The revise setup panel is shown only in Expert mode, while the delete-attachment
            // button is made visible in either mode.
            if (GalronexViewPort.MainWindow.Expert)
            {
                GalronexViewPort.MainWindow.ReviseSetupControl.Visibility = Visibility.Visible;
            }
            GalronexViewPort.MainWindow.ReviseSetupControl.DeleteAttachmentBn.Visibility = Visibility.Visible;
        }
    }
}
