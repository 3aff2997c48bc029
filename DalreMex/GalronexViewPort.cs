/*
 * Turns a Helix 3D viewport into the main editing surface, mapping right-button presses, mouse
 * moves, wheel turns and keys onto selection, hover and edit actions for teeth, brackets,
 * attachments and wires. A right press records the hit visual in DownVisual. While that press
 * lasts, mouse moves can drag a bracket or attachment across its tooth. The release compares its
 * own hit with DownVisual to choose between selecting, deselecting everything or opening a context
 * menu. The constructor builds a menu of mode toggles whose checked state the mode properties read
 * back by header text, and most actions reach the application through the current MainWindow and
 * its MainViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;
using DalreMex.Modeling;
using DalreMex.Aligners;
using DalreMex.Modifications;
using DalreMex.Extensions;
using DalreMex.Helpers;
using System.Windows.Shell;
namespace DalreMex
{
    /// <summary>
    /// State here persists between events: a right press fills DownVisual and DownManipulator,
    /// mouse moves read them, and the right release uses them and then clears them.
    /// </summary>
    public class GalronexViewPort : HelixViewport3D
    {
        /// <summary>
        /// Set on a right release over a clickable GalronexVisual3D, whose own context menu then
        /// becomes the viewport's; cleared when a release on empty space follows a press on empty
        /// space.
        /// </summary>
        public GalronexVisual3D SelectedVisual { get; set; }
        public GalronexContextMenu GalronexContextMenu { get; set; }
        public bool InvisibleMode { get; set; }
        /// <summary>
        /// Opacity fraction from 0 to 1, equal to the slider value divided by 100; it starts at
        /// 0.15 to match the slider's initial value of 15.
        /// </summary>
        public double InvisibleModeValue { get; set; }


        /// <summary>
        /// Wires the mouse, key and wheel handlers, builds the context menu and subscribes to the
        /// revise-setup control. Every menu item configured here is set Collapsed. Checked states
        /// are assigned before the Checked and Unchecked handlers are attached, so none of those
        /// handlers runs during construction.
        /// </summary>
        public GalronexViewPort()
        {

            MouseRightButtonUp += GalronexViewPort_MouseRightButtonUp;
            MouseRightButtonDown += GalronexViewPort_MouseRightButtonDown;
            // Because of this subscription VisualSelected always has at least one subscriber,
            // which OnVisualSelected's direct invoke and OnAllDeselected's null test both see.
            VisualSelected += GalronexViewPort_VisualSelected;
            MouseMove += GalronexViewPort_MouseMove;
            GalronexContextMenu = new GalronexContextMenu();

            var mi = new MenuItem
            {
                Header = "Invisible Mode",
            };
            var miv = new MenuItem
            {
                Header = "Active",
                IsCheckable = true
            };
            miv.Click += invisibleMode_Click;
            mi.Items.Add(miv);

            // Maps 0..100 onto InvisibleModeValue 0..1. Value is set inside the initializer before
            // ValueChanged is attached, so no event fires for the initial 15, and
            // InvisibleModeValue is set to the matching 0.15 by hand just below.
            Slider invisibleModeSlider = new Slider
            {
                Minimum = 0,
                Maximum = 100,
                Interval = 1,
                Width = 100,
                Value = 15
            };
            invisibleModeSlider.ValueChanged += invisibleModeSlider_ValueChanged;
            InvisibleModeValue = 0.15;
            mi.Items.Add(invisibleModeSlider);
            // The Invisible Mode parent starts collapsed, and BasicMode collapses it again by its
            // header.
            mi.Visibility = Visibility.Collapsed;
            GalronexContextMenu.Items.Add(mi);

            // Items made through CreateItem are held only in locals unless stored in a property.
            // The mode properties find them again by this exact header text, so a header changed
            // here must also change in those lookups.
            var miT = GalronexContextMenu.CreateItem("Show Doctor's Transformations");
            miT.IsCheckable = true;
            miT.IsChecked = true;
            miT.Visibility = Visibility.Collapsed;


            // Space toggles this item, and a menu click unchecks it again when no on-screen visual
            // is selected.
            SingleObject = GalronexContextMenu.CreateItem("Show Single Object");
            SingleObject.IsCheckable = true;
            SingleObject.Click += SingleObject_Click;
            SingleObject.Visibility = Visibility.Collapsed;

            this.KeyDown += GalronexViewPort_KeyDown;
            this.KeyUp += GalronexViewPort_KeyUp;
            this.MouseWheel += GalronexViewPort_MouseWheel;

            // Checked by default. The Show Tooth Axis handlers also set it, and ToothAxisMode
            // reads it to decide whether Escape removes a tooth axis.
            var miold = GalronexContextMenu.CreateItem("Tooth Axis Mode");
            miold.IsChecked = true;
            miold.IsCheckable = true;
            miold.Visibility = Visibility.Collapsed;

            var miold2 = GalronexContextMenu.CreateItem("Bracket Precision Mode");
            miold2.IsChecked = false;
            miold2.IsCheckable = true;
            miold2.Visibility = Visibility.Collapsed;
            var miold3 = GalronexContextMenu.CreateItem("Tooth Symmetry Mode");
            miold3.IsChecked = false;
            miold3.IsCheckable = true;
            miold3.Visibility = Visibility.Collapsed;

            var miTa = GalronexContextMenu.CreateItem("Show Tooth Axis");
            miTa.IsChecked = false;
            miTa.IsCheckable = true;
            miTa.Visibility = Visibility.Collapsed;
            miTa.Checked += ShowToothAxis_Checked;
            miTa.Unchecked += ShowToothAxis_Unchecked;

            ToothNumberingMode = GalronexContextMenu.CreateItem("Tooth Numbering Mode");
            ToothNumberingMode.IsChecked = false;
            ToothNumberingMode.IsCheckable = true;
            ToothNumberingMode.Visibility = Visibility.Collapsed;


            // Checking this item sets MovePlaneWithTooths and clears the base checkbox; unchecking
            // only clears the flag.
            var moveWithTeeth = GalronexContextMenu.CreateItem("Move Plane With Teeth");
            moveWithTeeth.IsChecked = false;
            moveWithTeeth.IsCheckable = true;
            moveWithTeeth.Visibility = Visibility.Collapsed;
            moveWithTeeth.Checked += movePlaneWithTooths_Checked;
            moveWithTeeth.Unchecked += movePlaneWithTooths_Unchecked;

            // Checked and Unchecked fire only on a change, so the property is seeded here from the
            // item's initial unchecked state.
            MovePlaneWithTooths = moveWithTeeth.IsChecked;

            // Checked by default. Checking it later forces wire plane edit mode and wire
            // visibility on.
            ArchWireEditMode = GalronexContextMenu.CreateItem("Arch Wire Edit Mode");
            ArchWireEditMode.IsChecked = true;
            ArchWireEditMode.IsCheckable = true;
            ArchWireEditMode.Checked += ArchWireEditMode_Checked;
            ArchWireEditMode.Unchecked += ArchWireEditMode_Unchecked;
            ArchWireEditMode.Visibility = Visibility.Collapsed;

            WirePlaneEditMode = GalronexContextMenu.CreateItem("Wire Plane Edit Mode");
            WirePlaneEditMode.IsChecked = true;
            WirePlaneEditMode.IsCheckable = true;
            WirePlaneEditMode.Checked += WirePlaneEditMode_Checked;
            WirePlaneEditMode.Unchecked += WirePlaneEditMode_Unchecked;
            WirePlaneEditMode.Visibility = Visibility.Collapsed;


            ShowWire = GalronexContextMenu.CreateItem("Show Wire");
            ShowWire.IsChecked = true;
            ShowWire.IsCheckable = true;
            ShowWire.Checked += ShowWire_Checked;
            ShowWire.Unchecked += ShowWire_Unchecked;
            ShowWire.Visibility = Visibility.Collapsed;

            // Checking and unchecking both run jigs_Checked, so either toggle calls Show on each
            // IJig visual.
            var mijigs = GalronexContextMenu.CreateItem("Show Jigs");
            mijigs.IsCheckable = true;
            mijigs.Visibility = Visibility.Collapsed;
            mijigs.Checked += jigs_Checked;
            mijigs.Unchecked += jigs_Checked;

            // If the main window is not a MainWindow or the lookup throws, the exception is
            // swallowed and this viewport never receives TransformClick.
            try
            {
                (((MainWindow)System.Windows.Application.Current.MainWindow)).ReviseSetupControl.TransformClick += ReviseSetupControl_TransformClick;
            }
            catch (Exception ex)
            {
            }

        }


        /// <summary>
        /// Marks the clicked visual selected if it is ISelectable. Unless LeftCtrl is held, every
        /// other visual in AllVisuals and every ISelectable in AllVisuals2 is deselected, so a
        /// plain click gives a single selection and Ctrl+click adds to it. When the visual is not
        /// ISelectable, selectedVisual is null and nothing matches it, so without Ctrl every visual
        /// is deselected.
        /// </summary>
        private void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e)
        {
            var selectedVisual = e.SelectedVisual as ISelectable;
            if (selectedVisual != null)
                selectedVisual.IsSelected = true;
            if (!Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                foreach (GalronexVisual3D galronexVisual3D in MainViewModel.AllVisuals.Where(p => object.Equals(p, selectedVisual) == false))
                {
                    galronexVisual3D.IsSelected = false;
                }
                foreach (ISelectable selectable in MainViewModel.AllVisuals2.OfType<ISelectable>().Where(p => object.Equals(p, selectedVisual) == false))
                {
                    selectable.IsSelected = false;
                }
            }
        }
        /// <summary>
        /// Copies the menu's wire state into the main control's ShowWireCb so the checkbox and the
        /// menu agree, then refreshes the model.
        /// </summary>
        public void ShowWire_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.control.ShowWireCb.IsChecked = ShowWire.IsChecked;
            MainViewModel.Update();
        }

        /// <summary>
        /// Unchecking arch wire edit mode only re-syncs ShowWireCb from ShowWire and refreshes,
        /// leaving wire plane edit mode and wire visibility as they were.
        /// </summary>
        public void ArchWireEditMode_Unchecked(object sender, RoutedEventArgs e)
        {
            MainWindow.control.ShowWireCb.IsChecked = ShowWire.IsChecked;
            MainViewModel.Update();
        }

        /// <summary>
        /// Hiding the wire also turns off wire plane edit mode. If that item was checked, its
        /// Unchecked handler fires as well, so Update runs twice for one toggle.
        /// </summary>
        void ShowWire_Unchecked(object sender, RoutedEventArgs e)
        {
            WirePlaneEditMode.IsChecked = false;
            MainViewModel.Update();
        }

        public MenuItem ShowWire { get; set; }

        void WirePlaneEditMode_Unchecked(object sender, RoutedEventArgs e)
        {

            MainViewModel.Update();
        }

        /// <summary>
        /// Wire plane editing and the occlusogram exclude each other here: the occlusogram checkbox
        /// is cleared and the wire is forced visible. Setting ShowWire.IsChecked raises
        /// ShowWire_Checked only if it was unchecked, which adds another Update.
        /// </summary>
        void WirePlaneEditMode_Checked(object sender, RoutedEventArgs e)
        {
            ((MainWindow)System.Windows.Application.Current.MainWindow).control.OcclussogramCb.IsChecked = false;
            ShowWire.IsChecked = true;
            MainViewModel.Update();
        }
        /// <summary>
        /// Removes the visual from the main model's children; a null visual, or one not in the
        /// collection, is ignored.
        /// </summary>
        public void RemoveIfExist(Visual3D visual)
        {
            if (visual != null && MainWindow.MainViewModel.Model.Children.Contains(visual))
            {
                MainWindow.MainViewModel.Model.Children.Remove(visual);
            }
        }
        /// <summary>
        /// The Contains check keeps a visual from being added twice, and a null visual is ignored.
        /// </summary>
        public void AddIfNotExist(Visual3D visual)
        {
            if (visual != null && !MainWindow.MainViewModel.Model.Children.Contains(visual))
            {
                MainWindow.MainViewModel.Model.Children.Add(visual);
            }
        }
        /// <summary>
        /// Turning on arch wire edit mode cascades. It checks wire plane edit mode, which clears
        /// the occlusogram checkbox, and it shows the wire. Each change that actually flips a
        /// checked state raises its own handler and its own Update.
        /// </summary>
        void ArchWireEditMode_Checked(object sender, RoutedEventArgs e)
        {
            WirePlaneEditMode.IsChecked = true;
            ShowWire.IsChecked = true;
            MainViewModel.Update();
        }

        public MenuItem WirePlaneEditMode { get; set; }
        public MenuItem ArchWireEditMode { get; set; }

        /// <summary>
        /// Moving the plane with the teeth also unchecks ShowBaseCb; the Unchecked handler only
        /// clears the flag and leaves the base checkbox alone.
        /// </summary>
        void movePlaneWithTooths_Checked(object sender, RoutedEventArgs e)
        {
            MovePlaneWithTooths = true;
            MainWindow.control.ShowBaseCb.IsChecked = false;
        }

        void movePlaneWithTooths_Unchecked(object sender, RoutedEventArgs e)
        {
            MovePlaneWithTooths = false;
        }

        /// <summary>
        /// Each wheel event scales a selected attachment along Y with LeftShift, along Z with
        /// LeftCtrl and along X with LeftAlt; holding several modifiers scales several axes. Every
        /// stripper grows or shrinks whatever modifiers are held. With no modifier the camera
        /// zooms. Otherwise zoom stays as KeyDown left it, and the modifier combinations below edit
        /// wire position, bracket height, mesial-distal position, torque or wing geometry.
        /// </summary>
        void GalronexViewPort_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var visual = SelectedVisual3 as AttachmentVsiVisual;
            if (visual != null)
            {
                // The factor is fixed per event, not proportional to Delta: one notch up
                // multiplies the size by 1.01 and one down by 0.99, so two notches up give 1.01² ≈
                // 1.0201.
                var scale = 1.01;
                if (e.Delta < 0)
                {
                    scale = 0.99;
                }

                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    MainWindow.ScaleAttachment(visual, scale, "Y");
                }
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    MainWindow.ScaleAttachment(visual, scale, "Z");
                }
                if (Keyboard.IsKeyDown(Key.LeftAlt))
                {
                    MainWindow.ScaleAttachment(visual, scale, "X");
                }
                // Raised once after all axis scalings, even when no modifier was held and nothing
                // was scaled.
                visual.OnRevisionTransformed(new EventArgs());
            }
            foreach (var stripper in MainViewModel.Strippers)
            {
                // The step is ±0.1 per wheel event whatever the size of Delta, so a size of 2.0
                // becomes 2.1 after one notch up.
                var vl = 0.1;
                if (e.Delta < 0)
                {
                    vl *= -1;
                }
                stripper.Size = stripper.Size + vl;
                stripper.ChangeBoxSize(stripper.Size);

            }
            // A plain wheel turn re-enables zoom, undoing the disable that KeyDown applies when a
            // modifier is pressed.
            if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.LeftAlt) && !Keyboard.IsKeyDown(Key.RightAlt))
            {
                IsZoomEnabled = true;
            }
            else
            {
                // Ctrl+wheel, with the revise-setup panel visible, scrolls the selected visual
                // along the wire when it implements IWireScrollable, and passes whether Shift is
                // also held.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) && MainWindow.ReviseSetupControl.Visibility == Visibility.Visible)
                {
                    var visual1 = SelectedVisual as IWireScrollable;
                    if (visual1 != null)
                    {
                        visual1.Scroll(e.Delta, Keyboard.IsKeyDown(Key.LeftShift),false);
                    }
                }
                // Left Alt moves the selected tooth's specified bracket height by 0.1 per event.
                // This happens only in bracket precision mode, only when the tooth has an axis
                // visual and a specified height, and AddBox then redraws.
                if (Keyboard.IsKeyDown(Key.LeftAlt) && MainWindow.ReviseSetupControl.Visibility == Visibility.Visible)
                {
                    if (SelectedTooth != null && SelectedTooth.AxisToothVisual != null && ShowBracketPrecision)
                    {
                        if (SelectedTooth.SpecifiedBracketHeight.HasValue)
                        {
                            if (e.Delta > 0)
                            {
                                SelectedTooth.SpecifiedBracketHeight += 0.1;
                            }
                            else
                            {
                                SelectedTooth.SpecifiedBracketHeight -= 0.1;
                            }
                            SelectedTooth.AddBox(false, false, true,true, false);

                        }
                    }
                }
                // Right Alt moves the specified mesial-distal position by 0.1 per event, under the
                // same guards, including a specified bracket height.
                if (Keyboard.IsKeyDown(Key.RightAlt) && MainWindow.ReviseSetupControl.Visibility == Visibility.Visible)
                {
                    if (SelectedTooth != null && SelectedTooth.AxisToothVisual != null && ShowBracketPrecision)
                    {
                        if (SelectedTooth.SpecifiedBracketHeight.HasValue)
                        {
                            if (e.Delta > 0)
                            {
                                SelectedTooth.SpecifiedBracketMesialDistal += 0.1;
                            }
                            else
                            {
                                SelectedTooth.SpecifiedBracketMesialDistal -= 0.1;
                            }
                            SelectedTooth.AddBox(false, false, true, false, false);
                        }
                    }
                }
                // Shift alone, with no Ctrl and no digit 1 to 4 held, applies torque to the
                // selected bracket and passes the raw Delta.
                if (Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.D1) && !Keyboard.IsKeyDown(Key.D2)
                    && !Keyboard.IsKeyDown(Key.D3) && !Keyboard.IsKeyDown(Key.D4)
                    )
                {
                    var selectedBracket = SelectedBracket;
                    if (selectedBracket != null)
                    {
                        selectedBracket.ApplyTorque(e.Delta);
                    }
                }
                // Shift+1 changes wing separation by Delta/2400, so a standard WPF notch of 120
                // adds 0.05. Brackets not fixed to the wire are skipped.
                if (Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.D1))
                {
                    var selectedBracket = SelectedBracket;
                    if (selectedBracket != null && selectedBracket.FixedToWire)
                    {
                        selectedBracket.WingSeparation += e.Delta / 2400.0;
                        selectedBracket.Scroll(0,false,false);
                    }
                }
                // Shift+2 moves both wing margins by Delta/5000, which is 0.024 per 120-unit
                // notch. Shift+3 and Shift+4 change only the mesial or only the distal margin, and
                // holding two digits runs both matching blocks.
                if (Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.D2))
                {
                    var selectedBracket = SelectedBracket;
                    if (selectedBracket != null && selectedBracket.FixedToWire)
                    {
                        selectedBracket.MesialWingMargin += e.Delta / 5000.0;
                        selectedBracket.DistalWingMargin += e.Delta / 5000.0;
                        selectedBracket.Scroll(0, false, false);
                    }
                }
                if (Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.D3))
                {
                    var selectedBracket = SelectedBracket;
                    if (selectedBracket != null && selectedBracket.FixedToWire)
                    {
                        selectedBracket.MesialWingMargin += e.Delta / 5000.0;
                        selectedBracket.Scroll(0, false, false);
                    }
                }
                if (Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.D4))
                {
                    var selectedBracket = SelectedBracket;
                    if (selectedBracket != null && selectedBracket.FixedToWire)
                    {
                        selectedBracket.DistalWingMargin += e.Delta / 5000.0;
                        selectedBracket.Scroll(0, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Releasing LeftCtrl undoes the temporary axis manipulators that KeyDown adds. Every tooth
        /// whose axis visual is MandatoryOnScreen has that flag cleared and its regular manipulator
        /// restored. Unlike KeyDown, this path does not check whether the approve panel is visible.
        /// </summary>
        void GalronexViewPort_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl)
            {
                var axisVisualBoxes = MainViewModel.Model.Children.OfType<ToothGalronexVisual3D>().Where(p => p.AxisToothVisual != null && p.AxisToothVisual.MandatoryOnScreen).ToList();
                foreach (var axisVisualBox in axisVisualBoxes)
                {
                    RemoveTempAxisManipulator(axisVisualBox);
                }
            }
            // Zoom returns when Ctrl or Shift is released; releasing Alt does not re-enable it
            // here.
            if (e.Key == Key.LeftCtrl || e.Key == Key.LeftShift)
            {
                IsZoomEnabled = true;
            }
            // T repaints the screen visuals on both press and release.
            if (e.Key == Key.T)
            {
                foreach (var visual in GalronexScreenVisuals())
                {
                    visual.Paint();
                }
            }
            // Clearing the flag on release lets the next E press toggle the superimposition again.
            // KeyDown ignores E while the flag is set, so holding E down does not toggle
            // repeatedly.
            if (e.Key == Key.E)
            {
                PostTreatmentSuperImpose = false;
            }
        }

        /// <summary>
        /// Reverses the KeyDown steps for one tooth: it clears MandatoryOnScreen, shows the axis
        /// visual and rebuilds the regular manipulator.
        /// </summary>
        private void RemoveTempAxisManipulator(ToothGalronexVisual3D tooth)
        {
            tooth.AxisToothVisual.MandatoryOnScreen = false;
            tooth.AxisToothVisual.Show();
            tooth.UpdateManipulator();
        }

        public MenuItem ToothNumberingMode { get; set; }

        /// <summary>
        /// Shows every IJig visual in AllVisuals. Because it is attached to both Checked and
        /// Unchecked, it never hides them.
        /// </summary>
        void jigs_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var visual3D in MainViewModel.AllVisuals.OfType<IJig>())
            {
                visual3D.Show();
            }
        }

        /// <summary>
        /// The filter condition is always true, so HideToothAxis runs on every tooth visual in the
        /// model; Tooth Axis Mode is then unchecked to match.
        /// </summary>
        void ShowToothAxis_Unchecked(object sender, RoutedEventArgs e)
        {
            var visuals = MainViewModel.Model.Children.OfType<ToothGalronexVisual3D>().Where(p => (p.ToothAxis != null || true)).ToList();
            foreach (var visual in visuals)
            {
                visual.HideToothAxis();
            }

            GalronexContextMenu.GetMenuItem("Tooth Axis Mode").IsChecked = false;
        }

        /// <summary>
        /// For each tooth whose axis visual is not yet in the model, adds that visual and calls
        /// Show on the tooth. A failure for one tooth is swallowed so the rest still get their
        /// axis, and Tooth Axis Mode is checked at the end.
        /// </summary>
        void ShowToothAxis_Checked(object sender, RoutedEventArgs e)
        {
            var visuals = MainViewModel.Model.Children.OfType<ToothGalronexVisual3D>().Where(p => p.AxisToothVisual != null).ToList();
            foreach (var visual in visuals)
            {
                try
                {
                    if (!MainViewModel.Model.Children.Contains(visual.AxisToothVisual))
                    {
                        MainViewModel.Model.Children.Add(visual.AxisToothVisual);
                        visual.Show();
                    }
                }
                catch (Exception ex)
                {
                }
            }
            GalronexContextMenu.GetMenuItem("Tooth Axis Mode").IsChecked = true;
        }

        /// <summary>
        /// Returns null instead of throwing when the current main window is not a MainWindow.
        /// </summary>
        public MainViewModel MainViewModel
        {
            get
            {
                try
                {
                    return (((MainWindow)System.Windows.Application.Current.MainWindow).MainViewModel);
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Records what a right press hit, so the release and mouse-move handlers can tell a click
        /// from a drag and know what is being dragged. DownManipulator is set only when the hit
        /// object is a CombinedManipulator, and senders that are not a HelixViewport3D are ignored.
        /// </summary>
        public void GalronexViewPort_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point3D pos;
            Vector3D normal;
            DependencyObject visual;
            int faceIndex;
            RayMeshGeometry3DHitTestResult Hit = null;
            var viewPort = sender as HelixViewport3D;

            if (viewPort == null) return;

            Viewport3DHelper.FindNearest<SmilePhotoPlaneVisual>(viewPort.Viewport,
                e.GetPosition(viewPort), out pos,
                out normal, out visual, out faceIndex, out Hit, true);

            DownVisual = visual as Visual3D;
            DownManipulator = visual as CombinedManipulator;
        }

        public CombinedManipulator DownManipulator { get; set; }

        public Visual3D DownVisual { get; private set; }
        void GalronexViewPort_KeyDown(object sender, KeyEventArgs e)
        {
            // With the approve panel visible, holding LeftCtrl pins each eligible tooth's axis
            // visual on screen and swaps its regular manipulator for the axis manipulator; KeyUp
            // reverses this.
            if (e.Key == Key.LeftCtrl)
            {
                if (MainWindow.ApprovePanel.Visibility == Visibility.Visible)
                {
                    var axisVisualBoxes = MainViewModel.Model.Children.OfType<ToothGalronexVisual3D>().Where(p => p.AxisToothVisual != null && p.ShouldManipulatorBeOnScreen).ToList();
                    foreach (var axisVisualBox in axisVisualBoxes)
                    {
                        axisVisualBox.AxisToothVisual.MandatoryOnScreen = true;
                        axisVisualBox.AxisToothVisual.Show();
                        axisVisualBox.ShowAxisManipulator();
                        axisVisualBox.RemoveManipulator();
                    }
                }
            }
            // Shift notifies an attachment picked by the current right press. Without a press in
            // progress DownVisual is null and nothing happens.
            if (e.Key == Key.LeftShift)
            {
                var visual = DownVisual as AttachmentVsiVisual;
                if (visual != null)
                {
                    visual.ShiftPressed();
                }
            }
            // R resets the view. The upper opacity slider goes to 0 and the lower-view checkbox is
            // checked. The camera animates over 800 ms to (0,190,-220), looking along (0,-190,0)
            // with Z up, so it aims at (0,0,-220). The size-change handler then lays the window
            // out again.
            if (e.Key == Key.R)
            {
                MainWindow.CheckVisibility();
                MainWindow.control.UpperOpacitySlider.Value = 0;
                if (MainWindow.control.ViewLowerCb.IsChecked == false)
                {
                    MainWindow.control.ViewLowerCb.IsChecked = true;
                }
                CameraHelper.AnimateTo(MainWindow.ViewPort1.Camera, new Point3D(0, 190, -220), new Vector3D(0, -190, 0), new Vector3D(0, 0, 1), 800, MainWindow.CameraWidth, MainWindow.ViewPort1.Viewport);
                MainWindow.MainAppWindow_SizeChanged(this, null);
            }
            // E toggles a superimposed preview. The first press clones every on-screen
            // ISuperImposable, places each clone by SimulatedPreTreatmenTransform3D at the highest
            // slider tick, tints it light blue at 0.7 and adds it to the cutting plane group. The
            // next press removes those clones and empties the list. A clone whose
            // ToGeometryModel3D returns null keeps its material.
            if (e.Key == Key.E && !PostTreatmentSuperImpose)
            {
                PostTreatmentSuperImpose = true;
                if (SuperImposedModelList == null || SuperImposedModelList.Count == 0)
                {
                    SuperImposedModelList = new List<ClonedVisual3D>();
                    foreach (var model in MainViewModel.AllVisuals.OfType<ISuperImposable>().Where(p => p.OnScreen))
                    {
                        var visual = new ClonedVisual3D()
                        {
                            Source = model as ModelVisual3D,
                            Transform = (model.SimulatedPreTreatmenTransform3D((int)MainWindow.SectionsSlider.Ticks.Max()))
                        };
                        if (visual.Content.ToGeometryModel3D() != null)
                        {
                            visual.Content.ToGeometryModel3D().Material = MaterialHelper.CreateMaterial(Colors.LightBlue, 0.7);
                        }
                        CuttingPlaneChildrens.Add(visual);
                        SuperImposedModelList.Add(visual);
                    }
                }
                else
                {
                    foreach (var clonedVisual in SuperImposedModelList)
                    {
                        if (CuttingPlaneChildrens.Contains(clonedVisual))
                        {
                            CuttingPlaneChildrens.Remove(clonedVisual);
                        }
                    }
                    SuperImposedModelList = new List<ClonedVisual3D>();
                }
            }


            // Space flips the Show Single Object item.
            if (e.Key == Key.Space)
            {
                SingleObject.IsChecked = !SingleObject.IsChecked;
            }


            // In tooth axis mode, Escape removes the selected tooth's axis when it has one.
            if (e.Key == Key.Escape)
            {
                if (ToothAxisMode && SelectedVisual is ToothGalronexVisual3D)
                {
                    if (((ToothGalronexVisual3D)SelectedVisual).AxisToothVisual != null)
                    {
                        ((ToothGalronexVisual3D)SelectedVisual).RemoveToothAxis();
                    }
                }
            }

            // Zoom is turned off while a modifier is in play so the wheel handler can use those
            // combinations. Alt is tested through Keyboard.IsKeyDown rather than e.Key, because in
            // WPF an Alt press reports Key.System in e.Key.
            if (e.Key == Key.LeftCtrl || e.Key == Key.LeftShift || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                IsZoomEnabled = false;
            }
            if (e.Key == Key.T)
            {
                foreach (var visual in GalronexScreenVisuals())
                {
                    visual.Paint();
                }
            }
            // P hides every post-treatment visual; releasing the key does not show them again.
            if (e.Key == Key.P)
            {
                foreach (var visual in MainViewModel.AllVisuals.OfType<PostTreatmentGalronexVisual3D>())
                {
                    visual.Hide();
                }
            }
        }

        /// <summary>
        /// A null or empty list means no clones are shown; one E press fills it and the next
        /// empties it.
        /// </summary>
        public List<ClonedVisual3D> SuperImposedModelList { get; set; }
        public bool PostTreatmentSuperImpose { get; set; }
        public MouseGesture BackupZoomGesture { get; set; }
        /// <summary>
        /// A menu click keeps single-object mode only when at least one on-screen ISelectable is
        /// selected; otherwise the item is unchecked at once.
        /// </summary>
        void SingleObject_Click(object sender, RoutedEventArgs e)
        {
            if (!ScreenVisuals().OfType<ISelectable>().Any(p => p.IsSelected))
            {
                SingleObject.IsChecked = false;
            }
        }

        public MenuItem SingleObject { get; set; }

        /// <summary>
        /// First throws InvalidOperationException when the viewport has no CuttingPlaneGroup child,
        /// so CuttingPlaneChildrens, ScreenVisuals and the E-key superimposition all need one.
        /// </summary>
        public CuttingPlaneGroup CuttingPlaneGroup
        {
            get
            {
                return Children.OfType<CuttingPlaneGroup>().First();
            }
        }

        public Visual3DCollection CuttingPlaneChildrens
        {
            get
            {
                return CuttingPlaneGroup.Children;
            }
        }
        /// <summary>
        /// The first visual in AllVisuals whose IsSelected flag is set, or null if there is none;
        /// it follows the selection flags rather than the last right click.
        /// </summary>
        public GalronexVisual3D SelectedVisual2
        {
            get
            {
                return (MainViewModel.AllVisuals.FirstOrDefault(p => p.IsSelected));
            }
        }
        /// <summary>
        /// Looks in VsiList rather than AllVisuals, which is where SelectedTooth finds selected
        /// attachments.
        /// </summary>
        public ISelectable SelectedVisual3
        {
            get
            {
                return (MainViewModel.VsiList.OfType<ISelectable>().FirstOrDefault(p => p.IsSelected));
            }
        }
        /// <summary>
        /// Evaluated lazily over the model's top-level children, so every enumeration, including
        /// Count(), runs the query again.
        /// </summary>
        public IEnumerable<GalronexVisual3D> SelectedVisuals
        {
            get
            {
                return GalronexScreenVisuals().Where(p => p.IsSelected);
            }
        }

        /// <summary>
        /// The cast throws when the application's main window is not a MainWindow, unlike
        /// MainViewModel, which returns null.
        /// </summary>
        public MainWindow MainWindow
        {
            get
            {
                return ((MainWindow)System.Windows.Application.Current.MainWindow);
            }

        }

        /// <summary>
        /// The three views of the selected tooth: front (mesial-distal), side and occlusal.
        /// </summary>
        public HelixViewport3D ViewPort21 => MainWindow.FrontViewViewPort;

        public HelixViewport3D ViewPort22 => MainWindow.SideViewViewPort;

        public HelixViewport3D ViewPort23 => MainWindow.OclussalViewViewPort;

        /// <summary>
        /// Shows a progress message in the window's status bar; may be called off the UI thread.
        /// </summary>
        public void Report(string text)
        {
            // Invoke is synchronous, so a background caller blocks until the status text has been
            // set.
            Dispatcher.Invoke(() => MainWindow.StatusTb.Text = text);
        }

        public IEnumerable<Visual3D> ScreenVisuals()
        {
            // Builds a new list on each call, so later scene changes do not affect an enumeration
            // already in progress.
            var list = new List<Visual3D>();
            (CuttingPlaneGroup).FindChilds(list);

            return list;
        }
        public IEnumerable<GalronexVisual3D> GalronexScreenVisuals()
        {
            // Includes only direct children of the main model; visuals nested deeper are not
            // returned.
            return MainWindow.MainViewModel.Model.Children.OfType<GalronexVisual3D>();
        }
        public IEnumerable<VsiVisual> GalronexScreenVisuals2()
        {
            return CuttingPlaneChildrens.OfType<VsiVisual>();
        }
        /// <summary>
        /// A transform click in the revise-setup control turns the Show Doctor's Transformations
        /// item on if it is off.
        /// </summary>
        void ReviseSetupControl_TransformClick(object sender, TransformEventArgs e)
        {
            var mi = GalronexContextMenu.GetMenuItem("Show Doctor's Transformations");
            if (!mi.IsChecked)
            {
                mi.IsChecked = true;
            }
        }

        /// <summary>
        /// These mode properties read the checked state live from the menu item found by its
        /// header, so they follow both user toggles and changes made in code.
        /// </summary>
        public bool ShowDoctorsTransformation
        {
            get
            {
                var mi = GalronexContextMenu.GetMenuItem("Show Doctor's Transformations");
                return mi.IsChecked;
            }
        }
        public bool ToothAxisMode
        {
            get
            {
                var mi = GalronexContextMenu.GetMenuItem("Tooth Axis Mode");
                return mi.IsChecked;
            }
        }
        public bool ShowToothAxis
        {
            get
            {
                var mi = GalronexContextMenu.GetMenuItem("Show Tooth Axis");
                return mi.IsChecked;
            }
        }
        public bool ShowBracketPrecision
        {
            get
            {
                var mi = GalronexContextMenu.GetMenuItem("Bracket Precision Mode");
                return mi.IsChecked;
            }
        }
        public bool ShowToothSymmetry
        {
            get
            {
                var mi = GalronexContextMenu.GetMenuItem("Tooth Symmetry Mode");
                return mi.IsChecked;
            }
        }

        /// <summary>
        /// The menu checkbox drives InvisibleMode. This handler and the slider handler both raise
        /// InvisibleModeChanged with the current flag and value together, so listeners always
        /// receive both.
        /// </summary>
        void invisibleMode_Click(object sender, RoutedEventArgs e)
        {
            InvisibleMode = ((MenuItem)sender).IsChecked;
            OnInvisibleModeChanged(new InvisibleModeEventArgs
            {
                InvisibleMode = InvisibleMode,
                InvisibleModeValue = InvisibleModeValue
            });
        }

        void invisibleModeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A slider value of 40 gives 0.4. The event fires even while InvisibleMode is off and
            // carries the flag with it.
            InvisibleModeValue = e.NewValue / 100;
            OnInvisibleModeChanged(new InvisibleModeEventArgs
            {
                InvisibleMode = InvisibleMode,
                InvisibleModeValue = InvisibleModeValue
            });
        }

        public event EventHandler<VisualSelectedEventArgs> VisualSelected;
        public event EventHandler<MouseEventArgs> AllDeselected;

        public event EventHandler<VisualSelectedEventArgs> VisualHover;



        public event EventHandler<InvisibleModeEventArgs> InvisibleModeChanged;

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed between the null check and
        /// the call cannot cause a NullReferenceException.
        /// </summary>
        protected virtual void OnInvisibleModeChanged(InvisibleModeEventArgs e)
        {
            var handler = InvisibleModeChanged;
            if (handler != null) handler(this, e);
        }
        /// <summary>
        /// Raises VisualSelected only for IClickable visuals. A null or non-clickable visual raises
        /// nothing but still refreshes the couple button.
        /// </summary>
        public void OnVisualSelected(Visual3D selectedVisual, MouseEventArgs mouseButtonEventArgs
            , Vector3D vector, Point3D? point = null, int? positionIndex = null, RayMeshGeometry3DHitTestResult hit = null)
        {
            if (selectedVisual is IClickable)
            {
                VisualSelected(this, new VisualSelectedEventArgs(selectedVisual, mouseButtonEventArgs, vector, point, positionIndex, hit));
            }
            ShowCoupleBn();
        }


        /// <summary>
        /// Shows the couple button when the admin panel is visible and two visuals are selected,
        /// one tooth and one bracket, unless they are already linked. Working the condition
        /// through, the button is hidden only when the tooth's MyBracket is the selected bracket
        /// and that bracket's MyTooth is set. For example, selecting tooth A, which carries bracket
        /// B, together with bracket C shows the button. Any exception falls through to hiding it.
        /// </summary>
        private void ShowCoupleBn()
        {
            try
            {
                if (MainWindow.AdminPanel.Visibility == Visibility.Visible && SelectedVisuals.Count() == 2)
                {
                    var selectedTooth = MainWindow.ViewPort1.SelectedVisuals.OfType<ToothGalronexVisual3D>().FirstOrDefault();
                    var selectedBracket = MainWindow.ViewPort1.SelectedVisuals.OfType<BracketGalronexVisual3D>().FirstOrDefault();
                    if (selectedTooth != null && selectedBracket != null)
                    {
                        if (!(selectedTooth.MyBracket != null && selectedBracket.MyTooth != null && (object.Equals(selectedTooth.MyBracket.MyTooth, selectedBracket.MyTooth)))
                            || !object.Equals(selectedTooth.MyBracket, selectedBracket))
                        {
                            MainWindow.ReviseSetupControl.CoupleBn.Visibility = Visibility.Visible;
                            return;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }
            MainWindow.ReviseSetupControl.CoupleBn.Visibility = Visibility.Collapsed;
        }
        public void OnVisualHover(Visual3D selectedVisual, MouseEventArgs mouseEventArgs
            , Vector3D vector, Point3D? point, int? positionIndex, RayMeshGeometry3DHitTestResult hit)
        {
            // Raises VisualHover with whatever the caller hit, including null when nothing is
            // under the cursor.
            if (VisualHover != null)
            {
                VisualHover(this, new VisualSelectedEventArgs(selectedVisual, mouseEventArgs, vector, point, positionIndex, hit));
            }
        }

        /// <summary>
        /// Refreshes the model and raises AllDeselected. The VisualSelected test passes as long as
        /// the constructor's subscription is in place.
        /// </summary>
        public void OnAllDeselected(MouseEventArgs mouseButtonEventArgs)
        {
            if (VisualSelected != null)
            {
                MainViewModel.Update();
                if (AllDeselected != null)
                {
                    AllDeselected(this, mouseButtonEventArgs);
                }
            }
        }

        /// <summary>
        /// Hit-tests on every move and always reports a hover. While a right press on a bracket or
        /// attachment lasts, in expert mode with the approve panel visible, it hit-tests again
        /// against teeth. If the cursor lies on that item's own tooth, the item moves to the hit
        /// point. The hover then reports the last hit test's results, which are the tooth test's
        /// results whenever that branch ran.
        /// </summary>
        public void GalronexViewPort_MouseMove(object sender, MouseEventArgs e)
        {
            Point3D pos;
            Vector3D normal;
            DependencyObject visual;
            int faceIndex;
            RayMeshGeometry3DHitTestResult Hit = null;
            var viewPort = sender as HelixViewport3D;

            if (viewPort == null) return;
            Viewport3DHelper.FindNearest<SmilePhotoPlaneVisual>(viewPort.Viewport,
                e.GetPosition(viewPort), out pos,
                out normal, out visual, out faceIndex, out Hit, true);

            if (MainWindow.ApprovePanel.Visibility == Visibility.Visible && MainWindow.Expert)
            {
                if (MainViewModel != null && MainViewModel.ModelStatus != null)
                {
                    // DownVisual is set only by a right press and cleared on release, so this
                    // dragging works only while the right button is held.
                    if (DownVisual is BracketGalronexVisual3D || DownVisual is AttachmentVsiVisual)
                    {
                        var bracketVisual = DownVisual as BracketGalronexVisual3D;
                        var attachment = DownVisual as AttachmentVsiVisual;

                        Viewport3DHelper.FindNearest<ToothGalronexVisual3D>(viewPort.Viewport,
            e.GetPosition(viewPort), out pos,
            out normal, out visual, out faceIndex, out Hit,false);
                        if (attachment != null)
                        {
                            if (object.Equals(visual, attachment.MyTooth))
                            {

                                attachment.ApplyTransformToVisual(visual, pos);
                                attachment.ApplySurface();
                                attachment.OnRevisionTransformed(new EventArgs());
                                attachment.UpdateScaleManipulatos();
                            }
                        }
                        if (bracketVisual != null)
                        {
                            if (object.Equals(visual, bracketVisual.MyTooth))
                            {
                                // Translation from the bracket's current base-point centre to the
                                // hit point: a centre at (10,0,0) and a hit at (10.5,0,0) give
                                // (0.5,0,0). deltaSource is the same offset measured after
                                // SimulatedPreTreatmenTransform3D(100) maps both points.
                                var delta = new TranslateTransform3D((Vector3D)(pos - bracketVisual.FinalTransform3D.Transform(bracketVisual.BracketPoints.BasePointCenter)));

                                var deltaSource = new TranslateTransform3D((bracketVisual.MyTooth.SimulatedPreTreatmenTransform3D(100).Transform((Point3D)pos)) - bracketVisual.MyTooth.SimulatedPreTreatmenTransform3D(100).Transform(bracketVisual.FinalTransform3D.Transform(bracketVisual.BracketPoints.BasePointCenter)));

                                // Transform is switched to the moved pose while the tooth
                                // revision, the inverse of deltaSource, and the bracket revision
                                // are recorded. It is then set back to FinalTransform3D before the
                                // tooth is reapplied.
                                bracketVisual.Transform = Transform3DHelper.CombineTransform(bracketVisual.FinalTransform3D, delta);

                                bracketVisual.MyTooth.AddRevision((Transform3D)deltaSource.Inverse);
                                bracketVisual.AddBracketRevision();

                                bracketVisual.Transform = bracketVisual.FinalTransform3D;
                                bracketVisual.MyTooth.ReapplyTooth();
                                // Both the bracket and the tooth get fresh LastRevision objects
                                // before the bracket rotation is updated.
                                bracketVisual.LastRevision = bracketVisual.LastRevision.ReNew();
                                bracketVisual.MyTooth.LastRevision = bracketVisual.MyTooth.LastRevision.ReNew();
                                bracketVisual.MyTooth.RotateBracketRotation();
                                // When the tooth has an axis box, the box is cleared and redrawn,
                                // and the specified height and mesial-distal values are read again
                                // from the new bracket position. Later Alt+wheel edits therefore
                                // start from where the bracket was dropped.
                                if (bracketVisual.MyTooth.AxisVisualBox != null)
                                {
                                    bracketVisual.MyTooth.AxisVisualBox.Children.Clear();
                                    bracketVisual.MyTooth.DrawAxisBoxArrows();
                                    bracketVisual.MyTooth.DrawBracketHeightBox();
                                    bracketVisual.MyTooth.DrawBracketMesialDistalBox();
                                    bracketVisual.MyTooth.SpecifiedBracketHeight = bracketVisual.MyTooth.GetBracketHeight();
                                    bracketVisual.MyTooth.SpecifiedBracketMesialDistal = bracketVisual.MyTooth.GetBracketMesialDistal();
                                    bracketVisual.MyTooth.AxisVisualBox.OnBoxUpdated();
                                }
                            }
                        }
                    }
                }
            }



            OnVisualHover(visual as Visual3D, e, Camera.LookDirection
                 , pos, faceIndex, Hit);
        }

        public bool CanShowContextMenu
        {
            get
            {
                // True when at least one menu item is not collapsed.
                return this.GalronexContextMenu.Items.Cast<object>().Select(item => item as MenuItem).Any(mi => mi.Visibility != Visibility.Collapsed);
            }
        }

        public bool MovePlaneWithTooths { get; set; }

        /// <summary>
        /// Compares this release's hit with the one recorded on press. Same clickable visual:
        /// select it, use its own menu if it is a GalronexVisual3D, and raise selection. Same
        /// non-clickable visual: no menu, and the selection call only refreshes the couple button.
        /// Empty space after a press on empty space: offer the viewport menu if an item is visible,
        /// clear selection, raise AllDeselected and collapse the cameras panel. Press on something,
        /// release on nothing: clear the menu unless the press hit a GalronexVisual3D. The press
        /// state is cleared at the end.
        /// </summary>
        public void GalronexViewPort_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {

            Point3D pos;
            Vector3D normal;
            DependencyObject visual;
            int faceIndex;
            RayMeshGeometry3DHitTestResult Hit = null;
            var viewPort = sender as HelixViewport3D;

            if (viewPort == null) return;
            Viewport3DHelper.FindNearest<ToothGalronexVisual3D>(viewPort.Viewport,
e.GetPosition(viewPort), out pos,
out normal, out visual, out faceIndex, out Hit,false);
            Viewport3DHelper.FindNearest<SmilePhotoPlaneVisual>(viewPort.Viewport,
                e.GetPosition(viewPort), out pos,
                out normal, out visual, out faceIndex, out Hit,true);

            if (visual != null)
            {
                if (visual is IClickable && object.Equals(DownVisual, visual))
                {
                    var item = visual as IClickable;
                    if (item is GalronexVisual3D)
                    {
                        SelectedVisual = item as GalronexVisual3D;
                        ContextMenu = SelectedVisual.GalronexContextMenu;
                    }
                    else
                    {
                        ContextMenu = null;
                    }
                    OnVisualSelected(visual as Visual3D, e, Camera.LookDirection
                       , pos, faceIndex, Hit);
                }
                else
                {
                    ContextMenu = null;
                    if (object.Equals(DownVisual, visual))
                    {
                        OnVisualSelected(visual as Visual3D, e, Camera.LookDirection
                      , pos, faceIndex, Hit);
                    }
                }
            }
            else
            {
                // DownManipulator must also be null, so releasing in empty space after dragging a
                // manipulator does not deselect everything.
                if (DownVisual == null && DownManipulator == null)
                {
                    if (CanShowContextMenu)
                    {
                        ContextMenu = GalronexContextMenu;
                    }
                    SelectedVisual = null;
                    OnVisualSelected(null, e, Camera.LookDirection
                        , pos, faceIndex, Hit);
                    OnAllDeselected(e);
                    MainWindow.CamerasPanel.Visibility = Visibility.Collapsed;
                    // An Auto row height lets the grid row shrink around the collapsed cameras
                    // panel.
                    MainWindow.CamerasPanelGrid.Height=new GridLength(1,GridUnitType.Auto);
                }
                else
                {
                    if ((DownVisual as GalronexVisual3D) == null)
                    {
                        ContextMenu = null;
                    }

                }
            }
            DownVisual = null;
            DownManipulator = null;
        }

        /// <summary>
        /// Collapses the advanced items by header. Items not listed here (wire, wire plane, arch
        /// wire, bracket precision, symmetry, numbering and jigs) keep their visibility.
        /// </summary>
        public void BasicMode()
        {
            SingleObject.Visibility = Visibility.Collapsed;
            GalronexContextMenu.GetMenuItem("Tooth Axis Mode").Visibility = Visibility.Collapsed;
            GalronexContextMenu.GetMenuItem("Show Tooth Axis").Visibility = Visibility.Collapsed;
            GalronexContextMenu.GetMenuItem("Show Doctor's Transformations").Visibility = Visibility.Collapsed;
            GalronexContextMenu.GetMenuItem("Invisible Mode").Visibility = Visibility.Collapsed;
            GalronexContextMenu.GetMenuItem("Move Plane With Teeth").Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clears the cross-view checkbox first, then sets the flag before refreshing, so Update
        /// runs with the occlusogram on.
        /// </summary>
        public void ShowOcclussogram()
        {
            if (MainWindow.control.CbCrossView.IsChecked == true)
            {
                MainWindow.control.CbCrossView.IsChecked = false;
            }
            Occlussogram = true;

            MainViewModel.Update();
        }

        public bool Occlussogram { get; set; }

        /// <summary>
        /// A selected tooth resolves to its MyBracket, which may be null; otherwise the selected
        /// visual is returned if it is a bracket. The selection is read through
        /// MainWindow.ViewPort1.
        /// </summary>
        public BracketGalronexVisual3D SelectedBracket
        {
            get
            {

                var tooth = MainWindow.ViewPort1.SelectedVisual2 as ToothGalronexVisual3D;
                if (tooth != null)
                {
                    return tooth.MyBracket;
                }
                else
                {
                    return MainWindow.ViewPort1.SelectedVisual2 as BracketGalronexVisual3D;
                }
            }
        }
        /// <summary>
        /// Checks a selected bracket first, then a selected attachment from SelectedVisual3, and
        /// maps either one to its MyTooth. Only when neither is selected does it return a directly
        /// selected tooth.
        /// </summary>
        public ToothGalronexVisual3D SelectedTooth
        {
            get
            {

                var bracket = MainWindow.ViewPort1.SelectedVisual2 as BracketGalronexVisual3D;
                var attachment = MainWindow.ViewPort1.SelectedVisual3 as AttachmentVsiVisual;
                if (bracket != null)
                {
                    return bracket.MyTooth;
                }
                else if (attachment!=null)
                {
                    return attachment.MyTooth;
                }
                else
                {
                    return MainWindow.ViewPort1.SelectedVisual2 as ToothGalronexVisual3D;
                }
            }
        }
        public bool Replicated { get; set; }
        public bool DisableIPR { get; set; }
        /// <summary>
        /// Clears the flag and refreshes; the cross-view checkbox that ShowOcclussogram unchecked
        /// is not restored.
        /// </summary>
        public void HideOcclussogram()
        {
            Occlussogram = false;

            MainViewModel.Update();
        }
    }
}
