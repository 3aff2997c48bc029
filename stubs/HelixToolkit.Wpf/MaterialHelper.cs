// Stand-in for HelixToolkit.Wpf's MaterialHelper (not served by any registry here): creates materials and changes their opacity.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class MaterialHelper
    {
        public static Material CreateMaterial(Color color)
        {
            return CreateMaterial(new SolidColorBrush(color), 100);
        }

        public static Material CreateMaterial(Color color, double opacity)
        {
            return CreateMaterial(new SolidColorBrush(color) { Opacity = opacity }, 100);
        }

        public static Material CreateMaterial(Brush brush, double specularPower)
        {
            // The group is returned unfrozen, so callers can still change it; HelixToolkit's
            // CreateMaterial freezes it by default.
            var group = new MaterialGroup();
            group.Children.Add(new DiffuseMaterial(brush));
            if (specularPower > 0)
            {
                group.Children.Add(new SpecularMaterial(new SolidColorBrush(Color.FromRgb(0x60, 0x60, 0x60)), specularPower));
            }

            return group;
        }

        public static void ChangeOpacity(Material material, double opacity)
        {
            var group = material as MaterialGroup;
            if (group != null)
            {
                foreach (var child in group.Children)
                {
                    ChangeOpacity(child, opacity);
                }
            }

            var diffuse = material as DiffuseMaterial;
            if (diffuse != null && diffuse.Brush != null && !diffuse.IsFrozen)
            {
                if (diffuse.Brush.IsFrozen)
                {
                    diffuse.Brush = diffuse.Brush.Clone();
                }

                diffuse.Brush.Opacity = opacity;
            }
        }
    }
}
