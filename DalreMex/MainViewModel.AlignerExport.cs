/*
 * Manages aligner stages and assembles the 3D models that are printed or exported, as one part of
 * the main view model. Stage keys are aligner numbers times 100 (aligner 3 is section 300).
 * ModelStatus.Section holds the current stage and is shared state: SplitAligners, GetPrintAligner,
 * UpdateTags and the MoveTo helpers all read or change it, so a result depends on the stage these
 * calls leave behind. Background export code reaches the UI-owned visuals through
 * mainWindow.Dispatcher.Invoke. Cast meshes are stored per arch in _casts by SetTransformedMesh
 * and SetBracketBase3DModel, and the arch indexer reads them back.
 */
#region Using Directives
using DalreMex.Aligners;
using DalreMex.Extensions;
using DalreMex.Modeling;
using DigitalRune.Geometry.Meshes;
using FontAwesome.WPF;
using HelixToolkit.Wpf;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using IO = System.IO.File;
using Point3D = System.Windows.Media.Media3D.Point3D;
#endregion
namespace DalreMex
{
    public partial class MainViewModel : Observable
    {
        /// <summary>
        /// True only when the first base visual in AllVisuals has a GumDiskPath that exists as a
        /// file. It is false when there is no base visual at all.
        /// </summary>
        private bool HasCalculatedPoints()
        {            
            // Despite its name, this holds only the first BaseGalronexVisual3D, or null when there
            // is none.
            var allModels = AllVisuals.OfType<BaseGalronexVisual3D>().FirstOrDefault();

            if (allModels != null)
            {
                if (IO.Exists(allModels.GumDiskPath)) return true;
            }
            return false;
        }

        public void RevisionChanged()
        {
            // The loaded revision is cleared before the next one loads. The slider value is
            // truncated to an int, so a value of 3 loads "Setup 3".
            CleanLoadedCloudRevision();

            LoadCloudRevisionForSetup("Setup " + (int)mainWindow.VersionSlider.Value);
        }

        /// <summary>
        /// Commits each pending stripper. It leaves the cutting-plane editing view, takes the
        /// current section and is attached to its first tooth as a stripper indicator. The pending
        /// list is then emptied and the view updated.
        /// </summary>
        public void FinishStripping()
        {
            foreach (var stripper in Strippers)
            {
                // The manipulator is removed only when the stripper's visual is still shown. Both
                // are taken out together.
                if (mainWindow.ViewPort1.CuttingPlaneChildrens.Contains(stripper.Visual3D))
                {
                    mainWindow.ViewPort1.CuttingPlaneChildrens.Remove(stripper.Visual3D);
                    mainWindow.ViewPort1.CuttingPlaneChildrens.Remove(stripper.CombinedManipulator);
                }

                stripper.Section = mainWindow.MainViewModel.ModelStatus.Section;
                // The indicator is built from the stripper's own 3D content. The content is read
                // before the visual could be changed again.
                var model  = stripper.Visual3D.Content;
                stripper.StripperIndicator = new StripperIndicatorVsiVisual(stripper.Tooth1, stripper.Tooth2, stripper, mainWindow.ViewPort1, mainWindow.ViewPort1.CuttingPlaneGroup, model);

                // Only Tooth1 records the stripper. Tooth2 is passed only to the indicator.
                stripper.Tooth1.Strippers.Add(stripper);


            }
            // The list is cleared after the loop rather than inside it, because it is being
            // enumerated above.
            mainWindow.MainViewModel.Strippers.Clear();
            Update();
        }

        /// <summary>
        /// Lists the aligner numbers at which a stripping (IPR) indicator exists and shows the
        /// panel only when there is at least one. Sections come from the first tooth's aligners.
        /// First throws when there is no tooth visual.
        /// </summary>
        public void UpdateIPRSections()
        {
            var aligners = AllVisuals.OfType<ToothGalronexVisual3D>().First().Aligners;
            if (aligners == null) return;
            List<Aligner> aligners2 = new List<Aligner>();
            foreach (var aligner in aligners)
            {
                // An aligner is listed when any stripper indicator's section equals its key.
                if (VsiList.OfType<StripperIndicatorVsiVisual>().Any(p => p.Stripper.Section == aligner.Key))
                {
                    aligners2.Add(aligner);
                }
            }
            mainWindow.IPRText.Text = "";
            foreach (var aligner in aligners2)
            {
                // Keys are stage sections, so key 300 is shown as aligner 3. With keys 300 and 700
                // the text becomes "3, 7, " before it is trimmed.
                mainWindow.IPRText.Text += aligner.Key/100 + ", ";
            }
            if (mainWindow.IPRText.Text.EndsWith(", "))
            {
                // Drops the trailing ", " left by the loop.
                mainWindow.IPRText.Text = mainWindow.IPRText.Text.Remove(mainWindow.IPRText.Text.Length - 2);
            }

            mainWindow.IPRPanel.Visibility = aligners2.Any() ? Visibility.Visible : Visibility.Collapsed;
        }


