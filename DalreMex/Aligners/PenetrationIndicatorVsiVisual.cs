/*
 * Builds and shows, for one tooth, a red arrow and a text label that report its penetration value
 * once it exceeds 0.17. Show always rebuilds the children through Draw, then adds the visual to
 * the screen or removes it according to ShouldBeOnScreen. Draw takes one of two paths. When the
 * current section has a set-up aligner, it scans every aligner stage up to that section and labels
 * the earliest flagged stage, the maximum and a spacing figure. Otherwise it labels the current
 * section's value alone. Hover and the per-tooth hide handlers change state and then call Show
 * again.
 */
using DalreMex.Extensions;
using DalreMex.Modeling;
using HelixToolkit.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;


namespace DalreMex.Aligners
{
    public class PenetrationIndicatorVsiVisual : VsiVisual, IHaveTooth, IShowable, IListable, ITransformable,
       ISelectable, IClickable, IPaintable, IHoverAction
    {

        /// <summary>
        /// Arch is read from the owning tooth's model, so MyTooth must be set before this is used.
        /// </summary>
        public sealed override TheModel.Arches Arch => MyTooth.ParentTheModel.Arch;

        public ToothGalronexVisual3D MyTooth { get; set; }

        public PenetrationIndicatorVsiVisual(ToothGalronexVisual3D myTooth1,  GalronexViewPort galronexViewPort, ModelVisual3D parentVisual,
            Model3D content)
            : base(galronexViewPort, parentVisual, content)
        {
            MyTooth = myTooth1;
            GalronexViewPort = galronexViewPort;
            // Every new indicator triggers a refresh of the view model's IPR sections.
            galronexViewPort.MainViewModel.UpdateIPRSections();
        }

        /// <summary>
        /// All three must hold: not hidden by the checkbox handlers, the tooth shown, and the
        /// penetration checkbox ticked.
        /// </summary>
        public bool ShouldBeOnScreen
            =>
                IsHidden == false && MyTooth.ShouldBeOnScreen  &&  GalronexViewPort.MainWindow.control.ShowPenetrationCb.IsChecked.Value;

        public void Show()
        {
            Draw();
            if (ShouldBeOnScreen)
            {
                AddVisualToScreen();
            }
            else
            {
                RemoveFromScreen();
            }
        }

        private void Draw()
        {
            // For the right-quadrant tooth with the smallest ToothIdIndex in the arch, Draw
            // returns at once and keeps whatever children it already has.
            if (Equals(this.MyTooth,
                this.MyTooth.ArchTeeth
                    .Where(p => p.ToothQuadrant == Modeling.Quadrant.Right)
                    .OrderBy(p => p.ToothIdIndex).ToList().First())) return;

            
            // When off screen, state is reset so Penetration reads 0 and MiddlePoint the origin.
            if (!ShouldBeOnScreen  )
            {
               ClearChilder();
                MiddlePoint = new Point3D();
                Penetration = 0;
                return;
            }    

            
            // The aggregate path runs only when an aligner exists for the current section and is
            // set up.
            if (MyTooth.Aligners.ContainsKey(MyTooth.MainViewModel.ModelStatus.Section) && MyTooth.Aligners[MyTooth.MainViewModel.ModelStatus.Section].IsSetup)
            {
                var text = "";
                var miniddlePoint = new Point3D();
                // This local shadows the Penetration property and tracks the maximum; the property
                // is set from it after the loop.
                double Penetration = 0;
                // The sentinel is above any stage number, so the first stage over the threshold
                // replaces it.
                var minAligner = 90000;
                ToothPenetrationData smallerPenetration = null;
                // Stages at or before the current section, oldest first.
                foreach (var aligner in MyTooth.Aligners.Keys.Where(p => p <= MyTooth.MainViewModel.ModelStatus.Section)
                    .OrderBy(p => p))
                {
                    var m = MyTooth.GetAlignerNumber(aligner);
                    // With automatic aligner generation on, stages numbered "*" are left out.
                    if(m == "*" &&
                        MyTooth.MainWindow.control.AutoAlignerGeneration.IsChecked == true)
                    {
                        continue;
                    }
                    var penetrationData = MyTooth.GetPenetrationData(aligner);
                    // Overwritten on every stage, so after the loop it holds the last stage's
                    // data, which may be null.
                    smallerPenetration = penetrationData;
                    // 0.17 is the reporting threshold. Shown values are rounded to the nearest
                    // 0.05, e.g. 0.23 × 20 = 4.6 → 5 → 0.25.
                    if (penetrationData != null && penetrationData.Penetration > 0.17)
                    {
                        text += $"Stage: {m} Penetration {Math.Round(penetrationData.Penetration * 20) / 20:F}" + " mm\r\n";
                        if (penetrationData.Penetration > Penetration)
                        {
                            Penetration = penetrationData.Penetration;
                        }
                        if (minAligner > aligner) minAligner = aligner;
                    }
                    // The arrow target ends up as the last non-null middle point found.
                    if (penetrationData != null && penetrationData.MiddlePoint != null)
                        miniddlePoint = (Point3D)penetrationData.MiddlePoint;
                    
                }
                ClearChilder();
                MiddlePoint = miniddlePoint;
                this.Penetration = Penetration;
                if (Penetration > 0.17)
                {
                    text = text.Trim();
                    var fontsize = 14;

                    // Label gives the earliest stage over the threshold, the maximum, and spacing
                    // = maximum minus the last stage's penetration (0 if that data is null); e.g.
                    // a maximum of 0.30 and a last value of 0.20 give 0.10.
                    text = $"IPR At: {MyTooth.GetAlignerNumber(minAligner)}\r\nMax: {Math.Round(Penetration * 20) / 20:F}" + " mm";
                    var spacing = smallerPenetration?.Penetration ?? 0;
                    text += $"\r\nSpacing: {Penetration - spacing:F}" + " mm";
                    fontsize = 16;
                    // The character at index 2 of ToothId must be a digit, or int.Parse throws;
                    // its value sets the label offset and height.
                    var num = int.Parse(MyTooth.ToothId[2].ToString());
                    // The direction tilts sideways by 0.5 per step above 1 and is mirrored for the
                    // right quadrant; for num 3 it is (1,0,1) or (−1,0,1), about (±0.707,0,0.707)
                    // after normalizing.
                    var normal = new Vector3D(.5 * (num - 1), 0, 1);
                    if (MyTooth.ToothQuadrant == Modeling.Quadrant.Right)
                        normal = new Vector3D(-.5 * (num - 1), 0, 1);

                    // Label and arrow-start heights grow by 0.6 per step; for num 3, tb = 9.8 and
                    // tu = 10.8.
                    var tb = 8d;
                    var tu = 9d;
                    tb += .6 * num;
                    tu += .6 * num;
                    normal.Normalize();
                    // The offset from MiddlePoint has length 6 + num, so 9 for num 3.
                    var translation = new TranslateTransform3D(normal * (6 + 1 * num));
                    var t = translation.Transform(MiddlePoint);
                    var y = t.Y + tu;
                    var y2 = t.Y + tb;
                    var y3 = t.Y + 3;
                    // On the lower arch the label sits below the point instead of above.
                    if (MyTooth.ParentTheModel.Arch == TheModel.Arches.Lower)
                    {
                        y = t.Y - tu;
                        y2 = t.Y - tb;
                        y3 = t.Y - 3;
                    }
                    // A hovered label gets a light red foreground; the border is translucent grey.
                    var text3d = MyTooth.GetText(this, Materials.White, fontsize, new FontFamily("Arial"), text, IsHover
                        ? new SolidColorBrush(Color.FromArgb(255, 255, 189, 189))
                        : MyTooth.MainWindow.TickNormalForeground, null, new SolidColorBrush(Color.FromArgb(120, 189, 189, 189)), .001,
                        new Point3D(t.X, y, t.Z));
                    var meshBuilder1 = new MeshBuilder();
                    // The arrow runs from just under the label to 3 units from the middle point in
                    // Y, at the unshifted middle point's X and Z.
                    meshBuilder1.AddArrow(new Point3D(t.X, y2, t.Z), new Point3D(miniddlePoint.X, y3, miniddlePoint.Z), 0.1, 3, 18);
                    var d0 = meshBuilder1.ToModelVisual3D(Materials.Red);

                    Children.Add(text3d);
                    Children.Add(d0);
                }
                return;
            }
            // Single-section path: only the current section's data is used, and missing data or a
            // missing middle point clears everything.
            var penetrationData2 = MyTooth.GetPenetrationData(MyTooth.MainViewModel.ModelStatus.Section);
            if (penetrationData2 == null)
            {
                ClearChilder();
                MiddlePoint = new Point3D();
                Penetration = 0;
                return;
            }
            if (penetrationData2.MiddlePoint == null)
            {
                ClearChilder();
                MiddlePoint = new Point3D();
                Penetration = 0;

                return;
            }
            ClearChilder();
            MiddlePoint = (Point3D)penetrationData2.MiddlePoint;
            Penetration = penetrationData2.Penetration;
            if (penetrationData2.Penetration > 0.17)
            {
                var num = int.Parse(MyTooth.ToothId[2].ToString());
                var normal = new Vector3D(.5 * (num - 1), 0, 1);
                if (MyTooth.ToothQuadrant == Modeling.Quadrant.Right)
                    normal = new Vector3D(-.5 * (num - 1), 0, 1);
                normal.Normalize();
                // Here the offset is 3 + num and MiddlePoint itself is moved, so the property
                // holds the shifted label anchor while the arrow still ends at the original middle
                // point.
                var translation = new TranslateTransform3D(normal * (3 + 1 * num));
                MiddlePoint = translation.Transform(MiddlePoint);
                var tb = 8d;
                var tu = 9d;
                tb += .6 * num;
                tu += .6 * num;
                var y = MiddlePoint.Y + tu;
                var y2 = MiddlePoint.Y + tb;
                var y3 = MiddlePoint.Y + 3;
                if (MyTooth.ParentTheModel.Arch == TheModel.Arches.Lower)
                {
                    y = MiddlePoint.Y - tu;
                    y2 = MiddlePoint.Y - tb;
                    y3 = MiddlePoint.Y - 3;
                }
                // This label shows only the rounded value, at font size 24.
                var text3d = MyTooth.GetText(this, Materials.White, 24, new FontFamily("Arial"), Math.Round(penetrationData2.Penetration * 20) / 20 + " mm", MyTooth.MainWindow.TickNormalForeground,
                    null, new SolidColorBrush(Color.FromArgb(120, 189, 189, 189)), .001, new Point3D(MiddlePoint.X, y, MiddlePoint.Z));
                var meshBuilder1 = new MeshBuilder();
                meshBuilder1.AddArrow(new Point3D(MiddlePoint.X, y2, MiddlePoint.Z), new Point3D(penetrationData2.MiddlePoint.Value.X, y3, penetrationData2.MiddlePoint.Value.Z), 0.1, 3, 18);
                var d0 = meshBuilder1.ToModelVisual3D(Materials.Red);

                Children.Add(text3d);
                Children.Add(d0);
            }
        }

        private void ClearChilder()
        {

            // Each billboard label is unsubscribed from viewport hover before clearing, so removed
            // labels stop receiving hover events.
            foreach (var child in Children)
            {

                var textVisual = child as GalronexBillboardTextVisual3D;
                if (textVisual != null)
                {
                    MyTooth.GalronexViewPort.VisualHover -= textVisual.GalronexViewPort_VisualHover;
                }
            }
            Children.Clear();
        }

        public double Penetration { get; set; }
        public Point3D MiddlePoint { get; set; }

        public bool IsHidden { get; set; }
        public Transform3D PreTreatmentTransform3D { get; set; }

        /// <summary>
        /// Identity, so UpdateTransform leaves the indicator where it was drawn.
        /// </summary>
        public Transform3D GetFinalTransform()
        {
            return Transform3D.Identity;
        }

        public void UpdateTransform()
        {
            Transform = GetFinalTransform().Clone();
        }

        public Modifications.GalronexContextMenu GalronexContextMenu { get; }
        public bool IsSelected { get; set; }

        public void SingleObject_Checked(object sender, RoutedEventArgs e)
        {

            // Checking the single-object option hides the indicator unless the tooth or the
            // indicator is selected.
            if (MyTooth.IsSelected || IsSelected ) return;
            IsHidden = true;
            Show();
        }

        public void SingleObject_Unchecked(object sender, RoutedEventArgs e)
        {
            IsHidden = false;
            Show();
        }


        public void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e)
        {

            // The undo-strip button is shown only when a stripper indicator is the selected visual
            // and collapsed for any other selection.
            if (e.SelectedVisual is StripperIndicatorVsiVisual)
            {
                GalronexViewPort.MainWindow.ReviseSetupControl.UndoStripBn.Visibility = Visibility.Visible;
                ShowOptions();
            }
            else
            {
                GalronexViewPort.MainWindow.ReviseSetupControl.UndoStripBn.Visibility = Visibility.Collapsed;
            }
        }


        public void GalronexViewPort_AllDeselected(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }



        public void HideOptions()
        {

        }

        public Color Color
        {
            get
            {

                // Selected state takes priority over hover; with neither, the colour is
                // CornflowerBlue.
                if (IsSelected)
                {
                    return IsHover ? ToothSelectedHover : ToothSelected;
                }
                else if (IsHover) return ToothHover;
                else return Colors.CornflowerBlue;
            }

        }

        /// <summary>
        /// Half the tooth's opacity.
        /// </summary>
        public double Opacity => MyTooth.Opacity / 2;

        public Material Material { get; set; }

        public bool IsHover { get; set; }

        public new void Dispose()
        {
            base.Dispose();
        }

        #region Revization

        public void ChangeHover(bool hover)
        {
            // An unchanged hover state returns early and skips a full redraw.
            if (IsHover == hover) return;
            IsHover = hover;
            Show();
        }

        #endregion
    }
}
