/*
 * Partial window code that parses and exports tooth meshes, stores captured points, aims the
 * camera along the selected tooth's axis, runs a mirrored side-by-side viewport and exports both
 * arches to STL. CapturePoint fills _pointsCaptured, Save writes it and Load reads it back, all
 * through one comma-separated text file in a temp folder keyed by caseid. Button_Click_10 finds
 * the archwire-holding group under cuttingGroup, recolours its meshes by CurrentMovementPercent
 * and writes large meshes to hashed STL files. SideBySideBn_Click creates or removes SideBySideVP,
 * and UpdateSideView and SetMirrorSection keep its replicas in step with ViewPort1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using DalreMex.Annotations;
using DalreMex.Extensions;
using DalreMex.Helpers;
using DalreMex.Modeling;
using DalreMex.Properties;
using DigitalRune.Mathematics.Algebra;
using HelixToolkit.Wpf;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Mindscape.Raygun4Net;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds a mesh from three space-separated strings: Indexes become triangle indices as
        /// they are, while Positions and Normals are read three numbers at a time with invariant
        /// culture, so "." is the decimal separator. Any token that is not a number throws
        /// FormatException, including the empty token that a doubled, leading or trailing space
        /// produces, or an empty input string.
        /// </summary>
        public MeshGeometry3D ReadGeometry3D(string Indexes, string Positions, string Normals)
        {
            // Add to a object and return
            var mesh3d = new MeshGeometry3D();

            // Splitting is on single spaces, so "0 1 2 2 1 3" yields two triangles; the count is
            // not checked to be a multiple of three.
            var index = Indexes.Split(' ').Select(int.Parse);
            mesh3d.TriangleIndices = new Int32Collection(index);

            string line = Positions;
            Point3D point = new Point3D();
            int axis = 0;
            Point3DCollection oPositions = new Point3DCollection();
            // axis counts tokens 1 to 3, and a point is only committed when a fourth token
            // arrives. Trace for "1 2 3 4 5 6": tokens 1–3 fill the point, token 4 adds (1,2,3)
            // and starts a new point with X=4, tokens 5 and 6 fill Y and Z, and the check after
            // the loop adds (4,5,6).
            foreach (string s in line.Split(' '))
            {
                axis++;
                if (axis > 3)
                {
                    oPositions.Add(point);
                    point = new Point3D();
                    axis = 1;
                }
                switch (axis)
                {
                    case 1:
                        point.X = Double.Parse(s, CultureInfo.InvariantCulture);
                        break;
                    case 2:
                        point.Y = Double.Parse(s, CultureInfo.InvariantCulture);
                        break;
                    case 3:
                        point.Z = Double.Parse(s, CultureInfo.InvariantCulture);
                        break;
                }
            }
            // The final point is added only when all three coordinates were read; a trailing group
            // of one or two numbers is dropped.
            if (axis == 3)
                oPositions.Add(point);

            line = Normals;
            Vector3D normal = new Vector3D();
            axis = 0;
            Vector3DCollection oNormals = new Vector3DCollection();
            // Normals use the same three-at-a-time rule as positions, so a trailing partial normal
            // is dropped as well.
            foreach (string s in line.Split(' '))
            {
                axis++;
                if (axis > 3)
                {
                    oNormals.Add(normal);
                    normal = new Vector3D();
                    axis = 1;
                }
                switch (axis)
                {
                    case 1:
                        normal.X = Double.Parse(s, CultureInfo.InvariantCulture);
                        break;
                    case 2:
                        normal.Y = Double.Parse(s, CultureInfo.InvariantCulture);
                        break;
                    case 3:
                        normal.Z = Double.Parse(s, CultureInfo.InvariantCulture);
                        break;
                }
            }
            if (axis == 3)
                oNormals.Add(normal);
            // Nothing checks that the normal count matches the position count, or that every index
            // is within the number of positions.
            mesh3d.Positions = oPositions;
            mesh3d.Normals = oNormals;
            return mesh3d;
        }



        private void ViewPort1_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// The 2D screen point is turned into the nearest 3D point on the viewport's models; when
        /// nothing is hit the call returns null and nothing is recorded.
        /// </summary>
        private void CapturePoint(Point p)
        {
            var hit  = Viewport3DHelper.FindNearestPoint(ViewPort1.Viewport, p);
            if (hit!=null)
            {
                _pointsCaptured.Add(hit.Value);
            }
        }

        /// <summary>
        /// Appends every "x,y,z" line of PointsCaptured.txt to _pointsCaptured without clearing it
        /// first, so calling Load twice duplicates the points. A line with fewer than three
        /// comma-separated fields, or a field that is not a number, throws.
        /// </summary>
        private void Load()
        {
            var folder = Path.GetTempPath() + "\\AViewer\\" + caseid + "\\";
            if (System.IO.File.Exists(folder + "PointsCaptured.txt"))
            {
                var reader = new StreamReader(folder + "PointsCaptured.txt");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var values = line.Split(',');
                    var point = new Point3D
                    {
                        X = double.Parse(values[0], CultureInfo.InvariantCulture),
                        Y = double.Parse(values[1], CultureInfo.InvariantCulture),
                        Z = double.Parse(values[2], CultureInfo.InvariantCulture)
                    };
                    _pointsCaptured.Add(point);
                }
                reader.Close();
            }
            var childrenList = GetVisuals();
        }

        /// <summary>
        /// An empty list returns early, so an existing file is left unchanged rather than cleared.
        /// The folder is not created here and must already exist. The invariant "x,y,z" format is
        /// the one Load parses.
        /// </summary>
        private void Save()
        {
            if (!_pointsCaptured.Any()) return;
            string folder = Path.GetTempPath() + "\\AViewer\\" + caseid + "\\";
            var lines = _pointsCaptured.Select(t => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", t.X, t.Y, t.Z)).ToList();
            File.WriteAllLines(folder + "PointsCaptured.txt", lines);
        }

        /// <summary>
        /// Collects GalronexVisual3D items one level below each child of cuttingGroup; every child
        /// of cuttingGroup must be a ModelVisual3D, because the result of the as-cast is used
        /// without a null check.
        /// </summary>
        public List<GalronexVisual3D> GetVisuals()
        {
            var toReturn = new List<GalronexVisual3D>();
            var childrenList = cuttingGroup.Children;
            foreach (var p in childrenList.Select(v => v as ModelVisual3D))
            {
                toReturn.AddRange(p.Children.OfType<GalronexVisual3D>());
            }
            return toReturn;
        }

        private void BracketEditorClick(object sender, RoutedEventArgs e)
        {
            // Only a bracket visual held as the second selection is edited; any other selection
            // does nothing.
            if (ViewPort1.SelectedVisual2 is BracketGalronexVisual3D bacon)
            {
                bacon.EditBracketOnClick();
            }
        }

        private void Button_Click_9(object sender, RoutedEventArgs e)
        {
            MainViewModel.SaveTransformations();
        }

        private async void Button_Click_10(object sender, RoutedEventArgs e)
        {


            var stlFiles = new List<string>();

            var group = new Model3DGroup();
            // When several visuals have an "Archwire" child, the loop keeps the last one. If none
            // match, group stays the new empty group and no mesh is processed; if the match's
            // Content is not a Model3DGroup, group becomes null.
            foreach (var t in cuttingGroup.Children.OfType<ModelVisual3D>().Where(t => t.Children.Any(v => v.GetType().Name.Contains("Archwire"))))
            {
                group = t.Content as Model3DGroup;
            }

            // Processing needs a selected tooth whose axis visual exists and is not KeepUp;
            // otherwise the window is only redrawn.
            if (ViewPort1.SelectedTooth?.AxisToothVisual == null || ViewPort1.SelectedTooth.AxisToothVisual.KeepUp)
            {
                Invalidate();
                return;
            }

            if (group != null)
            {
                foreach (var mesh in group.Children.OfType<GeometryModel3D>().Where(t => t.Geometry is MeshGeometry3D))
                {
                    string transformString = "";
                    if (mesh.Transform is MatrixTransform3D transMat)
                    {
                        var t = transMat.Matrix;

                        // The sixteen matrix entries are written row by row, with OffsetX, OffsetY
                        // and OffsetZ in the fourth-row positions. The leading comma lets the
                        // string be appended directly after the hash in the stlFiles entry.
                        transformString = $",{t.M11},{t.M12},{t.M13},{t.M14},{t.M21},{t.M22},{t.M23},{t.M24},{t.M31},{t.M32},{t.M33},{t.M34},{t.OffsetX},{t.OffsetY},{t.OffsetZ},{t.M44}";
                    }
                    if (mesh.Material is MaterialGroup group1)
                    {
                        // Recolouring only applies when the material group has a diffuse material
                        // with a solid-colour brush; FirstOrDefault then takes the first diffuse
                        // material in the group.
                        if (group1.Children.Any(t => t is DiffuseMaterial && (t as DiffuseMaterial).Brush is SolidColorBrush))

                        {
                            var t = "";

                            var material = group1.Children.OfType<DiffuseMaterial>().FirstOrDefault();
                            if (material != null)
                            {
                                byte alpha = 255;

                                // Colours are compared by their "#AARRGGBB" strings. The three
                                // goldenrod-family colours collapse to DarkGoldenrod, archwire
                                // palette entries 5–9 collapse onto entries 0–4 (5→0, 6→1 and so
                                // on), and any other colour keeps its own value.
                                if ((material.Brush as SolidColorBrush).Color.ToString() == Colors.DarkGoldenrod.ToString() || (material.Brush as SolidColorBrush).Color.ToString() == Colors.LightGoldenrodYellow.ToString() || (material.Brush as SolidColorBrush).Color.ToString() == Colors.DarkKhaki.ToString())
                                    t = "DarkGoldenrod";
                                else
                                if ((material.Brush as SolidColorBrush).Color.ToString() == SimpleHelixToolkit.GalronexColors.ArchwireColors().First().ToString() || (material.Brush as SolidColorBrush).Color.ToString() == SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(5).ToString())
                                    t = SimpleHelixToolkit.GalronexColors.ArchwireColors().First().ToString();

                                else
                                if ((material.Brush as SolidColorBrush).Color.ToString() == SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(1).ToString() || (material.Brush as SolidColorBrush).Color.ToString() == SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(6).ToString())
                                    t = SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(1).ToString();
                                else
                                if ((material.Brush as SolidColorBrush).Color.ToString() == SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(2).ToString() || (material.Brush as SolidColorBrush).Color.ToString() == SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(7).ToString())
                                    t = SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(2).ToString();
                                else
                                if ((material.Brush as SolidColorBrush).Color.ToString() == SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(3).ToString() || (material.Brush as SolidColorBrush).Color.ToString() == SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(8).ToString())
                                    t = SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(3).ToString();
                                else
                                if ((material.Brush as SolidColorBrush).Color.ToString() == SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(4).ToString() || (material.Brush as SolidColorBrush).Color.ToString() == SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(9).ToString())
                                    t = SimpleHelixToolkit.GalronexColors.ArchwireColors().ElementAt(4).ToString();
                                else
                                    t = (material.Brush as SolidColorBrush).Color.ToString();
                                SolidColorBrush brush = (SolidColorBrush)new BrushConverter().ConvertFromString(t);
                                // Alpha is 100 times CurrentMovementPercent: 0.5 gives 50 and 1
                                // gives 100, so with a percent of at most 1 the brush never
                                // becomes fully opaque.
                                alpha = (byte)(100 * MainViewModel.CurrentMovementPercent);
                                brush.Color = Color.FromArgb(alpha, brush.Color.R, brush.Color.G, brush.Color.B);
                                // The translucent brush replaces the material's brush only when
                                // the current brush string equals one of the three listed values;
                                // every other material keeps its brush even though a new brush was
                                // built.
                                if (material.Brush.ToString() == "#FFC8A666" || material.Brush.ToString() == "#FFFFB88A" || material.Brush.ToString() == "#FFD9CC82") material.Brush = brush;
                                // Any emissive back material is removed, leaving only the front
                                // material.
                                if (mesh.BackMaterial is EmissiveMaterial eMaterial) mesh.BackMaterial = null;
                            }


                        }
                    }

                    var stl = Exporter.ExportToString(mesh.Geometry);
                    // The number of spaces in the exported STL text serves as a size measure;
                    // meshes below 6000 are neither repaired nor written.
                    var vertices = stl.Count(s => s == ' ');

                    string hash = "";
                    if (vertices >= 6000)
                    {
                        var fixGroup = new Model3DGroup();
                        fixGroup.Children.Add(mesh);
                        // The mesh is wrapped in a one-child group so the group-level GetFixedMesh
                        // extension can run; a null result means nothing is written for this mesh.
                        var meshNew = fixGroup.GetFixedMesh();
                        if (meshNew != null)
                        {
                            // The hash comes from the STL of the unrepaired mesh, so the file name
                            // identifies the source geometry rather than the repaired output.
                            hash = Md5File(stl);
                            if (!Directory.Exists(System.IO.Path.GetTempPath() + @"Galronex"))
                                Directory.CreateDirectory(System.IO.Path.GetTempPath() + @"Galronex");
                            lock (this)
                            {
                                stl = null;
                                stl = FixCallibratedGeometry(Exporter.ExportToString(meshNew));
                                // The file name is tooth number, quadrant, arch and hash joined by
                                // underscores. The text is written as Windows-1252, the same
                                // encoding Md5File hashes.
                                File.WriteAllText(System.IO.Path.GetTempPath() + @"Galronex/" + $"{ViewPort1.SelectedTooth.AxisToothVisual.ToothNumber}_{ViewPort1.SelectedTooth.ToothQuadrant}_{ViewPort1.SelectedTooth.ParentTheModel.Arch}_{hash}.stl", stl, Encoding.GetEncoding(1252));

                                // Each entry has the form "path~hash" followed by the comma-led
                                // matrix string, or just "path~hash" when the mesh has no
                                // MatrixTransform3D.
                                stlFiles.Add(System.IO.Path.GetTempPath() + @"Galronex/" + $"{ViewPort1.SelectedTooth.AxisToothVisual.ToothNumber}_{ViewPort1.SelectedTooth.ToothQuadrant}_{ViewPort1.SelectedTooth.ParentTheModel.Arch}_{hash}.stl" + "~" + hash + transformString);
                            }
                            // After Freeze, meshNew can no longer be modified.
                            meshNew.Freeze();
                        }
                    }
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Line breaks are removed rather than replaced, so tokens stay apart only by spaces
        /// already on the line. Each token is kept unless it is "normal" followed by a non-zero,
        /// non-blank token: "normal 0 0 1" stays, but "normal 1 0 0" loses the word "normal". The
        /// loop stops one before the end, so the last token is never copied, and every kept token
        /// gets a trailing space.
        /// </summary>
        private string FixCallibratedGeometry(string contents)
        {
            contents = contents.Replace("\r", "").Replace("\n", "");
            var sp = contents.Split();
            contents = "";
            for (int i = 0; i < sp.Length - 1; i++)
            {
                if (sp[i] != "normal" || sp[i + 1] == "0" || sp[i + 1] == "-0" || string.IsNullOrWhiteSpace(sp[i + 1]))
                {
                    contents += sp[i] + " ";
                }
            }

            // A header written as "solid ," with an empty name receives this fixed label; any
            // other header is left unchanged.
            contents = contents.Replace("solid ,", "solid 60632738");
            return contents;
        }

        #region ToothAxis Stuff

        
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Change camera to 90 degree in X axis
        /// </summary>
        public void RotationViewBn_Click(object sender, RoutedEventArgs e)
        {
            // The axis visual's transform maps a local direction into world space. The camera
            // looks along that direction and is centred on the tooth: upper teeth use local +Y
            // with +Z as the up vector, lower teeth use local −Y with an up vector close to −Z.
            // The matching upper/lower view checkbox is set. After this guard, the null checks
            // below always pass.
            if (ViewPort1.SelectedTooth == null || ViewPort1.SelectedTooth.AxisToothVisual == null) return;
            if (ViewPort1.SelectedTooth != null && ViewPort1.SelectedTooth.ParentTheModel.Arch == TheModel.Arches.Upper)
            {
                HelixToolkit.Wpf.CameraHelper.ChangeDirection(ViewPort1.Camera, ViewPort1.SelectedTooth.AxisToothVisual.Transform.Transform(new Vector3D(0, 1, 0)), new Vector3D(0, 0, 1), 800,600, ViewPort1.Viewport,ViewPort1.SelectedTooth.Center);
                control.ViewUpperCb.IsChecked = true;
                control.ViewLowerCb.IsChecked = false;
            }
            if (ViewPort1.SelectedTooth != null && ViewPort1.SelectedTooth.ParentTheModel.Arch == TheModel.Arches.Lower)
            {
                HelixToolkit.Wpf.CameraHelper.ChangeDirection(ViewPort1.Camera, ViewPort1.SelectedTooth.AxisToothVisual.Transform.Transform(new Vector3D(0, -1, 0)), new Vector3D(-0.01, 0, -0.99), 800,600,ViewPort1.Viewport, ViewPort1.SelectedTooth.Center);
                control.ViewLowerCb.IsChecked = true;
                control.ViewUpperCb.IsChecked = false;
            }
        }
        /// <summary>
        /// Change camera to 90 degree in y Axis
        /// </summary>
        public void TorqueViewBn_Click(object sender, RoutedEventArgs e)
        {
            // Upper teeth are viewed along local −Z and lower teeth along local +Z, both with +Y
            // up; unlike the rotation view, the upper/lower checkboxes are not changed.
            if (ViewPort1.SelectedTooth == null || ViewPort1.SelectedTooth.AxisToothVisual == null) return;
            if (ViewPort1.SelectedTooth != null && ViewPort1.SelectedTooth.ParentTheModel.Arch == TheModel.Arches.Upper)
            {
                HelixToolkit.Wpf.CameraHelper.ChangeDirection(ViewPort1.Camera, ViewPort1.SelectedTooth.AxisToothVisual.Transform.Transform(new Vector3D(0, 0, -1)), new Vector3D(0, 1, 0), 800, 600, ViewPort1.Viewport, ViewPort1.SelectedTooth.Center);
            }
            if (ViewPort1.SelectedTooth != null && ViewPort1.SelectedTooth.ParentTheModel.Arch == TheModel.Arches.Lower)
            {
                HelixToolkit.Wpf.CameraHelper.ChangeDirection(ViewPort1.Camera, ViewPort1.SelectedTooth.AxisToothVisual.Transform.Transform(new Vector3D(0, 0, 1)), new Vector3D(0, 1, 0), 800, 600, ViewPort1.Viewport, ViewPort1.SelectedTooth.Center);
            }
        }
        /// <summary>
        /// Change camera to 90 degree in Z Axis
        /// </summary>
        public void AngulationViewBn_Click(object sender, RoutedEventArgs e)
        {
            // The side is chosen by quadrant rather than arch: Left looks along local −X and Right
            // along local +X. Any other quadrant value leaves the camera unchanged.
            if (ViewPort1.SelectedTooth == null || ViewPort1.SelectedTooth.AxisToothVisual == null) return;
            if (ViewPort1.SelectedTooth != null && ViewPort1.SelectedTooth.ToothQuadrant == Quadrant.Left)
            {
                HelixToolkit.Wpf.CameraHelper.ChangeDirection(ViewPort1.Camera, ViewPort1.SelectedTooth.AxisToothVisual.Transform.Transform(new Vector3D(-1, 0, 0)), new Vector3D(0, 1, 0), 800, 600, ViewPort1.Viewport, ViewPort1.SelectedTooth.Center);
            }
            if (ViewPort1.SelectedTooth != null && ViewPort1.SelectedTooth.ToothQuadrant == Quadrant.Right)
            {
                HelixToolkit.Wpf.CameraHelper.ChangeDirection(ViewPort1.Camera, ViewPort1.SelectedTooth.AxisToothVisual.Transform.Transform(new Vector3D(1, 0, 0)), new Vector3D(0, 1, 0), 800, 600, ViewPort1.Viewport, ViewPort1.SelectedTooth.Center);
            }

        }

        public string UserName { get; set; }
        /// <summary>
        /// Re-evaluated, file check included, on every read. A file named "Aligner" beside the
        /// executing assembly forces true. Otherwise it is false without a view model, true when
        /// MoreThanTwoAligners is set, and otherwise decided by the first tooth visual's aligners:
        /// none gives false, more than two gives true, and one or two gives true only for Admin.
        /// Having no tooth visual gives false.
        /// </summary>
        public bool ShowAlignerControls
        {
            get
            {
                if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Aligner")))
                {
                    return true;

                }
                if (MainViewModel == null) return false;
                if (MoreThanTwoAligners) return true;
                var alignerCheck = MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().FirstOrDefault();
                if (alignerCheck != null)
                {
                    if (alignerCheck.Aligners == null || alignerCheck.Aligners.Count == 0)
                    {
                        return false;
                    }
                    else
                    {
                        if (alignerCheck.Aligners.Count > 2)
                        {
                            return true;
                        }
                        else
                        {
                            if (alignerCheck.Aligners.Count <= 2 && Admin)
                            {
                                return true;

                            }
                        }
                    }
                }

                return false;

            }
        }

        public bool MoreThanTwoAligners { get; set; }

        private void Invalidate()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// MD5 of the given file contents, as hex.
        /// </summary>
        private static string Md5File(string contents)
        {
            // Returns the MD5 of the string's Windows-1252 bytes as 32 lowercase hex characters,
            // with the dashes from BitConverter removed.
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.GetEncoding(1252).GetBytes(contents))).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Saves the tooth axes with every setup, aligner and attachment of the case.
        /// </summary>
        private async Task SaveEverything()
        {
            await SaveToothAxis(true, true, true);
        }

        public bool ShowAttachments { get; set; }

        private async void SaveToothAxisBn_Click(object sender, RoutedEventArgs e)
        {
            // Revisions are saved and awaited before the tooth axes, so the two saves never
            // overlap.
            await MainViewModel.SaveRevisions();
            await SaveEverything();
        }
        #endregion
        // side by side
        public void SideBySideBn_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the mirror viewport: when one exists it is removed and the layout is
            // restored, otherwise a new one is built.
            ShowMainScreen();
            if (SideBySideVP != null)
            {
                SideBySadeStackPanel.Children.Remove(SideBySideVP);
                SideBySadeStackPanel.Visibility = Visibility.Collapsed;

                SideBySideVP = null;
                // The size handlers are called with null event args to recompute the layout, so
                // they must not use their args.
                MainAppWindow_SizeChanged(sender, null);
                mainCanvas_SizeChanged(sender, null);
                ViewPort1_SizeChanged(sender, null);
                MainViewModel.EnableDisableMovementsControls();
                Grid.SetColumnSpan(Viewport1Grid, 2);
            }
            else
            {
                // The base display and the wire-plane and archwire edit modes are switched off
                // before the mirror is built.
                control.ShowBaseCb.IsChecked = false;

                ViewPort1.WirePlaneEditMode.IsChecked = false;
                ViewPort1.ArchWireEditMode.IsChecked = false;
                SideBySideVP = new ReplicatedViewport3D(ViewPort1) { Background = ViewPort1.Background, IsHeadLightEnabled = true, BorderBrush= new SolidColorBrush(System.Windows.Media.Colors.GreenYellow),
                    BorderThickness = new Thickness(1, 0, 0, 0),RotateGesture = (ViewPort1.RotateGesture), ZoomExtentsWhenLoaded = true, CameraInertiaFactor = 0.1,
                TouchMode = HelixToolkit.Wpf.TouchMode.Hover, CameraRotationMode = CameraRotationMode.Trackball, Orthographic = true,ShowCameraTarget = false,ShowViewCube = false, ShowCoordinateSystem = false};
                Grid.SetColumnSpan(Viewport1Grid, 1);
                Grid.SetRowSpan(SideBySideVP, 2);
                SideBySadeStackPanel.Children.Insert(0, SideBySideVP);
                SideBySadeStackPanel.Visibility = Visibility.Visible;
                // Every screen visual except axis and box visuals is replicated at the mirrored
                // section 100 − current section, using the pre-treatment transform for that
                // section. At section 30, for example, the replicas show section 70.
                foreach (var v in ViewPort1.GalronexScreenVisuals().ToList())
                {
                    if (v is AxisToothGalronexVisual3D || v is ToothBoxGalronexVisual)
                    {

                    }
                    else
                        SideBySideVP.Children.Add(new ReplicatedModelVisual3D(v, 100 - MainViewModel.ModelStatus.Section) { Content = v.Content, Transform = v.SimulatedPreTreatmenTransform3D(100 - MainViewModel.ModelStatus.Section) });
                }

                // Wires are replicated with their current transform, which does not depend on the
                // section.
                foreach (var archWireVisual3D in MainViewModel.Model.Children.OfType<ArchWireVisual3D>())
                {

                    SideBySideVP.Children.Add(new ReplicatedWireVisual3D(archWireVisual3D) { Content = archWireVisual3D.Content, Transform = archWireVisual3D.Transform });
                }
                // For an orthographic camera, Z of the look direction is set to −190 with X and Y
                // kept, and the same camera object is given to the mirror. Both viewports
                // therefore share one camera, and moving it in either moves both.
                if (ViewPort1.Camera is OrthographicCamera)
                {
                    var camerTemp = (OrthographicCamera)ViewPort1.Camera;
                    camerTemp.LookDirection = new Vector3D(camerTemp.LookDirection.X, camerTemp.LookDirection.Y, -190);
                    SideBySideVP.Camera = ViewPort1.Camera;
                }

                MainViewModel.EnableDisableMovementsControls();
            }
        }
        /// <summary>
        /// Sets every model replica to the given section and recomputes its pre-treatment
        /// transform; wire replicas are untouched, and nothing happens while there is no mirror
        /// viewport.
        /// </summary>
        public void SetMirrorSection(int section)
        {
            if (SideBySideVP != null)
            {
                foreach (var t in SideBySideVP.Children.OfType<ReplicatedModelVisual3D>())
                {
                    t.Section = section;
                    t.Transform = t.GalronexVisual3D.SimulatedPreTreatmenTransform3D(section);
                }
            }
        }
        /// <summary>
        /// Update the Side to Side viewport
        /// </summary>
        public void UpdateSideView()
        {
           
            // Keeps the mirror in step in three passes: model replicas are matched to screen
            // visuals by equal Content, wires are added, and hidden wires are removed. Unlike the
            // initial build, only axis visuals are excluded here, so box visuals are replicated.
            if (SideBySideVP == null) return;
            //Remove Visual3DCollection if not exists in the selectedvisuals
            var listToRemove = SideBySideVP.Children.OfType<ReplicatedModelVisual3D>().Where(item => !ViewPort1.GalronexScreenVisuals().Any(p => Equals(p.Content, item.Content))).ToList();
            foreach (var v in listToRemove)
            {
                SideBySideVP.Children.Remove(v);
            }
            foreach (var item3 in ViewPort1.GalronexScreenVisuals().ToList())
            {
                if (item3 is AxisToothGalronexVisual3D)
                {
                }
                else
                {
                    // Find if this SelectedVisual3D exists
                    var sviList = SideBySideVP.Children.OfType<ReplicatedModelVisual3D>().FirstOrDefault(p => Equals(p.Content, item3.Content));// find it
                    if (sviList == null)
                    {
                        // Add it
                        SideBySideVP.Children.Add(new ReplicatedModelVisual3D(item3, 100 - MainViewModel.ModelStatus.Section)
                        {
                            Content = item3.Content,
                            Transform = item3.SimulatedPreTreatmenTransform3D(100 - MainViewModel.ModelStatus.Section)
                        });
                    }
                }
            }

            
            // Wires come from the cutting-plane children and are only considered while ShowWire is
            // checked and the wire is flagged to be on screen.
            foreach (var v in ViewPort1.CuttingPlaneChildrens.OfType<ArchWireVisual3D>())
            {
                if (ViewPort1.ShowWire.IsChecked)
                {
                    if (!v.Wire.ShouldBeOnScreen) continue;
                    if (!SideBySideVP.Children.Contains(v))
                        SideBySideVP.Children.Add(new ReplicatedWireVisual3D(v) { Content = v.Content, Transform = v.Transform });
                }
            }
            // Replicas to remove are gathered first, because removing from Children while
            // enumerating it would break the enumeration.
            var listToRemove1 = new List<ReplicatedWireVisual3D>();


            foreach (var v in SideBySideVP.Children.OfType<ReplicatedWireVisual3D>())
            {
                if (!ViewPort1.ShowWire.IsChecked || !v.ArchWireVisual3D.Wire.ShouldBeOnScreen)
                {
                    if (SideBySideVP.Children.Contains(v))
                    {
                        listToRemove1.Add(v);
                    }
                }
            }

            foreach (var v in listToRemove1)
            {
                SideBySideVP.Children.Remove(v);
            }
        }

        private void ShowToothAxisBn_Click(object sender, RoutedEventArgs e)
        {
            // The item is looked up by its header text, so renaming "Show Tooth Axis" in the menu
            // breaks this toggle.
            ViewPort1.GalronexContextMenu.GetMenuItem("Show Tooth Axis").IsChecked = (ViewPort1.GalronexContextMenu.GetMenuItem("Show Tooth Axis").IsChecked ? false : true);
        }

        private void ExportBn_Click(object sender, RoutedEventArgs e)
        {
            // The model is moved to section 0 for the export so the transforms are those of that
            // stage, and the original section is restored at the end.
            var section = MainViewModel.ModelStatus.Section;
            if (section != 0)
                MainViewModel.MoveTo(0);
            var exporter = new StlExporter();
            var modelVisual = new ModelVisual3D();
            var modelVisual1 = new ModelVisual3D();
            var children = MainViewModel.AllVisuals.Where(p => p.ParentTheModel.Arch == TheModel.Arches.Upper);
            var children1 = MainViewModel.AllVisuals.Where(p => p.ParentTheModel.Arch == TheModel.Arches.Lower);

            // Only base and jig visuals are exported; each copy keeps its content and current
            // transform.
            foreach (var c in children.Where(p=>(p is BaseGalronexVisual3D || p is JigGalronexVisual3D)))
            {
                modelVisual.Children.Add(new ModelVisual3D { Content = c.Content, Transform = c.Transform });
            }
            var center = Visual3DHelper.FindBounds(modelVisual, new MatrixTransform3D()).GetCenter();
            // Each arch is centred on the origin by translating it by the negative of its bounds
            // centre; a centre of (10, −4, 2) becomes a translation of (−10, 4, −2).
            modelVisual.Transform = new TranslateTransform3D(center.X * -1, center.Y * -1, center.Z * -1);

            foreach (var c in children1.Where(p => (p is BaseGalronexVisual3D || p is JigGalronexVisual3D)))
            {
                modelVisual1.Children.Add(new ModelVisual3D { Content = c.Content, Transform = c.Transform });
            }
            var center1 = Visual3DHelper.FindBounds(modelVisual1, new MatrixTransform3D()).GetCenter();
            modelVisual1.Transform = new TranslateTransform3D(center1.X * -1, center1.Y * -1, center1.Z * -1);


            var dlg = new SaveFileDialog { Filter = @"STL (.stl)|*.stl", Title = "Save Upper Arch" };

            // The lower arch dialog opens only after the upper arch was saved, so cancelling the
            // first dialog skips both files. The same dialog is reused with its file name cleared.
            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                using (var stream = File.Create(dlg.FileName))
                {
                    exporter.Export(modelVisual, stream);
                }

                dlg.FileName = "";
                dlg.Title = "Save Lower Arch";
                result = dlg.ShowDialog();
                if (result == true)
                {

                    using (var stream = File.Create(dlg.FileName))
                    {
                        exporter.Export(modelVisual1, stream);
                    }
                }
            }
            if (section != 0)
                MainViewModel.MoveTo(section);
        }

        private void CutRootsButton_Click(object sender, RoutedEventArgs e)
        {
            var wind = new RootCut();
            var result = wind.ShowDialog();
            if (result == true)
            {
                // Both text boxes are parsed with invariant culture; text that is not a number
                // throws FormatException.
                MainViewModel.ReplaceWithRoots(double.Parse(wind.UpperTb.Text, System.Globalization.CultureInfo.InvariantCulture)
                    , double.Parse(wind.LowerTb.Text, CultureInfo.InvariantCulture));
            }
        }
    }
}
