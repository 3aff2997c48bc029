/*
 * Turns five mesh vertex indices from a text file into bracket marker geometry. The constructor
 * runs a fixed chain. LoadMarkerPoints2 builds markers 0–3 from the first four positions, and
 * Find3MissingMarkers derives their origins from the fifth. FindCenterPoints then appends a center
 * marker at the midpoint of markers 0 and 2. Callers should call GetRotationAngle before
 * GetRotationAxis, because the axis is recomputed from the translation vector that
 * GetRotationAngle stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace DalreMex.Modeling {
    /// <summary>
    /// Bracket markers read marker vertex indices from a file, pick those positions from the mesh
    /// and calculate the Center marker and the Right, Left, Up and Down vectors,
    /// giving the rotation angle and axis used to move our model to the desired position
    /// </summary>
    public class BracketMarkers {
        /// <summary>
        /// Stays the zero vector until FindRotationAxis finds a perpendicular candidate, and keeps
        /// its last value when none qualifies.
        /// </summary>
        private Vector3D _rotationAxis;

        public Vector3D Up;
        public Vector3D Down;
        public Vector3D Left;
        public Vector3D Right;

        private Vector3D _vector1;
        private Vector3D _vector2;
        private Vector3D _vector3;
        private MeshGeometry3D MeshGeometry3D;
        private Vector3D _translationVector;
        public List<MarkerPoint> MarkerPoints { get; private set; }

        public bool HasMarkers { get; private set; }

        public BracketMarkers(string filePath, MeshGeometry3D meshGeometry3D) {

            if (File.Exists(filePath)) {
                MarkerPoints = new List<MarkerPoint>();
                MeshGeometry3D = meshGeometry3D;
                LoadMarkerPoints2(filePath);
                FindCenterPoints();
            }
            else {
                HasMarkers = false;
            }
        }

        private void FindCenterPoints() {
            if (!HasMarkers) return;

            var o1 = MarkerPoints[0].Origin;
            var o2 = MarkerPoints[2].Origin;

            var d1 = MarkerPoints[0].Direction;
            var d2 = MarkerPoints[2].Direction;

            var centerPoint = new MarkerPoint {IsCenter = true};
            var centerOrigin = new Point3D((o1.X + o2.X)/2, (o1.Y + o2.Y)/2, (o1.Z + o2.Z)/2);
            centerPoint.SetOrigin(centerOrigin);
            var centerDirection = new Point3D((d1.X + d2.X)/2, (d1.Y + d2.Y)/2, (d1.Z + d2.Z)/2);
            centerPoint.Direction = centerDirection;

            MarkerPoints.Add(centerPoint);
        }

        /// <summary>
        /// Each line must hold one integer index into the mesh Positions; a non-integer line makes
        /// int.Parse throw, and an index past the end throws too.
        /// </summary>
        private void LoadMarkerPoints2(string filePath) {
            MarkerPoints = new List<MarkerPoint>();
            if (!File.Exists(filePath)) return;
            var sr = new StreamReader(filePath);
            string currentLine;
            var points = new List<Point3D>();
            while ((currentLine = sr.ReadLine()) != null) {
                var p = MeshGeometry3D.Positions[int.Parse(currentLine)];
                points.Add(p);
            }
            sr.Close();
            sr.Dispose();

            // Exactly five indices are needed: lines one to four become the directions of markers
            // 0–3, and line five becomes the origin of marker 0, which exists because it was added
            // first.
            if (points.Count != 5) {
                HasMarkers = false;
                return;
            }
            var counter = 0;
            foreach (var p in points) {
                counter++;
                if (counter == 5) {
                    MarkerPoints[0].SetOrigin(p);
                    continue;
                }
                var marker = new MarkerPoint {IsCenter = false, Direction = p};
                MarkerPoints.Add(marker);
            }

            HasMarkers = true;

            Find3MissingMarkers();
        }

        /// <summary>
        /// Every origin reuses marker 0's offset: with direction (5,5,5) and origin (5,5,0),
        /// _vector3 is (0,0,5), so a direction (8,5,5) gets origin (8,5,0).
        /// </summary>
        private void Find3MissingMarkers() {
            FindRotationVectors();

            MarkerPoints[1].SetOrigin(MarkerPoints[1].Direction - _vector3);
            MarkerPoints[2].SetOrigin(MarkerPoints[2].Direction - _vector3);
            MarkerPoints[3].SetOrigin(MarkerPoints[3].Direction - _vector3);
        }

        /// <summary>
        /// Returns 0 without markers or without a usable center angle; otherwise it stores the
        /// center's translation vector and refreshes the axis. Reading RotationAngle also resets
        /// the center marker's direction counter.
        /// </summary>
        public double GetRotationAngle() {
            if (!HasMarkers) return 0;

            var centerMarker = MarkerPoints.First(p => p.IsCenter);

            if (!centerMarker.GetRotationReady()) return 0;
            _translationVector = centerMarker.TraslationVector;
            FindRotationAxis();
            return centerMarker.RotationAngle;
        }

        public Vector3D GetRotationAxis() {
            return _rotationAxis;
        }

        /// <summary>
        /// Right and Up point from markers 1 and 3 toward marker 0, and Left and Down negate them.
        /// _vector3 must exist before Find3MissingMarkers sets the other origins.
        /// </summary>
        private void FindRotationVectors() {
            if (!HasMarkers) return;
            _vector1 = MarkerPoints[0].Direction - MarkerPoints[1].Direction;
            _vector2 = MarkerPoints[0].Direction - MarkerPoints[3].Direction;

            _vector3 = MarkerPoints[0].Direction - MarkerPoints[0].Origin;

            Right = _vector1;
            Left = new Vector3D(_vector1.X*-1, _vector1.Y*-1, _vector1.Z*-1);
            Up = _vector2;
            Down = new Vector3D(_vector2.X*-1, _vector2.Y*-1, _vector2.Z*-1);
        }

        /// <summary>
        /// Candidates are tried as Right, then Up, then marker 0's offset; the first one
        /// perpendicular to the translation vector wins.
        /// </summary>
        private void FindRotationAxis() {
            if (!HasMarkers) return;
            if (ArePenpendicular(_translationVector, _vector1)) {
                _rotationAxis = _vector1;
            }
            else if (ArePenpendicular(_translationVector, _vector2)) {
                _rotationAxis = _vector2;
            }
            else if (ArePenpendicular(_translationVector, _vector3))
                _rotationAxis = _vector3;
        }

        private static bool ArePenpendicular(Vector3D v1, Vector3D v2) {
            // The dot product is tested against an absolute 0.1 without normalizing, so length
            // matters: (1,0,0) and (0.05,1,0) give 0.05 and pass, while longer vectors at that
            // angle may fail.
            var p = v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;
            return Math.Abs(p) < 0.1;
        }
    }
}