        /// <summary>
        /// Recomputes the aligner stages of one tooth, from the current section onward or, with
        /// redoAll, for every setup stage above 0. With automatic generation off, only the tooth's
        /// manipulator and attachments are refreshed.
        /// </summary>
        public void SplitAligners(ToothGalronexVisual3D tooth, bool redoAll = false)
        {
            if (mainWindow.control.AutoAlignerGeneration.IsChecked != true)
            {
                tooth.UpdateManipulator();
                tooth.UpdateAttachments();
                return;
            }
            // Nothing is done when the tooth has no aligner at the current section.
            if (!tooth.Aligners.ContainsKey(ModelStatus.Section)) return;

            // The aligner at the current section is the reference. Its key bounds the range, and
            // its transformation may be copied onward.
            var firstAligner = tooth.Aligners[ModelStatus.Section];
            var aligners = tooth.Aligners.Where(p => p.IsSetup && p.Key >= firstAligner.Key);
            if (redoAll)
            {
                aligners = tooth.Aligners.Where(p => p.IsSetup && p.Key > 0);
            }



            // The query is turned into a list first, because the loop body moves sections and may
            // delete them.
            foreach (var aligner in aligners.ToList())
            {
                if (ModelStatus.Section != aligner.Key)
                {
                    // Makes the aligner's key the current section so that the indexer below and
                    // AlignerSplit work on that stage.
                    MoveToothAndSectionTo(tooth, aligner.Key);
                }
                var selectedAligner = tooth.Aligners[ModelStatus.Section];

                if (mainWindow.ReviseSetupControl.OverrideAfterAlignersCb.IsChecked == true)
                {
                    // With the override box checked, every later stage is reset to a clone of the
                    // reference transformation. Cloning keeps the stages from sharing one object.
                    selectedAligner.Transformation = firstAligner.Transformation.Clone();
                }
                    
                // The nearest earlier setup aligner. A stage is only handled when a setup aligner
                // with a lower key exists; otherwise First throws.
                var lastAligner = tooth.Aligners.Where(p => p.Key < selectedAligner.Key && p.IsSetup).OrderByDescending(p => p.Key).First();

                tooth.AlignerSplit();

                // Stages between the previous setup and this one in which no tooth moves are
                // deleted before the new stages are fixed on all teeth.
                CleanEmptyAligners(lastAligner, selectedAligner);

                CloneAlignersDifferentThanLast(lastAligner, selectedAligner);


            }

            // Every tooth is returned to the reference section and redrawn, because the loop left
            // the current section at the last stage it handled.
            foreach (var t in AllVisuals.OfType<ToothGalronexVisual3D>())
            {
                MoveToothAndSectionTo(t, firstAligner.Key);
                t.UpdateTransform();
                t.UpdateAttachments();
                t.UpdateManipulator();
            }

        }

        /// <summary>
        /// Lets every tooth, not only the split one, bring its stages between the two setup
        /// aligners in line with each other.
        /// </summary>
        private void CloneAlignersDifferentThanLast(Aligner prevAligner, Aligner lastAligner)
        {
            foreach (var tooth in AllVisuals.OfType<ToothGalronexVisual3D>())
            {
                tooth.FixNewAligners(prevAligner, lastAligner);
            }
        }



        /// <summary>
        /// Deletes every stage strictly between the two aligners' keys in which no tooth has a
        /// Speed above 0. Keys are collected first and deleted afterwards, so no collection changes
        /// while it is enumerated.
        /// </summary>
        private void CleanEmptyAligners(Aligner prevAligner, Aligner lastAligner)
        {
            List<int> emptyAt = new List<int>();
            // Candidate stages are taken from the first tooth. Every tooth is expected to hold an
            // aligner at each of these keys, or the lookup below throws.
            foreach (var aligner in AllVisuals.OfType<ToothGalronexVisual3D>().First().Aligners.Where(p=>p.Key > prevAligner.Key && p.Key < lastAligner.Key) )
            {
                bool clean = true;
                foreach (var tooth in AllVisuals.OfType<ToothGalronexVisual3D>())
                {
                    if (tooth.Aligners[aligner.Key].Speed > 0)
                    {
                        clean = false;
                        break;
                    }
                }

                if (clean)
                {
                    emptyAt.Add(aligner.Key);
                }
            }
            var cleaned = 0;
            foreach (var index in emptyAt)
            {
                // Each earlier deletion lowers the key passed by 100. Empty stages at 300 and 500
                // lead to DeleteSection(300) and then DeleteSection(400).
                DeleteSection(index - cleaned);
                cleaned += 100;
            }
        }


