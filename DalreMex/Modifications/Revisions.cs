/*
 * Keeps the single shared list of model revisions, each tying a 3D visual to a note, a transform
 * or both, and drives them from the viewport's context menu. SetViewPort must run first, because
 * it stores the main window and viewport that nearly every other method reads. When the context
 * menu opens, vp_ContextMenuOpening decides whether to commit a pending move, drop empty revisions
 * and enable the Note and Transform items. The manipulator's movement is folded into each visual's
 * content transform and copied into the revision's Transform. SaveNotes writes notes and matrices
 * for the latest version to the case service as one record, and LoadNotes rebuilds revisions from
 * every stored record and reapplies their transforms.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using DalreMex.CaseService;
using DalreMex.Extensions;
using DalreMex.Helpers;
using DalreMex.Modeling;
using DynamicProperty;
using HelixToolkit.Wpf;
using DataProperty = DynamicProperty.DataProperty;

namespace DalreMex.Modifications
{
    /// <summary>
    /// An enumerable collection of model revisions.
    /// </summary>
    public sealed class Revisions : IEnumerable<IRevision>
    {
        /// <summary>
        /// The one shared instance; the private constructor means all callers go through Instance
        /// and share RevisionList and the selection state.
        /// </summary>
        private static readonly Revisions Instancce = new Revisions();
        /// <summary>
        /// Set by SetViewPort; MovingVisual, the menu handler, AddRevision and the save and load
        /// methods all read it, so they need SetViewPort to have run first.
        /// </summary>
        public MainWindow _mainWindow;
        private bool _movingVisual;
        /// <summary>
        /// Property tree rebuilt from scratch by SaveNotes before writing, and replaced per stored
        /// record by LoadNotes while reading.
        /// </summary>
        private SmartProperty props = new SmartProperty();

        /// <summary>
        /// Revisions are looked up by their Visual3D through Contains and the indexer, so each
        /// visual should appear in at most one revision; the load path checks Contains before
        /// adding for this reason.
        /// </summary>
        public HashSet<IRevision> RevisionList { get; set; }
        /// <summary>
        /// Key of the stored record for the latest version; it is null until LoadNotes finds a
        /// matching record or SaveNotes first writes one, and later saves overwrite that same
        /// record.
        /// </summary>
        public Guid? RevisionGuid { get; set; }

        private Revisions()
        {
            RevisionList = new HashSet<IRevision>();
        }

        public static Revisions Instance
        {
            get { return Instancce; }
        }

        public HelixViewport3D Viewport3D { get; set; }

        /// <summary>
        /// Currently selected revision from <see cref="RevisionList"/>.
        /// </summary>
        public IRevision SelectedRevisionNote { get; set; }

        /// <summary>
        /// Screen point used for hit tests in the menu handler, AddRevision and CreateRevision; it
        /// is assigned outside this class.
        /// </summary>
        public Point MouseDownPoint { get; set; }

        /// <summary>
        /// The visual the context menu was last opened on, left unchanged when the click hit a
        /// rotate or translate manipulator.
        /// </summary>
        public Visual3D MenuVisual3D { get; set; }

        /// <summary>
        /// Besides storing the flag, the setter shows the Reset button while a visual is being
        /// moved and hides it otherwise, so it needs _mainWindow to be set.
        /// </summary>
        public bool MovingVisual
        {
            get { return _movingVisual; }
            set
            {
                _movingVisual = value;
                if (value)
                    _mainWindow.ReviseSetupControl.Reset.Visibility = Visibility.Visible;
                else
                    _mainWindow.ReviseSetupControl.Reset.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Puts an identity matrix on the selected revision and on its visual's content; with an
        /// empty note, the next CleanRevisions then removes the revision.
        /// </summary>
        public void ResetToothTransform()
        {
            if (SelectedRevisionNote == null) return;
            SelectedRevisionNote.Transform = new MatrixTransform3D();
            var mv = SelectedRevisionNote.Visual3D as ModelVisual3D;
            if (mv != null) mv.Content.Transform = SelectedRevisionNote.Transform;
        }

        /// <summary>
        /// Composes the given transform onto the selected visual's content transform only; the
        /// revision's Transform field is updated later by the private ApplyTransform or SaveNotes.
        /// </summary>
        public void ApplyTransform(Transform3D transform)
        {
            if (SelectedRevisionNote == null) return;
            var mv = SelectedRevisionNote.Visual3D as ModelVisual3D;
            if (mv != null) mv.Content.Transform = Transform3DHelper.CombineTransform(mv.Content.Transform, transform);
        }


        public ObjectSelector ObjectSelector { get; set; }

        public void SetObjectSelector(ObjectSelector objectSelector)
        {
            ObjectSelector = objectSelector;
        }

        /// <summary>
        /// Besides keeping the window and its viewport, installs the model context menu and hooks
        /// its opening event, which is where most revision handling starts.
        /// </summary>
        public void SetViewPort(MainWindow mw)
        {
            Viewport3D = mw.ViewPort1;
            _mainWindow = mw;
            var modelContext = new ModelContextMenu
            {
                MainWindow = _mainWindow
            };
            Viewport3D.ContextMenu = modelContext.GetMenu();
            Viewport3D.ContextMenuOpening += vp_ContextMenuOpening;
        }


        /// <summary>
        /// Commits a move: the transform on the visual itself is combined into its content
        /// transform and then reset to an empty group, so the movement is kept once instead of
        /// being applied twice.
        /// </summary>
        private void ApplyTransform(bool removeSelected = true)
        {
            if (SelectedRevisionNote == null) return;
            var mv = SelectedRevisionNote.Visual3D as ModelVisual3D;
            if (mv != null)
            {
                mv.Content.Transform = Transform3DHelper.CombineTransform(mv.Content.Transform, mv.Transform);
                mv.Transform = new Transform3DGroup();
                // An empty Transform3DGroup has the identity as its value, so only a non-identity
                // result is stored; an unmoved visual keeps its previous Transform.
                if (mv.Content.Transform.Value != new Transform3DGroup().Value)
                    SelectedRevisionNote.Transform = mv.Content.Transform;
                CleanRevisions();
            }


            // Removing the manipulator from the viewport ends the move, which is why MovingVisual
            // is cleared at the end whether or not the visual was a ModelVisual3D.
            Viewport3D.Children.Remove(SelectedRevisionNote.Manipulator);
            if (removeSelected) SelectedRevisionNote = null;
            MovingVisual = false;
        }


        /// <summary>
        /// Drops every revision that has neither a non-identity transform nor note text; new
        /// Matrix3D() is the identity, so a visual moved and then moved back counts as unchanged.
        /// </summary>
        public void CleanRevisions()
        {
            var reviList = new List<IRevision>();
            foreach (var revision in RevisionList)

                if ((revision.Transform == null || revision.Transform.Value == new Matrix3D()) &&
                    (revision.ToothRevision.NoteBox.Text == ""))
                    reviList.Add(revision);
            // Removal happens in a second loop because a HashSet cannot be changed while it is
            // being enumerated.
            foreach (var revision in reviList)
                RevisionList.Remove(revision);
        }

        /// <summary>
        /// Responds to the HelixViewport3D ContextMenu being clicked and generates a new 
        ///     context menu to suit sub-items.
        /// </summary>
        /// <param name="sender">ContextMenu's parent object</param>
        /// <param name="e"></param>
        private void vp_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // While the toggle's label contains "Orig", it is unchecked and the stored transforms
            // are put back on the visuals before any menu decision is made.
            if (_mainWindow.ToggleButton.Content.ToString().Contains("Orig"))
            {
                _mainWindow.ToggleButton.IsChecked = false;
                Instance.RestoreTransformToSelected();
            }

            // A manipulator remembered by the ObjectSelector takes priority over a fresh hit test
            // at the mouse-down point.
            var visu = ObjectSelector._selectedManipulator ?? Viewport3D.FindNearestVisual(MouseDownPoint);

            // A click on empty space shows no menu; it either tidies an unmoved selection or, if a
            // manipulator is active, commits the move.
            if (visu == null)
            {
                e.Handled = true;
                if (SelectedRevisionNote == null || SelectedRevisionNote.Manipulator == null)
                {
                    CleanRevisions();
                    SelectedRevisionNote = null;
                    MovingVisual = false;
                }
                else ApplyTransform();
            }
            else
            {
                // The remembered manipulator is used once, so the next menu opening hit-tests
                // again.
                ObjectSelector._selectedManipulator = null;
                var gizmo = visu is RotateManipulator || visu is TranslateManipulator;
                // Clicking a different model while another revision is selected commits the
                // pending move on the old one; clicks on the gizmo itself do not.
                if (!gizmo && SelectedRevisionNote != null && SelectedRevisionNote.Visual3D!=visu)
                {
                    ApplyTransform();
                }
                // A move still in progress (for example, the gizmo was right-clicked) suppresses
                // the menu so the manipulator stays in place.
                if (MovingVisual)
                {
                    e.Handled = true;
                    return;
                }

                // Before a new menu is built, open notes are hidden and the previous selection is
                // dropped, also removing it if it had no text and no manipulator.
                HideAllNotes();
                RemoveNote();
                SelectedRevisionNote = null;

                RevisionHelper.UnselecVisuals(_mainWindow, false);
                var elem = e.Source as FrameworkElement;
                if (elem == null) return;
                var ctxMenu = elem.ContextMenu;

                // Item 0 of the menu is taken as the note entry and item 1 as the transform entry;
                // the casts give null if either is not a MenuItem, and the code skips them then.
                var noteHeader = "Add Note";
                var note = ctxMenu.Items[0] as MenuItem;
                var transform = ctxMenu.Items[1] as MenuItem;
                // Moving a model without a revision needs both the sections slider and the version
                // slider at their maximum, for example section 5 of 5 and version 3 of 3.
                if (transform != null)
                    transform.IsEnabled = _mainWindow.SectionsSlider.Value ==
                                          _mainWindow.SectionsSlider.Maximum &&
                                          _mainWindow.VersionSlider.Value == _mainWindow.VersionSlider.Maximum;
                //the visual already has a revision
                if (Contains(visu))
                {
                    // The indexer throws if no revision matches, so it is read only after Contains
                    // has confirmed the visual.
                    if (this[visu].ToothRevision.NoteBox.Text != "")
                        noteHeader = "View Note";
                    // This is the same item as transform; for an existing revision it is set again
                    // and needs only the sections slider at its maximum.
                    var menu = ctxMenu.Items[1] as MenuItem;
                    if (menu != null) menu.IsEnabled = _mainWindow.SectionsSlider.Value == _mainWindow.SectionsSlider.Maximum;
                    if (note != null) note.IsEnabled = true;

                }
                //the visual has no revision
                else
                {
                    // A new note can only be created on the latest version and the last section.
                    if (note != null)
                        note.IsEnabled = _mainWindow.SectionsSlider.Value == _mainWindow.SectionsSlider.Maximum &&
                                         _mainWindow.VersionSlider.Value == _mainWindow.VersionSlider.Maximum;
                }
                if (note != null)  note.Header = noteHeader;
                if (!gizmo) MenuVisual3D = visu;

            }
        }

        /// <summary>
        /// Adds a new revision note or shows the selected visual's note.
        /// </summary>
        public void AddRevision()
        {
            // An existing revision shows its note at the clicked surface point; otherwise, a new
            // note is created only when both sliders are at their maximum.
            var visu = Viewport3D.FindNearestVisual(MouseDownPoint);
            if (visu != null && Contains(visu))
            {
                var hitNullable = Viewport3D.FindNearestPoint(MouseDownPoint);
                // If the visual has a revision but no surface point is hit, neither branch runs
                // and nothing changes.
                if (hitNullable != null)
                {
                    var hitPoint = (Point3D) (hitNullable);
                    SelectedRevisionNote = this[visu];
                    var revision = SelectedRevisionNote as Revision;
                    if (revision != null)
                    {
                        revision.Point3D = hitPoint;
                        var gMSelected = visu.GetGeometryModel3D();
                        // Gives the selected model the hover-selected material while its note is
                        // shown.
                        if (gMSelected != null) gMSelected.Material = Materials.ToothSelectedHover;
                        revision.ShowNote(_mainWindow, revision.Point3D);
                    }
                }
            }
            else
            {
                var isLastVersion = _mainWindow.VersionSlider.Value == _mainWindow.VersionSlider.Maximum;
                var isLastSetting = _mainWindow.SectionsSlider.Value == _mainWindow.SectionsSlider.Maximum;
                if (isLastVersion && isLastSetting)
                {
                    // CreateNote can return null, for example when nothing suitable is under the
                    // point, and then nothing is added or selected.
                    var revision = Revision.CreateNote(MouseDownPoint, _mainWindow);
                    if (revision == null) return;
                    // The note is stamped with the current version, which equals the maximum here,
                    // so SaveNotes and LoadNotes treat it as the latest version's.
                    revision.RevisionNumber = _mainWindow.VersionSlider.Value;
                    revision.IsEditable = true;
                    revision.ShowNote(_mainWindow, null);

                    RevisionList.Add(revision);
                    SelectedRevisionNote = revision;
                }
            }
        }

        /// <summary>
        /// Hides the pointer arrow and every Revision's note box; IRevision entries of other types
        /// are skipped.
        /// </summary>
        public void HideAllNotes()
        {
            RevisionHelper.HideArrow(Viewport3D);
            foreach (var revision in RevisionList.Where(p => p is Revision))
            {
                ((Revision) revision).ToothRevision.Hide();

            }
        }

        /// <summary>
        /// Show the note associated with the currently selected visual.
        /// </summary>
        /// <returns>Boolean indicating whether note was successfully shown.</returns>
        public bool ShowSelectedRevisionNote()
        {
            // Returns false while a move is under way or nothing is selected; it returns true for
            // any other selection, even one that is not a Revision and so shows nothing.
            if (MovingVisual || SelectedRevisionNote == null) return false;
            var revision = SelectedRevisionNote as Revision;
            if (revision != null) revision.ShowNote(_mainWindow, null);
            return true;
        }

        /// <summary>
        /// Checks <see cref="RevisionList"/> contains a revision with a given Visual3D.
        /// </summary>
        /// <param name="visual3D">Visual3D to check for existence of.</param>
        /// <returns>Boolean indicating whether the collection contains a revision with the given Visual3D.</returns>
        public bool Contains(Visual3D visual3D)
        {
            // Matches by the Visual3D reference, the same test the indexer uses.
            return RevisionList.Any(p => p.Visual3D == visual3D);
        }

        /// <summary>
        /// Gets the revision from <see cref="RevisionList"/> according to a provided Visual3D.
        /// </summary>
        /// <param name="visual3D">The Visual3D to search for.</param>
        /// <returns>The revision matching the provided Visual3D.</returns>
        public IRevision this[Visual3D visual3D]
        {
            get
            {
                // First throws InvalidOperationException when no revision matches, so callers test
                // Contains beforehand.
                var revision = RevisionList.First(p => p.Visual3D == visual3D);
                return revision;
            }
        }

        /// <summary>
        /// Removes the selected revision if its note is empty and it has no manipulator.
        /// </summary>
        private void RemoveNote()
        {
            // A revision with a manipulator or with note text is kept even when its other part is
            // empty.
            if (SelectedRevisionNote == null) return;
            var revision = SelectedRevisionNote as Revision;
            if (revision != null && (revision.ToothRevision.NoteBox.Text.Equals(string.Empty) &&
                                     revision.Manipulator == null)) RevisionList.Remove(revision);
        }


        /// <summary>
        /// Gets enumerator for <see cref="RevisionList"/>.
        /// </summary>
        /// <returns>IEnumerator for <see cref="RevisionList"/>.</returns>
        public IEnumerator<IRevision> GetEnumerator()
        {
            return RevisionList.GetEnumerator();
        }

        /// <summary>
        /// Gets enumerator for <see cref="RevisionList"/>.
        /// </summary>
        /// <returns>IEnumerator for <see cref="RevisionList"/>.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Writes the latest version's revisions as one record: each revision gets an ItemN entry
        /// holding its file name and model index, plus "Note 1" and/or a sixteen-value "Transform
        /// 1".
        /// </summary>
        private void SaveNotes()
        {
            // Any move in progress is committed first, as in the private ApplyTransform, so the
            // saved matrix includes it.
            HideAllNotes();
            props = new SmartProperty();
            // Item numbers start at 1 and grow for each revision whose visual is a
            // GalronexVisual3D, even when nothing is written for it, so entries can skip numbers:
            // a note, an empty revision and a moved model give Item1 and Item3.
            var count = 1;

            if (SelectedRevisionNote != null)
            {
                var mv = SelectedRevisionNote.Visual3D as ModelVisual3D;
                if (mv != null)
                {
                    mv.Content.Transform = Transform3DHelper.CombineTransform(mv.Content.Transform, mv.Transform);
                    mv.Transform = new Transform3DGroup();
                    SelectedRevisionNote.Transform = mv.Content.Transform;
                }
                Viewport3D.Children.Remove(SelectedRevisionNote.Manipulator);

            }
            MovingVisual = false;
            // The record is labelled with the highest version; LoadNotes compares against this
            // value to decide whether the record is the current one.
            props["RevisionNumber"].Value = _mainWindow.VersionSlider.Maximum.ToString();
            // Only revisions stamped with the latest version are saved; older ones come from their
            // own records and are not rewritten.
            foreach (var revision in Instancce.Where(p => p.RevisionNumber == _mainWindow.VersionSlider.Maximum))
            {
                // Visuals of other types cannot supply a file name and index, so they are skipped
                // without using up an item number.
                var mo = revision.Visual3D as GalronexVisual3D;
                if (mo == null) { continue; }
                var filename = Path.GetFileName(mo.ParentTheModel.Path);
                if (revision.ToothRevision != null && revision.ToothRevision.NoteBox.Text != "")
                {
                    props["RevisionCollection"].ExtendedProperties["Item" + count].ExtendedProperties["Filename"].Value = filename;
                    props["RevisionCollection"].ExtendedProperties["Item" + count].ExtendedProperties["Index"].Value =
                        mo.Index.ToString(CultureInfo.InvariantCulture);

                    props["RevisionCollection"].ExtendedProperties["Item" + count].
                        ExtendedProperties["RevisionsCollection"].ExtendedProperties["Note 1"].
                        ExtendedProperties["Category"].Value = "Note";

                    props["RevisionCollection"].ExtendedProperties["Item" + count].
                        ExtendedProperties["RevisionsCollection"].ExtendedProperties["Note 1"].
                        ExtendedProperties["Value"].Value = revision.ToothRevision.NoteBox.Text;
                }
                // Only non-identity matrices are stored; with both a note and a move, the two
                // entries share the same ItemN.
                if (revision.Transform != null && revision.Transform.Value != new Matrix3D())
                {
                    props["RevisionCollection"].ExtendedProperties["Item" + count].ExtendedProperties["Filename"].Value = filename;
                    props["RevisionCollection"].ExtendedProperties["Item" + count].ExtendedProperties["Index"].Value =
                        mo.Index.ToString(CultureInfo.InvariantCulture);

                    var parentProperty = "RevisionCollection";
                    var item = "Item" + count;
                    var reviCol = "RevisionsCollection";
                    var type = "Transform 1";
                    // The Category value is matched case-insensitively by LoadNotes, which reads
                    // this one as "transform".
                    props[parentProperty].ExtendedProperties[item].
                    ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["Category"].Value = "TransForm";
                    // All sixteen matrix values are written with the invariant culture so that
                    // LoadNotes can parse them the same way on any machine.
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M11"].Value = revision.Transform.Value.M11.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M12"].Value = revision.Transform.Value.M12.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M13"].Value = revision.Transform.Value.M13.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M14"].Value = revision.Transform.Value.M14.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M21"].Value = revision.Transform.Value.M21.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M22"].Value = revision.Transform.Value.M22.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M23"].Value = revision.Transform.Value.M23.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M24"].Value = revision.Transform.Value.M24.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M31"].Value = revision.Transform.Value.M31.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M32"].Value = revision.Transform.Value.M32.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M33"].Value = revision.Transform.Value.M33.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M34"].Value = revision.Transform.Value.M34.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["M44"].Value = revision.Transform.Value.M44.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["OffsetX"].Value = revision.Transform.Value.OffsetX.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["OffsetY"].Value = revision.Transform.Value.OffsetY.ToString(CultureInfo.InvariantCulture);
                    props[parentProperty].ExtendedProperties[item].
                        ExtendedProperties[reviCol].ExtendedProperties[type].
                        ExtendedProperties["OffsetZ"].Value = revision.Transform.Value.OffsetZ.ToString(CultureInfo.InvariantCulture);
                }
                count++;
            }
            using (var client = new CaseServiceClient())
            {
                // When a record already exists but nothing is left to save, an empty property list
                // is written under the same key; a failure here is ignored.
                if (RevisionGuid != null && (props["RevisionCollection"]).ExtendedProperties.Count==0)
                {
                    try
                    {
                        client.WriteCaseExtras(_mainWindow.caseid, (Guid)RevisionGuid, "Revision",
                                               new List<DataProperty>());
                    }
                    catch (Exception)
                    {


                    }

                }
                else
                {
                    if ((props["RevisionCollection"]).ExtendedProperties.Count > 0)
                    {
                        // A new key is created only on the first save that has content; later
                        // saves reuse it.
                        RevisionGuid = RevisionGuid ?? Guid.NewGuid();
                        try
                        {
                            // Failures on this write are shown to the user in a message box
                            // instead of being thrown.
                            client.WriteCaseExtras(_mainWindow.caseid, (Guid)RevisionGuid, "Revision", props.Properties);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message);
                        }
                    }
                }
            }

            RevisionHelper.UnselecVisuals(_mainWindow, true);
        }

        /// <summary>
        /// Rebuilds revisions from every stored "Revision" record of the case; all service errors
        /// are caught and shown in a message box, and loading stops there.
        /// </summary>
        public void LoadNotes()
        {

            using (var client = new CaseServiceClient())
            {
                try
                {
                    // Without SetViewPort there is no window and no case id, so nothing is read.
                    if (_mainWindow == null) return;
                    var propsBase = client.ReadCaseExtras(_mainWindow.caseid, "Revision");
                    foreach (var props1 in propsBase)
                    {
                        props = new SmartProperty { Properties = props1.Value };
                        var setFlags = true;

                        // The record for the highest version becomes the save target; records with
                        // a lower version number load as read-only, while a record with no version
                        // number stays editable.
                        if (props["RevisionNumber"].Value == _mainWindow.VersionSlider.Maximum.ToString())
                            RevisionGuid = Guid.Parse(props1.Key.ToString());
                        else if(props["RevisionNumber"].Value != null && (int.Parse(props["RevisionNumber"].Value) <_mainWindow.VersionSlider.Maximum) )
                            setFlags = false;
                        // Each ItemN names a model by file name and index, and each entry under it
                        // is either a note or a transform.
                        foreach (var prop in props["RevisionCollection"].ExtendedProperties)
                        {
                            string filename = prop.ExtendedProperties["Filename"].Value;
                            string index = prop.ExtendedProperties["Index"].Value;
                            foreach (var revisionCollection in prop.ExtendedProperties["RevisionsCollection"].ExtendedProperties)
                            {
                                DataProperty cat = revisionCollection.ExtendedProperties["Category"];
                                // Categories are lowercased, so the saved "Note" and "TransForm"
                                // match these cases; any other category is ignored.
                                switch (cat.Value.ToLower())
                                {
                                    case "note":
                                        string noteValue = revisionCollection.ExtendedProperties["Value"].Value;
                                        try
                                        {
                                            // A failure while rebuilding a single note, such as a
                                            // missing model or a bad index, is swallowed so the
                                            // remaining entries still load.
                                            Revision revision = Revision.CreateNote(filename,
                                                int.Parse(index),
                                                noteValue, _mainWindow);
                                            revision.RevisionNumber =
                                                double.Parse(props["RevisionNumber"].Value,
                                                             CultureInfo.InvariantCulture);
                                            revision.IsEditable = setFlags;
                                            // If the visual already has a revision, for example
                                            // from an earlier record, this note is dropped.
                                            if (!Contains(revision.Visual3D)) RevisionList.Add(revision);
                                        }
                                        catch
                                        {

                                        }
                                        break;
                                    case "transform":
                                        // A missing or non-numeric matrix value throws here,
                                        // outside the inner try, so the outer handler reports it
                                        // and the remaining records are not loaded.
                                        var M11 = double.Parse(revisionCollection.ExtendedProperties["M11"].Value, CultureInfo.InvariantCulture);
                                        var M12 = double.Parse(revisionCollection.ExtendedProperties["M12"].Value, CultureInfo.InvariantCulture);
                                        var M13 = double.Parse(revisionCollection.ExtendedProperties["M13"].Value, CultureInfo.InvariantCulture);
                                        var M14 = double.Parse(revisionCollection.ExtendedProperties["M14"].Value, CultureInfo.InvariantCulture);
                                        var M21 = double.Parse(revisionCollection.ExtendedProperties["M21"].Value, CultureInfo.InvariantCulture);
                                        var M22 = double.Parse(revisionCollection.ExtendedProperties["M22"].Value, CultureInfo.InvariantCulture);
                                        var M23 = double.Parse(revisionCollection.ExtendedProperties["M23"].Value, CultureInfo.InvariantCulture);
                                        var M24 = double.Parse(revisionCollection.ExtendedProperties["M24"].Value, CultureInfo.InvariantCulture);
                                        var M31 = double.Parse(revisionCollection.ExtendedProperties["M31"].Value, CultureInfo.InvariantCulture);
                                        var M32 = double.Parse(revisionCollection.ExtendedProperties["M32"].Value, CultureInfo.InvariantCulture);
                                        var M33 = double.Parse(revisionCollection.ExtendedProperties["M33"].Value, CultureInfo.InvariantCulture);
                                        var M34 = double.Parse(revisionCollection.ExtendedProperties["M34"].Value, CultureInfo.InvariantCulture);
                                        var M44 = double.Parse(revisionCollection.ExtendedProperties["M44"].Value, CultureInfo.InvariantCulture);
                                        var OffsetX = double.Parse(revisionCollection.ExtendedProperties["OffsetX"].Value, CultureInfo.InvariantCulture);
                                        var OffsetY = double.Parse(revisionCollection.ExtendedProperties["OffsetY"].Value, CultureInfo.InvariantCulture);
                                        var OffsetZ = double.Parse(revisionCollection.ExtendedProperties["OffsetZ"].Value, CultureInfo.InvariantCulture);

                                        // Matrix3D takes the offsets in the fourth-row position
                                        // before M44, matching how SaveNotes split the matrix.
                                        var matrix = new Matrix3D(M11, M12, M13, M14, M21, M22, M23, M24,
                                            M31, M32, M33, M34, OffsetX, OffsetY, OffsetZ, M44);


                                        var transform = new MatrixTransform3D(matrix);
                                        try
                                        {
                                            // A transform entry creates a revision with an empty
                                            // note, or, if the visual already has one (such as the
                                            // note from the same ItemN, saved first), sets the
                                            // transform on it.
                                            Revision revisionT = Revision.CreateNote(filename, int.Parse(index), "", _mainWindow);
                                            if (!Contains(revisionT.Visual3D))
                                            {
                                                revisionT.Transform = transform;
                                                revisionT.RevisionNumber =
                                                    double.Parse(props["RevisionNumber"].Value, CultureInfo.InvariantCulture);
                                                revisionT.IsEditable = setFlags;
                                                RevisionList.Add(revisionT);
                                            }
                                            else
                                            {
                                                Instancce[revisionT.Visual3D].Transform = transform;
                                            }

                                        }
                                        catch
                                        {

                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            // Nothing is selected after a load, and SetTransforms then puts every stored matrix
            // back onto its visual.
            SelectedRevisionNote = null;

            RevisionHelper.UnselecVisuals(_mainWindow, true);
            SetTransforms();
        }

        /// <summary>
        /// Creates a note at the mouse-down point without adding it to RevisionList or selecting
        /// it.
        /// </summary>
        public Revision CreateRevision()
        {
            return Revision.CreateNote(MouseDownPoint, _mainWindow);
        }

        /// <summary>
        /// Puts each revision's stored Transform onto its visual's content; revisions without a
        /// transform keep whatever their content has.
        /// </summary>
        private static void SetTransforms()
        {
            foreach (var revision in Instancce)
            {
                if (revision.Transform == null) continue;
                var mv = revision.Visual3D as ModelVisual3D;
                if (mv != null)
                    mv.Content.Transform = revision.Transform;
            }
        }

        /// <summary>
        /// Shows every revision's model untransformed by setting identity on the content only; the
        /// stored Transform fields stay, so RestoreTransformToSelected can put them back.
        /// </summary>
        public void ApplyIdentityToSelected()
        {
                foreach (
                    var mv in
                        Instancce.Select(revision => revision.Visual3D as ModelVisual3D)
                            .Where(mv => mv != null))
                {
                    mv.Content.Transform = new MatrixTransform3D();
                }
        }

        /// <summary>
        /// Undoes ApplyIdentityToSelected by reapplying each revision's stored Transform to its
        /// visual's content.
        /// </summary>
        public void RestoreTransformToSelected()
        {
            foreach (var revision in Instancce)
            {
                if (revision.Transform == null) continue;
                var mv = revision.Visual3D as ModelVisual3D;
                if (mv != null)
                    mv.Content.Transform = revision.Transform;
            }
        }
    }
}
