/*
 * Event handlers on the main window for switching the scene between aligner and sectioned modes,
 * placing the camera from typed values, video export and sending, trim lines, tooth tags, and
 * orienting CBCT bone visuals. Most handlers iterate MainViewModel.AllVisuals (teeth, brackets,
 * bases) or AllVisuals2 (CBCT bones), filtered by visual type, and then refresh through
 * ShowHideAlignerControls or MainViewModel.Update. CBCT orientation uses a fixed order of calls:
 * points are picked on bones and teeth, OrientCBCTBn applies the computed transform to every bone,
 * and the clear and reset handlers undo the picks or the transform.
 */
namespace DalreMex
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;
    using Aligners;
    using Extensions;
    using FontAwesome.WPF;
    using HelixToolkit.Wpf;
    using Microsoft.WindowsAzure.Storage;
    using Microsoft.WindowsAzure.Storage.Blob;
    using Modeling;
    using Models;
    using Color = System.Windows.Media.Color;
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Turns the scene into an aligner case: brackets and their files are removed, each tooth
        /// gets section 0 and section 100 as set-up endpoints, and the in-between aligners are then
        /// split per tooth.
        /// </summary>
        private void ConvertToAlignerBn_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parent models are collected first and removed from the file list only after the
                // bracket loop, so the list from ToList is not changed while it is walked.
                var entireFilesToRemove = new List<TheModel>();
                foreach (var bracket in MainViewModel.AllVisuals.OfType<BracketGalronexVisual3D>().ToList())
                {
                    entireFilesToRemove.Add(bracket.ParentTheModel);
                    bracket.Dispose();
                }

                    

                foreach (var entireFile in entireFilesToRemove)
                {
                    MainViewModel.FileList.Models.Remove(entireFile);
                }

                foreach (var tooth in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>())
                {
                    // Section 0 is marked as set up with no transform assigned, while section 100
                    // takes the tooth's final transform, so the two ends of the range bracket the
                    // tooth's movement.
                    tooth.AddSection(0);
                    tooth.Aligners[0].IsSetup = true;
                    tooth.AddSection(100);
                    tooth.Aligners[100].IsSetup = true;
                    tooth.Aligners[100].Transformation = tooth.FinalTransform3D;
                }

                

                // Splitting runs in a second pass, so it starts only after every tooth already has
                // both endpoint sections.
                foreach (var tooth in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>())
                {
                    MainViewModel.SplitAligners(tooth);
                }



                // The Aligner flag is set before ShowHideAlignerControls, which is called next to
                // refresh the controls.
                Aligner = true;
                ShowHideAlignerControls();
                MainViewModel.Update();
            }
            catch (Exception exception)
            {
                
            }
        }
         
        private async void VideGeneratorbn_Click(object sender, RoutedEventArgs e)
        {
            // The exporter is created on the first click only and is reused by later clicks.
            VideoExporter = VideoExporter ?? new VideoExporter(this, false);
            GenerateVideo();

        }

        /// <summary>
        /// Swaps the video-export menu image between its recording and idle icons; any failure,
        /// such as a missing image file, is logged rather than thrown.
        /// </summary>
        internal void SetRecordingIcon(bool isRecording)
        {
            try
            {
                string recordingImageString = isRecording ? "Images/Icons/videorecording.png" : "Images/Icons/videorec.png";

                // The base folder is two levels above the current working directory, not the
                // executable's folder, so starting from X\bin\Debug it resolves to
                // X\Images/Icons/videorec.png.
                string assemblyFolder = Directory.GetParent(Environment.CurrentDirectory).FullName;
                assemblyFolder = Directory.GetParent(assemblyFolder).FullName;
                string directoyString = Path.Combine(assemblyFolder, recordingImageString);
                TopMenuVideoExportImage.Source = new BitmapImage(new Uri(directoyString));
            }
            catch (Exception e)
            {
                _logger.LogException("MainWindow => SetRecordingVideo", e);
            }
        }

        private void btnRefreshPosition_Click(object sender, RoutedEventArgs e)
        {
            // Each text box must hold exactly three comma-separated numbers; if any box has a
            // different count, the handler returns without touching the camera.
            string[] positions = tbPosition.Text.Split(',');
            string[] lookDirections = tbLookDirection.Text.Split(',');
            string[] lookUps = tbLookup.Text.Split(',');

            if (positions.Length != 3)
                return;
            if (lookDirections.Length != 3)
                return;
            if (lookUps.Length != 3)
                return;
            try
            {
                // A non-numeric part makes Double.Parse throw, and that lands in the catch below,
                // so the camera keeps any fields already set.
                Point3D position3D = new Point3D(Double.Parse(positions[0]), Double.Parse(positions[1]),
                    Double.Parse(positions[2]));
                Vector3D lookDirection3D = new Vector3D(Double.Parse(lookDirections[0]), Double.Parse(lookDirections[1]),
                    Double.Parse(lookDirections[2]));
                Vector3D lookUp3D = new Vector3D(Double.Parse(lookUps[0]), Double.Parse(lookUps[1]),
                    Double.Parse(lookUps[2]));

                ProjectionCamera camera = (ProjectionCamera) ViewPort1.Viewport.Camera;
                camera.Position = position3D;
                camera.LookDirection = lookDirection3D;
                camera.UpDirection = lookUp3D;

               
                // After the typed values are applied, the position is replaced so the camera looks
                // at the centre of everything in the viewport.
                Rect3D targetBounds = Visual3DHelper.FindBounds(ViewPort1.Viewport.Children);

                Vector3D targetSize = new Vector3D(
                    targetBounds.SizeX, targetBounds.SizeY, targetBounds.SizeZ);
                Point3D targetCenter = targetBounds.Location + targetSize * 0.5;

                // The look direction's length becomes the viewing distance: with a centre of
                // (10,0,0) and a look direction of (0,0,-50), the camera ends up at (10,0,50), and
                // the typed position is discarded.
                Point3D cameraPosition = targetCenter - camera.LookDirection;

                camera.Position = cameraPosition;
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
            }
        }

        private void SendVideoBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens a modal email window for the current case and blocks until it is closed.
            var window = new EmailWindow {CaseNumber = caseid};
            window.ShowDialog();
                

        }

        private void OpenCollapsePicturesBn_Click(object sender, RoutedEventArgs e)
        {
            // The arrow icon itself holds the toggle state: AngleUp means the patient images are
            // currently shown.
            if (OpenCollapseIcon.Icon == FontAwesomeIcon.AngleUp)
            {
                OpenCollapseIcon.Icon = FontAwesomeIcon.AngleDown;
                PatientImagesStackPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                OpenCollapseIcon.Icon = FontAwesomeIcon.AngleUp;
                PatientImagesStackPanel.Visibility = Visibility.Visible;

            }

        }

        private void TagToothBn_Click(object sender, RoutedEventArgs e)
        {
            // Only the first selected tooth is tagged; if no tooth is selected, nothing happens.
            var selectedTooth = MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>()
                .Where(p => p.IsSelected == true)
                .FirstOrDefault();

            if (selectedTooth == null)
                return;

            selectedTooth.AddTag();
        }

       

        private async Task ShowGums()
        {
        }

        private async void ShowBaseTest_Click(object sender, RoutedEventArgs e)
        {
            await control.ShowBase();
        }

        private async void ConvertToIDbBn_OnClick(object sender, RoutedEventArgs e)
        {
            // Leaves aligner mode: the flag is cleared before the controls are refreshed, and
            // sections are split with an argument of 10.
            Aligner = false;
            MainViewModel.SplitSections(10);
            ShowHideAlignerControls();
            MainViewModel.Update();
        }

        private void RefreshTrimLine_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var visual in MainViewModel.AllVisuals.OfType<BaseGalronexVisual3D>())
            {
                visual.RefreshTrimLine();
            }

        }

        /// <summary>
        /// Empties every base's trim-line points and redraws, so the drawn line matches the empty
        /// list.
        /// </summary>
        private void ClearTrimLine_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var visual in MainViewModel.AllVisuals.OfType<BaseGalronexVisual3D>())
            {
                visual.TrimLinePoints.Clear();
                visual.RefreshTrimLine();
            }

        }

        private void RemoveTagBooleanBn_OnClick(object sender, RoutedEventArgs e)
        {
            int demominator = 0;
            int numerator = 10;
            var result = numerator/demominator;
        }

        public void TestClick()
        {
            
        }

        private void OrientationModeBn_OnClick(object sender, RoutedEventArgs e)
        {
            // Toggles the mode flag only; point picking in this mode is handled elsewhere.
            CBCTOrientationMode = !CBCTOrientationMode;
        }

        private void OrientCBCTBn_OnClick(object sender, RoutedEventArgs e)
        {
            // Bone points are added before tooth points, so with three points on the bone and
            // three on the teeth, indices 0–2 come from the bone and 3–5 from the teeth.
            List<Point3D> orientationPoints = new List<Point3D>();

            foreach (var visual in MainViewModel.AllVisuals2.OfType<CbctBoneVsiVisual>())
            {
                foreach (var point in visual.OrientationPoints)
                {
                    orientationPoints.Add(point);
                }
            }

            foreach (var visual in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>())
            {
                foreach (var point in visual.OrientationPoints)
                {
                    orientationPoints.Add(point);
                }
            }

            // Fewer than six points leaves the bones untouched; any points beyond the sixth are
            // ignored.
            if (orientationPoints.Count < 6)
                return;

            var scanTransform = Extensions.Extensions.GetTransform3D4(orientationPoints[0], orientationPoints[1], orientationPoints[2], orientationPoints[3], orientationPoints[4], orientationPoints[5]);
            foreach (var bone in MainViewModel.AllVisuals2.OfType<CbctBoneVsiVisual>())
            {
                // The same final transformation is set on every CBCT bone, replacing any earlier
                // transform rather than adding to it.
                bone.Transform = scanTransform.FinalTransformation;
            }
        }

        /// <summary>
        /// Clearing is followed by a repaint so the markers shown on each bone disappear along with
        /// the stored points.
        /// </summary>
        private void ClearCBCTOrientationPointsBn_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var bone in MainViewModel.AllVisuals2.OfType<CbctBoneVsiVisual>())
            {
                bone.OrientationPoints.Clear();
                bone.PaintOrientationPoints();
            }
            
        }

        private void ClearToothOrientationPointsBn_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var visual in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>())
            {
                visual.OrientationPoints.Clear();
                visual.PaintOrientationPoints();
            }
        }

        /// <summary>
        /// Puts every bone back to the identity transform, undoing what OrientCBCTBn applied, while
        /// the picked points are kept.
        /// </summary>
        private void BoneOriginalTransformationBn_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var bone in MainViewModel.AllVisuals2.OfType<CbctBoneVsiVisual>())
            {
                bone.Transform = Transform3D.Identity;
            }
        }
    }
}
