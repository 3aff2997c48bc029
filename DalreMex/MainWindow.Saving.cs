/*
 * Approves a case, requests a revision, and saves or exports case data from the main window.
 * Approval and revision first show a SignOrder dialog locked to the current user. When the dialog
 * closes with a confirmed result, they save revisions and call CaseServiceClient. The save
 * handlers serialize a DynamicObject keyed by caseid to JSON and post it to the BigData endpoint.
 * The STL export walks each aligner stage, pointing the view model at that stage before writing
 * files, and the shared measureExporter field must be assigned before ExportActuals or ExportSetup
 * use it.
 */
using DalreMex.Aligners;
using DalreMex.CaseService;
using DalreMex.Extensions;
using DalreMex.Helpers;
using DalreMex.Modeling;
using DigitalRune.Geometry;
using HelixToolkit.Wpf;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using Transform3DGroup = System.Windows.Media.Media3D.Transform3DGroup;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Quaternion = System.Windows.Media.Media3D.Quaternion;
using System.Windows.Shapes;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Timer = System.Timers.Timer;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;
using TorviLio;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;
using DalreMex.Properties;

namespace DalreMex
{
    public partial class MainWindow : Window
    {
        internal async Task FinalApproveBTN_Click(object sender, RoutedEventArgs e)
        {
            // The user box is filled with userid and disabled, so the signer can only type a
            // password.
            var so = new SignOrder {UserTB = {Text = userid, IsEnabled = false}};
            // A marker file in the temp folder turns the survey off: when it is absent, the survey
            // box starts checked.
            if (!File.Exists(Path.GetTempPath()+"noarcadsurvey"))
                so.SurveyCb.IsChecked = true;
            // The work runs in the dialog's async Closed handler, so the task this method returns
            // does not wait for the save and the service calls that follow the handler's first
            // await.
            so.Closed += async (x, xea) =>
            {
                // Only a confirmed dialog proceeds; cancelling or closing it any other way does
                // nothing.
                if (so.DialogResult == true)
                {
                    var username = so.UserTB.Text;
                    var password = so.PasswordTB.Password;
                    var cs = new CaseServiceClient();
                    // Revisions are saved before either service call, whatever that call later
                    // returns.
                    await MainViewModel.SaveRevisions();
                    // An approvalLevel of 1 approves the setup directly; any other value sends the
                    // case to GP for final approval instead.
                    if (approvalLevel == 1)
                    {
                        // Without an RX id no approval call is made, and the user gets the same
                        // refusal as a rejected approval.
                        if (rx.RXID.HasValue)
                        {
                            try
                            {
                                // A false return shows a refusal and an exception shows its
                                // message; in both cases the window stays open.
                                if (cs.ApproveSetup(caseid, rx.RXID.Value, rx.RXName, username, password))
                                {
                                    // The local ApproveSetup handler runs only after the service
                                    // has accepted the approval.
                                    ApproveSetup(sender, e);
                                    MessageBox.Show("The case have been approved for fabrication", "Approved");
                                    // When the survey box is checked, the default browser opens
                                    // the approval survey form with the case id in its query.
                                    if (so.SurveyCb.IsChecked.Value)
                                        Process.Start("https://form.jotform.com/formowner/approval-notes?CaseId=102" + caseid);
                                    // Closes this main window once approval has succeeded.
                                    Close();
                                }
                                else
                                {
                                    MessageBox.Show("This Order cannot be approved");
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                        else
                        {
                            MessageBox.Show("This Order cannot be approved");
                        }
                    }
                    else
                    {
                        try
                        {
                            // The same credentials are passed on; the window closes only when the
                            // service returns true.
                            if (cs.SendToTalvatiaGP(caseid, username, password))
                            {
                                MessageBox.Show("The case have been sent to GP for Final Approval", "Approved");
                                Close();
                            }
                            else
                            {
                                MessageBox.Show("This Order cannot be sent to GP for Final Approval");
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            };
            so.ShowDialog();
            
            
        }

        internal async void RequestRevisionBTN_Click(object sender, RoutedEventArgs e)
        {
            // At least two characters of comments are required, so a single character gets the
            // same prompt as an empty box.
            if (ApprovePanel1.RevisionCommentsTb.Text.Length > 1)
            {
                var so = new SignOrder();
                so.UserTB.Text = userid;
                so.UserTB.IsEnabled = false;
                so.Closed += async (x, xea) =>
                {
                    if (so.DialogResult == true)
                    {
                        var username = so.UserTB.Text;
                        var password = so.PasswordTB.Password;
                        var cs = new CaseServiceClient();
                        // A log file next to the executable switches the client to a named binding
                        // and a fixed service endpoint instead of the default configuration.
                        if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "TelneMex.log")))
                            cs = new CaseServiceClient("CustomBinding_CaseService", "http://caseservice.example/Services/CaseService.svc");

                        await MainViewModel.SaveRevisions();
                        // The && short-circuits, so ReviseSetup is never called when the RX id is
                        // missing, and both cases end in the same message.
                        if (rx.RXID.HasValue &&
                            cs.ReviseSetup(caseid, rx.RXID.Value,ApprovePanel1.RevisionCommentsTb.Text,rx.RXName, username, password))
                        {
                            // Button_Click_4 runs only after the service has accepted the revision
                            // request.
                            Button_Click_4(sender, e);
                            MessageBox.Show("The case have been submitted for revision", "Revision");
                            Close();
                        }
                        else
                        {
                            MessageBox.Show("This Order cannot be sent to revision");
                        }
                    }
                };
                so.ShowDialog();
            }
            else
            {
                MessageBox.Show("Please enter some revision comments");

            }
            
        }

        private async void SaveBigDataBTN_Click(object sender, RoutedEventArgs e)
        {
            var api = new GalronexApiHttpClient();
            // Posts a CloudRevisions record for this case whose data is an empty string.
            var dyobj = new DynamicObject<string>
            {
                tablename = "CloudRevisions",
                uniqueid = caseid.ToString(),
                data = ""
            };
            string json = JsonConvert.SerializeObject(dyobj);
            // Encoding.Unicode makes the request body UTF-16, and the content type carries that
            // charset.
            var content = new StringContent(json, Encoding.Unicode, "application/json");
            try
            {
                var response = await api.PostAsync("/api/BigData/DynamicBigData", content);
                // A non-success status throws here and is shown by the catch, just like a network
                // failure.
                response.EnsureSuccessStatusCode();
                System.Windows.Forms.MessageBox.Show("Finished Saving");
            }
            catch (Exception e2)
            {
                System.Windows.Forms.MessageBox.Show(e2.Message);
            }
        }

        private async void SaveWiresBTN_Click(object sender, RoutedEventArgs e)
        {
            await MainViewModel.SaveWires(true, true);
        }

        private async void SaveToothAxisBTN_Click(object sender, RoutedEventArgs e)
        {
            await SaveToothAxis(false, true, true);
        }

        /// <summary>
        /// Returns true only when the upload succeeds; every failure is shown in a message box and
        /// yields false.
        /// </summary>
        public async Task<bool> SaveToothAxis(bool includeSetups, bool showSuccessMessage, bool saveToCloud = false)
        {

            MainViewModel.DownloadingStatus = "Saving Revisions...";
            StatusTb.Text = MainViewModel.DownloadingStatus;
            // The 500 ms sleep runs on a worker thread, so the UI thread stays free to draw the
            // status text meanwhile.
            await TaskEx.Run(() =>
            {
                Thread.Sleep(500);
            });
            // Moves the version slider to its last tick and runs the section handler as if the
            // user had released it.
            VersionSlider.Value = VersionSlider.Ticks.Last();
            SectionsSlider_PreviewMouseUp(null, null);
            var api = new GalronexApiHttpClient();
            var dyobj = new DynamicObject<List<ToothAxisData>>
            {
                tablename = "ToothAxis",
                uniqueid = caseid.ToString(),
                data = new List<ToothAxisData>()
            };
            // One setup name is taken for the whole save, so every tooth records its new setup
            // under the same key.
            string newsetupname = MainViewModel.GetNewSetupName();
            // Only teeth that have an axis visual are saved.
            var toothDict = MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.AxisToothVisual != null);
            foreach (var item in toothDict)
            {
                // Copies the previous setups so the stored dictionary stays unchanged until the
                // assignment after the upload record is built. The cast throws
                // InvalidCastException if the stored object is not a Dictionary<string, Setup>.
                var ps = item.PreviousSetups != null ? new Dictionary<string, Setup>((Dictionary<string, Setup>)item.PreviousSetups) : null;
                if (ps == null)
                {
                    ps = new Dictionary<string, Setup>();
                }
                // Assigning by key replaces any setup already saved under this name. Bracket
                // fields are null without a bracket, wire info is set only for a bracket fixed to
                // the wire, and attachments are filtered to this tooth.
                ps[newsetupname] = new Setup
                {
                    ToothRevision = (Transform3DHelper.CombineTransform(item.PostTreatmentTransform, item.LastRevision).Value),
                    BracketRevision = item.MyBracket?.LastRevision.Value,
                    WireInfo = (item.MyBracket != null && item.MyBracket.FixedToWire) ? new WireInfo { NearestWirePoint = item.MyBracket.WireIndex } : null,
                    Aligners = item.Aligners.ToDictionary(alig => alig.Key,alig=>new AlignerSetup
                    {
                        Aligner = alig.Value.Transformation.Value,
                        Speed = alig.Value.Speed
                    }),
                    UserName = UserName,
                    SavedDate = DateTime.UtcNow,
                    Attachments = MainViewModel.VsiList.OfType<AttachmentVsiVisual>()
                        .Where(p => Equals(p.MyTooth, item))
                        .Select(p => new AttachmentModel
                        {
                            File = p.File,
                            Transform = p.PreTreatmentTransform3D.Value
                        })
                        .ToList(),
                    Pontic = item.IsPontic
                };
                
                // TotalPoints counts every mesh position and DistinctPoints counts unique ones.
                // For example, positions A, B, A give 3 and 2.
                dyobj.data.Add(new ToothAxisData
                {
                    Arch = item.ParentTheModel.Arch.ToString(),
                    ToothId = item.ToothId,
                    ToothIdIndex = item.ToothIdIndex,
                    TotalPoints = item.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.Count,
                    DistinctPoints = item.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.Distinct().Count(),
                    Transformation = item.AxisToothVisual.OriginalTransform3D.Value,
                    ToothCenter = item.NotTransformedCenter,
                    SetupList = (includeSetups==true)?ps:item.PreviousSetups,
                    Extracted = item.Extracted
                });
                // The tooth keeps the new setup in memory even when includeSetups is false and the
                // upload omits it.
                item.PreviousSetups = ps;

            }
            // A second pass finds each tooth again from its saved data. Bracket data is attached
            // only when a tooth is found and has a bracket.
            foreach (var tad in dyobj.data)
            {
                var item = MainViewModel.GetToothByGeometry(tad);
                if (item != null)
                {
                    if (item.MyBracket != null)
                        tad.Bracket = new BracketData
                        {
                            Quadrant = item.ForcedBracketQuadrant,
                            BracketCenter = item.MyBracket.OriginalCenter,
                            Removed = item.MyBracket.Removed,
                            Torque = item.MyBracket.Torque
                        };
                }


            }
            ViewPort1.ToothNumberingMode.IsChecked = false;
            string json = JsonConvert.SerializeObject(dyobj);
            var content = new StringContent(json, Encoding.Unicode, "application/json");
            try
            {
             
                // The outer catch handles a failed request, and the inner one handles an error
                // status code.
                var response = await api.PostAsync("/api/BigData/DynamicBigData", content);
                try
                {
                    response.EnsureSuccessStatusCode();
                    if(showSuccessMessage)
                    System.Windows.Forms.MessageBox.Show("Finished Saving");
                    return true;
                }
                catch (Exception e2)
                {
                    System.Windows.Forms.MessageBox.Show(e2.Message);
                    return false;
                }


            }
            catch (Exception e2)
            {
                System.Windows.Forms.MessageBox.Show(e2.Message);
            }

            return false;
        }

        private async void SaveAlbBTN_Click(object sender, RoutedEventArgs e)
        {
            int parsedCaseId;
            // A whole number in the revision comments box replaces caseid for this save and for
            // every later use. For example, "1234" sets caseid to 1234, while "abc" leaves it
            // unchanged.
            if (ApprovePanel1.RevisionCommentsTb.Text.Length > 0 && int.TryParse(ApprovePanel1.RevisionCommentsTb.Text, out parsedCaseId))
                caseid = parsedCaseId;
            try
            {
                await MainViewModel.SaveAlbFile();
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message);
            }

        }

        private async void SaveStlBTN_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbr = new System.Windows.Forms.FolderBrowserDialog();
            var res = fbr.ShowDialog();
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                // Files go into a subfolder named after the case id, created if it is missing.
                var folder = fbr.SelectedPath + "\\" + caseid;
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                // Stages are the teeth keys that have aligners, plus AlignerData.Count + 1,
                // de-duplicated, sorted, and capped at 20. For example, keys {1,2,3} with a Count
                // of 5 give {1,2,3,6}.
                var key = new AlignerSectionKeys
                {
                    FromTeethList = AlignersList.Select(p => p.Key)
                        .Union(new[] { MainViewModel.AlignerData.Count + 1 })
                        .OrderBy(p => p)
                        .Take(20)
                        .ToList()
                };
                var exporter2 = new StlExporter();
                // The seven extra progress steps cover the final setup, gingiva, attachments, arch
                // wire, before-wire, treated-position and closing steps.
                double total = key.FromTeethList.Count + 7;
                double counter = 0;
                foreach (var item in key.FromTeethList)
                {
                    // The post-increment shows progress before the stage and then names its file.
                    // With 4 stages, total is 11, the first stage shows 0%, and it writes
                    // Pre_1.stl.
                    LoadingProgressBar.Value = counter++ / total * 100;
                    string valueString = null;
                    string pathAndName = null;
                    await TaskEx.Run(() =>
                    {
                        // A fresh exporter is created for each export pass, and ExportActuals
                        // writes through this same instance.
                        measureExporter = new StlExporter();
                        valueString = KeyToValueString(key, item.ToString());
                        ViewPort2?.Report(valueString);
                        ViewPort1.Report(valueString);
                        pathAndName = folder + "/Pre_" + counter + ".stl";
                        ExportActuals(pathAndName, key);

                        MainViewModel.MeasureVisual.ToExport = true;

                        foreach (var model in MeasureViewModel.Models)
                        {
                            model.ToExport = true;
                        }
                    });
                    // Back on the UI thread, the measure segments are saved and the group is
                    // exported to the same path with the exporter ExportActuals used.
                    MainViewModel.TextAxis.ClearAll();
                    MeasureViewModel.SaveMeasureSegments();
                    MainViewModel.SaveMeasureSegments();
                    MeasureViewModel.Report(valueString);
                    MainViewModel.Report(valueString);
                    MainViewModel.MeasureVisual.ExportGroup(pathAndName, measureExporter);

                    // Walks every arch from Upper through Lower, which depends on the enum order.
                    // A tooth that throws InvalidOperationException is skipped.
                    for (TheModel.Arches j = TheModel.Arches.Upper; j <= TheModel.Arches.Lower; j++)
                        foreach (var geohash in MainViewModel.IdFromArch(j))
                        {
                            try
                            {
                                geohash.Item2.ToothVisual.EnsureTransformMesh();
                                MainViewModel.SetTransformedMesh(geohash.Item1, j, geohash.Item2.TransformedMesh,
                                    geohash.Item2.ToothVisual.PostTreatmentGeometry, innerSide: false);
                                var bracketvisual = geohash.Item2.ToothVisual.BracketVisual;
                                if (bracketvisual != null)
                                {
                                    bracketvisual.EnsureTransformMesh();
                                    MainViewModel.SetBracketBase3DModel(geohash.Item1, j, geohash.Item2.ToothVisual.MyBracket.TransformedMesh, castInner: false);
                                }
                            }
                            catch (InvalidOperationException)
                            {

                            }
                        }

                    await TaskEx.Run(() =>
                    {

                    

                        // When item is not a key of AlignersList, the inner loop is skipped. Each
                        // aligner key otherwise writes its own Setup{item}_{key}.stl after its
                        // measures.
                        var aligner = AlignersList.ContainsKey(item) ? AlignersList[item] : null;
                        if (aligner != null)
                        foreach (var alignerKey in aligner.Keys)
                        {

                            MainViewModel.UpdateViewModelTo(alignerKey);
                            measureExporter = new StlExporter();
                            ViewPort2?.Report(valueString);
                            ViewPort1.Report(valueString);
                            MeasureViewModel.Report(valueString);
                            MainViewModel.MeasureVisual.ToExport = true;
                            foreach (var model in MeasureViewModel.Models)
                            {
                                model.ToExport = true;
                            }
                            MainViewModel.TextAxis.ClearAll();
                            MeasureViewModel.SaveMeasureSegments(false);
                            MainViewModel.SaveMeasureSegments(false);
                            MeasureViewModel.Report(valueString);
                            MainViewModel.Report(valueString);
                            MainViewModel.MeasureVisual.ExportGroup(pathAndName, measureExporter);
                            ExportSetup(folder + "/Setup" + item + "_" + alignerKey + ".stl");
                        }
                        // Returns the view model to the stage itself and writes Pre_{counter}.stl
                        // again with a new exporter, replacing the earlier file.
                        MainViewModel.UpdateViewModelTo(item);
                        measureExporter = new StlExporter();

                        pathAndName = folder + "/Pre_" + counter + ".stl";
                        ExportActuals(pathAndName, key);
                        ViewPort2?.Report(valueString);
                        ViewPort1.Report(valueString);
                        MeasureViewModel.Report(valueString);
                        MainViewModel.MeasureVisual.ToExport = true;
                        foreach (var model in MeasureViewModel.Models)
                        {
                            model.ToExport = true;
                        }
                        MainViewModel.TextAxis.ClearAll();
                        MeasureViewModel.SaveMeasureSegments();
                        MainViewModel.SaveMeasureSegments();
                        MeasureViewModel.Report(valueString);
                        MainViewModel.Report(valueString);
                        MainViewModel.MeasureVisual.ExportGroup(pathAndName, measureExporter);
                    });


                }
                // After the loop, progress restarts at stages + 1, with one more step when the
                // thirteenth key equals 1. With 4 stages this gives 5 of 11, about 45%.
                counter = key.FromTeethList.Count + 1;
                if (key.FromTeethList.Count > 12 && key.FromTeethList[12] == 1)
                    counter++;
                MainViewModel.UpdateViewModelToFinish();
                LoadingProgressBar.Value = counter / total * 100;
                // The final setup file is numbered AlignerData.Count + 1, the same number added to
                // the stage keys.
                exporter2.ExportModelVisual3DG(folder + "/Setup" + (MainViewModel.AlignerData.Count + 1) + ".stl", MainViewModel.AllVisuals);

                counter++;
                LoadingProgressBar.Value = counter / total * 100;
                exporter2.ExportModelVisual3DG(folder + "/Gingiva.stl", MainViewModel.GetFinalBones());

                counter++;
                LoadingProgressBar.Value = counter / total * 100;
                // Gingiva is removed after Gingiva.stl is written and before attachments are
                // exported.
                MainViewModel.RemoveGingiva();
                exporter2.ExportModelVisual3DG(folder + "/Attachments.stl", AttachmentVisuals);

                counter++;
                LoadingProgressBar.Value = counter / total * 100;
                exporter2.ExportModelVisual3DG(folder + "/ArchWire.stl", new List<ModelVisual3D>() { MainViewModel.WireToothModel });
                // Only wires that are not fixed add BeforeArchWire.stl and an extra step. With 4
                // stages, progress then ends at 11 of 11; with fixed wires it ends at 10 of 11,
                // about 91%.
                if (!MainViewModel.WiresAreFixed)
                {
                    LoadingProgressBar.Value = (++counter) / total * 100;
                    var wireModel = MainViewModel.BeforeWireToothModel.Clone();
                    // The cloned wire model is applied to every tooth except key 0 before the
                    // clone is written.
                    ToothGalronexVisual3D.ApplyToVisualModels(MainViewModel.Teeth.Where(p => p.Key != 0), vis => (GeometryModel3D)wireModel);
                    exporter2.ExportModelVisual3DG(folder + "/BeforeArchWire.stl",
                        new List<ModelVisual3D> { new ModelVisual3D { Content = wireModel } });
                }
                counter++;
                LoadingProgressBar.Value = counter / total * 100;
                for (TheModel.Arches i = TheModel.Arches.Upper; i <= TheModel.Arches.Lower; i++)
                {
                    {
                        // File names use the enum name, for example UpperTreatedPosition.stl and
                        // LowerPOption0.stl.
                        exporter2.ExportModelVisual3DG(Path.Combine(folder, i + "TreatedPosition.stl"), MainViewModel[i].TreatedPosition);
                    }
                    for (int j = 0; j < MainViewModel[i].POption.Count; j++)
                    {
                        exporter2.ExportModelVisual3DG(Path.Combine(folder, i + "POption" + j + ".stl"), MainViewModel[i].POption[j]);
                    }

                }
                counter++;
                LoadingProgressBar.Value = counter / total * 100;

               
                
            }
            // The status reads Completed even when the folder dialog was cancelled.
            StatusTb.Text = "Completed";
           

        }

