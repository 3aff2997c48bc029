/*
 * Turns a tooth's cloud revision into live scene state and plans the aligner stages between two
 * setup stages. LoadCloudRevision fills the tooth's identity, post-treatment transform, axis,
 * aligner chain and attachments, and RemoveCloudRevision resets most of that state. AlignerSplit
 * walks forward from the last setup stage before the current section and fills each following
 * aligner with a growing share of the rotation and translation needed to reach the current
 * section's pose, moving to a new stage whenever a speed limit is hit. The remaining methods find
 * the triangles at the tooth's axial extremes, look up the neighbouring teeth in the same arch,
 * fetch and cache penetration distances from the service, and build label visuals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using TorviLio;
using System.Windows;
using System.IO;
using DalreMex.Aligners;
using DalreMex.Extensions;
using System.Collections.ObjectModel;
using DalreMex.Modeling.SnapBits;
using System.Windows.Media;
using Newtonsoft.Json;
using DalreMex;


namespace DalreMex.Modeling
{
    public partial class ToothGalronexVisual3D : GalronexVisual3D, IWireScrollable, ISuperImposable, ICloudSaveable
    {
          /// <summary>
          /// Fills this tooth from a cloud revision and registers its aligner keys as slider
          /// sections, so it expects MainWindow and MainViewModel to be ready.
          /// </summary>
          public void LoadCloudRevision(dynamic revision)
        {
            try
            {
                CloudToothRevision cRevision;
                // The revision may arrive already typed or as a dynamic JSON object, which is
                // turned back into text and deserialized; a null deserialization result leaves the
                // tooth unchanged.
                if (revision is CloudToothRevision)
                {
                    cRevision = revision;
               }
                else
                {
                    cRevision = JsonConvert.DeserializeObject<CloudToothRevision>(revision.ToString());
                 }
                if (cRevision != null)
                {
                    ToothId = cRevision.ToothId;
                    ToothIdIndex = cRevision.ToothIdIndex;
                    // Index 0 is an empty, identity group and index 1 holds only the stored
                    // post-treatment matrix.
                    RevisedTransformationList = new ObservableCollection<Transform3DGroup>
                                                {
                                                    new Transform3DGroup(),
                                                    new Transform3DGroup
                                                    {
                                                        Children = new Transform3DCollection
                                                                       {
                                                                           new MatrixTransform3D(cRevision.PostTreatmentTransform3D)
                                                                       }
                                                    }
                                                };
                    Extracted = cRevision.Extracted;
                    IsPontic = cRevision.IsPontic;
                    // The axis visual is shown only so its transform can be set, then hidden again
                    // together with its manipulator.
                    if(cRevision.AxisTransformation.HasValue)
                    {
                        ShowToothAxis();
                        AxisToothVisual.OriginalTransform3D = new MatrixTransform3D(cRevision.AxisTransformation.Value);
                        AxisToothVisual.Transform = AxisToothVisual.FinalTransform3D;
                        HideToothAxis();
                        HideToothAxisManipulator();
                    }

                    // The chain is rebuilt in ascending key order; a stored limit of zero or less
                    // falls back to 0.25 for each speed cap and to 1 for the translation
                    // multiplier.
                    Aligners = new AlignersLinkedList(this);
                    foreach (var p in cRevision.Aligners.OrderBy(p=>p.Key))
                    {
                     
                        Aligners.AddLast(new Aligner(p.Key, this)
                           {
                               Speed = p.Value.Speed,
                               Transformation = new MatrixTransform3D(p.Value.Aligner),
                               IsSetup = p.Value.IsSetup,
                               MaxSpeed = p.Value.MaxSpeed>0?p.Value.MaxSpeed:0.25,
                               MaxRotationAngulationSpeed = p.Value.MaxRotationAngulationSpeed>0? p.Value.MaxRotationAngulationSpeed:0.25,
                               MaxTranslationSpeed = p.Value.MaxTranslationSpeed>0?p.Value.MaxTranslationSpeed:0.25,
                               TranslationMultiplyer = p.Value.TranslationMultiplyer > 0 ? p.Value.TranslationMultiplyer : 1,
                           });
                    }
                    foreach (var aligner in Aligners)
                    {
                        // Each aligner key becomes a slider tick if it isn't one yet, and any key
                        // above 100 sets the MoreThanTwoAligners flag.
                        if (!MainWindow.SectionsSlider.Ticks.Contains(aligner.Key))
                        {
                            MainViewModel.AddSection(aligner.Key, true);
                        }
                        if(aligner.Key > 100)
                        {
                            MainWindow.MoreThanTwoAligners = true;
                        }
                    }
                    if (Aligners.Any())
                    {
                        MainWindow.Aligner = true; 
                        MainViewModel.UpdateAlignerStatus(true);
                    }

                    foreach (var attachment in cRevision.Attachments)
                    {
                        StLReader stlReader = new StLReader();
                  
                        // The library folder always ends with exactly one separator, so the prefix
                        // test below rejects sibling folders: "…/LibraryOld/a.stl" doesn't start
                        // with "…/Library/".
                        string libraryFolder = Path.GetFullPath(Path.Combine(MainWindow.AssemblyLocation, "Library"))
                                                   .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                                               + Path.DirectorySeparatorChar;
                        string file = Path.GetFullPath(Path.Combine(libraryFolder, attachment.File));
                        // Attachments that resolve outside the library folder or don't exist on
                        // disk are reported by name and skipped, and the rest still load.
                        if (!file.StartsWith(libraryFolder, StringComparison.OrdinalIgnoreCase) || !File.Exists(file))
                        {
                            MessageBox.Show(string.Format("Missing Attachment File: {0}", Path.GetFileNameWithoutExtension(file)));
                            continue;
                        }
                        var model3DGroup = stlReader.Read(file);
                        Model3DGroup newModel3DGroup= new Model3DGroup();
                        // Only children with non-empty bounds are kept for the attachment's model.
                        foreach (var child in model3DGroup.Children)
                        {
                            if(child.Bounds!=Rect3D.Empty)
                                newModel3DGroup.Children.Add(child);
                        }
                       
                        AttachmentVsiVisual attachmentVsiVisual= new AttachmentVsiVisual(Path.GetFileName(file), this, MainWindow.ViewPort1,
                                                             MainWindow.ViewPort1.CuttingPlaneGroup, newModel3DGroup)
                                                      {
                                                          PreTreatmentTransform3D = new MatrixTransform3D(attachment.Transform),
                                                          StartStage =attachment.StartStage,
                                                          changedDirection = true,
                                                          Penetration = attachment.Penetration
                                                      };
                        attachmentVsiVisual.Show();
                    }
                    // Whatever the stored flags say, key 0 and the highest key are always marked
                    // as setup stages; with no aligners the filter matches nothing.
                    var lastAligner = Aligners.Last;
                    foreach (var p in Aligners.Where(p => p.Key == 0 || p.Key == lastAligner.Value.Key))
                    {

                        p.IsSetup = true;
                    }
                    if (cRevision.Strippers != null && cRevision.Strippers.Any())
                    {
                        MainViewModel.CloudStrippers.AddRange(cRevision.Strippers);
                    }

                }
                
            }
            catch (Exception)
            {
                
                throw;
            }
        }

        /// <summary>
        /// Puts the tooth back to a blank identity: an empty id, index 0, a single identity
        /// transform group, an identity axis and no attachments; the aligner chain is left as it
        /// is.
        /// </summary>
        public void RemoveCloudRevision()
        {
            ToothId = "";
            ToothIdIndex = 0;
            RevisedTransformationList = new ObservableCollection<Transform3DGroup>{new Transform3DGroup()};

            Extracted = false;
            IsPontic = false;
            ShowToothAxis();
            AxisToothVisual.OriginalTransform3D = Transform3D.Identity;
            AxisToothVisual.Transform = AxisToothVisual.FinalTransform3D;
 
            RemoveToothAxis();
            // The loop runs over a snapshot, so it doesn't depend on MyAttachments staying
            // unchanged while each attachment is disposed.
            var attListn= MyAttachments.ToList();
            foreach (var attachmentVsiVisual in attListn)
            {
                attachmentVsiVisual.Dispose();
            }
        }

        /// <summary>
        /// Fills the stages between the last setup stage before the current section and the current
        /// section by interpolating the rotation and translation that carry one pose to the other.
        /// </summary>
        public void AlignerSplit()
        {
            // First throws when no setup stage lies before the current section.
            var startAligner =
                    (from a in Aligners where a.Key < MainViewModel.ModelStatus.Section && a.IsSetup orderby a.Key descending select a).First();
            var endAligner = Aligners[MainViewModel.ModelStatus.Section];
            // Both origins are the tooth's bounding-box centre carried by the start and end
            // aligner transforms.
            var startOrigin = startAligner.Transformation.Transform(Content.Bounds.GetCenter());
            var endOrigin = endAligner.Transformation.Transform(Content.Bounds.GetCenter());
            // The tooth axis's local Y and X directions are taken to world space through the axis
            // transform followed by each aligner's transform.
            var startYWorldVector =Transform3DHelper.CombineTransform(AxisToothVisual.OriginalTransform3D, startAligner.Transformation).Transform(new Vector3D(0, 1, 0));
            var endYWorldVector = Transform3DHelper.CombineTransform(AxisToothVisual.OriginalTransform3D, endAligner.Transformation).Transform(new Vector3D(0, 1, 0));
            var startXWorldVector = Transform3DHelper.CombineTransform(AxisToothVisual.OriginalTransform3D, startAligner.Transformation).Transform(new Vector3D(1, 0, 0));
            var endXWorldVector = Transform3DHelper.CombineTransform(AxisToothVisual.OriginalTransform3D, endAligner.Transformation).Transform(new Vector3D(1, 0, 0));

            // Points 10 units along each axis give GetTransform3D4 two three-point frames to
            // relate.
            var startVectorPoint = startOrigin + startYWorldVector*10;
            var startXVectorPoint = startOrigin + startXWorldVector * 10;
            var endVectorPoint = endOrigin + endYWorldVector * 10;
            var endXVectorPoint = endOrigin + endXWorldVector * 10;
            var result = Extensions.Extensions.GetTransform3D4(
                startOrigin,
                startVectorPoint,
                startXVectorPoint,
                endOrigin,
                endVectorPoint,
                endXVectorPoint);

            result.Translation.Normalize();
            var directionTranslation = result.Translation;
            // Only the direction of the translation is used; its length comes from the distance
            // between the two origins.
            directionTranslation.Normalize();
        
            var p = endAligner.Transformation.Transform(Content.Bounds.GetCenter());
            double speedForMaxSpeed = endAligner.MaxSpeed;


            // For example, a combined speed of 0.023 gives ceil(0.023 / 0.005) = 5, divided by a
            // multiplier of 1 gives 5 translation steps; a multiplier of 2 gives 2.5.
            var translationSteps = Math.Ceiling(CurrentAligner.CalculateSpeed(startAligner, SpeedType.Combined) / 0.005) / endAligner.TranslationMultiplyer;
            // Each step covers the origin distance over steps + 1, so with 5 steps one increment
            // is a sixth of the distance.
            var translationPerStep = (startOrigin.DistanceTo(p)/(translationSteps + 1))*1;
            var steps = Math.Ceiling(CurrentAligner.CalculateSpeed(startAligner, SpeedType.Combined) / 0.005);
            // Both rotation angles are split over the unscaled step count, also plus one.
            var rotationForStep = (result.AngleBetweenPoint1AndPoint2SourceDest/ (steps+1))*1;
            var otationForStep = (result.SecondAngle / (steps + 1)) * 1;
            var currentStepTranslation = 0;
            var currentStep = 0;
            var d = startAligner;
          
            // When the stage after the start is the end stage, a section is requested at the start
            // key plus 10 before the next stage is reset and made current.
            if (d.Next() == endAligner)
            {
                MainViewModel.AddSection(d.Key + 10, false);
            }
            d.Next().Speed = 0;
            d.Next().Transformation = d.Transformation.Clone();
            d = d.Next();
            // Each pass raises the step counters, rebuilds the current stage's pose from the start
            // pose, and advances to a fresh stage only once a speed limit is reached.
            while (true)
            {
                // Once both counters are used up, a final stage that never reached the combined
                // limit gets speed 0 and a copy of the previous stage's pose.
                if (currentStepTranslation >= translationSteps && currentStep >= steps)
                {
                    if (d.Speed<speedForMaxSpeed)
                    {
                        d.Speed = 0;
                        d.Transformation = d.Previous().Transformation.Clone();
                    }
                
                    break;
                }
                if (currentStepTranslation < translationSteps)
                    currentStepTranslation++;
                if(currentStep< steps)
                    currentStep++;
            

                // Both rotations turn about the start origin, the first axis being applied after
                // the start transform and the second after that.
                var matrix = Transform3D.Identity;
                var origin = matrix.Transform(startAligner.Transformation.Transform(Content.Bounds.GetCenter()));
                var rotateTransform =
                    Transform3DHelper.CombineTransform(startAligner.Transformation,
                                     new RotateTransform3D(
                                         new AxisAngleRotation3D(result.FirstRotationAxis, rotationForStep*currentStep),
                                         origin));
                var transform = Transform3DHelper.CombineTransform(Transform3D.Identity, rotateTransform);
                var rotateTransform2 = new RotateTransform3D(
                                         new AxisAngleRotation3D(result.SecondRotationAxis, otationForStep * currentStep),
                                         origin);
                transform = Transform3DHelper.CombineTransform(transform, rotateTransform2);

                var p1 = d.Transformation;
 
                // The rotation-only pose is set first so its speed can be measured alone and kept
                // in rs.
                d.RotationAngulationTransformation = new MatrixTransform3D(transform.Value);
                d.Transformation = new MatrixTransform3D(transform.Value);
                d.CalculateSpeed(SpeedType.RotationAngulation);
                var rs = d.Speed;
                d.AngulationRotationSpeed = d.Speed;


                // The translation-only pose, measured into ts, moves the start pose along the
                // direction by per-step distance times step count.
                var translateTransform =
                    Transform3DHelper.CombineTransform(startAligner.Transformation.Clone(),
                                     new TranslateTransform3D(directionTranslation*(translationPerStep*currentStepTranslation)));

                d.TranslationTransformation = new MatrixTransform3D(translateTransform.Value);
                d.Transformation = new MatrixTransform3D(translateTransform.Value);
                d.CalculateSpeed(SpeedType.Translation);
                var ts = d.Speed;
                d.TranslationSpeed = d.Speed;


                // The combined pose is the rotation followed by the same translation, and its
                // speed is compared with the end stage's cap.
                var completeTransform =
                    Transform3DHelper.CombineTransform(transform,
                                     new TranslateTransform3D(directionTranslation * (translationPerStep * currentStepTranslation)));

                d.Transformation = new MatrixTransform3D(completeTransform.Value);
                d.CalculateSpeed(SpeedType.Combined);

                // Reaching any of the three caps freezes the current stage: the next stage starts
                // as a copy of it with speed 0 and becomes the one being grown.
                if (d.Speed >= speedForMaxSpeed || rs >= endAligner.MaxRotationAngulationSpeed || ts>=endAligner.MaxTranslationSpeed)
                {
                    if (d.Next() == endAligner)
                    {
                        MainViewModel.AddSection(d.Key + 10, false);
                    }
                    d.Next().Speed = 0;
                    d.Next().Transformation = d.Transformation.Clone();
                    d = d.Next();
                }
            }
            // The stage after the last grown one inherits its split speeds before the fill below.
            d.Next().TranslationSpeed = d.TranslationSpeed;
            d.Next().AngulationRotationSpeed= d.AngulationRotationSpeed;
            d = d.Next();
            // Every stage left before the end stage is held still with speed 0 and a copy of the
            // previous pose, so the end stage's own speed is then recomputed from the last moving
            // stage.
            for(; !Equals(d, endAligner);d=d.Next())
            {
                d.Speed = 0;
                d.Transformation = d.Previous().Transformation.Clone();
            }

            endAligner.CalculateSpeed(SpeedType.Combined);
        }

        /// <summary>
        /// Walks the stages after prevAligner up to and including lastAligner in key order.
        /// </summary>
        public void FixNewAligners(Aligner prevAligner, Aligner lastAligner)
        {
            var revert = false;
            foreach (var p in
                from p in Aligners where p.Key > prevAligner.Key && !(p.Key > lastAligner.Key) orderby p.Key select p)
            {
                if (revert)
                {
                    p.CloneLastAligner();
                    p.Speed = 0;
                }
                else
                {
                    // The first stage with speed 0 takes lastAligner's speed and pose when
                    // lastAligner is moving; every later stage in the range then calls
                    // CloneLastAligner and gets speed 0.
                    if (p.Speed == 0 && Aligners[lastAligner.Key].Value.Speed > 0)
                    {
                        p.Speed = Aligners[lastAligner.Key].Value.Speed;
                        p.Transformation = Aligners[lastAligner.Key].Value.Transformation.Clone();
                        revert = true;
                    }
                }
            }

        }

        /// <summary>
        /// Collects the triangles lying at either end of the tooth along its own axis into
        /// ContactPositions and a separate copy.
        /// </summary>
        public void GetContactPositions()
        {
            ContactPositions = new MeshGeometry3D();
            var transform3d = GetAxisTransform3D();
   
            // Positions are moved by the inverse axis transform so that Z runs along the tooth
            // axis; First below throws on a mesh with no positions.
            var pGeometry = Visual3DHelper.TransformGeometry(Geometry.Positions.ToList(), transform3d.Inverse);
            var positions = pGeometry.Geometry.ToMeshGeometry3D().Positions;
            // A triangle counts when any corner lies within 1 unit of the lowest or highest axial
            // Z.
            const double epsilon = 1;
            var startPoint =
                    positions.OrderBy(p => p.Z).First().Z;
            var endPoint =
                    positions.OrderByDescending(p => p.Z).First().Z;
            var triangleIndex = 0;
             
            // The stride of three over the index count reads positions i, i + 1 and i + 2 as one
            // triangle's corners, so it relies on positions being stored one per triangle corner.
            for (int i = 0; i < Geometry.TriangleIndices.Count; i = i + 3)
            {
                if (Math.Abs(pGeometry.Geometry.ToMeshGeometry3D().Positions[i].Z - startPoint) <= epsilon ||
                   Math.Abs(pGeometry.Geometry.ToMeshGeometry3D().Positions[i + 1].Z - startPoint) <= epsilon ||
                   Math.Abs(pGeometry.Geometry.ToMeshGeometry3D().Positions[i + 2].Z - startPoint) <= epsilon ||
                   Math.Abs(endPoint- pGeometry.Geometry.ToMeshGeometry3D().Positions[i].Z)<= epsilon ||
                   Math.Abs(endPoint - pGeometry.Geometry.ToMeshGeometry3D().Positions[i + 1].Z) <= epsilon ||
                     Math.Abs(endPoint - pGeometry.Geometry.ToMeshGeometry3D().Positions[i + 2].Z) <= epsilon)
                    
                {
                    
                        ContactPositions.TriangleIndices.Add(triangleIndex);
                        ContactPositions.TriangleIndices.Add(triangleIndex + 1);
                        ContactPositions.TriangleIndices.Add(triangleIndex + 2);
                        // Kept triangles use the untransformed geometry and get fresh sequential
                        // indices 0, 1, 2, 3, 4, 5 and so on.
                        ContactPositions.Positions.Add(Geometry.ToMeshGeometry3D().Positions[i]);
                        ContactPositions.Positions.Add(Geometry.ToMeshGeometry3D().Positions[i+1]);
                        ContactPositions.Positions.Add(Geometry.ToMeshGeometry3D().Positions[i + 2]);
                        triangleIndex += 3;
                   
                }
            }

            // The copy gets new collections, so later edits to ContactPositions don't reach it.
            ContactPositionsBk=new MeshGeometry3D
                                   {
                                       Positions = new Point3DCollection(ContactPositions.Positions),
                                       TriangleIndices = new Int32Collection(ContactPositions.TriangleIndices)
                                   };

        }

        /// <summary>
        /// Returns the cached mesial entry whose own and neighbour transforms at the section both
        /// match within 0.01, or null when none does.
        /// </summary>
        public ToothPenetrationData GetPenetrationData(int section)
        {
            var mesialDistalTooth = GetMesialTooth();
            var p =
                PenetrationData.FirstOrDefault(
                    p => p.Mesial && (Extensions.Extensions.MatrixEquals(p.Transformation, SimulatedPreTreatmenTransform3D(section).Value, 0.01)
                                      && Extensions.Extensions.MatrixEquals(p.SideTransformation,
                                                      mesialDistalTooth.SimulatedPreTreatmenTransform3D(
                                                          section).Value, 0.01)));
            return p;
        }

        public PenetrationIndicatorVsiVisual MesialPenetrationIndicator { get; set; } 
        public ModelVisual3D TagVisual { get; internal set; }

        /// <summary>
        /// Fetches the penetration against the mesial or distal neighbour at a section from the
        /// service, unless a matching entry is already cached.
        /// </summary>
        internal async Task GetPenetrationDistal(int section, bool mesial = true)
        {
            var mesialDistalTooth = mesial ? GetMesialTooth() : GetDistalTooth();
            if (mesialDistalTooth == null)
            {
                return;
            }

            // The cache key is the side flag plus both teeth's simulated pre-treatment transforms,
            // compared within 0.01.
            if (PenetrationData.FirstOrDefault(p => p.Mesial == mesial && Extensions.Extensions.MatrixEquals(p.Transformation, SimulatedPreTreatmenTransform3D(section).Value, 0.01)
            && Extensions.Extensions.MatrixEquals(p.SideTransformation, mesialDistalTooth.SimulatedPreTreatmenTransform3D(section).Value, 0.01)) == null)
            {

                var distalData =
                    await
                    GalronexServiceClient.PenetrationContactPositionDistal(ToothId, mesialDistalTooth.ToothId, section, mesial);

                // A null reply is shown as a collision message and nothing is cached, so the next
                // call asks the service again.
                if (distalData == null)
                {
                    MessageBox.Show(string.Format("{0}, {1} collided during transformation!", ToothId, mesialDistalTooth.ToothId));
                    return;

                }

                // Only the average distance of the reply is stored.
                PenetrationData.Add(new ToothPenetrationData
                                    {
                                        Mesial = mesial,
                                        Transformation = SimulatedPreTreatmenTransform3D(section).Value,
                                        SideTransformation =
                                            mesialDistalTooth.SimulatedPreTreatmenTransform3D(
                                                section).Value,
                                        Penetration = distalData.GetAverageDistance()
                                    });
            }
          
           
        }

        /// <summary>
        /// Picks the next tooth in the same arch and quadrant with a higher index, or null.
        /// </summary>
        private ToothGalronexVisual3D GetDistalTooth()
        {
            ToothGalronexVisual3D returnTooth=null;
            var allOtherTeeth =
                    MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Where(
                        p => p.ParentTheModel.Arch == ParentTheModel.Arch);
            var tooth =
                    allOtherTeeth.Where(p => p.ToothQuadrant == ToothQuadrant && p.ToothIdIndex > ToothIdIndex)
                                 .OrderBy(p => p.ToothIdIndex).FirstOrDefault();
            if (tooth != null)
            {
                return tooth;
            }
            return returnTooth;
        }

        /// <summary>
        /// Picks the closest lower-index tooth in the same arch and quadrant.
        /// </summary>
        private ToothGalronexVisual3D GetMesialTooth()
        {
            ToothGalronexVisual3D returnTooth=null;
            var allOtherTeeth =
                    MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Where(
                        p => p.ParentTheModel.Arch == ParentTheModel.Arch);
            var tooth =
                    allOtherTeeth.Where(p => p.ToothQuadrant == ToothQuadrant && p.ToothIdIndex < ToothIdIndex)
                                 .OrderByDescending(p => p.ToothIdIndex).FirstOrDefault();
            if (tooth == null)
            {
                // With none found, it falls back to the lowest-index tooth of the same arch in
                // another quadrant.
                tooth = allOtherTeeth.Where(p => p.ToothQuadrant != ToothQuadrant)
                                     .OrderBy(p => p.ToothIdIndex).FirstOrDefault();
            }
            if (tooth != null)
            {
                return tooth;
            }
            return returnTooth;

        }

        /// <summary>
        /// Looks up the aligner label for a stage in the dictionary of this tooth's arch, returning
        /// "" when the stage has none.
        /// </summary>
        public string GetAlignerNumber(int item)
        {
            if (ParentTheModel.Arch == TheModel.Arches.Upper)
            {
                if (MainViewModel.UpperAligners.ContainsKey(item))
                {
                    return MainViewModel.UpperAligners[item];
                }
            }
            else
            {
                if (MainViewModel.LowerAligners.ContainsKey(item))
                {
                    return MainViewModel.LowerAligners[item];
                }
            }
            return "";
        }
        /// <summary>
        /// Builds a billboard label with the given styling and a fixed, partly transparent grey
        /// border.
        /// </summary>
        public GalronexBillboardTextVisual3D GetText(object parent, Material material, int fontSize, FontFamily fontFamily, string text, Brush foreground,
                                    Brush background, SolidColorBrush solidColorBrush, double depthOffset, Point3D position)
        {
            return new GalronexBillboardTextVisual3D(parent)
                   {
                       Material = material,
                       FontSize = fontSize,
                       FontFamily = fontFamily,
                       Text = text,
                       Foreground = foreground,
                       Background = background,
                       BorderBrush = new SolidColorBrush(Color.FromArgb(120, 189, 189, 189)),
                       DepthOffset = depthOffset,
                       Position = position
                   };
        }

        /// <summary>
        /// Calls Show again on each of this tooth's attachments.
        /// </summary>
        public void UpdateAttachments()
        {
            foreach (var attachmentVsiVisual in MyAttachments)
            {
                attachmentVsiVisual.Show();
            }
        }
    }
}
