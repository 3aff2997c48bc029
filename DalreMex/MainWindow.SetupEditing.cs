/*
 * Event handlers for the main window that edit a staged setup. They read MainViewModel.AllVisuals
 * (tooth, bracket and attachment visuals), MainViewModel.ModelStatus.Section and ViewPort1's
 * current selection. They then add, delete, split or navigate sections shown as ticks on
 * SectionsSlider, nudge or rotate the selected bracket or attachment, or run reports and exports.
 * Most handlers change visuals or aligners first and then call MainViewModel.MoveTo or Update so
 * the viewport redraws. Each tooth visual keeps its aligners keyed by section, and several
 * handlers step through those keys in units of 10. The export handler runs a fixed sequence,
 * toggling status panels between steps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using DalreMex.Aligners;
using DalreMex.Extensions;
using DalreMex.Helpers;
using DalreMex.Modeling;
using DalreMex.Modifications;
using GalronexApiClient;
using TorviLio;
using DigitalRune.Geometry.Collisions;
using HelixToolkit.Wpf;
using Ionic.Zip;
using MaterialDesignThemes.Wpf;
using Buffer = System.Buffer;
using DigitalRune.Geometry;

namespace DalreMex {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {

        /// <summary>
        /// Draws the occlusogram on every selected tooth visual; unselected teeth and non-tooth
        /// visuals are left alone.
        /// </summary>
        private void TestButton3_OnClick(object sender, RoutedEventArgs e)
        {
            Parallel.ForEach(MainViewModel.AllVisuals.Where(p => p.IsSelected).OfType<ToothGalronexVisual3D>(), item =>
            {
            });
            foreach (var visual in MainViewModel.AllVisuals.Where(p => p.IsSelected).OfType<ToothGalronexVisual3D>()) {

                visual.DrawOcclussogram();
            }
        }

        /// <summary>
        /// Re-splits the case into one section fewer, for example SplitSections(4) when
        /// TotalSections is 5; the guard keeps SplitSections from ever receiving -1.
        /// </summary>
        private void RemoveSection_OnClick(object sender, RoutedEventArgs e)
        {
            if (MainViewModel.TotalSections > 0)
                MainViewModel.SplitSections(MainViewModel.TotalSections - 1);
        }

        /// <summary>
        /// Gives every bracket visual the same light-gray material: an opaque diffuse layer, a
        /// faint white specular layer with power 5, and an almost transparent gray emissive layer.
        /// </summary>
        private void TestBracketColorButton_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var viz in MainViewModel.AllVisuals.OfType<BracketGalronexVisual3D>()) {
                var materialGroup = new MaterialGroup();
                materialGroup.Children.Add(new DiffuseMaterial(new SolidColorBrush(Color.FromArgb(255, 230, 230, 230))));
                materialGroup.Children.Add(new SpecularMaterial(new SolidColorBrush(Color.FromArgb(50, 255, 255, 255)), 5));
                materialGroup.Children.Add(new EmissiveMaterial(new SolidColorBrush(Color.FromArgb(5, 200, 200, 200))));

                // The same group is set as front and back material so the bracket looks alike from
                // either side of its faces.
                viz.Content.ToGeometryModel3D().Material = materialGroup;
                viz.Content.ToGeometryModel3D().BackMaterial = materialGroup;
            }
        }

        /// <summary>
        /// Only the maxillary base visual is refreshed; First throws InvalidOperationException if
        /// no visual has that arch and model type.
        /// </summary>
        private void RefreshGumSection_OnClick(object sender, RoutedEventArgs e) {
            BaseGalronexVisual3D gumVisual = MainViewModel.AllVisuals.OfType<BaseGalronexVisual3D>().First(p => p.ParentTheModel.Arch == TheModel.ArchType.Maxilar && p.ParentTheModel.ModelType == TheModel.ModelTypes.Base);
            gumVisual.RefreshGumSection();
        }

        /// <summary>
        /// Does nothing unless the second selection slot holds a bracket visual.
        /// </summary>
        private void SaveBracketTorqueBn_OnClick(object sender, RoutedEventArgs e) {
            if (ViewPort1.SelectedVisual2 is BracketGalronexVisual3D bracketVisual) {
                bracketVisual.SaveBracketTorque();
            }
        }

        /// <summary>
        /// Jumps to the last section, taken as the largest slider tick; Max throws on an empty tick
        /// collection.
        /// </summary>
        private void PostBn_OnClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.MoveTo((int)SectionsSlider.Ticks.Max(), null);
        }

        private void LoadWirePointsBn_OnClick(object sender, RoutedEventArgs e) {

            MainViewModel.LoadWirePoints(logIncidents: true);
        }

        /// <summary>
        /// ShowDialog returns a nullable bool, so a closed or cancelled dialog (false or null)
        /// leaves the sections unchanged.
        /// </summary>
        private void SelectSectionsBn_OnClick(object sender, RoutedEventArgs e) {
            var dialog = new  Aligners.SelectNumberOfSections();
            if (dialog.ShowDialog()==true) {
                MainViewModel.SplitSections(dialog.Sections);
            }
        }

        /// <summary>
        /// Any failure from SaveAlbFile is caught here and shown as a message box instead of
        /// escaping this async void handler.
        /// </summary>
        public async void SaveAlb_OnClick(object sender, RoutedEventArgs e) {
            try
            {
                await MainViewModel.SaveAlbFile();
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }
        }

        private void UnextractTeethBn_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var viz in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>()) {
                viz.UnExtract();
            }
        }

        private void SaveBracketPosition_OnClick(object sender, RoutedEventArgs e) {
            MainViewModel.ClearBracketPositions();
        }

        /// <summary>
        /// Keeps the view model in step with both sliders while the mouse moves over them, and
        /// unchecks ToggleButton on every move.
        /// </summary>
        public void SectionsSlider_PreviewMouseMove(object sender, MouseEventArgs e) {
            Debug.WriteLine("Section Slider Mouse Move");
            ToggleButton.IsChecked = false;
            // The version is compared with CurrVersion first, so repeated mouse-move events call
            // MoveTo only when the revision actually changed; CurrVersion is stored before the
            // move.
            if (CurrVersion != VersionSlider.Value) {
                CurrVersion = (int?) VersionSlider.Value;
                if (MainViewModel != null) {

                    MainViewModel.MoveTo(null, (int) VersionSlider.Value);
                    SelectedVersionTB.Text = "Selected Revision: " + CurrVersion;
                }
            }
            // A changed section value moves the view to that section, leaving the version argument
            // null.
            if (CurrSection != SectionsSlider.Value) {

                if (MainViewModel != null) {
                    MainViewModel.MoveTo((int) SectionsSlider.Value, null);
                }
            }


            // When revisions are attached to a window, notes are hidden and reloaded for the new
            // position, every revision manipulator is taken out of the viewport, and MovingVisual
            // is cleared.
            if (Revisions.Instance._mainWindow != null) {
                Revisions.Instance.HideAllNotes();
                Revisions.Instance.LoadNotes();
                foreach (var result in Revisions.Instance.Where(result => result.Manipulator != null)) {

                    ViewPort1.Children.Remove(result.Manipulator);

                }
                Revisions.Instance.MovingVisual = false;
            }
        }

        /// <summary>
        /// Adds a section and marks it as a setup stage on every tooth. With Section 30,
        /// AddSection(40) runs, each tooth's aligner at key 130 gets IsSetup, and the view moves to
        /// 130 if Section is still 30.
        /// </summary>
        private void AddSection_OnClick(object sender, RoutedEventArgs e) {
            var currSection = MainViewModel.ModelStatus.Section + 10;
            MainViewModel.AddSection(MainViewModel.ModelStatus.Section + 10,false);
            foreach (var tv in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>()) {
                var currAligner = tv.Aligners[currSection+90];
                currAligner.IsSetup = true;
            }
            MainViewModel.MoveTo(MainViewModel.ModelStatus.Section + 100);
        }

        /// <summary>
        /// Removes the current section after first carrying the earlier pose forward on each tooth.
        /// </summary>
        private void DeleteSectionBn_OnClick(object sender, RoutedEventArgs e) {
            // With no tooth visuals there is nothing to delete, so the handler returns.
            var viz = MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().FirstOrDefault();
            if (viz == null) return;
            // The key of this first tooth's current aligner decides which section is deleted after
            // the loop.
            var currAligner =viz.Aligners[MainViewModel.ModelStatus.Section];

            foreach (var tv in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>()) {
                var currentCurrentAligner = tv.Aligners[MainViewModel.ModelStatus.Section];
                // The nearest earlier aligner flagged IsSetup; for keys 0, 10 (setup) and 20 with
                // current 20, it picks 10.
                var prevAligner =
                    tv.Aligners.Where(p => p.Key < currentCurrentAligner.Key && p.IsSetup).OrderByDescending(p => p.Key).FirstOrDefault();
                // Teeth with no earlier setup aligner keep their current transformation and are
                // not re-split.
                if (prevAligner == null) continue;
                // The current aligner takes the earlier setup pose, then SplitAligners recomputes
                // that tooth's aligners from it.
                currentCurrentAligner.Transformation = prevAligner.Transformation.Clone();
                MainViewModel.SplitAligners(tv,false);
            }
            MainViewModel.DeleteSection(currAligner.Key);
            // After deletion the view jumps to the largest remaining tick.
            MainViewModel.MoveTo((int)SectionsSlider.Ticks.Max(), null);
        }

        /// <summary>
        /// Moves to the largest tick below the current section; with ticks 0, 10, 20 and Section 20
        /// it moves to 10. When none is lower, FirstOrDefault yields 0 and the view moves to 0.
        /// </summary>
        public void BeforeSectionBn_OnClick(object sender, RoutedEventArgs e) {
            var prevSection =
                SectionsSlider.Ticks.OrderByDescending(p => p).FirstOrDefault(p => p < MainViewModel.ModelStatus.Section);
            MainViewModel.MoveTo((int)prevSection, null);
        }

        /// <summary>
        /// Moves to the smallest tick above the current section; with ticks 0, 10, 20 and Section
        /// 10 it moves to 20.
        /// </summary>
        public void AfterSectionBn_OnClick(object sender, RoutedEventArgs e) {

            var nextSection = SectionsSlider.Ticks.OrderBy(p => p).FirstOrDefault(p => p > MainViewModel.ModelStatus.Section);
            // When no tick is higher, FirstOrDefault returns 0, which fails this check for a
            // non-negative section, so nothing moves at the last section.
            if (nextSection>MainViewModel.ModelStatus.Section) {
                MainViewModel.MoveTo((int)nextSection, null);
            }
        }

        /// <summary>
        /// Disposes every disposable visual in AllVisuals and VsiList.
        /// </summary>
        private void CleanScreenBn_OnClick(object sender, RoutedEventArgs e)
        {
            // Items are gathered into a separate list before any Dispose call, so neither
            // collection is enumerated while its items are disposed.
            var deleteList = new List<IDisposable>();
            foreach (var viz in MainViewModel.AllVisuals.OfType<IDisposable>()) {
                deleteList.Add(viz);
            }
            foreach (var viz in MainViewModel.VsiList.OfType<IDisposable>())
            {
                deleteList.Add(viz);
            }

            foreach (var visual3 in deleteList) {
                // A failing Dispose is swallowed so the remaining visuals are still disposed.
                try {
                    visual3.Dispose();
                }
                catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Restores the selected bracket's torque to the value in its API bracket points.
        /// </summary>
        private void ResetTorqueBn_Click(object sender, RoutedEventArgs e) {
            if (ViewPort1.SelectedBracket != null) {
                ViewPort1.SelectedBracket.Torque = ViewPort1.SelectedBracket.BracketPointsFromApi.Torque;
            }
        }

        /// <summary>
        /// Shows one message box per bracket whose torque exceeds 45 in magnitude: -50 is listed,
        /// 45 is not.
        /// </summary>
        private void ShowTorqueBn_Click(object sender, RoutedEventArgs e) {
            foreach (var viz in MainViewModel.AllVisuals.OfType<BracketGalronexVisual3D>().Where(p => Math.Abs(p.Torque)>45)) {
                MessageBox.Show(viz.MyTooth.ToothId + " -> "+viz.Torque.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Hovering a view grid shows that view's controls; leaving the side and occlusal grids
        /// hides theirs.
        /// </summary>
        private void FrontViewGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            ControlsVisibility.ShowFrontViewControls(Visibility.Visible);
        }

        private void FrontViewGrid_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void SideViewGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            ControlsVisibility.ShowSideViewControls(Visibility.Visible);
        }

        private void SideViewGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            ControlsVisibility.ShowSideViewControls(Visibility.Hidden);
        }

        private void OcclusalViewGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            ControlsVisibility.ShowOcclusalViewControls(Visibility.Visible);
        }

        private void OcclusalViewGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            ControlsVisibility.ShowOcclusalViewControls(Visibility.Hidden);
        }

        /// <summary>
        /// Up button. A selected bracket is translated with RIGHT on the maxillary arch and LEFT
        /// otherwise. A selected attachment gets UP when IsShifted and RIGHT otherwise, on either
        /// arch. Both can move in one click if both are selected.
        /// </summary>
        private void ToothUpBn_Click(object sender, RoutedEventArgs e)
        {
            if (ViewPort1.SelectedBracket != null) {
                ViewPort1.SelectedBracket.TransformBracket(new TransformEventArgs(Direction.Up, TransformType.Translate, ViewPort1.Viewport, ViewPort1.SelectedBracket.ParentTheModel.Arch == TheModel.ArchType.Maxilar ? TransformationOption.RIGHT : TransformationOption.LEFT));
            }
            if (ViewPort1.SelectedVisual3 is AttachmentVsiVisual av) {
                av.TransformBracket(new TransformEventArgs(Direction.Up, TransformType.Translate, ViewPort1.Viewport, av.Arch == TheModel.ArchType.Maxilar ? av.IsShifted? TransformationOption.UP: TransformationOption.RIGHT : av.IsShifted ? TransformationOption.UP : TransformationOption.RIGHT));
            }

        }

        /// <summary>
        /// Down button. A bracket gets LEFT on the maxillary arch and RIGHT otherwise; an
        /// attachment gets DOWN when IsShifted and LEFT otherwise.
        /// </summary>
        private void ToothDownBn_Click(object sender, RoutedEventArgs e)
        {
            if (ViewPort1.SelectedBracket != null) {
                ViewPort1.SelectedBracket.TransformBracket(new TransformEventArgs(Direction.Up, TransformType.Translate, ViewPort1.Viewport, ViewPort1.SelectedBracket.ParentTheModel.Arch == TheModel.ArchType.Maxilar ? TransformationOption.LEFT : TransformationOption.RIGHT));
            }
            if (ViewPort1.SelectedVisual3 is AttachmentVsiVisual av) {
                av.TransformBracket(new TransformEventArgs(Direction.Up, TransformType.Translate, ViewPort1.Viewport, av.Arch == TheModel.ArchType.Maxilar ? av.IsShifted ? TransformationOption.DOWN : TransformationOption.LEFT : av.IsShifted ? TransformationOption.DOWN : TransformationOption.LEFT));
            }
        }

        /// <summary>
        /// Right button. The bracket option depends on the selected tooth's quadrant rather than
        /// the bracket's arch: DOWN for Upper, UP otherwise. An attachment gets RIGHT when
        /// IsShifted and DOWN otherwise.
        /// </summary>
        private void ToothRightBn_Click(object sender, RoutedEventArgs e)
        {
            if (ViewPort1.SelectedBracket != null) {
                ViewPort1.SelectedBracket.TransformBracket(new TransformEventArgs(Direction.Up, TransformType.Translate, ViewPort1.Viewport, ViewPort1.SelectedTooth.ToothQuadrant == TheTooth.ToothQuadrants.Upper ? TransformationOption.DOWN : TransformationOption.UP));
            }
            if (ViewPort1.SelectedVisual3 is AttachmentVsiVisual av) {
                av.TransformBracket(new TransformEventArgs(Direction.Right, TransformType.Translate, ViewPort1.Viewport, av.Arch == TheModel.ArchType.Maxilar ? av.IsShifted ? TransformationOption.RIGHT : TransformationOption.DOWN : av.IsShifted ? TransformationOption.RIGHT : TransformationOption.DOWN));
            }
        }

        /// <summary>
        /// Left button. A bracket gets UP for an Upper tooth and DOWN otherwise; an attachment gets
        /// LEFT when IsShifted and UP otherwise.
        /// </summary>
        private void ToothLeftBn_Click(object sender, RoutedEventArgs e)
        {
            if (ViewPort1.SelectedBracket != null) {
                ViewPort1.SelectedBracket.TransformBracket(new TransformEventArgs(Direction.Up, TransformType.Translate, ViewPort1.Viewport, ViewPort1.SelectedTooth.ToothQuadrant == TheTooth.ToothQuadrants.Upper ? TransformationOption.UP : TransformationOption.DOWN));
            }
            if (ViewPort1.SelectedVisual3 is AttachmentVsiVisual av) {
                av.TransformBracket(new TransformEventArgs(Direction.Left, TransformType.Translate, ViewPort1.Viewport, av.Arch==TheModel.ArchType.Maxilar ? av.IsShifted? TransformationOption.LEFT : TransformationOption.UP : av.IsShifted? TransformationOption.LEFT : TransformationOption.UP));
            }
        }

        /// <summary>
        /// A bracket is rotated with RotateRight; an attachment has ExtraAngulation lowered by one
        /// before the same rotation is applied.
        /// </summary>
        private void ToothRotateLeftBn_Click(object sender, RoutedEventArgs e)
        {
            if (ViewPort1.SelectedBracket != null) {
                ViewPort1.SelectedBracket.TransformBracket(new TransformEventArgs(Direction.Up, TransformType.Rotate, ViewPort1.Viewport, TransformationOption.RotateRight));
            }
            if (ViewPort1.SelectedVisual3 is AttachmentVsiVisual av) {
                av.ExtraAngulation-=1;
                av.TransformBracket(new TransformEventArgs(Direction.Up, TransformType.Rotate, ViewPort1.Viewport, TransformationOption.RotateRight));
            }
        }

        /// <summary>
        /// Mirror of the other rotate button: a bracket gets RotateLeft, and an attachment has
        /// ExtraAngulation raised by one first.
        /// </summary>
        private void ToothRotateRightBn_Click(object sender, RoutedEventArgs e)
        {
            if (ViewPort1.SelectedBracket != null) {
                ViewPort1.SelectedBracket.TransformBracket(new TransformEventArgs(Direction.Up, TransformType.Rotate, ViewPort1.Viewport, TransformationOption.RotateLeft));
            }
            if (ViewPort1.SelectedVisual3 is AttachmentVsiVisual av) {
                av.ExtraAngulation += 1;
                av.TransformBracket(new TransformEventArgs(Direction.Up, TransformType.Rotate, ViewPort1.Viewport, TransformationOption.RotateLeft));
            }
        }

        /// <summary>
        /// Recomputes the aligners of each selected tooth from its current transformations.
        /// </summary>
        public void SplitBn_Click(object sender, RoutedEventArgs e)
        {
            foreach (var visual in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.IsSelected)) {
                MainViewModel.SplitAligners(visual, false);
            }
        }

        /// <summary>
        /// Reports the first section where two selected teeth touch. Only the first two selected
        /// tooth visuals are used, and fewer than two ends the handler.
        /// </summary>
        private void StripReportBn_Click(object sender, RoutedEventArgs e)
        {
            var visuals = MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.IsSelected).Take(2).ToList();
            if (visuals.Count() < 2)
                return;
            var viz1 = visuals.ElementAt(0);
            var viz2 = visuals.ElementAt(1);

            // Contact positions are computed lazily, only for a tooth that has none yet.
            if (viz1.ContactPositions == null) {
                viz1.GetContactPositions();
            }
            if (viz2.ContactPositions == null) {
                viz2.GetContactPositions();
            }
            bool result = false;
            // Aligner keys are scanned in ascending order, so the first hit is the earliest stage;
            // the second tooth is looked up by the same key and must have an aligner there.
            foreach (var aligner in viz1.Aligners.OrderBy(p=>p.Key)) {
                // Each tooth is triangulated in its pose at this key, and the two meshes are
                // tested in a fresh collision domain on every iteration.
                var t1 = viz1.Triangulate(viz1.Aligners[aligner.Key].Transformation);
                var t2 = viz2.Triangulate(viz2.Aligners[aligner.Key].Transformation);
                CollisionObject collisionObject1 = new CollisionObject(t1);
                CollisionObject collisionObject2 = new CollisionObject(t2);
              
                CollisionDetection testCollision = new CollisionDetection();
                CollisionDomain cd = new CollisionDomain(testCollision);
                cd.CollisionObjects.Add(collisionObject1);
                cd.CollisionObjects.Add(collisionObject2);
                bool haveContact = testCollision.HaveContact(collisionObject1, collisionObject2);
                if (haveContact == true)
                {
                    result = true;
                    // The key is divided by 100 for display, so a hit at key 300 shows 3; the loop
                    // stops at the first contact.
                    MessageBox.Show(string.Format("First Contact at: {0}",aligner.Key/100));
                    break;
                }

            }
            if (!result) {
                MessageBox.Show("No Contacts");
            }
        }

        /// <summary>
        /// A selected attachment is disposed and its tooth reselected; any other selection goes to
        /// ReviseSetupControl's bracket removal, called with null arguments.
        /// </summary>
        private void DeleteBracketBn_Click(object sender, RoutedEventArgs e) {
            if (ViewPort1.SelectedVisual3 is AttachmentVsiVisual av) {
                av.Dispose();
                av.MyTooth.SelectVisual();
            }
            else {
                ReviseSetupControl.RemoveBracketBn_OnClick(null,null);
            }
            
        }

        /// <summary>
        /// For an attachment, ApplySurface runs before and after the rotation and angulation steps;
        /// other selections fall back to ReviseSetupControl's reset handler.
        /// </summary>
        private void ReapplyBracketBn_Click(object sender, RoutedEventArgs e) {
            if (ViewPort1.SelectedVisual3 is AttachmentVsiVisual av) {
                av.ApplySurface();
                av.RotateBracketRotation();
                av.RotateBracketAngulation();
                av.ApplySurface();
            }
            else {
                ReviseSetupControl.Reset_Copy_Click(null,null);
            }
        }

        /// <summary>
        /// Toggles the IPR flag on the viewport and calls Update so the change is shown.
        /// </summary>
        private void DisableIPRBn_Click(object sender, RoutedEventArgs e) {
            ViewPort1.DisableIPR = !ViewPort1.DisableIPR;
            MainViewModel.Update();
        }

        /// <summary>
        /// Lists each bracket that has a catalog id as tooth id and catalog id, ordered by tooth
        /// index; with no such brackets the box is empty.
        /// </summary>
        private void ShowRxBn_Click(object sender, RoutedEventArgs e) {
            var result = "";
            foreach (var brViz in MainViewModel.AllVisuals.OfType<BracketGalronexVisual3D>().Where(p=>p.CatalogId!=null).OrderBy(p=>p.MyTooth.ToothIdIndex)) {
                result = result + (brViz.MyTooth.ToothId + " -> " + brViz.CatalogId+"\r\n");
            }
            MessageBox.Show(result);
        }

        /// <summary>
        /// Toggles the print-model view and calls Update so the scene reflects the new flag.
        /// </summary>
        private void ShowPrintModelBn_Click(object sender, RoutedEventArgs e) {
            MainViewModel.ShowPrintModel = !MainViewModel.ShowPrintModel;
            MainViewModel.Update();
        }

        /// <summary>
        /// Exports the case in a fixed order: incongruence printing per bracket, saving attachment
        /// incongruences, bracket orders, a gum order, an optional PDF report, tooth export and
        /// config export.
        /// </summary>
        public async void ExportAlignersBn_Click(object sender, RoutedEventArgs e)
        {
            // Export stops here until the case has been saved.
            if (DataApi.IsCaseSaved()==false) {
                MessageBox.Show("Please Save Your Case First");
                return;
            }
            
            // One entry per tooth visual holding only its tooth id; the loop below uses it to look
            // up a bracket's tooth.
            var resultAligners = MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Select(p=>p.Aligners.OrderByDescending(x=>x.Key).FirstOrDefault()).Select(p=>new {p.MyTooth.ToothId}).ToList();
            foreach (var bs in MainViewModel.AllVisuals.OfType<BracketGalronexVisual3D>().OrderBy(p=>p.MyTooth.ToothIdIndex))
            {
                try
                {
                    // Brackets without manually applied incongruences are skipped.
                    if (bs.BracketPointsFromApi.ManualApplyIncongruences==null)
                    {
                        continue;
                    }
                    var bsMaterial = new DiffuseMaterial(new SolidColorBrush(bs.Color));
                    foreach (var incongruenceRange in bs.BracketPointsFromApi.ManualApplyIncongruences)
                    {
                        // Ranges missing a start or an end section are ignored.
                        if (!incongruenceRange.InitSection.HasValue || !incongruenceRange.EndSection.HasValue)
                        {
                            continue;
                        }
                        // First throws if the bracket's tooth has no tooth visual; the catch below
                        // reports that and moves on to the next bracket.
                        var toothAligner = resultAligners.First(p=>p.ToothId==bs.MyTooth.ToothId);
                        

                        // Prints one incongruence per section from the start up to but not
                        // including the end, in steps of 10: start 20 and end 50 print 20, 30 and
                        // 40, each in the bracket's color.
                        for (int section = incongruenceRange.InitSection.Value; section < incongruenceRange.EndSection.Value; section = section+10)
                        {
                            var bracket = incongruenceRange.GetDto();
                            var bracketMd = new ModelApi.Model.BracketMd(bracket, DataApi.GetAlignerTransformationId(toothAligner.ToothId, section));
                            await bracketMd.PrintIncongruenceAsync(bsMaterial.Brush as SolidColorBrush);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A failure is reported and the loop continues with the next bracket rather
                    // than stopping the export.
                    ErrorHandling.ReportApiError(exception.Message,exception);
                    
                }
            }

            SavingPanel.Visibility = Visibility.Visible;
            ModelApi.Model.ModelAligner.SaveAttachmentIncongruences(DataApi.CurrPatient);
            SavingPanel.Visibility = Visibility.Collapsed;

            OrderPanel.Visibility = Visibility.Visible;
            // Orders are materialized once, so the schedule and the placed orders use the same
            // list.
            var bracketOrders = ExportBracketModel.Instance.GetOrders().ToList();
            if (bracketOrders.Any()) {
                // Show returns true only when the user chooses the custom "Order" button.
                var result = BracketsWindow.Instance.Show("Orders", "Bracket Orders", PackIconKind.InformationVariant, BracketButtons.YesNo, MessageBracketIcon.Information, customYesButton: "Order",customNoButton: "Cancel" );
                if (result) {
                    BracketsWindow.Instance.PatientNameTb.Text = $"Patient: {DataApi.CurrPatient.Name}";
                    // The schedule is built before the dialog opens, and orders are placed from
                    // the schedule details the dialog collected after it closes.
                    ExportBracketModel.Instance.CreateSchedule(bracketOrders);
                    BracketsWindow.Instance.ShowDialog();
                    ExportBracketModel.Instance.PlaceOrders(BracketsWindow.Instance._scheduleDetails, bracketOrders);
                }
            }

            // The gum step runs only when PlaceGumOrderIfPossible returns true.
            var gumOrder = ExportGumOrder.PlaceGumOrderIfPossible();
            if (gumOrder)
            {
                var result = BracketsWindow.Instance.Show("Orders", "Gum Order", PackIconKind.InformationVariant, BracketButtons.YesNo, MessageBracketIcon.Information, customYesButton: "Order", customNoButton: "Cancel");
                if (result) {
                    ExportBracketModel.Instance.CreateScheduleGum();
                    BracketsWindow.Instance.ShowDialog();


                    // The notification waits one second on a background thread, then is created
                    // through Dispatcher.Invoke because WPF UI objects must be made on the
                    // dispatcher thread.
                    Task.Run(() => {
                        Thread.Sleep(1000);
                        Dispatcher.Invoke(() => {
                            new Actopus("Orders placed");
                        });

                    });
                }
            }
            OrderPanel.Visibility = Visibility.Collapsed;


            AlignerPanel.Visibility = Visibility.Visible;
            // The PDF report is created only when the PdfReport setting is on; success shows a
            // notification.
            if (Properties.Settings.Default.PdfReport) {

                   var result = await VersionReportHelper.CreateReportpng();
                   if (result)
                   {
                       new Actopus("Pdf Report Created");
                   }

            }
           


            var exportToothResult = await ExportTeethModel.Export();
            
            AlignerPanel.Visibility =  Visibility.Collapsed;

            ExportBracketModel.ExportToConfigProj();

            AlignerPanel.Visibility = Visibility.Collapsed;
            // Finally restores the default cursor and re-enables the main canvas.
            Dispatcher.Invoke(new Action(() =>
            {
                Cursor = null;
                mainCanvas.IsEnabled = true;
            }));
        }
    }
}
