/*
 * A printable copy of the model that appears only when the base class allows it and the print
 * model toggle is on; its base can be trimmed by a plane perpendicular to the Y axis.
 */
using DalreMex.Extensions;
using DalreMex.Helpers;
using DalreMex.Modeling;

using HelixToolkit.Wpf;

using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    /// <summary>
    /// This represents a geometry shown in the <see cref="GalronexViewPort"/>.
    /// </summary>
    public class PrintGalronexVisual3D : GalronexVisual3D
    {

      

        #region Constructors
        public PrintGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content)
       : base(index, parentTheModel, galronexViewPort, content)
        {
        }
        #endregion

        #region Properties Overrides

        public override bool ShouldBeOnScreen => base.ShouldBeOnScreen   && MainViewModel.ShowPrintModel;

      
        #endregion



        #region Public API


        #endregion

       

        #region Implementation of Abstract Class
        public void CutBase(Point3D? cutPoint)
        {
            // cutPoint must have a value, because .Value on a null argument throws
            // InvalidOperationException.
            var point = cutPoint.Value;
            var normal = new Vector3D(0, -1, 0);
            // The plane normal is -Y, or +Y for a lower arch, so the two arches are cut from
            // opposite sides.
            if (ParentTheModel.Arch == TheModel.Arches.Lower)
            {
                normal = new Vector3D(0, 1, 0);
            }
            var newGeometry = MeshGeometryHelper.Cut(Geometry.ToMeshGeometry3D(), point, normal);
            // MeshPlaneCut receives both the Helix cut result and the original mesh with the same
            // plane, and its output replaces the geometry of the visual's content model.
            var geometry = GalronexHelpers.MeshPlaneCut(newGeometry,Geometry.ToMeshGeometry3D(),new Plane3D(point,normal)) ;
            this.Content.ToGeometryModel3D().Geometry =  geometry;
        }     

        #endregion







    }
}
