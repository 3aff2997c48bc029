/*
 * Shows the size of one stripping between two teeth as a billboard text label. The label is built
 * once in the constructor from the stripper's size and centre, and the view model's IPR sections
 * are refreshed. The visual appears only at the stripper's own section, with the IPR checkbox
 * ticked and the first tooth visible. Its transform copies the stripper's own 3D visual. Disposing
 * undoes the stripping on both teeth by restoring their backup geometry, then removes the stripper
 * from the first tooth.
 */
using DalreMex.Extensions;
using DalreMex.Modeling;
using HelixToolkit.Wpf;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;


namespace DalreMex.Aligners
{
    public class StripperIndicatorVsiVisual : VsiVisual, IHaveTooth, IShowable, IListable, ITransformable,
           ISelectable, IClickable, IPaintable
    {
        public ToothGalronexVisual3D MyTooth2
        {
            get; set;
        }
        public Stripper Stripper { get; set; }

        /// <summary>
        /// Depends on MyTooth, which is why the constructor assigns it before reading Arch.
        /// </summary>
        public sealed override TheModel.Arches Arch => MyTooth.ParentTheModel.Arch;

        public ToothGalronexVisual3D MyTooth { get; set; }

        public StripperIndicatorVsiVisual(ToothGalronexVisual3D myTooth1, ToothGalronexVisual3D myTooth2, Stripper stripper, GalronexViewPort galronexViewPort, ModelVisual3D parentVisual,
            Model3D content)
            : base(galronexViewPort, parentVisual, content)
        {
            MyTooth = myTooth1;
            MyTooth2 = myTooth2;
            this.Stripper = stripper;
            GalronexViewPort = galronexViewPort;
            // The label sits 5 units above the stripper centre, or 5 below on the lower arch, and
            // 6 units further along Z.
            var y = stripper.Center.Y + 5;
            if (Arch == TheModel.Arches.Lower)
            {
                y = stripper.Center.Y - 5;
            }
            var text3d = new BillboardTextVisual3D
            {
                Material = Materials.White,
                FontSize = 24,
                FontFamily = new FontFamily("Comic Sans MS"),
                Text = $"{stripper.Size:0.##}" + " mm",
                Foreground = galronexViewPort.MainWindow.TickNormalForeground,
                Background = null,
                BorderBrush = new SolidColorBrush(Color.FromArgb(120, 189, 189, 189)),
                DepthOffset = .001,
                Position = new Point3D(stripper.Center.X, y, stripper.Center.Z + 6)
            };


            Children.Add(text3d);
            galronexViewPort.MainViewModel.UpdateIPRSections();
        }

        public bool ShouldBeOnScreen
       =>
                IsHidden == false && GalronexViewPort.MainViewModel.ModelStatus.Section == Stripper.Section && GalronexViewPort.MainWindow.control.ShowIPRCb.IsChecked.Value && MyTooth.ShouldBeOnScreen;


        public void Show()
        {
            if (ShouldBeOnScreen)
            {
                AddVisualToScreen();
            }
            else
            {
                RemoveFromScreen();

            }

        }
        public bool IsHidden { get; set; }

        public Transform3D PreTreatmentTransform3D { get; set; }
        public Transform3D GetFinalTransform()
        {
            // UpdateTransform copies a clone of this, so the indicator follows the stripper visual
            // only when UpdateTransform is called again.
            return Stripper.Visual3D.Transform;
        }

        public void UpdateTransform()
        {
            Transform = GetFinalTransform().Clone();
        }

        public Modifications.GalronexContextMenu GalronexContextMenu { get; }
        public bool IsSelected { get; set; }

        public void SingleObject_Checked(object sender, RoutedEventArgs e)
        {

            // Hiding is skipped while either tooth or the indicator is selected.
            if (MyTooth.IsSelected || MyTooth2.IsSelected || IsSelected )
                return;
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

            // The undo-strip button is shown for any selected stripper indicator and collapsed for
            // every other selection.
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

                // Selection colours take priority over hover.
                if (IsSelected)
                {
                    return IsHover ? ToothSelectedHover : ToothSelected;
                }
                else if (IsHover) return ToothHover;
                else return Colors.CornflowerBlue;
            }

        }

        public double Opacity => MyTooth.Opacity / 2;

        public Material Material { get; set; }

        public bool IsHover { get; set; }

        /// <summary>
        /// Declared with new, so it runs only when called through this type; a call through a
        /// base-typed reference runs the base Dispose alone.
        /// </summary>
        public new void Dispose()
        {

            // Both teeth lose their strip stage and stripped geometry.
            MyTooth.StripStage = -1;
            MyTooth2.StripStage = -1;

            MyTooth.StrippedGeometry = null;
            MyTooth2.StrippedGeometry = null;
            // The original mesh is put back only where a backup exists, and the backups are
            // dropped afterwards.
            if (MyTooth.BackupGeometry != null)
            {
                MyTooth.Content.ToGeometryModel3D().Geometry = MyTooth.BackupGeometry;
               
            }
            if (MyTooth2.BackupGeometry != null)
            {
                MyTooth2.Content.ToGeometryModel3D().Geometry = MyTooth2.BackupGeometry;

            }
            MyTooth.BackupGeometry = null;
            MyTooth2.BackupGeometry = null;
            
            base.Dispose();
            // Removed after base disposal, and from the first tooth's list only.
            MyTooth.Strippers.Remove(Stripper);
        }

    }
}