        /// <summary>
        /// This will combain all aligner actions so far in a single ModelVisual3D
        /// </summary>
        /// <param name="arch"></param>
        /// <param name="section"></param>
        /// <param name="addJigs"></param>
        /// <returns></returns>
        public ModelVisual3D GetPrintAligner(TheModel.Arches arch, double section, bool addJigs =false)
        {
            // All three view options are switched on, so the bases and both arches are present
            // when their content is copied.
            mainWindow.control.ShowBaseCb.IsChecked = true;
            mainWindow.control.ViewUpperCb.IsChecked = true;
            mainWindow.control.ViewLowerCb.IsChecked = true;

            // Moves the gum and the teeth to the requested section. The section is truncated to an
            // int for both calls.
            RefreshGum((int)section, true);
            MoveTo((int) section);
            ModelVisual3D modelT = new ModelVisual3D();
            
            // Teeth, bases and jigs of the requested arch are taken from this one snapshot.
            var allToothAndBases = AllVisuals.Where(p => p.ParentTheModel.Arch == arch).ToList();
            foreach (var t in allToothAndBases.Where(p => p is ToothGalronexVisual3D || p is BaseGalronexVisual3D))
            {
                var thebase = t as BaseGalronexVisual3D;
                if (thebase != null)
                {
                    // A base with a cut point is cut here, before its content is copied. This
                    // happens before the extraction check.
                    if (thebase.CutPoint.HasValue)
                    {
                        thebase.CutBase(thebase.CutPoint);
                    }
                }
                var tooth = t as ToothGalronexVisual3D;
                if (tooth != null && tooth.Extracted)
                {
                    // Extracted teeth are left out of the printed aligner.
                    continue;
                }
                // The new visual takes the same content and transform, so it sits as it does on
                // screen.
                modelT.Children.Add(new ModelVisual3D() { Content = t.Content, Transform = t.Transform });
                if (tooth?.TagVisual != null)
                {
                    modelT.Children.Add(new ModelVisual3D() { Content = tooth?.TagVisual.Content, Transform = tooth?.TagVisual.Transform });
                }
                
            }
            if (addJigs)
            {
                foreach (var j in allToothAndBases.Where(p => p is JigGalronexVisual3D))
                {
                    modelT.Children.Add(new ModelVisual3D() { Content = j.Content, Transform = j.Transform });
                }
            }
            
            

            var allToothAndBases2 = AllVisuals2.Where(p => p.Arch == arch).ToList();
            foreach (var sp in allToothAndBases2.Where(p => p is AttachmentVsiVisual))
            {
                var attachmentVsiVisual = sp as AttachmentVsiVisual;
                // An attachment is included from its start stage on: StartStage 3 is included for
                // sections 300 and above.
                if (section >= attachmentVsiVisual.StartStage * 100)
                {
                    modelT.Children.Add(new ModelVisual3D() { Content = sp.Content, Transform = sp.Transform });
                }
            }



            Visual3D tag = mainWindow.ViewPort1.Children.FirstOrDefault((p => p.GetName() == "TAG " + arch.ToString().ToUpper()));
            if (tag != null)
            {
                //this needs to rebuilt
                UpdateTags();
                // UpdateTags removes and re-adds the tag visuals, so the reference found before it
                // is stale and the tag is looked up again.
                tag = mainWindow.ViewPort1.Children.FirstOrDefault((p => p.GetName() == "TAG " + arch.ToString().ToUpper()));
                if (tag != null)
                {
                    modelT.Children.Add(new ModelVisual3D() { Content = tag.ToModelVisual3D().Content, Transform = tag.Transform });
                }
            }
                
            return modelT;
        }

        /// <summary>
        /// The arch's print model to export: in the model's own axes (axisMode) or placed as on screen.
        /// </summary>
        public ModelVisual3D GetPrintModel(bool axisMode, TheModel.Arches arch)
        {
            var model = new ModelVisual3D();
            foreach (var print in AllVisuals.OfType<PrintGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == arch))
            {
                // In axis mode the print's own placement is dropped and it stays in its model
                // coordinates.
                model.Children.Add(new ModelVisual3D() { Content = print.Content, Transform = axisMode ? Transform3D.Identity : print.FinalTransform3D });
            }
            return model;
        }

        /// <summary>
        /// The aligners of the case (the stages of the first tooth).
        /// </summary>
        public IList<Aligner> AlignerData => AllToothVisual3Ds.FirstOrDefault()?.Aligners.ToList() ?? new List<Aligner>();

