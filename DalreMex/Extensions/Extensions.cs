/*
 * Static helpers for the WPF 3D scene. They walk visual trees and store a Matrix3D as a string
 * property bag and read it back. They align three source points with three target points by a
 * translation and two rotations, and run ray hit tests whose results carry interpolated positions
 * and normals. The alignment methods chain Transform and Helix's CombineTransform, reading each
 * point through the transform built so far. The hit helpers share GetPoint3D and GetNormalHit.
 * GetHitPoints briefly swaps a scene visual's transform and restores it before yielding results.
 */
using DynamicProperty;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Modeling;
using HelixToolkit.Wpf;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Windows.Threading;
using Newtonsoft.Json;
using DigitalRune.Mathematics;

namespace DalreMex.Extensions
{
    /// <summary>
    /// Holds only static extension methods and keeps no fields, so every result depends only on the
    /// arguments and the scene objects passed in.
    /// </summary>
    static class Extensions
    {
        /// <summary>
        /// Walks the tree depth first and in pre-order: the visual is added before its children.
        /// For a root with children A and B, where A has a child A1, the list becomes root, A, A1,
        /// B. Only ModelVisual3D nodes are descended into. The caller owns the list and nothing is
        /// cleared first, so repeated calls append.
        /// </summary>
        public static void FindChilds(this Visual3D visual, List<Visual3D> list)
        {
            list.Add(visual);

            var m = visual as ModelVisual3D;
            if (m != null)
            {
                foreach (var child in m.Children)
                {

                    FindChilds(child, list);
                }
            }
        }

        /// <summary>
        /// Stores the sixteen fields of the transform's Matrix3D as invariant-culture strings under
        /// keys M11 to M44 and OffsetX to OffsetZ. ToTransform3D reads back exactly these keys, so
        /// renaming a key on one side breaks the round trip. Invariant culture keeps 0.5 written as
        /// "0.5" even where the machine culture uses a decimal comma.
        /// </summary>
        public static SmartProperty ToSmartProperty(this Transform3D transform3D)
        {
            // Create new dynamic property
            SmartProperty smartp = new SmartProperty();

            // Add values
            smartp["M11"].Value = transform3D.Value.M11.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["M12"].Value = transform3D.Value.M12.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["M13"].Value = transform3D.Value.M13.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["M14"].Value = transform3D.Value.M14.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["M21"].Value = transform3D.Value.M21.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["M22"].Value = transform3D.Value.M22.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["M23"].Value = transform3D.Value.M23.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["M24"].Value = transform3D.Value.M24.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["M31"].Value = transform3D.Value.M31.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["M32"].Value = transform3D.Value.M32.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["M33"].Value = transform3D.Value.M33.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["M34"].Value = transform3D.Value.M34.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["M44"].Value = transform3D.Value.M44.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["OffsetX"].Value = transform3D.Value.OffsetX.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["OffsetY"].Value = transform3D.Value.OffsetY.ToString(System.Globalization.CultureInfo.InvariantCulture);
            smartp["OffsetZ"].Value = transform3D.Value.OffsetZ.ToString(System.Globalization.CultureInfo.InvariantCulture);

            //Return SmartProperty
            return smartp;
        }


        public static Point3D Round(this Point3D point)
        {
            return point;
        }

