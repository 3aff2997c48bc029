/*
 * Tracks a marker's origin and the last three positions assigned to Direction, and derives a
 * translation vector and a turning angle from them. Each assignment shifts the history. Reading
 * RotationAngle restarts the count, so the translation vector is captured again on the second
 * assignment after that.
 */
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace DalreMex.Modeling {
    public class MarkerPoint {
        private Point3D _point1;
        private Point3D _point2;
        private Point3D _direction;

        private Vector3D _translationVector;

        private Point3D _origin;
        private double _rotationAngle;

        public bool IsCenter { get; set; }

        private bool _doRotation;
        private int _directionsPointsCounter;

        public Point3D Origin {
            get { return _origin; }
        }
        public Point3D Direction {
            get { return _direction; }
            // After assigning A, B, C, _point2 is A, _point1 is B and _direction is C; the
            // translation vector A−B is taken only on the second assignment.
            set {
                _directionsPointsCounter++;
                _point2 = _point1;
                _point1 = _direction;
                _direction = value;
                if (_directionsPointsCounter > 2) {
                    _doRotation = true;
                }
                else {
                    if (_directionsPointsCounter == 2) {
                        _translationVector = _point1 - _direction;
                    }
                    _doRotation = false;
                }

            }
        }

        public double RotationAngle {
            get {
                _directionsPointsCounter = 0;
                return _rotationAngle;
            }
            private set { _rotationAngle = value; }
        }

        public Vector3D Vector3D {
            get {
                return Direction - Origin;
            }
        }

        public Vector3D TraslationVector {
            get { return _translationVector; }
        }

        public double Distance {
            get {
                return Point3DExtensions.DistanceTo(Origin, Direction);
            }
        }

        public bool PrepareRotation() {
            if (_doRotation)
                FindRotationAngle();
            return _doRotation;
        }

        public bool GetRotationReady() {
            FindRotationAngle();
            return _rotationAngle > 0;
        }

        private void FindRotationAngle() {
            // An exact zero _point2 means fewer than three directions, so the angle is 0; a real
            // point at the origin is treated the same.
            if (_point2 == new Point3D(0, 0, 0)) {
                _rotationAngle = 0;
                return;
            }
            var v1 = _point1 - _point2;
            var v2 = _point1 - _direction;

            // The angle is in degrees: with A=(1,0,0), B=(2,0,0), C=(2,1,0), v1 is (1,0,0) and v2
            // is (0,-1,0), giving 90.
            _rotationAngle = Vector3D.AngleBetween(v1, v2);
        }

        public void SetOrigin(Point3D p) {
            _origin = p;
        }
    }
}