        /// <summary>
        /// Shows the case at the given aligner (its stage is aligner × 100); the stage export calls it off the UI thread.
        /// </summary>
        public void UpdateViewModelTo(int aligner)
        {
            // Dispatcher.Invoke runs MoveTo on the UI thread and waits for it, so the stage has
            // been reached when this returns.
            mainWindow.Dispatcher.Invoke(new Action(() => MoveTo(aligner * 100)));
        }

        public void UpdateViewModelToFinish()
        {
            // The last stage is the largest tick of the sections slider.
            mainWindow.Dispatcher.Invoke(new Action(() => MoveTo((int)mainWindow.SectionsSlider.Ticks.Max())));
        }

        /// <summary>
        /// The measurement segments of the teeth (the bracket measurement arrows of their axis boxes) saved for the stage export.
        /// </summary>
        public class MeasureGroup
        {
            public bool ToExport { get; set; }
            /// <summary>
            /// Filled by SaveMeasureSegments and written by ExportGroup.
            /// </summary>
            public List<ModelVisual3D> Segments { get; } = new List<ModelVisual3D>();

            /// <summary>
            /// Writes the saved segments beside the stage's STL (name_Measures.stl) when the group is marked for export.
            /// </summary>
            public void ExportGroup(string path, StlExporter exporter)
            {
                // Writes nothing unless the group is marked and holds segments.
                if (!ToExport || Segments.Count == 0)
                    return;
                // A stage path of out/Stage3.stl gives out/Stage3_Measures.stl.
                exporter.ExportModelVisual3DG(Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_Measures.stl"), Segments);
                // The mark is cleared, so the same group is written once per marking.
                ToExport = false;
            }
        }

        /// <summary>
        /// The text labels shown in the main view port; they are cleared before a stage is exported.
        /// </summary>
        public class TextGroup
        {
            private readonly MainWindow _mainWindow;

            public TextGroup(MainWindow mainWindow)
            {
                _mainWindow = mainWindow;
            }

            public void ClearAll()
            {
                _mainWindow.Dispatcher.Invoke(new Action(() =>
                {
                    // Copied to a list first, because the billboard texts are removed from the
                    // collection being searched.
                    foreach (var text in _mainWindow.ViewPort1.Children.OfType<BillboardTextVisual3D>().ToList())
                        _mainWindow.ViewPort1.Children.Remove(text);
                }));
            }
        }

        public MeasureGroup MeasureVisual { get; } = new MeasureGroup();

        /// <summary>
        /// A new TextGroup is created on every read. It holds only the window.
        /// </summary>
        public TextGroup TextAxis => new TextGroup(mainWindow);

        /// <summary>
        /// Saves the measurement segments of the current stage: all starts the list again, otherwise the new ones are added.
        /// </summary>
        public void SaveMeasureSegments(bool all = true)
        {
            // The arrows belong to the UI thread, so they are collected there and handed back as a
            // list.
            var segments = mainWindow.Dispatcher.Invoke(new Func<List<ModelVisual3D>>(() => AllToothVisual3Ds
                .Where(p => p.AxisVisualBox != null)
                .SelectMany(p => p.AxisVisualBox.Children.OfType<BracketMeasurementArrow>())
                .Cast<ModelVisual3D>().ToList()));
            if (all)
                MeasureVisual.Segments.Clear();
            // Except skips segments already saved, so a call with all set to false adds only new
            // ones.
            MeasureVisual.Segments.AddRange(segments.Except(MeasureVisual.Segments).ToList());
        }

        public void Report(string text)
        {
            // The status property and the status text block are set together on the UI thread, so
            // this can be called from the export thread.
            mainWindow.Dispatcher.Invoke(new Action(() =>
            {
                DownloadingStatus = text;
                mainWindow.StatusTb.Text = text;
            }));
        }

        /// <summary>
        /// The gingiva (the bases of both arches) as they stand at the current stage.
        /// </summary>
        public IEnumerable<ModelVisual3D> GetFinalBones()
        {
            return Bases;
        }

        public void RemoveGingiva()
        {
            // Hides the gingiva by turning off the base display.
            ShowBase = false;
        }

        /// <summary>
        /// The arch wires as drawn now.
        /// </summary>
        public ModelVisual3D WireToothModel
        {
            get
            {
                var model = new ModelVisual3D();
                // Wires that have no tube yet are skipped.
                foreach (var wire in AllVisuals.OfType<WireGalronexVisual3D>().Where(p => p.Tube != null))
                {
                    model.Children.Add(new ModelVisual3D() { Content = wire.Tube.Content, Transform = wire.Tube.Transform });
                }
                return model;
            }
        }

