/*
 * Drives the main 3D viewport of the window: preset camera views, a timed playback that steps
 * through the section slider's ticks, the guide-line grid overlay, layout sizing on resize, the
 * cross-section slider and the approval labels. Playback is shared state between PlayBn_Click and
 * dispatcherTimer_Tick, through movetoPost and MoveToPostDate. UpdateGrid runs on every camera
 * change and stores the orthographic camera's width in CameraWidth. The left, right, upper and
 * lower presets then reuse that width, so they keep the current zoom. FrontView and BackView
 * instead derive the width from the model's bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Modeling;
using DalreMex.Modifications;
using FontAwesome.WPF;
using HelixToolkit.Wpf;
using Microsoft.WindowsAzure.Storage.Blob;
using Modeling;
using Newtonsoft.Json;
using System.Windows.Threading;
using Application = System.Windows.Forms.Application;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Color = System.Windows.Media.Color;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using Visibility = System.Windows.Visibility;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    partial class MainWindow
    {
        /// <summary>
        /// Runs on every timer tick but only does work while playback is on. Each step stops the
        /// timer, advances the slider to the next tick and restarts the timer, so steps never
        /// overlap.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (movetoPost)
            {
                // The wait between steps is 1300 ms when any BaseGalronexVisual3D is on screen,
                // and 600 ms otherwise.
                int timeout = 1300;
                if (!ViewPort1.GalronexScreenVisuals().OfType<BaseGalronexVisual3D>().Any())
                {
                    timeout = 600;
                }

                // Ticks that arrive before the wait has passed since the last step return without
                // doing anything, so the timer interval only sets how often this check runs.
                if (DateTime.Now - MoveToPostDate < new TimeSpan(0, 0, 0, 0, timeout))
                    return;

                MoveToPostDate = DateTime.Now;
                dispatcherTimer.Stop();

                // Reaching the slider maximum ends playback and turns the button back into a Play
                // icon. The timer is still restarted below, but its ticks return at once because
                // movetoPost is false.
                if (SectionsSlider.Value == SectionsSlider.Maximum)
                {
                    movetoPost = false;
                    PlayImage.Icon = FontAwesomeIcon.Play;
                }
                else
                {
                    try
                    {
                        // Ticks are sorted so that the next element is the next section. For
                        // example, with ticks {0, 3, 5, 8} and value 3, idx is 1 and the slider
                        // moves to 5. A value that is not a tick gives idx -1, so playback jumps
                        // to the first tick.
                        var ticks = SectionsSlider.Ticks.OrderBy(p => p).ToList();
                        var idx = ticks.IndexOf(SectionsSlider.Value);
                        SectionsSlider.Value = ticks.ElementAt(idx + 1);
                        MainViewModel.MoveTo((int)SectionsSlider.Value);
                    }
                    catch (Exception exception)
                    {
                    }

                }
                dispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Mirrors the model status's show-base flag into the checkbox, writing only when the two
        /// differ.
        /// </summary>
        private void modelstatus_ShowBaseChanged(bool value)
        {
            if (control.ShowBaseCb.IsChecked != value)
            {
                control.ShowBaseCb.IsChecked = value;
            }
        }

        /// <summary>
        /// Hooks this window to the model status events once a file list has arrived. If no model
        /// in the list is marked IsFromPost, it sets the file list's opacity to 0 on the window's
        /// dispatcher thread.
        /// </summary>
        public void cloudHelper_CloudBlobListDownloaded(FileList list)
        {
            if (MainViewModel != null && MainViewModel.ModelStatus != null)
            {
                MainViewModel.ModelStatus.ShowBaseChanged += modelstatus_ShowBaseChanged;
                MainViewModel.ModelStatus.SectionChanged += modelstatus_SectionChanged;
            }
            if (!list.Models.Any(p => p.IsFromPost))
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (MainViewModel != null)
                        MainViewModel.FileList.ChangeProperties(opacity: 0);
                }));
            }
        }

        /// <summary>
        /// Keeps CurrSection and the slider in step with the section chosen in the model status.
        /// </summary>
        private void modelstatus_SectionChanged(double value)
        {
            CurrSection = value;
            SectionsSlider.Value = value;
        }

        /// <summary>
        /// Maps each view chosen in View3DControl to its camera preset on ViewPort1. A value that
        /// matches no case leaves the camera as it is.
        /// </summary>
        private void View3DControl1_ViewChanged(View3DControl.Views SelectedView)
        {
            switch (SelectedView)
            {
                case View3DControl.Views.FrontView:
                    FrontView(ViewPort1);
                    break;
                case View3DControl.Views.LeftView:
                    LeftView(ViewPort1);
                    break;
                case View3DControl.Views.RightView:
                    RightView(ViewPort1);
                    break;
                case View3DControl.Views.LowerRightView:
                    LowerRightView(ViewPort1);
                    break;
                case View3DControl.Views.LowerLeftView:
                    LowerLeftView(ViewPort1);
                    break;
                case View3DControl.Views.BackView:
                    BackView(ViewPort1);
                    break;
                case View3DControl.Views.Center3D:
                    Center3D(ViewPort1);
                    break;
            }
        }

        /// <summary>
        /// Stops any playback and moves the model back to section 0.
        /// </summary>
        public void PreTreatmentBn_Click(object sender, RoutedEventArgs e)
        {
            movetoPost = false;
            MainViewModel.MoveTo(0);
        }

        /// <summary>
        /// Same as the pre-treatment button, but also asks MoveTo to show brackets.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            movetoPost = false;
            MainViewModel.MoveTo(0, showbrackets: true);

        }

        /// <summary>
        /// Toggles playback. Starting from the last tick first rewinds to section 0. MoveToPostDate
        /// is set to now, so the first step comes only after a full wait.
        /// </summary>
        private void PlayBn_Click(object sender, RoutedEventArgs e)
        {
            if (movetoPost)
            {
                movetoPost = false;
                PlayImage.Icon = FontAwesomeIcon.Play;
            }
            else
            {
                if (MainViewModel.ModelStatus.Section == SectionsSlider.Ticks.Max())
                {
                    MainViewModel.MoveTo(0);
                }

                dispatcherTimer.Stop();
                movetoPost = true;
                MoveToPostDate = DateTime.Now;
                dispatcherTimer.Start();
                PlayImage.Icon = FontAwesomeIcon.Pause;
            }
        }

        /// <summary>
        /// Turns both jaws on before showing the main screen, so the front preset frames the whole
        /// model.
        /// </summary>
        public void FrontViewBN_Click(object sender, RoutedEventArgs e)
        {
            if (control.ViewLowerCb.IsChecked == false)
            {
                control.ViewLowerCb.IsChecked = true;
            }

            if (control.ViewUpperCb.IsChecked == false)
            {
                control.ViewUpperCb.IsChecked = true;
            }

            ShowMainScreen();
            FrontView(ViewPort1);
        }

        /// <summary>
        /// Shows the single main viewport grid and hides the multi-view grid and tWindow.
        /// </summary>
        public void ShowMainScreen()
        {
            GalronexMainGrid.Visibility = Visibility.Visible;
            Galronex5ViewsGrid.Visibility = Visibility.Hidden;
            tWindow.Hide();
        }

        /// <summary>
        /// Show5Views and Show3Views both show the multi-view grid. They differ only in whether
        /// FiveViewsLowerGrid is visible.
        /// </summary>
        public void Show5Views()
        {
            GalronexMainGrid.Visibility = Visibility.Hidden;
            Galronex5ViewsGrid.Visibility = Visibility.Visible;
            FiveViewsLowerGrid.Visibility = Visibility.Visible;
        }

        public void Show3Views()
        {
            GalronexMainGrid.Visibility = Visibility.Hidden;
            Galronex5ViewsGrid.Visibility = Visibility.Visible;
            FiveViewsLowerGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The camera width is the diagonal of the model bounds. For example, bounds of 60 by 40 by
        /// 50 give sqrt(7700), about 87.7. A diagonal over 1000 shows a message instead of moving
        /// the camera. The camera sits at (0, 0, -30) and looks along -Z, so its look target is (0,
        /// 0, -220), the same point the side presets aim at.
        /// </summary>
        public void FrontView(HelixViewport3D viewport)
        {
            var bounds = Visual3DHelper.FindBounds(MainViewModel.Model, Transform3D.Identity);
            var vector = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ);
            var ll = vector.Length;

            if (ll > 1000)
            {
                System.Windows.MessageBox.Show("Something is wrong with this case, please make sure all tooth and axis are on the screen in post treatment");
            }
            else
            {
                CameraHelper.AnimateTo(ViewPort1.Camera, new Point3D(0, 0, -30), new Vector3D(0, 0, -190),
                    new Vector3D(0, 1, 0), 800, ll, viewport.Viewport);
            }
        }

        private void LeftViewBN_Click(object sender, RoutedEventArgs e)
        {
            ShowMainScreen();
            if (control.ViewLowerCb.IsChecked == false)
            {
                control.ViewLowerCb.IsChecked = true;
            }

            if (control.ViewUpperCb.IsChecked == false)
            {
                control.ViewUpperCb.IsChecked = true;
            }

            LeftView(ViewPort1);
        }

        /// <summary>
        /// The camera is placed at x = 190 and looks along -X. Position plus direction gives the
        /// target (0, 0, -220). The width is CameraWidth, the last one UpdateGrid recorded, so zoom
        /// is kept.
        /// </summary>
        private void LeftView(HelixViewport3D viewport)
        {
            CameraHelper.AnimateTo(ViewPort1.Camera, new Point3D(190, 0, -220), new Vector3D(-190, 0, 0),
                new Vector3D(0, 1, 0), 800, CameraWidth, viewport.Viewport);
        }

        private void RightViewBN_Click(object sender, RoutedEventArgs e)
        {
            ShowMainScreen();
            if (control.ViewLowerCb.IsChecked == false)
            {
                control.ViewLowerCb.IsChecked = true;
            }

            if (control.ViewUpperCb.IsChecked == false)
            {
                control.ViewUpperCb.IsChecked = true;
            }

            RightView(ViewPort1);
        }

        /// <summary>
        /// Mirror of LeftView: the camera is at x = -190 and looks along +X, toward the same target
        /// (0, 0, -220).
        /// </summary>
        private void RightView(HelixViewport3D viewport)
        {
            CameraHelper.AnimateTo(ViewPort1.Camera, new Point3D(-190, 0, -220), new Vector3D(190, 0, 0),
                new Vector3D(0, 1, 0), 800, CameraWidth, viewport.Viewport);
        }

        /// <summary>
        /// Hides the split panels and shows the single viewport grid. CustomUpperVP is hidden only
        /// when CustomLowerVP exists, since the two are set up as a pair.
        /// </summary>
        public void CheckVisibility()
        {
            mainPanel.Visibility = Visibility.Hidden;
            lowerPanel.Visibility = Visibility.Hidden;
            if (CustomLowerVP != null)
            {
                CustomLowerVP.Visibility = Visibility.Hidden;
                CustomUpperVP.Visibility = Visibility.Hidden;
            }

            MainVPGrid.Visibility = Visibility.Visible;
            ShowControls(true);
        }

        /// <summary>
        /// Fades the lower jaw to opacity 0 and makes sure the upper jaw is shown. The camera then
        /// looks along +Y from y = -190 toward (0, 0, -220), with +Z as up.
        /// </summary>
        public void UpperViewBN_Click(object sender, RoutedEventArgs e)
        {
            ShowMainScreen();
            control.LowerOpacitySlider.Value = 0;
            if (control.ViewUpperCb.IsChecked == false)
            {
                control.ViewUpperCb.IsChecked = true;
            }
            CameraHelper.AnimateTo(ViewPort1.Camera, new Point3D(0, -190, -220), new Vector3D(0, 190, 0),
                new Vector3D(0, 0, 1), 800, CameraWidth, ViewPort1.Viewport);
        }

        /// <summary>
        /// Opposite of the upper view: the upper jaw is faded out, and the camera looks along -Y
        /// from y = 190 with -Z as up.
        /// </summary>
        public void LowerViewBN_Click(object sender, RoutedEventArgs e)
        {
            ShowMainScreen();
            control.UpperOpacitySlider.Value = 0;
            if (control.ViewLowerCb.IsChecked == false)
            {
                control.ViewLowerCb.IsChecked = true;
            }
            CameraHelper.AnimateTo(ViewPort1.Camera, new Point3D(0, 190, -220), new Vector3D(0, -190, 0),
                new Vector3D(0, 0, -1), 800, CameraWidth, ViewPort1.Viewport);
        }

        private void MiddleLeftViewBN_Click(object sender, RoutedEventArgs e)
        {
            LowerLeftView(ViewPort1);
        }

        /// <summary>
        /// Changes only the look direction, to the diagonal (-1, 0, -1), with a fixed width of 165
        /// and no new position.
        /// </summary>
        private void LowerLeftView(HelixViewport3D viewport)
        {
            CameraHelper.ChangeDirection(ViewPort1.Camera, new Vector3D(-1, 0, -1), new Vector3D(0, 1, 0), 800, 165, viewport.Viewport);
        }

        /// <summary>
        /// Diagonal (1, 0, -1) counterpart of LowerLeftView, also at width 165.
        /// </summary>
        private void LowerRightView(HelixViewport3D viewport)
        {
            CameraHelper.ChangeDirection(viewport.Camera, new Vector3D(1, 0, -1), new Vector3D(0, 1, 0), 800, 165, viewport.Viewport);
        }

        /// <summary>
        /// Same bounds-based width and 1000 limit as FrontView, but it looks along +Z. From (0, 0,
        /// -30) the target is therefore (0, 0, 160), not (0, 0, -220).
        /// </summary>
        private void BackView(HelixViewport3D viewport)
        {
            var bounds = Visual3DHelper.FindBounds(MainViewModel.Model, Transform3D.Identity);
            var vector = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ);
            var ll = vector.Length;

            if (ll > 1000)
            {
                System.Windows.MessageBox.Show("Something is wrong with this case, please make sure all tooth and axis are on the screen in post treatment");
            }
            else
            {
                CameraHelper.AnimateTo(ViewPort1.Camera, new Point3D(0, 0, -30), new Vector3D(0, 0, 190),
                    new Vector3D(0, 1, 0), 800, ll, viewport.Viewport);
            }
        }

        private void MiddleRightViewBN_Click(object sender, RoutedEventArgs e)
        {
            LowerRightView(ViewPort1);
        }

        /// <summary>
        /// Redraws the grid first, then shows the camera position, direction, up vector and width
        /// in the debug labels. The direct cast throws for a non-orthographic camera, and the
        /// labels then keep their old text.
        /// </summary>
        private void ViewPort1_CameraChanged(object sender, RoutedEventArgs e)
        {
            UpdateGrid();
            try
            {
                var cam = (OrthographicCamera)ViewPort1.Camera;
                currentPos.Content = string.Format("{0:F}, {1:F}, {2:F}", cam.Position.X, cam.Position.Y, cam.Position.Z);
                currentDir.Content = string.Format("{0:F}, {1:F}, {2:F}", cam.LookDirection.X, cam.LookDirection.Y, cam.LookDirection.Z);
                currentLu.Content = string.Format("{0:F}, {1:F}, {2:F}", cam.UpDirection.X, cam.UpDirection.Y, cam.UpDirection.Z);
                currentWidth.Content = string.Format("Width: {0}", cam.Width);
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds the guide-line overlay for the viewport's current size and camera. The overlay
        /// is drawn only when the grid checkbox exists and is checked. This method also records
        /// CameraWidth, which the side presets use.
        /// </summary>
        private void UpdateGrid()
        {
            if (GuideLinesCanvas == null || control == null)
                return;

            var limits = new Size(ViewPort1.ActualWidth, ViewPort1.ActualHeight);
            int i = 0;
            var cc = ViewPort1.Camera as OrthographicCamera;
            if (cc != null)
            {
                CameraWidth = cc.Width;
            }

            // Grid3D works from the viewport size and the grid spacing in gridWith. Its ShowGrid
            // result then decides what the size label says.
            var grid3d = new Grid3D()
            {
                Limits = limits,
                Vp = ViewPort1,
                GridWitdh = gridWith,
                RightMargin = 0
            };

            if (control != null && control.CbShowGrid != null)
            {
                control.CbShowGrid.Visibility = Visibility.Visible;
                if (control.CbShowGrid != null && control.CbShowGrid.IsChecked == true)
                {
                    i = grid3d.Show(GuideLinesCanvas);
                    int j = grid3d.ShowVertical(GuideLinesCanvas);
                }
            }
            else
            {
                if (control != null && control.CbShowGrid != null)
                {
                    control.CbShowGrid.Visibility = Visibility.Hidden;
                }

                // When the checkbox is missing, the vertical and horizontal guide lines are hidden
                // by the names lineV and lineH.
                Grid3D.Hide(GuideLinesCanvas, "lineV");
                Grid3D.Hide(GuideLinesCanvas, "lineH");
            }

            if (control.LabelGridSize != null)
            {
                // A white label shows the grid spacing in mm. When Grid3D reports that the grid is
                // not shown, the label turns red and asks the user to zoom in.
                if (grid3d.ShowGrid)
                {
                    control.LabelGridSize.Foreground = new SolidColorBrush(Colors.White);
                    control.LabelGridSize.Content = string.Format("Grid Width: {0} mm", gridWith);
                }
                else
                {
                    control.LabelGridSize.Foreground = new SolidColorBrush(Colors.Red);
                    control.LabelGridSize.Content = "Too Far. Zoom In";
                }
            }
        }

        private void CenterCameraViewBN_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Front-facing preset with a fixed width of 80, aimed at the same point (0, 0, -220) as
        /// FrontView.
        /// </summary>
        internal void Center3D(HelixViewport3D viewport)
        {
            CameraHelper.AnimateTo(ViewPort1.Camera, new Point3D(0, 0, -30), new Vector3D(0, 0, -190),
                new Vector3D(0, 1, 0), 800, 80, viewport.Viewport);
        }

        private void CenterCameraViewBN1_Click(object sender, RoutedEventArgs e)
        {
            ViewPort1.Zoom(0.1);
        }

        /// <summary>
        /// Hides the approved label, waits 1.5 s, then hides both labels and shows only the
        /// approved one. The delay makes the label blink off and back on.
        /// </summary>
        public async Task ApproveSetup(object sender, RoutedEventArgs e)
        {

            control.SetupApprovedLabel.Visibility = Visibility.Collapsed;
            await Task.Delay(1500);
            control.SetupNotApprovedLabel.Visibility = Visibility.Collapsed;
            control.SetupApprovedLabel.Visibility = Visibility.Collapsed;


            control.SetupApprovedLabel.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Rejection counterpart of ApproveSetup: after the 1.5 s delay only the not-approved label
        /// is visible.
        /// </summary>
        public async void Button_Click_4(object sender, RoutedEventArgs e)
        {

            control.SetupNotApprovedLabel.Visibility = Visibility.Collapsed;
            await Task.Delay(1500);
            control.SetupNotApprovedLabel.Visibility = Visibility.Collapsed;
            control.SetupApprovedLabel.Visibility = Visibility.Collapsed;

            control.SetupNotApprovedLabel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Any change of the version slider hides all revision notes.
        /// </summary>
        private void VersionSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Revisions.Instance.HideAllNotes();
        }

        private void VersionSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Removes every viewport child whose name contains the given text. An empty string matches
        /// every named child. Matches are gathered first and removed afterwards, because removing
        /// from Children while enumerating it would break the foreach.
        /// </summary>
        public void RemoveMeasurements(string contains)
        {
            var ch = new List<Visual3D>();

            foreach (Visual3D ch1 in ViewPort1.Children)
            {
                if (ch1.GetName() != null && ch1.GetName().Contains(contains))
                {
                    ch.Add(ch1);
                }
            }

            foreach (var ch1 in ch)
            {
                ViewPort1.Children.Remove(ch1);
            }
        }



        private void UpdateSliderSize()
        {
        }


        /// <summary>
        /// Fits the layout to the window. The available area is the window grid minus the toolbar
        /// height, and minus the approve panel's width when that panel is not collapsed. That area
        /// is applied only to mainCanvas, and only when mainPanel is not visible.
        /// </summary>
        public void MainAppWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var windSize = new Size(winGrid.ActualWidth, winGrid.ActualHeight - toolBar.ActualHeight);
            if (ApprovePanel.Visibility != Visibility.Collapsed)
            {
                windSize.Width -= ApprovePanel.ActualWidth;
            }

            if (mainPanel.Visibility == Visibility.Visible)
            {
                try
                {
                    // In split mode each half gets half of mainGrid's width. For example, 1200 px
                    // gives 594 px panels, allowing a 6 px gap, and 600 px viewports.
                    if (CustomLowerLeftVP == null || CustomLowerLeftVP.Visibility == Visibility.Collapsed)
                    {

                        mainPanel.Height = mainGrid.ActualHeight;

                        UpperSp.Width = mainGrid.ActualWidth / 2 - 6;
                        LowerSp.Width = mainGrid.ActualWidth / 2 - 6;

                        UpperSp.Height = mainGrid.ActualHeight - 6;
                        LowerSp.Height = mainGrid.ActualHeight - 6;

                        CustomUpperVP.Width = mainGrid.ActualWidth / 2;
                        CustomLowerVP.Width = mainGrid.ActualWidth / 2;

                        CustomUpperVP.Height = mainGrid.ActualHeight - 6;
                        CustomLowerVP.Height = mainGrid.ActualHeight - 6;
                    }
                }
                catch (Exception exception)
                {
                }

            }
            else
            {
                mainCanvas.Width = windSize.Width;
                mainCanvas.Height = windSize.Height;
            }

            // The grid is redrawn after every resize, because its lines depend on the viewport's
            // actual size.
            if (_modelReady)
            {
                UpdateSliderSize();
            }

            UpdateGrid();
        }

        private void mainCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Entering cross-section mode minimizes and disables both notes windows, shows the section
        /// slider, enables the cutting group and shows the CbObOj checkbox.
        /// </summary>
        public void ShowCrossView()
        {
            DoctorNotesWn.Minimized = true;
            RevisionNotesWn.Minimized = true;
            DoctorNotesWn.IsEnabled = false;
            RevisionNotesWn.IsEnabled = false;

            SliderCrossView.Visibility = Visibility.Visible;
            cuttingGroup.IsEnabled = true;
            control.CbObOj.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reverses ShowCrossView, except that the notes windows stay minimized. It then calls
        /// MainViewModel.Update.
        /// </summary>
        public void HideCrossView()
        {
            DoctorNotesWn.IsEnabled = true;
            RevisionNotesWn.IsEnabled = true;
            SliderCrossView.Visibility = Visibility.Hidden;
            cuttingGroup.IsEnabled = false;
            control.CbObOj.Visibility = Visibility.Hidden;
            MainViewModel.Update();
        }

        /// <summary>
        /// The slider is centred on x = 0: the offset is the value minus half the maximum. For
        /// example, with maximum 100 and value 70 the cutting plane goes to x = 20. The lookup
        /// matches only the exact CuttingPlaneGroup type, and nothing happens if the viewport has
        /// none.
        /// </summary>
        private void SliderCrossView_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            RefLine.Visibility = Visibility.Hidden;

            double ll = SliderCrossView.Value - SliderCrossView.Maximum/2;

            var cutg =
                (CuttingPlaneGroup)
                    ViewPort1.Children.FirstOrDefault(p => p.GetType() == typeof (CuttingPlaneGroup));
            if (cutg == null) return;

            // Only the first cutting plane is moved. OverJet receives the same x offset when
            // CbObOj is checked, before the planes are applied.
            cutg.CuttingPlanes.ElementAt(0).Position = new Point3D(ll, 0, 0);
            if (control.CbObOj.IsChecked.Value)
                OverJet.setXCoord(ll);
            cutg.ApplyCuttingPlanes(true);
        }
    }
}
