/*
 * Part of the main view model that restores saved setups ("revisions") and bracket geometry, and
 * sums up aligner state per arch. LoadRevisionsFromCloud holds the shared tooth lock while it
 * fetches revision JSON, either from the order's storage or from a download callback. The JSON is
 * parsed by ReadRevisions and applied by OpenRevision, which picks the most recently saved setup.
 * OpenRevision first clears the current revision state with CleanLoadedCloudRevision and then
 * replays the chosen setup through LoadCloudRevisionForSetup. CloudRevisions, CurrentSetup,
 * LastSetupName and CloudStrippers are the shared state passed between these steps. The remaining
 * methods read AllVisuals to toggle overlays, name the next setup and update the aligner counters
 * shown in the window.
 */
using HelixToolkit.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Modeling;
using DalreMex.Aligners;
using DalreMex.Extensions;
using Model = Modeling.Model;

namespace DalreMex
{
    public partial class MainViewModel : Observable
    {
        /// <summary>
        /// For each stored bracket position, reads its mesh from a JSON file and turns it into a
        /// bracket visual under the position's parent model. That parent model is swapped into
        /// FileList in place of any matching childless entry. Positions whose matching list entry
        /// exists but is not downloaded are skipped.
        /// </summary>
        public void LoadBracketsFromLocalLibrary()
        {
            if (BracketPositions != null)
            {
                foreach (var bracketPosition in BracketPositions)
                {
                    // Only an entry with the same URI and no child models counts as the
                    // placeholder. If none is found, itemInit stays null and the bracket still
                    // loads.
                    var itemInit =
                        FileList.Models.FirstOrDefault(
                            p => p.URI == bracketPosition.ParentTheModel.URI && p.Models.Childrens.Count == 0);
                    if (itemInit != null)
                    {
                        if (!itemInit.Downloaded)
                        {
                            continue;
                        }
                    }

                    StreamReader sr = new StreamReader(bracketPosition.FilePath);
                    var str = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    MainWindow.GalronexGeometry geometry = JsonConvert.DeserializeObject<MainWindow.GalronexGeometry>(str);
                    // Three reference points are taken: the first, the last and the one at Count/2
                    // - 1. For 10 positions this gives indices 0, 9 and 4. The mesh needs at least
                    // two positions, because with one the middle index is -1.
                    List<Point3D> lastThreePositions = new List<Point3D>()
                    {
                        geometry.Positions[0],
                        geometry.Positions[geometry.Positions.Count - 1],
                        geometry.Positions[geometry.Positions.Count/2 - 1],
                    };

                    // The transform from GetTransform3D2, built from these three points and the
                    // stored GeometryPoints, is not applied to the mesh here. A clone of it is
                    // kept as the visual's OriginalTransform3D at the end of the loop.
                    var transformGeometry = lastThreePositions.GetTransform3D2(bracketPosition.GeometryPoints);
                    GeometryModel3D model = new GeometryModel3D(new MeshGeometry3D
                    {
                        Normals = geometry.Normals,
                        Positions = geometry.Positions,
                        TriangleIndices = geometry.Triangles
                    }, Materials.White);
                    var visual = new BracketGalronexVisual3D(0, bracketPosition.ParentTheModel, mainWindow.ViewPort1, model);
                    // The parent model is added before the placeholder is removed, so the list
                    // never lacks an entry for this URI between the two calls.
                    FileList.Models.Add(bracketPosition.ParentTheModel);
                    FileList.Models.Remove(itemInit);
                    var modelName = System.IO.Path.GetFileName(bracketPosition.ParentTheModel.Path);
                    bracketPosition.ParentTheModel.Models.Childrens.Add(
                        new Model()
                        {
                            Visual3D = visual,
                            Name = modelName
                        });
                    // Replaces, rather than appends to, the parent's visual list, so it holds only
                    // this bracket visual.
                    bracketPosition.ParentTheModel.Models.Model3DVisual = new List<GalronexVisual3D>() { visual };

                    visual.OriginalTransform3D = transformGeometry.Clone();
                }

                // Once all brackets are rebuilt, every jig's _myBracket reference is set to null.
                foreach (var jigGalronexVisual3D in AllVisuals.OfType<JigGalronexVisual3D>())
                {
                    jigGalronexVisual3D._myBracket = null;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation and then deletes each bracket position's stored file, using the
        /// path RootFolder/URI/Occurrence. Answering anything but Yes reloads the brackets from the
        /// local files instead of deleting.
        /// </summary>
        public async void ClearBracketPositions()
        {
            MessageBoxResult result = MessageBox.Show(
                "This action will clear all the positions and there will be no way to regain these positions, do you want to continue?",
                "Are you sure?", MessageBoxButton.YesNo);

            if (result != MessageBoxResult.Yes)
            {
                LoadBracketsFromLocalLibrary();
                return;
            }

            if (BracketPositions != null)
            {
                foreach (var bracketPosition in BracketPositions)
                {
                    // The deletions are awaited one at a time, in BracketPositions order.
                    await AmazonS3File.DeleteFile($"{bracketPosition.ParentTheModel.RootFolder}/{bracketPosition.ParentTheModel.URI}/{bracketPosition.ParentTheModel.Occurrence}", true);
                }
            }
        }

        /// <summary>
        /// Toggles the superimposed overlay. If any SuperImposedModelVisual3D is in the viewport,
        /// all of them are removed and the checkbox is cleared. Otherwise one light-green copy is
        /// added for each tooth currently on screen.
        /// </summary>
        public void ShowSuperImpose()
        {
            if (mainWindow.ViewPort1.Children.Any(p => p is SuperImposedModelVisual3D))
            {
                // ToList takes a snapshot first, because removing from Children while enumerating
                // it directly would invalidate the enumerator.
                var superImposedModelVisual3Ds = mainWindow.ViewPort1.Children.OfType<SuperImposedModelVisual3D>()
                    .ToList();
                foreach (var superImposedModelVisual3D in superImposedModelVisual3Ds)
                {
                    mainWindow.ViewPort1.Children.Remove(superImposedModelVisual3D);
                }

                mainWindow.control.ShowSuperImposeCb.IsChecked = false;
            }
            else
            {
                foreach (var toothModel in AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ShouldBeOnScreen))
                {
                    SuperImposedModelVisual3D superImposedModelVisual3D = new SuperImposedModelVisual3D();
                    // The overlay mesh is built from the tooth's positions, normals and indices at
                    // the moment of the toggle. Each array is read through its own conversion
                    // call.
                    superImposedModelVisual3D.Content = new GeometryModel3D()
                    {
                        Geometry = new MeshGeometry3D()
                        {
                            Positions = toothModel.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions,
                            Normals = toothModel.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Normals,
                            TriangleIndices = toothModel.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().TriangleIndices,
                        },
                        Material = MaterialHelper.CreateMaterial(Colors.LightGreen,0.7)
                    };
                    mainWindow.ViewPort1.Children.Add(superImposedModelVisual3D);
                }

                mainWindow.control.ShowSuperImposeCb.IsChecked = true;
            }
        }

        /// <summary>
        /// Builds one upper and one lower AlignerSection for each aligner key. A section is marked
        /// IsSetup if any tooth of that arch has IsSetup for the key, and its Speed is the highest
        /// single aligner speed among those teeth. For example, upper speeds 0.2 and 0.5 for key 3
        /// give upper section 3 a speed of 0.5.
        /// </summary>
        public AlignerSectionKeys GetAlignersForSections()
        {
            // The keys come from the first tooth only. First throws if there are no tooth visuals,
            // and every other tooth must hold each of these keys or the indexer below throws.
            IEnumerable<int> keys = AllVisuals.OfType<ToothGalronexVisual3D>().First().Aligners.Keys.ToList();
            AlignerSectionKeys result = new AlignerSectionKeys()
            {
                UpperArch = new Dictionary<int, AlignerSection>(),
                LowerArch = new Dictionary<int, AlignerSection>()
            };

            foreach (var key in keys)
            {
                AlignerSection upperArcAlignerSection = new AlignerSection();
                result.UpperArch.Add(key, upperArcAlignerSection);

                AlignerSection lowerArchAligner = new AlignerSection();
                result.LowerArch.Add(key, lowerArchAligner);

                foreach (var toothModel in AllVisuals.OfType<ToothGalronexVisual3D>())
                {
                    var aligner = toothModel.Aligners[key];
                    // Any tooth whose arch is not Upper is counted in the lower section.
                    AlignerSection keyValuePair = toothModel.ParentTheModel.Arch == TheModel.Arches.Upper ? upperArcAlignerSection : lowerArchAligner;
                    if(aligner.IsSetup) keyValuePair.IsSetup = true;
                    if (keyValuePair.Speed < aligner.Speed) keyValuePair.Speed = aligner.Speed;
                }

            }


            return result;
        }

        /// <summary>
        /// Counts the distinct aligner keys with positive speed per arch and finds the arch's
        /// largest per-tooth total speed. Optionally it writes these figures to the window's text
        /// blocks, and it returns the active keys with their IsSetup flags.
        /// </summary>
        public AlignerKeys UpdateAlignerStatus(bool updateScreen = true)
        {
            IDictionary<int, bool> activeUpperAligners = new Dictionary<int, bool>();
            IDictionary<int, bool> activeLowerAligners = new Dictionary<int, bool>();

            double upperMaxSpeed = 0;
            double lowerMaxSpeed = 0;

            foreach (var toothGalronexVisual3D in AllVisuals.OfType<ToothGalronexVisual3D>())
            {
                // The total is per tooth: all of this tooth's positive speeds are summed. The arch
                // maximum is the largest such total, not the largest single aligner. For example,
                // a tooth with 0.25 and 0.25 and another with 0.3 give a maximum of 0.5.
                double aligner_speed = 0;
                foreach (var aligner in toothGalronexVisual3D.Aligners)
                {
                    if (aligner.Value.Speed > 0)
                    {
                        aligner_speed += aligner.Value.Speed;
                        if (toothGalronexVisual3D.ParentTheModel.Arch == TheModel.Arches.Upper &&
                            !activeUpperAligners.ContainsKey(aligner.Key))
                        {
                            // A key is recorded only the first time it is seen for an arch, so its
                            // IsSetup value comes from the first tooth that has it with positive
                            // speed.
                            activeUpperAligners.Add(aligner.Key, toothGalronexVisual3D.Aligners[aligner.Key].IsSetup);
                        }

                        if (toothGalronexVisual3D.ParentTheModel.Arch == TheModel.Arches.Lower &&
                            !activeLowerAligners.ContainsKey(aligner.Key))
                        {
                            activeLowerAligners.Add(aligner.Key, toothGalronexVisual3D.Aligners[aligner.Key].IsSetup);
                        }
                    }
                }

                if (toothGalronexVisual3D.ParentTheModel.Arch == TheModel.Arches.Upper && upperMaxSpeed < aligner_speed)
                {
                    upperMaxSpeed = aligner_speed;
                }

                if (toothGalronexVisual3D.ParentTheModel.Arch == TheModel.Arches.Lower && lowerMaxSpeed < aligner_speed)
                {
                    lowerMaxSpeed = aligner_speed;
                }
            }

            if (updateScreen)
            {
                mainWindow.UpperArchAlignersTb.Text = $"Upper Arch Aligners: {activeUpperAligners.Keys.Count}";
                mainWindow.LowerArchAlignersTb.Text = $"Lower Arch Aligners: {activeLowerAligners.Keys.Count}";
                mainWindow.UpperMaxSpeedTb.Text = $"Upper Max Speed: {upperMaxSpeed.ToString("0.00")}";
                mainWindow.LowerMaxSpeedTb.Text = $"Lower Max Speed: {lowerMaxSpeed.ToString("0.00")}";

                // Adding and then removing the same tick value leaves the slider's tick list with
                // the contents it had before.
                mainWindow.SectionsSlider.Ticks.Add(50000);
                mainWindow.SectionsSlider.Ticks.Remove(50000);
            }

            return new AlignerKeys()
            {
                UpperArch = activeUpperAligners,
                LowerArch = activeLowerAligners
            };
        }

        public void SaveCurrentSetup(double value)
        {
        }

        /// <summary>
        /// Derives a setup name from the highest "Setup N" number among the CloudRevisions keys. If
        /// the user who saved that setup is the current user, N is reused. Otherwise N + 1 is
        /// returned, so keys "Setup 1" and "Setup 3", last saved by someone else, give "Setup 4".
        /// </summary>
        public string GetNewSetupName2()
        {
            if (CloudRevisions == null)
            {
                return "Setup 1";
            }

            // Every key must have the form "word number": a key without a space throws
            // IndexOutOfRange, and one with a non-numeric second word throws FormatException.
            var inte = ((from keyValuePair in CloudRevisions.Keys
                select int.Parse(keyValuePair.Split(' ')[1])).ToList()).OrderByDescending(p => p).FirstOrDefault();

            var itemValue = inte;
            itemValue += (CloudRevisions[$"Setup {inte}"].UserName == mainWindow.UserName) ? 0 : 1;
            var result = $"Setup {itemValue}";
            return result;
        }

        /// <summary>
        /// Names the next setup from the tooth's PreviousSetups, choosing the most recently saved
        /// entry rather than the highest number. The same user keeps that entry's key, and anyone
        /// else gets its number plus one.
        /// </summary>
        public string GetNewSetupName()
        {
            var previousSetups = AllVisuals.OfType<ToothGalronexVisual3D>().First().PreviousSetups;
            if (previousSetups == null)
            {
                return "Setup 1";
            }

            var lastSetup = previousSetups.OrderByDescending(p => p.Value.SavedDate).FirstOrDefault();
            string result;
            // An empty dictionary makes FirstOrDefault return a default pair whose Value is null,
            // which leads to "Setup 1".
            if (lastSetup.Value == null)
            {
                result = "Setup 1";
            }
            else
            {
                if (lastSetup.Value.UserName == mainWindow.UserName)
                {
                    result = lastSetup.Key;
                }
                else
                {
                    var value = int.Parse(lastSetup.Key.Split(' ')[1]);
                    result = $"Setup {++value}";
                }
            }
            return result;
        }

        /// <summary>
        /// Parses a JSON map of setup name to CloudRevision. Any entry that carries only the
        /// compressed item list is decompressed and parsed into CloudItemRevisions in place, so
        /// callers always read the uncompressed list.
        /// </summary>
        public IDictionary<string, CloudRevision> ReadRevisions(string data)
        {
            var deserializeObject = JsonConvert.DeserializeObject<Dictionary<string, CloudRevision>>(data);
            foreach (var keyValuePair in deserializeObject)
            {
                if (keyValuePair.Value.CloudItemRevisions == null && keyValuePair.Value.CloudItemRevisionsCompressed != null)
                {
                    keyValuePair.Value.CloudItemRevisions = JsonConvert.DeserializeObject<List<CloudItemRevision>>(Decompress(keyValuePair.Value.CloudItemRevisionsCompressed));
                }
            }
            return deserializeObject;
        }

        /// <summary>
        /// Loads revisions under MainWindow.ToothSpinLock, which is released in finally even when
        /// loading fails. Every return path yields true. Exceptions are written to the debug output
        /// and sent to the error reporter, and are not rethrown.
        /// </summary>
        public async Task<bool> LoadRevisionsFromCloud()
        {
            await MainWindow.ToothSpinLock.WaitAsync();

            try
            {
                var loadCloudDataSucess = false;
                // Local callback shared by both sources. It parses the text and, when the result
                // is not null, stores it in CloudRevisions and opens the latest setup. Any
                // exception leaves loadCloudDataSucess false and only changes the status text.
                void LoadCloudData(string y, long x)
                {
                    try
                    {
                        var deserializeObject = ReadRevisions(y);
                        if (deserializeObject == null)
                        {
                            loadCloudDataSucess = true;
                            return;
                        }

                        CloudRevisions = deserializeObject;
                        OpenRevision();
                        loadCloudDataSucess = true;
                    }
                    catch (Exception e)
                    {
                        mainWindow.StatusTb.Text = "Loading scans";
                    }
                }

                var orderById = await ConfigurationService.LoadOrderCloudStorageAsync(mainWindow.DownLoadedOrder.OrderId);

                // An empty result from the order's storage means nothing is stored there, so the
                // file is downloaded by CloudId, with LoadCloudData as its completion callback and
                // status messages shown as they arrive.
                if (orderById.Length == 0)
                {
                    var result = await AmazonS3File.DownloadFileAsync(mainWindow.CloudId, LoadCloudData,
                        (s) => { mainWindow.StatusTb.Text = s; });
                    if (result.Count == 0) return true;
                    if(!loadCloudDataSucess) return true;
                }
                else
                {
                    LoadCloudData(orderById, 10);
                }

                return true;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
                raygun.SendInBackground(e);
                return true;
            }
            finally
            {
                MainWindow.ToothSpinLock.Release();
            }
        }

        /// <summary>
        /// Applies the latest saved setup. It sets the section layout from the case type, clears
        /// and replays the revision, and refreshes the controls. It then shows the panels and sets
        /// up the version slider from the setup numbers.
        /// </summary>
        private void OpenRevision()
        {
            // The setup with the newest SavedDate wins, which may not be the one with the highest
            // number.
            LastSetupName = CloudRevisions
                .OrderByDescending(p => p.Value.SavedDate)
                .Select(p => p.Key).FirstOrDefault();
            if (CloudRevisions[LastSetupName].CaseType == "IDB")
            {
                SplitSections(10);
            }
            else if (CloudRevisions[LastSetupName].CaseType == "Aligner")
            {
                // Aligner cases start with exactly two section ticks, 0 and 100, and switch the
                // window into aligner mode with the wire hidden.
                mainWindow.SectionsSlider.Ticks = new DoubleCollection();
                AddSection(0, false);
                AddSection(100, false);

                mainWindow.ViewPort1.ShowWire.IsChecked = false;
                mainWindow.Aligner = true;
            }

            CleanLoadedCloudRevision();

            LoadCloudRevisionForSetup(LastSetupName);

            ShowBaseControls();
            ShowBracketControls();


            if (mainWindow.MoreThanTwoAligners)
            {
            }
            else
            {
                // This runs after the case-type branch, so unless MoreThanTwoAligners is set, the
                // ticks are reset again and split into 10 sections, whatever the case type set.
                mainWindow.SectionsSlider.Ticks = new DoubleCollection();
                SplitSections(10);
            }

            mainWindow.ShowHideAlignerControls();

            if (mainWindow.SectionsSlider.Ticks.Count() > 1) mainWindow.StatusPanel.Visibility = Visibility.Visible;

            if (mainWindow.SectionsSlider.Ticks.Count() >= 2 || mainWindow.Aligner)
                mainWindow.SectionPanel.Visibility = Visibility.Visible;

            if (CloudRevisions.Count > 1)
            {
                mainWindow.SetupRevisionLabel.Visibility = Visibility.Visible;
                mainWindow.SelectedVersionTB.Visibility = Visibility.Visible;
                mainWindow.VersionSlider.Visibility = Visibility.Visible;
            }

            // The slider ticks are the numbers parsed from the "Setup N" keys, sorted ascending.
            // The slider starts at the highest one, which is also taken as CurrVersion.
            mainWindow.VersionSlider.Ticks =
                new DoubleCollection(CloudRevisions.Select(p => double.Parse(p.Key.Split(' ')[1])).OrderBy(p => p));

            mainWindow.VersionSlider.Value = mainWindow.VersionSlider.Ticks.Max();
            mainWindow.VersionSlider.Minimum = mainWindow.VersionSlider.Ticks.Min();
            mainWindow.VersionSlider.Maximum = mainWindow.VersionSlider.Ticks.Max();
            mainWindow.CurrVersion = (int) mainWindow.VersionSlider.Ticks.Max();
            // Ends on the last section tick, matching the final step of LoadCloudRevisionForSetup.
            MoveTo((int) mainWindow.SectionsSlider.Ticks.Max());
            DownloadingStatus = mainWindow.FindResource("Ready").ToString();
            mainWindow.StatusTb.Text = DownloadingStatus;
        }

        /// <summary>
        /// Drops everything a previous revision put on screen: both wires, each saveable visual's
        /// revision state and the stripper indicators. It then empties CloudStrippers.
        /// </summary>
        private void CleanLoadedCloudRevision()
        {
            RemoveWires(TheModel.Arches.Upper);
            RemoveWires(TheModel.Arches.Lower);

            // Iterates over copies, so the loops keep working if a call removes its item from the
            // source collection.
            foreach (var cloudSaveableVisual in AllVisuals.OfType<ICloudSaveable>().ToList())
            {
                cloudSaveableVisual.RemoveCloudRevision();
            }
            
            foreach (var stripperIndicatorVsiVisual in VsiList.OfType<StripperIndicatorVsiVisual>().ToList())
            {
                stripperIndicatorVsiVisual.Dispose();
            }

            CloudStrippers.Clear();
        }

        /// <summary>
        /// Replays one setup's saved items onto the model. It applies them at section 0, then
        /// replays recorded strippers at their own sections, and finally returns to the previous
        /// section and then to the last tick.
        /// </summary>
        private void LoadCloudRevisionForSetup(string setupName)
        {
            var currentSection = (int) ModelStatus.Section;

            // Revisions are applied with the model at section 0. The original section is restored
            // after all items and strippers are processed.
            if (currentSection != 0)
            {
                MoveTo(0);
            }

            CurrentSetup = setupName;
            // CloudStrippers starts empty for this setup. The loop after the item loop replays
            // whatever entries it holds once the items are applied.
            CloudStrippers = new List<StripperData>();
            foreach (var item in CloudRevisions[setupName].CloudItemRevisions)
            {
                // Items are matched to visuals by ObjectId. Unmatched items are applied only if
                // their ID is WireLower or WireUpper, and all others are ignored.
                ICloudSaveable cloudSaveableVisual =
                    AllVisuals.OfType<ICloudSaveable>().FirstOrDefault(p => p.ObjectId == item.ObjectID);
                if (cloudSaveableVisual != null)
                {
                    cloudSaveableVisual.LoadCloudRevision(item.Revision);
                    continue;
                }

                if (item.ObjectID == "WireLower")
                {
                    this.LoadWireFromCloud(item.Revision, TheModel.Arches.Lower);
                }
                else if (item.ObjectID == "WireUpper")
                {
                    this.LoadWireFromCloud(item.Revision, TheModel.Arches.Upper);
                }
            }

            foreach (var stripperData in CloudStrippers)
            {
                // Each stripper is rebuilt at the section where it was recorded, with its saved
                // transform and box size, before the teeth are stripped.
                MoveTo(stripperData.Section);

                ToothGalronexVisual3D firstToothGalronexVisual3D = AllVisuals
                    .OfType<ToothGalronexVisual3D>().FirstOrDefault(p => p.ObjectId == stripperData.Tooth1);
                ToothGalronexVisual3D secondToothGalronexVisual3D = AllVisuals
                    .OfType<ToothGalronexVisual3D>().FirstOrDefault(p => p.ObjectId == stripperData.Tooth2);

                Stripper stripper =
                    AddStripper(firstToothGalronexVisual3D, secondToothGalronexVisual3D, stripperData.Center);
                // If AddStripper returns null, for example when no stripper could be made for the
                // two teeth, the entry is skipped.
                if (stripper == null) continue;

                stripper.Visual3D.Transform = new MatrixTransform3D(stripperData.Transformation);
                stripper.ChangeBoxSize(stripperData.Size);
                // Any exception from stripping is caught and dropped, so one failing stripper does
                // not stop the remaining ones.
                try
                {
                    StripTeeth(stripper, stripperData.Size, false);
                    FinishStripping();
                }
                catch (Exception e)
                {
                }
            }


            mainWindow.SelectedVersionTB.Text =
                $"Setup: {CloudRevisions[setupName].SetupName}\nUser: {CloudRevisions[setupName].UserName}\nDate: {CloudRevisions[setupName].SavedDate.ToLocalTime()}";

            if (currentSection != 0)
            {
                MoveTo(currentSection);
            }

            // Brackets and attachments that have no point data yet start downloading it after the
            // revision is applied.
            foreach (var bracketGalronexVisual3D in AllVisuals.OfType<BracketGalronexVisual3D>().Where(p => p.BracketPoints == null))
            {
                bracketGalronexVisual3D.DownloadBracketPoints();
            }

            foreach (var attachmentVsiVisual in AllVisuals2.OfType<AttachmentVsiVisual>().Where(p => p.BracketPoints == null))
            {
                attachmentVsiVisual.DownloadMarkerPoints();
            }

            if (mainWindow.Aligner)
                ReOrganizeSections();
            // This runs after the original section is restored, so the model always ends on the
            // highest section tick.
            MoveTo((int)mainWindow.SectionsSlider.Ticks.Max());
        }

        public string CurrentSetup { get; set; }
        public ModelVisual3D UpperTagSTL { get; internal set; }

        /// <summary>
        /// Both maps start empty, not null.
        /// </summary>
        public Dictionary<int, string> UpperAligners { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> LowerAligners { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// Shows the base checkbox only when base visuals exist, and clears it when calculated
        /// points are present. Otherwise the checkbox is collapsed.
        /// </summary>
        public void ShowBaseControls()
        {
            if (HasBases())
            {
                mainWindow.control.ShowBaseCb.Visibility = Visibility.Visible;
                if (HasCalculatedPoints()) mainWindow.control.ShowBaseCb.IsChecked = false;
            }
            else
                mainWindow.control.ShowBaseCb.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows and checks the bracket checkbox when bracket visuals exist, and otherwise
        /// collapses and unchecks it. Update runs at the end in both cases, and also inside the
        /// first branch.
        /// </summary>
        public void ShowBracketControls()
        {
            if (HasBrackets())
            {
                mainWindow.control.ShowBracketsCb.Visibility = Visibility.Visible;
                mainWindow.control.ShowBracketsCb.IsChecked = true;
                Update();
            }
            else
            {
                mainWindow.control.ShowBracketsCb.Visibility = Visibility.Collapsed;
                mainWindow.control.ShowBracketsCb.IsChecked = false;
            }

            Update();
        }

        private bool HasBases() { return AllVisuals.OfType<BaseGalronexVisual3D>().Any(); }
        private bool HasBrackets() { return AllVisuals.OfType<BracketGalronexVisual3D>().Any(); }
    }
}
