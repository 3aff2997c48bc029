/*
 * Button and drop handlers of the main window that move arch, root, wire and gum data between the
 * 3D view model, local files and blob storage. Several handlers share a per-case folder under the
 * temp path, named after caseid. ArchWire.txt, highPoints.txt, ToothNumbers.txt and per-tooth axis
 * files are written there, and ToothPlane.txt is read from it. Root geometry goes out as zipped
 * JSON blobs in the case container, and dropped zip archives come back in as root models. The wire
 * handler saves wire points and waits for a cloud search, then merges its result with tooth axes
 * and bases into highPoints.txt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using Microsoft.Win32;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Diagnostics;
using DalreMex.Extensions;
using DalreMex.Helpers;
using DalreMex.Modeling;
using DalreMex.Tools;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace DalreMex
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Uploads tooth geometry as one zipped JSON blob per source model path. It then removes
        /// four fixed viewer blobs and recursively deletes the local case folder. The container is
        /// named after caseid.
        /// </summary>
        private void SaveRootsButton_Click(object sender, RoutedEventArgs e)
        {
            var container = MainViewModel.cloudHelper.Client.GetContainerReference(caseid.ToString());

            // Grouping by ParentTheModel.Path puts all tooth visuals loaded from one file into one
            // upload. Visuals whose model has a null path form a group that is skipped below,
            // though its temporary folder is still created and removed.
            foreach (var visuals in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().GroupBy(p => p.ParentTheModel.Path))
            {

                // A fresh GUID folder per group keeps the JSON files of two groups apart when
                // their paths share a file name.
                var tempPath = Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(tempPath);

                
                if (visuals.Key != null)
                {
                    var modelPath = Path.Combine(tempPath, Path.GetFileName(visuals.Key));
                    StreamWriter model = new StreamWriter(modelPath);
                    // Each visual becomes one GalronexGeometry holding its mesh positions, normals
                    // and triangle indices. The query is lazy, so it runs during serialization on
                    // the next line, and it converts the geometry three times per visual.
                    var g = visuals.Select( item => new GalronexGeometry
                        {
                            Positions = item.GetGeometryModel3D().Geometry.ToMeshGeometry3D().Positions,
                            Normals = item.GetGeometryModel3D().Geometry.ToMeshGeometry3D().Normals,
                            Triangles = item.GetGeometryModel3D().Geometry.ToMeshGeometry3D().TriangleIndices
                        });

                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(g);
                    model.WriteLine(jsonString);
                    model.Close();

                    // The archive path is the group's full source path plus "tmp.zip", not a path
                    // in the temp folder. The empty entry directory puts the single JSON file at
                    // the archive root.
                    var zip = new Ionic.Zip.ZipFile(visuals.Key + "tmp.zip");
                    zip.AddFile(modelPath, "");
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                    zip.Save();
                    var fileName = Path.GetFileName(visuals.Key);
                    if (fileName != null)
                    {
                        // The blob name drops ".ver" followed by the model's Version, then turns
                        // every "arc" in the name into "3dxml". For example, "x.ver2.arc" with
                        // Version 2 becomes "viewer/x.3dxml". Only the first visual's Version is
                        // used for the whole group.
                        CloudBlockBlob blob =
                            container.GetBlockBlobReference("viewer/" + fileName.Replace( ".ver" + visuals.First().ParentTheModel.Version, "").Replace("arc", "3dxml"));

                        using (var fileStream = System.IO.File.OpenRead(visuals.Key + "tmp.zip"))
                        {
                            // Deleting first, snapshots included, leaves the blob holding only
                            // this upload.
                            blob.DeleteIfExists(DeleteSnapshotsOption.IncludeSnapshots);
                            blob.UploadFromStream(fileStream);
                        }
                        
                    }
                    // The zip beside the source path is removed whether or not a blob was written
                    // for it.
                    File.Delete(visuals.Key + "tmp.zip");
                }
                Directory.Delete(tempPath, true);
                
            }

            // After all groups are handled, these four fixed viewer blobs are removed if they
            // exist.
            CloudBlob lowerRBlob = container.GetBlockBlobReference("viewer/1 R U 0.3dxml");
            CloudBlob lowerRLBlob = container.GetBlockBlobReference("viewer/1 R L 0.3dxml");
            CloudBlob lowerMBlob = container.GetBlockBlobReference("viewer/1 M U 0.3dxml");
            CloudBlob lowerMLBlob = container.GetBlockBlobReference("viewer/1 M L 0.3dxml");

            lowerRBlob.DeleteIfExists(DeleteSnapshotsOption.IncludeSnapshots);
            lowerRLBlob.DeleteIfExists(DeleteSnapshotsOption.IncludeSnapshots);
            lowerMBlob.DeleteIfExists(DeleteSnapshotsOption.IncludeSnapshots);
            lowerMLBlob.DeleteIfExists(DeleteSnapshotsOption.IncludeSnapshots);

            // Directory.Delete throws if the case folder is missing. Once it is gone, handlers
            // below that write into it fail until it exists again, since StreamWriter does not
            // create folders.
            Directory.Delete(Path.GetTempPath() + "\\AViewer\\" + caseid + "\\", true);
        }

        /// <summary>
        /// Accepts dropped files. STL files are imported directly, and anything else is read as zip
        /// archives that become root models.
        /// </summary>
        private void MainAppWindow_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[]) e.Data.GetData(DataFormats.FileDrop);
                // An empty drop returns before the final Update.
                if (files.Length == 0) return;
                // Only the first file's name decides the mode. If it contains ".stl" in any case,
                // every dropped file goes to ImportStl and the handler returns without the closing
                // Update.
                if (files[0].ToLower().Contains(".stl"))
                {
                    foreach (string t in files)
                    {
                        MainViewModel.ImportStl(t);
                    }
                    return;
                }
                // The order of these four models fixes what each archive becomes. The first sorted
                // file is the upper temporary root, the second the upper root, the third the lower
                // temporary root and the fourth the lower root. A fifth file makes models[i]
                // throw.
                var models = new List<TheModel>()
                {
                    
                    new TheModel()
                    {
                        Arch = TheModel.Arches.Upper,
                        ModelType = TheModel.ModelTypes.TemporaryRoot
                    },
                    new TheModel()
                    {
                        Arch = TheModel.Arches.Upper,
                        ModelType = TheModel.ModelTypes.Root
                    },
                    new TheModel()
                    {
                        Arch = TheModel.Arches.Lower,
                        ModelType = TheModel.ModelTypes.TemporaryRoot
                    },
                    new TheModel()
                    {
                        Arch = TheModel.Arches.Lower,
                        ModelType = TheModel.ModelTypes.Root
                    }
                };
                var i = 0;
                // Sorting by full path makes the mapping depend on names, not on drop order. With
                // three files, the lower root model is never added to FileList.
                foreach (string path in files.OrderBy(p => p))
                {
                    using (var zip = new Ionic.Zip.ZipFile(path))
                    {
                        string tmpPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                        Directory.CreateDirectory(tmpPath);

                        // The first entry whose name does not contain "manif" is taken as the
                        // model file. First throws if every entry matches.
                        var file = zip.Entries.First(p => !p.FileName.ToLower().Contains("manif"));
                        file.Extract(tmpPath);
                        TheModel model = models[i];
                        // The model joins FileList before its contents are read from the extracted
                        // file with TDXMLReader and loaded into it.
                        MainViewModel.FileList.Models.Add(model);
                        var readerStl = new TDXMLReader();
                        model.Models.LoadChilds(readerStl.Read(Path.Combine(tmpPath, file.FileName)), model, ViewPort1);
                    }

                    i++;
                }

                // Each archive drop adds another "Hide Roots" item to the context menu. Clicking
                // it flips Visible on every temporary root and root visual, so hidden ones show
                // and shown ones hide, then refreshes the view.
                ViewPort1.GalronexContextMenu.CreateItem("Hide Roots").Click += (s, e1) =>
                {
                    foreach (TemporaryRootGalronexVisual3D visual in MainViewModel.AllVisuals.OfType<TemporaryRootGalronexVisual3D>())
                    {
                        visual.Visible = !visual.Visible;
                    }

                    foreach (RootGalronexVisual3D visual in MainViewModel.AllVisuals.OfType<RootGalronexVisual3D>())
                    {
                        visual.Visible = !visual.Visible;
                    }
                    MainViewModel.Update();
                };
            }
            MainViewModel.Update();
        }

        /// <summary>
        /// Exports print models of both arches as STL. Outside the lab version, the user picks
        /// options in a dialog and can cancel. In the lab version, axis mode is forced off and
        /// MoveTo(0) runs first.
        /// </summary>
        private void ExportPostTxBn_OnClick(object sender, RoutedEventArgs e)
        {
            var options = new ExportOptions();
            if(!LabVersion)
            {
                if (options.ShowDialog() != true)
                    return;
                
            }
            else
            {
                options.AxisMode = false;
                MainViewModel.MoveTo(0);
            }

            var section = MainViewModel.ModelStatus.Section;

            var exporter = new StlExporter();
            // Both print models are built before any file dialog, so the work is done even if
            // saving is then cancelled.
            var printUpper = MainViewModel.GetPrintModel(options.AxisMode, TheModel.Arches.Upper);
            var printLower = MainViewModel.GetPrintModel(options.AxisMode, TheModel.Arches.Lower);

            var dialog = new SaveFileDialog
            {
                Filter = "STL (.stl)|*.stl",
                Title = "Save Upper Arch"
            };

            // The lower arch is offered only after the upper arch was saved, so cancelling the
            // first dialog skips both. Clearing FileName keeps the upper file's name from being
            // suggested for the lower arch.
            if (dialog.ShowDialog() == true)
            {
                using (var s = File.Create(dialog.FileName))
                {
                    exporter.Export(printUpper, s);
                }
                dialog.FileName = "";
                dialog.Title = "Save Lower Arch";

                if (dialog.ShowDialog() == true)
                    using (var s = File.Create(dialog.FileName))
                    {
                        exporter.Export(printLower, s);
                    }
            }
      
        }

        /// <summary>
        /// Asks for one STL file for each arch whose view checkbox is checked, upper first. With
        /// both checked the user sees two dialogs, and cancelling one does not skip the other.
        /// </summary>
        private void LoadWireStl(object sender, RoutedEventArgs e)
        {
            if (control.ViewUpperCb.IsChecked == true)
            {
                var dialog = new OpenFileDialog();
                if (dialog.ShowDialog() == true)
                {
                    this.MainViewModel.LoadWireFromStl(TheModel.Arches.Upper, dialog.FileName);
                }
            }

            if (control.ViewLowerCb.IsChecked == true)
            {
                var dialog = new OpenFileDialog();
                if (dialog.ShowDialog() == true)
                {
                    this.MainViewModel.LoadWireFromStl(TheModel.Arches.Lower, dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Saves wire state in three steps and runs a cloud wire-point search, then writes a
        /// combined highPoints.txt and finally rewrites ArchWire.txt. Nothing happens while
        /// highPoint is null.
        /// </summary>
        private async void SaveWirePoints(object sender, RoutedEventArgs e)
        {
            if (MainViewModel.highPoint != null)
            {
                
                // ApplyNormalToPlane runs here and again after highPoints.txt is written, each
                // time just before ArchWire.txt is written from the current wire points.
                MainViewModel.ApplyNormalToPlane(MainViewModel.highPoint);

                //Step 1. Save Arch Wire position points
                var archJson = new ArchJson()
                {
                    ArchPlanePoint3D = MainViewModel.highPoint,
                    ArchWirePoint = MainViewModel.ArchWirePoints.Select(p => new ArchWirePointJson()
                        {
                            Point3D = p.Point3D,
                            Value = p.Value,
                            Normal = p.Normal
                        }).ToList()
                };
                var archJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(archJson);
                // File names are appended straight onto this case folder path. StreamWriter does
                // not create folders, so the folder must already exist.
                string tmpPath = Path.GetTempPath() + "\\AViewer\\" + caseid + "\\";
                StreamWriter archSw = new StreamWriter(tmpPath + "ArchWire.txt");
                archSw.Write(archJsonString);
                archSw.Close();

                //Step 2. Save Tooth Axis
                var doc = new XMLPack();
                foreach (var tooth in MainViewModel.Tooths.Where(p => p.AxisToothVisual != null))
                {
                    // Each tooth with an axis gets it written to "<ToothIdIndex>.txt" in the case
                    // folder, e.g. 14.txt, and keeps that path in ToothAxisPath. The same XMLPack
                    // doc is later passed to the ToothAxis fallbacks.
                    tooth.ToothAxisPath = tmpPath + tooth.ToothIdIndex.ToString() + ".txt";
                    doc.SaveAxis(tooth.AxisToothVisual.GetModel3D(), tooth.ToothAxisPath, tooth.ToothIdIndex);
                }
            

                //Step 3. Save Plane Points
                CloudResult result = null;
                // The cloud search runs inside a modal WaitingForm. The lambda assigns result,
                // which is read after the form closes.
                using (WaitingForm waitingForm = new WaitingForm(async k => { result = await MainViewModel.FindWirePoints(false, 6); }, this))
                {
                    waitingForm.ShowDialog();
                }



                // The started task only marshals the body back with Dispatcher.Invoke, so all work
                // below runs on the UI thread while the handler awaits the task.
                var res = Task.Factory.StartNew(
                    delegate
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            // Each arch uses the cloud's points when they were returned and
                            // otherwise falls back to GetSpecialPlaneHighPoints from the saved
                            // axes. The high points further down follow the same rule, deriving
                            // from these lists.
                            var upperPoints = result.ArchWirePoint == null ? ToothAxis.GetSpecialPlaneHighPoints(MainViewModel.Tooths, TheModel.Arches.Upper, doc) : result.ArchWirePoint.Select(p => p.Point3D).ToList();
                            var lowerPoints = result.ArchWirePointLower == null ? ToothAxis.GetSpecialPlaneHighPoints(MainViewModel.Tooths, TheModel.Arches.Lower, doc) : result.ArchWirePointLower.Select(p => p.Point3D).ToList();

                            // Muscle points and vectors come from the upper and lower tooth
                            // visuals currently in Model.Children, together with the axis doc.
                            var upperMusclePoint = ToothAxis.GetUpperPoint3D(MainViewModel.Model.Children.OfType<UpperToothGalronexVisual3D>().ToList(), doc);
                            var lowerMusclePoint = ToothAxis.GetLowerPoint3D(MainViewModel.Model.Children.OfType<LowerToothGalronexVisual3D>().ToList(), doc);
                            
                            var upperVector = ToothAxis.GetUpperVector(MainViewModel.Model.Children.OfType<UpperToothGalronexVisual3D>().ToList(), doc);
                            var lowerVector = ToothAxis.GetLowerVector(MainViewModel.Model.Children.OfType<LowerToothGalronexVisual3D>().ToList(), doc);

                            var upperHighPoint = result.ArchPlanePoint3D == null ? ToothAxis.GetHighPoint(upperPoints) : result.ArchPlanePoint3D;
                            var lowerHighPoint = result.ArchPlanePoint3DLower == null ? ToothAxis.GetHighPoint(lowerPoints) : result.ArchPlanePoint3DLower;

                            ArchJson pln;
                            // ToothPlane.txt must already be in the case folder, or StreamReader
                            // throws. Its content is stored in PlanePoint.
                            using (StreamReader r = new StreamReader(Path.GetTempPath() + "\\AViewer\\" + caseid + "\\ToothPlane.txt"))
                            {
                                var jsonLn = r.ReadToEnd();
                                pln = Newtonsoft.Json.JsonConvert.DeserializeObject<ArchJson>(jsonLn);
                            }
                            var md = ToothAxis.FindToothOrigins(MainViewModel.Tooths);
                            var edgePoints = ToothAxis.SetToolsEdgePoints(MainViewModel.EdgePoints);

                            using (StreamWriter archWireWriter = new StreamWriter(tmpPath + "highPoints.txt"))
                            {
                                // The archJson from step 1 is reused and overwritten. Wire points
                                // now come from the high-point lists with Value 0 and a zero
                                // normal, and the lower-arch fields are filled as well.
                                archJson.ArchPlanePoint3D = upperHighPoint;
                                archJson.ArchWirePoint =
                                    upperPoints.Select(
                                        p =>
                                            new ArchWirePointJson()
                                            {
                                                Point3D = p,
                                                Value = 0,
                                                Normal = new 
                                                    Vector3D()
                                            }).ToList();

                                archJson.ArchPlanePoint3DLower = lowerHighPoint;
                                archJson.ArchWirePointLower =
                                    lowerPoints.Select(
                                        p =>
                                            new ArchWirePointJson()
                                            {
                                                Point3D = p,
                                                Value = 0,
                                                Normal = new 
                                                    Vector3D()
                                            }).ToList();

                                archJson.PlanePoint = pln;

                                archJson.MusclePoint = new MuscleJson()
                                {
                                    UpperPoint = upperMusclePoint,
                                    UpperVector = upperVector,
                                    LowePoint = lowerMusclePoint,
                                    LowerVector = lowerVector
                                };
                                archJson.ModelOrigins = md;
                                archJson.EdgePoints = edgePoints;

                                // An arch counts as perfect when two checks pass. Its middle
                                // points, at Count/2-1 and Count/2, must differ in Y by less than
                                // 0.01. No wire point with positive X may have ClosestBy's Y minus
                                // its own Y exceed first Y minus middle Y. With 10 points, the
                                // middle pair is indices 4 and 5, and a list needs at least two
                                // points.
                                archJson.IsPerfect = Math.Abs(upperPoints[upperPoints.Count / 2 - 1].Y - upperPoints[upperPoints.Count / 2].Y) < 0.01 &&
                                !MainViewModel.ArchWirePoints.Where(p => p.Point3D.X > 0).Any(p => MainViewModel.ArchWirePoints.ClosestBy(p.Point3D).Point3D.Y - p.Point3D.Y > upperPoints.First().Y - upperPoints[upperPoints.Count / 2].Y);
                                archJson.IsPerfectLower = Math.Abs(lowerPoints[lowerPoints.Count / 2 - 1].Y - lowerPoints[lowerPoints.Count / 2].Y) < 0.01 &&
                                !MainViewModel.ArchWirePointsLower.Where(p => p.Point3D.X > 0).Any(p => MainViewModel.ArchWirePointsLower.ClosestBy(p.Point3D).Point3D.Y - p.Point3D.Y > lowerPoints.First().Y - lowerPoints[lowerPoints.Count / 2].Y);
                                // Looks at wire points with positive X and Y between 0 and the
                                // middle point's Y. It takes the largest value of own Y minus
                                // ClosestBy's Y, and DefaultIfEmpty makes this 0 when no point
                                // qualifies.
                                archJson.MaxMargin = MainViewModel.ArchWirePoints.Where(p => p.Point3D.X > 0 && p.Point3D.Y < upperPoints[upperPoints.Count / 2].Y && p.Point3D.Y > 0).Select(p => p.Point3D.Y - MainViewModel.ArchWirePoints.ClosestBy(p.Point3D).Point3D.Y).DefaultIfEmpty().Max();
                                archJson.MaxMarginLower = MainViewModel.ArchWirePointsLower.Where(p => p.Point3D.X > 0 && p.Point3D.Y < lowerPoints[lowerPoints.Count / 2].Y && p.Point3D.Y > 0).Select(p => p.Point3D.Y - MainViewModel.ArchWirePointsLower.ClosestBy(p.Point3D).Point3D.Y).DefaultIfEmpty().Max();

                                // The MaxMargin value is compared with exact double equality to
                                // the Y drop from point Count/2-1 to the last point, so any tiny
                                // difference gives false.
                                archJson.IsCurveConstant = MainViewModel.ArchWirePoints.Where(p => p.Point3D.X > 0 && p.Point3D.Y < upperPoints[upperPoints.Count / 2].Y && p.Point3D.Y > 0).Select(p => p.Point3D.Y - MainViewModel.ArchWirePoints.ClosestBy(p.Point3D).Point3D.Y).DefaultIfEmpty().Max() == upperPoints[upperPoints.Count / 2 - 1].Y - upperPoints.Last().Y;
                                archJson.IsCurveConstantLower = MainViewModel.ArchWirePointsLower.Where(p => p.Point3D.X > 0 && p.Point3D.Y < lowerPoints[lowerPoints.Count / 2].Y && p.Point3D.Y > 0).Select(p => p.Point3D.Y - MainViewModel.ArchWirePointsLower.ClosestBy(p.Point3D).Point3D.Y).DefaultIfEmpty().Max() == lowerPoints[lowerPoints.Count / 2 - 1].Y - lowerPoints.Last().Y;

                                archJson.DistToolToVector = ToothAxis.CalculateToothDistanceToVectors(MainViewModel.Tooths, upperVector, lowerVector);
                                archJson.MinBracketDistance = ToothAxis.CalculateBracketDistances(MainViewModel.Tooths);

                                // Grouping by ToothIdIndex counts each tooth number once per arch;
                                // only the first visual of each group is used.
                                var uniqueToothA = from p in MainViewModel.Model.Children.OfType<ToothGalronexVisual3D>() where p.ParentTheModel.Arch == TheModel.Arches.Upper  group p by p.ToothIdIndex into g select g;
                                var uniqueToothB = from p in MainViewModel.Model.Children.OfType<ToothGalronexVisual3D>() where p.ParentTheModel.Arch == TheModel.Arches.Lower  group p by p.ToothIdIndex into g select g;

                                // i and j collect each arch's lowest axis-bounds Y, since
                                // Rect3D.Location is the minimum corner. MaxAxisDistance is the
                                // larger absolute value; e.g. -4.2 and 3.1 give 4.2. An arch
                                // without teeth keeps double.MaxValue, which then becomes the
                                // result.
                                var i = double.MaxValue;
                                var j = double.MaxValue;
                                foreach (var a in uniqueToothA)
                                {
                                    i = Math.Min(i, a.First().AxisToothVisual.GetModel3D().Bounds.Location.Y);
                                }
                                foreach (var a in uniqueToothB)
                                {
                                    j = Math.Min(j, a.First().AxisToothVisual.GetModel3D().Bounds.Location.Y);
                                }
                                archJson.MaxAxisDistance = Math.Max(
                                    Math.Abs(i),
                                    Math.Abs(j));

                                // Only active bases are stored, each with its ObjectId and Center.
                                archJson.BaseCenters = MainViewModel.Bases.Where(d => d.IsActive)
                                    .Select(p => new BaseJson()
                                    {
                                        UniqueId = p.ObjectId,
                                        CenterPoints = p.Center
                                    }).ToList();

                                var archJsonString2 = Newtonsoft.Json.JsonConvert.SerializeObject(archJson);
                                archWireWriter.Write(archJsonString2);
                                archWireWriter.Close();

                            }
                        }));
                    });
                await res;



                // The second ArchWire.txt holds only wire points with their values and normals. It
                // carries no ArchPlanePoint3D, unlike the first write.
                MainViewModel.ApplyNormalToPlane(MainViewModel.highPoint);

                archJson = new ArchJson()
                {
                    ArchWirePoint = MainViewModel.ArchWirePoints.Select(p => new ArchWirePointJson()
                    {
                        Point3D = p.Point3D,
                        Value = p.Value,
                        Normal = p.Normal
                    }).ToList()
                };
                archJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(archJson);

                archSw = new StreamWriter(tmpPath + "ArchWire.txt");
                archSw.Write(archJsonString);
                archSw.Close();
            }
        }


        /// <summary>
        /// Loads wire points and disables the clicked button so it cannot be pressed again while
        /// disabled. The cast requires the sender to be a Button.
        /// </summary>
        private void LoadUpperPlane(object sender, RoutedEventArgs e)
        {
            MainViewModel.LoadWirePoints(false);
            ((Button)sender).IsEnabled = false;
        }

        /// <summary>
        /// The two alignment handlers differ only in the first flag, which is true for the
        /// bracket-only button.
        /// </summary>
        private void AlignToothToWire(object sender, RoutedEventArgs e)
        {
            MainViewModel.AlignAllTeethToWire(false, false);
        }
        private void AlignToothToWireBracketsOnly(object sender, RoutedEventArgs e)
        {
            MainViewModel.AlignAllTeethToWire(true, false);
        }

        private void ApplyTorque(object sender, RoutedEventArgs e)
        {
            MainViewModel.ApplyTorque();
        }

        /// <summary>
        /// Moves mesh vertices near given points by a weighted share of a transform, editing
        /// Positions in place. Each vertex closer than magneticField to its nearest initial point
        /// is transformed; the rest stay put.
        /// </summary>
        public void MagneticDistortion(MeshGeometry3D geometry,
            List<Point3D> initialPoint3D,
            Transform3D initialTransform3D,
            double magneticField)
        {
            for (var i = 0; i < geometry.Positions.Count; i++)
            {
                // Distance from this vertex to the nearest initial point; Min throws on an empty
                // list.
                var a = initialPoint3D.Min(p => p.DistanceTo(geometry.Positions[i]));
                if (a < magneticField)
                {
                    // b falls linearly from 100 at distance 0 to 0 at the field radius; with field
                    // 2 and distance 0.5, b = 75. It goes with a total of 100 to
                    // GetDividedTransform3DGroup. A field of 0 or less changes nothing, because a
                    // < field never holds.
                    var b = 100 - a*100/magneticField;
                    var transform = GalronexHelpers.GetDividedTransform3DGroup(Transform3D.Identity, initialTransform3D, 100,
                        b);
                    geometry.Positions[i] = transform.Transform(geometry.Positions[i]);
                }
            }
        }

        /// <summary>
        /// Gathers gum edge points for the teeth, then lets every base compute and save its gum
        /// points. Every tooth must be numbered and have an axis, otherwise a message is shown and
        /// nothing runs.
        /// </summary>
        public void CalculateGum(object sender, RoutedEventArgs e)
        {
            if (MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Any(p => p.ToothIdIndex == -1 || p.AxisToothVisual == null))
            {
                MessageBox.Show("Please finish tooth numbering");
                return;
            }
            foreach (var t in MainViewModel.Tooths)
            {
                // Teeth compute their own edge points in order. At the first tooth left with none,
                // edge points come instead from every base's open edges, and the loop stops, so
                // later teeth are not computed.
                t.CalculateEdgePoints();
                if (t.EdgePoints == null || t.EdgePoints.Count == 0)
                {
                    foreach (var galronexBase in MainViewModel.AllVisuals.OfType<BaseGalronexVisual3D>())
                    {
                        // These are the base's open mesh edge positions, with duplicates removed
                        // so each boundary point is handled once.
                        var positions = galronexBase.ToMeshGeometry3D().GetOpenMeshEdges().ToList();
                        var pointList = positions.Distinct();

                        var meshBuilder = new MeshBuilder();
                        foreach (var point in pointList)
                        {
                            // For each boundary point, the two same-arch teeth with the nearest
                            // centers are examined. The arch must hold at least two teeth, or
                            // Skip(1).First() throws.
                            var toothList =
                                MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>()
                                    .Where(p => p.ParentTheModel.Arch == galronexBase.ParentTheModel.Arch)
                                    .OrderBy(p => p.Center.DistanceTo(point)).Take(2);
                            var maxPoint = toothList.First().DistinctPositions.OrderBy(p => p.DistanceTo(point)).First();
                            var minDist = toothList.First().DistinctPositions.Min(p => p.DistanceTo(point));

                            var visual = toothList.First();

                            // The first tooth's nearest vertex is kept unless the second tooth has
                            // a closer one. E.g. distances 1.3 and 0.8 select the second tooth's
                            // vertex, and a tie keeps the first.
                            var dist = toothList.Skip(1).First().DistinctPositions.OrderBy(p => p.DistanceTo(point)).First()
                                .DistanceTo(point);
                            var newVisual = toothList.Skip(1).First();
                            if (dist < minDist)
                            {
                                minDist = dist;
                                maxPoint = toothList.Skip(1).First().DistinctPositions.OrderBy(p => p.DistanceTo(point)).First();
                                visual = newVisual;
                            }

                            // The chosen vertex goes to that tooth's EdgePoints, created if null,
                            // and to the shared EdgePoints list with its tooth. The running count
                            // is logged.
                            if (visual.EdgePoints == null)
                            {
                                visual.EdgePoints = new List<Point3D>();
                            }
                            visual.EdgePoints.Add(maxPoint);

                            MainViewModel.EdgePoints.Add(new EdgePoint()
                            {
                                Point3D = maxPoint,
                                ToothGalronexVisual3D = visual
                            });
                            Debug.WriteLine(MainViewModel.EdgePoints.Count);
                        }
                    }

                    break;
                }
            }
            foreach (var by in MainViewModel.Bases)
            {
                by.CalculateAndSaveGumPoints();
            }
        }

        private void LoadGum(object sender, RoutedEventArgs e)
        {
            MainViewModel.LoadGum();
        }

        private void RefreshGum(object sender, RoutedEventArgs e)
        {
            MainViewModel.RefreshGum();
        }

        /// <summary>
        /// Toggles arch wire edit mode. When only wire plane edit mode is on, that mode is switched
        /// off instead and arch wire mode stays off. SideBySideBn_Click then runs while
        /// SideBySideVP exists.
        /// </summary>
        private void ModifyArchForm_OnClick(object sender, RoutedEventArgs e)
        {
            if (!ViewPort1.ArchWireEditMode.IsChecked && ViewPort1.WirePlaneEditMode.IsChecked)
            {
                ViewPort1.WirePlaneEditMode.IsChecked = false;
            }
            else
            {
                ViewPort1.ArchWireEditMode.IsChecked = !ViewPort1.ArchWireEditMode.IsChecked;
            }
            if (SideBySideVP != null)
            {
                SideBySideBn_Click(sender, e);
            }
        }

        private void SaveNumberPlane_OnClick(object sender, RoutedEventArgs e)
        {
            // Writes each tooth's DistinctPoints, TotalPoints, arch name and ToothIdIndex as a
            // JSON array to ToothNumbers.txt. The case folder must already exist.
            var toothAxisData = MainViewModel.Tooths.Select(p => new ToothAxisData()
            {
                DistinctPoints = p.DistinctPoints,
                TotalPoints = p.TotalPoints,
                Arch = p.ParentTheModel.Arch.ToString(),
                ToothIdIndex = p.ToothIdIndex
            });

            var archJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(toothAxisData);
            string tmpPath = Path.GetTempPath() + "\\AViewer\\" + caseid + "\\";
            StreamWriter numberSw = new StreamWriter(tmpPath + "ToothNumbers.txt");
            numberSw.Write(archJsonString);
            numberSw.Close();
        }


        private void LoadNumberPlane_OnClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.LoadTeethNumbers();
        }

        /// <summary>
        /// Textures the selected mesh per triangle. The u value is 0.2 when a vertical ray from the
        /// first vertex hits a lower tooth, 0.75 on a miss, and 0.5 when that vertex is not below
        /// the cutoff. v runs 0, 1, 0 across the three vertices.
        /// </summary>
        private void ColorButton_OnClick(object sender, RoutedEventArgs e)
        {
            var g = ViewPort1.SelectedVisual.ToMeshGeometry3D();

            g.TextureCoordinates = new PointCollection();
            // The image is loaded from Images/OcclussionTexture.png beside the executing assembly,
            // so it must ship in that folder.
            var imgBrush = new ImageBrush
            {
                ImageSource =
                    new BitmapImage(new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/OcclussionTexture.png"), UriKind.Absolute))
                    
            };
  
            var mat = new DiffuseMaterial(imgBrush);
            imgBrush.ViewportUnits = BrushMappingMode.Absolute;
            ViewPort1.SelectedVisual.Content.ToGeometryModel3D().Material = mat;
            var meshBuilder = new MeshBuilder();
            var up = new Vector3D(0, -1, 0);
            var down = new Vector3D(0, 1, 0);
            // The cutoff is 3 units above the lowest Y of the mesh bounds from FindBounds2; only
            // vertices below it are ray-cast.
            var top = ViewPort1.SelectedVisual.FindBounds2(new MatrixTransform3D(), g.Positions.ToList()).Location.Y + 3;
            var parentModel = new ModelVisual3D();
            var toDelete = new List<Visual3D>();
            // Lower-arch teeth are moved into a temporary parent so the ray search sees only them.
            // Those taken out of Model.Children are remembered in toDelete and put back after the
            // loop.
            foreach (var item in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == TheModel.Arches.Lower))
            {
                if (MainViewModel.Model.Children.Contains(item))
                {
                    MainViewModel.Model.Children.Remove(item);
                    toDelete.Add(item);
                }
                parentModel.Children.Add(item);
            }
          
            var points = new List<Point3D>();
            // Positions are read in threes, one triangle per step, adding three coordinates each
            // time so the counts match. The bound i < Count - 2 keeps i+2 in range, and a trailing
            // remainder of one or two positions gets no coordinates.
            for (var i = 0; i < g.Positions.Count - 2; i += 3)
            {
                if (g.Positions[i].Y < top)
                {
                    // Rays go along -Y and +Y from the vertex in world space, excluding the
                    // selected visual. The nearest hit from both directions decides.
                    var results = parentModel.FindRayHitsFast<ToothGalronexVisual3D>(ViewPort1.SelectedVisual.Transform.Transform(g.Positions[i]), up,
                        ViewPort1.SelectedVisual).ToList();
                    results.AddRange(parentModel.FindRayHitsFast<ToothGalronexVisual3D>(ViewPort1.SelectedVisual.Transform.Transform(g.Positions[i]), down,
                        ViewPort1.SelectedVisual));
                    var r = results.OrderBy(p => p.Distance).FirstOrDefault();
                    if (r != null)
                    {
                        points.Add(r.Position);
                        g.TextureCoordinates.Add(new Point(0.2, 0));
                        g.TextureCoordinates.Add(new Point(0.2, 1));
                        g.TextureCoordinates.Add(new Point(0.2, 0));
                    }
                    else
                    {
                        g.TextureCoordinates.Add(new Point(0.75, 0));
                        g.TextureCoordinates.Add(new Point(0.75, 1));
                        g.TextureCoordinates.Add(new Point(0.75, 0));
                    }
                }
                else
                {
                    g.TextureCoordinates.Add(new Point(0.5, 0));
                    g.TextureCoordinates.Add(new Point(0.5, 1));
                    g.TextureCoordinates.Add(new Point(0.5, 0));
                }
            }

            // Clearing the temporary parent releases the teeth before the removed ones are
            // appended back to the end of Model.Children.
            parentModel.Children.Clear();
            foreach (var visual3D in toDelete)
            {
                MainViewModel.Model.Children.Add(visual3D);
            }
            ViewPort1.Children.Add(meshBuilder.ToModelVisual3D(Materials.Blue));
        
        }
    }
}