        /// <summary>
        /// This field is replaced before each export pass. ExportActuals, ExportSetup and
        /// ExportGroup write through whichever instance it holds, and it is null until the first
        /// export.
        /// </summary>
        private StlExporter measureExporter;

        /// <summary>
        /// The aligners of each tooth, by the tooth's index.
        /// </summary>
        private IDictionary<int, AlignersLinkedList> AlignersList =>
            MainViewModel.Teeth.Where(p => p.Value.Aligners != null).ToDictionary(p => p.Key, p => p.Value.Aligners);

        /// <summary>
        /// The second view port the export reports to; this window has none.
        /// </summary>
        internal GalronexViewPort ViewPort2;

        /// <summary>
        /// The attachments of the case, exported to Attachments.stl.
        /// </summary>
        private IEnumerable<ModelVisual3D> AttachmentVisuals => MainViewModel.AllVisuals2.OfType<AttachmentVsiVisual>();

        /// <summary>
        /// The label of one exported stage: its number out of the stages exported.
        /// </summary>
        private string KeyToValueString(AlignerSectionKeys key, string value)
        {
            // Adds the stage count after the value. For example, "3" with 4 stages gives "3/4".
            return value + "/" + key.FromTeethList.Count;
        }

        /// <summary>
        /// Writes the teeth as they stand at the current stage to one STL file.
        /// </summary>
        private void ExportActuals(string pathAndName, AlignerSectionKeys key)
        {
            // Only tooth visuals are written, through the current measureExporter.
            measureExporter.ExportModelVisual3DG(pathAndName, MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>());
        }

        /// <summary>
        /// Writes every visual of the current setup to one STL file.
        /// </summary>
        private void ExportSetup(string file)
        {
            // Writes all visuals, not just teeth, through the current measureExporter.
            measureExporter.ExportModelVisual3DG(file, MainViewModel.AllVisuals);
        }
    }
}
