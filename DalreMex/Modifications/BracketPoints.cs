/*
 * Resolves a bracket's named reference points, either from a list of marker points over a point
 * collection and mesh, or from a text file of vertex indices over a bracket visual's mesh. Both
 * constructors fill the eleven base, axis and wing points in the same order, derive two unit
 * vectors, and compute a base centre that optional twelfth and thirteenth entries can override and
 * then average. The wing accessors map the stored wing points through a caller-supplied transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;
using DalreMex.Extensions;
using DalreMex.Modeling;

namespace DalreMex.Modifications
{
    public class BracketPoints : IEnumerable
    {
        /// <summary>
        /// Each marker gives its point from its BracketHit on the mesh when present, or else from
        /// the bracket collection at GeometryPosition. With fewer than 11 markers, every property
        /// keeps its default value.
        /// </summary>
        public BracketPoints(List<MarkerPoint> item, Point3DCollection bracket, MeshGeometry3D mesh)
        {
            if (item.Count >= 11)
            {
                BasePoint1 = item[0].BracketHit == null ? bracket[item[0].GeometryPosition] : item[0].BracketHit.GetPoint3D(mesh);
                AxisPoint = item[1].BracketHit == null ? bracket[item[1].GeometryPosition] : item[1].BracketHit.GetPoint3D(mesh);
                BasePoint2 = item[2].BracketHit == null ? bracket[item[2].GeometryPosition] : item[2].BracketHit.GetPoint3D(mesh);
                BasePoint12 = item[3].BracketHit == null ? bracket[item[3].GeometryPosition] : item[3].BracketHit.GetPoint3D(mesh);
                BasePoint3 = item[4].BracketHit == null ? bracket[item[4].GeometryPosition] : item[4].BracketHit.GetPoint3D(mesh);
                BasePoint23 = item[5].BracketHit == null ? bracket[item[5].GeometryPosition] : item[5].BracketHit.GetPoint3D(mesh);
                BasePoint4 = item[6].BracketHit == null ? bracket[item[6].GeometryPosition] : item[6].BracketHit.GetPoint3D(mesh);
                BasePoint34 = item[7].BracketHit == null ? bracket[item[7].GeometryPosition] : item[7].BracketHit.GetPoint3D(mesh);
                BasePoint14 = item[8].BracketHit == null ? bracket[item[8].GeometryPosition] : item[8].BracketHit.GetPoint3D(mesh);
                WingPoint1 = item[9].BracketHit == null ? bracket[item[9].GeometryPosition] : item[9].BracketHit.GetPoint3D(mesh);
                WingPoint2 = item[10].BracketHit == null ? bracket[item[10].GeometryPosition] : item[10].BracketHit.GetPoint3D(mesh);

                // Normalising divides by the length, so if AxisPoint equals BasePoint1 the length
                // is zero and the components become NaN.
                AxisVector = AxisPoint - BasePoint1;
                AxisVector /= AxisVector.Length;

                BaseAxisVector = BasePoint1 - BasePoint2;
                BaseAxisVector /= BaseAxisVector.Length;

                // This is the midpoint of BasePoint1 and BasePoint3. For example, BasePoint1
                // (0,0,0) and BasePoint3 (2,0,0) give BasePoint1 minus half of (-2,0,0), which is
                // (1,0,0).
                BasePointCenter = Point3D.Subtract(BasePoint1, (BasePoint1 - BasePoint3)/2);
                
                if (item.Count > 11)
                {
                    // A twelfth marker replaces the computed midpoint with its own point.
                    BasePointCenter = item[11].BracketHit == null ? bracket[item[11].GeometryPosition] : item[11].BracketHit.GetPoint3D(mesh);    
                }
                if(item.Count > 12)
                {
                    // A thirteenth marker moves the centre to the midpoint between the current
                    // centre and that marker's point.
                    BasePointCenter = Point3D.Subtract(BasePointCenter,(BasePointCenter - (item[12].BracketHit == null ? bracket[item[12].GeometryPosition] : item[12].BracketHit.GetPoint3D(mesh)))/2);
                }
            }
        }

        public BracketPoints(string path, BracketGalronexVisual3D bracket)
        {
            if (File.Exists(path))
            {
                // Any exception is swallowed: a missing line, a non-numeric line or an index out
                // of range. Points set before the failure keep their values and the rest stay at
                // their defaults.
                try
                {
                    var r = new StreamReader(path);
                    BasePoint1 = bracket.ToMeshGeometry3D().Positions[int.Parse(r.ReadLine())];
                    AxisPoint = bracket.ToMeshGeometry3D().Positions[int.Parse(r.ReadLine())];
                    BasePoint2 = bracket.ToMeshGeometry3D().Positions[int.Parse(r.ReadLine())];
                    BasePoint12 = bracket.ToMeshGeometry3D().Positions[int.Parse(r.ReadLine())];
                    BasePoint3 = bracket.ToMeshGeometry3D().Positions[int.Parse(r.ReadLine())];
                    BasePoint23 = bracket.ToMeshGeometry3D().Positions[int.Parse(r.ReadLine())];
                    BasePoint4 = bracket.ToMeshGeometry3D().Positions[int.Parse(r.ReadLine())];
                    BasePoint34 = bracket.ToMeshGeometry3D().Positions[int.Parse(r.ReadLine())];
                    BasePoint14 = bracket.ToMeshGeometry3D().Positions[int.Parse(r.ReadLine())];
                    WingPoint1 = bracket.ToMeshGeometry3D().Positions[int.Parse(r.ReadLine())];
                    WingPoint2 = bracket.ToMeshGeometry3D().Positions[int.Parse(r.ReadLine())];
                    
                    AxisVector = AxisPoint - BasePoint1;
                    AxisVector /= AxisVector.Length;

                    BaseAxisVector = BasePoint1 - BasePoint2;
                    BaseAxisVector /= BaseAxisVector.Length;

                    BasePointCenter = Point3D.Subtract(BasePoint1, (BasePoint1 - BasePoint3) / 2);
                    
                    // ReadLine returns null at end of file, so a file of exactly eleven lines
                    // keeps the BasePoint1–BasePoint3 midpoint as the centre.
                    string tempCenter= r.ReadLine();
                    if (tempCenter != null)
                    {
                        BasePointCenter = bracket.ToMeshGeometry3D().Positions[int.Parse(tempCenter)];    
                    }
                    
                    string tempPoint = r.ReadLine();
                    if(tempPoint != null)
                    {
                        BasePointCenter = Point3D.Subtract(BasePointCenter, (BasePointCenter - bracket.ToMeshGeometry3D().Positions[int.Parse(tempPoint)])/2);    
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public Vector3D BaseAxisVector { get; set; }
        public Point3D WingPoint2 { get; set; }
        public Point3D WingPoint1 { get; set; }
        public Point3D BasePoint4 { get; set; }
        public Point3D BasePoint3 { get; set; }
        public Point3D BasePoint2 { get; set; }
        public Point3D AxisPoint { get; set; }
        public Point3D BasePoint1 { get; set; }
        public Point3D BasePoint14 { get; set; }
        public Point3D BasePoint12 { get; set; }
        public Point3D BasePoint23 { get; set; }
        public Point3D BasePoint34 { get; set; }
        public Vector3D AxisVector { get; set; }
        public Point3D BasePointCenter { get; set; }

        public IEnumerator GetEnumerator()
        {
            // Enumerating this object always throws.
            throw new NotSupportedException();
        }
        /// <summary>
        /// WingPoint1 is reported as the distal wing and WingPoint2 as the mesial wing, each mapped
        /// through the given transform.
        /// </summary>
        public Point3D GetWingDistal(Transform3D transform3D)
        {
            return transform3D.Transform(WingPoint1);
        }

        public Point3D GetWingMesial(Transform3D transform3D)
        {
            return transform3D.Transform(WingPoint2);
        }
    }
}