        /// <summary>
        /// The arch wires as one mesh, placed as drawn now.
        /// </summary>
        public GeometryModel3D BeforeWireToothModel
        {
            get
            {
                // The wires are merged into one mesh with each wire's transform applied to its
                // points, so the result needs no transform of its own.
                var mesh = new MeshGeometry3D();
                foreach (var wire in AllVisuals.OfType<WireGalronexVisual3D>().Where(p => p.Tube != null))
                {
                    var wireMesh = wire.Tube.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D();
                    // Indices of each wire are shifted by the number of points already in the
                    // merged mesh. When the first wire has 40 points, the second wire's index 0
                    // becomes 40.
                    var offset = mesh.Positions.Count;
                    foreach (var position in wireMesh.Positions)
                        mesh.Positions.Add(wire.Tube.Transform.Transform(position));
                    foreach (var index in wireMesh.TriangleIndices)
                        mesh.TriangleIndices.Add(offset + index);
                }
                return new GeometryModel3D(mesh, Materials.Gold);
            }
        }

        /// <summary>
        /// True when every bracket sits on its wire.
        /// </summary>
        public bool WiresAreFixed => Brackets.All(p => p.FixedToWire);

        /// <summary>
        /// The numbered teeth by their tooth number index.
        /// </summary>
        public IDictionary<int, ToothGalronexVisual3D> Teeth => Tooths.GroupBy(p => p.ToothIdIndex).ToDictionary(g => g.Key, g => g.First());

        /// <summary>
        /// What the stage export writes for one arch: its teeth where they stand now, and each version of its print model.
        /// </summary>
        public class ArchExport
        {
            /// <summary>
            /// Either the stored cast meshes or the arch's live tooth visuals. See the indexer.
            /// </summary>
            public IEnumerable<ModelVisual3D> TreatedPosition { get; set; }
            /// <summary>
            /// One entry per model version, in ascending version order.
            /// </summary>
            public IList<IEnumerable<ModelVisual3D>> POption { get; set; }
        }

        /// <summary>
        /// A tooth or bracket for the cast export: its mesh where the current stage puts it, and where the last stage does.
        /// </summary>
        public class CastVisual
        {
            private readonly GalronexVisual3D _visual;
            /// <summary>
            /// The stage used for the treated position.
            /// </summary>
            private readonly int _lastSection;

            public CastVisual(GalronexVisual3D visual, int lastSection)
            {
                _visual = visual;
                _lastSection = lastSection;
            }

            /// <summary>
            /// Null until EnsureTransformMesh has run.
            /// </summary>
            public MeshGeometry3D TransformedMesh { get; private set; }

            /// <summary>
            /// Built again on every read, placing the mesh at the last stage's simulated transform.
            /// </summary>
            public MeshGeometry3D PostTreatmentGeometry => TransformMesh(_visual.SimulatedPreTreatmenTransform3D(_lastSection));

            /// <summary>
            /// Null when the visual is not a tooth or the tooth has no bracket. The bracket is
            /// placed for the same last stage.
            /// </summary>
            public CastVisual BracketVisual => (_visual as ToothGalronexVisual3D)?.MyBracket == null ? null : new CastVisual(((ToothGalronexVisual3D)_visual).MyBracket, _lastSection);

            public CastVisual MyBracket => BracketVisual;

            /// <summary>
            /// Places the mesh where the current stage puts it; InvalidOperationException when the visual holds no mesh.
            /// </summary>
            public void EnsureTransformMesh()
            {
                TransformedMesh = TransformMesh(_visual.FinalTransform3D);
            }

            private MeshGeometry3D TransformMesh(Transform3D transform)
            {
                // The source mesh is read but not changed. The result gets new transformed points
                // and a clone of the indices.
                var mesh = _visual.Geometry;
                if (mesh == null || mesh.Positions.Count == 0)
                    throw new InvalidOperationException("The visual holds no mesh.");
                return new MeshGeometry3D
                {
                    Positions = new Point3DCollection(mesh.Positions.Select(p => transform.Transform(p))),
                    TriangleIndices = mesh.TriangleIndices.Clone()
                };
            }
        }

        public class ToothCast
        {
            public CastVisual ToothVisual { get; set; }
            /// <summary>
            /// Null until EnsureTransformMesh has been called on ToothVisual.
            /// </summary>
            public MeshGeometry3D TransformedMesh => ToothVisual.TransformedMesh;
        }

