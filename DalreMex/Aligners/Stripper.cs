using System.Windows.Media.Media3D;
using DalreMex.Modeling;
using HelixToolkit.Wpf;

namespace DalreMex.Aligners
{
    /// <summary>
    /// The interproximal reduction (IPR) box placed between two adjacent teeth, with its manipulator.
    /// Its thickness along X is the amount to strip, in mm.
    /// </summary>
    public class Stripper
    {
        public ModelVisual3D Visual3D { get; set; }

        public CombinedManipulator CombinedManipulator { get; set; }

        public double Size { get; set; }

        public Visual3DCollection ParentVisual { get; set; }

        public Point3D Center { get; set; }

        public ToothGalronexVisual3D Tooth1 { get; set; }

        public ToothGalronexVisual3D Tooth2 { get; set; }

        public int Section { get; set; }

        public StripperIndicatorVsiVisual StripperIndicator { get; set; }

        /// <summary>
        /// The box is size wide along X and 10 by 10 in Y and Z, centred on Center. The mesh is
        /// replaced only when the visual's content is a GeometryModel3D. Otherwise only Size
        /// changes.
        /// </summary>
        public void ChangeBoxSize(double size)
        {
            Size = size;
            var meshBuilder = new MeshBuilder();
            meshBuilder.AddBox(Center, size, 10, 10);
            var box = Visual3D.Content as GeometryModel3D;
            if (box != null)
                box.Geometry = meshBuilder.ToMesh(false);
        }
    }
}
