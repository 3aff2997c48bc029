/*
 * Manages a tooth's per-section aligner transforms, keyboard-driven moves, neighbour lookup,
 * geometry swaps for stripping, and the loading and saving of its revisions. LoadRevision reads
 * one named setup from ToothApiData. From it, it rebuilds Aligners, the revised transform list,
 * attachments and the bracket and wire state, then repaints. GetCloudRevision packs the same kinds
 * of data back into a CloudItemRevision. AddSection and LoadRevision insert aligners in ascending
 * section order. Show picks the displayed mesh by comparing the current section with StripStage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Aligners;
using DalreMex.Extensions;
using DigitalRune.Geometry;
using DigitalRune.Geometry.Meshes;
using DigitalRune.Geometry.Shapes;
using HelixToolkit.Wpf;

namespace DalreMex.Modeling
{
    public partial class ToothGalronexVisual3D : GalronexVisual3D, IWireScrollable, ISuperImposable, ICloudSaveable
    {
        /// <summary>
        /// Draws a red bounding box around the tooth's mesh and adds it to the viewport. The box is
        /// computed by FindBounds2 with the inverse of OriginalTransform3D, so it fits the tooth in
        /// the axis visual's original frame. It is then placed back with OriginalTransform3D so it
        /// sits on the tooth in the scene.
        /// </summary>
        private void AddBoxBk() // debug
        {
            AxisToothVisual.Manipulator.Transform = AxisToothVisual.FinalTransform3D;
            var cubeScaleBuilder = new MeshBuilder();

            var box = Content.Bounds;
            cubeScaleBuilder.AddBoundingBox(box, .05);

            cubeScaleBuilder = new MeshBuilder();
            box = Content.Bounds;
            cubeScaleBuilder.AddBoundingBox(box, .05);
            var fix = cubeScaleBuilder.ToModelVisual3D(Materials.Green);
            fix.Transform = AxisToothVisual.FinalTransform3D;
            var t = new Transform3DGroup();


            // Projects Mesial onto the XZ plane by dropping Y, then measures its angle to world X
            // in degrees (0 to 180). For example, Mesial (0, 5, 1) projects to (0, 0, 1), which
            // gives 90.
            var extentionAngle = Vector3D.AngleBetween(new Vector3D(AxisToothVisual.Mesial.X, 0, AxisToothVisual.Mesial.Z), new Vector3D(1, 0, 0));
            // The pivot is CenterPoint mapped through FinalTransform3D, so the rotation turns
            // about the tooth's current world position rather than its model-space centre.
            var rx = new RotateTransform3D(new AxisAngleRotation3D(AxisToothVisual.Intrude, extentionAngle), AxisToothVisual.FinalTransform3D.Transform(AxisToothVisual.CenterPoint));
            t.Children.Add(rx);
            // Pulls world Z back through the inverse of the first rotation, giving the reference
            // direction in the rotated frame.
            var invAngle = ((Transform3D)rx.Inverse).Transform(new Vector3D(0, 0, 1));

            var intrudeAngle = Vector3D.AngleBetween(new Vector3D(AxisToothVisual.Out.X, 0, AxisToothVisual.Out.Z), invAngle);
            intrudeAngle = 0;
            // Angle in degrees between the Extrude axis and world down (0, -1, 0).
            var rotateAngle = Vector3D.AngleBetween(AxisToothVisual.Extrude, new Vector3D(0, -1, 0));


            var ri = new RotateTransform3D(new AxisAngleRotation3D(AxisToothVisual.Mesial, intrudeAngle), AxisToothVisual.FinalTransform3D.Transform(AxisToothVisual.CenterPoint));
            t.Children.Add(ri);
            var rr = new RotateTransform3D(new AxisAngleRotation3D(AxisToothVisual.In, rotateAngle), AxisToothVisual.FinalTransform3D.Transform(AxisToothVisual.CenterPoint));
            t.Children.Add(rr);

            cubeScaleBuilder = new MeshBuilder();
            // Bounds are taken over the raw mesh positions through the inverse original axis
            // transform, so they line up with the tooth's own axes and not the world axes.
            box = Visual3DHelper.FindBounds2(this, (Transform3D)AxisToothVisual.OriginalTransform3D.Inverse, Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.ToList());

            cubeScaleBuilder.AddBoundingBox(box, .05);
            fix = cubeScaleBuilder.ToModelVisual3D(Materials.Red);
            fix.Transform = AxisToothVisual.OriginalTransform3D;
            GalronexViewPort.Children.Add(fix);
        }

        /// <summary>
        /// Keyed by section number. AddSection and LoadRevision insert entries so that keys ascend
        /// along the list.
        /// </summary>
        public AlignersLinkedList Aligners { get; set; }

        /// <summary>
        /// Inserts an aligner for a section that has none yet, keeping key order. For example, with
        /// keys 2, 5 and 9, section 7 finds key 5 as the largest key below it and goes between 5
        /// and 9. Section 1 finds nothing smaller and goes at the head.
        /// </summary>
        public void AddSection(int section)
        {
            var aligner = new Aligner(section, this);
            if (!Aligners.ContainsKey(section))
            {
                // The entry with the greatest key below the section, or null when every existing
                // key is larger or the list is empty.
                var first = Aligners.Where(p => p.Key < section).OrderByDescending(p => p.Key).FirstOrDefault();
                if (first != null)
                    Aligners.AddAfter(Aligners[first], aligner);
                else
                {
                    Aligners.AddFirst(aligner);
                }
            }

            // Runs in both branches, on the aligner created above.
            aligner.CloneLastAligner();
        }

        public void TransformToothByKeyboard()
        {
            // Default arguments; they are only acted on if a key combination below sets the flag.
            var transformData = new TransformEventArgs(Direction.Up, TransformType.Translate, GalronexViewPort.Viewport, TransformationOption.Intrude, TheModel.ModelTypes.Tooth);
            var setTransformData = false;

            #region Translate

            // The checks run in order, and each match overwrites the previous one. Because the
            // rotate checks come last, Alt+Shift+Right first matches the translate test for Right
            // and is then replaced by a Rotate. Holding two arrows keeps the last match in the
            // order written. Only LeftAlt and LeftShift are tested.
            if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.Down))
            {
                // Alt+Down is the only combination that uses the Extrude option; every other
                // combination passes Intrude.
                transformData = new TransformEventArgs(Direction.Down, TransformType.Translate, GalronexViewPort.Viewport, TransformationOption.Extrude, TheModel.ModelTypes.Tooth);
                setTransformData = true;
            }

            if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.Up))
            {
                transformData = new TransformEventArgs(Direction.Up, TransformType.Translate, GalronexViewPort.Viewport, TransformationOption.Intrude, TheModel.ModelTypes.Tooth);
                setTransformData = true;
            }

            if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.Left))
            {
                transformData = new TransformEventArgs(Direction.Left, TransformType.Translate, GalronexViewPort.Viewport, TransformationOption.Intrude, TheModel.ModelTypes.Tooth);
                setTransformData = true;
            }

            if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.Right))
            {
                transformData = new TransformEventArgs(Direction.Right, TransformType.Translate, GalronexViewPort.Viewport, TransformationOption.Intrude, TheModel.ModelTypes.Tooth);
                setTransformData = true;
            }

            #endregion Translate

            #region Rotate

            if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.Right))
            {
                transformData = new TransformEventArgs(Direction.Right, TransformType.Rotate, GalronexViewPort.Viewport, TransformationOption.Intrude, TheModel.ModelTypes.Tooth);
                setTransformData = true;
            }
            if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.Left))
            {
                transformData = new TransformEventArgs(Direction.Left, TransformType.Rotate, GalronexViewPort.Viewport, TransformationOption.Intrude, TheModel.ModelTypes.Tooth);

                setTransformData = true;
            }
            if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.Down))
            {
                transformData = new TransformEventArgs(Direction.Down, TransformType.Rotate, GalronexViewPort.Viewport, TransformationOption.Intrude, TheModel.ModelTypes.Tooth);

                setTransformData = true;
            }
            if (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.Up))
            {
                transformData = new TransformEventArgs(Direction.Up, TransformType.Rotate, GalronexViewPort.Viewport, TransformationOption.Intrude, TheModel.ModelTypes.Tooth);
                setTransformData = true;
            }

            #endregion Rotate

            // Manual is set even when no key matched, but TransformTooth runs only on a match.
            transformData.Manual = true;
            if (setTransformData)
                TransformTooth(transformData);
        }

        /// <summary>
        /// Moves the selection to the tooth whose ToothIdIndex is one higher. At the end of the
        /// range no tooth matches and nothing happens.
        /// </summary>
        public void SelectLeftTooth()
        {
            var tooth = MainViewModel.Tooths.FirstOrDefault(p => p.ToothIdIndex == ToothIdIndex + 1);
            if (tooth != null) tooth.SelectVisual();
        }

        /// <summary>
        /// Same as SelectLeftTooth, but one index lower.
        /// </summary>
        public void SelectRightTooth()
        {
            var tooth = MainViewModel.Tooths.FirstOrDefault(p => p.ToothIdIndex == ToothIdIndex - 1);
            if (tooth != null) tooth.SelectVisual();
        }

        /// <summary>
        /// Looks up the aligner by its section key and unlinks it.
        /// </summary>
        public void DeleteSection(int id)
        {
            Aligners.Remove(Aligners[id]);
        }

        public void MoveSection(int from, int to)
        {
        }

        /// <summary>
        /// Walks the ContactPositions index list three entries at a time, one triangle per step.
        /// Each vertex is mapped through the given transform and narrowed from double to float for
        /// DigitalRune's Vector3F. The mesh is then wrapped in a TriangleMeshShape inside a
        /// GeometricObject for use with DigitalRune geometry.
        /// </summary>
        public GeometricObject Triangulate(Transform3D transform)
        {
            var mesh = new TriangleMesh();
            for (var i = 0; i < ContactPositions.TriangleIndices.Count; i += 3)
            {
                var p1 = transform.Transform(ContactPositions.Positions[ContactPositions.TriangleIndices[i]]);
                var p2 = transform.Transform(ContactPositions.Positions[ContactPositions.TriangleIndices[i + 1]]);
                var p3 = transform.Transform(ContactPositions.Positions[ContactPositions.TriangleIndices[i + 2]]);

                mesh.Add(new DigitalRune.Geometry.Shapes.Triangle(new DigitalRune.Mathematics.Algebra.Vector3F((float)p1.X, (float)p1.Y, (float)p1.Z), new DigitalRune.Mathematics.Algebra.Vector3F((float)p2.X, (float)p2.Y, (float)p2.Z), new DigitalRune.Mathematics.Algebra.Vector3F((float)p3.X, (float)p3.Y, (float)p3.Z)), true);
            }
            var shape = new TriangleMeshShape(mesh);
            return new GeometricObject(shape);
        }

        public MeshGeometry3D ContactPositions { get; set; }

        /// <summary>
        /// The nearest tooth with a higher index in the same arch and quadrant. For example, at
        /// index 3 with neighbours at 4 and 6, it returns 4. It is null for the last tooth of a
        /// quadrant.
        /// </summary>
        public ToothGalronexVisual3D DistalTooth
        {
            get
            {
                return AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == ParentTheModel.Arch && p.ToothQuadrant == ToothQuadrant && p.ToothIdIndex > ToothIdIndex).OrderBy(p => p.ToothIdIndex).FirstOrDefault();
            }
        }

        /// <summary>
        /// The nearest tooth with a lower index in the same arch and quadrant.
        /// </summary>
        public ToothGalronexVisual3D MesialTooth
        {
            get
            {
                var mesial = AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == ParentTheModel.Arch && p.ToothQuadrant == ToothQuadrant && p.ToothIdIndex < ToothIdIndex).OrderByDescending(p => p.ToothIdIndex).FirstOrDefault();
                // No lower-index tooth in this quadrant, so the search falls back to the
                // lowest-index tooth of the same arch in a different quadrant.
                if (mesial == null)
                {
                    mesial = AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == ParentTheModel.Arch && p.ToothQuadrant != ToothQuadrant).OrderBy(p => p.ToothIdIndex).FirstOrDefault();
                }
                return mesial;
            }
        }

        /// <summary>
        /// After the base display, the tooth shows one of two meshes when a backup exists. It uses
        /// the unstripped backup before StripStage or when IPR display is off, and the stripped
        /// mesh from StripStage onward. For example, with StripStage 4, sections 0 to 3 show the
        /// backup and section 4 shows the stripped mesh. With no stripped mesh, the current
        /// geometry is left unchanged.
        /// </summary>
        public override void Show()
        {
            base.Show();
            if (BackupGeometry != null)
            {
                if (MainWindow.MainViewModel.ModelStatus.Section < StripStage || GalronexViewPort.DisableIPR)
                {
                    Content.ToGeometryModel3D().Geometry = BackupGeometry;
                }
                else
                {
                    if (StrippedGeometry != null)
                    {
                        Content.ToGeometryModel3D().Geometry = StrippedGeometry;
                    }
                }
            }

            AddTag(true);
        }

        public ToothAxisData ToothApiData { get; set; }

        public Geometry3D BackupGeometry { get; set; }

        public int StripStage { get; set; }

        public MeshGeometry3D StrippedGeometry { get; set; }

        /// <summary>
        /// Restores the tooth from the setup named lastSetupName. Order matters: the final matrix
        /// is settled first, then the slider sections, attachments and bracket are rebuilt, and
        /// Paint runs last.
        /// </summary>
        public void LoadRevision(string lastSetupName)
        {
            PostTreatmentTransform = Transform3D.Identity;
            // Starts as the identity matrix, so an unknown setup name leaves the tooth
            // untransformed.
            var last = Transform3D.Identity.Value;
            if (ToothApiData.SetupList.ContainsKey(lastSetupName))
            {
                last = ToothApiData.SetupList[lastSetupName].ToothRevision;
                if (ToothApiData.SetupList[lastSetupName].Pontic)
                {
                    Pontic(true);
                }

                // When aligners were saved, they are rebuilt in ascending key order. The matrix of
                // the highest-key aligner then replaces ToothRevision as the final position.
                if (ToothApiData.SetupList[lastSetupName].Aligners != null && ToothApiData.SetupList[lastSetupName].Aligners.Keys.Count > 0)
                {
                    Aligners = new AlignersLinkedList(this);
                    foreach (var aligner in ToothApiData.SetupList[lastSetupName].Aligners.OrderBy(p => p.Key))
                    {
                        Aligners.AddLast(new Aligner(aligner.Key, this) { Speed = aligner.Value.Speed, Transformation = new MatrixTransform3D(aligner.Value.Aligner) });
                    }

                    last = ToothApiData.SetupList[lastSetupName].Aligners[ToothApiData.SetupList[lastSetupName].Aligners.Keys.Max()].Aligner;
                }
            }

            // Two groups: an empty one first, then one holding the final matrix.
            RevisedTransformationList = new ObservableCollection<Transform3DGroup>() { new Transform3DGroup(), new Transform3DGroup() { Children = new Transform3DCollection() { new MatrixTransform3D(last) } } };

            PreviousSetups = ToothApiData.SetupList;
            // In aligner mode, when the slider has a tick at 10 and this setup has more than two
            // aligners, the ticks are cleared. The loop below then rebuilds them from the aligner
            // keys.
            if (MainWindow.Aligner && MainWindow.SectionsSlider.Ticks.Contains(10) && ToothApiData.SetupList.ContainsKey(lastSetupName) && ToothApiData.SetupList[lastSetupName].Aligners != null && ToothApiData.SetupList[lastSetupName].Aligners.Count > 2)
            {
                MainWindow.SectionsSlider.Ticks = new DoubleCollection();
                MainWindow.SectionsSlider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.Both;
            }

            foreach (Aligner aligner in Aligners)
            {
                // Registers each aligner key as a section unless the slider already has that tick,
                // so teeth sharing a section do not add it twice.
                if (!MainWindow.SectionsSlider.Ticks.Contains(aligner.Key))
                {
                    MainViewModel.AddSection(aligner.Key, true);
                }
            }

            if (ToothApiData.SetupList.Keys.Contains(lastSetupName) && ToothApiData.SetupList[lastSetupName].Attachments != null)
            {
                foreach (var item in ToothApiData.SetupList[lastSetupName].Attachments)
                {
                    var reader = new StLReader(null);

                    // Attachment meshes are read as STL from the Library folder next to the
                    // assembly, and each is placed with its stored pre-treatment matrix.
                    var filePath = Path.Combine(MainWindow.AssemblyLocation, "Library", item.File);
                    var model = reader.Read(filePath);
                    var vsi = new AttachmentVsiVisual(System.IO.Path.GetFileName(filePath), this, MainWindow.ViewPort1, MainWindow.ViewPort1.CuttingPlaneGroup, model) { PreTreatmentTransform3D = new MatrixTransform3D(item.Transform), changedDirection = true };
                    vsi.Show();
                }
            }

            // When a bracket exists, the stored bracket matrix is appended to its revisions. If
            // the setup also has wire info and the bracket has a wire, the bracket is pinned to
            // the stored nearest wire point, with a copy of the wire plane's transform. Otherwise
            // it is realigned to the wire.
            if (MyBracket != null)
            {
                var hasWire = false;
                if (ToothApiData.SetupList != null && (ToothApiData.SetupList.ContainsKey(lastSetupName)))
                {
                    if (ToothApiData.SetupList[lastSetupName].BracketRevision != null)
                    {
                        MyBracket.RevisedTransformationList.Add(new Transform3DGroup() { Children = new Transform3DCollection() { new MatrixTransform3D(ToothApiData.SetupList[lastSetupName].BracketRevision.Value) } });
                    }


                    if (ToothApiData.SetupList[lastSetupName].WireInfo != null && MyBracket.MyWire != null)
                    {
                        MyBracket.FixedToWire = true;
                        MyBracket.PreviousAppliedTransform = MyBracket.MyWire.Plane.Transform.Clone();
                        MyBracket.WireIndex = ToothApiData.SetupList[lastSetupName].WireInfo.NearestWirePoint;
                        hasWire = true;
                    }
                }
                if (hasWire == false)
                {
                    MyBracket.AlignToWire(false, true, false, false);
                }
            }

            Paint();
        }

        /// <summary>
        /// Filtered from VsiList again on each enumeration, so it reflects attachments added or
        /// removed since the last read.
        /// </summary>
        public IEnumerable<AttachmentVsiVisual> MyAttachments
        {
            get
            {
                return MainViewModel.VsiList.OfType<AttachmentVsiVisual>().Where(p => Equals(p.MyTooth, this));
            }
        }

        /// <summary>
        /// Showing again refreshes the tooth after the flag changes.
        /// </summary>
        public void Pontic(bool isPontic)
        {
            IsPontic = isPontic;
            Show();
        }

        public bool IsPontic { get; set; }

        public MeshGeometry3D ContactPositionsBk { get; set; }

        public Geometry3D OriginalGeometry { get; set; }

        public List<Stripper> Strippers { get; set; }

        /// <summary>
        /// Snapshots the tooth into a CloudItemRevision. Aligners become a dictionary keyed by
        /// section, holding each aligner's matrix, speeds and limits. AxisTransformation is null
        /// when there is no axis visual. Each stripper is stored with the object IDs of its two
        /// teeth rather than references to them.
        /// </summary>
        public CloudItemRevision GetCloudRevision()
        {
            var retVal = new CloudItemRevision { ObjectID = ObjectId, Revision = new CloudToothRevision { ToothId = ToothId, ToothIdIndex = ToothIdIndex, PostTreatmentTransform3D = LastRevision.Value, Aligners = Aligners.ToDictionary(alig => alig.Key, alig => new AlignerSetup { Aligner = alig.Value.Transformation.Value, Speed = alig.Value.Speed, IsSetup = alig.IsSetup, MaxSpeed = alig.MaxSpeed, MaxRotationAngulationSpeed = alig.MaxRotationAngulationSpeed, MaxTranslationSpeed = alig.MaxTranslationSpeed, TranslationMultiplyer = alig.TranslationMultiplyer }), Extracted = Extracted, IsPontic = IsPontic, AxisTransformation = AxisToothVisual?.OriginalTransform3D.Value, Attachments = MyAttachments.Select(p => new AttachmentModel { File = p.File, Transform = p.PreTreatmentTransform3D.Value, StartStage = p.StartStage, Penetration = p.Penetration }).ToList(), Strippers = Strippers.Select(p => new StripperData { Transformation = p.Visual3D.Transform.Value, Center = p.Center, Size = p.Size, Tooth1 = p.Tooth1.ObjectId, Tooth2 = p.Tooth2.ObjectId, Section = p.Section }).ToList() } };
            return retVal;
        }
    }
}