        /// <summary>
        /// The numbered teeth of an arch for the cast export, by tooth number index.
        /// </summary>
        public IEnumerable<(int, ToothCast)> IdFromArch(TheModel.Arches arch)
        {
            // The last stage, taken as the largest tick of the sections slider, is shared by every
            // CastVisual made here.
            var lastSection = (int)mainWindow.SectionsSlider.Ticks.Max();
            // Extracted teeth are skipped. ToList builds the pairs now, at the current slider
            // state.
            return Tooths.Where(p => p.ParentTheModel.Arch == arch && !p.Extracted)
                .Select(p => (p.ToothIdIndex, new ToothCast { ToothVisual = new CastVisual(p, lastSection) })).ToList();
        }

        /// <summary>
        /// Cast meshes per arch, keyed "Tooth{id}" or "Bracket{id}". A later call with the same key
        /// replaces the mesh.
        /// </summary>
        private readonly Dictionary<TheModel.Arches, Dictionary<string, MeshGeometry3D>> _casts = new Dictionary<TheModel.Arches, Dictionary<string, MeshGeometry3D>>();

        private void SetCastMesh(TheModel.Arches arch, string key, MeshGeometry3D mesh, bool inner)
        {
            if (!_casts.ContainsKey(arch))
                _casts[arch] = new Dictionary<string, MeshGeometry3D>();
            if (inner)
            {
                // the inner side of the cast faces the other way: every triangle is wound backwards
                var indices = mesh.TriangleIndices;
                // Each triangle's first and third index swap places. Positions 0, 1 and 2 read
                // from 2, 1 and 0, so the triangle (a, b, c) becomes (c, b, a). The Positions
                // collection is reused.
                mesh = new MeshGeometry3D { Positions = mesh.Positions, TriangleIndices = new Int32Collection(indices.Select((v, i) => indices[i - i % 3 + 2 - i % 3])) };
            }
            _casts[arch][key] = mesh;
        }

        /// <summary>
        /// Keeps a tooth of the arch's cast at its treated position (the last stage); the stage mesh is where the stage puts it.
        /// </summary>
        public void SetTransformedMesh(int id, TheModel.Arches arch, MeshGeometry3D stageMesh, MeshGeometry3D postTreatment, bool innerSide = false)
        {
            // The post-treatment mesh is preferred. The stage mesh is stored only when
            // postTreatment is null.
            SetCastMesh(arch, "Tooth" + id, postTreatment ?? stageMesh, innerSide);
        }

        /// <summary>
        /// Keeps the base of a tooth's bracket in the arch's cast.
        /// </summary>
        public void SetBracketBase3DModel(int id, TheModel.Arches arch, MeshGeometry3D mesh, bool castInner = false)
        {
            SetCastMesh(arch, "Bracket" + id, mesh, castInner);
        }

        public ArchExport this[TheModel.Arches arch]
        {
            get
            {
                return new ArchExport
                {
                    TreatedPosition = _casts.ContainsKey(arch)
                        ? _casts[arch].Values.Select(m => new ModelVisual3D { Content = new GeometryModel3D(m, Materials.White) }).ToList()
                        : AllToothVisual3Ds.Where(p => p.ParentTheModel.Arch == arch && !p.Extracted).Cast<ModelVisual3D>().ToList(),
                    POption = AllVisuals.OfType<PrintGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == arch)
                        .GroupBy(p => p.ParentTheModel.Version).OrderBy(g => g.Key)
                        .Select(g => (IEnumerable<ModelVisual3D>)g.ToList()).ToList()
                };
            }
        }

        private bool _showPrintModel;

        public bool ShowPrintModel
        {
            get { return _showPrintModel; }
            // The flag is stored, then Show is called on every print visual, whatever the new
            // value is.
            set
            {
                _showPrintModel = value;
                foreach (var print in AllVisuals.OfType<PrintGalronexVisual3D>())
                {
                    print.Show();
                }
            }
        }
        

        public ModelVisual3D GetTag(string text, string font, double tubeDiameter, float fontSize)
        {
            // Winding fill mode is set for the glyph path that is built next.
            var gp = new System.Drawing.Drawing2D.GraphicsPath() { FillMode = System.Drawing.Drawing2D.FillMode.Winding };
            gp.AddString(text, new System.Drawing.FontFamily(font), 0, fontSize, new System.Drawing.Point(0, 0), new System.Drawing.StringFormat());
            var i = 0;
            var points = new List<Point3D>();
            var lastMoveTo = new System.Drawing.PointF(0, 0);
            MeshBuilder m = new MeshBuilder();
            // Half the widest X, so the text is centred on the origin along X.
            var halfSize = gp.PathPoints.Max(u => u.X) / 2d;
            foreach (var item in gp.PathPoints)
            {
                if (gp.PathTypes[i] == (int)System.Drawing.Drawing2D.PathPointType.Start)
                {
                    lastMoveTo = item;
                }
                // The path's Y becomes Z, so the text stands in the X–Z plane at Y = 0.
                points.Add(new Point3D(item.X - halfSize, 0, item.Y));
                // A point type of 100 or more ends a figure. Its outline is closed back to the
                // figure's start point and drawn as one tube of 20 segments, then a new point list
                // begins.
                if ((int)gp.PathTypes[i] >= 100)// last point
                {
                    points.Add(new Point3D(lastMoveTo.X - halfSize, 0, lastMoveTo.Y));
                    m.AddTube(points, tubeDiameter, 20, false);
                    points = new List<Point3D>();
                }
                i++;
            }
            ModelVisual3D v = m.ToModelVisual3D(Materials.Blue);
            return v;
        }

