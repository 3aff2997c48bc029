// Stand-in for HelixToolkit.Wpf's MeshElement3D (not served by any registry here): a visual that rebuilds its mesh on change.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public abstract class MeshElement3D : ModelVisual3D
    {
        public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register(
            "Material", typeof(Material), typeof(MeshElement3D), new PropertyMetadata(Materials.Blue, GeometryChanged));

        public static readonly DependencyProperty BackMaterialProperty = DependencyProperty.Register(
            "BackMaterial", typeof(Material), typeof(MeshElement3D), new PropertyMetadata(null, GeometryChanged));

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            "Fill", typeof(Brush), typeof(MeshElement3D), new PropertyMetadata(null, (d, e) => ((MeshElement3D)d).Material = MaterialHelper.CreateMaterial((Brush)e.NewValue, 100)));

        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(
            "Visible", typeof(bool), typeof(MeshElement3D), new PropertyMetadata(true, GeometryChanged));

        /// <summary>
        /// The model is private here, while the real MeshElement3D exposes it through a public
        /// Model property.
        /// </summary>
        private readonly GeometryModel3D model = new GeometryModel3D();

        protected MeshElement3D()
        {
            Content = model;
            UpdateModel();
        }

        public Material Material
        {
            get { return (Material)GetValue(MaterialProperty); }
            set { SetValue(MaterialProperty, value); }
        }

        public Material BackMaterial
        {
            get { return (Material)GetValue(BackMaterialProperty); }
            set { SetValue(BackMaterialProperty, value); }
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        protected static void GeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MeshElement3D)d).UpdateModel();
        }

        protected void UpdateModel()
        {
            model.Geometry = Visible ? Tessellate() : null;
            model.Material = Material;
            model.BackMaterial = BackMaterial;
        }

        protected abstract MeshGeometry3D Tessellate();
    }
}
