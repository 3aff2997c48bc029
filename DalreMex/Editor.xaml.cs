/*
 * Shows a mesh translucently in a Helix viewport and lets the user capture points on it by
 * left-clicking. Each click appends a PointData to PointsList. Paint rebuilds every marker sphere
 * from PointsList after each change, tagging the spheres "point" so that Clean can remove them
 * before the next redraw. Escape removes the newest capture. The save button turns the mesh
 * statistics and the captured hits into a Bracket and posts it as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Extensions;
using DalreMex.Helpers;
using DalreMex.Modifications;
using HelixToolkit.Wpf;
using Newtonsoft.Json;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for Editor.xaml
    /// </summary>
    public partial class Editor
    {
        public ModelVisual3D Mv { get; set; }

        /// <summary>
        /// Marker colours are picked by capture order modulo these 14 entries, so the 15th point
        /// wraps back to Blue.
        /// </summary>
        private readonly Material[] _materials =
        {
            Materials.Blue, Materials.Red, Materials.Blue, Materials.Red,
            Materials.Blue, Materials.Red, Materials.Blue, Materials.Red,
            Materials.Red, Materials.Gold, Materials.Gold,
            Materials.Green, Materials.Green, Materials.Green
        };

        private void Viewport3D_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape undoes the newest capture; with an empty list it only repaints.
            if (e.Key == Key.Escape)
            {
                if (PointsList.Count > 0)
                {
                    PointsList.RemoveAt(PointsList.Count - 1);
                }
                Paint();
            }
        }

        public MeshGeometry3D MeshGeometry3D { get; set; }

        public Editor(MeshGeometry3D meshGeometry3D)
        {
            // Kept because Paint and SaveCapturePoints read this mesh, and each new PointData is
            // bound to it.
            this.MeshGeometry3D = meshGeometry3D;

            var materialGroup = new MaterialGroup();
            var diffuseMaterial = new DiffuseMaterial(new SolidColorBrush(Colors.Azure));
            // Front faces are azure and back faces white, both at 0.3 opacity, so markers behind
            // or inside the mesh stay visible.
            MaterialHelper.ChangeOpacity(diffuseMaterial, 0.3);
            materialGroup.Children.Add(diffuseMaterial);

            var geometryModel3D = new GeometryModel3D
            {
                Geometry = meshGeometry3D,
                Material = materialGroup,
                BackMaterial = MaterialHelper.CreateMaterial(Colors.White, 0.3)
            };

            Mv = new ModelVisual3D { Content = geometryModel3D };
            InitializeComponent();
            // Handlers are attached after InitializeComponent because Viewport3D is only created
            // there.
            this.Viewport3D.MouseDown += this.Viewport3D_MouseDown;
            this.Viewport3D.KeyDown += Viewport3D_KeyDown;
            Viewport3D.Children.Add(Mv);

        }

        /// <summary>
        /// List order is the capture order; it drives marker colours and becomes MarkerPoint.Index
        /// when saving.
        /// </summary>
        public List<PointData> PointsList = new List<PointData>();

        public void Paint()
        {
            // Every redraw starts from an empty marker set, so calling Paint twice on the same
            // PointsList gives the same scene.
            Clean();
            int i = 0;
            foreach (var point in PointsList)
            {
                // Coloured sphere at the exact clicked point.
                var sphereVisual3D = new SphereVisual3D { Center = point.Point3D, Material = _materials[i % _materials.Length], Radius = 0.1 };
                AttachedProperties.SetName(sphereVisual3D, "point");
                Viewport3D.Children.Add(sphereVisual3D);
                i++;
                var builder = new MeshBuilder();

                //Show point on your 3d model 
                builder.AddSphere(point.Hit.GetPoint3D(MeshGeometry3D), 0.1, 20, 10);

                // Tagged "point" like the coloured sphere, so Clean removes both.
                Viewport3D.Children.Add(builder.ToModelVisual3D(Materials.Black, "point"));
                // Moving Mv to the end of the children keeps the translucent mesh drawn after the
                // opaque markers, which WPF needs for them to show through it; with no points this
                // step is skipped.
                Viewport3D.Children.Remove(Mv);
                Viewport3D.Children.Add(Mv);
            }

            var sb = new MeshBuilder();
            if (PointsList.Count >= 4)
            {
                // P0 - (P0 - P3)/2 is the midpoint between the mesh vertices of the first and
                // fourth captures, e.g. (0,0,0) and (2,0,0) give (1,0,0).
                sb.AddSphere(Point3D.Subtract(PointsList[0].IndexPoint3D, (PointsList[0].IndexPoint3D - PointsList[3].IndexPoint3D) / 2), 0.6, 20, 10);
            }
        }
        private void Clean()
        {
            // Matches are collected first because removing from Viewport3D.Children while the
            // Where query is enumerating it would throw.
            var listToRemove = new List<ModelVisual3D>();
            foreach (var p in Viewport3D.Children.Where(p => AttachedProperties.GetName(p) == "point"))
            {
                // The cast holds for both marker kinds, SphereVisual3D and the builder's
                // ModelVisual3D; any other tagged Visual3D type would throw here.
                var mv = (ModelVisual3D)p;
                listToRemove.Add(mv);
            }
            foreach (var o in listToRemove)
            {
                Viewport3D.Children.Remove(o);
            }
        }

        private void Viewport3D_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveCapturePoints();
        }

        private async Task SaveCapturePoints()
        {
            // The loop visits pairs (i, i+1) for i below Count-2 and adds each distance rounded to
            // 4 decimals; fewer than three positions leave total at 0.
            var points = MeshGeometry3D.Positions;
            double total = 0;
            for (var i = 0; i < points.Count - 2; i++)
            {
                var point = points[i];
                var nextPoint = points[i + 1];
                var distanceTo = Math.Round(point.DistanceTo(nextPoint), 4);
                total += distanceTo;
            }
            // The cast truncates, e.g. 12.97 becomes 12.
            int totalInRoundNumber = (int)total;
            // Distinct compares Point3D values, so repeated vertex coordinates count once in
            // DistinctPositions.
            var bracket = new Bracket()
            {
                TotalPositions = MeshGeometry3D.Positions.Count,
                DistinctPositions = MeshGeometry3D.Positions.Distinct().Count(),
                TotalDistance = totalInRoundNumber,
                MarkerPoints = new List<MarkerPoint>()
            };
            for (int i = 0; i < PointsList.Count; i++)
            {
                // Each marker keeps its capture order, mesh vertex index and the hit's vertex
                // indices and weights.
                bracket.MarkerPoints.Add(new MarkerPoint
                {
                    Index = i,
                    GeometryPosition = PointsList[i].Index,
                    BracketHit = PointsList[i].Hit
                });
            }
            var client = new GalronexApiHttpClient();
            try
            {
                GalronexHelpers.PostJsonAsync(client, "/api/BigData/BigData", bracket, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void Viewport3D_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void Viewport3D_MouseLeftButtonDown(object sender,
            MouseButtonEventArgs e)
        {
            Point3D point3D;
            RayMeshGeometry3DHitTestResult hit;
            var indexPosition = Viewport3D.Viewport.FindNearestIndex<ModelVisual3D>(e.GetPosition(Viewport3D), out point3D, out hit);
            // A null index adds nothing, but the view is still repainted.
            if (indexPosition != null)
            {
                // The hit's three vertex indices and weights are copied into a BracketHit, so that
                // Paint can later locate the point on the mesh again through GetPoint3D.
                PointsList.Add(new PointData((int)indexPosition, point3D, MeshGeometry3D, new BracketHit()
                {
                    VertexIndex1 = hit.VertexIndex1,
                    VertexIndex2 = hit.VertexIndex2,
                    VertexIndex3 = hit.VertexIndex3,
                    VertexWeight1 = hit.VertexWeight1,
                    VertexWeight2 = hit.VertexWeight2,
                    VertexWeight3 = hit.VertexWeight3,
                }));
            }

            Paint();
        }
    }

    public class PointData
    {
        public int Index { get; set; }

        /// <summary>
        /// Read from the mesh on each access, so it follows later position changes and throws if
        /// Index lies outside Positions.
        /// </summary>
        public Point3D IndexPoint3D => Geometry3D.Positions[Index];

        /// <summary>
        /// The clicked point itself, as opposed to the vertex at Index.
        /// </summary>
        public Point3D Point3D { get; set; }

        public MeshGeometry3D Geometry3D { get; set; }

        public BracketHit Hit { get; set; }

        public PointData(int index, Point3D point3D, MeshGeometry3D geometry3D, BracketHit hit)
        {
            Index = index;
            Point3D = point3D;
            Geometry3D = geometry3D;
            Hit = hit;
        }
    }
}
