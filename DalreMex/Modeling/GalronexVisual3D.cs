/*
 * Abstract base for the mesh objects shown in a Helix/WPF 3D viewport. It holds each object's
 * stack of revision transforms, its selection, hover and note state, and the colour and opacity it
 * is painted with. The constructor wires the object to viewport, view-model and revise-control
 * events, and Dispose detaches the viewport, view-model and revise-control handlers again.
 * Transform clicks either compose into OriginalTransform3D (section 0) or push a baked entry onto
 * RevisedTransformationList (section 100 and up). Show, undo, reset and the menu toggles then
 * assign FinalTransform3D to Transform. Paint derives a material from Color and Opacity, both of
 * which read shared state on MainWindow.MainViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using DalreMex.ALB;
using DalreMex.Aligners;
using DalreMex.Extensions;
using DalreMex.Modifications;
using TorviLio;
using DynamicProperty;
using global::Modeling;
using HelixToolkit.Wpf;
using Application = System.Windows.Application;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using IPaintable = DalreMex.Aligners.IPaintable;
using ITransformable = DalreMex.Aligners.ITransformable;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;
using Model3D = System.Windows.Media.Media3D.Model3D;
using ModelVisual3D = System.Windows.Media.Media3D.ModelVisual3D;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Transform3D = System.Windows.Media.Media3D.Transform3D;
using Transform3DGroup = System.Windows.Media.Media3D.Transform3DGroup;

namespace DalreMex.Modeling
{
    /// <summary>
    /// Base for every selectable, paintable model piece; subclasses such as teeth and brackets
    /// override FinalTransform3D, Paint, Opacity and the selection handlers to add their own
    /// behaviour.
    /// </summary>
    public abstract class GalronexVisual3D : ModelVisual3D, IDisposable, ISelectable, IClickable, IListable, IId,
        IGalronexVisual, IMirrorable, ITransformable, IPaintable
    {
        // ReSharper disable once FieldCanBeMadeReadOnly.Global
        public GalronexContextMenu _galronexContextMenu;

        /// <summary>
        /// Starts as an identity MatrixTransform3D. Transform clicks made while the section is 0
        /// are composed into it, and OriginalCenter maps the mesh centre through it.
        /// </summary>
        public Transform3D OriginalTransform3D { get; set; }

        public Transform3D ResetTransform3D { get; set; }

        /// <summary>
        /// Reads FinalTransform3D as it would be for the given section with post mode off, then
        /// restores both values. Section lives on the shared ModelStatus, so anything reading it
        /// during the FinalTransform3D call sees the temporary section.
        /// </summary>
        public Transform3D SimulatedPreTreatmenTransform3D(int section = 0)
        {
            var a = SimulatePostMode;

            SimulatePostMode = false;
            var b = MainViewModel.ModelStatus.Section;
            MainViewModel.ModelStatus.Section = section;
            var revision = FinalTransform3D;
            MainViewModel.ModelStatus.Section = b;
            SimulatePostMode = a;
            return revision;
        }

        /// <summary>
        /// Raised only through OnRevisionTransformed; nothing in this class calls that on its own.
        /// </summary>
        public event EventHandler<EventArgs> RevisionTransformed;

        /// <summary>
        /// Restarts the shared GumTimer, but only when this arch has a base visual and that base
        /// should currently be on screen.
        /// </summary>
        public void DelayGum()
        {
            if (MyBase != null && MyBase.ShouldBeOnScreen)
            {
                MainViewModel.GumTimer.Stop();
                MainViewModel.GumTimer.Start();
            }
        }

        /// <summary>
        /// Recomputed on every access by scanning AllVisuals; returns null when the arch has no
        /// BaseGalronexVisual3D.
        /// </summary>
        public BaseGalronexVisual3D MyBase => AllVisuals.OfType<BaseGalronexVisual3D>()
                                                     .FirstOrDefault(p => p.ParentTheModel.Arch == ParentTheModel.Arch);

        public MainWindow MainWindow => Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// Mesh bounds centre mapped through the live Transform; GetNewTransform3D uses it as the
        /// rotation pivot, so rotations turn the object about where it currently sits.
        /// </summary>
        public Point3D Center => Transform.Transform(Content.Bounds.GetCenter());

        public Point3D NotTransformedCenter => Content.Bounds.GetCenter();

        public Point3D OriginalCenter => OriginalTransform3D.Transform(Content.Bounds.GetCenter());

        public int Index { get; private set; }

        /// <summary>
        /// Undo stack of revisions. The constructor and ResetTransformations seed it with one empty
        /// group, and each AddRevision pushes an entry holding a single matrix baked from the
        /// previous top plus the new step.
        /// </summary>
        public ObservableCollection<Transform3DGroup> RevisedTransformationList { get; set; }

        public List<Transform3DGroup> RedoTransformationList { get; set; }

        public TheModel ParentTheModel { get; set; }

        public GalronexViewPort GalronexViewPort { get; set; }

        public bool MaxSection => MainViewModel.ModelStatus.Section == MainWindow.MainViewModel.ModelStatus.MaxSection;

        public bool MaxVersion => ParentTheModel.Version == MainWindow.MainViewModel.ModelStatus.MaxVersion;

        public bool IsSelected { get; set; }

        public bool IsHover { get; set; }

        public virtual bool Editable => true;

        /// <summary>
        /// The getter falls back to a new empty group when Last() throws, for example on an empty
        /// list. That fallback is not stored, so children added to it are lost. The setter
        /// overwrites the top entry and throws on an empty list.
        /// </summary>
        public Transform3DGroup LastRevision
        {
            get
            {
                try
                {
                    return RevisedTransformationList.Last();
                }
                catch (Exception)
                {
                    return new Transform3DGroup();
                }
            }
            set { RevisedTransformationList[RevisedTransformationList.Count - 1] = value; }
        }

        /// <summary>
        /// True when the top revision has any child or the note has visible text. After one
        /// AddRevision the top entry holds one MatrixTransform3D, so this becomes true.
        /// </summary>
        public bool HasRevision
        {
            get
            {
                if (LastRevision.Children.Count == 0 && !HasNote)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// The menu counts as showable only if at least one MenuItem in it is not Collapsed; items
        /// that are not MenuItems are ignored.
        /// </summary>
        public bool CanShowContextMenu => _galronexContextMenu != null &&
                                          _galronexContextMenu.Items.Cast<object>()
                                                           .Select(item => item as MenuItem)
                                                           .Any(mi => mi != null && mi.Visibility != Visibility.Collapsed);

        public string Note { get; private set; }

        /// <summary>
        /// A whitespace-only note counts as no note, because the text is trimmed before its length
        /// is tested.
        /// </summary>
        public bool HasNote => Note.Trim().Length != 0;

        public virtual Material Material { get; set; }

        /// <summary>
        /// The checks run in priority order, so earlier rules win. Outside expert mode every object
        /// is ToothNormal. A revised, unselected object shows the revision tint whenever the
        /// viewport shows doctor's transformations, even if it is not editable. Non-editable
        /// objects otherwise stay normal. Next come selection (with hover), then hover (with note),
        /// then the note tint.
        /// </summary>
        public virtual Color Color
        {
            get
            {
                if (!MainWindow.Expert)
                    return ToothNormal;
                if (HasRevision && !IsSelected && GalronexViewPort.ShowDoctorsTransformation)
                    return IsHover ? ToothWithPrevousTransformHover : ToothWithPrevousTransform;
                if (!Editable)
                    return ToothNormal;
                if (IsSelected)
                    return IsHover ? ToothSelectedHover : ToothSelected;
                if (IsHover)
                    return HasNote ? ToothWithNoteHover : ToothHover;
                return HasNote ? ToothWithNote : ToothNormal;
            }
        }

        /// <summary>
        /// Hands out the menu only when CanShowContextMenu holds; otherwise it is null, which
        /// SelectVisual passes on to the viewport.
        /// </summary>
        public GalronexContextMenu GalronexContextMenu => CanShowContextMenu ? _galronexContextMenu : null;

        /// <summary>
        /// Toggled here only inside SimulatedPreTreatmenTransform3D, which forces it to false and
        /// restores it afterwards.
        /// </summary>
        public bool SimulatePostMode = false;

        /// <summary>
        /// MainViewModel is assigned first, because later steps and the handlers they attach read
        /// it. CreateContextMenu is virtual, so a subclass override runs before that subclass's own
        /// constructor body has set its fields.
        /// </summary>
        protected GalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content)
        {
            ObjectId = Guid.NewGuid().ToString();
            BoundsPerTransform = new Dictionary<Matrix3D, Rect3D>();
            MainViewModel = MainWindow.MainViewModel;
            OriginalTransform3D = new MatrixTransform3D();
            ResetTransform3D = new MatrixTransform3D();
            RevisedTransformationList = new ObservableCollection<Transform3DGroup>
            {
                new Transform3DGroup()
            };

            Note = "";
            Index = index;
            ParentTheModel = parentTheModel;
            Transformed += GalronexVisual3D_Transformed;
            GalronexViewPort = galronexViewPort;
            // Both menu handlers are found by the item's label text, so renaming that menu item
            // breaks this lookup.
            GalronexViewPort.GalronexContextMenu.GetMenuItem("Show Doctor's Transformations").Checked +=
                ShowPreviousTransformations_Checked;
            GalronexViewPort.GalronexContextMenu.GetMenuItem("Show Doctor's Transformations").Unchecked +=
                ShowPreviousTransformations_UnChecked;
            GalronexViewPort.SingleObject.Checked += SingleObject_Checked;
            GalronexViewPort.SingleObject.Unchecked += SingleObject_Unchecked;
            Content = content;
            // DistinctPositions is a deferred LINQ query, so each enumeration runs Distinct over
            // the positions again rather than reading a stored list.
            if (Geometry != null)
                if (Geometry.Positions != null)
                    DistinctPositions = Geometry.Positions.Distinct();
            GalronexViewPort.VisualSelected += GalronexViewPort_VisualSelected;
            GalronexViewPort.AllDeselected += galronexViewPort_AllDeselected;
            GalronexViewPort.VisualHover += GalronexViewPort_VisualHover;
            GalronexViewPort.KeyDown += GalronexViewPort_KeyDown;
            GalronexViewPort.MouseLeftButtonDown += GalronexViewPortOnMouseLeftButtonDown;
            CreateContextMenu();
            MainWindow.MainViewModel.OpacityChanged += MainViewModel_OpacityChanged;
            GalronexViewPort.InvisibleModeChanged += GalronexViewPort_InvisibleModeChanged;
            MainWindow.ReviseSetupControl.TransformClick += ReviseSetupControl_TransformClick;

            MainWindow.ReviseSetupControl.ResetTransformations +=
                ReviseSetupControl_ResetTransformations;

            MainWindow.ReviseSetupControl.UndoTransformationClick +=
                ReviseSetupControl_UndoTransformationClick;
        }


        public IEnumerable<Point3D> DistinctPositions { get; set; }

        public MeshGeometry3D Geometry => this.ToMeshGeometry3D();

        /// <summary>
        /// Clearing IsHidden before Show lets Show put the object back into the scene if its arch
        /// opacity allows it.
        /// </summary>
        protected void SingleObject_Unchecked(object sender, RoutedEventArgs e)
        {
            IsHidden = false;
            Show();
        }

        /// <summary>
        /// Linear scan of the viewport's on-screen visuals on every read.
        /// </summary>
        public bool OnScreen => GalronexViewPort.GalronexScreenVisuals().Any(p => Equals(p, this));

        public bool Visible => OnScreen;

        /// <summary>
        /// Paints the visual with the given opacity instead of its arch's.
        /// </summary>
        public void Fade(double opacity)
        {
            // Only the opacity differs from Paint; the colour still comes from Color, and the next
            // Paint call replaces this material.
            var model = Content?.ToGeometryModel3D();
            if (model == null) return;
            model.Material = MaterialHelper.CreateMaterial(Color, opacity);
            model.BackMaterial = model.Material;
        }


        /// <summary>
        /// When single-object mode is switched on, every unselected, on-screen visual leaves the
        /// scene. The exception is a bracket, axis or box whose tooth is selected, so the selected
        /// tooth keeps its attachments visible.
        /// </summary>
        protected virtual void SingleObject_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsSelected)
                if (OnScreen)
                {
                    var b = this as BracketGalronexVisual3D;

                    if (b != null)
                        if (b.MyTooth.IsSelected)
                            return;

                    var c = this as AxisToothGalronexVisual3D;
                    if (c != null)
                        if (c.MyTooth.IsSelected)
                            return;

                    var d = this as ToothBoxGalronexVisual;
                    if (d != null)
                        if (d.MyTooth.IsSelected)
                            return;

                    // IsHidden records the removal so that unchecking single-object mode restores
                    // the object through Show.
                    IsHidden = true;
                    MainWindow.MainViewModel.Model.Children.Remove(this);
                }
        }

        protected void ReviseSetupControl_UndoTransformationClick(object sender, EventArgs e)
        {
            if (IsSelected)
                UndoRevision();
        }


        /// <summary>
        /// Pops the newest entry when there is more than one. With a single entry it replaces that
        /// entry with an empty group, so the list never becomes empty. For example, [empty, A, B]
        /// becomes [empty, A], and [X] becomes [empty].
        /// </summary>
        public void UndoRevision()
        {
            if (RevisedTransformationList.Count > 1)
                RevisedTransformationList.Remove(RevisedTransformationList.Last());
            else
                LastRevision = new Transform3DGroup();
            // Reapplies the transform so the scene reflects the undone step at once.
            Transform = FinalTransform3D;
        }

        private void GalronexVisual3D_Transformed(object sender, TransformEventArgs e)
        {
        }

        /// <summary>
        /// Both the checked and unchecked handlers recompute the transform the same way; any
        /// difference comes from FinalTransform3D reading the current menu state.
        /// </summary>
        private void ShowPreviousTransformations_Checked(object sender, RoutedEventArgs e)
        {
            Transform = FinalTransform3D;
        }

        private void ShowPreviousTransformations_UnChecked(object sender, RoutedEventArgs e)
        {
            Transform = FinalTransform3D;
        }

        /// <summary>
        /// Finds the revision entry whose first item carries this model's version as an
        /// invariant-culture string, which avoids culture-dependent number formatting. It then
        /// scans the entry's second item for a record matching this file name (without folder) and
        /// index, stores its RevisionsCollection, and appends the resulting transform to the top
        /// revision.
        /// </summary>
        private void LookForPreviousRevision()
        {
            var previousArchRevisions = MainWindow.MainViewModel.Revisions.FirstOrDefault(p =>
                                                                                              p.Value.FirstOrDefault() !=
                                                                                              null &&
                                                                                              p.Value.FirstOrDefault().
                                                                                                Value ==
                                                                                              ParentTheModel.Version.
                                                                                                  ToString(
                                                                                                      CultureInfo.
                                                                                                          InvariantCulture));

            // Needs at least two items because the per-object records are read from index 1.
            if (previousArchRevisions.Value == null || previousArchRevisions.Value.Count < 2)
                return;
            var he = previousArchRevisions.Value[1];
            foreach (var revision in he.ExtendedProperties)
            {
                if (revision.ExtendedProperties["Filename"].Value == Path.GetFileName(ParentTheModel.Path))
                    if (revision.ExtendedProperties["Index"].Value == Index.ToString(CultureInfo.InvariantCulture))
                    {
                        PreviousRevision = revision.ExtendedProperties["RevisionsCollection"].ExtendedProperties;
                        LastRevision.Children.Add(PrevoiusTransform);
                    }
            }
        }

        public SmartProperty PreviousRevision { get; set; }

        /// <summary>
        /// Resolution order: a stored PreviousRevision's first property whose name starts with
        /// "Transform". Otherwise, for a tooth, the ToothRevision of its most recently saved
        /// previous setup; for a bracket, the BracketRevision of its tooth's "Setup 1". Identity is
        /// returned if none of these applies. A stored PreviousRevision without a Transform
        /// property goes straight to identity and does not fall back to the setups.
        /// </summary>
        public Transform3D PrevoiusTransform
        {
            get
            {
                if (PreviousRevision != null)
                {
                    var transform =
                        PreviousRevision.Properties.FirstOrDefault(p => p.Name.StartsWith("Transform"));

                    if (transform != null)
                        return transform.ExtendedProperties.ToTransform3D();
                }
                else
                {
                    var t = this as ToothGalronexVisual3D;
                    if (t != null && this is ToothGalronexVisual3D && t.PreviousSetups != null && t.PreviousSetups.Count > 0)
                    {
                        // Sorting by SavedDate descending and taking the first picks the latest
                        // setup, whatever the dictionary's key order is.
                        var takeTaArag = t.PreviousSetups.OrderByDescending(p => p.Value.SavedDate).Select(p => p.Value).FirstOrDefault();


                        if (takeTaArag != null)
                            return new MatrixTransform3D(takeTaArag.ToothRevision);
                    }

                    var k = this as BracketGalronexVisual3D;

                    if (k != null && this is BracketGalronexVisual3D && k.MyTooth.PreviousSetups != null && k.MyTooth.PreviousSetups.Count > 0)
                    {
                        var setup = k.MyTooth.PreviousSetups["Setup 1"];

                        if (setup.BracketRevision != null)
                        {
                            return new MatrixTransform3D(setup.BracketRevision.Value);
                        }
                    }
                }
                return Transform3D.Identity;
            }
        }

        /// <summary>
        /// Every visual receives the reset click; only selected ones clear their revisions.
        /// </summary>
        public virtual void ReviseSetupControl_ResetTransformations(object sender, EventArgs e)
        {
            if (IsSelected)
            {
                ResetTransformations();
                Transform = FinalTransform3D;
            }
        }

        public event EventHandler<EventArgs> TransformationsResseted;

        protected virtual void OnTransformationsResseted()
        {
            var handler = TransformationsResseted;
            handler?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Builds the ALB record from the parent model, index and the mesh normals, positions and
        /// triangle indices of Content; only these members are set here.
        /// </summary>
        public AlbFile ToAlb()
        {
            var mv = new AlbFile
            {
                ParentTheModel = ParentTheModel,
                Index = Index,
                Geometry = new MainWindow.GalronexGeometry
                {
                    Normals = Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Normals,
                    Positions = Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions,
                    Triangles = Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().TriangleIndices
                }
            };
            return mv;
        }

        public event EventHandler<EventArgs> RevisionReset;

        /// <summary>
        /// A new collection replaces the old one, so handlers attached to the old
        /// ObservableCollection's change events stay on the old instance. RevisionReset fires
        /// before Transform is reapplied, and TransformationsResseted fires after, so only the
        /// second group of listeners sees the reset transform.
        /// </summary>
        public void ResetTransformations()
        {
            RevisedTransformationList = new ObservableCollection<Transform3DGroup>
            {
                new Transform3DGroup()
            };

            OnRevisionReset();
            Transform = FinalTransform3D;
            OnTransformationsResseted();
        }

        /// <summary>
        /// A left-button press with left Shift held on a selected object reports the
        /// viewport-relative position through PointCaptured.
        /// </summary>
        protected void GalronexViewPortOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsSelected && Keyboard.IsKeyDown(Key.LeftShift))
                OnPointCaptured(e.GetPosition(GalronexViewPort));
        }

        protected void GalronexViewPort_KeyDown(object sender, KeyEventArgs e)
        {
        }

        protected void GalronexViewPort_InvisibleModeChanged(object sender, InvisibleModeEventArgs e)
        {
            Paint();
        }

        /// <summary>
        /// In this base class the result depends only on LastRevision: it is combined with an
        /// identity matrix transform, so its value equals the top revision's matrix.
        /// </summary>
        public virtual Transform3D FinalTransform3D => Transform3DHelper.CombineTransform(new MatrixTransform3D(),
                                                                                          LastRevision);

        #region ISelectable

        /// <summary>
        /// The explicit interface members forward to the protected handlers, so the interfaces can
        /// invoke them while subclasses keep overriding the protected versions.
        /// </summary>
        void ISelectable.SingleObject_Checked(object sender, RoutedEventArgs e)
        {
            SingleObject_Checked(sender, e);
        }

        void ISelectable.SingleObject_Unchecked(object sender, RoutedEventArgs e)
        {
            SingleObject_Unchecked(sender, e);
        }

        #endregion ISelectable

        #region IPaintable

        void IPaintable.GalronexViewPort_VisualHover(object sender, VisualSelectedEventArgs e)
        {
            GalronexViewPort_VisualHover(sender, e);
        }

        void IPaintable.MainViewModel_OpacityChanged(object sender, OpacityEventArgs e)
        {
            MainViewModel_OpacityChanged(sender, e);
        }

        /// <summary>
        /// Any change to the arch opacities repaints this object, since Opacity and
        /// ShouldBeOnScreen both read those values.
        /// </summary>
        protected void MainViewModel_OpacityChanged(object sender, OpacityEventArgs e)
        {
            Paint();
        }

        #endregion IPaintable

        /// <summary>
        /// Goes through the GalronexContextMenu property, which is null when no item is visible, so
        /// call it only while CanShowContextMenu is true.
        /// </summary>
        public void UncheckAllContextMenus()
        {
            foreach (var menuItem in GalronexContextMenu.Items.OfType<MenuItem>())
            {
                menuItem.IsChecked = false;
            }
        }

        public void CheckContextMenu(object obj)
        {
            var o = obj as MenuItem;
            if (o != null) o.IsChecked = true;
        }


        /// <summary>
        /// The base menu is empty, which keeps CanShowContextMenu false unless an override adds
        /// visible items.
        /// </summary>
        protected virtual void CreateContextMenu()
        {
            _galronexContextMenu = new GalronexContextMenu();
        }

        private void viewNote_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Raises NoteCreated after storing the note, so handlers already see the new HasNote and
        /// Color.
        /// </summary>
        public void SetNote(string note)
        {
            Note = note;
            OnNoteCreated(note);
        }



        /// <summary>
        /// Finds the same-index objects in the other loaded models that share this model's arch,
        /// type and version, excluding this instance. The final cast assumes every such Visual3D is
        /// a GalronexVisual3D.
        /// </summary>
        public IEnumerable<GalronexVisual3D> Brothers => MainWindow.MainViewModel.FileList.Models.Where(p =>
                                                                                                        p.Arch == ParentTheModel.Arch &&
                                                                                                        p.ModelType ==
                                                                                                        ParentTheModel
                                                                                                            .ModelType &&
                                                                                                        p.Version ==
                                                                                                        ParentTheModel.
                                                                                                            Version).
                        SelectMany(p => p.Models.Childrens).Where(p => p.Visual3D.Index == Index && !Equals(p.Visual3D, this)).Select(p => (GalronexVisual3D) p.Visual3D);

        public bool MoveVisual { get; set; }

        /// <summary>
        /// A translate yields a TranslateTransform3D by TranslateVector3D. A rotate uses that
        /// vector as the axis and RotationAngle × 10 degrees about Center, so a RotationAngle of
        /// 0.5 turns the object 5°. Any other type yields an identity matrix transform.
        /// </summary>
        public Transform3D GetNewTransform3D(TransformEventArgs e)
        {
            Transform3D transform = new MatrixTransform3D();

            if (e.TransformType == TransformType.Translate)
            {
                transform = new TranslateTransform3D(e.TranslateVector3D);
            }
            else if (e.TransformType == TransformType.Rotate)
            {
                transform = new RotateTransform3D(new AxisAngleRotation3D(e.TranslateVector3D, e.RotationAngle * 10),
                                                  Center);
            }
            return transform;
        }


        #region Functions

        #region Threading

        #endregion

        /// <summary>
        /// The context menu cast gives null when this object has no showable menu, which removes
        /// the viewport's menu. Listeners receive the camera's look direction with the selection.
        /// </summary>
        public void SelectVisual()
        {
            GalronexViewPort.SelectedVisual = this;
            GalronexViewPort.ContextMenu = (ContextMenu) GalronexViewPort.SelectedVisual.GalronexContextMenu;
            GalronexViewPort.OnVisualSelected(this, null, GalronexViewPort.Camera.LookDirection);
        }

        /// <summary>
        /// Cloning keeps the current top entry unchanged. Group children apply in order, so the new
        /// step acts after the accumulated transform, and the result is baked into one matrix so
        /// each entry is self-contained. For example, a top entry translating by (5,0,0) plus a
        /// step translating by (0,2,0) pushes an entry with offset (5,2,0), which one UndoRevision
        /// removes again.
        /// </summary>
        public void AddRevision(Transform3D transform)
        {
            var cloneTransform = LastRevision.Clone();

            cloneTransform.Children.Add(transform);

            var newTransform = new Transform3DGroup();

            newTransform.Children.Add(new MatrixTransform3D(cloneTransform.Value));
            RevisedTransformationList.Add(newTransform);
        }

        /// <summary>
        /// Performs the same steps as AddRevision: it appends a new baked entry built from the
        /// current top and the given transform, and removes nothing.
        /// </summary>
        public void RemoveLastRevision(Transform3D transform)
        {
            var cloneTransform = LastRevision.Clone();

            cloneTransform.Children.Add(transform);

            var newTransform = new Transform3DGroup();

            newTransform.Children.Add(new MatrixTransform3D(cloneTransform.Value));
            RevisedTransformationList.Add(newTransform);
        }


        /// <summary>
        /// Section values of 100 and above push an undoable revision. Section 0 composes the step
        /// into OriginalTransform3D and reapplies the transform. Sections 1 to 99 and negative
        /// sections leave the object untouched. The revision branch does not reassign Transform
        /// here; the new entry shows the next time FinalTransform3D is applied.
        /// </summary>
        public virtual void ReviseSetupControl_TransformClick(object sender, TransformEventArgs e)
        {
            if (IsSelected)
            {
                var transform = GetNewTransform3D(e);

                if (MainViewModel.ModelStatus.Section >= 100)
                {
                    AddRevision(transform);
                }
                else if (MainViewModel.ModelStatus.Section == 0)
                {
                    OriginalTransform3D = Transform3DHelper.CombineTransform(OriginalTransform3D, transform);
                    Transform = FinalTransform3D;
                }
            }
        }

        /// <summary>
        /// Selected objects ignore hover events, so IsHover keeps the value it had when the object
        /// was selected until it is deselected.
        /// </summary>
        protected void GalronexViewPort_VisualHover(object sender, VisualSelectedEventArgs e)
        {
            if (!IsSelected)
            {
                if (Equals(this, e.SelectedVisual))
                {
                    IsHover = true;
                    Paint();
                }
                else
                {
                    IsHover = false;
                    Paint();
                }
            }
        }

        public IEnumerable<GalronexVisual3D> AllVisuals => MainWindow.MainViewModel.AllVisuals;

        /// <summary>
        /// Caches the vertex count on first read; it is not cleared if Content changes later.
        /// </summary>
        public int? _totalpoints { get; set; }

        public int TotalPoints
        {
            get
            {
                if (_totalpoints == null)
                    _totalpoints = Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.Count;

                return _totalpoints.Value;
            }
        }

        public int? _distinctpoints { get; set; }

        /// <summary>
        /// Point3D equality is exact, so only identical coordinates collapse. For example, two
        /// triangles that share an edge but are stored as 6 positions give 4 distinct points.
        /// </summary>
        public int DistinctPoints
        {
            get
            {
                if (_distinctpoints == null)
                    _distinctpoints =
                        Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.Distinct().Count();

                return _distinctpoints.Value;
            }
        }

        /// <summary>
        /// Recomputed on every access from all visuals of the same arch; ArchBrackets and ArchTeeth
        /// filter it by type.
        /// </summary>
        public IEnumerable<GalronexVisual3D> ArchObjects => AllVisuals.Where(p => p.ParentTheModel.Arch == ParentTheModel.Arch);


        public IEnumerable<BracketGalronexVisual3D> ArchBrackets => ArchObjects.OfType<BracketGalronexVisual3D>();

        public IEnumerable<ToothGalronexVisual3D> ArchTeeth => ArchObjects.OfType<ToothGalronexVisual3D>();

        /// <summary>
        /// Does nothing while the arch is fully transparent. An explicit Material is cloned before
        /// its opacity changes, so the shared instance stays untouched. Back faces get the same
        /// material, so the inside of the mesh is painted too.
        /// </summary>
        public virtual void Paint()
        {
            if (!ShouldBeOnScreen) return;
            if (Content == null)
            {
            }
            else
            {
                if (Material != null)
                {
                    var mat = Material.Clone();
                    MaterialHelper.ChangeOpacity(mat, Opacity);

                    if (Content != null && Content.ToGeometryModel3D() != null)
                    {
                        Content.ToGeometryModel3D().Material = mat;
                        Content.ToGeometryModel3D().BackMaterial = mat;
                    }
                }
                else
                {
                    if (Content != null && Content.ToGeometryModel3D() != null)
                    {
                        Content.ToGeometryModel3D().Material = MaterialHelper.CreateMaterial(Color, Opacity);
                        Content.ToGeometryModel3D().BackMaterial = Content.ToGeometryModel3D().Material;
                    }
                }
            }
        }

        /// <summary>
        /// Priority order: selected objects are opaque. A bracket is also opaque when its tooth is
        /// selected and "move tooth with bracket" is checked. In invisible mode with something
        /// selected, editable objects take InvisibleModeValue. Everything else uses its arch's
        /// opacity.
        /// </summary>
        public virtual double Opacity
        {
            get
            {
                if (IsSelected)
                {
                    return 1;
                }
                if (IsBracket())
                {
                    // Any exception from the bracket checks is swallowed, and evaluation falls
                    // through to the remaining rules.
                    try
                    {
                        var b = this as BracketGalronexVisual3D;
                        if (b != null)
                            if (b.MyTooth != null)
                                if (b.MyTooth.IsSelected && MainWindow.ReviseSetupControl.MoveToothWithBracketCb.IsChecked == true)
                                    return 1;
                    }
                    catch (Exception)
                    {
                    }
                }

                if (GalronexViewPort.InvisibleMode)
                    if (GalronexViewPort.SelectedVisual != null)
                        if (Editable)
                        {
                            return GalronexViewPort.InvisibleModeValue;
                        }

                return ParentTheModel.Arch == TheModel.Arches.Upper ? MainViewModel.UpperOpacity : MainViewModel.LowerOpacity;
            }
        }

        private bool IsBracket()
        {
            return this is BracketGalronexVisual3D;
        }

        /// <summary>
        /// Multiplies the current Transform of every tooth, in AllVisuals order, into one matrix.
        /// Order matters, because matrix products do not commute.
        /// </summary>
        public Matrix3D GetGlobalTransform3DGroup()
        {
            var ts = MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Select(p => p.Transform);

            var transformGroup = new Transform3DGroup();

            foreach (var transform3D in ts)
            {
                transformGroup.Children.Add(transform3D);
            }

            var matrix3DGroup = transformGroup.Value;

            return matrix3DGroup;
        }

        /// <summary>
        /// Results are cached per exact FinalTransform3D matrix and never evicted, so the cache
        /// grows with each distinct pose. It is not keyed on geometry, so a changed mesh under an
        /// already-seen matrix returns the old box.
        /// </summary>
        public Rect3D GetBounds()
        {
            if (BoundsPerTransform.ContainsKey(FinalTransform3D.Value))
                return BoundsPerTransform[FinalTransform3D.Value];
            var rect = this.FindBounds2(FinalTransform3D, Geometry.Positions.ToList());
            BoundsPerTransform.Add(FinalTransform3D.Value, rect);
            return rect;
        }

        public Dictionary<Matrix3D, Rect3D> BoundsPerTransform { get; set; }

        /// <summary>
        /// Cheap overlap test using axis-aligned boxes at the current final transforms; a hit means
        /// the boxes overlap, not that the meshes touch.
        /// </summary>
        public IEnumerable<GalronexVisual3D> GetIntersectingOpositArchVisual3Ds()
        {
            var opositArchVisual3Ds = GetOpositArchVisual3Ds();

            var thisBounds = GetBounds();

            return opositArchVisual3Ds.Where(visual => thisBounds.IntersectsWith(visual.GetBounds()));
        }

        /// <summary>
        /// Matches exact runtime type only, so a tooth is compared with teeth of the other arch and
        /// never with a subclass or base type.
        /// </summary>
        public IEnumerable<GalronexVisual3D> GetOpositArchVisual3Ds()
        {
            return
                MainViewModel.AllVisuals.Where(p => p.GetType() == GetType()).Where(
                                                                                    p =>
                                                                                        p.ParentTheModel.Arch !=
                                                                                        ParentTheModel.Arch);
        }

        /// <summary>
        /// The upper arch casts toward negative Y and the lower toward positive Y; the inverted
        /// variant swaps the two.
        /// </summary>
        public Vector3D GetOpositArchRayVector()
        {
            return ParentTheModel.Arch == TheModel.Arches.Upper ? new Vector3D(0,-1,0):new Vector3D(0,1,0);
        }

        public Vector3D GetOpositArchRayVectorInverted()
        {
            return ParentTheModel.Arch == TheModel.Arches.Upper ? new Vector3D(0, 1, 0) : new Vector3D(0, -1, 0);
        }

        public bool IsHidden { get; set; }

        /// <summary>
        /// Every visual handles this event, so each one hides the revise panel and views grid and
        /// clears its own selection before repainting.
        /// </summary>
        public virtual void galronexViewPort_AllDeselected(object sender, MouseEventArgs e)
        {
            IsSelected = false;
            MainWindow.ReviseSetupControl.Visibility = Visibility.Collapsed;
            MainWindow.SelectedToothViewsGrid.Visibility = Visibility.Collapsed;
            Paint();
        }

        /// <summary>
        /// Despite the name, this moves the object to index 0 of the first scene container, and
        /// AddToFirst moves it to the end. WPF draws children in order, which affects how
        /// transparent objects blend.
        /// </summary>
        public void AddToLast()
        {
            MainWindow.Visual3DCollection[0].ToModelVisual3D().Children.Remove(this);
            MainWindow.Visual3DCollection[0].ToModelVisual3D().Children.Insert(0, this);
        }

        public void AddToFirst()
        {
            MainWindow.Visual3DCollection[0].ToModelVisual3D().Children.Remove(this);
            MainWindow.Visual3DCollection[0].ToModelVisual3D().Children.Add(this);
        }

        /// <summary>
        /// Every visual receives the event. Only the chosen one updates the panels, but all of them
        /// repaint, so previously selected objects drop their selection tint only if their
        /// IsSelected was cleared elsewhere.
        /// </summary>
        public virtual void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e)
        {
            if (Equals(e.SelectedVisual, this))
            {
                MainWindow.SelectedToothViewsGrid.Visibility = Visibility.Visible;
            }

            if (Equals(e.SelectedVisual, this) && MainWindow.Expert)
            {
                if (!(this is WirePlaneGalronexVisual3D))
                {
                    AddToLast();
                }
                if (MainWindow.Expert)
                    MainWindow.ReviseSetupControl.Visibility = Visibility.Visible;

                // The button offers undo when the tooth's bracket, or the bracket itself, is
                // marked removed.
                if ((this is ToothGalronexVisual3D && ((ToothGalronexVisual3D) this).MyBracket != null &&
                     ((ToothGalronexVisual3D) this).MyBracket.Removed) || this is BracketGalronexVisual3D && ((BracketGalronexVisual3D)this).Removed)
                {
                    MainWindow.ReviseSetupControl.RemoveBracketBn.Text = "Undo Remove Bracket";
                }
                else
                {
                    MainWindow.ReviseSetupControl.RemoveBracketBn.Text = "Remove Bracket";
                }


                if ((this is ToothGalronexVisual3D && ((ToothGalronexVisual3D) this).Extracted) || this is BracketGalronexVisual3D && ((BracketGalronexVisual3D)this).MyTooth != null &&((BracketGalronexVisual3D)this).MyTooth.Extracted)
                {
                    MainWindow.ReviseSetupControl.ExtractToothBn.Text =
                        MainWindow.FindResource("UndoExtractTooth").ToString();
                }
                else
                {
                    MainWindow.ReviseSetupControl.ExtractToothBn.Text = MainWindow.FindResource("ExtractTooth").ToString();
                }
                
                // Hides remove-bracket for a tooth that has no bracket or has been extracted;
                // brackets always keep the button visible here.
                if ((this is ToothGalronexVisual3D && ((ToothGalronexVisual3D)this).MyBracket==null) || (this is ToothGalronexVisual3D && ((ToothGalronexVisual3D)this).Extracted))
                {
                    MainWindow.ReviseSetupControl.RemoveBracketBn.Visibility = Visibility.Collapsed;
                   
                }
                else
                {
                    MainWindow.ReviseSetupControl.RemoveBracketBn.Visibility = Visibility.Visible;
                }
                // With more than one object selected, both the bracket and extraction controls are
                // hidden, whatever the previous checks decided.
                if (MainViewModel.AllVisuals.Count(p => p.IsSelected) > 1)
                {
                    MainWindow.ReviseSetupControl.RemoveBracketBn.Visibility = Visibility.Collapsed;
                    MainWindow.ReviseSetupControl.ExtractToothPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    MainWindow.ReviseSetupControl.ExtractToothPanel.Visibility = Visibility.Visible;
                }
            }
            Paint();
        }

        /// <summary>
        /// The constructor wires galronexViewPort_AllDeselected, the lowercase version above, not
        /// this method.
        /// </summary>
        public void GalronexViewPort_AllDeselected(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Only arch opacity decides this; an opacity of 0 or less for the object's arch keeps it
        /// out of the scene.
        /// </summary>
        public virtual bool ShouldBeOnScreen
        {
            get
            {
                var screen = true;
                if (ParentTheModel.Arch == TheModel.Arches.Lower && MainViewModel.LowerOpacity <= 0)
                {
                    screen = false;
                }
                if (ParentTheModel.Arch == TheModel.Arches.Upper && MainViewModel.UpperOpacity <= 0)
                {
                    screen = false;
                }
                return screen;
            }
        }


        /// <summary>
        /// Reapplies the transform first, then adds or removes the object so scene membership
        /// matches ShouldBeOnScreen, and paints only when it should be visible.
        /// </summary>
        public virtual void Show()
        {
            if(GalronexViewPort.GalronexContextMenu.GetMenuItem("Show Doctor's Transformations").IsChecked)
                ShowPreviousTransformations_Checked(this,new RoutedEventArgs());
            Transform = FinalTransform3D;
            if (ShouldBeOnScreen && !OnScreen)
            {
                MainViewModel.Model.Children.Add(this);
            }
            else if (!ShouldBeOnScreen && OnScreen)
            {
                // The cutting controls are disabled while the object leaves the scene and then
                // restored to their earlier enabled state.
                var cuttingCheckboxIsEnaled = MainWindow.cuttingGroup.IsEnabled;
                MainWindow.cuttingGroup.IsEnabled = false;
                MainViewModel.Model.Children.Remove(this);
                MainWindow.cuttingGroup.IsEnabled = cuttingCheckboxIsEnaled;
            }
            if (ShouldBeOnScreen)
            {
                Paint();
            }
        }

        public MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// Also removes the whole parent model from FileList, which drops it for every sibling that
        /// looks models up there, for example through Brothers.
        /// </summary>
        public virtual void Dispose()
        {
            if (MainViewModel.Model.Children.Contains(this))
                MainViewModel.Model.Children.Remove(this);

            if (MainViewModel.FileList.Models.Contains(ParentTheModel))
                MainViewModel.FileList.Models.Remove(ParentTheModel);

            GalronexViewPort.SingleObject.Checked -= SingleObject_Checked;
            GalronexViewPort.SingleObject.Unchecked -= SingleObject_Unchecked;
            GalronexViewPort.VisualSelected -= GalronexViewPort_VisualSelected;
            GalronexViewPort.AllDeselected -= galronexViewPort_AllDeselected;
            GalronexViewPort.VisualHover -= GalronexViewPort_VisualHover;
            GalronexViewPort.KeyDown -= GalronexViewPort_KeyDown;
            GalronexViewPort.MouseLeftButtonDown -= GalronexViewPortOnMouseLeftButtonDown;
            MainWindow.MainViewModel.OpacityChanged -= MainViewModel_OpacityChanged;
            GalronexViewPort.InvisibleModeChanged -= GalronexViewPort_InvisibleModeChanged;
            MainWindow.ReviseSetupControl.TransformClick -= ReviseSetupControl_TransformClick;

            MainWindow.ReviseSetupControl.ResetTransformations -=
                ReviseSetupControl_ResetTransformations;

            MainWindow.ReviseSetupControl.UndoTransformationClick -=
                ReviseSetupControl_UndoTransformationClick;
        }

        protected void OnRevisionReset()
        {
            var handler = RevisionReset;
            handler?.Invoke(this, EventArgs.Empty);
        }

        public string ObjectId { get; set; }

        /// <summary>
        /// Replaces the Guid given in the constructor with the stored ObjectId when the parent
        /// model was loaded from an ALB file that has one.
        /// </summary>
        public virtual void UpdateMyObject(List<GalronexVisual3D> visuals = null)
        {
            if (ParentTheModel.ALBFile != null && ParentTheModel.ALBFile.ObjectId != null)
            {
                ObjectId = ParentTheModel.ALBFile.ObjectId;
            }
        }

        public ModelVisual3D Model => this;

        public Transform3D PreTreatmentTransform3D { get; set; }

        public Transform3D GetFinalTransform()
        {
            return Transform3D.Identity;
        }

        /// <summary>
        /// Assigns a clone, so later edits to revision groups do not change the live Transform
        /// until this or another reassignment runs.
        /// </summary>
        public void UpdateTransform()
        {
            Transform = FinalTransform3D.Clone();
        }

        public void OnRevisionTransformed(EventArgs e)
        {
            var handler = RevisionTransformed;
            handler?.Invoke(this, e);
        }

        #endregion Functions

        #region Events

        public event EventHandler<NoteEventArgs> NoteCreated;

        protected virtual void OnNoteCreated(string note)
        {
            EventHandler<NoteEventArgs> handler = NoteCreated;
            if (handler != null) handler(this, new NoteEventArgs {Note = note});
        }

        public event EventHandler<TransformEventArgs> Transformed;


        /// <summary>
        /// Packs the direction, type, option and model type with the main viewport into
        /// TransformEventArgs for Transformed listeners.
        /// </summary>
        public virtual void OnTransformed(Direction dir, TransformType transformType,
                                          TransformationOption transformationOption, TheModel.ModelTypes modelType)
        {
            EventHandler<TransformEventArgs> handler = Transformed;

            handler?.Invoke(this, new TransformEventArgs(dir, transformType, MainWindow.ViewPort1.Viewport,
                                                         transformationOption,
                                                         modelType));
        }

        public event EventHandler<CapturePointEventsArgs> PointCaptured;

        protected virtual void OnPointCaptured(Point point)
        {
            EventHandler<CapturePointEventsArgs> handler = PointCaptured;
            if (handler != null) handler(this, new CapturePointEventsArgs {Point = point});
        }

        #endregion Events

        #region Colors

        /// <summary>
        /// Palette used by Color. ToothWithPrevousTransform equals ToothNormal, so an unhovered
        /// revised object looks normal, while its hover tint matches ToothHover.
        /// </summary>
        protected static readonly Color ToothSelected = Color.FromRgb(217, 255, 219);
        protected static readonly Color ToothSelectedHover = Color.FromRgb(179, 255, 183);
        protected static readonly Color ToothHover = Color.FromRgb(202, 255, 248);
        protected static readonly Color ToothWithNote = Color.FromArgb(255, 255, 184, 207);
        protected static readonly Color BaseColor = Color.FromArgb(255, 255, 200, 200);
        protected static readonly Color ToothWithNoteHover = Color.FromArgb(255, 255, 148, 183);
        protected static Color BackMaterial = Color.FromArgb(255, 255, 148, 183);
        protected static Color ToothNormal = Colors.White;
        protected static Color ToothWithPrevousTransform = Colors.White;
        protected static readonly Color ToothWithPrevousTransformHover = Color.FromRgb(202, 255, 248);

        #endregion Colors
    }
}
