/*
 * Holds helpers for the main view model: removing intermediate setup aligners from every tooth
 * visual, showing the front view or drawing the occlusogram after a delay, building saved wire
 * data, and loading case models from a JSON file. The delayed helpers block their thread and then
 * run their work on the window's dispatcher. LoadAlbModels is an iterator, so no reading happens
 * until the caller enumerates it.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using DalreMex.ALB;
using DalreMex.Modeling;
using Newtonsoft.Json;
using Thread = System.Threading.Thread;

namespace DalreMex {
    public partial class MainViewModel : Observable {
        public void RemoveMiddleAligners()
        {
            // The first tooth visual is only used for its list of setup keys; the changes are
            // applied to every tooth visual below.
            var aligner = AllVisuals.OfType<ToothGalronexVisual3D>().FirstOrDefault();
            if (aligner == null) return;

            var currentAligner = aligner.Aligners[ModelStatus.Section];
            // ToList takes a fixed list of setup aligners past key 0 before any of them change.
            foreach (var col in aligner.Aligners.Where(p => p.IsSetup && p.Key > 0).ToList())
            {
                foreach (var allVisual in AllVisuals.OfType<ToothGalronexVisual3D>())
                {
                    var trans = allVisual.Aligners[col.Key].Transformation.Clone();
                    var currAligner = allVisual.Aligners[col.Key];
                    // Finds the nearest earlier setup aligner. With setups at keys 0, 3 and 7,
                    // processing 7 gives 3, and the speed reset below hits every non-setup aligner
                    // above key 3, including any past 7.
                    var prevAligner = allVisual.Aligners.Where(p => p.Key < currAligner.Key && p.IsSetup).OrderByDescending(p => p.Key).FirstOrDefault();
                    // A visual with no earlier setup is left as it is.
                    if (prevAligner == null)
                        continue;
                    {
                        currAligner.Transformation = prevAligner.Transformation.Clone();
                        foreach (var alignerToResetSpeed in allVisual.Aligners.Where(p => p.Key > prevAligner.Key && !p.IsSetup))
                            alignerToResetSpeed.Speed = 0d;
                        allVisual.Aligners[col.Key].Transformation = trans; // Do not clone
                        CleanEmptyAligners(prevAligner, col);
                    }
                }
            }
            // Returns the view to the section that was current before the removal.
            MoveTo(currentAligner.Key);
        }

        /// <summary>
        /// Must run off the UI thread, because Sleep blocks whatever thread calls it; Invoke then
        /// runs the view change on the UI thread.
        /// </summary>
        private void ShowFrontViewDelayed() {
            Thread.Sleep(1000);
            mainWindow.Dispatcher.Invoke(new Action(() => mainWindow.FrontView(mainWindow.ViewPort1)));
        }
        private void DrawOcclussogramDelayed() {
            Thread.Sleep(500);
            mainWindow.Dispatcher.Invoke(new Action(DrawOcclussogram));
        }

        /// <summary>
        /// Stores the manipulators' original transform centers and the plane transform, stamped in
        /// UTC with the current user; SetupList starts empty.
        /// </summary>
        private WireData CreateWireData(WireGalronexVisual3D item) => new WireData {
            Name = "WirePoints" + item.ParentTheModel.Arch,
            WireDataValues = new ArchWireData {
                LeftManipulators = item.LeftManipulators.Select(p => p.OriginalTransformCenter),
                RightManipulators = item.RightManipulators.Select(p => p.OriginalTransformCenter),
                PlaneTransform = item.Plane.Transform.Value,
                SavedDate = DateTime.UtcNow,
                UserName = mainWindow.UserName
            },
            SetupList = new Dictionary<string, ArchWireData>()
        };

        /// <summary>
        /// Deserialization and loading are deferred until enumeration, and the visuals are only
        /// updated and shown after the caller has read every yielded model.
        /// </summary>
        private static IEnumerable<TheModel> LoadAlbModels(TheModel model, GalronexViewPort viewPort, MainWindow mainWindow) {
            GalronexCase galronexCase;
            using (var streamReader = new StreamReader(model.Path)) {
                using (JsonReader jsonReader = new JsonTextReader(streamReader)) {
                    var serializer = new JsonSerializer();
                    galronexCase = serializer.Deserialize<GalronexCase>(jsonReader);
                }
            }
            var loadedVisuals = new List<GalronexVisual3D>();
            foreach (var file in galronexCase.Files) {
                var albFile = file;
                Debug.WriteLine("Loading ALB " + albFile.ParentTheModel.Name);
                var visual = new Model3DGroup();
                MeshGeometry3D meshGeometry3D = new MeshGeometry3D();
                meshGeometry3D.Positions = albFile.Geometry.Positions;
                meshGeometry3D.TriangleIndices = albFile.Geometry.Triangles;
                GeometryModel3D geometryModel3D = new GeometryModel3D(meshGeometry3D, HelixToolkit.Wpf.Materials.ToothNormal);
                visual.Children.Add(geometryModel3D);
                // Invoke waits for the UI thread, so the loaded children are already in
                // loadedVisuals before the model is yielded.
                mainWindow.Dispatcher.Invoke(new Action(() => {
                    var children = albFile.ParentTheModel.Models.LoadChilds(visual, albFile.ParentTheModel, viewPort, albFile.Index);
                    albFile.ParentTheModel.ALBFile = albFile;
                    loadedVisuals.AddRange(children);
                }));
                yield return albFile.ParentTheModel;
            }
            // Each visual is updated against the full list, so every child must be loaded first.
            foreach (var item37 in loadedVisuals) {
                item37.UpdateMyObject(loadedVisuals);
                item37.Show();
            }
            foreach (var item38 in loadedVisuals) {
                item38.UpdateMyObject(loadedVisuals);
                item38.Show();
            }
        }
    }
}
