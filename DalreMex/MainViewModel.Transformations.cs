/*
 * Manages the staged-treatment view model's transformations, sections, tooth-axis data, model
 * visibility and cloud revisions. SaveTransformations pairs each section-0 child with children of
 * other sections that share its model type, arch, version and index, and writes their transforms
 * to the case service. LoadRevisions fills Transformations and TransformationId, which
 * LoadTransformations, LoadToothAxis and ReadBracketPositions then read. The section slider's
 * ticks are shared state: SplitSections, AddSection, DeleteSection and ReOrganizeSections each
 * rewrite them and reset the slider to its lowest tick. Update drives the redraw through
 * DetectChanges and FilterVisibleModels, which pick the models to show from opacity and
 * ModelStatus. GetRevisions builds compressed snapshots that SaveRevisions and GetCloudRevision
 * size-limit and serialize.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Globalization;
using System.ServiceModel;
using System.IO.Compression;
using System.Net.Http;
using DalreMex.CaseService;
using DalreMex.Extensions;
using DalreMex.Models;
using DalreMex.Modeling;
using TorviLio;
using DynamicProperty;
using HelixToolkit.Wpf;
using Modeling;
using Newtonsoft.Json;
using Omu.ValueInjecter;

namespace DalreMex
{
    public partial class MainViewModel : Observable
    {
        /// <summary>
        /// Collects one entry per matching staged child and sends the whole tree to the case
        /// service in one call. On success it shows a message and closes the main window. Any
        /// failure is shown in a message box instead, and the window stays open.
        /// </summary>
        public void SaveTransformations()
        {
            try
            {
                // The tree is addressed through chained indexer paths such as
                // Transformations/ItemN/TransformationsCollection/Item 1; every value written
                // below is a string.
                var smart = new SmartProperty();
                // Models that have no children yet are loaded first, so the section-0 children and
                // their staged counterparts exist before matching. A model that is still empty
                // after loading contributes nothing.
                foreach (var model in FileList.Models)
                    if (model.Models.Childrens.Count == 0)
                    {
                        LoadModel(model, mainWindow.ViewPort1, mainWindow);
                    }


                // The children of section-0 models are the reference set; each one's Name becomes
                // the Filename of every entry it matches.
                var unloadedModels = FileList.Models.Where(p => p.Section == 0).SelectMany(p => p.Models.Childrens).ToList();
                var q = 0;
                for (var i = 0; i < unloadedModels.Count(); i++)
                {
                    var selectedModel = unloadedModels[i];

                    // A counterpart must come from a non-zero section, share the reference child's
                    // parent model type, arch and version, and have the same Visual3D index.
                    // Models in section 0 are never matched against themselves.
                    var loadedModels = FileList.Models.Where(p => p.Section != 0 && p.ModelType == selectedModel.Visual3D.ParentTheModel.ModelType && p.Arch == selectedModel.Visual3D.ParentTheModel.Arch && p.Version == selectedModel.Visual3D.ParentTheModel.Version)
                        .SelectMany(p => p.Models.Childrens).Where(p => p.Visual3D.Index == selectedModel.Visual3D.Index);

                    foreach (var item in loadedModels)
                    {
                        // q counts matches across all reference children, not reference children,
                        // so the keys run Item1, Item2, ... with no gaps. Example: two references
                        // with 3 and 2 staged matches give Item1 to Item5.
                        q++;
                        Debug.WriteLine(item.Name);
                        // Filename comes from the reference child, while Index comes from the
                        // matched item; both are equal by the match rule above.
                        smart["Transformations"]
                            .ExtendedProperties["Item" + q]
                            .ExtendedProperties["Filename"].Value = selectedModel.Name;
                        smart["Transformations"]
                            .ExtendedProperties["Item" + q]
                            .ExtendedProperties["Index"].Value = item.Visual3D.Index.ToString();

                        // Each entry holds a single TransformationsCollection element, always
                        // keyed "Item 1", carrying the matched item's section and its parent
                        // model's version as Revision.
                        smart["Transformations"]
                            .ExtendedProperties["Item" + q]
                                .ExtendedProperties["TransformationsCollection"]
                            .ExtendedProperties["Item 1"].ExtendedProperties["Section"].Value = item.Visual3D.ParentTheModel.Section.ToString();
                        smart["Transformations"]
                            .ExtendedProperties["Item" + q]
                                .ExtendedProperties["TransformationsCollection"]
                            .ExtendedProperties["Item 1"].ExtendedProperties["Revision"].Value = item.Visual3D.ParentTheModel.Version.ToString();
                        // A stored OriginalTransform3D is preferred when it is present and differs
                        // from the identity matrix of a default MatrixTransform3D. Otherwise the
                        // value is whatever GetTransform3D returns for the reference visual
                        // against this item. Example: a wire loaded with LoadWireFromStl has a
                        // non-identity original transform, so that transform is written.
                        smart["Transformations"]
                            .ExtendedProperties["Item" + q]
                                .ExtendedProperties["TransformationsCollection"]
                                    .ExtendedProperties["Item 1"]
                                        .ExtendedProperties["Transformation"].ExtendedProperties = (item.Visual3D.OriginalTransform3D != null && !item.Visual3D.OriginalTransform3D.Value.Equals(new MatrixTransform3D().Value)) ? item.Visual3D.OriginalTransform3D.ToSmartProperty() : selectedModel.Visual3D.GetTransform3D(item.Visual3D).ToSmartProperty();
                    }
                }

                try
                {
                    var caseServiceClient = new CaseServiceClient();
                    // The existing TransformationId from LoadRevisions is reused so the same
                    // extras record is written; when none was loaded, a new Guid is generated for
                    // this save.
                    caseServiceClient.WriteCaseExtras(mainWindow.caseid, TransformationId ?? Guid.NewGuid(), "Transformations", smart.Properties);
                    MessageBox.Show("Finished Saving Transformations");
                    mainWindow.Close();
                }
                catch (Exception ex)
                {
                    // The inner exception is appended so service-level details are visible in the
                    // message.
                    MessageBox.Show(string.Format("{0} {1}", ex.Message, ex.InnerException));
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + " " + e.InnerException, "An Error have occurred");
            }
        }

        /// <summary>
        /// Prepares the section slider and tooth-axis data after revisions are loaded; it expects
        /// Transformations to be set, because LoadToothAxis reads it without a null check.
        /// </summary>
        public void LoadTransformations()
        {
            mainWindow.SectionPanel.Visibility = Visibility.Collapsed;
            // The default is 50 sections, which SplitSections turns into ticks 0, 2, ..., 100 (51
            // values).
            DoubleCollection sections = SplitSections(50);
            // Aligner cases replace the 51 ticks with an empty collection and then add ticks 0 and
            // 100 through AddSection, which also adds those sections to every tooth visual.
            // AddSection rebuilds the ticks from the first tooth visual, so at least one tooth
            // visual must exist here.
            if (mainWindow.Aligner)
            {
                mainWindow.SectionsSlider.Ticks = new DoubleCollection();
                sections = AddSection(0);
                sections = AddSection(100);
            }
            // LoadToothAxis is async void, so it returns at its first await and TootAxisData may
            // be assigned after this method has finished.
            LoadToothAxis();
            // sections holds the collection that the last call returned; after AddSection this is
            // the tick collection as it stood before ReOrganizeSections replaced it, so its count
            // can differ from the slider's final ticks.
            if (sections.Count() > 1)
            {
                mainWindow.StatusPanel.Visibility = Visibility.Visible;
            }
            if (sections.Count() >= 2 || mainWindow.Aligner)
            {
                mainWindow.SectionPanel.Visibility = Visibility.Visible;
            }
            Update();
        }

        /// <summary>
        /// Builds evenly spaced ticks from 0 to 100 by repeatedly adding 100/totalSections.
        /// Example: 50 gives a step of 2 and 51 ticks; 4 gives 0, 25, 50, 75, 100. Zero gives an
        /// infinite step, so only 0 is added. The slider is then reset to the lowest tick.
        /// </summary>
        public DoubleCollection SplitSections(int totalSections)
        {
            TotalSections = totalSections;
            var divided = new DoubleCollection();
            var part = 100d / totalSections;

            for (var i = 0d; i <= 100d; i += part)
            {
                divided.Add(i);
            }
            mainWindow.SectionsSlider.Ticks = divided;
            // Value, CurrSection, Maximum and Minimum are all taken from the new ticks, so the
            // view returns to the first section whenever the ticks change.
            mainWindow.SectionsSlider.Value = mainWindow.SectionsSlider.Ticks.Min();
            mainWindow.CurrSection = mainWindow.SectionsSlider.Ticks.Min();
            mainWindow.SectionsSlider.Maximum = mainWindow.SectionsSlider.Ticks.Max();
            mainWindow.SectionsSlider.Minimum = mainWindow.SectionsSlider.Ticks.Min();
            Update();
            return divided;
        }

        /// <summary>
        /// Adds a tick for id to the slider's current collection. Unless onlySlideBar is set, it
        /// also adds the section to every tooth visual and rebuilds the ticks from their sections.
        /// The base-visual clone step below runs in both cases.
        /// </summary>
        public DoubleCollection AddSection(int id, bool onlySlideBar = false)
        {
            var divided = mainWindow.SectionsSlider.Ticks;
            // The existing collection is changed in place, and no duplicate check is made before
            // adding.
            divided.Add(id);
            mainWindow.SectionsSlider.Ticks = divided;
            mainWindow.SectionsSlider.Value = mainWindow.SectionsSlider.Ticks.Min();
            mainWindow.CurrSection = mainWindow.SectionsSlider.Ticks.Min();
            mainWindow.SectionsSlider.Maximum = mainWindow.SectionsSlider.Ticks.Max();
            mainWindow.SectionsSlider.Minimum = mainWindow.SectionsSlider.Ticks.Min();
            // With onlySlideBar the tooth visuals are left untouched and the ticks keep the raw
            // added value instead of being rebuilt.
            if (!onlySlideBar)
            {
                foreach (var visual in AllVisuals.OfType<ToothGalronexVisual3D>())
                {
                    visual.AddSection(id);
                }
                ReOrganizeSections();
            }
            // Every base visual clones with an argument of ModelStatus.Section + 100, read after
            // the slider was reset above.
            foreach (var visual in AllVisuals.OfType<BaseGalronexVisual3D>())
            {
                visual.ClonePreviousSection(ModelStatus.Section + 100);
            }

            Update();
            return divided;
        }

        /// <summary>
        /// Removes the tick for id and the matching section from every tooth visual, then rebuilds
        /// the ticks. At least two ticks are kept: with two or fewer, nothing changes.
        /// </summary>
        public void DeleteSection(int id)
        {
            var divided = mainWindow.SectionsSlider.Ticks;
            if (divided.Count <= 2) return;
            // Remove deletes the first tick equal to id and does nothing when there is none; the
            // tooth visuals are still asked to delete the section.
            divided.Remove(id);
            mainWindow.SectionsSlider.Ticks = divided;
            mainWindow.SectionsSlider.Value = mainWindow.SectionsSlider.Ticks.Min();
            mainWindow.CurrSection = mainWindow.SectionsSlider.Ticks.Min();
            mainWindow.SectionsSlider.Maximum = mainWindow.SectionsSlider.Ticks.Max();
            mainWindow.SectionsSlider.Minimum = mainWindow.SectionsSlider.Ticks.Min();
            foreach (var visual in AllVisuals.OfType<ToothGalronexVisual3D>())
            {
                visual.DeleteSection(id);
            }
            ReOrganizeSections();
            Update();
        }

        /// <summary>
        /// Rebuilds the ticks from the first tooth visual's Aligners keys in ascending order, so
        /// only that visual's sections decide the slider. First throws when there are no tooth
        /// visuals.
        /// </summary>
        private void ReOrganizeSections()
        {
            mainWindow.SectionsSlider.Ticks = new DoubleCollection(AllVisuals.OfType<ToothGalronexVisual3D>().First().Aligners.Keys.OrderBy(p => p).Select(p => (double)p));
            mainWindow.SectionsSlider.Value = mainWindow.SectionsSlider.Ticks.Min();
            mainWindow.CurrSection = mainWindow.SectionsSlider.Ticks.Min();
            mainWindow.SectionsSlider.Maximum = mainWindow.SectionsSlider.Ticks.Max();
            mainWindow.SectionsSlider.Minimum = mainWindow.SectionsSlider.Ticks.Min();
            Update();
        }

        /// <summary>
        /// Assigned only by SplitSections in this file; AddSection and DeleteSection do not update
        /// it.
        /// </summary>
        public int TotalSections { get; set; }

        /// <summary>
        /// How far the current stage is along the treatment, from 0 (pre treatment) to 1 (the last stage).
        /// </summary>
        public double CurrentMovementPercent => mainWindow.SectionsSlider.Maximum > 0 ? ModelStatus.Section / mainWindow.SectionsSlider.Maximum : 0;

        /// <summary>
        /// Finds a tooth visual by matching its parent's arch name, its total point count and its
        /// distinct point count to the axis data. It returns the first match, or null when none
        /// matches.
        /// </summary>
        public ToothGalronexVisual3D GetToothByGeometry(ToothAxisData data)
        {
            var tooth = AllVisuals.OfType<ToothGalronexVisual3D>().FirstOrDefault(p => p.ParentTheModel.Arch.ToString() == data.Arch && p.TotalPoints == data.TotalPoints && p.DistinctPoints == data.DistinctPoints);
            return tooth;
        }

        /// <summary>
        /// Builds bracket positions from every Transformations entry whose key starts with
        /// "ToothAxisOrientation". The list is stored in BracketPositions as well as returned. When
        /// Transformations is null, an empty list is stored.
        /// </summary>
        public async Task<List<BracketPositionData>> ReadBracketPositions()
        {
            var bracketPositions2 = new List<BracketPositionData>();
            if (Transformations != null)
            {
                var toothAxis = Transformations.ExtendedProperties.Properties.Where(p => p.Key.StartsWith("ToothAxisOrientation"));
                foreach (var item in toothAxis)
                {
                    var bracketPositionData = new BracketPositionData();
                    // InjectFrom copies properties whose names match from the property entry onto
                    // the data object.
                    bracketPositionData.InjectFrom(item);
                    bracketPositionData.ToothToothMatrix = new Matrix3D();
                    // Structured entries take their matrix from the DistinctPointsMatrix child.
                    // Flat entries look up the STAT table instead.
                    if (item.ExtendedProperties.Any())
                        bracketPositionData.InjectFrom(item.ExtendedProperties["DistinctPointsMatrix"]);
                    else
                    {
                        var xlsSheet = await ConfigurationReader.ReadAsTable("STAT");
                        foreach (var row in xlsSheet)
                        {
                            // A row matches when column 1 equals the arch, column 2 the tooth
                            // number and column 3 the bracket type, with null cells compared as
                            // empty strings. The loop does not stop at a match, so the last
                            // matching row wins.
                            if ((row[1] ?? "").Equals(bracketPositionData.Arch) && (row[2] ?? "").Equals(bracketPositionData.ToothNumber) && (row[3] ?? "").Equals(bracketPositionData.BracketType))
                            {
                                // Columns 16 to 24 fill the 3x3 rotation row by row; translation
                                // is zero and M44 is 1, so the matrix only rotates and scales. If
                                // no row matches, the matrix set before the branch is kept.
                                bracketPositionData.ToothToothMatrix = new Matrix3D
                                   {
                                       M11 = Convert.ToDouble(row[16], CultureInfo.InvariantCulture),
                                       M12 = Convert.ToDouble(row[17], CultureInfo.InvariantCulture),
                                       M13 = Convert.ToDouble(row[18], CultureInfo.InvariantCulture),
                                       M14 = 0,

                                       M21 = Convert.ToDouble(row[19], CultureInfo.InvariantCulture),
                                       M22 = Convert.ToDouble(row[20], CultureInfo.InvariantCulture),
                                       M23 = Convert.ToDouble(row[21], CultureInfo.InvariantCulture),
                                       M24 = 0,

                                       M31 = Convert.ToDouble(row[22], CultureInfo.InvariantCulture),
                                       M32 = Convert.ToDouble(row[23], CultureInfo.InvariantCulture),
                                       M33 = Convert.ToDouble(row[24], CultureInfo.InvariantCulture),
                                       M34 = 0,

                                       OffsetX = 0,
                                       OffsetY = 0,
                                       OffsetZ = 0,
                                       M44 = 1
                                   };
                            }
                        }
                    }

                    if (bracketPositionData.ToothToothMatrix == null)
                        continue;

                    bracketPositions2.Add(bracketPositionData);
                }
            }
            BracketPositions = bracketPositions2;
            return bracketPositions2;
        }

        public List<BracketPositionData> BracketPositions { get; set; }

        /// <summary>
        /// Builds TootAxisData from every "ToothAxisOrientation" entry, which is stored in one of
        /// two formats. Structured entries carry their landmarks and matrices as child properties.
        /// Flat entries keep semicolon-separated numbers in Value, and their landmark keys and
        /// matrices come from a STAT table row.
        /// </summary>
        public async void LoadToothAxis()
        {
            var tootAxisData2 = new List<ToothAxisData>();
            foreach (var item in Transformations.ExtendedProperties.Properties.Where(p => p.Key.StartsWith("ToothAxisOrientation")))
            {
                var toothAxisData = new ToothAxisData();
                toothAxisData.InjectFrom(item);
                if (item.ExtendedProperties.Any())
                {
                    toothAxisData.Landmarks = new List<ToothAxisLandMark>();
                    // Only child keys starting with "p" are read as landmarks; the matrix children
                    // are injected separately below.
                    foreach (var lpf in item.ExtendedProperties.Where(p => p.Key.StartsWith("p")))
                    {
                        var toothAxisLandMark = new ToothAxisLandMark();
                        toothAxisLandMark.InjectFrom(lpf);
                        toothAxisData.Landmarks.Add(toothAxisLandMark);
                    }
                    // Each matrix is reset before injection, so values from the class initializer
                    // or an earlier entry cannot leak in.
                    toothAxisData.VpfToothTransform = new Matrix3D();
                    toothAxisData.InjectFrom(item.ExtendedProperties["VpfToothTransform"]);
                    toothAxisData.DistinctPointsMatrix = new Matrix3D();
                    toothAxisData.InjectFrom(item.ExtendedProperties["DistinctPointsMatrix"]);
                }
                else
                {
                    var itemCopy = item;
                    // Values 0 to 7 are read as four X,Y pairs. Fewer than eight values, or a
                    // non-numeric one, makes Convert throw for the whole load.
                    var splited = itemCopy.Value.ToString().Split(new[] { ';' });
                    // The invariant culture makes "." the decimal separator whatever the machine's
                    // locale.
                    var cs = CultureInfo.InvariantCulture;
                    var p1 = new Point3D(Convert.ToDouble(splited[0], cs), Convert.ToDouble(splited[1], cs), 0);
                    var p2 = new Point3D(Convert.ToDouble(splited[2], cs), Convert.ToDouble(splited[3], cs), 0);
                    var p3 = new Point3D(Convert.ToDouble(splited[4], cs), Convert.ToDouble(splited[5], cs), 0);
                    var p4 = new Point3D(Convert.ToDouble(splited[6], cs), Convert.ToDouble(splited[7], cs), 0);

                    toothAxisData.Landmarks = new List<ToothAxisLandMark>();
                    var testVpfToothTransform = new Matrix3D
                        {
                            M11 = Convert.ToDouble(splited[8], cs),
                            M12 = Convert.ToDouble(splited[9], cs),
                            M13 = Convert.ToDouble(splited[10], cs),
                            M14 =
                                0,

                            M21 = Convert.ToDouble(splited[11], cs),
                            M22 = Convert.ToDouble(splited[12], cs),
                            M23 = Convert.ToDouble(splited[13], cs),
                            M24 =
                                0,

                            M31 = Convert.ToDouble(splited[14], cs),
                            M32 = Convert.ToDouble(splited[15], cs),
                            M33 = Convert.ToDouble(splited[16], cs),
                            M34 =
                                0,

                            OffsetX = Convert.ToDouble(splited[17], cs),
                            OffsetY = Convert.ToDouble(splited[18], cs),
                            OffsetZ = Convert.ToDouble(splited[19], cs),
                            M44 = 1
                        };


                    var testDistinctPointsMatrix = new Matrix3D
                        {
                            M11 = Convert.ToDouble(splited[24 + 0], cs),
                            M12 = Convert.ToDouble(splited[24 + 1], cs),
                            M13 = Convert.ToDouble(splited[24 + 2], cs),
                            M14 = 0,

                            M21 = Convert.ToDouble(splited[24 + 4], cs),
                            M22 = Convert.ToDouble(splited[24 + 5], cs),
                            M23 = Convert.ToDouble(splited[24 + 6], cs),
                            M24 = 0,

                            M31 = Convert.ToDouble(splited[24 + 8], cs),
                            M32 = Convert.ToDouble(splited[24 + 9], cs),
                            M33 = Convert.ToDouble(splited[24 + 10], cs),
                            M34 = 0,

                            OffsetX = Convert.ToDouble(splited[24 + 12], cs),
                            OffsetY = Convert.ToDouble(splited[24 + 13], cs),
                            OffsetZ = Convert.ToDouble(splited[24 + 14], cs),
                            M44 = 1
                        };

                    // The STAT table is read again for every flat entry, inside the loop.
                    var xlsSheet = await ConfigurationReader.ReadAsTable("STAT");
                    foreach (var row in xlsSheet)
                    {
                        // A row matches on arch (column 1), tooth number (column 2) and bracket
                        // type (column 3). Every matching row adds four more landmarks, and the
                        // last one sets the matrices.
                        if ((row[1] ?? "").Equals(toothAxisData.Arch) && (row[2] ?? "").Equals(toothAxisData.ToothNumber) && (row[3] ?? "").Equals(toothAxisData.BracketType))
                        {
                            // The four parsed points get their keys from columns 6 to 9, in order.
                            // Only X and Y are kept, so Z is dropped.
                            toothAxisData.Landmarks.Add(new ToothAxisLandMark { X = p1.X, Y = p1.Y, Key = row[6] });
                            toothAxisData.Landmarks.Add(new ToothAxisLandMark { X = p2.X, Y = p2.Y, Key = row[7] });
                            toothAxisData.Landmarks.Add(new ToothAxisLandMark { X = p3.X, Y = p3.Y, Key = row[8] });
                            toothAxisData.Landmarks.Add(new ToothAxisLandMark { X = p4.X, Y = p4.Y, Key = row[9] });

                            // DistinctPointsMatrix takes columns 16 to 24 row by row, with zero
                            // translation and M44 set to 1.
                            toothAxisData.DistinctPointsMatrix.M11 = Convert.ToDouble(row[16], CultureInfo.InvariantCulture);
                            toothAxisData.DistinctPointsMatrix.M12 = Convert.ToDouble(row[17], CultureInfo.InvariantCulture);
                            toothAxisData.DistinctPointsMatrix.M13 = Convert.ToDouble(row[18], CultureInfo.InvariantCulture);
                            toothAxisData.DistinctPointsMatrix.M14 = 0;
                            toothAxisData.DistinctPointsMatrix.M21 = Convert.ToDouble(row[19], CultureInfo.InvariantCulture);
                            toothAxisData.DistinctPointsMatrix.M22 = Convert.ToDouble(row[20], CultureInfo.InvariantCulture);
                            toothAxisData.DistinctPointsMatrix.M23 = Convert.ToDouble(row[21], CultureInfo.InvariantCulture);
                            toothAxisData.DistinctPointsMatrix.M24 = 0;
                            toothAxisData.DistinctPointsMatrix.M31 = Convert.ToDouble(row[22], CultureInfo.InvariantCulture);
                            toothAxisData.DistinctPointsMatrix.M32 = Convert.ToDouble(row[23], CultureInfo.InvariantCulture);
                            toothAxisData.DistinctPointsMatrix.M33 = Convert.ToDouble(row[24], CultureInfo.InvariantCulture);
                            toothAxisData.DistinctPointsMatrix.M34 = 0;
                            toothAxisData.DistinctPointsMatrix.OffsetX = 0;
                            toothAxisData.DistinctPointsMatrix.OffsetY = 0;
                            toothAxisData.DistinctPointsMatrix.OffsetZ = 0;
                            toothAxisData.DistinctPointsMatrix.M44 = 1;

                            // VpfToothTransform takes columns 26 to 34 the same way, again with no
                            // translation.
                            toothAxisData.VpfToothTransform.M11 = Convert.ToDouble(row[26], CultureInfo.InvariantCulture);
                            toothAxisData.VpfToothTransform.M12 = Convert.ToDouble(row[27], CultureInfo.InvariantCulture);
                            toothAxisData.VpfToothTransform.M13 = Convert.ToDouble(row[28], CultureInfo.InvariantCulture);
                            toothAxisData.VpfToothTransform.M14 = 0;
                            toothAxisData.VpfToothTransform.M21 = Convert.ToDouble(row[29], CultureInfo.InvariantCulture);
                            toothAxisData.VpfToothTransform.M22 = Convert.ToDouble(row[30], CultureInfo.InvariantCulture);
                            toothAxisData.VpfToothTransform.M23 = Convert.ToDouble(row[31], CultureInfo.InvariantCulture);
                            toothAxisData.VpfToothTransform.M24 = 0;
                            toothAxisData.VpfToothTransform.M31 = Convert.ToDouble(row[32], CultureInfo.InvariantCulture);
                            toothAxisData.VpfToothTransform.M32 = Convert.ToDouble(row[33], CultureInfo.InvariantCulture);
                            toothAxisData.VpfToothTransform.M33 = Convert.ToDouble(row[34], CultureInfo.InvariantCulture);
                            toothAxisData.VpfToothTransform.M34 = 0;
                            toothAxisData.VpfToothTransform.OffsetX = 0;
                            toothAxisData.VpfToothTransform.OffsetY = 0;
                            toothAxisData.VpfToothTransform.OffsetZ = 0;
                            toothAxisData.VpfToothTransform.M44 = 1;
                        }
                    }
                }
                tootAxisData2.Add(toothAxisData);
            }
            // The property is replaced in one step after all entries are built, so readers never
            // see a partly filled list.
            TootAxisData = tootAxisData2;
        }

        public List<ToothAxisData> TootAxisData { get; set; }

        public string LastSetupName { get; set; }

        /// <summary>
        /// Reads the case's "Transformations" extras. Each entry overwrites TransformationId and
        /// Transformations, so the last entry wins. With no entries, both keep their previous
        /// values. The method returns true whenever the service call does not throw.
        /// </summary>
        public bool LoadRevisions()
        {
            var caseServiceClient = new CaseServiceClient();
            foreach (var extras in caseServiceClient.ReadCaseExtras(mainWindow.caseid, "Transformations"))
            {
                TransformationId = extras.Key;
                Transformations = new SmartProperty { Properties = extras.Value }["Transformations"];
            }

            return true;

        }



        /// <summary>
        /// Models with no children are rejected with an exception before being added; a successful
        /// add triggers a redraw.
        /// </summary>
        public void AddGalronexVisual(TheModel parentTheModel)
        {
            if (parentTheModel.Models.Childrens.Count == 0) throw new Exception("No Models");
            FileList.Models.Add(parentTheModel);
            Update();
        }

        /// <summary>
        /// Loads a wire STL for one arch and places it on a new plane. The plane is orange and
        /// green for the upper arch and blue and pink otherwise. Both the wire model and the
        /// plane's model are added to the file list.
        /// </summary>
        public void LoadWireFromStl(TheModel.Arches arch, string path)
        {
            var stlReader = new StLReader(null);
            var result = stlReader.Read(path);
            var model = new TheModelBuilder(arch + "Wire", arch, TheModel.ModelTypes.Wire);
            var wire = new WireGalronexVisual3D(0, model.TheModel, mainWindow.ViewPort1, Model3DHelper.VisualToModel3DGroup(stlReader.ToModel3D()).Content, arch);
            wire.Content = result.Children[0];
            wire.CreatePlane(arch + "Plane",
                arch == TheModel.Arches.Upper ? Colors.Orange : Colors.Blue,
                arch == TheModel.Arches.Upper ? Colors.Green : Colors.Pink);
            // The bounds are measured with an identity transform, so the translation moves the
            // wire's own center onto the plane center. Example: center (10, 0, 5) and plane center
            // (0, 0, 0) give a translation of (-10, 0, -5).
            var center = Visual3DHelper.FindBounds(wire, new MatrixTransform3D());
            wire.Transform = new TranslateTransform3D(
                center.GetCenter().X * -1 + wire.Plane.Center.X,
                center.GetCenter().Y * -1 + wire.Plane.Center.Y,
                center.GetCenter().Z * -1 + wire.Plane.Center.Z);
            // FinalTransform3D is assigned back after each step; the bounds are then measured
            // again, so the rotation pivots about the moved center.
            wire.Transform = wire.FinalTransform3D;
            center = Visual3DHelper.FindBounds(wire, new MatrixTransform3D());
            // Rotates -90 degrees about the X axis around that center, combined after the
            // translation.
            var rx270 = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1,0, 0), -90), center.GetCenter());
            wire.Transform = Transform3DHelper.CombineTransform(wire.Transform, rx270);
            wire.Transform = wire.FinalTransform3D;
            // The cloned result is kept as OriginalTransform3D; SaveTransformations writes it when
            // it is not identity.
            wire.OriginalTransform3D = wire.Transform.Clone();
            AddGalronexVisual(model.AddVisualGetFinalTheModel(wire));


            AddGalronexVisual(wire.Plane.ParentTheModel);
        }


        /// <summary>
        /// Redraws after a state change: it restores all visuals, applies visibility and opacity,
        /// then refreshes symmetry, occlusogram and controls. Exceptions are caught and discarded,
        /// so a failing step silently skips the steps after it.
        /// </summary>
        public async void Update()
        {
            try
            {
                RestoreAllVisuals();
                // DetectChanges returns the visible models only when opacity or visibility
                // changed. Otherwise it returns an empty list, and no fading happens.
                foreach (var mitem in DetectChanges())
                {
                    // Only downloaded base models fade, and only their visible children, to the
                    // arch opacity set by DetectChanges.
                    if (mitem.ModelType == TheModel.ModelTypes.Base && mitem.Downloaded)
                    {
                        foreach (var item in mitem.Models.Childrens.Where(p => p.Visual3D.Visible))
                        {
                            item.Visual3D.Fade(mitem.Opacity);
                        }
                    }
                }
                ShowHideToothSymmetry();
                DrawOcclussogram();
                ShowControls();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks every tooth visual to refresh its symmetry display.
        /// </summary>
        public void ShowHideToothSymmetry()
        {
            foreach (var visual in AllVisuals.OfType<ToothGalronexVisual3D>())
            {
                visual.ShowSymetry();
            }
        }
        void ShowControls()
        {
            // The wire checkbox and the movements expander are shown only when a wire visual
            // exists and the case is not an aligner.
            if (AllVisuals.OfType<WireGalronexVisual3D>().Any() && !mainWindow.Aligner)
            {
                mainWindow.control.ShowWireCb.Visibility = Visibility.Visible;
                mainWindow.ReviseSetupControl.MovementsOnWirExpander.Visibility = Visibility.Visible;
            }
            else
            {
                mainWindow.ReviseSetupControl.MovementsOnWirExpander.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Occlusograms are drawn only when the viewport option is on and the current section is 0
        /// or at least 100. All intersections are gathered before any tooth is drawn.
        /// </summary>
        void DrawOcclussogram()
        {
            List<ParallelOcclussionData> intersections = new List<ParallelOcclussionData>();
            if (mainWindow.ViewPort1.Occlussogram && (ModelStatus.Section == 0 || ModelStatus.Section >= 100))
            {
                foreach (var item in mainWindow.ViewPort1.GalronexScreenVisuals().OfType<ToothGalronexVisual3D>())
                {
                    var inter = item.GetIntersectingOpositArchVisual3Ds().ToList();
                    var occlussogram = item.GetExistingOcclussogram(inter);
                    intersections.Add(new ParallelOcclussionData { Tooth = item, Intersections = inter });
                }
            }
            foreach (var item in intersections)
            {
                item.Tooth.DrawOcclussogram(item.Intersections);
            }
        }
        /// <summary>
        /// Copies the upper and lower opacity onto models of each arch, then sets Visible from
        /// FilterVisibleModels. It reports whether anything changed by returning the visible list,
        /// or an empty list when nothing changed. Models with any other arch keep their opacity.
        /// </summary>
        public IEnumerable<TheModel> DetectChanges()
        {
            var changed = false;
            foreach (var model in FileList.Models)
            {
                if (model.Arch == TheModel.Arches.Upper)
                {
                    if (model.Opacity != UpperOpacity)
                    {
                        model.Opacity = UpperOpacity;
                        changed = true;
                    }
                }
                if (model.Arch == TheModel.Arches.Lower)
                {
                    if (model.Opacity != LowerOpacity)
                    {
                        model.Opacity = LowerOpacity;
                        changed = true;
                    }
                }
            }
            var visible = FilterVisibleModels();
            foreach (var item in visible)
            {
                if (!item.Visible)
                {
                    item.Visible = true;
                    changed = true;
                }
            }
            // Except uses the models' default equality, so every model not returned by the filter
            // is hidden.
            foreach (var item in FileList.Models.Except(visible))
            {
                if (item.Visible)
                {
                    item.Visible = false;
                    changed = true;
                }
            }
            if (changed)
            {
                return visible;
            }
            return new List<TheModel>();
        }
        /// <summary>
        /// Picks the models for the current section. Base or tooth models are shown, never both,
        /// and brackets are added when ShowBrackets is set. Each model must be downloaded, have
        /// opacity above 0, match the current section and match the per-arch version in
        /// ModelStatus.Version. With ModelStatus null, nothing is visible.
        /// </summary>
        public IEnumerable<TheModel> FilterVisibleModels()
        {
            // SelectedArch is refreshed from the opacities on every call, even when ModelStatus is
            // null.
            UpdateSelectedArches();
            if (ModelStatus != null)
            {
                var visible = new List<TheModel>();
                if (ModelStatus.ShowBase)
                {
                    visible.AddRange(FileList.Models.Where(p => p.ModelType == TheModel.ModelTypes.Base).Where(p => p.Downloaded).Where(p => p.Opacity > 0).Where(p => p.Arch == TheModel.Arches.Upper).Where(p => p.Section == ModelStatus.Section).Where(p => p.Version == ModelStatus.Version.UpperBase));
                    visible.AddRange(FileList.Models.Where(p => p.ModelType == TheModel.ModelTypes.Base).Where(p => p.Downloaded).Where(p => p.Opacity > 0).Where(p => p.Arch == TheModel.Arches.Lower).Where(p => p.Section == ModelStatus.Section).Where(p => p.Version == ModelStatus.Version.LowerBase));
                }
                else
                {
                    visible.AddRange(FileList.Models.Where(p => p.ModelType == TheModel.ModelTypes.Tooth).Where(p => p.Downloaded).Where(p => p.Opacity > 0).Where(p => p.Arch == TheModel.Arches.Upper).Where(p => p.Section == ModelStatus.Section).Where(p => p.Version == ModelStatus.Version.UpperTooth));
                    visible.AddRange(FileList.Models.Where(p => p.ModelType == TheModel.ModelTypes.Tooth).Where(p => p.Downloaded).Where(p => p.Opacity > 0).Where(p => p.Arch == TheModel.Arches.Lower).Where(p => p.Section == ModelStatus.Section).Where(p => p.Version == ModelStatus.Version.LowerTooth));
                }
                if (ModelStatus.ShowBrackets)
                {
                    visible.AddRange(FileList.Models.Where(p => p.ModelType == TheModel.ModelTypes.Bracket).Where(p => p.Downloaded).Where(p => p.Opacity > 0).Where(p => p.Arch == TheModel.Arches.Upper).Where(p => p.Section == ModelStatus.Section).Where(p => p.Version == ModelStatus.Version.UpperBrackets));
                    visible.AddRange(FileList.Models.Where(p => p.ModelType == TheModel.ModelTypes.Bracket).Where(p => p.Downloaded).Where(p => p.Opacity > 0).Where(p => p.Arch == TheModel.Arches.Lower).Where(p => p.Section == ModelStatus.Section).Where(p => p.Version == ModelStatus.Version.LowerBrackets));
                }
                return visible;
            }
            return new List<TheModel>();
        }

        /// <summary>
        /// Maps the two opacities to SelectedArch. Both zero gives None, both positive gives Both,
        /// zero upper gives Lower and zero lower gives Upper. A negative value paired with a
        /// positive one matches no branch and leaves SelectedArch unchanged.
        /// </summary>
        private void UpdateSelectedArches()
        {
            if (UpperOpacity == 0 && LowerOpacity == 0)
            {
                SelectedArch = Arches.None;
            }
            else if (UpperOpacity > 0 && LowerOpacity > 0)
            {
                SelectedArch = Arches.Both;
            }
            else if (UpperOpacity == 0)
            {
                SelectedArch = Arches.Lower;
            }
            else if (LowerOpacity == 0)
            {
                SelectedArch = Arches.Upper;
            }
        }

        public Dictionary<Guid, List<DataProperty>> Revisions { get; set; }

        /// <summary>
        /// Posts the case's revisions to the big-data endpoint. The payload is first size-limited,
        /// and its JSON is kept on the main window. A failed post is only reported in a message
        /// box.
        /// </summary>
        public async Task SaveRevisions()
        {
            // GetRevisions adds the current state as a new revision each time it is called.
            var dynamicObject = new DynamicObject<IDictionary<string, CloudRevision>>
            {
                tablename = "CloudRevisions",
                uniqueid = mainWindow.caseid.ToString(),
                data = GetRevisions()
            };

            var json = JsonConvert.SerializeObject(dynamicObject);
            // Drops the oldest revision by SavedDate until the UTF-8 size is at most 1024 * 495 =
            // 506,880 bytes or one revision is left. Only the copy returned by GetRevisions is
            // trimmed; CloudRevisions keeps every entry.
            while (Encoding.UTF8.GetByteCount(json) > 1024 * 495 && dynamicObject.data.Count > 1)
            {
                var lessRecent = dynamicObject.data.OrderBy(p => p.Value.SavedDate).FirstOrDefault();
                dynamicObject.data.Remove(lessRecent);
                json = JsonConvert.SerializeObject(dynamicObject);
            }

            // The JSON is stored before posting, so the main window has it even if the request
            // fails.
            mainWindow.CloudRevision = json;
            try
            {
                var response = await new Helpers.GalronexApiHttpClient().PostAsync("/api/BigData/DynamicBigData", new StringContent(json, Encoding.Unicode, "application/json"));
                response.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Builds the same size-limited JSON as SaveRevisions without sending it. It still records
        /// the current state in CloudRevisions through GetRevisions.
        /// </summary>
        public string GetCloudRevision()
        {
            var revisions = GetRevisions();
            var dynamicObject = new DynamicObject<IDictionary<string, CloudRevision>>
            {
                tablename = "CloudRevisions",
                uniqueid = mainWindow.caseid.ToString(),
                data = revisions
            };

            var json = JsonConvert.SerializeObject(dynamicObject);
            while (Encoding.UTF8.GetByteCount(json) > 1024 * 495 && dynamicObject.data.Count > 1)
            {
                var oldest = dynamicObject.data.OrderBy(p => p.Value.SavedDate).FirstOrDefault();
                dynamicObject.data.Remove(oldest);
                json = JsonConvert.SerializeObject(dynamicObject);
            }

            return json;
        }

        /// <summary>
        /// Records the current state under a new setup name in CloudRevisions and returns
        /// compressed copies of all revisions. A revision with the same setup name is overwritten.
        /// The copies have their item lists serialized to JSON and compressed, and only the
        /// compressed field is set.
        /// </summary>
        private IDictionary<string, CloudRevision> GetRevisions()
        {
            var setupName = GetNewSetupName2();
            // CloudRevisions is created on first use, so the first call starts with just this
            // revision.
            if (CloudRevisions == null) CloudRevisions = new Dictionary<string, CloudRevision>();


            var cloudRevision = new CloudRevision
            {
                CloudItemRevisions = new List<CloudItemRevision>(),
                UserName = mainWindow.UserName,
                SavedDate = DateTime.UtcNow,
                SetupName = setupName,
                CaseType = mainWindow.Aligner ? "Aligner" : "IDB"
            };
            // Existing revisions are cleaned before the new one is added, so the revision built
            // here is not passed through CleanBracketPoints.
            CleanBracketPoints(CloudRevisions);
            // Every visual that implements ICloudSaveable adds its own item revision to the
            // snapshot.
            foreach (var item in AllVisuals.OfType<ICloudSaveable>())
            {
                var revision = item.GetCloudRevision();
                cloudRevision.CloudItemRevisions.Add(revision);
            }
            CloudRevisions[setupName] = cloudRevision;
            var compressedData = new Dictionary<string, CloudRevision>();
            foreach (var c in CloudRevisions)
            {
                compressedData.Add(c.Key, new CloudRevision
                {
                    CaseType = c.Value.CaseType,
                    SavedDate = c.Value.SavedDate,
                    SetupName = c.Value.SetupName,
                    UserName = c.Value.UserName,
                    CloudItemRevisionsCompressed = Compress(JsonConvert.SerializeObject(c.Value.CloudItemRevisions))
                });

            }

            return compressedData;
        }
    }
}