        /// <summary>
        /// Rebuilds the upper and lower tags from scratch. Any old tag visual is removed first, so
        /// at most one of each exists after the call.
        /// </summary>
        public void UpdateTags()
        {
            var tagUpper = mainWindow.ViewPort1.Children.FirstOrDefault(p => p.GetName() == "TAG UPPER");
            var tagLower = mainWindow.ViewPort1.Children.FirstOrDefault(p => p.GetName() == "TAG LOWER");
            if (tagUpper != null)
            {
                mainWindow.ViewPort1.Children.Remove(tagUpper);
            }
            if (tagLower != null)
            {
                mainWindow.ViewPort1.Children.Remove(tagLower);
            }
            foreach (var thebase in AllVisuals.OfType<BaseGalronexVisual3D>())
            {
                // A base that has not been cut gets no tag and shows a message. The other base is
                // still handled.
                if (!thebase.CutPoint.HasValue)
                {
                    MessageBox.Show("Please cut the base first");
                    continue;
                }
                // The aligner number comes from the first tooth of the same arch at the current
                // section. It throws when that arch has no tooth.
                var alnerNumber = AllVisuals.OfType<ToothGalronexVisual3D>().First(p => p.ParentTheModel.Arch == thebase.ParentTheModel.Arch).GetAlignerNumber(ModelStatus.Section);

                var txt = (thebase.ParentTheModel.Arch == TheModel.Arches.Upper ? "U " : "L ") + mainWindow.caseid + (mainWindow.Aligner ? "-" + alnerNumber : "");
                // Removes a "20" that follows the arch letter. "U 20123-4" becomes "U 123-4".
                txt = txt.Replace("U 20", "U ").Replace("L 20", "L ");
                var textModel = GetTag(txt, "Gadugi", 1, 4);
                textModel.SetName("TAG UPPER");
                // The tag is placed 2 units from the cut height, below it for the upper arch and
                // above it for the lower, at X = -30.
                var offsetY = thebase.ParentTheModel.Arch == TheModel.Arches.Upper ? thebase.CutPoint.Value.Y - 2 : thebase.CutPoint.Value.Y + 2;
                textModel.Transform = new TranslateTransform3D(-30, offsetY, 0);
                if (thebase.ParentTheModel.Arch == TheModel.Arches.Lower)
                {
                    // The lower tag is turned 180° about Z around its untransformed centre, then
                    // renamed.
                    textModel.Transform = Transform3DHelper.CombineTransform(textModel.Transform, new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0,0,1),180), textModel.FindBounds(Transform3D.Identity).GetCenter()));
                    textModel.SetName("TAG LOWER");

                }

                // Both tags are then turned 110° about Y around their untransformed centre.
                textModel.Transform = Transform3DHelper.CombineTransform(textModel.Transform, new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), 110), textModel.FindBounds(Transform3D.Identity).GetCenter()));

                // The first tag of a base is stored on it and given a manipulator. Later rebuilds
                // reuse the stored tag's transform, so the tag keeps where it was moved.
                if (thebase.TagVisual == null)
                {
                    thebase.TagVisual = textModel;
                    CombinedManipulator manipTexar = new CombinedManipulator()
                    {
                        TargetTransform = textModel.Transform,CanTranslateX = true,CanTranslateY = true,
                        CanTranslateZ = true, CanRotateX = true, CanRotateY = true, CanRotateZ = true, Diameter= 8, InnerDiameter =  6
                    };
                    manipTexar.translateXManipulator.Length = 12;
                    manipTexar.translateYManipulator.Length = 12;
                    manipTexar.translateZManipulator.Length = 12;
                    manipTexar.translateXManipulator.Diameter = 0.5;
                    manipTexar.translateYManipulator.Diameter = 0.5;
                    manipTexar.translateZManipulator.Diameter = 0.5;

                    manipTexar.Position = textModel.Content.Bounds.GetCenter();
                    manipTexar.Pivot = textModel.Content.Bounds.GetCenter();
                    manipTexar.TargetTransform = textModel.Transform;
                    // The manipulator is bound to the tag, so dragging it moves the tag.
                    manipTexar.Bind(textModel);
                    mainWindow.ViewPort1.Children.Add(manipTexar);
                }
                else
                {
                    textModel.Transform = thebase.TagVisual.Transform;
                }
                mainWindow.ViewPort1.Children.Add(textModel);
            }

        }

        /// <summary>
        /// Bakes a visual's transform into its mesh points. The points are transformed and assigned
        /// back to the mesh reached through the same conversions. The transform is then reset to
        /// Identity so it is not applied a second time.
        /// </summary>
        private void TransformVisual(ModelVisual3D visual)
        {
            var points = new Point3DCollection();
            foreach (var p in visual.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions)
            {
                points.Add(visual.Transform.Transform(p));
            }
            visual.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions = points;
            visual.Transform = Transform3D.Identity;
        }

        /// <summary>
        /// Points equal to ones already in the mesh are shared, so adjacent triangles reuse
        /// indices.
        /// </summary>
        private static void AddTriangle(MeshGeometry3D mesh,
            Point3D point1, Point3D point2, Point3D point3)
        {
            var index1 = AddPoint(mesh.Positions, point1);
            var index2 = AddPoint(mesh.Positions, point2);
            var index3 = AddPoint(mesh.Positions, point3);

            mesh.TriangleIndices.Add(index1);
            mesh.TriangleIndices.Add(index2);
            mesh.TriangleIndices.Add(index3);
        }


        // If the specified point exists in the points List, 
        // return its index. Otherwise add it and return
        // its index.
        private static int AddPoint(Point3DCollection points, Point3D point)
        {
            // See if the point is in the point list.
            for (int i = 0; i < points.Count; i++)
            {
                // Exact equality is used. A point that differs by any amount gets a new index. The
                // search is linear in the number of points.
                if (point.X == points[i].X &&
                    point.Y == points[i].Y &&
                    point.Z == points[i].Z)
                {
                    // Return the index of the existing point.
                    return i;
                }
            }

            // We didn't find the point. Create it.
            points.Add(point);

            // Return the new point's index.
            return points.Count - 1;
        }

        /// <summary>
        /// Builds a copy of a tooth placed at a given section, for use on a worker thread. The mesh
        /// data and the section's transform matrix are read on the UI thread, because the tooth
        /// belongs to it.
        /// </summary>
        public ModelVisual3D GetVisualIntoThread(ToothGalronexVisual3D item, int section)
        {
            var points =
                           (List<Point3D>)mainWindow.Dispatcher.Invoke(new Func<List<Point3D>>(() => item.Geometry.Positions.ToList()));
            var geo = (List<int>)mainWindow.Dispatcher.Invoke(new Func<List<int>>(() => item.Geometry.TriangleIndices.ToList()));
            // Only the matrix value leaves the UI thread, not the Transform3D itself.
            var matrix = (Matrix3D)mainWindow.Dispatcher.Invoke(new Func<Matrix3D>(() => item.SimulatedPreTreatmenTransform3D(section).Value));
            var model = new ModelVisual3D()
            {
                Transform = new MatrixTransform3D(matrix)
                ,
                Content = new GeometryModel3D()
                {
                    Geometry = new MeshGeometry3D() { Positions = new Point3DCollection(points), TriangleIndices = new Int32Collection(geo), Normals = new Vector3DCollection() },
                    Material = Materials.Blue,
                    BackMaterial = Materials.Blue
                }
            };
            return model;
        }

       
        public void SaveRevisionsToDisk()
        {
            var revisions = GetRevisions();
            var revisionString = JsonConvert.SerializeObject(revisions);

            // The file goes to AViewer/Crash under the temp folder, named after the case id with a
            // .rev extension. An existing file for the same case is overwritten.
            var path = Path.Combine(Path.GetTempPath(), "AViewer", "Crash", CaseID + ".rev");
            var dir = Path.GetDirectoryName(path);
            // The folder is created when it is missing, since StreamWriter does not create
            // folders.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            var file = new StreamWriter(path);
            file.Write(revisionString);
            file.Close();
        }



        /// <summary>
        /// Changes the shared current section and redraws only this tooth. Other teeth keep their
        /// drawn state until they are shown again, which is why SplitAligners refreshes every tooth
        /// at the end.
        /// </summary>
        public void MoveToothAndSectionTo(ToothGalronexVisual3D tooth,int section)
        {
            ModelStatus.Section = section;
            tooth.Show();
        }


    }
}
