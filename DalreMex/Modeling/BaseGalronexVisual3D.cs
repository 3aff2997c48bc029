/*
 * Deforms and draws the gum/base mesh of one dental arch so that it follows the arch's teeth
 * through the treatment sections, and also cuts the base by a plane and draws a trim line. A saved
 * file maps each mesh vertex to at most two nearby teeth and their distances.
 * LoadGumPointsFromFile loads that map and snapshots the untouched mesh. UpdateGum then builds one
 * weighted transform per vertex and section and caches it in GumDataTransformations, and
 * RefreshGumSection writes those transforms onto the original positions. GumLastRefreshDatas
 * records each tooth's transform from the last computation, so only the vertices of teeth that
 * moved are rebuilt.
 */
using System.Diagnostics.CodeAnalysis;
using DigitalRune.Geometry;
using FontAwesome.WPF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Extensions;
using DalreMex.Helpers;
using HelixToolkit.Wpf;
using Newtonsoft.Json;
using Quaternion = System.Windows.Media.Media3D.Quaternion;
using Vector = System.Windows.Vector;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

#pragma warning disable 169
#pragma warning disable 649

namespace DalreMex.Modeling
{
    public sealed class BaseGalronexVisual3D : GalronexVisual3D
    {
        /// <summary>
        /// Sets up the gum caches before Paint runs, then adds a light-gray bounding-box wireframe
        /// of the content bounds to the viewport's cutting-plane group.
        /// </summary>
        public BaseGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content)
            : base(index, parentTheModel, galronexViewPort, content)
        {
            TrimLinePoints = new LinkedList<PointData>();
            GumDataTransformations = new Dictionary<int, IDictionary<int, Transform3D>>();
            GumLastRefreshDatas = new Dictionary<int, List<GumLastRefreshData>>();

            Paint();

            var builder = new MeshBuilder();
            builder.AddBoundingBox(content.ToGeometryModel3D().Bounds, 1e-13);
            galronexViewPort.CuttingPlaneGroup.Children.Add(builder.ToModelVisual3D(Materials.LightGray));
        }

        public override void ReviseSetupControl_TransformClick(object sender, TransformEventArgs e)
        {
            base.ReviseSetupControl_TransformClick(sender, e);
            DelayGum();
        }

        /// <summary>
        /// Seeds a section with identity transforms for every vertex key in GumData, and adds
        /// identity refresh records for each tooth in ArchTeeth. Existing records for the section
        /// are appended to, not replaced. Does nothing until GumData is loaded.
        /// </summary>
        void GumInitialData(int section)
        {
            if(GumData == null)
                return;

            if (!GumDataTransformations.ContainsKey(section))
            {
                GumDataTransformations.Add(section, new Dictionary<int, Transform3D>());
            }
            foreach (var index in GumData.Keys)
            {
                
                GumDataTransformations[section][index] = Transform3D.Identity;
            }

            if (!GumLastRefreshDatas.ContainsKey(section))
            {
                GumLastRefreshDatas.Add(section, new List<GumLastRefreshData>());
            }
            foreach (var toothGalronexVisual3D in ArchTeeth)
            {
                GumLastRefreshDatas[section].Add(new GumLastRefreshData
                {
                    ToothGalronexVisual3D = toothGalronexVisual3D,
                    Transform3D = Transform3D.Identity
                });
            }
        }

