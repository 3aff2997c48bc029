/*
 * Code-behind for an options panel whose checkbox, slider and button handlers forward each toggle
 * to the hosting MainWindow, its MainViewModel or its ViewPort1. Most handlers reach the window
 * through the public MainWindow field, which the owner has to assign; some guard against it being
 * null and others do not. The opacity sliders and the view checkboxes drive each other, and
 * MainWindow.Visibilityupdate keeps that exchange from overwriting a partial opacity. Grid lines
 * go onto MainWindow.GuideLinesCanvas through Grid3D. The cross-view slider is sized from the
 * model bounds, and the Bolton report is built on first use and then reused.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Modeling;
using HelixToolkit.Wpf;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for OptionsControl.xaml
    /// </summary>
    public partial class OptionsControl
    {
        /// <summary>
        /// Stays null until the owner assigns it, so any handler that fires earlier and
        /// dereferences it without a guard throws.
        /// </summary>
        public MainWindow MainWindow;

        /// <summary>
        /// Grid spacing that is handed to Grid3D and shown in the grid label as millimetres; the
        /// constructor sets it to 1.0.
        /// </summary>
        public double GridWith { get; set; }
        /// <summary>
        /// Holds the last Grid3D.ShowGrid result, which is read right away to choose the grid label
        /// text.
        /// </summary>
        private bool ShowGrid { get; set; }

        /// <summary>
        /// Created on the first Bolton check and reused after that; its measures are refreshed on
        /// every check.
        /// </summary>
        private BoltonReport _bolton;

        public OptionsControl()
        {
            InitializeComponent();
            GridWith = 1.0;
            // The grid size panel stays hidden until the grid checkbox is checked.
            GridSizePannel.Visibility = Visibility.Hidden;
        }

        private void ViewUpperCB_Unchecked(object sender, RoutedEventArgs e)
        {
            // Visibilityupdate is false while a slider handler is setting this checkbox, so the
            // slider value is not overwritten. Example: dragging from 0 to 40 checks the box with
            // the flag cleared, so the slider stays at 40 instead of jumping to 100.
            if (MainWindow != null && MainWindow.Visibilityupdate)
                UpperOpacitySlider.Value = 0;
        }

        private void ViewUpperCB_Checked(object sender, RoutedEventArgs e)
        {
            if (MainWindow != null && MainWindow.Visibilityupdate)
                UpperOpacitySlider.Value = 100;
        }

        private void ViewLowerCB_Checked(object sender, RoutedEventArgs e)
        {
            if (MainWindow != null && MainWindow.Visibilityupdate)
                LowerOpacitySlider.Value = 100;
        }

        private void ViewLowerCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (MainWindow != null && MainWindow.Visibilityupdate)
                LowerOpacitySlider.Value = 0;
        }

        private void ShowBaseCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (MainWindow != null && MainWindow.MainViewModel != null) MainWindow.MainViewModel.ShowBase = false;
        }

        /// <summary>
        /// Async event handler; it only awaits ShowBase when both the window and its view model
        /// exist, because ShowBase does no null checks itself.
        /// </summary>
        public async void ShowBaseCB_Checked(object sender, RoutedEventArgs e)
        {
            if(MainWindow != null && MainWindow.MainViewModel != null) 
            await ShowBase();
        }

        /// <summary>
        /// Gum points are loaded before ShowBase is set and the gum is refreshed. The "Move Plane
        /// With Teeth" menu item is unchecked, and when a side-by-side viewport exists its button
        /// handler is called with null sender and arguments.
        /// </summary>
        public async System.Threading.Tasks.Task ShowBase()
        {
            await MainWindow.LoadGumPoints();
            MainWindow.MainViewModel.ShowBase = true;
            MainWindow.ViewPort1.GalronexContextMenu.GetMenuItem("Move Plane With Teeth").IsChecked = false;
            if (MainWindow.SideBySideVP != null)
            {
                MainWindow.SideBySideBn_Click(null,null);
            }

            MainWindow.MainViewModel.RefreshGum(MainWindow.Aligner);
        }

        private void ShowBracketsCB_Checked(object sender, RoutedEventArgs e)
        {
            if (MainWindow != null && MainWindow.MainViewModel != null) MainWindow.MainViewModel.ShowBrackets = true;
        }

        private void ShowBracketsCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (MainWindow != null && MainWindow.MainViewModel != null) MainWindow.MainViewModel.ShowBrackets = false;
        }

        private void CBShowGrid_Unchecked(object sender, RoutedEventArgs e)
        {
            // The instance is only used to read ShowGrid after the static Hide calls remove the
            // lines tagged "lineH" and "lineV" from the canvas.
            var grid = new Grid3D() {Vp = MainWindow.ViewPort1};
            Grid3D.Hide(MainWindow.GuideLinesCanvas, "lineH");
            Grid3D.Hide(MainWindow.GuideLinesCanvas, "lineV");
            GridSizePannel.Visibility = Visibility.Hidden;
            ShowGrid = grid.ShowGrid;
        }

        private void CBShowGrid_Checked(object sender, RoutedEventArgs e)
        {
            // The grid is limited to the viewport's current on-screen pixel size.
            Size dim = new Size(MainWindow.ViewPort1.ActualWidth, MainWindow.ViewPort1.ActualHeight);

            GridSizePannel.Visibility = Visibility.Visible;

            Grid3D grid = new Grid3D() {RightMargin = 0, GridWitdh = GridWith, Limits = dim, Vp = MainWindow.ViewPort1};
            grid.Show(MainWindow.GuideLinesCanvas);
            grid.ShowVertical(MainWindow.GuideLinesCanvas);


            ShowGrid = grid.ShowGrid;
            // When Grid3D reports that it could not show the grid, the label turns red and asks
            // for zoom; otherwise it is white, for example "Grid Width: 1 mm" at the default
            // width.
            if (!ShowGrid)
            {
                LabelGridSize.Foreground = new SolidColorBrush(Colors.Red);
                LabelGridSize.Content = "Too Far. Zoom In";
            }
            else
            {
                LabelGridSize.Foreground = new SolidColorBrush(Colors.White);
                LabelGridSize.Content = String.Format("Grid Width: {0} mm", GridWith);
            }
        }

        /// <summary>
        /// Upper opacity slider: the value is passed to UpperOpacity. A value of 0 unchecks the
        /// view box, and any other value checks it with Visibilityupdate cleared so the Checked
        /// handler does not reset it to 100. The catch discards every exception, including the one
        /// thrown if MainWindow is still null.
        /// </summary>
        private void Slider_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (MainWindow.MainViewModel != null)
                {
                    MainWindow.MainViewModel.UpperOpacity = e.NewValue;
                    if (UpperOpacitySlider.Value == 0)
                    {
                        ViewUpperCb.IsChecked = false;
                    }
                    else
                    {
                        MainWindow.Visibilityupdate = false;
                        ViewUpperCb.IsChecked = true;
                        MainWindow.Visibilityupdate = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same logic as the upper slider, applied to LowerOpacity and the lower view checkbox.
        /// </summary>
        private void Slider_ValueChanged_1(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (MainWindow.MainViewModel != null)
                {
                    MainWindow.MainViewModel.LowerOpacity = e.NewValue;
                    if (LowerOpacitySlider.Value == 0)
                    {
                        ViewLowerCb.IsChecked = false;
                    }
                    else
                    {
                        MainWindow.Visibilityupdate = false;
                        ViewLowerCb.IsChecked = true;
                        MainWindow.Visibilityupdate = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        private void CBMoveTeeth_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.MooveTeeth = true;
        }

        private void CBMoveTeeth_Unchecked(object sender, RoutedEventArgs e)
        {
            MainWindow.MooveTeeth = false;
        }

        /// <summary>
        /// MooveTeeth follows the enabled state, not the checked state, so re-enabling turns it on
        /// even if the box is unchecked.
        /// </summary>
        private void CBMoveTeeth_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var enabled = (bool) e.NewValue;
            if (enabled)
            {
                MainWindow.MooveTeeth = true;
            }
            else
            {
                MainWindow.MooveTeeth = false;
            }
        }

        /// <summary>
        /// Records that the cross-view slider has been laid out, so that later checks skip the
        /// front-view reset and the resizing.
        /// </summary>
        private bool _sliderUpdated = false;
        private void CBCrossView_Checked(object sender, RoutedEventArgs e)
        {
            // Cross view and the occlusogram exclude each other, so checking this box unchecks the
            // occlusogram.
            if (OcclussogramCb.IsChecked == true)
            {
                OcclussogramCb.IsChecked = false;
            }

            // When the origin and (0,0,5) project to the same screen point, the camera looks
            // straight along the z axis, and the layout runs again even if it was done before.
            var origin = HelixToolkit.Wpf.Viewport3DHelper.Point3DtoPoint2D(MainWindow.ViewPort1.Viewport, new Point3D(0,0,0));
            var origin5 = HelixToolkit.Wpf.Viewport3DHelper.Point3DtoPoint2D(MainWindow.ViewPort1.Viewport, new Point3D(0,0,5)); // test a z position as a stand in for up

            // only do the shifting and update the slider if it hasn't been handled already!
            if (!_sliderUpdated || origin == origin5)
            {
                // The view switches to the front first, so that the model's width is projected
                // from that direction.
                MainWindow.FrontViewBN_Click(sender,e);

                // get all visual bounds, create slider based on that
                var mvBounds = Visual3DHelper.FindBounds(MainWindow.MainViewModel.Model, new Transform3DGroup());
                // The slider spans the model's X size. Example: a width of 60 gives a range of
                // 0–60, a start value of 30, and projected end points at x = -30 and x = 30.
                var mvSizeX = mvBounds.SizeX;
                MainWindow.SliderCrossView.Maximum = mvSizeX;

                var vectorLeft = 0-mvSizeX/2;
                var vectorRight = mvSizeX/2;

                var pointLeft = HelixToolkit.Wpf.Viewport3DHelper.Point3DtoPoint2D(MainWindow.ViewPort1.Viewport, new Point3D(vectorLeft,0,0));
                var pointRight = HelixToolkit.Wpf.Viewport3DHelper.Point3DtoPoint2D(MainWindow.ViewPort1.Viewport, new Point3D(vectorRight,0,0));

                // Pixel distance between the projected ends. If it is wider than the viewport it
                // is clamped to the viewport width minus 100, for example 900 on an 800-wide
                // viewport becomes 700.
                var finalWith = pointRight.X-pointLeft.X;
                if (finalWith > MainWindow.ViewPort1.ActualWidth) finalWith = MainWindow.ViewPort1.ActualWidth - 100;
                MainWindow.SliderCrossView.Width = finalWith;
                MainWindow.SliderCrossView.HorizontalAlignment = HorizontalAlignment.Center;
                MainWindow.SliderCrossView.Margin = new Thickness(0, 42, 0, 0);

                MainWindow.SliderCrossView.Minimum = 0;

                // set the slider to MIDDLE
                MainWindow.SliderCrossView.Value = mvSizeX/2;
                _sliderUpdated = true;
            }

            MainWindow.CrossView = true;
        }

        private void CBCrossView_Unchecked(object sender, RoutedEventArgs e)
        {
            // The handler is called directly because setting IsChecked to false raises no event
            // when the box is already unchecked; this way the measure always turns off and the
            // reset-camera button always hides.
            CbObOj.IsChecked = false;
            CB_OB_OJ_Unchecked(sender, new RoutedEventArgs());
            MainWindow.CrossView = false;
        }

        private void CB_OB_OJ_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowObOjMeasure = true;
            // The reset-camera button is visible only while the OB/OJ measure is on.
            resetCamera.Visibility = Visibility.Visible;
        }

        private void CB_OB_OJ_Unchecked(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowObOjMeasure = false;
            resetCamera.Visibility = Visibility.Hidden;
        }

        private void CBCrossView_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This reads the grid checkbox rather than the sender, and it only ever sets the
            // zoom-in message; it never clears it.
            if (!CbShowGrid.IsEnabled)
            {
                LabelGridSize.Content = "Too Far. Zoom In";
            }
        }


        private void SlGridSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Guarded because the slider can raise ValueChanged before MainWindow has been
            // assigned.
            if (MainWindow != null) MainWindow.Slider_ValueChanged(sender, e);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.PlaceCamera();
        }

        private void ShowWireCb_OnChecked(object sender, RoutedEventArgs e)
        {
            MainWindow.ViewPort1.ShowWire.IsChecked = true;
        }

        private void ShowWireCb_OnUnchecked(object sender, RoutedEventArgs e)
        {
            MainWindow.ViewPort1.ShowWire.IsChecked = false;
        }

        private void OcclussogramCb_OnChecked(object sender, RoutedEventArgs e)
        {
            OcclusogramImage.Visibility = Visibility.Visible;
            // Wire plane edit mode is turned off before the occlusogram is shown.
            MainWindow.ViewPort1.WirePlaneEditMode.IsChecked = false;
            MainWindow.ViewPort1.ShowOcclussogram();
        }

        private void OcclussogramCb_OnUnchecked(object sender, RoutedEventArgs e)
        {
            OcclusogramImage.Visibility = Visibility.Hidden;
            MainWindow.ViewPort1.HideOcclussogram();
        }

        private void ShowSuperImposeCB_OnChecked(object sender, RoutedEventArgs e)
        {
            MainWindow.MainViewModel.ShowSuperImpose();
        }

        private void ToothSymmetryModeCb_Checked(object sender, RoutedEventArgs e)
        {
            // Both symmetry handlers set the context-menu item first and then make the same
            // ShowHideToothSymmetry call.
            MainWindow.ViewPort1.GalronexContextMenu.GetMenuItem("Tooth Symmetry Mode").IsChecked = true;
            MainWindow.MainViewModel.ShowHideToothSymmetry();
        }

        private void ToothSymmetryModeCb_Unchecked(object sender, RoutedEventArgs e)
        {
            MainWindow.ViewPort1.GalronexContextMenu.GetMenuItem("Tooth Symmetry Mode").IsChecked = false;
            MainWindow.MainViewModel.ShowHideToothSymmetry();
        }

        private void ShowIPRCb_Checked(object sender, RoutedEventArgs e)
        {
            // Both IPR handlers only call Update; this one tolerates a null MainWindow, the
            // unchecked one does not.
            MainWindow?.MainViewModel.Update();
        }

        private void ShowIPRCb_Unchecked(object sender, RoutedEventArgs e)
        {
            MainWindow.MainViewModel.Update();
        }

        private void TestBn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.TestClick();
        }

        private void AutoAlignerGeneration_OnChecked(object sender, RoutedEventArgs e)
        {
            // Returns early when there is no window or view model. Otherwise every
            // ToothGalronexVisual3D in AllVisuals is passed to SplitAligners with false.
            if(MainWindow?.MainViewModel == null) return;

            foreach (var toothVisual in MainWindow?.MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>())
            {
                MainWindow?.MainViewModel.SplitAligners(toothVisual, false);
            }

        }

        private void ShowPenetrationCb_OnChecked(object sender, RoutedEventArgs e)
        {
            MainWindow?.MainViewModel.Update();
            // The penetration timer starts after the update, and it is stopped when the box is
            // unchecked.
            MainWindow?.MainViewModel.PenetrationTimer.Start();
        }

        private void ShowPenetrationCb_OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Looks up the application's main window instead of the field; the cast throws if that
            // window is not a MainWindow.
            var main = (MainWindow) Application.Current.MainWindow;
            if (main != null)
            {
                main.MainViewModel?.Update();
                main.MainViewModel?.PenetrationTimer?.Stop();
            }
        }

        private void BoltonAnalysisCb_OnChecked(object sender, RoutedEventArgs e)
        {
            var main = (MainWindow)Application.Current.MainWindow;
            if (main != null)
            {

                if(_bolton == null)
                    _bolton = new BoltonReport(main);
                _bolton.PopulateTeethMeasures();
                
                main.BoltonPanel.Visibility = Visibility.Visible;

                // "##.##" keeps at most two decimals and drops leading zeros, so 91.345 shows as
                // "91.35", 0.5 as ".5", and 0 as an empty string.
                main.TBCaseRatioTotal.Text = $"{_bolton.GetOverallRatio():##.##}";
                main.TBCaseRatioAnterior.Text = $"{_bolton.GetAnteriorToothRatio():##.##}";

                main.TBMaxillaTotal.Text = $"{_bolton.GetMaxillaryFullArch():##.##}";
                main.TBMandibleTotal.Text = $"{_bolton.GetMandibullarFullArch():##.##}";

                main.TBDiscrepancyTotal.Text = $"{_bolton.GetTotalDiscrepancy():##.##}";
                main.TBDiscrepancyAnterior.Text = $"{_bolton.GetAnteriorDiscrepancy():##.##}";
                main.TBMaxillaAnterior.Text = $"{_bolton.GetAnteriorMaxillary():##.##}";
                main.TBMandibleAnterior.Text = $"{_bolton.GetAnteriorMandibular():##.##}";
            }
        }

        private void BoltonAnalisysCb_Unchecked(object sender, RoutedEventArgs e)
        {
            var main = (MainWindow)Application.Current.MainWindow;
            if (main != null)
            {
                // Only the panel is hidden; the cached report is kept for the next check.
                main.BoltonPanel.Visibility = Visibility.Hidden;   
            }
        }

        private void AutoAlignerGeneration_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking removes the middle aligners that auto generation added.
            MainWindow?.MainViewModel.RemoveMiddleAligners();
        }

        private void ShowCbctBone_OnChecked(object sender, RoutedEventArgs e)
        {
            // Every CBCT bone and root toggle only calls Update.
            MainWindow.MainViewModel.Update();
        }

        private void ShowCbctBone_OnUnchecked(object sender, RoutedEventArgs e)
        {
            MainWindow.MainViewModel.Update();
        }

        private void ShowCbctRoot_OnChecked(object sender, RoutedEventArgs e)
        {
            MainWindow.MainViewModel.Update();
        }

        private void ShowCbctRoot_OnUnchecked(object sender, RoutedEventArgs e)
        {
            MainWindow.MainViewModel.Update();
        }
    }
}
