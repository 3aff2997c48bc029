/*
 * Shows previously captured points around a bracket and lets the user nudge the bracket with keys.
 * On construction it hooks right-mouse-down and key-up on the main window's viewport, then loads
 * comma-separated points from a per-case temp file. Every second point gets a green sphere.
 * TranslateBracket shifts all captured points and repositions those spheres, so the sphere list
 * and the point list must stay in the same pairing.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using DalreMex.Modeling;
using HelixToolkit.Wpf;


namespace DalreMex.Modifications
{
    public class BracketPosition
    {
        private readonly MainWindow _mainWindow;
        private readonly HelixViewport3D _viewport3D;
        private GalronexVisual3D _bracket;
        private GalronexVisual3D _tooth;
        private readonly List<Point3D> _pointsCaptured;
        private List<Point3D> _toothHitPoints;
        private List<SphereVisual3D> _spheres;

        public BracketPosition(MainWindow window)
        {
            _pointsCaptured = new List<Point3D>();
            _mainWindow = window;
            _viewport3D = window.ViewPort1;
            _viewport3D.MouseRightButtonDown += Viewport3D_MouseDown;
            _viewport3D.KeyUp += Viewport3D_KeyUp;
            Load();
        }

        private void Viewport3D_KeyUp(object sender, KeyEventArgs e)
        {
            // With no bracket set, every key is marked handled and ignored.
            if (_bracket == null)
            {
                e.Handled = true;
                return;
            }
            switch (e.Key)
            {
                case Key.I:
                    break;
                case Key.U:
                    TranslateBracket(new Vector3D(0, .1, 0));
                    break;
                case Key.J:
                    TranslateBracket(new Vector3D(0, -.1, 0));
                    break;
                case Key.K:
                    TranslateBracket(new Vector3D(.1, 0, 0));
                    break;
                case Key.H:
                    TranslateBracket(new Vector3D(-.1, 0, 0));
                    break;
            }
        }


        private void Viewport3D_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a visual under the cursor is required; ProcessHitted receives nothing about
            // which visual was hit.
            var hit = Viewport3DHelper.FindNearestVisual(_viewport3D.Viewport, e.GetPosition(_viewport3D));
            if (hit == null) return;
            ProcessHitted();
            e.Handled = true;
        }

        private void ProcessHitted()
        {
        }

        public void TranslateBracket(Vector3D dir)
        {
            // This replaces the bracket's transform instead of composing with it, whereas the
            // captured points below are shifted cumulatively on each call.
            _bracket.Content.Transform = new TranslateTransform3D(dir);
            for (var i = 0; i < _pointsCaptured.Count; i++)
            {
                _pointsCaptured[i] = Point3D.Add(_pointsCaptured[i], dir);
            }
            var j = 0;
            foreach (var point3D in _pointsCaptured)
            {
                // Points at odd zero-based indices carry spheres: j=1 maps to sphere 0 and j=3 to
                // sphere 1. Even-indexed points only move.
                if (j % 2 == 0)
                {
                    j++;
                    continue;
                }
                var sphere = _spheres[j/2];
                sphere.Center = point3D;
                j++;
            }
        }

        private void Load()
        {
            // The file path is the temp folder, then AViewer, then the case id, for example
            // <temp>\AViewer\<caseid>\PointsCaptured.txt.
            var path = Path.GetTempPath() + "\\AViewer\\" + _mainWindow.caseid + "\\";
            if (!File.Exists(path + "PointsCaptured.txt"))
                return;
            var sr = new StreamReader(path + "PointsCaptured.txt");
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                var parts = line.Split(',');
                // Each line must be x,y,z with invariant-culture decimals. A line with fewer than
                // three parts throws.
                var p = new Point3D {X = double.Parse(parts[0], CultureInfo.InvariantCulture), Y = double.Parse(parts[1], CultureInfo.InvariantCulture), Z = double.Parse(parts[2], CultureInfo.InvariantCulture)};
                _pointsCaptured.Add(p);
            }
            sr.Close();

            // The sphere list exists only when the file was found; without the file no points are
            // loaded, so TranslateBracket never indexes it.
            _spheres = new List<SphereVisual3D>(0);

            var counter = 0;
            foreach (var point3D in _pointsCaptured)
            {
                counter++;
                // The counter is one-based here, so even counters are the same odd zero-based
                // points that TranslateBracket pairs with spheres. For example, the second point
                // gets sphere "point2".
                if (counter%2 == 0)
                {
                    var material = Materials.Green;
                    var sphere = new SphereVisual3D
                    {
                        Material = material,
                        Center = point3D, 
                        Radius = .07
                    };
                    AttachedProperties.SetName(sphere, "point" + counter);
                    _viewport3D.Children.Add(sphere);
                    _spheres.Add(sphere);
                }
            }
        }
    }
}