        /// <summary>
        /// Requires ShowBase and the base visibility rule. Section 0 is always shown. Any other
        /// section is shown only once gum transforms exist for it: the section's own key in aligner
        /// mode, or key 100 otherwise, and the entry must not be empty.
        /// </summary>
        public override bool ShouldBeOnScreen
        {
            get
            {
                if (MainViewModel.ModelStatus.ShowBase && base.ShouldBeOnScreen)
                {
                    if (MainViewModel.ModelStatus.Section == 0)
                    {
                        return true;
                    }
                    if(GumDataTransformations.ContainsKey(MainWindow.ShowAlignerControls ? MainViewModel.ModelStatus.Section : 100) && GumDataTransformations[MainWindow.ShowAlignerControls ? MainViewModel.ModelStatus.Section : 100].Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        protected override void CreateContextMenu()
        {

        }

        /// <summary>
        /// Snapshots the current mesh positions and triangle indices into new collections.
        /// UpdateGumPosition always transforms from these originals, so repeated updates never
        /// stack onto each other, and RestoreGum rebuilds the mesh from them.
        /// </summary>
        public void BackupOriginalPositions()
        {
            OriginalPositions = new Point3DCollection();
            foreach (var point3D in this.ToMeshGeometry3D().Positions)
            {
                OriginalPositions.Add(new Point3D(point3D.X, point3D.Y, point3D.Z));
            }

            OriginalTriangleIndices = new Int32Collection();
            foreach (var triangleIndex in this.ToMeshGeometry3D().TriangleIndices)
            {
                OriginalTriangleIndices.Add(triangleIndex);
            }
        }

        public Int32Collection OriginalTriangleIndices { get; set; }

        /// <summary>
        /// Picks the upper or lower gum file name from the parent model's arch.
        /// </summary>
        public string GumFileName => ParentTheModel.Arch == TheModel.Arches.Upper
            ? $"1 G U 0.ver1.arc"
            : $"1 G L 0.ver1.arc";

        /// <summary>
        /// Builds the path as temp folder, then AViewer, then the case ID, then the gum file name.
        /// </summary>
        public string GumDiskPath => $"{Path.GetTempPath()}\\AViewer\\{MainViewModel.CaseID}\\{GumFileName}";

        /// <summary>
        /// Loads the gum map only once: it returns if GumData is already set or the file is
        /// missing. Positions are backed up before any gum transform touches the mesh.
        /// </summary>
        public void LoadGumPointsFromFile()
        {
            var filePath = GumDiskPath;
            if (GumData != null || !File.Exists(filePath))
            {
                return;
            }

            BackupOriginalPositions();
            var sr = new StreamReader(filePath);
            GumData = JsonConvert.DeserializeObject<Dictionary<int, List<GumPoint>>>(sr.ReadToEnd());
            try
            {
                // Registers each vertex index with the teeth it depends on, so UpdateGum can find
                // the vertices that belong to a moved tooth. Key 1000000000 holds tooth edge data,
                // not a vertex, so it is skipped here. Any failure discards the whole map.
                foreach (var item in GumData.Where(p => p.Key != 1000000000))
                {
                    foreach (var point in item.Value)
                    {
                        point.GetToothGalronexVisual3D(MainViewModel).GumPoints.Add(item.Key);
                    }
                }
            }
            catch (Exception)
            {
                GumData = null;
            }

            // The edge-data entry gives each matching tooth back its EdgePoints. It is then
            // removed, so later passes treat every key as a vertex index.
            if (GumData != null && GumData.ContainsKey(1000000000))
            {
                foreach (var tooth in GumData[1000000000])
                {
                    var toothGalronexVisual3D =
                        AllVisuals.OfType<ToothGalronexVisual3D>().FirstOrDefault(p => p.ToothIdIndex == tooth.ToothIndex);
                    if (toothGalronexVisual3D != null) toothGalronexVisual3D.EdgePoints = tooth.EdgePoints;
                }
                GumData.Remove(1000000000);
            }
            sr.Close();
            sr.Dispose();
            // Once the gum is loaded, the show-base checkbox is turned on and made visible, and
            // the view jumps to the highest slider tick.
            MainWindow.control.ShowBaseCb.IsChecked = true;
            MainWindow.control.ShowBaseCb.Visibility = Visibility.Visible;
            MainViewModel.MoveTo((int)MainWindow.SectionsSlider.Ticks.Max());

        }

        /// <summary>
        /// Maps a mesh vertex index to its nearest teeth (at most two) with their edge distances.
        /// It is null until loaded, and every gum routine checks this.
        /// </summary>
        public Dictionary<int, List<GumPoint>> GumData { get; set; }
        public Point3DCollection OriginalPositions { get; set; }

        /// <summary>
        /// For each tooth of this arch, every vertex within 10 units of the tooth's pre-treatment
        /// centre gets a distance, which is the minimum over the tooth's edge points. Only
        /// distances under 6 are kept. Each vertex holds the two closest teeth. Example: a vertex
        /// holding distances 4 and 5 meets a tooth at 3, so the 5 is replaced and the vertex holds
        /// 4 and 3. A third tooth at 4.5 would then be ignored.
        /// </summary>
        public async void CalculateAndSaveGumPoints()
        {
                var geometryPositions = this.ToMeshGeometry3D().Positions.ToList();
                var gumData = new Dictionary<int, List<GumPoint>>();

                foreach (var toothGalronexVisual3D in MainViewModel.Tooths.Where(p => p.ParentTheModel.Arch == ParentTheModel.Arch))
                {
                var toothPositions = toothGalronexVisual3D.PreTreatmentCenter;
                    System.Diagnostics.Debug.WriteLine(toothGalronexVisual3D.ToothId);
                    for (var i = 0; i < geometryPositions.Count; i++)
                    {
                        if (toothPositions.DistanceTo(geometryPositions[i]) > 10)
                            continue;


                        var distance = toothGalronexVisual3D.EdgePoints.Min((p) => p.DistanceTo(geometryPositions[i]));


                        if (distance < 6)
                        {
                            if (!gumData.ContainsKey(i))
                            {
                                var newGumPoint = new List<GumPoint>();
                                gumData.Add(i, newGumPoint);
                                var gumPoint = new GumPoint
                                {
                                    Distance = distance,
                                    Index = i,
                                    ToothIndex = toothGalronexVisual3D.ToothIdIndex
                                };
                                gumData[i].Add(gumPoint);
                            }
                            else
                            {
                                if (gumData[i].Count == 2)
                                {
                                    var max = gumData[i].Max(p => p.Distance);
                                    if (max > distance)
                                    {
                                        var point = gumData[i].First(p => p.Distance == max);
                                        gumData[i].Remove(point);
                                        var gumPoint = new GumPoint
                                        {
                                            Distance = distance,
                                            Index = i,
                                            ToothIndex = toothGalronexVisual3D.ToothIdIndex
                                        };
                                        gumData[i].Add(gumPoint);
                                    }
                                }
                                else
                                {
                                    var gumPoint = new GumPoint
                                    {
                                        Distance = distance,
                                        Index = i,
                                        ToothIndex = toothGalronexVisual3D.ToothIdIndex
                                    };
                                    gumData[i].Add(gumPoint);
                                }
                            }

                        }

                    }

                }
                // The edge points of every tooth of this arch are stored under key 1000000000,
                // which LoadGumPointsFromFile splits off again.
                var gumEdgesList = new List<GumPoint>();
                foreach (var toothGalronexVisual3D in AllVisuals.OfType<ToothGalronexVisual3D>().Where(p =>
                    p.ParentTheModel.Arch == ParentTheModel.Arch))
                {
                    gumEdgesList.Add(new GumPoint {  ToothIndex = toothGalronexVisual3D.ToothIdIndex, EdgePoints = toothGalronexVisual3D.EdgePoints});
                }
                gumData.Add(1000000000, gumEdgesList);
                var path = $"{Path.GetTempPath()}\\AViewer\\{MainViewModel.CaseID}\\";

                var serializeObject = JsonConvert.SerializeObject(gumData);
            // The file is written with a .json extension in place of .ver1.arc. It is uploaded and
            // deleted on a background task while the status text shows the upload, and the status
            // returns to Ready afterwards.
            var filePath = path + GumFileName.Replace(".ver1.arc", ".json");
            var sw = new StreamWriter(filePath);
                sw.Write(serializeObject);
                sw.Close();
                BackupOriginalPositions();

                MainViewModel.DownloadingStatus = $"Uploading Gum File{GumFileName}";
                MainWindow.StatusTb.Text = MainViewModel.DownloadingStatus;
                await TaskEx.Run(() =>
                {
                    MainViewModel.cloudHelper.UploadFileToCloud(filePath, "viewer");

                    File.Delete(filePath);
                });
                MainViewModel.DownloadingStatus = MainWindow.FindResource("Ready").ToString();
                MainWindow.StatusTb.Text = MainViewModel.DownloadingStatus;
        }

        #region Visual Properties

        /// <summary>
        /// Uses BaseColor when any tooth visuals exist, and ToothNormal when none do.
        /// </summary>
        public override Color Color => MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Any() ? BaseColor : ToothNormal;

        public override Material Material
        {
            // Builds a new material group with a single diffuse brush of Color on every read.
            get
            {
                var materialGroup = new MaterialGroup();
                materialGroup.Children.Add(new DiffuseMaterial(new SolidColorBrush(Color)));
                return materialGroup;
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the positions and triangle indices from the backed-up copies. This undoes both
        /// the gum deformation and any base cut. Returns false if BackupOriginalPositions has never
        /// run.
        /// </summary>
        public bool RestoreGum()
        {
            //Gum Not Initialized
            if (OriginalPositions == null)
                return false;

            this.ToMeshGeometry3D().Positions = new Point3DCollection();
            foreach (var origialPosition in OriginalPositions)
            {
                this.ToMeshGeometry3D().Positions.Add(new Point3D(origialPosition.X, origialPosition.Y, origialPosition.Z));
            }
            this.ToMeshGeometry3D().TriangleIndices = new Int32Collection();
            foreach (var origialTriangleIndex in OriginalTriangleIndices)
            {
                this.ToMeshGeometry3D().TriangleIndices.Add(origialTriangleIndex);
            }

            return true;
        }

        /// <summary>
        /// Calls SimulatePost on every tooth of this arch; AllTeethToPre below calls SimulatePre
        /// the same way.
        /// </summary>
        public void AllTeethToPost()
        {
            foreach (var toothGalronexVisual3D in AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == ParentTheModel.Arch))
            {
                toothGalronexVisual3D.SimulatePost();
            }
        }
        public void AllTeethToPre()
        {
            foreach (var toothGalronexVisual3D in AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == ParentTheModel.Arch))
            {
                toothGalronexVisual3D.SimulatePre();
            }
        }

        /// <summary>
        /// The working section mw is the given or current section in aligner mode, and otherwise
        /// always 100. Storage and tooth transforms are indexed by MainWindow.Aligner ? mw : 100.
        /// </summary>
        public void UpdateGum(int? section, bool updateVisual = true)
        {
            var mw = MainWindow.ShowAlignerControls ? section ?? MainViewModel.ModelStatus.Section : 100;
            if (!MainViewModel.ModelStatus.ShowBase || !base.ShouldBeOnScreen)
            {
                return;
            }

            // Recomputation is skipped only when this visual is not on screen but section mw
            // already holds non-empty transforms. In that case only the gum timer is started.
            if(!(!ShouldBeOnScreen && GumDataTransformations.Count != 0 && GumDataTransformations.ContainsKey(mw) && GumDataTransformations[mw].Count != 0))
            {
                if (mw == 0 )
                {
                    return;
                }

                // A section of 100 or more that has no transforms yet starts from a copy of the
                // nearest lower section, or from identity transforms.
                if (mw >= 100 && !GumDataTransformations.ContainsKey(mw))
                {
                    ClonePreviousSection(mw);
                }

                if (mw >= 100 && !GumLastRefreshDatas.ContainsKey(mw))
                {
                    GumLastRefreshDatas.Add(mw, new List<GumLastRefreshData>());
                }

                if (GumData == null)
                    return;
                var updateTeeth = new List<ToothGalronexVisual3D>();
                // A tooth needs an update when it has no refresh record, or when its simulated
                // transform's matrix differs from the recorded one. If no tooth changed, the
                // method returns before the timer starts.
                foreach (var item in AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == ParentTheModel.Arch))
                {
                    var toothGalronexVisual3D = GumLastRefreshDatas[MainWindow.Aligner ? mw : 100].FirstOrDefault(p => Equals(p.ToothGalronexVisual3D, item));
                    if (toothGalronexVisual3D == null || !toothGalronexVisual3D.ToothGalronexVisual3D.SimulatedPreTreatmenTransform3D(MainWindow.Aligner ? mw : 100).Value.MatrixEquals(toothGalronexVisual3D.Transform3D.Value))
                    {
                        updateTeeth.Add(item);
                    }
                }
                if (updateTeeth.Count == 0)
                {
                    return;
                }
                var indices = updateTeeth.SelectMany(p => p.GumPoints).Distinct();
                // Setting this to -1 makes the next RefreshGumSection reapply the positions even
                // when the section number is unchanged.
                LastGumSectionRefreshed = -1;
                foreach (var index in indices)
                {
                    if (!GumData.ContainsKey(index))
                    {
                        continue;
                    }
                    var gumPoints = GumData[index];
                    Transform3DGroup group = new Transform3DGroup();

                    // Worked weights for distances 2 and 4 (sum 6). The closer tooth gets weight
                    // 100 − 200/6 ≈ 66.7 and falloff 100 − 200/6 ≈ 66.7, so total ≈ 44.4. The
                    // farther tooth gets weight ≈ 33.3 and falloff ≈ 33.3, so total ≈ 11.1. A
                    // single tooth at distance 3 gets weight 100 and falloff 50, so total is 50.
                    // At distance 6 the falloff reaches 0.
                    var sumOfDistance = gumPoints.Sum(p => p.Distance);
                    try
                    {
                        foreach (var point in gumPoints.OrderBy(p => p.Distance))
                        {
                            var toothGalronexVisual3D = point.GetToothGalronexVisual3D(MainViewModel);

                            var weight = (100 - ((point.Distance * 100) / sumOfDistance));

                            if (gumPoints.Count == 1)
                            {
                                weight = (point.Distance * 100) / sumOfDistance;
                            }

                            var weight2 = (100 - ((point.Distance * 100) / 6));
                            var total = ((weight2 / 100) * weight);

                            // Each tooth's simulated transform for the section is passed to
                            // GetDividedTransform3DGroup together with total and 100. The pieces
                            // are composed in the group, closest tooth first.
                            var t1 = GalronexHelpers.GetDividedTransform3DGroup(Transform3D.Identity, toothGalronexVisual3D.SimulatedPreTreatmenTransform3D(MainWindow.Aligner ? mw : 100), 100, total);

                            group.Children.Add(t1);
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                   

                    // The composed matrix is frozen into a MatrixTransform3D and stored per vertex
                    // index.
                    var mt = new MatrixTransform3D(group.Value);
                    GumDataTransformations[MainWindow.Aligner ? mw : 100][index] = mt;
                }
                // The refresh records are replaced with snapshots of every tooth's current
                // transform. The next call then only rebuilds vertices of teeth that have moved
                // since.
                GumLastRefreshDatas[MainWindow.Aligner ? mw : 100] = new List<GumLastRefreshData>();
                foreach (var item in AllVisuals.OfType<ToothGalronexVisual3D>().Where(p =>
                        p.ParentTheModel.Arch == ParentTheModel.Arch))
                {
                    GumLastRefreshDatas[MainWindow.Aligner ? mw : 100].Add(new GumLastRefreshData
                    {
                        ToothGalronexVisual3D = item,
                        Transform3D = new MatrixTransform3D(item.SimulatedPreTreatmenTransform3D(MainWindow.Aligner ? mw : 100).Value)
                    });
                }

                // The teeth are reset to their pre-treatment simulation after the computation. The
                // view model updates only when updateVisual is set, and CutBase passes false.
                AllTeethToPre();
                if (updateVisual)
                {
                    MainViewModel.Update();
                }
            }
            MainViewModel.GumTimer.Start();

        }

        /// <summary>
        /// Keyed by section, then by vertex index, holding that vertex's gum transform. Key 100 is
        /// used in non-aligner mode; each section number is its own key in aligner mode.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]

        public IDictionary<int, IDictionary<int, Transform3D>> GumDataTransformations { get; set; }

        /// <summary>
        /// In non-aligner mode the key-100 transforms are scaled to the section. Section 100
        /// applies them whole, section 0 applies identity, and any other section passes its number
        /// with 100 to GetDividedTransform3DGroup. Key 100 must already exist here. A section equal
        /// to the last one applied is skipped.
        /// </summary>
        public void RefreshGumSection(int? section = default(int?))
        {
            var correctSection = section ?? MainViewModel.ModelStatus.Section;
            if (MainWindow.ShowAlignerControls)
            {
                RefreshGumSectionAligner();
            }
            else
            {
                if (!MainViewModel.ModelStatus.ShowBase 
                    || !base.ShouldBeOnScreen
                    || LastGumSectionRefreshed == correctSection)
                {
                    return;
                }
                foreach (var item in GumDataTransformations[100])
                {
                    var t = Transform3D.Identity;
                    if (correctSection == 100)
                    {
                        t = item.Value;
                    }
                    else if (correctSection != 0)
                    {
                        t = GalronexHelpers.GetDividedTransform3DGroup(Transform3D.Identity, item.Value, 100, correctSection);
                    }

                    UpdateGumPosition(item.Key, t);

                }
                LastGumSectionRefreshed = correctSection;
            }

        }

        /// <summary>
        /// Section 0 resets to identity every vertex listed under the highest section key. Other
        /// sections apply their stored transforms directly. A section with no entry changes nothing
        /// and leaves LastGumSectionRefreshed as it was, so it is tried again later.
        /// </summary>
        private void RefreshGumSectionAligner()
        {
            if (!ShouldBeOnScreen || LastGumSectionRefreshed == MainViewModel.ModelStatus.Section)
                return;

            if (MainViewModel.ModelStatus.Section == 0)
            {
                foreach (var item in GumDataTransformations[GumDataTransformations.Keys.Max()])
                {
                    var t = Transform3D.Identity;
                    UpdateGumPosition(item.Key, t);
                }
                LastGumSectionRefreshed = MainViewModel.ModelStatus.Section;
                return;
            }

            if (GumDataTransformations.ContainsKey(MainViewModel.ModelStatus.Section))
            {
                foreach (var item in GumDataTransformations[MainViewModel.ModelStatus.Section])
                {
                    Transform3D t = item.Value;

                    UpdateGumPosition(item.Key, t);
                }
                LastGumSectionRefreshed = MainViewModel.ModelStatus.Section;
            }

        }

        /// <summary>
        /// The section whose gum positions are currently written to the mesh; -1 means none is
        /// valid.
        /// </summary>
        public int LastGumSectionRefreshed { get; set; }

        /// <summary>
        /// Applies the transform to the backed-up original position, so results are absolute rather
        /// than cumulative. A result whose X is NaN leaves the vertex as it is.
        /// </summary>
        private void UpdateGumPosition(int position, Transform3D transform3D)
        {


            var point = transform3D.Transform(OriginalPositions[position]);
            if (!double.IsNaN(point.X))
            {
                this.ToMeshGeometry3D().Positions[position] = point;
            }
        }
        /// <summary>
        /// Keyed by section, holding per-tooth snapshots from the last UpdateGum, which are used to
        /// detect moved teeth.
        /// </summary>
        public IDictionary<int, List<GumLastRefreshData>> GumLastRefreshDatas { get; set; }

        /// <summary>
        /// Copies from the largest existing key below id. Example: with keys 100 and 300, id 250
        /// copies from 100. Transforms are cloned, but refresh records are shared by reference.
        /// When no lower key exists, FirstOrDefault yields 0 and the section is seeded with
        /// identities instead. Ids under 100, or a call before GumData is loaded, do nothing.
        /// </summary>
        public void ClonePreviousSection(int id)
        {
            if (id < 100 || GumData == null)
                return;
            var previousWithPositiveRangeOrderByDesending = GumDataTransformations.Keys.OrderByDescending(p => p).FirstOrDefault(p => p < id);
            if (previousWithPositiveRangeOrderByDesending != 0)
            {
                if (!GumDataTransformations.ContainsKey(id))
                {
                    GumDataTransformations.Add(id, new Dictionary<int, Transform3D>());
                }
                else
                {
                    GumDataTransformations[id] = new Dictionary<int, Transform3D>();
                }

                foreach (var item in GumDataTransformations[previousWithPositiveRangeOrderByDesending])
                {
                    GumDataTransformations[id].Add(item.Key, item.Value.Clone());
                }

                if (!GumLastRefreshDatas.ContainsKey(id))
                {
                    GumLastRefreshDatas.Add(id, new List<GumLastRefreshData>());
                }
                else
                {
                    GumLastRefreshDatas[id] = new List<GumLastRefreshData>();
                }

                foreach (var item in GumLastRefreshDatas[previousWithPositiveRangeOrderByDesending])
                {
                    GumLastRefreshDatas[id].Add(item);
                }
            }
            else
            {
                GumInitialData(id);
            }
             this.Show();
        }

        /// <summary>
        /// In cutting mode, shown by the button caption, a selected base is cut at the clicked
        /// point. Any hit on this visual that has a point and a vertex index also appends a
        /// trim-line point, with its triangle weights, and redraws the line.
        /// </summary>
        public override void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e)
        {
            base.GalronexViewPort_VisualSelected(sender, e);
            if (IsSelected)
            {
                if (MainWindow.CutBasesBn.Content.ToString() == "Disable Base Cutting")
                {
                    CutBase(e.Point);
                }
            }

            if (e.SelectedVisual == this && e.Point != null && e.PositionIndex != null)
            {
                TrimLinePoints.AddLast(new PointData(e.PositionIndex.Value, e.Point.Value, this.ToMeshGeometry3D(),
                    new BracketHit
                    {
                        VertexIndex1 = e.Hit.VertexIndex1,
                        VertexIndex2 = e.Hit.VertexIndex2,
                        VertexIndex3 = e.Hit.VertexIndex3,
                        VertexWeight1 = e.Hit.VertexWeight1,
                        VertexWeight2 = e.Hit.VertexWeight2,
                        VertexWeight3 = e.Hit.VertexWeight3,
                    }));
                RefreshTrimLine();
            }
        }

        /// <summary>
        /// Clicked points on this mesh, in click order, which form the trim line.
        /// </summary>
        public LinkedList<PointData> TrimLinePoints { get; set; }

        /// <summary>
        /// Finds the tag named after this arch (TAG UPPER or TAG LOWER) and translates it by point
        /// minus objectMiddleMesh. The translation is composed onto the tag's existing transform.
        /// Nothing happens for a null point or a missing tag.
        /// </summary>
        void TranslateTag(Point3D? point)
        {
            if (point == null)
            {
                return;
            }

            var tag =
                GalronexViewPort.Children.FirstOrDefault(
                    p => AttachedProperties.GetName(p) == $"TAG {ParentTheModel.Arch.ToString().ToUpper()}");

            if (tag == null)
            {
                return;
            }

            Point3D objectMiddleMesh = new Point3D();

            if (tag.ToMeshGeometry3D() != null)
            {
                Visual3DHelper.FindBounds2(tag, tag.Transform,
                    tag.ToMeshGeometry3D().Positions.ToList()).GetCenter();
            }
            else
            {
                Visual3DHelper.FindBounds(tag, tag.Transform);
            }


            var mt = new TranslateTransform3D(point.Value - objectMiddleMesh);
            tag.Transform = Transform3DHelper.CombineTransform(tag.Transform, mt);
        }

        /// <summary>
        /// Restores the uncut mesh first, so each cut starts from the full geometry. At a non-zero
        /// section it moves to 0 and back, then recomputes the gum without a visual update.
        /// </summary>
        public void CutBase(Point3D? cutPoint = null)
        {
            if (!RestoreGum())
            {
                MessageBox.Show("Gum Not Found");
                return;
            }
            var prevSection = MainViewModel.ModelStatus.Section;
            if (prevSection != 0)
            {
                MainViewModel.MoveTo(0);
                MainViewModel.MoveTo(prevSection);
                UpdateGum(null, false);
            }

            // Without a clicked point, the cut passes through the base centre's X and Z at the
            // computed cutting height.
            var point = new Point3D(Center.X, GetCuttingHeight(), Center.Z);
            if (cutPoint.HasValue)
                point = cutPoint.Value;

            CutPoint = point;
            LastCut = MainViewModel.ModelStatus.Section;


            // The plane normal points down (−Y) for the upper arch and up (+Y) for the lower arch.
            // The cut result replaces the geometry only when it is not null.
            var normal = new Vector3D(0, -1, 0);

            if (ParentTheModel.Arch == TheModel.Arches.Lower)
            {
                normal = new Vector3D(0, 1, 0);
            }

            var meshGeometry3D = MeshGeometryHelper.Cut(Geometry.ToMeshGeometry3D(), point, normal);
            var cutted = meshGeometry3D.MeshPlaneCut(Geometry.ToMeshGeometry3D(), new Plane3D(point, normal));

            if (cutted != null)
            {
                Content.ToGeometryModel3D().Geometry = cutted;
            }
        }

        /// <summary>
        /// The section that was active when the last cut was made.
        /// </summary>
        public int LastCut { get; set; }

        /// <summary>
        /// A base whose arch is shown; its centre goes into the arch export.
        /// </summary>
        public bool IsActive => ShouldBeOnScreen;
        public Point3D? CutPoint { get; set; }

        public ModelVisual3D TagVisual { get; set; }

        /// <summary>
        /// The upper arch takes the highest gingival height plus 3.5, and the lower arch takes the
        /// lowest minus 3.5. Example: lower heights 2, 5 and 4 give 2 − 3.5 = −1.5. First throws
        /// unless the arch has at least one tooth.
        /// </summary>
        public double GetCuttingHeight()
        {
            var min = MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().First(p => p.ParentTheModel.Arch == ParentTheModel.Arch).ToothGingivalHeight;

            foreach (var item in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == ParentTheModel.Arch))
            {
                if (ParentTheModel.Arch == TheModel.Arches.Upper)
                {
                    if (item.ToothGingivalHeight > min)
                    {
                        min = item.ToothGingivalHeight;
                    }
                }
                else
                {
                    if (item.ToothGingivalHeight < min)
                    {
                        min = item.ToothGingivalHeight;
                    }
                }
            }

            if (ParentTheModel.Arch == TheModel.Arches.Upper)
            {
                return min + 3.5;
            }
            return min - 3.5;
        }

        /// <summary>
        /// Removes the previous tube and point markers by name. The markers are collected first, so
        /// the children collection is not changed while it is being enumerated.
        /// </summary>
        internal void RefreshTrimLine()
        {
            var trimLine = GalronexViewPort.CuttingPlaneChildrens.FirstOrDefault(p => AttachedProperties.GetName(p) == "TrimLine");
            if (trimLine != null)
            {
                GalronexViewPort.CuttingPlaneChildrens.Remove(trimLine);
            }

            var pointsToRemove = new List<Visual3D>();
            foreach (var p in GalronexViewPort.CuttingPlaneChildrens.Where(p => AttachedProperties.GetName(p) == "TrimLinePoint"))
            {
                pointsToRemove.Add(p);
            }
            foreach (var p in pointsToRemove)
            {
                GalronexViewPort.CuttingPlaneChildrens.Remove(p);
            }
            var points = new List<Point3D>();

            foreach (var pointData in TrimLinePoints)
            {
                var pointBuilder = new MeshBuilder();

                // Each point is rebuilt from its triangle hit on the current mesh, so markers
                // follow gum deformation. Each gets a blue sphere of radius 0.4.
                var pp = pointData.Hit.GetPoint3D(this.ToMeshGeometry3D());
                points.Add(pp);

                pointBuilder.AddEllipsoid(pp, 0.4, 0.4, 0.4, 20, 10);
                var pointModelVisual3D = pointBuilder.ToModelVisual3D(Materials.Blue);
                AttachedProperties.SetName(pointModelVisual3D, "TrimLinePoint");
                GalronexViewPort.CuttingPlaneChildrens.Add(pointModelVisual3D);
            }


            var tubeMeshBuilder = new MeshBuilder();
            // A green tube of radius 0.3 is drawn through all points in order.
            tubeMeshBuilder.AddTube(points, 0.3, 20, false);
            var tubeModel = tubeMeshBuilder.ToModelVisual3D(Materials.Green);
            AttachedProperties.SetName(tubeModel, "TrimLine");

            GalronexViewPort.CuttingPlaneChildrens.Add(tubeModel);
        }
    }

    /// <summary>
    /// A snapshot of one tooth's transform at the time of a gum computation. It is compared by
    /// tooth and transform.
    /// </summary>
    public class GumLastRefreshData : IEquatable<GumLastRefreshData>
    {
        public ToothGalronexVisual3D ToothGalronexVisual3D { get; set; }
        public Transform3D Transform3D { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is GumLastRefreshData && Equals((GumLastRefreshData)obj);
        }

        public bool Equals(GumLastRefreshData other)
        {
            return Equals(ToothGalronexVisual3D, other.ToothGalronexVisual3D) && Equals(Transform3D, other.Transform3D);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two member hashes with the multiplier 397, and a null member counts
                // as 0. The unchecked block lets the multiplication overflow without an exception.
                return ((ToothGalronexVisual3D != null ? ToothGalronexVisual3D.GetHashCode() : 0) * 397) ^ (Transform3D != null ? Transform3D.GetHashCode() : 0);
            }
        }
    }
}
