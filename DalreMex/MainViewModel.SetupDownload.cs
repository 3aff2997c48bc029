/*
 * Pulls a case's saved setup data from the BigData HTTP API and applies it to the loaded scene.
 * ReceiveSetup downloads the tooth-axis records for mainWindow.caseid and picks the setup saved
 * most recently. It matches each record to a tooth visual, applies its transform, tooth id and
 * bracket coupling, and loads that setup revision on the UI thread. It then sets up the setup
 * version slider and the status text. GetListBrackets fetches bracket positions the same way into
 * BracketPositions, and RestoreAllVisuals re-shows the scene's visuals, refreshes transforms and
 * can redraw the occlusogram.
 */
#define USE_THREADS

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Aligners;
using DalreMex.Helpers;
using DalreMex.Modeling;
using TorviLio;
using System.Runtime.Serialization.Json;
using DigitalRune.Geometry;
using HelixToolkit.Wpf;
using Mindscape.Raygun4Net;
using Newtonsoft.Json;
using System.ServiceModel.Configuration;

using Color = System.Windows.Media.Color;
using ThreadingTask = System.Threading.Tasks.Task;
using LibraryColor = System.Drawing.Color;

namespace DalreMex
{
    public partial class MainViewModel : Observable
    {
        /// <summary>
        /// Requests the BracketPositions table for the current case, stores the parsed list in
        /// BracketPositions and returns it. Any failure returns null and leaves BracketPositions as
        /// it was: an HTTP error status (EnsureSuccessStatusCode throws), a network error or a JSON
        /// parse error.
        /// </summary>
        private async Task<List<BracketPositionData>> GetListBrackets()
        {
            var client = new GalronexApiHttpClient();
            try
            {
                HttpResponseMessage response = await client.GetAsync($"/api/BigData/DynamicBigData?tablename={BigDataApiEnum.BracketPositions}&uniqueid={mainWindow.caseid}");
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                
                
                try
                {
                    var result = JsonConvert.DeserializeObject<List<BracketPositionData>>(json);
                    
                    BracketPositions = result;
                    return result;
                }
                catch (Exception)
                {
                }
            }
            catch (Exception e)
            {
                
            }

            return null;
        }

