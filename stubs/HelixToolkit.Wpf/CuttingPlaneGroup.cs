// Stand-in for HelixToolkit.Wpf's CuttingPlaneGroup (not served by any registry here): cuts its children's geometry by planes.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// The planes are applied only when IsEnabled changes, a child is added or ApplyCuttingPlanes
    /// is called, so a moved plane needs an explicit call with forceUpdate; HelixToolkit's group
    /// applies them again on each rendered frame while it is enabled.
    /// </summary>
    public class CuttingPlaneGroup : ModelVisual3D
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            "IsEnabled", typeof(bool), typeof(CuttingPlaneGroup), new PropertyMetadata(false, (d, e) => ((CuttingPlaneGroup)d).ApplyCuttingPlanes(true)));

        private readonly Dictionary<GeometryModel3D, Geometry3D> originals = new Dictionary<GeometryModel3D, Geometry3D>();

        public CuttingPlaneGroup()
        {
            CuttingPlanes = new List<Plane3D>();
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public IList<Plane3D> CuttingPlanes { get; }

        // forceUpdate: cut everything again (after a plane moved); else only what is not cut yet.
        public void ApplyCuttingPlanes(bool forceUpdate = false)
        {
            if (forceUpdate || !IsEnabled)
            {
                Restore(null);
            }

            if (!IsEnabled)
            {
                return;
            }

            foreach (Visual3D child in Children)
            {
                Cut(child, Matrix3D.Identity);
            }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            if (visualRemoved != null)
            {
                Restore(visualRemoved);
            }

            if (visualAdded != null && IsEnabled)
            {
                ApplyCuttingPlanes();
            }
        }

        private void Cut(Visual3D visual, Matrix3D parent)
        {
            var matrix = (visual.Transform ?? Transform3D.Identity).Value * parent;
            var modelVisual = visual as ModelVisual3D;
            if (modelVisual != null && modelVisual.Content != null)
            {
                Cut(modelVisual.Content, matrix);
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                var child = VisualTreeHelper.GetChild(visual, i) as Visual3D;
                if (child != null)
                {
                    Cut(child, matrix);
                }
            }
        }

        private void Cut(Model3D model, Matrix3D parent)
        {
            var matrix = (model.Transform ?? Transform3D.Identity).Value * parent;
            var group = model as Model3DGroup;
            if (group != null)
            {
                foreach (var child in group.Children)
                {
                    Cut(child, matrix);
                }
            }

            var geometryModel = model as GeometryModel3D;
            var mesh = geometryModel?.Geometry as MeshGeometry3D;
            if (mesh == null || geometryModel.IsFrozen || originals.ContainsKey(geometryModel) || !matrix.HasInverse)
            {
                return;
            }

            // The planes are in this group's space; the mesh is in its model's.
            var toModel = matrix;
            toModel.Invert();
            var cut = mesh;
            foreach (var plane in CuttingPlanes)
            {
                cut = MeshGeometryHelper.Cut(cut, toModel.Transform(plane.Position), Transpose(matrix).Transform(plane.Normal));
            }

            originals[geometryModel] = mesh;
            geometryModel.Geometry = cut;
        }

        private void Restore(DependencyObject removed)
        {
            foreach (var pair in new List<KeyValuePair<GeometryModel3D, Geometry3D>>(originals))
            {
                if (removed == null || Owns(removed, pair.Key))
                {
                    pair.Key.Geometry = pair.Value;
                    originals.Remove(pair.Key);
                }
            }
        }

        private static bool Owns(DependencyObject visual, GeometryModel3D model)
        {
            var modelVisual = visual as ModelVisual3D;
            if (modelVisual != null && Contains(modelVisual.Content, model))
            {
                return true;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                if (Owns(VisualTreeHelper.GetChild(visual, i), model))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool Contains(Model3D root, GeometryModel3D model)
        {
            var group = root as Model3DGroup;
            if (group != null)
            {
                foreach (var child in group.Children)
                {
                    if (Contains(child, model))
                    {
                        return true;
                    }
                }
            }

            return root == model;
        }

        // Normals go from the group's space to the model's with the transpose of the model-to-group matrix.
        private static Matrix3D Transpose(Matrix3D m)
        {
            return new Matrix3D(m.M11, m.M21, m.M31, 0, m.M12, m.M22, m.M32, 0, m.M13, m.M23, m.M33, 0, 0, 0, 0, 1);
        }
    }
}
