/*
 * Describes a bracket by its total positions and total distance, plus three sample vertices and
 * placement details. When built from a bracket visual, it caches the bracket's mesh as JSON in the
 * temp folder. The file name is built from TotalPositions and TotalDistance. Brackets with equal
 * values therefore share one cache file, and ExistInTemp reports whether that file is already
 * there.
 */
using DalreMex.Extensions;
using DalreMex.Modeling;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DalreMex
{
    public class BracketPositionData
    {


        public double TotalPositions { get; set; }

        public double TotalDistance { get; set; }

        public List<Point3D> GeometryPoints { get; set; }

        public TheModel ParentTheModel { get; set; }

        public string Arch { get; set; }

        public string ToothNumber { get; set; }

        public string BracketType { get; set; }

        public Matrix3D? ToothToothMatrix { get; set; }

        public Boolean ExistInTemp()
        {
            if (File.Exists(FilePath)) return true;
            return false;
        }

        public BracketPositionData()
        {

        }

        /// <summary>
        /// Samples the first, last and a middle vertex in the visual's original transform; for 10
        /// positions the indices are 0, 9 and 4. If the geometry is not a MeshGeometry3D, no points
        /// are taken and nothing is saved.
        /// </summary>
        public BracketPositionData(BracketGalronexVisual3D geometry)
        {

            TotalPositions = geometry.TotalPositions;
            TotalDistance = geometry.TotalDistance;
            GeometryPoints = new List<Point3D>(3);
            ParentTheModel = geometry.ParentTheModel;

            MeshGeometry3D sourcegeometry = geometry.GetGeometryModel3D().Geometry as MeshGeometry3D;

            if (sourcegeometry != null)
            {
                GeometryPoints.Add(geometry.OriginalTransform3D.Transform(sourcegeometry.Positions[0]));
                int geometryLength = sourcegeometry.Positions.Count;
                GeometryPoints.Add(geometry.OriginalTransform3D.Transform(sourcegeometry.Positions[geometryLength - 1]));
                GeometryPoints.Add(geometry.OriginalTransform3D.Transform(sourcegeometry.Positions[geometryLength / 2 - 1]));
            }
            if (sourcegeometry != null) SaveBracketToLocal(sourcegeometry);
        }

        public String FilePath
        {
            get
            {
                // The path depends on the two totals, so they must be set before FilePath or
                // ExistInTemp is used.
                return Path.GetTempPath() + @"\AViewer\BracketsLibrary\" + TotalPositions + ";" + TotalDistance + ".brk";
            }
        }

        /// <summary>
        /// Copies normals, positions and triangle indices into the serializable geometry type,
        /// creating the library folder if needed.
        /// </summary>
        private void SaveBracketToLocal(MeshGeometry3D sourcegeometry)
        {
            MainWindow.GalronexGeometry geometry = new MainWindow.GalronexGeometry
            {
                Normals = sourcegeometry.Normals,
                Positions = sourcegeometry.Positions,
                Triangles = sourcegeometry.TriangleIndices
            };
            string dir = Path.GetDirectoryName(FilePath);
            if (dir != null && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // An existing file is kept as is, so the first bracket saved under a given key wins.
            if (File.Exists(FilePath)) return;
            String jsonString = JsonConvert.SerializeObject(geometry);
            StreamWriter sw = new StreamWriter(FilePath);
            sw.Write(jsonString);
            sw.Close();
        }
    }
}