        #region PARTE 1: Algoritmo basado en TreeJs.
        /// <summary>
        /// Compares in two stages. The exact Equals check returns early for identical matrices;
        /// otherwise all sixteen fields must each differ by strictly less than the tolerance. With
        /// the default 0.01, an M11 difference of 0.005 still counts as equal but a difference of
        /// exactly 0.01 does not, and one field out of range makes the result false.
        /// </summary>
        public static bool MatrixEquals(this Matrix3D matrix3D, Matrix3D compareToMatrix3D, double tolerance = 0.01)
        {
            if (matrix3D.Equals(compareToMatrix3D))
                return true;

            else if (System.Math.Abs(matrix3D.M11 - compareToMatrix3D.M11) < tolerance &&
                System.Math.Abs(matrix3D.M12 - compareToMatrix3D.M12) < tolerance &&
                System.Math.Abs(matrix3D.M13 - compareToMatrix3D.M13) < tolerance &&
                System.Math.Abs(matrix3D.M14 - compareToMatrix3D.M14) < tolerance &&
                System.Math.Abs(matrix3D.M21 - compareToMatrix3D.M21) < tolerance &&
                System.Math.Abs(matrix3D.M22 - compareToMatrix3D.M22) < tolerance &&
                System.Math.Abs(matrix3D.M23 - compareToMatrix3D.M23) < tolerance &&
                System.Math.Abs(matrix3D.M24 - compareToMatrix3D.M24) < tolerance &&
                System.Math.Abs(matrix3D.M31 - compareToMatrix3D.M31) < tolerance &&
                System.Math.Abs(matrix3D.M32 - compareToMatrix3D.M32) < tolerance &&
                System.Math.Abs(matrix3D.M33 - compareToMatrix3D.M33) < tolerance &&
                System.Math.Abs(matrix3D.M34 - compareToMatrix3D.M34) < tolerance &&
                System.Math.Abs(matrix3D.M44 - compareToMatrix3D.M44) < tolerance &&
                System.Math.Abs(matrix3D.OffsetX - compareToMatrix3D.OffsetX) < tolerance &&
                System.Math.Abs(matrix3D.OffsetY - compareToMatrix3D.OffsetY) < tolerance &&
                System.Math.Abs(matrix3D.OffsetZ - compareToMatrix3D.OffsetZ) < tolerance)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Convert SmartProperty to Transform3D
        /// </summary>
        /// <param name="sp"></param>
        /// <returns></returns>
        public static Transform3D ToTransform3D(this SmartProperty sp)
        {
            // Parses with invariant culture to mirror ToSmartProperty. A value that is not a
            // number makes double.Parse throw rather than fall back to zero.
            double M11 = double.Parse(sp["M11"].Value, CultureInfo.InvariantCulture);
            double M12 = double.Parse(sp["M12"].Value, CultureInfo.InvariantCulture);
            double M13 = double.Parse(sp["M13"].Value, CultureInfo.InvariantCulture);
            double M14 = double.Parse(sp["M14"].Value, CultureInfo.InvariantCulture);
            double M21 = double.Parse(sp["M21"].Value, CultureInfo.InvariantCulture);
            double M22 = double.Parse(sp["M22"].Value, CultureInfo.InvariantCulture);
            double M23 = double.Parse(sp["M23"].Value, CultureInfo.InvariantCulture);
            double M24 = double.Parse(sp["M24"].Value, CultureInfo.InvariantCulture);
            double M31 = double.Parse(sp["M31"].Value, CultureInfo.InvariantCulture);
            double M32 = double.Parse(sp["M32"].Value, CultureInfo.InvariantCulture);
            double M33 = double.Parse(sp["M33"].Value, CultureInfo.InvariantCulture);
            double M34 = double.Parse(sp["M34"].Value, CultureInfo.InvariantCulture);
            double M44 = double.Parse(sp["M44"].Value, CultureInfo.InvariantCulture);
            double OffsetX = double.Parse(sp["OffsetX"].Value, CultureInfo.InvariantCulture);
            double OffsetY = double.Parse(sp["OffsetY"].Value, CultureInfo.InvariantCulture);
            double OffsetZ = double.Parse(sp["OffsetZ"].Value, CultureInfo.InvariantCulture);

            // Matrix3D's constructor takes OffsetX, OffsetY and OffsetZ before M44 in its fourth
            // row, which is why the arguments are not in plain key order.
            Matrix3D matrix3d = new Matrix3D(M11, M12, M13, M14,
                                              M21, M22, M23, M24,
                                               M31, M32, M33, M34,
                                                 OffsetX, OffsetY, OffsetZ, M44);
            Transform3D transform3d = new MatrixTransform3D(matrix3d);

            return transform3d;

        }

        /// <summary>
        /// Givie the model3d occlussion color from white to black
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static double GetOcclussionColor(this double distance)
        {
            // Maps a distance to a gray level in pieces. From 0 to 1 the level falls linearly from
            // 0.6 to 0, so 0.5 gives 0.3. From -1 to 0 it rises from 0.6 to 0.8, so -0.5 gives 0.1
            // + 0.6 = 0.7. Above 1 the result is 0 and below -1 it is 0.8, so the curve joins the
            // inner pieces at both ends.
            if (distance >= 0 && distance <= 1)
            {
                return 0.6 - (distance * 0.6); ;
            }
            else if (distance < 0 && distance >= -1)
            {

                return (distance * 0.2 * -1) + 0.6;
            }
            else if (distance == 100)
            {
                return 0;
            }
            else if (distance >= 0)
            {
                return 0;
            }
            else
                return 0.8;
        }

        /// <summary>
        /// Computes a transform that carries the source mesh onto the destination mesh using three
        /// vertices of each: the first, the last and the one at index count/2 - 1. The count comes
        /// from the destination mesh, so the source must have at least that many positions. Returns
        /// null when either visual lacks MeshGeometry3D content.
        /// </summary>
        public static Transform3D GetTransform3D(this Visual3D source, Visual3D destination)
        {
            var sourceModelGeometry = source.ToMeshGeometry3D();
            var compareToModelGeometry = destination.ToMeshGeometry3D();

            if (compareToModelGeometry != null && sourceModelGeometry != null)
            {
                var number = compareToModelGeometry.Positions.Count;

                // The first step translates so the source's first vertex lands on the
                // destination's first vertex. Every later point is read through the updated
                // transform, so each step builds on the one before.
                Transform3D pTransform3D = new TranslateTransform3D(compareToModelGeometry.Positions[0] - sourceModelGeometry.Positions[0]);
                // Finds the angle between the source's first-to-last edge and the direction from
                // the moved first vertex to the destination's last vertex. Rotating by that angle
                // about the cross product of the same two vectors, pivoting on the first vertex,
                // lines up the edge directions while that vertex stays put.
                var angleBetween = Vector3D.AngleBetween(sourceModelGeometry.Positions[number - 1].Transform(pTransform3D) - sourceModelGeometry.Positions[0].Transform(pTransform3D), compareToModelGeometry.Positions[number - 1] - sourceModelGeometry.Positions[0].Transform(pTransform3D));
                pTransform3D = Transform3DHelper.CombineTransform(pTransform3D, new RotateTransform3D(new AxisAngleRotation3D(Vector3D.CrossProduct(sourceModelGeometry.Positions[number - 1].Transform(pTransform3D) - sourceModelGeometry.Positions[0].Transform(pTransform3D), compareToModelGeometry.Positions[number - 1] - sourceModelGeometry.Positions[0].Transform(pTransform3D)), angleBetween), sourceModelGeometry.Positions[0].Transform(pTransform3D)));
                // The only freedom left is a spin about the aligned edge. The loop tries steps of
                // 0.1 degree from 0 to just under 360, about 3600 trials, and keeps the angle that
                // brings the middle vertex closest to its partner. The start value 10000 is an
                // upper bound; if no trial comes closer, the angle stays 0.
                double count = 10000;
                double lastAngle = 0;
                for (double i = 0; i < 360; i = i + 0.1)
                {
                    // Each trial adds a rotation about the line from the last vertex to the first,
                    // pivoting on the first vertex, so the first vertex and the edge direction
                    // stay where the previous step put them.
                    var pTransform3D2 = Transform3DHelper.CombineTransform(pTransform3D,
                        new RotateTransform3D(new AxisAngleRotation3D(
                           sourceModelGeometry.Positions[0].Transform(pTransform3D) - sourceModelGeometry.Positions[number - 1].Transform(pTransform3D), i),
                           sourceModelGeometry.Positions[0].Transform(pTransform3D)));

                    double hitDistance3 = Point3DExtensions.DistanceTo(sourceModelGeometry.Positions[number / 2 - 1].Transform(pTransform3D2), compareToModelGeometry.Positions[(number / 2) - 1]);

                    if (hitDistance3 < count)
                    {
                        count = hitDistance3;
                        lastAngle = i;
                    }
                }
                // Applies the best angle with the same axis and pivot used in the trials, so the
                // returned transform reproduces the winning trial.
                pTransform3D = Transform3DHelper.CombineTransform(pTransform3D,
                       new RotateTransform3D(new AxisAngleRotation3D(
                          sourceModelGeometry.Positions[0].Transform(pTransform3D) - sourceModelGeometry.Positions[number - 1].Transform(pTransform3D), lastAngle),
                          sourceModelGeometry.Positions[0].Transform(pTransform3D)));

                return pTransform3D;
            }
            else return null;
        }

        /// <summary>
        /// Runs the same three-step alignment as GetTransform3D, but toward given points.
        /// destination[0] receives the mesh's first vertex, destination[1] sets the direction of
        /// its last vertex, and destination[2] is matched by the vertex at index count/2 - 1. The
        /// visual must hold mesh content directly, and destination needs at least three points;
        /// this overload never returns null.
        /// </summary>
        public static Transform3D GetTransform3D3(this Visual3D source, List<Point3D> destination)
        {
            var sourceModelGeometry = source.GetGeometryModel3D().Geometry as MeshGeometry3D;

            var number = sourceModelGeometry.Positions.Count;

            Transform3D pTransform3D = new TranslateTransform3D(destination[0] - sourceModelGeometry.Positions[0]);
            var angleBetween = Vector3D.AngleBetween(sourceModelGeometry.Positions[number - 1].Transform(pTransform3D) - sourceModelGeometry.Positions[0].Transform(pTransform3D), destination[1] - sourceModelGeometry.Positions[0].Transform(pTransform3D));
            pTransform3D = Transform3DHelper.CombineTransform(pTransform3D, new RotateTransform3D(new AxisAngleRotation3D(Vector3D.CrossProduct(sourceModelGeometry.Positions[number - 1].Transform(pTransform3D) - sourceModelGeometry.Positions[0].Transform(pTransform3D), destination[1] - sourceModelGeometry.Positions[0].Transform(pTransform3D)), angleBetween), sourceModelGeometry.Positions[0].Transform(pTransform3D)));
            double count = 10000;
            double lastAngle = 0;
            for (double i = 0; i < 360; i = i + 0.1)
            {
                var pTransform3D2 = Transform3DHelper.CombineTransform(pTransform3D,
                    new RotateTransform3D(new AxisAngleRotation3D(
                       sourceModelGeometry.Positions[0].Transform(pTransform3D) - sourceModelGeometry.Positions[number - 1].Transform(pTransform3D), i),
                       sourceModelGeometry.Positions[0].Transform(pTransform3D)));

                double hitDistance3 = Point3DExtensions.DistanceTo(sourceModelGeometry.Positions[number / 2 - 1].Transform(pTransform3D2), destination[2]);

                if (hitDistance3 < count)
                {
                    count = hitDistance3;
                    lastAngle = i;
                }
            }
            pTransform3D = Transform3DHelper.CombineTransform(pTransform3D,
                   new RotateTransform3D(new AxisAngleRotation3D(
                      sourceModelGeometry.Positions[0].Transform(pTransform3D) - sourceModelGeometry.Positions[number - 1].Transform(pTransform3D), lastAngle),
                      sourceModelGeometry.Positions[0].Transform(pTransform3D)));

            return pTransform3D;
        }

        /// <summary>
        /// Aligns plain point lists. source[0] is moved onto destination[0], the direction from
        /// source[0] to source[1] is turned onto destination[1], and a spin about that line picks
        /// the angle that puts source[2] nearest destination[2]. Lengths are not scaled: for source
        /// (0,0,0),(1,0,0) and destination (5,0,0),(5,2,0), the translation is (5,0,0) and a 90
        /// degree turn about z, so source[1] lands on (5,1,0). Entries past index 2 are ignored.
        /// </summary>
        public static Transform3D GetTransform3D2(this List<Point3D> source, List<Point3D> destination)
        {
            Transform3D pTransform3D = new TranslateTransform3D(destination[0] - source[0]);
            var angleBetween = Vector3D.AngleBetween(source[1].Transform(pTransform3D) - source[0].Transform(pTransform3D), destination[1] - source[0].Transform(pTransform3D));
            pTransform3D = Transform3DHelper.CombineTransform(pTransform3D, new RotateTransform3D(new AxisAngleRotation3D(Vector3D.CrossProduct(source[1].Transform(pTransform3D) - source[0].Transform(pTransform3D), destination[1] - source[0].Transform(pTransform3D)), angleBetween), source[0].Transform(pTransform3D)));

            double minDistance = 10000;
            double lastAngle = 0;
            for (double i = 0; i < 360; i = i + 0.1)
            {
                var rotationTransform = Transform3DHelper.CombineTransform(pTransform3D,
                    new RotateTransform3D(new AxisAngleRotation3D(
                       source[0].Transform(pTransform3D) - source[1].Transform(pTransform3D), i),
                       source[0].Transform(pTransform3D)));

                double distance = Point3DExtensions.DistanceTo(source[2].Transform(rotationTransform), destination[2]);

                if (distance < minDistance)
                {
                    minDistance = distance;
                    lastAngle = i;
                }
            }
            pTransform3D = Transform3DHelper.CombineTransform(pTransform3D,
                   new RotateTransform3D(new AxisAngleRotation3D(
                      source[0].Transform(pTransform3D) - source[1].Transform(pTransform3D), lastAngle),
                      source[0].Transform(pTransform3D)));

            return pTransform3D;
        }

        /// <summary>
        /// Runs the same alignment as GetTransform3D2 on six single points and records every piece
        /// in the result: the translation, the first axis and angle, the second axis and angle, and
        /// the final combined transform. Unlike its neighbours, it is not an extension method.
        /// </summary>
        public static TriTransformation GetTransform3D4(Point3D p0, Point3D p1, Point3D p2, Point3D p01, Point3D p11, Point3D p21)
        {
            TriTransformation triTransformation = new TriTransformation();

            var sourceP0 = p0;
            var sourceP1 = p1;
            var sourceP2 = p2;
            var destinationP0 = p01;
            var destinationP1 = p11;
            var destinationP2 = p21;

            // INICIO TRASLADAR P0 DE ORIGEN A P0 DE DESTINO!
            triTransformation.Translation = destinationP0 - sourceP0;
            Transform3D pTransform3D = new TranslateTransform3D(triTransformation.Translation);
            // FIN TRASLADAR P0 DE ORIGEN A P0 DE DESTINO!

            // INICIO D ESPEJAR P0 Y P1 DE ORIGEN SOLO DE ROTACIÓN SOBRE EJE1 PARA LLEVAR P1 A LA MISMA DIRECCIÓN DE P1 DE DESTINO!
            triTransformation.AngleBetweenPoint1AndPoint2SourceDest = Vector3D.AngleBetween(sourceP1.Transform(pTransform3D) - sourceP0.Transform(pTransform3D), destinationP1 - sourceP0.Transform(pTransform3D));
            triTransformation.FirstRotationAxis = Vector3D.CrossProduct(sourceP1.Transform(pTransform3D) - sourceP0.Transform(pTransform3D), destinationP1 - sourceP0.Transform(pTransform3D));
            // The pivot is the source's first point after the translation, that is, the
            // destination's first point, so the rotation leaves that point in place.
            pTransform3D = Transform3DHelper.CombineTransform(pTransform3D, new RotateTransform3D(new AxisAngleRotation3D(triTransformation.FirstRotationAxis, triTransformation.AngleBetweenPoint1AndPoint2SourceDest), sourceP0.Transform(pTransform3D)));
            // FIN D ESPEJAR P0 Y P1 DE ORIGEN SOLO DE ROTACIÓN SOBRE EJE1 PARA LLEVAR P1 A LA MISMA DIRECCIÓN DE P1 DE DESTINO!

            // INICIO ANGULO DE ROTACIÓN PARA QUE P2 Y P2' SE PEGUEN!
            double minDistance = 10000;
            double lastAngle = 0;
            for (double i = 0; i < 360; i = i + 0.1)
            {
                Transform3D pTransform3D2 = Transform3DHelper.CombineTransform(pTransform3D,
                                   new RotateTransform3D(new AxisAngleRotation3D(
                                                                                 sourceP0.Transform(pTransform3D) - sourceP1.Transform(pTransform3D),
                                                                                 i),
                                   sourceP0.Transform(pTransform3D)));

                // Replaces the current transform with a MatrixTransform3D of the same Value. The
                // points it maps do not change, so every pass of the sweep sees the same starting
                // pose.
                pTransform3D = new MatrixTransform3D(pTransform3D.Value);

                var distance = Point3DExtensions.DistanceTo(sourceP2.Transform(pTransform3D2), destinationP2);

                if (distance < minDistance)
                {
                    minDistance = distance;
                    lastAngle = i;
                }
            }

            // Angles above 90 are restated as the equivalent negative turn: 300 becomes -60 and 95
            // becomes -265. The rotation is the same modulo 360; only the value stored in
            // SecondAngle changes.
            if (lastAngle > 90)
            {
                lastAngle = (360 - lastAngle) * -1;
            }
            // FIN ANGULO DE ROTACIÓN PARA QUE P2 Y P2' SE PEGUEN!

            // INICIO APLICAR ROTACIÓN ENCONTRADA SOBRE EL EJE P1 DE ORIGEN!
            triTransformation.SecondRotationAxis = sourceP0.Transform(pTransform3D) - sourceP1.Transform(pTransform3D);
            // The second axis and the pivot are taken from the same transform used during the
            // sweep, so the stored axis matches the axis of the trials.
            triTransformation.SecondAngle = lastAngle;
            pTransform3D = Transform3DHelper.CombineTransform(pTransform3D,
                   new RotateTransform3D(new AxisAngleRotation3D(
                        triTransformation.SecondRotationAxis,
                        triTransformation.SecondAngle),
                        sourceP0.Transform(pTransform3D)));
            // FIN APLICAR ROTACIÓN ENCONTRADA SOBRE EL EJE P1 DE ORIGEN!

            triTransformation.FinalTransformation = pTransform3D;

            return triTransformation;
        }

        /// <summary>
        /// Lets a point be passed through a transform in fluent style; the alignment methods use it
        /// throughout. A null transform throws.
        /// </summary>
        public static Point3D Transform(this Point3D point3D, Transform3D transform3D)
        {
            return transform3D.Transform(point3D);
        }

        /// <summary>
        /// GetCenterPoint3D and GetMidPoint3D give the same component-wise midpoint: (0,0,0) and
        /// (2,4,6) give (1,2,3).
        /// </summary>
        public static Point3D GetCenterPoint3D(this Point3D p1, Point3D p2)
        {
            return new Point3D((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2, (p1.Z + p2.Z) / 2);
        }

        public static Point3D GetMidPoint3D(this Point3D p1, Point3D p2)
        {
            return new Point3D((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2, (p1.Z + p2.Z) / 2);
        }

        /// <summary>
        /// Rect3D holds its minimum corner and its sizes, so adding half of each size to the corner
        /// gives the centre: X = 1 with SizeX = 4 gives a centre X of 3.
        /// </summary>
        public static Point3D GetCenter(this Rect3D bounds)
        {
            return new Point3D(
                bounds.X + bounds.SizeX / 2,
                bounds.Y + bounds.SizeY / 2,
                bounds.Z + bounds.SizeZ / 2);
        }
        #endregion

        /// <summary>
        /// These casts use 'as', so a visual or model of another type yields null instead of an
        /// exception.
        /// </summary>
        public static GalronexVisual3D ToToothVisual3D(this Visual3D visual)
        {
            return visual as GalronexVisual3D;
        }
        public static ModelVisual3D ToModelVisual3D(this Visual3D visual)
        {
            return visual as ModelVisual3D;
        }

        public static GeometryModel3D ToGeometryModel3D(this Model3D model)
        {
            return model as GeometryModel3D;
        }

        /// <summary>
        /// A visual that is not a ModelVisual3D casts to null, and reading Content then throws; the
        /// catch turns that into null. Content that is not a GeometryModel3D also yields null,
        /// through the as-cast.
        /// </summary>
        public static GeometryModel3D GetGeometryModel3D(this Visual3D visual)
        {
            try
            {
                return visual.ToModelVisual3D().Content.ToGeometryModel3D();
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Convierte un geometry a un meshGeomtry
        /// </summary>
        /// <param name="v"></param>
       /// <returns></returns>
        public static MeshGeometry3D ToMeshGeometry3D(this Visual3D v)
        {
            // Returns null both when there is no geometry model and, through the as-cast, when the
            // geometry is not a MeshGeometry3D. GetTransform3D relies on this null to bail out.
            if (v.GetGeometryModel3D() == null) return null;
            return v.GetGeometryModel3D().Geometry.ToMeshGeometry3D();
        }

        /// <summary>
        /// Convierte un geometry a un meshGeomtry
        /// </summary>
        /// <param name="g"></param>
        /// <returns></returns>
        public static MeshGeometry3D ToMeshGeometry3D(this Geometry3D g)
        {
            return g as MeshGeometry3D;
        }

        /// <summary>
        /// Wraps the mesh from a Helix MeshBuilder in a visual with a single model. ToMesh(false)
        /// leaves the mesh unfrozen, so its positions can still be changed after it is built.
        /// </summary>
        public static ModelVisual3D ToModelVisual3D(this MeshBuilder meshBuilder, Material material)
        {
            return new ModelVisual3D()
            {
                Content = new GeometryModel3D
                {
                    Geometry = meshBuilder.ToMesh(false),
                    Material = material,
                }
            };
        }

        public static ModelVisual3D ToModelVisual3D(this MeshBuilder meshBuilder, Material material, string name)
        {
            ModelVisual3D temp = new ModelVisual3D()
            {
                Content = new GeometryModel3D
                {
                    Geometry = meshBuilder.ToMesh(false),
                    Material = material,
                }

            };
            // Tags the visual with a name through Helix's attached property, so the name travels
            // with the visual itself.
            AttachedProperties.SetName(temp, name);
            return temp;
        }

        public static string GetModelName(this GalronexVisual3D visual)
        {
            try
            {
                // Joins the parent model's name and the visual's index with a hyphen: a parent
                // named "A" with index 3 gives "A-3". Any exception, such as a missing parent,
                // shows a message box and returns an empty string.
                return string.Format("{0}-{1}", visual.ParentTheModel.Name, visual.Index);
            }
            catch
            {
                  System.Windows.MessageBox.Show("Excepcion in file:Extension.cs, Method: GetModelNAme.\ncouldn't get object name");
                return string.Empty;
            }
        }

        /// <summary>
        /// The three vertex weights are barycentric coordinates within the hit triangle, so the
        /// point is their weighted sum. Weights 0.5, 0.25 and 0.25 on (0,0,0), (4,0,0) and (0,4,0)
        /// give (1,1,0). The result is in the mesh's own coordinates; no model transform is
        /// applied.
        /// </summary>
        public static Point3D GetPoint3D(this BracketHit rayHit, MeshGeometry3D mesh)
        {
            Point3D p0 = mesh.Positions[rayHit.VertexIndex1];
            Point3D p1 = mesh.Positions[rayHit.VertexIndex2];
            Point3D p2 = mesh.Positions[rayHit.VertexIndex3];
            double x = (p0.X * rayHit.VertexWeight1) + (p1.X * rayHit.VertexWeight2) + (p2.X * rayHit.VertexWeight3);
            double y = (p0.Y * rayHit.VertexWeight1) + (p1.Y * rayHit.VertexWeight2) + (p2.Y * rayHit.VertexWeight3);
            double z = (p0.Z * rayHit.VertexWeight1) + (p1.Z * rayHit.VertexWeight2) + (p2.Z * rayHit.VertexWeight3);

            return new Point3D(x, y, z);
        }

        /// <summary>
        /// Uses the same interpolation for a WPF hit result. Anything that is not a mesh hit yields
        /// the default point (0,0,0), which the caller cannot tell apart from a real hit at the
        /// origin.
        /// </summary>
        public static Point3D GetPoint3D(this HitTestResult hit)
        {
            var meshHit = hit as RayMeshGeometry3DHitTestResult;

            if (meshHit != null)
            {
                MeshGeometry3D mesh = meshHit.MeshHit;

                Point3D p0 = mesh.Positions[meshHit.VertexIndex1];
                Point3D p1 = mesh.Positions[meshHit.VertexIndex2];
                Point3D p2 = mesh.Positions[meshHit.VertexIndex3];
                double x = (p0.X * meshHit.VertexWeight1) + (p1.X * meshHit.VertexWeight2) + (p2.X * meshHit.VertexWeight3);
                double y = (p0.Y * meshHit.VertexWeight1) + (p1.Y * meshHit.VertexWeight2) + (p2.Y * meshHit.VertexWeight3);
                double z = (p0.Z * meshHit.VertexWeight1) + (p1.Z * meshHit.VertexWeight2) + (p2.Z * meshHit.VertexWeight3);

                return new Point3D(x, y, z);
            }

            return default(Point3D);
        }

        /// <summary>
        /// Picks the nearest hit by the Distance each hit carries. FirstOrDefault gives null when
        /// the ray misses hitVisual3D in both directions.
        /// </summary>
        public static Viewport3DHelper.HitResult GetNearestHitPoint(this Visual3D sceneVisual3D, Visual3D hitVisual3D, Point3D originPoint3D, Point3D vectorpoint1, Point3D vectorpoint2)
        {
            return GetHitPoints(sceneVisual3D, hitVisual3D, originPoint3D, vectorpoint1, vectorpoint2).OrderBy(p => p.Distance).FirstOrDefault();
        }

        /// <summary>
        /// Casts the line through the two vector points in both directions from the origin and
        /// keeps only hits on hitVisual3D. As an iterator it does nothing until enumerated; the
        /// transform swap and both ray casts run on the first MoveNext.
        /// </summary>
        public static IEnumerable<Viewport3DHelper.HitResult> GetHitPoints(Visual3D sceneVisual3D, Visual3D hitVisual3D, Point3D originPoint3D, Point3D vectorpoint1, Point3D vectorpoint2)
        {
            var temporalObject = sceneVisual3D.Transform;
            // The scene is hit-tested under the hit visual's transform, so the distances
            // FindRayHits computes use that transform. The original transform is restored before
            // any result is yielded.
            sceneVisual3D.Transform = hitVisual3D.Transform;

            IList<Viewport3DHelper.HitResult> test = sceneVisual3D.FindRayHits(originPoint3D, vectorpoint1 - vectorpoint2);
            IList<Viewport3DHelper.HitResult> test1 = sceneVisual3D.FindRayHits(originPoint3D, vectorpoint2 - vectorpoint1);

            foreach (var tests in test1)
            {
                // Hits from the reverse ray are flagged Inverse so callers can tell which side of
                // the origin they lie on.
                tests.Inverse = true;
            }

            // Transform Back Visual to its original form!
            sceneVisual3D.Transform = temporalObject;

            // Positions already yielded are remembered and exact repeats skipped, which drops a
            // point reported by both rays. Points that differ only by tiny floating-point amounts
            // are both returned. Forward-ray hits come first, then reverse-ray hits.
            List<Point3D> list = new List<Point3D>();
            foreach (var item in test.Concat(test1).Where(p => object.Equals(p.Visual, hitVisual3D)))
            {
                if (list.Contains(item.Position))
                    continue;

                yield return item;
                list.Add(item.Position);
            }
        }

        public static IList<Viewport3DHelper.HitResult> FindRayHits(this Visual3D model, Point3D originPoint3D, Vector3D vector3D)
        {
            List<Viewport3DHelper.HitResult> result = new List<Viewport3DHelper.HitResult>();
            // The callback returns Continue so WPF keeps walking past the first hit and every mesh
            // along the ray is collected.
            HitTestResultCallback resultCallback = delegate (HitTestResult hit)
            {

                RayMeshGeometry3DHitTestResult meshHit = hit as RayMeshGeometry3DHitTestResult;

                if (meshHit != null)
                {
                    if (meshHit.MeshHit != null)
                    {
                        // A mesh without normals gets the fixed normal (0,0,1).
                        Vector3D normalHit = GetNormalHit(meshHit) ?? new Vector3D(0, 0, 1);

                        result.Add(new Viewport3DHelper.HitResult()
                        {
                            Distance = Point3DExtensions.DistanceTo(model.Transform.Transform(meshHit.GetPoint3D()), originPoint3D),
                            RayHit = meshHit,
                            Normal = normalHit,
                            Position = meshHit.GetPoint3D()
                        });
                    }
                }
                return HitTestResultBehavior.Continue;
            };

            RayHitTestParameters parameters = new RayHitTestParameters(originPoint3D, vector3D);
            VisualTreeHelper.HitTest(model, null, resultCallback, parameters);

            return result.OrderBy(k => k.RayHit.DistanceToRayOrigin).ToList<Viewport3DHelper.HitResult>();

        }

        /// <summary>
        /// More efficient hit testing when only searching for hits on visuals of the given type
        /// </summary>
        /// <param name="model"></param>
        /// <param name="originPoint3D"></param>
        /// <param name="vector3D"></param>
        /// <param name="originVisual3D"></param>
        /// <returns></returns>
        public static IEnumerable<Viewport3DHelper.HitResult> FindRayHitsFast<HitObjectType>(this Visual3D model, Point3D originPoint3D, Vector3D vector3D, Visual3D originVisual3D)
        {
            // Filters inside the callback, skipping the origin visual and any visual that is not a
            // HitObjectType. Unlike FindRayHits, the list is returned unsorted, in the order WPF
            // reports hits, and carries no normals.
            List<Viewport3DHelper.HitResult> result = new List<Viewport3DHelper.HitResult>();
            HitTestResultCallback resultCallback = delegate (HitTestResult hit)
            {
                RayMeshGeometry3DHitTestResult meshHit = hit as RayMeshGeometry3DHitTestResult;

                if (meshHit != null)
                {
                    if (meshHit.MeshHit != null && !object.Equals(meshHit.VisualHit, originVisual3D) && meshHit.VisualHit is HitObjectType)
                    {
                        // Position here is the mesh point mapped by the hit visual's own
                        // Transform. Both it and the origin are rounded to 8 decimals before
                        // measuring, so differences below 1e-8 do not affect Distance.
                        Point3D pointHit = meshHit.VisualHit.Transform.Transform(meshHit.GetPoint3D());
                        Point3D castedOrigin = new Point3D(Math.Round(originPoint3D.X, 8), Math.Round(originPoint3D.Y, 8), Math.Round(originPoint3D.Z, 8));
                        Point3D castedPointHit = new Point3D(Math.Round(pointHit.X, 8), Math.Round(pointHit.Y, 8), Math.Round(pointHit.Z, 8));
                        result.Add(new Viewport3DHelper.HitResult()
                        {
                            Distance = Point3DExtensions.DistanceTo(castedOrigin, castedPointHit),
                            RayHit = meshHit,
                            Position = pointHit
                        });
                    }
                }

                return HitTestResultBehavior.Continue;
            };
            RayHitTestParameters parameters = new RayHitTestParameters(originPoint3D, vector3D);
            VisualTreeHelper.HitTest(model, null, resultCallback, parameters);

            return result;
        }

        /// <summary>
        /// Blends the vertex normals with the same barycentric weights GetPoint3D uses. The sum is
        /// not normalized, so its length can drop below 1 where neighbouring normals diverge.
        /// Returns null when the mesh has no normals, leaving the default to FindRayHits.
        /// </summary>
        private static Vector3D? GetNormalHit(RayMeshGeometry3DHitTestResult rayHit)
        {
            if (rayHit.MeshHit.Normals == null || rayHit.MeshHit.Normals.Count < 1)
                return null;

            return (rayHit.MeshHit.Normals[rayHit.VertexIndex1] * rayHit.VertexWeight1) +
                   (rayHit.MeshHit.Normals[rayHit.VertexIndex2] * rayHit.VertexWeight2) +
                   (rayHit.MeshHit.Normals[rayHit.VertexIndex3] * rayHit.VertexWeight3);
        }

        /// <summary>
        /// Gets the transform to will
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="visual"></param>
        /// <returns></returns>
        public static GeneralTransform3D GetTransform(this Viewport3D viewport, Visual3D visual)
        {
            // A null visual yields a null transform, not an exception.
            if (visual == null)
            {
                return null;
            }
            else
            {
                // Searches the viewport's top-level children for one that contains the visual. The
                // group first maps the visual into that child and then applies the child's own
                // Transform. If no child contains it, only the visual's own Transform is returned.
                foreach (Visual3D childVisual in viewport.Children)
                {
                    if (visual.IsDescendantOf(childVisual))
                    {
                        GeneralTransform3DGroup group = new GeneralTransform3DGroup();

                        var tempTransfrom = visual.TransformToAncestor(childVisual);
                        // TransformToAncestor can return null; the group then holds only the
                        // child's transform.
                        if (tempTransfrom != null)
                        {
                            group.Children.Add(tempTransfrom);
                        }

                        group.Children.Add(childVisual.Transform);

                        return group;
                    }
                }

                return visual.Transform;
            }
        }

        /// <summary>
        /// The wire point nearest to the given point, the point itself left out.
        /// </summary>
        public static ArchWirePointJson ClosestBy(this IEnumerable<ArchWirePointJson> points, Point3D point)
        {
            // Points exactly equal to the query are left out so the query point is not its own
            // nearest neighbour. FirstOrDefault returns the default when nothing else remains.
            // OrderBy is stable, so on a tie the earlier point wins.
            return points.Where(p => p.Point3D != point).OrderBy(p => p.Point3D.DistanceTo(point)).FirstOrDefault();
        }
    }
}
