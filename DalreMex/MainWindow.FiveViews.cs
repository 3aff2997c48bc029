/*
 * Switches the main window between a five-panel and a three-panel layout of the upper and lower
 * jaw models, and loads gum data with status text shown while it runs. Both click handlers create
 * their CustomViewPort panels only the first time, detected by a null field, and reuse them
 * afterwards. Each panel wraps the shared UpperModel and LowerModel in its own ModelVisual3D and
 * gets an orthographic camera aimed from a fixed side. Both handlers await a short background task
 * before their final steps, which briefly returns the UI thread to the dispatcher. AddedScan hops
 * from a background task back to the UI thread through Dispatcher.Invoke for each gum step.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using Path = System.IO.Path;

namespace DalreMex
{
    using DalreMex.Helpers;
    using DalreMex.Modeling;

    using HelixToolkit.Wpf;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {

        #region Private Methods

        private async Task AddedScan()
        {
            // All returns true on an empty sequence, so the method also exits at once when there
            // are no BaseGalronexVisual3D visuals, not only when every one already has GumData.
            if (MainViewModel.AllVisuals.OfType<BaseGalronexVisual3D>().All(p => p.GumData != null))
            {
                return;
            }
            MainViewModel.DownloadingStatus = "Loading Gum";
            StatusTb.Text = MainViewModel.DownloadingStatus;
            // The delegate runs off the UI thread, so every touch of the view model or controls
            // inside it goes through Dispatcher.Invoke. Invoke blocks until the UI thread has run
            // the action, so LoadGum finishes before the status changes and before RefreshGum
            // starts.
            await System.Threading.Tasks.TaskEx.Run(
                () =>
                {
                    Thread.Sleep(500);

                    Dispatcher.Invoke((Action)(() => MainViewModel.LoadGum()));
                    Dispatcher.Invoke(
                        (Action)(() =>
                        {
                            MainViewModel.DownloadingStatus = "Updating Gum";
                            StatusTb.Text = MainViewModel.DownloadingStatus;
                        }));

                    Thread.Sleep(500);

                    Dispatcher.Invoke((Action)(() => MainViewModel.RefreshGum()));
                });

            // After the await the method continues on the UI thread, so StatusTb can be set
            // directly here. FindResource throws if no resource keyed "Ready" is found.
            MainViewModel.DownloadingStatus = FindResource("Ready").ToString();
            this.StatusTb.Text = MainViewModel.DownloadingStatus;
        }

        private void Open5ViewsWindow()
        {
            // The async void handler runs synchronously only until its first await, so
            // ShowActivateTopmost runs after the panels are built and aimed but before the buttons
            // are shown and the zoom-to-fit calls.
            Show5ButtonClick(FiveViewsButton, new RoutedEventArgs());
            tWindow.ShowActivateTopmost();
        }

        private async void Show5ButtonClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.MoveTo(0);

            Show5Views();


            // Show3ButtonClick removes the second row, so this toggling keeps the grid at one or
            // two rows and never adds a duplicate.
            if (Galronex5ViewsGrid.RowDefinitions.Count == 1)
            {
                Galronex5ViewsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }

            // Template camera looking down -Z from z = 60 with a width of 79. The lower-left panel
            // uses this instance itself and the other panels take clones, so no two panels share
            // one camera object and re-aiming one does not move another.
            var camera = new OrthographicCamera
                {
                    LookDirection = new Vector3D(0, 0, -190),
                    Position = new Point3D(0, 0, 60),
                    UpDirection = new Vector3D(0, 1, 0),
                    Width = 79
                };

            // The null check on CustomLowerVP guards both the upper and the lower panel. If
            // Show3ButtonClick created them first, this block is skipped and they keep the cameras
            // that handler set, until the zoom-to-fit calls at the end reframe them.
            if (CustomLowerVP == null)
            {
                CustomUpperVP = new CustomViewPort();
                CustomLowerVP = new CustomViewPort();


                // Each panel gets its own ModelVisual3D wrapper because a Visual3D can have only
                // one parent, while the Model3D content itself is shared.
                CustomUpperVP.ViewPort1.Children.Add(new ModelVisual3D { Content = UpperModel });
                CustomLowerVP.ViewPort1.Children.Add(new ModelVisual3D { Content = LowerModel });

                CustomUpperVP.Window = this;
                CustomLowerVP.Window = this;

                UpperSp.Children.Add(CustomUpperVP);
                LowerSp.Children.Add(CustomLowerVP);

                CustomUpperVP.Name = "UpperJawViewPort";
                CustomLowerVP.Name = "LowerJawViewPort";

                CustomUpperVP.ViewPort1.Camera = (ProjectionCamera)camera.Clone();
                CustomUpperVP.ViewPort1.Background = ViewPort1.Background;

                // The upper panel sits at (0, -190, -220) looking along +Y with +Z up, and the
                // lower panel looks along -Y with -Z up, so the two jaws are seen from opposite
                // directions.
                CameraHelper.AnimateTo(CustomUpperVP.ViewPort1.Camera,
                    new Point3D(0, -190, -220),
                    new Vector3D(0, 190, 0),
                    new Vector3D(0, 0, 1), 0, 70,
                    CustomUpperVP.ViewPort1.Viewport);

                CustomLowerVP.ViewPort1.Camera = (ProjectionCamera)camera.Clone();
                CustomLowerVP.ViewPort1.Background = ViewPort1.Background;

                CameraHelper.AnimateTo(CustomLowerVP.ViewPort1.Camera,
                    new Point3D(0, -190, -220),
                    new Vector3D(0, -190, 0),
                    new Vector3D(0, 0, -1), 0, 70,
                    CustomLowerVP.ViewPort1.Viewport);
                CustomLowerVP.Tmeasures = tWindow;
                CustomUpperVP.Tmeasures = tWindow;
                // A MouseGesture built with no arguments has MouseAction.None, so this replaces
                // the viewport's rotate gesture with one that no mouse action triggers.
                CustomUpperVP.ViewPort1.RotateGesture = new MouseGesture();
                CustomLowerVP.ViewPort1.RotateGesture = new MouseGesture();
            }

            // These calls run on every click, including when the panels already existed from an
            // earlier call.
            CustomUpperVP.DrawCurve(false);
            CustomUpperVP.DrawTeethMessures(false);

            CustomLowerVP.DrawCurve(false);
            CustomLowerVP.DrawTeethMessures(false);

            // The second lazy group is the bottom row of three panels, each showing both jaws.
            if (CustomLowerLeftVP == null)
            {

                CustomLowerLeftVP = new CustomViewPort();
                CustomLowerCenterVP = new CustomViewPort();
                CustomLowerRightVP = new CustomViewPort();

                CustomLowerCenterVP.Window = this;
                CustomLowerLeftVP.Window = this;
                CustomLowerRightVP.Window = this;

                CustomLowerCenterVP.ViewPort1.Children.Add(new ModelVisual3D { Content = UpperModel });
                CustomLowerCenterVP.ViewPort1.Children.Add(new ModelVisual3D { Content = LowerModel });

                CustomLowerLeftVP.ViewPort1.Children.Add(new ModelVisual3D { Content = UpperModel });
                CustomLowerLeftVP.ViewPort1.Children.Add(new ModelVisual3D { Content = LowerModel });

                CustomLowerRightVP.ViewPort1.Children.Add(new ModelVisual3D { Content = UpperModel });
                CustomLowerRightVP.ViewPort1.Children.Add(new ModelVisual3D { Content = LowerModel });

                LowerLeftSp.Children.Add(CustomLowerLeftVP);
                LowerCernterSp.Children.Add(CustomLowerCenterVP);
                LowerRightSp.Children.Add(CustomLowerRightVP);

                CustomLowerLeftVP.ViewPort1.RotateGesture = new MouseGesture();
                CustomLowerCenterVP.ViewPort1.RotateGesture = new MouseGesture();
                CustomLowerRightVP.ViewPort1.RotateGesture = new MouseGesture();

                // The clones at the center and right panels are taken from this same instance
                // after it has been passed to AnimateTo, and each clone is then re-aimed by its
                // own call.
                CustomLowerLeftVP.ViewPort1.Camera = camera;
                CustomLowerLeftVP.ViewPort1.Background = ViewPort1.Background;

                // The left panel looks along +X from x = -190 and the right panel looks along -X
                // from x = 190, both with Y up. The center panel looks along -Z from (0, 0, -30).
                CameraHelper.AnimateTo(CustomLowerLeftVP.ViewPort1.Camera,
                    new Point3D(-190, 0, -220),
                    new Vector3D(190, 0, 0),
                    new Vector3D(0, 1, 0), 0, 79,
                    CustomLowerLeftVP.ViewPort1.Viewport);

                CustomLowerCenterVP.ViewPort1.Camera = (ProjectionCamera)camera.Clone();
                CustomLowerCenterVP.ViewPort1.Background = ViewPort1.Background;

                CameraHelper.AnimateTo(CustomLowerCenterVP.ViewPort1.Camera,
                    new Point3D(0, 0, -30),
                    new Vector3D(0, 0, -190),
                    new Vector3D(0, 1, 0), 0, 79,
                    CustomLowerCenterVP.ViewPort1.Viewport);

                CustomLowerRightVP.ViewPort1.Camera = (ProjectionCamera)camera.Clone();
                CustomLowerRightVP.ViewPort1.Background = ViewPort1.Background;

                CameraHelper.AnimateTo(CustomLowerRightVP.ViewPort1.Camera,
                    new Point3D(190, 0, -220),
                    new Vector3D(-190, 0, 0),
                    new Vector3D(0, 1, 0), 0, 79,
                    CustomLowerRightVP.ViewPort1.Viewport);

            }


            // Awaiting this task gives control back to the dispatcher loop for at least the 10 ms
            // sleep, and the empty Invoke waits its turn on the UI thread, before the buttons are
            // shown and the views are zoomed.
            await System.Threading.Tasks.TaskEx.Run(
                () =>
                {
                    Dispatcher.Invoke((Action)(() => { }));
                    Thread.Sleep(10);
                });

            SaveButton.Visibility = Visibility.Visible;
            PrintButton.Visibility = Visibility.Visible;
            Sep1.Visibility = Visibility.Visible;

            // This container exists only to measure the combined bounds of both jaws. Every panel,
            // including the single-jaw upper and lower ones, is framed to that same box.
            var jaws = new ModelVisual3D();

            jaws.Children.Add(new ModelVisual3D { Content = UpperModel });
            jaws.Children.Add(new ModelVisual3D { Content = LowerModel });


            GalronexHelpers.ZoomExtents(CustomUpperVP.ViewPort1.Camera, CustomUpperVP.ViewPort1.Viewport,
                Visual3DHelper.FindBounds(jaws, Transform3D.Identity));
            GalronexHelpers.ZoomExtents(CustomLowerVP.ViewPort1.Camera, CustomLowerVP.ViewPort1.Viewport,
                Visual3DHelper.FindBounds(jaws, Transform3D.Identity));

            GalronexHelpers.ZoomExtents(CustomLowerLeftVP.ViewPort1.Camera, CustomLowerLeftVP.ViewPort1.Viewport,
                Visual3DHelper.FindBounds(jaws, Transform3D.Identity));

            GalronexHelpers.ZoomExtents(CustomLowerRightVP.ViewPort1.Camera, CustomLowerRightVP.ViewPort1.Viewport,
                Visual3DHelper.FindBounds(jaws, Transform3D.Identity));

            GalronexHelpers.ZoomExtents(CustomLowerCenterVP.ViewPort1.Camera, CustomLowerCenterVP.ViewPort1.Viewport,
                Visual3DHelper.FindBounds(jaws, Transform3D.Identity));
        }


        private async void Show3ButtonClick(object sender, RoutedEventArgs e)
        {
            Show3Views();

            // Dropping the second row hides the bottom row of three panels that Show5ButtonClick
            // places there, if that row is present.
            if (Galronex5ViewsGrid.RowDefinitions.Count > 1)
            {
                Galronex5ViewsGrid.RowDefinitions.RemoveAt(1);
            }
            // The report button stays disabled from here until the cameras below have been
            // assigned and aimed.
            ReportButton.IsEnabled = false;
            // The panels are created here without cameras, because this handler assigns fresh
            // cameras to them on every call below, whichever handler built them.
            if (CustomLowerVP == null)
            {
                CustomUpperVP = new CustomViewPort();
                CustomLowerVP = new CustomViewPort();


                CustomUpperVP.ViewPort1.Children.Add(new ModelVisual3D { Content = UpperModel });
                CustomLowerVP.ViewPort1.Children.Add(new ModelVisual3D { Content = LowerModel });
                CustomUpperVP.ViewPort1.Background = ViewPort1.Background;
                CustomLowerVP.ViewPort1.Background = ViewPort1.Background;

                CustomUpperVP.Window = this;
                CustomUpperVP.Name = "UpperJawViewPort";


                CustomLowerVP.Window = this;
                CustomLowerVP.Name = "LowerJawViewPort";
                UpperSp.Children.Add(CustomUpperVP);
                LowerSp.Children.Add(CustomLowerVP);

                CustomLowerVP.Tmeasures = tWindow;
                CustomUpperVP.Tmeasures = tWindow;

            }

            // The rotate gestures are replaced on every call, so panels first created by
            // Show5ButtonClick get the same setting.
            CustomUpperVP.ViewPort1.RotateGesture = new MouseGesture();
            CustomLowerVP.ViewPort1.RotateGesture = new MouseGesture();


            await System.Threading.Tasks.TaskEx.Run(
                () =>
                {
                    Dispatcher.Invoke((Action)(() => { }));
                    Thread.Sleep(10);
                });

            // Same template as the five-view layout but with a width of 70. The upper panel takes
            // this instance and the lower panel takes a clone, then each is aimed from the
            // opposite side along Y.
            var camera = new OrthographicCamera
            {
                LookDirection = new Vector3D(0, 0, -190),
                Position = new Point3D(0, 0, 60),
                UpDirection = new Vector3D(0, 1, 0),
                Width = 70
            };



            CustomUpperVP.ViewPort1.Camera = camera;

            CameraHelper.AnimateTo(CustomUpperVP.ViewPort1.Camera,
                new Point3D(0, -190, -220),
                new Vector3D(0, 190, 0),
                new Vector3D(0, 0, 1), 0, 70,
                CustomUpperVP.ViewPort1.Viewport);

            CustomLowerVP.ViewPort1.Camera = (ProjectionCamera)camera.Clone();

            CameraHelper.AnimateTo(CustomLowerVP.ViewPort1.Camera,
                new Point3D(0, -190, -220),
                new Vector3D(0, -190, 0),
                new Vector3D(0, 0, -1), 0, 70,
                CustomLowerVP.ViewPort1.Viewport);

            ReportButton.IsEnabled = true;

            // tWindow gets this window as its owner and a back reference before it is shown.
            tWindow.mainWindow = this;
            tWindow.Owner = this;
            tWindow.Show();
            ShowMeasures = true;
            string path = Path.GetTempPath() + "\\AViewer\\" + caseid + "\\";
            // Stored data is loaded only when the StartPointsData.txt file exists and both
            // _startPoints and Teeth are empty, so a repeated click with data already in memory
            // does not reload it.
            if (System.IO.File.Exists(path + "StartPointsData.txt"))
            {
                if (_startPoints.Count == 0)
                {
                    if (Teeth.Count == 0)
                    {
                        LoadData();
                    }
                }
            }
        }

        #endregion
    }
}
