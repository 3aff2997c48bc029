// Stand-in for HelixToolkit.Wpf's Materials (not served by any registry here): ready-made materials, with the dental Tooth* ones.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class Materials
    {
        public static readonly Material Black = Create(Colors.Black);
        public static readonly Material Blue = Create(Colors.Blue);
        public static readonly Material Gold = Create(Colors.Gold);
        public static readonly Material Green = Create(Colors.Green);
        public static readonly Material LightGray = Create(Colors.LightGray);
        public static readonly Material Red = Create(Colors.Red);
        public static readonly Material White = Create(Colors.White);
        public static readonly Material ToothNormal = Create(Color.FromRgb(0xF4, 0xEE, 0xDC));
        public static readonly Material ToothSelectedHover = Create(Color.FromRgb(0xFF, 0xE8, 0x9C));
        public static readonly Material ToothWithNote = Create(Color.FromRgb(0xC8, 0xE0, 0xFF));

        // Shared by every thread that builds models, so frozen.
        private static Material Create(Color color)
        {
            var material = MaterialHelper.CreateMaterial(color);
            material.Freeze();
            return material;
        }
    }
}
