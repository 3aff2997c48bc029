/*
 * Draws bracket-position measurements into the tooth's axis box, computes where the bracket sits
 * in that box, and turns the bracket to line up with the tooth's axes. The two Get methods map the
 * bracket's base center into the axis-box frame, and their results drive the marker slab, the
 * labels, the measurement arrows and the gold wireframe. The rotation methods all follow one
 * pattern: apply a trial rotation, read the resulting angle, undo it by removing the last list
 * entry, then keep whichever direction leaves the smaller angle. They share the bracket's
 * Transform and RevisedTransformationList, so each trial is undone before the next begins.
 */
using HelixToolkit.Wpf;
using DalreMex.Extensions;
using DalreMex.Helpers;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Windows;
using DigitalRune.Geometry.Shapes;
using DigitalRune.Mathematics.Algebra;
using TorviLio;
using DigitalRune.Geometry;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace DalreMex.Modeling
{
    public partial class ToothGalronexVisual3D : GalronexVisual3D, IWireScrollable, ISuperImposable, ICloudSaveable
    {
        /// <summary>
        /// Backing field for AxisVisualBox. When it is null, both draw methods do nothing and both
        /// Get methods return null.
        /// </summary>
        private ToothBoxGalronexVisual _AxisVisualBox;
        public ToothBoxGalronexVisual AxisVisualBox
        {
            get { return _AxisVisualBox; }
            set { _AxisVisualBox = value; }
        }

        /// <summary>
        /// Adds a thin translucent black slab across the axis box at the bracket's mesial-distal
        /// offset, plus two labels. The first label shows the offset and the second shows the
        /// remaining span to the mesial corner. Both labels get the same background, chosen by
        /// whether the two values are within 0.1 of each other. Example: span 8.0, offset 4.0 gives
        /// 4.0 and 4.0, which differ by 0 and get the first color; offset 3.0 gives 3.0 and 5.0 and
        /// gets the second.
        /// </summary>
        public void DrawBracketMesialDistalBox()
        {
            if (AxisVisualBox != null)
            {
                double? bracketMesialDistal = GetBracketMesialDistal();

                // Null means there is no bracket, no bracket point rig or no axis box, so nothing
                // is drawn.
                if (bracketMesialDistal == null)
                    return;

                MeshBuilder boxBuilder = new MeshBuilder();
                // Rect3D takes an origin and then sizes in X, Y and Z. The origin is pushed along
                // Z by the offset, the X and Y sizes come from the box's occlusal depth and
                // height, and Z gets a 0.05 thickness, so the result is a thin slab.
                Rect3D box = new Rect3D(AxisVisualBox.ToothBox.CenterOcclussal.X, AxisVisualBox.ToothBox.DistalOcclussal.Y, AxisVisualBox.ToothBox.DistalOcclussal.Z + bracketMesialDistal.Value, AxisVisualBox.ToothBox.DistalOcclussal.DistanceTo(AxisVisualBox.ToothBox.BackDistalOcclussal), AxisVisualBox.ToothBox.DistalOcclussal.DistanceTo(AxisVisualBox.ToothBox.DistalGingival), .05);

                // For a left-quadrant tooth the slab is anchored on the back face corners instead
                // of the front distal ones.
                if (ToothQuadrant == Quadrant.Left)
                {
                    box = new Rect3D(AxisVisualBox.ToothBox.BackCenterOcclussal.X, AxisVisualBox.ToothBox.BackDistalOcclussal.Y, AxisVisualBox.ToothBox.BackDistalOcclussal.Z + bracketMesialDistal.Value, AxisVisualBox.ToothBox.BackDistalOcclussal.DistanceTo(AxisVisualBox.ToothBox.DistalOcclussal), AxisVisualBox.ToothBox.BackDistalOcclussal.DistanceTo(AxisVisualBox.ToothBox.BackDistalGingival), .05);
                }

                boxBuilder.AddBox(box);

                MaterialGroup boxColor = new MaterialGroup();
                boxColor.Children.Add(new DiffuseMaterial(new SolidColorBrush(Colors.Black)));
                // Makes the black material partly transparent at 0.6 opacity.
                MaterialHelper.ChangeOpacity(boxColor, 0.6);

                AxisVisualBox.Children.Add(boxBuilder.ToModelVisual3D(boxColor));

                // Remaining distal-to-mesial span after the bracket offset. Both labels compare
                // this value with the offset.
                double delta = AxisVisualBox.ToothBox.DistalOcclussal.DistanceTo(AxisVisualBox.ToothBox.MesialOcclussal) - bracketMesialDistal.Value;

                // Placed 1 unit toward negative X from the distal occlusal corner, halfway along
                // the offset in Z, so it sits beside the first segment.
                BillboardTextVisual3D dim1Label = new BillboardTextVisual3D()
                {
                    Material = Materials.White,
                    FontFamily = new FontFamily("Comic Sans MS"),
                    Text = bracketMesialDistal.Value.ToString("F1") + " mm",
                    Foreground = new SolidColorBrush(Colors.Black),
                    Background = new SolidColorBrush(Math.Abs(bracketMesialDistal.Value - delta) <= 0.1 ? Color.FromArgb(180, 239, 228, 176) : Color.FromArgb(180, 179, 249, 166)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(255, 49, 54, 46)),
                    DepthOffset = 0.001,
                    Position = new System.Windows.Media.Media3D.Point3D(AxisVisualBox.ToothBox.DistalOcclussal.X - 1.0, AxisVisualBox.ToothBox.DistalOcclussal.Y, AxisVisualBox.ToothBox.DistalOcclussal.Z + bracketMesialDistal.Value / 2.0)
                };

                // Tags the label with a name so it can be found among the box's children.
                AttachedProperties.SetName(dim1Label, "bracketMesialDistalText");
                AxisVisualBox.Children.Add(dim1Label);


                // Centered on the second segment at Z + offset + delta/2. Example: offset 3.0 and
                // delta 5.0 put it at Z + 5.5.
                BillboardTextVisual3D dim2Label = new BillboardTextVisual3D()
                {
                    Material = Materials.White,
                    FontFamily = new FontFamily("Comic Sans MS"),
                    Text = delta.ToString("F1") + " mm",
                    Foreground = new SolidColorBrush(Colors.Black),
                    Background = new SolidColorBrush(Math.Abs(bracketMesialDistal.Value - delta) <= 0.1 ? Color.FromArgb(180, 239, 228, 176) : Color.FromArgb(180, 179, 249, 166)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(255, 49, 54, 46)),
                    DepthOffset = 0.001,
                    Position = new System.Windows.Media.Media3D.Point3D(AxisVisualBox.ToothBox.DistalOcclussal.X - 1.0, AxisVisualBox.ToothBox.DistalOcclussal.Y, AxisVisualBox.ToothBox.DistalOcclussal.Z + (bracketMesialDistal.Value + delta / 2.0))
                };

                AttachedProperties.SetName(dim2Label, "bracketMesialDistalText2");
                AxisVisualBox.Children.Add(dim2Label);
            }
        }

        /// <summary>
        /// Needs both the height and the mesial-distal measurement, and draws nothing if either is
        /// null. It adds four measurement arrows and a gold mesh of arrows and edge tubes as
        /// children of the axis box, then repaints the box.
        /// </summary>
        public void DrawAxisBoxArrows()
        {
            if (AxisVisualBox != null)
            {
                MeshBuilder boxBuilder = new MeshBuilder();

                double? BracketHeight = GetBracketHeight();
                double? BracketMesialDistal = GetBracketMesialDistal();

                if (BracketHeight == null || BracketMesialDistal == null)
                    return;

                // Each side gets two arrows that meet at a split point: occlusal corner Y + height
                // + 0.025. One arrow runs from the occlusal corner to the split point, and the
                // other from the split point to the gingival corner. The distal and mesial pairs
                // differ only in their corners and in the last constructor flag.
                BracketMeasurementArrow distalBracketHeightArrow1 = new BracketMeasurementArrow(GalronexViewPort, AxisVisualBox.ToothBox.DistalOcclussal, new System.Windows.Media.Media3D.Point3D(AxisVisualBox.ToothBox.DistalOcclussal.X, AxisVisualBox.ToothBox.DistalOcclussal.Y + (double)BracketHeight + .025, AxisVisualBox.ToothBox.DistalOcclussal.Z), Direction.Up, BracketMesialDistal.Value, true, false);
                BracketMeasurementArrow distalBracketHeightArrow2 = new BracketMeasurementArrow(GalronexViewPort, new System.Windows.Media.Media3D.Point3D(AxisVisualBox.ToothBox.DistalOcclussal.X, AxisVisualBox.ToothBox.DistalOcclussal.Y + (double)BracketHeight + .025, AxisVisualBox.ToothBox.DistalOcclussal.Z), AxisVisualBox.ToothBox.DistalGingival, Direction.Up, BracketMesialDistal.Value, true, false);
                BracketMeasurementArrow mesialBracketHeightArrow1 = new BracketMeasurementArrow(GalronexViewPort, AxisVisualBox.ToothBox.MesialOcclussal, new System.Windows.Media.Media3D.Point3D(AxisVisualBox.ToothBox.MesialOcclussal.X, AxisVisualBox.ToothBox.MesialOcclussal.Y + (double)BracketHeight + .025, AxisVisualBox.ToothBox.MesialOcclussal.Z), Direction.Up, BracketMesialDistal.Value, true, true);
                BracketMeasurementArrow mesialBracketHeightArrow2 = new BracketMeasurementArrow(GalronexViewPort, new System.Windows.Media.Media3D.Point3D(AxisVisualBox.ToothBox.MesialOcclussal.X, AxisVisualBox.ToothBox.MesialOcclussal.Y + (double)BracketHeight + .025, AxisVisualBox.ToothBox.MesialOcclussal.Z), AxisVisualBox.ToothBox.MesialGingival, Direction.Up, BracketMesialDistal.Value, true, true);

                // Cross-wires each pair: each arrow's BarUpdated goes to its partner's handler, so
                // an update on one half reaches the other. The mesial pair uses the same handler
                // name as the distal pair.
                distalBracketHeightArrow2.BarUpdated += new EventHandler<BoxBarUpdatedEventArgs>(distalBracketHeightArrow1.distalBracketHeightArrow_BarUpdated);
                distalBracketHeightArrow1.BarUpdated += new EventHandler<BoxBarUpdatedEventArgs>(distalBracketHeightArrow2.distalBracketHeightArrow_BarUpdated);
                mesialBracketHeightArrow2.BarUpdated += new EventHandler<BoxBarUpdatedEventArgs>(mesialBracketHeightArrow1.distalBracketHeightArrow_BarUpdated);
                mesialBracketHeightArrow1.BarUpdated += new EventHandler<BoxBarUpdatedEventArgs>(mesialBracketHeightArrow2.distalBracketHeightArrow_BarUpdated);

                AxisVisualBox.Children.Add(distalBracketHeightArrow1);
                AxisVisualBox.Children.Add(distalBracketHeightArrow2);
                AxisVisualBox.Children.Add(mesialBracketHeightArrow1);
                AxisVisualBox.Children.Add(mesialBracketHeightArrow2);

                List<System.Windows.Media.Media3D.Point3D> pts = null;
                
                // Two gold arrows, 0.2 in diameter with 18 divisions, run from the distal and
                // mesial occlusal corners to a common tip at the mesial X and the distal Y. The
                // tip's Z is the distal Z + offset + 0.025.
                boxBuilder.AddArrow(AxisVisualBox.ToothBox.DistalOcclussal, new System.Windows.Media.Media3D.Point3D(AxisVisualBox.ToothBox.MesialOcclussal.X, AxisVisualBox.ToothBox.DistalOcclussal.Y, AxisVisualBox.ToothBox.DistalOcclussal.Z + (double)BracketMesialDistal + .025), .2, 3, 18);
                boxBuilder.AddArrow(AxisVisualBox.ToothBox.MesialOcclussal, new System.Windows.Media.Media3D.Point3D(AxisVisualBox.ToothBox.MesialOcclussal.X, AxisVisualBox.ToothBox.DistalOcclussal.Y, AxisVisualBox.ToothBox.DistalOcclussal.Z + (double)BracketMesialDistal + .025), .2, 3, 18);
                
                // Nine edges are drawn as tubes: the four gingival edges, three occlusal edges and
                // the two back verticals. The front occlusal edge and the front verticals are left
                // out, and the arrows above stand in those positions.
                boxBuilder.AddTube(pts = new List<System.Windows.Media.Media3D.Point3D>() { AxisVisualBox.ToothBox.DistalGingival, AxisVisualBox.ToothBox.MesialGingival }, .2, 18, false);
                boxBuilder.AddTube(pts = new List<System.Windows.Media.Media3D.Point3D>() { AxisVisualBox.ToothBox.BackMesialGingival, AxisVisualBox.ToothBox.BackDistalGingival }, .2, 18, false);
                boxBuilder.AddTube(pts = new List<System.Windows.Media.Media3D.Point3D>() { AxisVisualBox.ToothBox.MesialGingival, AxisVisualBox.ToothBox.BackMesialGingival }, .2, 18, false);
                boxBuilder.AddTube(pts = new List<System.Windows.Media.Media3D.Point3D>() { AxisVisualBox.ToothBox.DistalGingival, AxisVisualBox.ToothBox.BackDistalGingival }, .2, 18, false);

                boxBuilder.AddTube(pts = new List<System.Windows.Media.Media3D.Point3D>() { AxisVisualBox.ToothBox.MesialOcclussal, AxisVisualBox.ToothBox.BackMesialOcclussal }, .2, 18, false);
                boxBuilder.AddTube(pts = new List<System.Windows.Media.Media3D.Point3D>() { AxisVisualBox.ToothBox.BackDistalOcclussal, AxisVisualBox.ToothBox.BackMesialOcclussal }, .2, 18, false);
                boxBuilder.AddTube(pts = new List<System.Windows.Media.Media3D.Point3D>() { AxisVisualBox.ToothBox.DistalOcclussal, AxisVisualBox.ToothBox.BackDistalOcclussal }, .2, 18, false);
                boxBuilder.AddTube(pts = new List<System.Windows.Media.Media3D.Point3D>() { AxisVisualBox.ToothBox.BackDistalOcclussal, AxisVisualBox.ToothBox.BackDistalGingival }, .2, 18, false);

                boxBuilder.AddTube(pts = new List<System.Windows.Media.Media3D.Point3D>() { AxisVisualBox.ToothBox.BackMesialOcclussal, AxisVisualBox.ToothBox.BackMesialGingival }, .2, 18, false);
                
                // Clears the box's own content, so the gold mesh is shown only as a child visual.
                AxisVisualBox.Content = null;

                AxisVisualBox.Children.Add(boxBuilder.ToModelVisual3D(Materials.Gold));

                AxisVisualBox.Paint();
            }
        }
        
        public double? SpecifiedBracketHeight { get; set; }
        public double? SpecifiedBracketMesialDistal { get; set; }

        /// <summary>
        /// Returns the bracket's height above the midpoint of the distal and mesial occlusal
        /// corners, measured along Y of the axis box and rounded to 0.1. Example: a center Y of
        /// 5.27 and a midpoint Y of 1.0 give 4.3. Returns null when there is no bracket, no point
        /// rig or no axis box.
        /// </summary>
        public double? GetBracketHeight()
        {
            if (MyBracket == null || AxisVisualBox == null || MyBracket.BracketPoints == null)
            {
                return null;
            }

            // SimulatedPreTreatmenTransform3D(0) places the base center in world space, and the
            // inverse axis transform brings it into the axis box's frame, where the ToothBox
            // corners are expressed.
            Point3D bracketCenter = GetAxisTransform3D().Inverse.Transform(MyBracket.SimulatedPreTreatmenTransform3D(0).Transform(MyBracket.BracketPoints.BasePointCenter));
            Point3D midpoint = AxisVisualBox.ToothBox.DistalOcclussal.GetMidPoint3D(AxisVisualBox.ToothBox.MesialOcclussal);

            // Math.Round's default rounding sends exact midpoints to the even digit.
            return Math.Round(bracketCenter.Y - midpoint.Y, 1);
        }

        /// <summary>
        /// Same mapping as GetBracketHeight, but it measures the Z distance from the distal
        /// occlusal corner. Both draw methods use this value as the bracket's offset along the box.
        /// </summary>
        public double? GetBracketMesialDistal()
        {
            if (MyBracket == null || AxisVisualBox == null || MyBracket.BracketPoints == null)
            {
                return null;
            }

            Point3D bracketCenter = GetAxisTransform3D().Inverse.Transform(MyBracket.SimulatedPreTreatmenTransform3D(0).Transform(MyBracket.BracketPoints.BasePointCenter));
            Point3D distalPos = AxisVisualBox.ToothBox.DistalOcclussal;
            
            return Math.Round(bracketCenter.Z - distalPos.Z, 1);
        }

        /// <summary>
        /// Moves the bracket so its base center, under FinalTransform3D, lands on centerPoint. It
        /// records the same move as a bracket revision and as an inverted revision on the tooth.
        /// </summary>
        private void CenterBracket(Point3D centerPoint)
        {
            //Add my revision
            Transform3D newTransform = new TranslateTransform3D(centerPoint - MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePointCenter));
            // The tooth revision is the same move measured after both points pass through the
            // tooth's SimulatedPreTreatmenTransform3D(100). If that transform rotates, this
            // translation differs from newTransform.
            Transform3D revision = new TranslateTransform3D(MyBracket.MyTooth.SimulatedPreTreatmenTransform3D(100).Transform(centerPoint) - MyBracket.MyTooth.SimulatedPreTreatmenTransform3D(100).Transform(MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePointCenter)));

            // Transform is set to the combined move before AddBracketRevision runs, then reset to
            // FinalTransform3D once the revision is recorded.
            MyBracket.Transform = HelixToolkit.Wpf.Transform3DHelper.CombineTransform(MyBracket.FinalTransform3D, newTransform);

            MyBracket.MyTooth.AddRevision((Transform3D)revision.Inverse);
            MyBracket.AddBracketRevision();

            MyBracket.Transform = MyBracket.FinalTransform3D;

            // Called after the tooth revision is added, followed by ReNew on both LastRevision
            // values.
            MyBracket.MyTooth.ReapplyTooth();

            MyBracket.LastRevision = GalronexHelpers.ReNew(MyBracket.LastRevision);

            MyBracket.MyTooth.LastRevision = GalronexHelpers.ReNew(MyBracket.MyTooth.LastRevision);
        }

        /// <summary>
        /// AngleBetween returns an unsigned angle, so the direction is unknown. The method
        /// therefore tries rotating by +angle and by −angle about Intrude, with ExtraAngulation
        /// added to each. It commits whichever leaves the AxisPoint→BasePoint1 line closer to the
        /// in direction, plus a matching inverse rotation on the tooth.
        /// </summary>
        public void RotateBracketAngulation()
        {
            //Don't rotate anything if we don't have a bracket point rig
            if (MyBracket.BracketPoints == null || AxisToothVisual == null)
                return;

            Vector3D InDirection = AxisToothVisual.In;
            // Left-quadrant teeth measure against Out instead of In.
            if(ToothQuadrant == Quadrant.Left)
            {
                InDirection = AxisToothVisual.Out;
            }
            double firstAngle = Vector3D.AngleBetween(InDirection, MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint1) - MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.AxisPoint));

            // The pivot is the base center under the current Transform.
            RotateTransform3D rotXform = new RotateTransform3D(new AxisAngleRotation3D(AxisToothVisual.Intrude, firstAngle + MyBracket.ExtraAngulation), MyBracket.Transform.Transform(MyBracket.BracketPoints.BasePointCenter));
    
            //Get the tooth transform
            Transform3D toothTransform = Transform3DHelper.CombineTransform(SimulatedPreTreatmenTransform3D(100), AxisToothVisual.OriginalTransform3D);

            // The tooth-side rotation axis is Y, flipped for the lower arch, mapped through the
            // tooth's SimulatedPreTreatmenTransform3D(100) and normalized.
            Vector3D lowerInvert = new Vector3D(0, 1, 0);
            if (ParentTheModel.Arch == TheModel.Arches.Lower)
                lowerInvert = new Vector3D (0, -1, 0);
            Vector3D toothIn = AxisToothVisual.SimulatedPreTreatmenTransform3D(100).Transform(lowerInvert);
            toothIn.Normalize();
            RotateTransform3D toothRotXform = new RotateTransform3D(new AxisAngleRotation3D(toothIn, firstAngle + MyBracket.ExtraAngulation), MyBracket.SimulatedPreTreatmenTransform3D(100).Transform(MyBracket.BracketPoints.BasePointCenter));
            // Trial rotation: adding the revision and re-reading FinalTransform3D shows where the
            // bracket would end up.
            MyBracket.AddRevision(rotXform);
            MyBracket.Transform = MyBracket.FinalTransform3D;

            double firstPositiveAngle = Vector3D.AngleBetween(InDirection, MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint1) - MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.AxisPoint));
         
            // Undoes the trial. This relies on AddRevision having appended the last entry of
            // RevisedTransformationList.
            MyBracket.RevisedTransformationList.RemoveAt(MyBracket.RevisedTransformationList.Count - 1);
            MyBracket.Transform = MyBracket.FinalTransform3D;

            // The opposite trial uses −firstAngle + ExtraAngulation. Example: firstAngle 12 and
            // ExtraAngulation 2 give +14 for the first trial and −10 for this one.
            RotateTransform3D negativeRotXform = new RotateTransform3D(new AxisAngleRotation3D(AxisToothVisual.Intrude,
                (firstAngle * -1) + MyBracket.ExtraAngulation), MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePointCenter));


            RotateTransform3D negativeToothRotXform = new RotateTransform3D(new AxisAngleRotation3D(toothIn, (firstAngle * -1) + MyBracket.ExtraAngulation), MyBracket.SimulatedPreTreatmenTransform3D(100).Transform(MyBracket.BracketPoints.BasePointCenter));
            MyBracket.AddRevision(negativeRotXform);
            MyBracket.Transform = MyBracket.FinalTransform3D;

            double secondPostiveAngle = Vector3D.AngleBetween(InDirection, MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint1) - MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.AxisPoint));

            MyBracket.RevisedTransformationList.RemoveAt(MyBracket.RevisedTransformationList.Count - 1);

            MyBracket.Transform = MyBracket.FinalTransform3D;

            // The negative rotation is kept only if it leaves a strictly smaller angle, so ties go
            // to the positive rotation.
            if(secondPostiveAngle < firstPositiveAngle)
            {
                // Commit: Transform gets the chosen rotation on top of FinalTransform3D, and the
                // tooth gets the inverse tooth-space rotation. The bracket revision is recorded,
                // Transform is reset, and both LastRevision values are renewed.
                MyBracket.Transform = HelixToolkit.Wpf.Transform3DHelper.CombineTransform(MyBracket.FinalTransform3D, negativeRotXform);

                MyBracket.MyTooth.AddRevision((Transform3D)negativeToothRotXform.Inverse);
                MyBracket.AddBracketRevision();

                MyBracket.Transform = MyBracket.FinalTransform3D;

                MyBracket.LastRevision = GalronexHelpers.ReNew(MyBracket.LastRevision);

                MyBracket.MyTooth.LastRevision = GalronexHelpers.ReNew(MyBracket.MyTooth.LastRevision);
            }
            else
            {
                MyBracket.Transform = HelixToolkit.Wpf.Transform3DHelper.CombineTransform(MyBracket.FinalTransform3D, rotXform);

                MyBracket.MyTooth.AddRevision((Transform3D)toothRotXform.Inverse);
                MyBracket.AddBracketRevision();

                MyBracket.Transform = MyBracket.FinalTransform3D;

                MyBracket.LastRevision = GalronexHelpers.ReNew(MyBracket.LastRevision);

                MyBracket.MyTooth.LastRevision = GalronexHelpers.ReNew(MyBracket.MyTooth.LastRevision);
            }
        }

        /// <summary>
        /// Uses the same trial-and-compare scheme as RotateBracketAngulation. Here it aligns the
        /// BasePoint23→BasePoint14 line with Intrude by rotating about In. Unlike
        /// RotateBracketAngulation it has no null guard on BracketPoints or AxisToothVisual.
        /// </summary>
        public void RotateBracketRotation()
        {
            //The line between base14 and base23 has an angle with the tooth's intrude line, we want to rotate it so that it is in line
            double firstAngle = Vector3D.AngleBetween(AxisToothVisual.Intrude, MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint14) - MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint23));

            RotateTransform3D rotXform = new RotateTransform3D(new AxisAngleRotation3D(AxisToothVisual.In, firstAngle + MyBracket.ExtraAngulation), MyBracket.Transform.Transform(MyBracket.BracketPoints.BasePointCenter));

            // The tooth-side axis is the X axis mapped through the tooth's
            // SimulatedPreTreatmenTransform3D(100) and normalized.
            Vector3D toothIn = AxisToothVisual.SimulatedPreTreatmenTransform3D(100).Transform(new Vector3D(1, 0, 0));
            toothIn.Normalize();
            RotateTransform3D toothRotXform = new RotateTransform3D(new AxisAngleRotation3D(toothIn, firstAngle + MyBracket.ExtraAngulation), MyBracket.SimulatedPreTreatmenTransform3D(100).Transform(MyBracket.BracketPoints.BasePointCenter));
            // Positive trial, measured and then removed as the last list entry.
            MyBracket.AddRevision(rotXform);
            MyBracket.Transform = MyBracket.FinalTransform3D;

            double firstPositiveAngle = Vector3D.AngleBetween(AxisToothVisual.Intrude, MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint14) - MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint23));

            //We need to rotate back
            MyBracket.RevisedTransformationList.RemoveAt(MyBracket.RevisedTransformationList.Count - 1);
            MyBracket.Transform = MyBracket.FinalTransform3D;

            // Negative trial with −firstAngle + ExtraAngulation about the same pivot.
            RotateTransform3D negativeRotXform = new RotateTransform3D(new AxisAngleRotation3D(AxisToothVisual.In, (firstAngle * -1) + MyBracket.ExtraAngulation), MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePointCenter));
            RotateTransform3D negativeToothRotXform = new RotateTransform3D(new AxisAngleRotation3D(toothIn, (firstAngle * -1) + MyBracket.ExtraAngulation), MyBracket.SimulatedPreTreatmenTransform3D(100).Transform(MyBracket.BracketPoints.BasePointCenter));
            MyBracket.AddRevision(negativeRotXform);
            MyBracket.Transform = MyBracket.FinalTransform3D;

            double secondPostiveAngle = Vector3D.AngleBetween(AxisToothVisual.Intrude, MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint14) - MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint23));

            //We need to rotate back
            MyBracket.RevisedTransformationList.RemoveAt(MyBracket.RevisedTransformationList.Count - 1);
            MyBracket.Transform = MyBracket.FinalTransform3D;

            //If the angle was already the smallest we keep the bracket as it is
            if (firstAngle < firstPositiveAngle && firstAngle < secondPostiveAngle)
                return;

            // A strictly smaller negative-trial angle wins, and ties go to the positive rotation.
            // Either choice is committed to both the bracket and the tooth, as in
            // RotateBracketAngulation.
            if (secondPostiveAngle < firstPositiveAngle)
            {
                MyBracket.Transform = HelixToolkit.Wpf.Transform3DHelper.CombineTransform(MyBracket.FinalTransform3D, negativeRotXform);

                MyBracket.MyTooth.AddRevision((Transform3D)negativeToothRotXform.Inverse);
                MyBracket.AddBracketRevision();

                MyBracket.Transform = MyBracket.FinalTransform3D;

                MyBracket.LastRevision = GalronexHelpers.ReNew(MyBracket.LastRevision);

                MyBracket.MyTooth.LastRevision = GalronexHelpers.ReNew(MyBracket.MyTooth.LastRevision);
            }
            else
            {
                MyBracket.Transform = HelixToolkit.Wpf.Transform3DHelper.CombineTransform(MyBracket.FinalTransform3D, rotXform);

                MyBracket.MyTooth.AddRevision((Transform3D)toothRotXform.Inverse);
                MyBracket.AddBracketRevision();

                MyBracket.Transform = MyBracket.FinalTransform3D;

                MyBracket.LastRevision = GalronexHelpers.ReNew(MyBracket.LastRevision);

                MyBracket.MyTooth.LastRevision = GalronexHelpers.ReNew(MyBracket.MyTooth.LastRevision);
            }
        }

        /// <summary>
        /// Variant that aligns the BasePoint2→BasePoint1 line with Extrude by rotating about In. It
        /// does not add ExtraAngulation. It commits by adding the chosen rotation as a bracket
        /// revision, then calls AddBracketRevision. It adds no tooth revision and does not renew
        /// LastRevision.
        /// </summary>
        private void RotateBracketRotationBk()
        {
            //Line_between_base1_and_base2 has an angle with the tooth's extrude line, we want to rotate so it's rotated to so that it is in line
            double firstAngle = Vector3D.AngleBetween(AxisToothVisual.Extrude, MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint1) - MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint2));

            // The pivot is the base center under FinalTransform3D, read again each time a rotation
            // is built.
            RotateTransform3D rotXform = new RotateTransform3D(new AxisAngleRotation3D(AxisToothVisual.In, firstAngle), MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePointCenter));
            MyBracket.AddRevision(rotXform);
            MyBracket.Transform = MyBracket.FinalTransform3D;

            //Get the angle of the new line between base1 and base2 (with positive rotation)
            double firstPositiveAngle = Vector3D.AngleBetween(AxisToothVisual.Extrude, MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint1) - MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint2));


            //We need to rotate back
            MyBracket.RevisedTransformationList.RemoveAt(MyBracket.RevisedTransformationList.Count - 1);
            MyBracket.Transform = MyBracket.FinalTransform3D;

            // The negative trial reuses the rotXform variable. Both trials are removed before the
            // final choice is built again below.
            rotXform = new RotateTransform3D(new AxisAngleRotation3D(AxisToothVisual.In, firstAngle * -1), MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePointCenter));
            MyBracket.AddRevision(rotXform);
            MyBracket.Transform = MyBracket.FinalTransform3D;

            //Get the angle of the new line between base1 and base2 (with negative rotation)
            double secondPostiveAngle = Vector3D.AngleBetween(AxisToothVisual.Extrude, MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint1) - MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePoint2));
            //We need to rotate back
            MyBracket.RevisedTransformationList.RemoveAt(MyBracket.RevisedTransformationList.Count - 1);
            MyBracket.Transform = MyBracket.FinalTransform3D;

            //Keep the rotation that leaves the smaller angle
            if (secondPostiveAngle < firstPositiveAngle)
            {
                rotXform = new RotateTransform3D(new AxisAngleRotation3D(AxisToothVisual.In, firstAngle * -1), MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePointCenter));
                MyBracket.AddRevision(rotXform);
                MyBracket.Transform = MyBracket.FinalTransform3D;

                MyBracket.AddBracketRevision();
                MyBracket.Transform = MyBracket.FinalTransform3D;

            }
            else
            {
                rotXform = new RotateTransform3D(new AxisAngleRotation3D(AxisToothVisual.In, firstAngle), MyBracket.FinalTransform3D.Transform(MyBracket.BracketPoints.BasePointCenter));
                MyBracket.AddRevision(rotXform);
                MyBracket.Transform = MyBracket.FinalTransform3D;

                MyBracket.AddBracketRevision();
                MyBracket.Transform = MyBracket.FinalTransform3D;

            }
        }
    }
}