        /// <summary>
        /// Receive list of teeth data with calculated transformations and preparing teeth for setup viewing
        /// </summary>
        private async void ReceiveSetup()
        {
            var client = new GalronexApiHttpClient();

            // The status text is set before the request. It goes back to the "Ready" resource
            // either at the end of the UI-thread work or in the outer catch.
            DownloadingStatus = "Loading Setup.";
            mainWindow.StatusTb.Text = DownloadingStatus;

            try
            {
                HttpResponseMessage response = await client.GetAsync($"/api/BigData/DynamicBigData?tablename={BigDataApiEnum.ToothAxis}&uniqueid={mainWindow.caseid}");
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                

                List<ToothAxisData> result;
                try
                {
                    result = JsonConvert.DeserializeObject<List<ToothAxisData>>(json);
                }
                catch (Exception ee)
                {
                    // If Newtonsoft cannot parse the payload, the same JSON is parsed again with
                    // DataContractJsonSerializer. If that also throws, the exception reaches the
                    // outer catch and only the status is reset.
                    var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json));
                    var js = new DataContractJsonSerializer(typeof(List<ToothAxisData>));
                    result = (List<ToothAxisData>)js.ReadObject(ms);
                }
                // All scene and control updates run on the UI thread. Exceptions inside this block
                // are shown by the inner MessageBox, not by the outer catch.
                mainWindow.Dispatcher.Invoke(new Action(async () =>
                {
                    try
                    {
                        TootAxisData = result;
                        // "Setup 1" is the default when the first record has no SetupList. Only
                        // the first record's SetupList picks the setup name used for every tooth
                        // below.
                        LastSetupName = "Setup 1";
                        if (TootAxisData.First().SetupList != null)
                            LastSetupName = TootAxisData.First().SetupList.OrderByDescending(p => p.Value.SavedDate).Select(p => p.Key).First();

                        // The version number is the second space-separated word of the name, so
                        // "Setup 3" gives CurrVersion 3. A name without a numeric second word
                        // throws here, which the inner catch reports.
                        mainWindow.CurrVersion = int.Parse(LastSetupName.Split(' ')[1]);

                        if (TootAxisData.First().SetupList != null)
                            if (TootAxisData.First().SetupList.ContainsKey(LastSetupName))
                                mainWindow.SelectedVersionTB.Text = string.Format("Setup: {0}\nUser: {1}\nDate: {2}", LastSetupName, TootAxisData.First().SetupList[LastSetupName].UserName,TootAxisData.First().SetupList[LastSetupName].SavedDate);

                        // A non-zero aligner count in the chosen setup switches the window into
                        // aligner mode and unchecks the wire display. A count of zero leaves both
                        // untouched.
                        var Alignercount = TootAxisData.First().SetupList != null && TootAxisData.First().SetupList[LastSetupName].Aligners != null ? TootAxisData.First().SetupList[LastSetupName].Aligners.Count() : 0;
                        if (Alignercount > 0)
                        {
                            mainWindow.Aligner = true;
                            mainWindow.ViewPort1.ShowWire.IsChecked = false;
                        }

                        foreach (var data in result)
                        {
                            // A record is matched to a tooth visual only when arch name, total
                            // point count and distinct point count all agree. Records with no
                            // match are skipped.
                            var tooth = AllVisuals.OfType<ToothGalronexVisual3D>().FirstOrDefault(p => p.ParentTheModel.Arch.ToString() == data.Arch && p.TotalPoints == data.TotalPoints && p.DistinctPoints == data.DistinctPoints);
                            if (tooth == null)
                                continue;
                            tooth.ToothApiData = data;
                            // The current section is saved and the view moved to section 0 while
                            // the stored transform and revision are applied. It is restored at the
                            // end of each iteration.
                            var cs = ModelStatus.Section;
                            MoveTo(0);
                            tooth.ShowToothAxis();
                            // The record's Transformation becomes the axis visual's original
                            // transform, and the displayed Transform is then taken from
                            // FinalTransform3D.
                            tooth.AxisToothVisual.OriginalTransform3D = new MatrixTransform3D(data.Transformation);
                            tooth.AxisToothVisual.Transform = tooth.AxisToothVisual.FinalTransform3D;

                            // A ToothIdIndex of -1 leaves the tooth unidentified, so TeethIDs is
                            // not indexed and no bracket is coupled.
                            if (data.ToothIdIndex != -1)
                            {
                                tooth.ToothIdIndex = data.ToothIdIndex;
                                tooth.ToothId = TeethIDs[data.ToothIdIndex];
                                tooth.Extracted = data.Extracted;
                                if (data.Bracket != null)
                                {
                                    // By default the candidate is the uncoupled bracket whose
                                    // original centre is nearest the stored bracket centre. When
                                    // the model's ALB file names an object, the bracket with that
                                    // ObjectId replaces it instead; if none has that id, the
                                    // result is null and nothing is coupled.
                                    var bracket = mainWindow.MainViewModel.AllVisuals.OfType<BracketGalronexVisual3D>().Where(p=>!p.Coupled).OrderBy(p => p.OriginalCenter.DistanceTo(data.Bracket.BracketCenter)).FirstOrDefault();
                                    if (tooth.ParentTheModel.ALBFile != null && tooth.ParentTheModel.ALBFile.MyObject!=null)
                                        bracket = AllVisuals.OfType<BracketGalronexVisual3D>().FirstOrDefault(p => p.ObjectId == tooth.ParentTheModel.ALBFile.MyObject);
                                    if (bracket != null)
                                    {
                                        mainWindow.MainViewModel.CoupleToothAndBracket(tooth, bracket);
                                        bracket.Removed = data.Bracket.Removed;
                                        // A stored torque of 0 counts as unset and keeps the
                                        // bracket's current torque.
                                        if (data.Bracket.Torque != 0)
                                            bracket.Torque = data.Bracket.Torque;
                                        tooth.IdentifyIfBracketIsInverted();
                                    }
                                    bracket = null;
                                }
                            }
                            
                            // The revision is loaded only when this tooth's own SetupList contains
                            // the chosen setup name.
                            if (data.SetupList != null)
                                if (data.SetupList.ContainsKey(LastSetupName))
                                    tooth.LoadRevision(LastSetupName);

                            tooth.HideToothAxis();
                            MoveTo( cs);
                        }
                        mainWindow.control.ShowBaseCb.IsChecked = false;
                        mainWindow.ViewPort1.OnAllDeselected(null);
                        mainWindow.ShowHideAlignerControls();
                        if (mainWindow.Aligner) UpdateAlignerStatus(true);
                        // After all teeth are processed, the view jumps to the last section tick.
                        MoveTo((int) mainWindow.SectionsSlider.Ticks.Max());

                        // Waits one second on a worker thread, then switches to the front view on
                        // the UI thread.
                        await TaskEx.Run(() =>
                        {
                            System.Threading.Thread.Sleep(1000);
                            mainWindow.Dispatcher.Invoke(new Action(() => mainWindow.FrontView(mainWindow.ViewPort1)));
                        });
                    }
                    catch (Exception ee)
                    {
                        System.Windows.Forms.MessageBox.Show(ee.Message);
                    }

                    // This runs even after the catch above has reported an error. The first tooth
                    // visual's data decides the version controls, so at least one tooth visual
                    // must exist.
                    var toothData = AllVisuals.OfType<ToothGalronexVisual3D>().First().ToothApiData;
                    if (toothData != null)
                    {
                        var setups = toothData.SetupList;
                        if (setups!=null)
                        {
                            if (setups.Count > 1)
                            {
                                mainWindow.SetupRevisionLabel.Visibility = Visibility.Visible;
                                mainWindow.SelectedVersionTB.Visibility = Visibility.Visible;

                                mainWindow.VersionSlider.Visibility = Visibility.Visible;

                                // Ticks come from each setup's numeric suffix. For example, keys
                                // "Setup 1", "Setup 2" and "Setup 4" give ticks 1, 2 and 4, with
                                // the slider set to 4 and ranging from 1 to 4.
                                mainWindow.VersionSlider.Ticks =
                                    new DoubleCollection(
                                        setups.Select(p => double.Parse(p.Key.Split(' ')[1])).OrderBy(p => p));

                                mainWindow.VersionSlider.Value = mainWindow.VersionSlider.Ticks.Max();
                                mainWindow.VersionSlider.Minimum = mainWindow.VersionSlider.Ticks.Min();
                                mainWindow.VersionSlider.Maximum = mainWindow.VersionSlider.Ticks.Max();
                                
                                // Calls the section slider's mouse-up handler with null arguments
                                // to refresh the view for the selected section.
                                mainWindow.SectionsSlider_PreviewMouseUp(null, null);
                            }
                        }
                    }

                    DownloadingStatus = mainWindow.FindResource("Ready").ToString();
                    mainWindow.StatusTb.Text = DownloadingStatus;
                }));
            }
            catch (Exception ee)
            {
                DownloadingStatus = mainWindow.FindResource("Ready").ToString();
                mainWindow.StatusTb.Text = DownloadingStatus;
                // An error whose message contains "404" only resets the status. Any other message
                // is shown to the user.
                if (!ee.Message.Contains("404"))
                    MessageBox.Show(ee.Message);
            }
        }

        private async void RestoreAllVisuals()
        {
            // Rebuilds the scene display after a mode change: shows visuals, refreshes transforms,
            // updates the side view and gum sections, and then shows the controls. It is async
            // void, so callers do not wait for the occlusogram step.
            if (_model == null)
                _model = new ModelVisual3D();

            var viewPort = mainWindow.ViewPort1;
            ControlsVisibility.ShowFrontViewControls(Visibility.Visible);

            // The cutting group is disabled while visuals are re-shown and then put back to the
            // state it had before, not forced on.
            var cuttingEnabled = mainWindow.cuttingGroup.IsEnabled;
            if (cuttingEnabled)
                mainWindow.cuttingGroup.IsEnabled = false;

            // The filter reduces to: show every visual that is not hidden, every wire plane and
            // every wire, whether hidden or not.
            foreach (var visual in AllVisuals.Where(p => !(p.IsHidden && !(p is WirePlaneGalronexVisual3D)) || p is WireGalronexVisual3D))
                visual.Show();

            foreach (var showable in VsiList.OfType<IShowable>())
                showable.Show();

            foreach (var transformable in viewPort.ScreenVisuals().OfType<ITransformable>())
                transformable.UpdateTransform();

            mainWindow.cuttingGroup.IsEnabled = cuttingEnabled;
            mainWindow.UpdateSideView();

            // The occlusogram is redrawn only when enabled and the model is at section 0 or at a
            // section of 100 or more.
            if (mainWindow.ViewPort1.Occlussogram && (ModelStatus.Section == 0 || !(ModelStatus.Section < 100)))
            {
                DownloadingStatus = "Calculating Occlusogram";
                mainWindow.StatusTb.Text = DownloadingStatus;

                // A 500 ms pause on a worker thread comes before DrawOcclussogram is invoked on
                // the UI thread. The await lets the "Calculating Occlusogram" status render before
                // the drawing starts.
                await TaskEx.Run(() =>
                {
                    System.Threading.Thread.Sleep(500);
                    mainWindow.Dispatcher.Invoke(new Action(DrawOcclussogram));
                });

                DownloadingStatus = mainWindow.FindResource("Ready").ToString();
                mainWindow.StatusTb.Text = DownloadingStatus;
            }

            UpdateGumSections();

            // Wire planes are collected into a list first and then each gets AddToFirst, after gum
            // sections have been updated.
            var wirePlanes = viewPort.GalronexScreenVisuals().OfType<WirePlaneGalronexVisual3D>().ToList();
            foreach (var wirePlane in wirePlanes)
                wirePlane.AddToFirst();

            ShowControls();
        }

    }
}
