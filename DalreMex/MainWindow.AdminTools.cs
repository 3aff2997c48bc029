/*
 * Admin and lab tool handlers for the main window: base cutting and tagging, attachment stage,
 * scale and penetration edits, tooth axis and pontic toggles, jig expansion, and STL import and
 * export. A patient photo can be placed as a textured box over the model and moved with a
 * manipulator. The photo's transform is saved on removal, so rescaling keeps where the user put
 * it. Case documentation is uploaded to or opened from cloud blob storage. A case can be packed
 * into a self-extracting WinRAR executable. Most handlers act on the current selection in
 * ViewPort1 or on visuals in MainViewModel, then call MainViewModel.Update or the visual's own
 * refresh methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading;
using System.Windows.Controls;
using DalreMex.Aligners;
using DalreMex.Extensions;
using DalreMex.Modeling;
using HelixToolkit.Wpf;
using Microsoft.Win32;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json.Linq;
using Mouse = System.Windows.Input.Mouse;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Rect3D = System.Windows.Media.Media3D.Rect3D;
using Size = System.Windows.Size;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace DalreMex
{
    public partial class MainWindow
    {

        /// <summary>
        /// The button caption doubles as the toggle state. Cutting runs only when switching on;
        /// switching off just restores the caption and leaves bases as they are.
        /// </summary>
        private void CutBasesBn_Click(object sender, RoutedEventArgs e)
        {
            if (CutBasesBn.Content.ToString() == "Cut Base")
            {
                foreach (var tooth in MainViewModel.AllVisuals.OfType<BaseGalronexVisual3D>())
                {
                    tooth.CutBase();
                }
                CutBasesBn.Content = "Disable Base Cutting";
            }
            else
            {
                CutBasesBn.Content = "Cut Base";
            }
        }

        /// <summary>
        /// Also toggles on its caption. Only the enabling branch recomputes tags through
        /// MainViewModel.UpdateTags.
        /// </summary>
        public void TagBasesBn_Click(object sender, RoutedEventArgs e)
        {
            if (TagBasesBn.Content.ToString() == "Disable Tag Bases")
            {
                TagBasesBn.Content = "Tag Bases";
            }
            else
            {
                TagBasesBn.Content = "Disable Tag Bases";
                MainViewModel.UpdateTags();
            }
        }

        /// <summary>
        /// Re-cuts every base at the CutPoint it already stores, rather than picking a new cut.
        /// </summary>
        private void RefreshCutBaseBn_Click(object sender, RoutedEventArgs e)
        {
            foreach (var tooth in MainViewModel.AllVisuals.OfType<BaseGalronexVisual3D>())
            {
                tooth.CutBase(tooth.CutPoint);
            }
        }

        /// <summary>
        /// The dialog is prefilled with the last stage used. A null or false DialogResult means the
        /// dialog was cancelled, and nothing changes.
        /// </summary>
        private void SetAttachemntOnBn_Click(object sender, RoutedEventArgs e)
        {
            var stageinput = new SetAttachmentOnStage { StageNumberTb = { Text = DefaultStartStage.ToString() } };
            stageinput.ShowDialog();

            if (stageinput.DialogResult != null && (bool) stageinput.DialogResult)
            {
                try
                {
                    // If the text is not an integer, int.Parse throws before this assignment, the
                    // empty catch swallows it, and DefaultStartStage and all attachments keep
                    // their old stage.
                    DefaultStartStage = int.Parse(stageinput.StageNumberTb.Text);

                    foreach (var attachment in MainViewModel.VsiList.OfType<AttachmentVsiVisual>())
                    {
                        attachment.StartStage = DefaultStartStage;
                    }
                    MainViewModel.Update();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Remembered between dialog openings and used as their prefill.
        /// </summary>
        public int DefaultStartStage { get; set; }

        /// <summary>
        /// Slices the mesh with the plane and adds one green tube (diameter 0.03) per closed or
        /// open contour straight into ViewPort1.
        /// </summary>
        private void AddContours(GeometryModel3D model, Transform3D transform, Plane3D contourPlane)
        {

            var position = contourPlane.Position;
            var normal = contourPlane.Normal;

            var points = MeshGeometryHelper.GetContourSegments(model.Geometry as MeshGeometry3D, position, normal).ToList();

            // Segment ends closer than 0.000001 are treated as the same point when chaining
            // segments into contours.
            foreach (var contours in MeshGeometryHelper.CombineSegments(points, 0.000001).ToList())
            {
                if (contours.Count == 0)
                {
                    continue;
                }

                var visuals3 = ViewPort1.Children;
                var tubeVisual3D = new TubeVisual3D { Diameter = 0.03, Path = new Point3DCollection(contours), Fill = Brushes.Green };
                visuals3.Add(tubeVisual3D);

            }
        }

        public string SmilePhotoPath { get; set; }
        /// <summary>
        /// Builds a photo box whose height is the given value and whose width keeps the image's
        /// aspect ratio. It adds the box and a translate/rotate manipulator to the viewport. The
        /// caller must remove any earlier photo first; both load and scale handlers call
        /// RemovePatientPhoto beforehand.
        /// </summary>
        public void LoadPatientPhoto(double height)
        {
            // A file is asked for only on the first load; after that the stored path is reused, so
            // rescaling does not prompt again.
            if (SmilePhotoPath == null)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();

                if (openFileDialog.ShowDialog() == true)
                {

                    SmilePhotoPath = openFileDialog.FileName;
                }
                else
                    return;
            }

            ImageBrush brush = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri(SmilePhotoPath, UriKind.Absolute))
            };


            var material = new DiffuseMaterial(brush);

            brush.ViewportUnits = BrushMappingMode.Absolute;

            var builder = new MeshBuilder();

            double width;
            // width and relation together give height × imageWidth / imageHeight. For example,
            // height 50 on a 1500×1000 image gives width = 50×100/1000 = 5, then relation =
            // 5×1500/100 = 75, so the box is 75 by 50.
            width = height*100/brush.ImageSource.Height;

            var relation = width*brush.ImageSource.Width/100;

            // The box is centred on the X/Y origin at the top Z of the model bounds, so the photo
            // sits above the model. It is 0.1 thick.
            var bounds= Visual3DHelper.FindBounds(MainViewModel.Model, Transform3D.Identity);
            builder.AddBox(
                new Point3D(0, 0, bounds.Z+bounds.SizeZ),
                 relation,height, 
                0.1);
            var smilePhotoPlane = new SmilePhotoPlaneVisual
            {
                Content = builder.ToModelVisual3D(material).Content
            };

            // Reapplies the transform saved by RemovePatientPhoto, so a rescaled photo stays where
            // the user moved it.
            if (PatientPhotoTransform != null)
            {
                smilePhotoPlane.Transform = PatientPhotoTransform;
            }

            // The name is how RemovePatientPhoto and the hide handler find this visual again.
            AttachedProperties.SetName(smilePhotoPlane, "PatientPhoto");

            ViewPort1.Children.Add(smilePhotoPlane);
          
            // Replaces the camera with a perspective camera at the same position and orientation
            // and a 60 degree field of view.
            ViewPort1.Camera  =new PerspectiveCamera(ViewPort1.Camera.Position, ViewPort1.Camera.LookDirection, ViewPort1.Camera.UpDirection, 60);

            // The manipulator edits the photo's transform directly. Z translation is turned off,
            // so the photo only slides in its own plane.
            var manipulator = new CombinedManipulator
            {
                TargetTransform = smilePhotoPlane.Transform,
                Diameter = 12,
                InnerDiameter = 10,
                CanTranslateZ = false,
            };

            manipulator.translateXManipulator.Length = 30;
            manipulator.translateYManipulator.Length = 30;
            manipulator.translateZManipulator.Length = 30;

            manipulator.translateXManipulator.Diameter = 2.5;
            manipulator.translateYManipulator.Diameter = 2.5;
            manipulator.translateZManipulator.Diameter = .5;

            manipulator.rotateYManipulator.InnerDiameter = 4;

            // Both the manipulator position and its rotation pivot are set to the centre of the
            // photo's bounds.
            manipulator.Position = Visual3DHelper.FindBounds(smilePhotoPlane, Transform3D.Identity).GetCenter();
            manipulator.Bind(smilePhotoPlane);
            manipulator.Pivot = Visual3DHelper.FindBounds(smilePhotoPlane, Transform3D.Identity).GetCenter();

            AttachedProperties.SetName(manipulator, "PatientPhotoManipulator");

            ViewPort1.Children.Add(manipulator);

        }
        private void LoadPatientPhotoBn_Click(object sender, RoutedEventArgs e)
        {
            RemovePatientPhoto();
            LoadPatientPhoto(patientPhotoHeight);

        }
        /// <summary>
        /// Before removing the photo, its transform is stored in PatientPhotoTransform so the next
        /// load can restore its position. If no photo exists, the stored transform is left
        /// unchanged.
        /// </summary>
        private void RemovePatientPhoto()
        {
            var smilePhotoPlane = ViewPort1.Children.FirstOrDefault(p => AttachedProperties.GetName(p) == "PatientPhoto");

            if (smilePhotoPlane != null)
            {
                ViewPort1.Children.Remove(smilePhotoPlane);
                PatientPhotoTransform = smilePhotoPlane.Transform;
            }

            var manipulator = ViewPort1.Children.FirstOrDefault(p => AttachedProperties.GetName(p) == "PatientPhotoManipulator");

            if (manipulator != null )
            {
                ViewPort1.Children.Remove(manipulator);
            }
        }

        public Transform3D PatientPhotoTransform { get; set; }
   
        public bool LabVersion { get; set; }
        public bool Australia { get; set; }
        public string SpecialtyRole { get; }

        /// <summary>
        /// Each click adds 5 to the photo height and rebuilds the photo at the saved transform.
        /// </summary>
        private void ScalePhotoUpBn_Click(object sender, RoutedEventArgs e)
        {

            RemovePatientPhoto();
            patientPhotoHeight +=5;
            LoadPatientPhoto(patientPhotoHeight);

        }

        /// <summary>
        /// Each click takes 5 from the photo height. Nothing here stops the height from reaching
        /// zero or below.
        /// </summary>
        private void ScalePhotoDownBn_Click(object sender, RoutedEventArgs e)
        {

            RemovePatientPhoto();
            patientPhotoHeight -= 5;
            LoadPatientPhoto(patientPhotoHeight);

        }

        /// <summary>
        /// Removes only the manipulator. The photo stays in place with its current transform.
        /// </summary>
        private void HidePhotoManipulatorBn_Click(object sender, RoutedEventArgs e)
        {
            var manipulator = ViewPort1.Children.FirstOrDefault(p => AttachedProperties.GetName(p) == "PatientPhotoManipulator");

            if (manipulator != null)
            {
                ViewPort1.Children.Remove(manipulator);
            }
        }

        private void ResetToothAxisBn_Click(object sender, RoutedEventArgs e)
        {
            if (ViewPort1.SelectedTooth == null)
                return;
            // Resets the selected tooth's axis transform to identity, then refreshes the model so
            // the change shows.
            ViewPort1.SelectedTooth.AxisToothVisual.OriginalTransform3D = Transform3D.Identity;
            MainViewModel.Update();
        }

        private void PonticBn_Click(object sender, RoutedEventArgs e)
        {
            if (ViewPort1.SelectedTooth != null)
            {
                // Toggles: passes the opposite of the tooth's current pontic state.
                ViewPort1.SelectedTooth.Pontic(!ViewPort1.SelectedTooth.IsPontic);
            }
        }

        private void CaseInformationbn_Click(object sender, RoutedEventArgs e)
        {
            // Holding Left Shift switches the button from viewing case documentation to uploading
            // a chosen file into the case's "documentation" folder.
            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                var dialog = new System.Windows.Forms.OpenFileDialog { Filter= "All files (*.*)|*.*", RestoreDirectory = true };

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    MainViewModel.cloudHelper.UploadFileToCloud(dialog.FileName, "documentation");
                    MessageBox.Show("File Uploaded");

                }
            }
            else
            {

                // The blob container is named after the case id, and documentation lives under its
                // "documentation" directory.
                var blobContainer =
                    MainViewModel.cloudHelper.Client.GetContainerReference(caseid.ToString());

                var blobs = blobContainer.GetDirectoryReference("documentation").ListBlobs();

                foreach (CloudBlockBlob blob in blobs)
                {
                    // Each blob is downloaded to a new temp file and then opened as a zip archive.
                    var tempfilename = Path.GetTempFileName();

                    using (var fileStream = File.Create(tempfilename))
                    {
                        blob.DownloadToStream(fileStream);
                    }

                    using (var zipFile = Ionic.Zip.ZipFile.Read(tempfilename))
                    {

                        // The loop ends after the first entry because of the break below, so only
                        // the first file in each archive is extracted and opened.
                        foreach (var zip in zipFile)
                        {

                            if (!File.Exists(Path.Combine(Path.GetDirectoryName(tempfilename), zip.FileName)))
                            {
                                // A fresh GUID folder keeps extracted files from different blobs
                                // apart.
                                var tempFoldername = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                                Directory.CreateDirectory(tempFoldername);
                                zip.Extract(tempFoldername, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                File.Move(Path.Combine(tempFoldername, zip.FileName), Path.Combine(tempFoldername, zip.FileName));

                                // Opens the extracted file with whatever program the shell
                                // associates with its type.
                                Process.Start(Path.Combine(tempFoldername, zip.FileName));
                            }

                            break;
                        }
                    }
                }
            }


        }

        private void DownloadBracketPointsBn_OnClick(object sender, RoutedEventArgs e)
        {
            ViewPort1.SelectedBracket?.DownloadBracketPoints();
        }

        private void SetToothReferenceBn_OnClick(object sender, RoutedEventArgs e)
        {
            (ViewPort1.SelectedVisual2 as ToothGalronexVisual3D)?.ReferenceTooth_Click(sender, e);
        }


        private void DeleteRevisionBn_OnClick(object sender, RoutedEventArgs e)
        {
            // Removes the current setup from the CloudRevisions collection.
            this.MainViewModel.CloudRevisions.Remove(this.MainViewModel.CurrentSetup);
            
        }
        private async void SaveNotes_Click(object sender, RoutedEventArgs e)
        {
            DoctorNotesWn.SaveBN_Click(sender, e);
        }

        private void ExpandJigsBn_OnClick(object sender, RoutedEventArgs e)
        {
            // Scale is nullable, and an unset jig counts as 1. Each click adds 0.05 linearly, so
            // one click gives 1.05 and two give 1.10.
            foreach (var jig in this.MainViewModel.AllVisuals.OfType<JigGalronexVisual3D>())
            {
                if (jig.Scale == null)
                    jig.Scale = 1;
                jig.Scale += 0.05;
            }
            MainViewModel.Update();
        }

        /// <summary>
        /// Reads a base64 file of 32-bit floats and builds a white mesh from them. Floats are taken
        /// three at a time as x, y, z. The fourth float completes the point and becomes the next
        /// point's x.
        /// </summary>
        private void TestBn_OnClick(object sender, RoutedEventArgs e)
        {
            var positions = new Point3DCollection();
            var indices = new Int32Collection();

            var builder = new MeshBuilder();

            
            var sr = new StreamReader("C:\\Users\\sampleuser\\Documents\\base64.txt");
            var base64Text = sr.ReadToEnd();

            var data = Convert.FromBase64String(base64Text);

            byte[] singleBytes = new byte[4];
            int indexb = -1;
            float? x=null;
            float? y = null;
            float? z = null;

            bool add = false;

            // The loop stops 4 bytes before the end, so the last float is never read. Each point
            // is added only when the following float arrives.
            for (int i = 0; i < data.Length-4; i += 4)
            {
                Array.Copy(data, i, singleBytes, 0, 4);
                var float1 = BitConverter.ToSingle(singleBytes, 0);

                if (x == null)
                {
                    x = (float) float1;
                }
                else if (y == null)
                {
                    y = (float)float1;


                }
                else if (z == null)
                {
                    z = (float)float1;
                }
                else
                {
                    positions.Add(new Point3D(((float)x), ((float)y), ((float)z)));
                    indexb++;

                    // The add flag alternates from the fourth point on. Tracing indexb 0 to 6
                    // gives indices 0,1,2, then 0,3, then 4, then 2,5, then 6, giving triangles
                    // (0,1,2), (0,3,4) and (2,5,6).
                    if (add)
                    {
                        add = false;
                    }
                    else
                    {

                        if (indexb > 2)
                        {
                            indices.Add(indexb - 3);
                            add = true;
                        }
                    }
                  
                    indices.Add(indexb);

                    x = (float)float1;
                    y = null;
                    z = null;
                }

            }

            var toothCore = new ModelVisual3D();
            var children3 = toothCore.Children;
            var group = new ModelVisual3D();

            var deviationModel = new GeometryModel3D
            {
                Geometry =
                    new MeshGeometry3D() { Normals = null, Positions = positions, TriangleIndices = indices},
                Material = Materials.White,
                BackMaterial = Materials.ToothNormal,
            };

            group.Content = deviationModel;
            children3.Add(group);

            // The mesh is added to the inner Viewport, not to ViewPort1.Children like the other
            // visuals here.
            this.ViewPort1.Viewport.Children.Add(toothCore);

        }

        /// <summary>
        /// This handler and the next two act on ViewPort1.SelectedVisual3 when it is an attachment
        /// and do nothing otherwise.
        /// </summary>
        private void AttachmentEditorBn_OnClick(object sender, RoutedEventArgs e)
        {
            var attacmendt = ViewPort1.SelectedVisual3 as AttachmentVsiVisual;

            if (attacmendt != null)
            {
                attacmendt.EditAttachmentPoints();
            }
        }

        private void DownloadMarkerPointsBn_OnClick(object sender, RoutedEventArgs e)
        {
            var attacmendt = ViewPort1.SelectedVisual3 as AttachmentVsiVisual;

            if (attacmendt != null)
            {
                attacmendt.DownloadMarkerPoints();
            }
        }

        private void SurfaceAttachmentBtn_OnClick(object sender, RoutedEventArgs e)
        {
            var attacmendt = ViewPort1.SelectedVisual3 as AttachmentVsiVisual;

            if (attacmendt != null)
            {
                attacmendt.RotateBracketRotation();
            }
        }

        /// <summary>
        /// Lowers penetration by 0.1, then raises the revision event, rebuilds the transform and
        /// refits to the surface. PenetrateMoreBn_OnClick uses the same order.
        /// </summary>
        private void PenetrateLessBn_OnClick(object sender, RoutedEventArgs e)
        {
            var attacmendt = ViewPort1.SelectedVisual3 as AttachmentVsiVisual;
            if (attacmendt != null)
            {
                attacmendt.Penetration -= 0.1;
                attacmendt.OnRevisionTransformed(new EventArgs());
                attacmendt.UpdateTransform();
                attacmendt.ApplySurface();
            };
        }

        /// <summary>
        /// The button's Tag names the axis. The target is the first selected attachment in
        /// AllVisuals2. A click scales by 1.01, or by 0.99 with Left Shift held.
        /// </summary>
        private void ScaleXBn_Click(object sender, RoutedEventArgs e)
        {
            var dimension = (sender as Control).Tag.ToString();
            var attachment = MainViewModel.AllVisuals2.OfType<AttachmentVsiVisual>().FirstOrDefault(p => p.IsSelected);
            var increment = 1.01;
            if (Keyboard.IsKeyDown(Key.LeftShift))
                increment = 0.99;
            
            if (attachment  != null)
            {

                ScaleAttachment(attachment, increment, dimension);
            };
        }

        /// <summary>
        /// Scales one axis about the centre of the attachment's content bounds. The scale is
        /// combined with the current PreTreatmentTransform3D, so repeated calls compound: ten 1.01
        /// clicks give about 1.105.
        /// </summary>
        public void ScaleAttachment(AttachmentVsiVisual attachment, double increment, string dimension)
        {

            var transform =
          HelixToolkit.Wpf.Transform3DHelper.CombineTransform(
              new ScaleTransform3D(new Vector3D(increment, 1, 1), attachment.Content.Bounds.GetCenter()),
              attachment.PreTreatmentTransform3D);
            // Checks run X, then Y, then Z, and each match overwrites the previous one. A
            // dimension containing both Y and Z therefore scales only Z.
            if (dimension.Contains("Y"))
            {
                transform =
                    HelixToolkit.Wpf.Transform3DHelper.CombineTransform(
                        new ScaleTransform3D(new Vector3D(1, increment, 1), attachment.Content.Bounds.GetCenter()),
                        attachment.PreTreatmentTransform3D);
            }
            if (dimension.Contains("Z"))
            {
                transform =
                    HelixToolkit.Wpf.Transform3DHelper.CombineTransform(
                        new ScaleTransform3D(new Vector3D(1, 1, increment), attachment.Content.Bounds.GetCenter()),
                        attachment.PreTreatmentTransform3D);
            }

            // The new transform is stored first, then the visual is refreshed and refitted to the
            // surface.
            attachment.PreTreatmentTransform3D = transform;
            attachment.UpdateTransform();
            attachment.ApplySurface();
        }

        private void PenetrateMoreBn_OnClick(object sender, RoutedEventArgs e)
        {
            var attacmendt = ViewPort1.SelectedVisual3 as AttachmentVsiVisual;

            if (attacmendt != null)
            {
                attacmendt.Penetration += 0.1;

                attacmendt.OnRevisionTransformed(new EventArgs());
                attacmendt.UpdateTransform();
                attacmendt.ApplySurface();
            }
        }

        /// <summary>
        /// Packs the cached case and a copy of the application folder into a WinRAR self-extracting
        /// exe. Holding Left Shift at click time adds a cansave.log marker file to the package.
        /// </summary>
        private void CreateSfxButton_OnClick(object sender, RoutedEventArgs e)
        {
            var cansave = Keyboard.IsKeyDown(Key.LeftShift);
            var save = new SaveFileDialog { FileName = "GalronexVSI", DefaultExt = ".exe", Filter = "Executable (.exe)|*.exe" };

            if (save.ShowDialog() != true)
                return;

            // Looks for WinRAR in the 64-bit Program Files folder first, then in the 32-bit one.
            var winrardir = @"c:\Program Files\WinRAR";
            if (!Directory.Exists(winrardir))
                winrardir = @"c:\Program Files (x86)\WinRAR";

            if (!Directory.Exists(winrardir))
            {
                MessageBox.Show("Please install winrar");
            }
            else
            {
                // The case data is read from the Aviewer folder under the temp path, named by case
                // id, and zipped at the highest compression level.
                var caseDir = Path.Combine(Path.GetTempPath(), "Aviewer", caseid.ToString());
                var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                var zipfilename = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetTempFileName()) + ".zip");
                var zip = new Ionic.Zip.ZipFile(zipfilename);
                zip.AddDirectory(caseDir);
                zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level9;
                zip.Save();
                zip.Dispose();

                var tempfolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(tempfolder);

                var tempfolder2 = Path.Combine(tempfolder, "Cache");
                Directory.CreateDirectory(tempfolder2);

                // The zip is placed at Cache\<caseid>.zip inside the staging folder.
                File.Move(zipfilename, Path.Combine(tempfolder2, caseid + ".zip"));

                // The application folder is copied into the staging folder with its subfolder
                // layout kept. Any path containing \cache\ is skipped, so the existing cache does
                // not go into the package.
                var backupFiles = Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories).Where(p => !p.ToLower().Contains(@"\cache\"));

                foreach (var backupFile in backupFiles)
                {
                    var destination = backupFile.Replace(dir, tempfolder);
                    if (!Directory.Exists(Path.GetDirectoryName(destination)))
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    File.Copy(backupFile, destination);
                }

                dir = tempfolder;

                if (cansave)
                {
                    var fs = File.Create(Path.Combine(dir, "cansave.log"));
                    fs.Close();
                    fs.Dispose();
                }

                // sfx.conf must come from the copied application folder. rar reads it with -z as
                // the archive comment. -ep1 drops the staging folder from stored names, and -r
                // adds subfolders.
                var configPath = Path.Combine(dir, "sfx.conf");
                var process = Process.Start(Path.Combine(winrardir, "rar.exe"), "a -sfx -ep1 -z\"" + configPath + "\" -r \"" + save.FileName + "\" \"" + dir + "\\*.*\"");
                // Polls every 200 ms on the calling thread until rar exits, so the window stays
                // blocked while archiving.
                while (!process.HasExited)
                {
                    Thread.Sleep(200);
                }

                // Signing happens only if signtool exists at this fixed SDK path and a .pfx file
                // is chosen.
                var signToolPath = @"C:\Program Files\Microsoft SDKs\Windows\v7.1\Bin\signtool.exe";

                if (!File.Exists(signToolPath))
                {
                    MessageBox.Show("Not able to sign");
                }
                else
                {
                    var openFileDialog1 = new OpenFileDialog();

                    openFileDialog1.DefaultExt = ".pfx";
                    openFileDialog1.Filter = "Certificate Key (.pfx)|*.pfx";

                    if (openFileDialog1.ShowDialog() == true)
                    {
                        Process.Start(signToolPath, "sign /f \"" + openFileDialog1.FileName + "\" /p <CERTIFICATE_PASSWORD> \"" + save.FileName + "\"");

                    }
                }
                // The staging folder is deleted in both the signed and unsigned cases.
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Each selected STL file is imported one after another through MainViewModel.ImportStl.
        /// </summary>
        private void Import3ShapeButton_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.OpenFileDialog { Filter = "STL files (*.stl)|*.stl", Multiselect = true, RestoreDirectory = true };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (var file in dialog.FileNames)
                    MainViewModel.ImportStl(file);
            }
        }
        private void ShowContourBn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ExportScreenBn_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog
            {
                Filter = "STL (.stl)|*.stl",
                Title = "Screen",
            };
            // Show save file dialog box
            var result = dialog.ShowDialog();

            // Process save file dialog box results 
            if (result == true)
            {
                // Writes the viewport's visible content to the chosen file through HelixToolkit's
                // StlExporter.
                using (var stream = File.Create(dialog.FileName))
                {

                    var exporter = new StlExporter();
                    exporter.Export(ViewPort1.Viewport, stream);
                }
            }
        }
    }
}
