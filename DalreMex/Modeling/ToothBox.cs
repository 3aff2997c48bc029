/*
 * Turns an axis-aligned box around a tooth into eight named corners and a set of small gold marker
 * spheres. UpdateBox computes the corners from the box's location and size, assigns them to
 * distal, mesial, occlusal, gingival and back positions according to the tooth's quadrant, and
 * rebuilds the marker container. The center properties are derived from those corners on each
 * read.
 */
using DalreMex.Extensions;
using HelixToolkit.Wpf;
using System.Windows;
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    public class ToothBox
    {
        public ToothGalronexVisual3D Tooth { get; set; }
        public Point3D DistalOcclussal { get; set; }
        public Point3D BackDistalOcclussal { get; set; }
        public Point3D BackDistalGingival { get; set; }
        public Point3D DistalGingival { get; set; }
        public Point3D MesialOcclussal { get; set; }
        public Point3D BackMesialOcclussal { get; set; }
        public Point3D BackMesialGingival { get; set; }
        public Point3D MesialGingival { get; set; }
        /// <summary>
        /// These midpoints are computed on every read, so they follow any later change to the
        /// corner properties.
        /// </summary>
        public Point3D CenterOcclussal => DistalOcclussal.GetMidPoint3D(MesialOcclussal);
        public Point3D BackCenterOcclussal => BackDistalOcclussal.GetMidPoint3D(BackMesialOcclussal);
        public Point3D CenterDistal => DistalOcclussal.GetMidPoint3D(DistalGingival);
        public Point3D CenterMesial => MesialOcclussal.GetMidPoint3D(MesialGingival);
        public System.Windows.Media.Media3D.Rect3D Rect { get; set; }

        public ModelVisual3D ModelVisual3Ds { get; set; }
        public void UpdateBox(ToothGalronexVisual3D tooth, Rect3D rect, Transform3D transform)
        {
            Rect = rect;
            // Each call replaces ModelVisual3Ds with a new container, so a visual still holding
            // the previous container keeps showing the old markers.
            ModelVisual3Ds = new ModelVisual3D();
            Tooth = tooth;
            // Corners are offsets of the box location: b adds SizeX, d adds SizeY, e adds SizeZ,
            // and c, f, g and h combine these; for location (0,0,0) and size (2,3,4), c is
            // (2,3,0), f is (2,0,4) and g is (2,3,4).
            var a = rect.Location;
            var b = rect.Location;
            b.X += rect.SizeX;
            var c = rect.Location;
            c.X += rect.SizeX;
            c.Y += rect.SizeY;
            var d = rect.Location;
            d.Y += rect.SizeY;
            var e = rect.Location;
            e.Z += rect.SizeZ;
            var f = rect.Location;
            f.Z += rect.SizeZ;
            f.X += rect.SizeX;
            var g = rect.Location;
            g.Z += rect.SizeZ;
            g.X += rect.SizeX;
            g.Y += rect.SizeY;
            var h = rect.Location;
            h.Z += rect.SizeZ;
            h.Y += rect.SizeY;
            // In the right quadrant the distal corners lie at the smaller Z and the mesial ones at
            // the larger Z, gingival lies at the larger Y and back at the larger X; the left
            // quadrant swaps the X side, so back lies at the smaller X. For any other quadrant the
            // eight properties keep their previous values.
            if (tooth.ToothQuadrant == Quadrant.Right)
            {
                DistalOcclussal = a;
                DistalGingival = d;
                MesialOcclussal = e;
                MesialGingival = h;
                BackMesialOcclussal = f;
                BackDistalOcclussal = b;
                BackDistalGingival = c;
                BackMesialGingival = g;
            }
            else if (tooth.ToothQuadrant == Quadrant.Left)
            {
                DistalOcclussal = b;
                DistalGingival = c;
                MesialOcclussal = f;
                MesialGingival = g;
                BackMesialOcclussal = e;
                BackDistalOcclussal = a;
                BackDistalGingival = d;
                BackMesialGingival = h;
            }
            // Markers are 0.1-radius spheres with 20 by 10 divisions. They are named A to D for
            // corners a to d and A1 to D1 for e to h in every quadrant, so the names follow the
            // raw corners and not the anatomic properties.
            MeshBuilder builder = new MeshBuilder();
            builder.AddEllipsoid(a, .1, .1, .1, 20, 10);
            var aa = builder.ToModelVisual3D(Materials.Gold);
            AttachedProperties.SetName(aa, "A");
            ModelVisual3Ds.Children.Add(aa);
            builder = new MeshBuilder();
            builder.AddEllipsoid(b, .1, .1, .1, 20, 10);
            var bb = builder.ToModelVisual3D(Materials.Gold);
            AttachedProperties.SetName(bb, "B");
            ModelVisual3Ds.Children.Add(bb);
            builder = new MeshBuilder();
            builder.AddEllipsoid(c, .1, .1, .1, 20, 10);
            var cc = builder.ToModelVisual3D(Materials.Gold);
            AttachedProperties.SetName(cc, "C");
            ModelVisual3Ds.Children.Add(cc);
            builder = new MeshBuilder();
            builder.AddEllipsoid(d, .1, .1, .1, 20, 10);
            var dd = builder.ToModelVisual3D(Materials.Gold);
            AttachedProperties.SetName(dd, "D");
            ModelVisual3Ds.Children.Add(dd);

            builder = new MeshBuilder();
            builder.AddEllipsoid(e, .1, .1, .1, 20, 10);
            var aa1 = builder.ToModelVisual3D(Materials.Gold);
            AttachedProperties.SetName(aa1, "A1");
            ModelVisual3Ds.Children.Add(aa1);
            builder = new MeshBuilder();
            builder.AddEllipsoid(f, .1, .1, .1, 20, 10);
            var bb1 = builder.ToModelVisual3D(Materials.Gold);
            AttachedProperties.SetName(bb1, "B1");
            ModelVisual3Ds.Children.Add(bb1);
            builder = new MeshBuilder();
            builder.AddEllipsoid(g, .1, .1, .1, 20, 10);
            var cc1 = builder.ToModelVisual3D(Materials.Gold);
            AttachedProperties.SetName(cc1, "C1");
            ModelVisual3Ds.Children.Add(cc1);
            builder = new MeshBuilder();
            builder.AddEllipsoid(h, .1, .1, .1, 20, 10);
            var dd1 = builder.ToModelVisual3D(Materials.Gold);
            AttachedProperties.SetName(dd1, "D1");
            ModelVisual3Ds.Children.Add(dd1);
        }
    }
}
