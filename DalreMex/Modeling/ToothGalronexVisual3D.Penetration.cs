/*
 * Measures how far this tooth's mesial or distal side meets its neighbour in a given section, and
 * caches the result on both teeth. A stored entry matches when the side flag agrees and both
 * pre-treatment matrices are within 0.01 of its own. On a background task, the geometry and axis
 * matrix are read through the Dispatcher and the vertices are moved into axis space. The vertices
 * near the extreme Z on the chosen side are then cast as rays into the neighbour's visual. The
 * longest hit distance is written back on the UI thread, and the penetration indicator is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Aligners;
using DalreMex.Extensions;
using System.Net.Http;
using Newtonsoft.Json;
using HelixToolkit.Wpf;
using System.Windows.Controls.Primitives;
using DalreMex.Modeling;
using Microsoft.WindowsAzure.Storage;
using System.Diagnostics.Contracts;
using Winforms = System.Windows.Forms;
using Microsoft.Win32;

namespace DalreMex.Modeling
{
    public partial class ToothGalronexVisual3D : GalronexVisual3D, IWireScrollable, ISuperImposable, ICloudSaveable
    {
        #region Generics

        async Task CalculateMesialDistalOcclusion(int section, bool mesial)
        {
            ToothGalronexVisual3D mesialDistalTooth = mesial ? GetMesialTooth() : GetDistalTooth();

            // Nothing is computed when there is no neighbour on that side or no axis visual.
            if (mesialDistalTooth == null) return;
            if (AxisToothVisual == null) return;

            // These two matrices are the cache key, checked here and checked again on the UI
            // thread before storing.
            Matrix3D transform = SimulatedPreTreatmenTransform3D(section).Clone().Value;
            Matrix3D mesialDistalToothFinalTransform = mesialDistalTooth.SimulatedPreTreatmenTransform3D(section).Clone().Value;

            if (PenetrationData == null)
                PenetrationData = new List<ToothPenetrationData>();

            ToothPenetrationData existing = PenetrationData
                .FirstOrDefault(p => p.Mesial == mesial && p.Transformation.MatrixEquals(transform, 0.01) && p.SideTransformation.MatrixEquals(mesialDistalToothFinalTransform, 0.01));

            if (existing != null) return; // Already calculated

            await TaskEx.Run(() =>
            {
                // Geometry and the axis transform are WPF objects tied to the UI thread, so they
                // are read through Dispatcher.Invoke from inside the task.
                List<Point3D> prepositions = (List<Point3D>)Dispatcher.Invoke(new Func<List<Point3D>>(() =>
                {
                    return Geometry.Positions.ToList();
                }));

                if (prepositions == null || prepositions.Count == 0) return;

                var axisMatrix = (Matrix3D)Dispatcher.Invoke(new Func<Matrix3D>(() =>
                {
                    return GetAxisTransform3D(section).Value;
                }));

                var axisMatrixTransform = new MatrixTransform3D(axisMatrix);

                // Mapping the vertices by the inverse axis matrix makes Z run along the axis:
                // mesial takes the largest Z and distal the smallest.
                var tooth = Visual3DHelper.TransformGeometry(prepositions, (Transform3D)axisMatrixTransform.Inverse);

                Point3DCollection positions = tooth.Geometry.ToMeshGeometry3D().Positions;

                Point3D point = positions.OrderBy(p => p.Z).First();

                if (mesial)
                    point = positions.OrderByDescending(p => p.Z).First();

                Matrix3D matrix = axisMatrixTransform.Value;
                // The rays point along axis +Z for the distal side and -Z for the mesial side,
                // which is opposite to the side being measured.
                var v3d = axisMatrixTransform.Transform(new Vector3D(0, 0, 1));

                if (mesial)
                {
                    v3d = axisMatrixTransform.Transform(new Vector3D(0, 0, -1));
                }

                List<HelixToolkit.Wpf.Viewport3DHelper.HitResult> hits = new System.Collections.Generic.List<HelixToolkit.Wpf.Viewport3DHelper.HitResult>();

                // The band is 0.5 deep. A mesial maximum Z of 7.2 keeps vertices with Z >= 6.7,
                // and a distal minimum of -3.0 keeps Z <= -2.5.
                var points = mesial ? positions.Distinct().Where(p => p.Z >= point.Z - .5).ToList() : positions.Distinct().Where(p => p.Z <= point.Z + .5).ToList();

                var visualHelper = new ModelVisual3D();

                var meshingVisual = this.MainViewModel.GetVisualIntoThread(mesialDistalTooth, section);

                visualHelper.Children.Add(meshingVisual);

                foreach (var p in points)
                {
                    // Each ray starts at the vertex mapped back by the axis matrix and then by
                    // this tooth's pre-treatment matrix.
                    var startRayPoint = transform.Transform(matrix.Transform(p));

                    // Only the first hit of each ray is kept and rays that miss are skipped.
                    // InitialPoint keeps the ray start so the midpoint can be computed later.
                    var hit = visualHelper.FindRayHitsFast<ModelVisual3D>(startRayPoint, v3d, this).FirstOrDefault();
                    if (hit != null)
                    {
                        hit.InitialPoint = startRayPoint;
                        hits.Add(hit);
                    }
                }

                // The penetration stays 0 when no ray hits the neighbour, and MiddlePoint is then
                // null.
                double penetration = 0.0f;

                var longest = hits.OrderByDescending(p => p.Distance).FirstOrDefault();

                if (longest != null)
                {
                    penetration = longest.Distance;
                }

                Dispatcher.Invoke(new Action(() =>
                {
                    // The lookup is repeated because another run may have added a matching entry
                    // meanwhile. A new entry is marked SelfCalculated, and an existing one is
                    // raised only when the new value is larger.
                    ToothPenetrationData current = PenetrationData.FirstOrDefault(p => p.Mesial == mesial && p.Transformation.MatrixEquals(transform, 0.01) && p.SideTransformation.MatrixEquals(mesialDistalToothFinalTransform, 0.01));

                    if (current == null)
                    {
                        PenetrationData.Add(new ToothPenetrationData { Mesial = mesial, Transformation = transform, SideTransformation = mesialDistalToothFinalTransform, Penetration = penetration, SelfCalculated = true, MiddlePoint = longest == null ? null : new Point3D?(DalreMex.Extensions.Extensions.GetCenterPoint3D(longest.Position, longest.InitialPoint)) });
                    }
                    else
                    {
                        if (current.Penetration < penetration)
                        {
                            current.SelfCalculated = true;
                            current.Penetration = penetration;
                        }
                    }

                    // The neighbour gets a mirrored entry with the opposite side flag and the two
                    // matrices swapped. That entry is not marked SelfCalculated.
                    ToothPenetrationData currentMesialDistal = mesialDistalTooth.PenetrationData
                        .FirstOrDefault(p => p.Mesial != mesial && p.Transformation.MatrixEquals(mesialDistalToothFinalTransform, 0.01) && p.SideTransformation.MatrixEquals(transform, 0.01));

                    if (currentMesialDistal == null)
                    {
                        mesialDistalTooth.PenetrationData.Add(new ToothPenetrationData { Mesial = !mesial, Transformation = mesialDistalToothFinalTransform, SideTransformation = transform, Penetration = penetration, MiddlePoint = longest == null ? null : new Point3D?(DalreMex.Extensions.Extensions.GetCenterPoint3D(longest.Position, longest.InitialPoint)) });
                    }
                    else
                    {
                        if (currentMesialDistal.Penetration < penetration)
                        {
                            currentMesialDistal.Penetration = penetration;
                        }
                    }

                    // The indicator is created once and shown after every completed calculation.
                    if (this.MesialPenetrationIndicator == null)
                    {
                        this.MesialPenetrationIndicator = new DalreMex.Aligners.PenetrationIndicatorVsiVisual(this, this.GalronexViewPort, this.MainWindow.ViewPort1.CuttingPlaneGroup, null);
                    }

                    this.MesialPenetrationIndicator.Show();
                }));
            });
        }

        #endregion
    }
}
