/*
 * Loads, measures and saves arch wires, and also holds the ALB case save, interproximal stripping
 * and tooth–bracket coupling of the main view model. Wire data comes from JSON files or from the
 * BigData API and is turned into a WireGalronexVisual3D per arch through TheModelBuilder and
 * AddGalronexVisual; SaveWires reads the manipulator centers and plane transforms of both arch
 * wires back into one WireData and posts it. LastSetupName is shared state: loading from the API
 * sets it from the most recently saved setup, and SaveWires reads it to number the next setup. The
 * ALB save runs on a background task that pauses the model, hands SaveAlbFileBk to the UI thread,
 * writes or picks the case file, then uploads it. AddStripper places a thin box between two teeth,
 * and StripTeeth then cuts each tooth at one of the box's two X faces through Strip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Extensions;
using DalreMex.Helpers;
using DalreMex.Modeling;
using Microsoft.Win32;
using Newtonsoft.Json;
using Modeling;
using System.Windows.Forms;
using DalreMex.Helpers;
using HelixToolkit.Wpf;
using Mindscape.Raygun4Net;
using Microsoft.CSharp;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Point3D = System.Windows.Media.Media3D.Point3D;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Keyboard = System.Windows.Input.Keyboard;
using DragDrop = System.Windows.DragDrop;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Binding = System.Windows.Data.Binding;
using Point3DCollection = System.Windows.Media.Media3D.Point3DCollection;
using Plane3D = HelixToolkit.Wpf.Plane3D;
using Microsoft.CSharp.RuntimeBinder;
using DalreMex.Aligners;

namespace DalreMex
{
    public partial class MainViewModel : Observable
    {
        /// <summary>
        /// Either asks for one file per arch or fetches the case's wire rows from the API; in the
        /// API case the request only starts here and the method returns before any wire is built.
        /// </summary>
        public void LoadWirePoints(bool fromFiles = false, bool logIncidents = false)
        {
            if (fromFiles)
            {

                // The same dialog is shown twice, first for the upper and then for the lower arch;
                // cancelling one dialog skips only that arch.
                var openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Title = "Upper Arch Form";
                if (openFileDialog.ShowDialog() == true)
                    LoadWirePoints(TheModel.Arches.Upper, openFileDialog.FileName);

                openFileDialog.Title = "Lower Arch Form";
                if (openFileDialog.ShowDialog() == true)
                    LoadWirePoints(TheModel.Arches.Lower, openFileDialog.FileName);

                // These run after the per-arch loads, which switch plane edit mode off, so both
                // edit modes end up on for the user to adjust what was loaded.
                mainWindow.ViewPort1.WirePlaneEditMode.IsChecked = true;
                mainWindow.ViewPort1.ArchWireEditMode.IsChecked = true;
            }
            else
            {
                var httpClient = new GalronexApiHttpClient();
                // The continuations are not bound to the UI thread, which is why the visual work
                // below goes through Dispatcher.Invoke.
                httpClient.GetAsync($"/api/BigData/DynamicBigData?tablename=WirePoints&uniqueid={mainWindow.caseid}")
                        .ContinueWith((postTask) =>
                        {
                            
                            try
                            {
                                // A non-success status throws here; the Wait at the end of the
                                // inner continuation also brings its exceptions into this try, so
                                // every failure ends in the catch below.
                                postTask.Result.EnsureSuccessStatusCode();
                                postTask.Result.Content.ReadAsStringAsync().ContinueWith((pt) =>
                                {
                                    var json = pt.Result;
                                    var wiredata = JsonConvert.DeserializeObject<List<WireData>>(json);
                                    WireData = wiredata;


                                    // Default when the first row has no setup list, so a case
                                    // without saved setups loads as the first setup.
                                    LastSetupName = "Setup 1";
                                    if (WireData.Count > 0 && WireData.First().SetupList != null)
                                    {
                                        // Only the first row's setup list is read; the key with
                                        // the newest SavedDate wins, e.g. "Setup 1" saved earlier
                                        // and "Setup 2" saved later gives "Setup 2".
                                        LastSetupName =
                                            WireData.First()
                                                .SetupList.OrderByDescending(p => p.Value.SavedDate)
                                                .Select(p => p.Key)
                                                .First();
                                    }
                                   
                                    // Takes the second space-separated word as the version number,
                                    // e.g. "Setup 2" gives 2; a name without a numeric second word
                                    // throws and ends in the outer catch.
                                    mainWindow.CurrVersion = int.Parse(LastSetupName.Split(' ')[1]);
                            
                                    // With no rows the version is still set, but nothing is drawn
                                    // and the teeth are not aligned.
                                    if (WireData.Count == 0)
                                        return;
                                    mainWindow.Dispatcher.Invoke((Action)delegate
                                    {
                                        try
                                        {
                                            foreach (var item in wiredata)
                                            {
                                                // Every row is loaded with the same setup name;
                                                // LoadWire picks the arch from each row's name.
                                                LoadWire(item, LastSetupName);
                                            }

                                            // Attaches the brackets to the freshly loaded wires
                                            // only, so no torque is applied at load time.
                                            AlignAllTeethToWire(false, true);
                                        }
                                        catch (Exception exc)
                                        {
                                            // Errors while building the wires are shown to the
                                            // user and are never sent to Raygun.
                                            System.Windows.Forms.MessageBox.Show(exc.Message);
                                        }
                                      

                                    });

                                }).Wait();
                            }
                            catch (Exception ex)
                            {
                                // Request and parsing errors are reported only when logIncidents
                                // is set; otherwise they are dropped without any message.
                                if (logIncidents) raygun.SendInBackground(ex);
                            }

                        });
            }
        }




        /// <summary>
        /// Builds one arch's wire from a cloud revision; the wire is only made visible when the
        /// window is not in aligner mode.
        /// </summary>
        public void LoadWireFromCloud(object revision, TheModel.Arches arch)
        {


            if (!mainWindow.Aligner)
            {
                mainWindow.ViewPort1.ShowWire.IsChecked = true;
            }




            // The builder's model is named after the arch, e.g. "UpperWire", and typed as a wire.
            var builder = new TheModelBuilder(arch + "Wire", arch, TheModel.ModelTypes.Wire);

            var visual = new WireGalronexVisual3D(0, builder.TheModel, mainWindow.ViewPort1, null, arch);

            // The dynamic cast defers overload resolution to run time, so the call is bound by the
            // revision's actual type and throws a RuntimeBinderException if no overload fits.
            visual.LoadManipulatorsFromCloud((dynamic)revision);



            AddGalronexVisual(builder.AddVisualGetFinalTheModel(visual));

            // Both edit modes are switched off after loading, so a loaded wire starts locked.
            visual.GalronexViewPort.WirePlaneEditMode.IsChecked = false;
            visual.GalronexViewPort.ArchWireEditMode.IsChecked = false;
        }

        /// <summary>
        /// The arch comes from the row's name: any name containing "Upper" (case-sensitive) is
        /// upper, and every other name, even one naming neither arch, is treated as lower.
        /// </summary>
        public void LoadWire(WireData wireData, string setupName = "Setup 1")
        {
            mainWindow.ViewPort1.ShowWire.IsChecked = true;

            var arch = wireData.Name.Contains("Upper")
                                ? TheModel.Arches.Upper
                                : TheModel.Arches.Lower;
            var builder = new TheModelBuilder(arch + "Wire", arch, TheModel.ModelTypes.Wire);

            var visual = new WireGalronexVisual3D(0, builder.TheModel, mainWindow.ViewPort1, null, arch);
            // A row with a setup list is read by setup name, and the indexer throws when that name
            // is missing; a row without one falls back to its single WireDataValues set.
            if (wireData.SetupList != null)
            {
                visual.LoadManipulatorsFromArchWireData(wireData.SetupList[setupName]);
            }
            else
            {
                visual.LoadManipulatorsFromArchWireData(wireData.WireDataValues);
            }
            AddGalronexVisual(builder.AddVisualGetFinalTheModel(visual));

            visual.GalronexViewPort.WirePlaneEditMode.IsChecked = false;
            visual.GalronexViewPort.ArchWireEditMode.IsChecked = false;
            // ShowWire was already checked at the top, so setting it again raises no Checked
            // event; the handler is called directly so the new wire is actually shown.
            mainWindow.ViewPort1.ShowWire.IsChecked = true;
            mainWindow.ViewPort1.ShowWire_Checked(null, null);
        }

        /// <summary>
        /// The rows last fetched from the API; it stays null until a fetch completes.
        /// </summary>
        public List<WireData> WireData { get; set; }

        /// <summary>
        /// Loads one arch's wire from a file written by SaveWire; a missing file is ignored without
        /// any message.
        /// </summary>
        public void LoadWirePoints(TheModel.Arches arch, string fileName)
        {
            if (!File.Exists(fileName))
                return;

            mainWindow.ViewPort1.ShowWire.IsChecked = true;

            // The arch's existing wire is removed first, so each arch keeps at most one wire
            // visual.
            RemoveWires(arch);
            mainWindow.ViewPort1.WirePlaneEditMode.IsChecked = false;
            var sr = new StreamReader(fileName);
            var wire = JsonConvert.DeserializeObject<WireData>(sr.ReadToEnd());
            sr.Close();
            sr.Dispose();
            var builder = new TheModelBuilder(arch + "Wire", arch, TheModel.ModelTypes.Wire);

            var visual = new WireGalronexVisual3D(0, builder.TheModel, mainWindow.ViewPort1, null, arch);
            // SaveWire writes any arch into the UpperWire field, so that field is read here
            // whatever arch is being loaded.
            visual.LoadManipulatorsFromArchWireData(wire.UpperWire);
            AddGalronexVisual(builder.AddVisualGetFinalTheModel(visual));


            Update();
        }

 
 

        /// <summary>
        /// Removes one arch's wire visuals in two passes: first the direct children of Model, then
        /// the wire visuals still listed in AllVisuals.
        /// </summary>
        public void RemoveWires(TheModel.Arches arch)
        {
            var toRemoveList =
                Model.Children.Where(
                    p =>
                        p is WirePlaneGalronexVisual3D || p is WireManipulatorVisual3D || p is ArchWireVisual3D ||
                        p is WireGalronexVisual3D || p is CombinedManipulator).ToList();
            Transform3D transform = null;
            foreach (var wirevisual3D in toRemoveList)
            {
                // Children that are not GalronexVisual3D have no parent model to check and are
                // removed from the scene whatever arch is given.
                var visual = wirevisual3D as GalronexVisual3D;
                if (visual != null)
                {




                    if (wirevisual3D is WireGalronexVisual3D && transform == null)
                    {
                        transform = (wirevisual3D as WireGalronexVisual3D).Plane.Transform;
                    }



                    // A wire of the given arch loses its model from FileList and is disposed when
                    // it implements IDisposable.
                    if (visual.ParentTheModel.Arch == arch)
                    {
                        FileList.Models.Remove(visual.ParentTheModel);
                        (wirevisual3D as IDisposable)?.Dispose();
                    }


                    // Wires of the other arch stay in the scene.
                    if (visual.ParentTheModel.Arch != arch)
                        continue;
                }




                Model.Children.Remove(wirevisual3D);
            }

            // The query is materialized first because the loop changes FileList.Models; the arch
            // filter is already applied here.
            var wireVisual3Ds = (from p in AllVisuals where (p is WirePlaneGalronexVisual3D || p is WireGalronexVisual3D) && p.ParentTheModel.Arch == arch select p).ToList();
            foreach (var wirevisual3D in wireVisual3Ds)
            {

                if (wirevisual3D is WireGalronexVisual3D && transform == null)
                {
                    transform = (wirevisual3D as WireGalronexVisual3D).Plane.Transform;
                }
                if (wirevisual3D.ParentTheModel.Arch == arch)
                {
                    FileList.Models.Remove(wirevisual3D.ParentTheModel);
                }

                (wirevisual3D as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// Writes one arch's wire to "WirePoints" plus the arch name with a .txt ending in the
        /// case's AViewer temp folder; the folder is not created here and must already exist.
        /// </summary>
        public void SaveWire(TheModel.Arches arch)
        {
            var visual =
                   AllVisuals.OfType<WireGalronexVisual3D>().FirstOrDefault(
            p => p.ParentTheModel.Arch == arch);
            if (visual == null)
                return;
            // The manipulator selections are lazy, so their centers are read when the object is
            // serialized just below.
            var wire = new WireData
            {
                Name = "WirePoints" + arch,
                UpperWire = new ArchWireData
                {
                    LeftManipulators =
                        visual.LeftManipulators.Select(p => p.OriginalTransformCenter),
                    RightManipulators =
                        visual.RightManipulators.Select(p => p.OriginalTransformCenter),
                    PlaneTransform = visual.Plane.Transform.Value
                }
            };
            dynamic json = JsonConvert.SerializeObject(wire);

            string path = Path.GetTempPath() + @"\AViewer\" + mainWindow.caseid + @"\";
            var sw = new StreamWriter(path + wire.Name + ".txt");

            sw.Write(json);
            sw.Close();
        }

        public List<ArchWirePointJson> ArchWirePoints { get; set; } = new List<ArchWirePointJson>();
        public List<ArchWirePointJson> ArchWirePointsLower { get; set; } = new List<ArchWirePointJson>();

        /// <summary>
        /// The point of the upper arch plane the wire points are measured from; null while no wire plane is loaded.
        /// </summary>
        public Point3D? highPoint => UpperWirePlane?.Center;

        /// <summary>
        /// Takes the points of both arch wires again, with the arch plane's normal and their distance from the plane
        /// (through the given point for the upper arch, through its own plane's center for the lower one).
        /// </summary>
        public void ApplyNormalToPlane(Point3D? planePoint)
        {
            // A step of 1 takes every path point; the upper wire is measured from the given point,
            // the lower one always from its own plane's center.
            ArchWirePoints = GetArchWirePoints(TheModel.Arches.Upper, planePoint, 1);
            ArchWirePointsLower = GetArchWirePoints(TheModel.Arches.Lower, null, 1);
        }

        /// <summary>
        /// Every step-th point of both arch wires and each arch plane's point (null where an arch has no wire); refresh redraws the wires first.
        /// </summary>
        public async Task<CloudResult> FindWirePoints(bool refresh, int step)
        {
            // Nothing is awaited, so the method runs synchronously and returns an already
            // completed task.
            if (refresh)
            {
                foreach (var wire in AllVisuals.OfType<WireGalronexVisual3D>())
                    wire.RefreshWire();
            }

            var upper = GetArchWirePoints(TheModel.Arches.Upper, null, step);
            var lower = GetArchWirePoints(TheModel.Arches.Lower, null, step);
            return new CloudResult
            {
                ArchWirePoint = upper.Count > 0 ? upper : null,
                ArchWirePointLower = lower.Count > 0 ? lower : null,
                ArchPlanePoint3D = UpperWirePlane?.Center,
                ArchPlanePoint3DLower = LowerWirePlane?.Center
            };
        }

        /// <summary>
        /// Takes every step-th point of the arch's first wire, each with the plane's unit normal
        /// and its signed distance along that normal from origin; without a wire or tube the list
        /// is empty, and step must be at least 1.
        /// </summary>
        private List<ArchWirePointJson> GetArchWirePoints(TheModel.Arches arch, Point3D? planePoint, int step)
        {
            var points = new List<ArchWirePointJson>();
            var wire = AllVisuals.OfType<WireGalronexVisual3D>().FirstOrDefault(p => p.ParentTheModel.Arch == arch);
            if (wire?.Drawer?.Tube == null)
                return points;

            var normal = wire.Plane.GetPlaneVector3D();
            // Normalizing makes the dot product below a true distance, e.g. normal (0,0,2) becomes
            // (0,0,1).
            normal.Normalize();
            var origin = planePoint ?? wire.Plane.Center;
            for (var i = 0; i < wire.Drawer.Tube.Path.Count; i += step)
            {
                var point = wire.GetPointInWireByIndex(i);
                // With origin (0,0,3) and normal (0,0,1), point (1,2,5) gets Value 2, and a point
                // below the plane gets a negative one.
                points.Add(new ArchWirePointJson { Point3D = point, Normal = normal, Value = Vector3D.DotProduct(point - origin, normal) });
            }
            return points;
        }

        /// <summary>
        /// Aligns the bracket of each tooth that has one; torque follows each alignment unless
        /// attachToPointOnly is set.
        /// </summary>
        public void AlignAllTeethToWire(bool onlyBrackets = false, bool attachToPointOnly = false)
        {
            // MoveTo(100) runs before any bracket is touched.
            MoveTo(100);
            foreach (var tooth in Tooths.Where(item => item.MyBracket != null))
            {
                tooth.MyBracket.AlignToWire(onlyBrackets, attachToPointOnly);
                if (attachToPointOnly)
                    continue;
                tooth.MyBracket.ApplyTorque();
            }
        }

        /// <summary>
        /// Applies torque to every bracket in Brackets, whether or not it is coupled to a tooth.
        /// </summary>
        public void ApplyTorque()
        {
            MoveTo(100);
            foreach (var bracket in Brackets)
            {                
                bracket.ApplyTorque();
             
            }
        }

        


        /// <summary>
        /// Posts both arch wires as a new setup; it needs at least two wire visuals and reports the
        /// failure and returns false with fewer.
        /// </summary>
        public async Task<bool> SaveWires(bool toFile = false, bool showSuccessMessage = true)
        {
            try
            {

                var wire =
                    AllVisuals.OfType<WireGalronexVisual3D>().Where(p => p != null).ToArray();
                if (wire.Length == 0)
                {
                    MessageBox.Show("This model not designed for wire but choose wire system.", "Save Error!");
                    return false;
                }
                if (wire.Length == 1)
                {
                    MessageBox.Show("Both arches need a wire to save the wires.", "Save Error!");
                    return false;
                }
                // Each query takes the first wire of the named arch; when that arch has no wire
                // the result is null.
                var left = (from w in wire where w.ParentTheModel.Arch == TheModel.Arches.Upper select w.LeftManipulators.Select(p => p.OriginalTransformCenter)).FirstOrDefault();
                var right = (from w in wire where w.ParentTheModel.Arch == TheModel.Arches.Upper select w.RightManipulators.Select(p => p.OriginalTransformCenter)).FirstOrDefault();
                var leftl = (from w in wire where w.ParentTheModel.Arch == TheModel.Arches.Lower select w.LeftManipulators.Select(p => p.OriginalTransformCenter)).FirstOrDefault();
                var rightl = (from w in wire where w.ParentTheModel.Arch == TheModel.Arches.Lower select w.RightManipulators.Select(p => p.OriginalTransformCenter)).FirstOrDefault();
                // Only a checked maxilla box selects Maxilla; unchecked or indeterminate both give
                // Mandible.
                var ma = mainWindow.control.MaxillaCb.IsChecked;
                var man = mainWindow.control.MandibleCb.IsChecked;
                var transform = (from w in wire where w.ParentTheModel.Arch == TheModel.Arches.Upper select w.Plane.Transform.Value).FirstOrDefault();
                var transformLower = (from w in wire where w.ParentTheModel.Arch == TheModel.Arches.Lower select w.Plane.Transform.Value).FirstOrDefault();

                var wireData = new WireData
                {
                    Name = GalronexStrings.WirePoints,

                    UpperWire = new ArchWireData
                    {
                        LeftManipulators = left,
                        RightManipulators = right,
                        PlaneTransform = transform

                    },
                    LowerWire = new ArchWireData
                    {
                        LeftManipulators = leftl,
                        RightManipulators = rightl,
                        PlaneTransform = transformLower

                    },
                    MaxillaMandible =
                        ma == true ? TheModel.Arches.Maxilla : TheModel.Arches.Mandible
                };


                var currSetupName = LastSetupName;
                // Without a setup list a new one is made and numbering restarts from the first
                // setup.
                if (wireData.SetupList == null)
                {
                    wireData.SetupList = new Dictionary<string, ArchWireData>();
                    currSetupName = GalronexStrings.Setup + "1";
                }
                // Increments the number after the first space, e.g. a current name "Setup 3" gives
                // 4 appended to the setup prefix; a name without a numeric second word throws into
                // the outer catch.
                var newSetupName = GalronexStrings.Setup + ((int.Parse(currSetupName.Split(' ')[1])) + 1);


                wireData.SetupList.Add(newSetupName, new ArchWireData
                {
                    LeftManipulators = left,
                    RightManipulators = right,
                    PlaneTransform = transform,

                });

                // The lower arch is stored under the same setup name plus the lower suffix, so
                // each setup adds two entries.
                wireData.SetupList.Add(newSetupName + GalronexStrings.Lower, new ArchWireData
                {
                    LeftManipulators = leftl,
                    RightManipulators = rightl,
                    PlaneTransform = transformLower,

                });

                // Name, version and title advance before the request is sent, so they move on even
                // if the save later fails.
                LastSetupName = newSetupName;
                mainWindow.CurrVersion = (int.Parse(newSetupName.Split(' ')[1]));
                mainWindow.Title = GalronexStrings.Revision + mainWindow.CurrVersion;











                var httpClient = new GalronexApiHttpClient();

                await
                    httpClient.PostAsJsonAsync($"/api/BigData/DynamicBigData?tablename={GalronexStrings.WirePoints}&uniqueid={mainWindow.caseid}", wireData)
                        .ContinueWith((postTask) =>
                        {
                            // With no connection the continuation throws; awaiting it rethrows
                            // into the outer catch, which shows the message and returns false.
                            if (postTask.IsFaulted)
                            {
                                
                                throw new HttpRequestException("Neighter Main Nor TempMain Server Available !! Save not done !!");
                            }
                            try
                            {
                                // An error status is caught just below and shown as a failed save,
                                // while the method still returns true.
                                postTask.Result.EnsureSuccessStatusCode();


                                // This second post is started but not awaited, and its result is
                                // not checked.
                                httpClient.PostAsJsonAsync(
                                    $"api/tooth/OrthodonticSetup?isuploadsetup={true}&toFile={toFile}",
                                    new OrthodonticSetupViewModel
                                    {
                                        OrthodonticSetups = new List<OrthodonticSetup>()
                                        {
                                            new OrthodonticSetup()
                                            {
                                                // The file type sent depends on whether the save
                                                // targets a file.
                                                FileType = toFile ? "AViewer" : "AlignerViewer",
                                                CaseId = mainWindow.caseid,
                                                MaxillaMandible = ma == true ? "Maxilla" : "Mandible",
                                                Variables = mainWindow.PropertiesViewModel.UpdateVariables(),
                                                Name = $"{newSetupName}"
                                            }
                                        }
                                    });

                                // The continuation is not on the UI thread, so the aligner
                                // selection is cleared through the dispatcher.
                                mainWindow.Dispatcher.Invoke((Action)delegate
                                {
                                    mainWindow.AlignerPanel.AlignerTeeth.SelectedIndex = -1;
                                });
                                if (showSuccessMessage)
                                    MessageBox.Show(GalronexStrings.SaveSuccess + Environment.NewLine + " " + LastSetupName,
                                    GalronexStrings.SuccessTitle);
                            }
                            catch (Exception exc)
                            {
                                MessageBox.Show($"{GalronexStrings.SaveFailed}" + Environment.NewLine + $" {exc.Message}",
                                    GalronexStrings.ErrorTitle);
                            }
                        });
                return true;
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message);
            }

            return false;
        }

        /// <summary>
        /// Links a tooth and a bracket both ways through their backing fields, shows both and marks
        /// the bracket coupled; a null on either side changes nothing.
        /// </summary>
        public void CoupleToothAndBracket(ToothGalronexVisual3D tooth, BracketGalronexVisual3D bracket)
        {

            if (tooth == null || bracket == null) return;
            tooth._myBracket = bracket;
            bracket._myTooth = tooth;
            tooth.Show();
            bracket.Show();
            bracket.Coupled = true;
        }


        /// <summary>
        /// Runs the ALB save on a background task; the returned flag only says whether the user
        /// cancelled, while the save result goes to SaveSucceed.
        /// </summary>
        public async Task<bool> SaveAlbFile()
        {
            return await Task.Factory.StartNew(() =>
            {
                // A tooth counts as not cut while its strip stage is -1 or it lacks original
                // geometry or a tag visual.
                if (
                    AllVisuals.OfType<ToothGalronexVisual3D>()
                        .Count(item => item.StripStage == -1 || item.OriginalGeometry == null || item.TagVisual == null) > 0)
                {
                    // The task is off the UI thread, so the confirmation is shown through the
                    // dispatcher; Cancel stops the save and marks it failed.
                    if (
                        mainWindow.Dispatcher.Invoke(() => System.Windows.MessageBox.Show("There are teeth that have not been cut.", "ErrorsTolorate",
                            MessageBoxButton.OKCancel)) == MessageBoxResult.Cancel)
                    {
                        mainWindow.SaveSucceed = false;
                        return false;
                    }
                }

                // When pausing fails the method returns true without saving and leaves SaveSucceed
                // as it was.
                if (!Pause())
                    return true;
                mainWindow.IsBusy = true;
                try
                {
                    // SaveAlbFileBk reads the controls and the visuals: it runs on the UI thread while this task waits for it.
                    mainWindow.SaveSucceed = mainWindow.Dispatcher.Invoke(SaveAlbFileBk).Result;
                }
                finally
                {
                    // Resume and the busy flag are reset even when the save throws.
                    Resume();
                    mainWindow.IsBusy = false;
                }
                return true;
            });

        }

        /// <summary>
        /// Builds the case file path from the first tooth's model path, or from the case's temp
        /// folder when that folder exists, then writes or picks the ALB file, marks fixed
        /// attachments and uploads it; it needs at least one tooth and a rooted model path.
        /// </summary>
        public async Task<bool> SaveAlbFileBk()
        {
            var modelName = "";
            // The cast throws if the maxilla box is indeterminate.
            if ((bool)mainWindow.control.MaxillaCb.IsChecked)
            {
                modelName = TheModel.Arches.Maxilla.ToString();
            }
            else
            {
                modelName = TheModel.Arches.Mandible.ToString();
            }

            var path = AllToothVisual3Ds.First().ParentTheModel.Path;
            if (Path.IsPathRooted(path) == false)
                return false;

            path = Path.GetDirectoryName(path) + GalronexStrings.Slash;



            var d = GalronexHelpers.GetFolderLocation(GalronexFolderTypes.AVieerTempCaseFilesFolder, mainWindow.caseid);
            if (!string.IsNullOrEmpty(d) && Directory.Exists(d))
            {
                path = d + GalronexStrings.Slash;
            }



            // The model name and unit suffix are added only when the folder exists, e.g. a maxilla
            // model in inches ends in the maxilla name plus the inch suffix.
            if (Directory.Exists(path))
            {
                var tm = AllToothVisual3Ds.First().ParentTheModel;
                if (tm.UnitType == global::Modeling.Model.UnitTypes.Inch)
                {
                    path += modelName + GalronexStrings.In;
                }
                else
                {
                    path += modelName + GalronexStrings.Mm;
                }
            }


            // Only teeth that are sectioned or lack original geometry or a tag visual are written.
            var teeth =
                   AllVisuals.OfType<ToothGalronexVisual3D>()
                       .Where(item => item.StripStage == ModelStatus.Section || item.OriginalGeometry == null || item.TagVisual == null)
                       .ToList();


            AlignerPanelManager.CleanToothTrees(teeth);




            // Deleting first also lets the File.Copy below succeed, since that copy does not
            // overwrite.
            if (File.Exists(path + GalronexStrings.Extension))
            {
                File.Delete(path + GalronexStrings.Extension);
            }

            bool fileToLoad = false;
            bool toForceAligner = false;
            bool uploadToServer = false;


            // In this mode an existing aligner file in the folder is used instead of writing the
            // teeth.
            if (mainWindow.IsVorticoSmileOn == true)
            {
                var file = Directory.GetFiles(path);
                foreach (var properFile in file)
                {
                    if (properFile.EndsWith(GalronexStrings.Align))
                    {
                        fileToLoad = true;
                        File.Copy(properFile, path + GalronexStrings.Extension);
                        var linesToRead = File.ReadLines(path + GalronexStrings.Extension).ToList();
                        // An ordinal compare of the file's first line with a header line: lower
                        // means the file must be read again by the agent before upload, otherwise
                        // it also goes to the done folder.
                        if (String.CompareOrdinal(linesToRead.First(), $"FORMATU{GalronexStrings.Space}VERSION  : 1.0") < 0)
                        {
                            fileToLoad = true;
                            toForceAligner = true;
                        }
                        else
                        {
                            uploadToServer = true;
                        }
                        // Only the first matching file in the folder is used.
                        break;
                    }
                }
                if (fileToLoad == false)
                {
                    SaveAlb(path, modelName, teeth, true);
                }
            }
            else
            {
                SaveAlb(path, modelName, teeth, true);
            }





            // Only a file that was copied and not forced is sent to the done folder.
            await uploadToDone(fileToLoad ? path + GalronexStrings.Extension : null, uploadToServer);
            // A backup file, when present, is moved to the case file name.
            if (File.Exists(path + GalronexStrings.BakExtension))
                File.Move(path + GalronexStrings.BakExtension, path + GalronexStrings.Extension);


            if (!File.Exists(path + GalronexStrings.Extension))
                return false;


            // Only runs on a file that exists, which the check above ensures.
            detectFixedAttachmentBA(path + GalronexStrings.Extension);

            // The agent starts with an empty points dictionary and reads the module from the ALB
            // file just written or copied.
            var ocaAgent = new OrthoCad_For_Align(new TeethPointsDict(), mainWindow.caseid, ModelType.Aligner);
            ocaAgent.GetModuleViewer(true, ocaAgent.GetModuleFromAlb(path + GalronexStrings.Extension));

            return await OcaAgentUpload(path, ocaAgent, toForceAligner);
        }

        /// <summary>
        /// Writes the teeth as an ALB case (path + extension), the JSON that LoadAlbModels reads back;
        /// transformed writes each tooth where it stands now instead of where it was loaded.
        /// </summary>
        public void SaveAlb(string path, string modelName, List<ToothGalronexVisual3D> teeth, bool transformed)
        {
            // Each tooth becomes one entry holding its ids, a copy of its model's naming data and
            // its mesh.
            var galronexCase = new ALB.GalronexCase { CaseId = mainWindow.caseid, Files = new List<ALB.AlbFile>() };
            foreach (var tooth in teeth)
            {
                var mesh = tooth.Geometry;
                galronexCase.Files.Add(new ALB.AlbFile
                {
                    Index = tooth.Index,
                    ObjectId = tooth.ObjectId,
                    MyObject = tooth.MyBracket?.ObjectId,
                    ParentTheModel = new TheModel
                    {
                        Name = modelName,
                        Arch = tooth.ParentTheModel.Arch,
                        ModelType = tooth.ParentTheModel.ModelType,
                        Section = tooth.ParentTheModel.Section,
                        Version = tooth.ParentTheModel.Version
                    },
                    Geometry = new MainWindow.GalronexGeometry
                    {
                        Positions = transformed ? new Point3DCollection(mesh.Positions.Select(p => tooth.FinalTransform3D.Transform(p))) : mesh.Positions,
                        Normals = mesh.Normals,
                        Triangles = mesh.TriangleIndices
                    }
                });
            }
            // Any file already at that path is overwritten.
            File.WriteAllText(path + GalronexStrings.Extension, JsonConvert.SerializeObject(galronexCase));
        }

        /// <summary>
        /// Marks in a saved ALB case the teeth that carry an attachment fixed from the first stage: their file gets the attachment's catalog file.
        /// An aligner file of the old text format is left as it is.
        /// </summary>
        public void detectFixedAttachmentBA(string albPath)
        {
            var text = File.ReadAllText(albPath);
            if (!text.TrimStart().StartsWith("{"))
                return;

            var galronexCase = JsonConvert.DeserializeObject<ALB.GalronexCase>(text);
            // For each tooth only an attachment starting at stage 0 counts, matched by object id;
            // teeth without one keep the catalog id they were read with.
            foreach (var albFile in galronexCase.Files)
            {
                var attachment = VsiList.OfType<AttachmentVsiVisual>().FirstOrDefault(p => p.StartStage == 0 && p.MyTooth.ObjectId == albFile.ObjectId);
                if (attachment != null)
                    albFile.CatalogId = attachment.File;
            }
            // The whole case is written back to the same path.
            File.WriteAllText(albPath, JsonConvert.SerializeObject(galronexCase));
        }

        /// <summary>
        /// Sends the saved ALB case to the cloud; a forced (old-format) aligner file is read again by the OrthoCad agent first.
        /// True when the upload succeeded.
        /// </summary>
        public async Task<bool> OcaAgentUpload(string path, OrthoCad_For_Align agent, bool force)
        {
            // A forced file is read again by the agent before the upload; the result is the cloud
            // upload's own result.
            var albPath = path + GalronexStrings.Extension;
            if (force)
                agent.GetModuleViewer(true, agent.GetModuleFromAlb(albPath));
            return await cloudHelper.UploadFileToCloud(albPath);
        }

        /// <summary>
        /// Uploads an aligner file found for the case to the cloud's "done" folder when it is current enough to be sent.
        /// </summary>
        public async Task uploadToDone(string file, bool uploadToServer)
        {
            // Both a file and the upload flag are needed; otherwise nothing is sent.
            if (file != null && uploadToServer)
                await cloudHelper.UploadFileToCloud(file, "done");
        }

        /// <summary>
        /// Cuts the stripper's two teeth at the box's two X faces after resizing the box to
        /// stripValue; it returns stripValue as given.
        /// </summary>
        public double StripTeeth(Stripper stripper, double stripValue, bool minimalStrip)
        {
            // The unstripped geometry is kept only on the first strip, so repeated strips can
            // still refer to the original shape.
            if (stripper.Tooth1.OriginalGeometry == null)
            {
                stripper.Tooth1.OriginalGeometry = stripper.Tooth1.Content.ToGeometryModel3D().Geometry;
            }

            if (stripper.Tooth2.OriginalGeometry == null)
            {
                stripper.Tooth2.OriginalGeometry = stripper.Tooth2.Content.ToGeometryModel3D().Geometry;
            }

            // Stage -1 marks a tooth as not cut, which SaveAlbFile checks before saving.
            stripper.Tooth1.StrippedGeometry = null;
            stripper.Tooth1.StripStage = -1;
            stripper.Tooth2.StrippedGeometry = null;
            stripper.Tooth2.StripStage = -1;
            stripper.ChangeBoxSize(stripValue);

            var normal = new Vector3D(1, 0, 0);
            // Transforming a vector ignores the translation part, so the normal follows only the
            // box's rotation and scale.
            normal = stripper.Visual3D.Transform.Transform(normal);
            // The face lies half the box size from its center along local X, e.g. center (0,0,0)
            // and size 0.4 give (0.2,0,0) before the box transform.
            var planePoint =
                stripper.Visual3D.Transform.Transform(new Point3D(stripper.Center.X + stripper.Size / 2,
                    stripper.Center.Y, stripper.Center.Z));
            // IsRightSideOf decides which tooth is cut at the +X face and which at the -X face.
            Strip(stripper.Tooth1.IsRightSideOf(stripper.Tooth2) ? stripper.Tooth1 : stripper.Tooth2, planePoint,
                normal, minimalStrip);

            normal = new Vector3D(-1, 0, 0);
            normal = stripper.Visual3D.Transform.Transform(normal);
            planePoint =
                stripper.Visual3D.Transform.Transform(new Point3D(stripper.Center.X - stripper.Size / 2,
                    stripper.Center.Y, stripper.Center.Z));
            Strip(stripper.Tooth1.IsRightSideOf(stripper.Tooth2) ? stripper.Tooth2 : stripper.Tooth1, planePoint,
                normal, minimalStrip);

            return stripValue;
        }

        /// <summary>
        /// Cuts one tooth with the plane through center with the given normal; a full strip
        /// replaces the shown mesh, while a minimal strip only recomputes the contact mesh.
        /// </summary>
        private void Strip(ToothGalronexVisual3D tooth, Point3D center, Vector3D vector, bool minimalStrip)
        {
            try
            {
                // The backup is taken once, before any cut.
                if (tooth.BackupGeometry == null)
                {
                    tooth.BackupGeometry = tooth.Content.ToGeometryModel3D().Geometry;
                }

                MeshGeometry3D sourceMesh;
                if (!minimalStrip)
                {
                    sourceMesh = tooth.Geometry;
                }
                else
                {
                    // A minimal strip always restarts from a fresh copy of the backup contact
                    // mesh, so cuts do not pile up.
                    tooth.ContactPositions = new MeshGeometry3D
                    {
                        Positions = new Point3DCollection(tooth.ContactPositionsBk.Positions),
                        TriangleIndices = new Int32Collection(tooth.ContactPositionsBk.TriangleIndices)
                    };
                    sourceMesh = tooth.ContactPositions;
                }

                // The plane is in world space, so the positions are moved into world space first;
                // only positions are transformed, hence triangles and normals are copied over.
                var worldModel = Visual3DHelper.TransformGeometry(sourceMesh.Positions.ToList(), tooth.FinalTransform3D);
                worldModel.Geometry.ToMeshGeometry3D().TriangleIndices = sourceMesh.TriangleIndices;
                worldModel.Geometry.ToMeshGeometry3D().Normals = sourceMesh.Normals;

                // The cut mesh and the uncut world mesh then go through MeshPlaneCut with the same
                // plane.
                var cutMesh = MeshGeometryHelper.Cut(worldModel.Geometry.ToMeshGeometry3D(), center, vector);
                var cappedMesh = GalronexHelpers.MeshPlaneCut(cutMesh, worldModel.Geometry.ToMeshGeometry3D(),
                    new Plane3D(center, vector));

                // The inverse transform brings the result back into the tooth's own space,
                // matching its other geometry.
                worldModel = Visual3DHelper.TransformGeometry(cappedMesh.Positions.ToList(),
                    (Transform3D)tooth.FinalTransform3D.Inverse);
                worldModel.Geometry.ToMeshGeometry3D().TriangleIndices = cappedMesh.TriangleIndices;
                worldModel.Geometry.ToMeshGeometry3D().Normals = cappedMesh.Normals;

                // Only a full strip changes the shown mesh and marks the tooth as sectioned.
                if (!minimalStrip)
                {
                    tooth.Content.ToGeometryModel3D().Geometry = worldModel.Geometry.ToMeshGeometry3D();
                    tooth.StrippedGeometry = worldModel.Geometry.ToMeshGeometry3D();
                    tooth.StripStage = ModelStatus.Section;
                }

                tooth.ContactPositions = worldModel.Geometry.ToMeshGeometry3D();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Places a stripping box between two teeth with a manipulator that moves it; returns null
        /// when either tooth has no axis transform.
        /// </summary>
        public Stripper AddStripper(ToothGalronexVisual3D tooth1, ToothGalronexVisual3D tooth2, Point3D? savedCenter)
        {

            var meshBuilder = new MeshBuilder();

            var tooth1Transform = tooth1.GetAxisTransform3D();

            if (tooth1Transform == null)
                return null;


            // The inverse axis transform puts the positions into the tooth's axis frame, where the
            // lowest and highest Z give the tooth's two ends.
            var tooth1MyGeomModel = Visual3DHelper.TransformGeometry(tooth1.Geometry.Positions.ToList(), (Transform3D)tooth1Transform.Inverse);
            var tooth1GeomPoints = tooth1MyGeomModel.Geometry.ToMeshGeometry3D().Positions;

            var tooth2Transform = tooth2.GetAxisTransform3D();

            if (tooth2Transform == null)
                return null;


            var tooth2MyGeomModel = Visual3DHelper.TransformGeometry(tooth2.Geometry.Positions.ToList(), (Transform3D)tooth2Transform.Inverse);
            var tooth2GeomPoints = tooth2MyGeomModel.Geometry.ToMeshGeometry3D().Positions;


            // Each end goes back through the axis transform and then the final transform, so all
            // four ends are in world space.
            var tooth1Left =
                tooth1.FinalTransform3D.Transform(tooth1Transform.Value.Transform(tooth1GeomPoints.OrderBy(p => p.Z).First()));


            var tooth1Right =
                tooth1.FinalTransform3D.Transform(tooth1Transform.Value.Transform(tooth1GeomPoints.OrderByDescending(p => p.Z).First()));


            var tooth2Left =
                tooth2.FinalTransform3D.Transform(tooth2Transform.Value.Transform(tooth2GeomPoints.OrderBy(p => p.Z).First()));


            var tooth2Right =
                tooth2.FinalTransform3D.Transform(tooth2Transform.Value.Transform(tooth2GeomPoints.OrderByDescending(p => p.Z).First()));


            // Starts from the left-left pair and keeps the closest of the four end pairs, e.g.
            // distances LL 3, LR 1, RL 2, RR 4 keep LR.
            var minT1 = tooth1Left;
            var minT2 = tooth2Left;

            if (tooth1Left.DistanceTo(tooth2Right) < minT1.DistanceTo(minT2))
            {
                minT1 = tooth1Left;
                minT2 = tooth2Right;
            }


            if (tooth1Right.DistanceTo(tooth2Left) < minT1.DistanceTo(minT2))
            {
                minT1 = tooth1Right;
                minT2 = tooth2Left;
            }

            if (tooth1Right.DistanceTo(tooth2Right) < minT1.DistanceTo(minT2))
            {
                minT1 = tooth1Right;
                minT2 = tooth2Right;
            }


            var newCenter = minT1.GetCenterPoint3D(minT2);


            // A saved center restores an earlier box position in place of the computed midpoint.
            if (savedCenter!=null)
                newCenter = savedCenter.Value;


            // The box is 0.5 by 10 by 10 at the center and is shrunk to 0.05 by ChangeBoxSize
            // below.
            meshBuilder.AddBox(newCenter, 0.5, 10, 10);
            var ourBox = meshBuilder.ToModelVisual3D(MaterialHelper.CreateMaterial(Colors.AliceBlue, 0.3));
            mainWindow.ViewPort1.CuttingPlaneChildrens.Add(ourBox);


            // Y translation is switched off, and the manipulator's transform drives the box
            // through Bind.
            var manip = new CombinedManipulator()
            {
                CanTranslateY = false,
                TargetTransform = ourBox.Transform,
                Pivot = newCenter,
                Diameter = 10,
                InnerDiameter = 8,
                Position = newCenter
            };
            manip.translateXManipulator.Length = 10;
            manip.translateYManipulator.Length = 10;
            manip.translateZManipulator.Length = 10;

            manip.translateXManipulator.Diameter = 0.5;
            manip.translateYManipulator.Diameter = 0.5;
            manip.translateZManipulator.Diameter = 0.5;
            manip.Bind(ourBox);
            mainWindow.ViewPort1.CuttingPlaneChildrens.Add(manip);


            var edge = new Stripper()
            {
                Visual3D = ourBox,
                CombinedManipulator = manip,
                Size = 0.5,
                ParentVisual = mainWindow.ViewPort1.CuttingPlaneChildrens,
                Center = newCenter,
                Tooth1 = tooth1,
                Tooth2 = tooth2
            };
            edge.ChangeBoxSize(0.05);

            // The stripper is kept in Strippers for later use.
            Strippers.Add(edge);

            return edge;
        }

        /// <summary>
        /// Shows the bracket checkbox and turns bracket display on when any bracket visual exists;
        /// it never hides them.
        /// </summary>
        public void InitializeControls()
        {
            if (AllVisuals.Any(p => p is BracketGalronexVisual3D))
            {
                mainWindow.control.ShowBracketsCb.Visibility = Visibility.Visible;
                ModelStatus.ShowBrackets = true;
            }
        }
    }
}
