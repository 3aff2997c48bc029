/*
 * Builds two kinds of per-tooth display: a movable 3D text tag showing the aligner number, and
 * three cross-section views (front, side, occlusal) of the tooth with its bracket, box and
 * attachments. The tag is built in AddTag, placed at the tooth's bounds centre and given a
 * CombinedManipulator; the user's manual placement is kept in TagTransform, which the manipulator
 * event handler refreshes and later calls of AddTag reuse. AskForPenetrations fills the three
 * CuttingPlaneGroups with fresh WindowedVisual copies after showing the camera panel, then zooms
 * each camera to the tooth copy. The Arista and Triangle helpers model triangle edges for exact
 * vertex comparison.
 */
using DalreMex.Aligners;
using DalreMex.Extensions;
using DalreMex.Helpers;
using HelixToolkit.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Threading.Tasks;

namespace DalreMex.Modeling
{
    public partial class ToothGalronexVisual3D : GalronexVisual3D, IWireScrollable, ISuperImposable, ICloudSaveable
    {
        /// <summary>
        /// An edge between two points, stored with a direction (V1 to V2).
        /// </summary>
        public class Arista
        {
            public Point3D V1 { get; set; }
            public Point3D V2 { get; set; }
        }

        /// <summary>
        /// A triangle whose edge list holds each side in both directions, so edge lookups match
        /// regardless of direction.
        /// </summary>
        public class Triangle
        {
            public Point3D V1 { get; set; }
            public Point3D V2 { get; set; }
            public Point3D V3 { get; set; }
            public List<Arista> Aristas { get; set; }

            public Triangle(Point3D v1, Point3D v2, Point3D v3)
            {
                V1 = v1;
                V2 = v2;
                V3 = v3;
                // Six entries: each of the three sides appears once per direction, e.g. v1-v2 and
                // v2-v1, so ContainsArista needs no reversed check.
                Aristas = new List<Arista>()
                {
                    new Arista(){V1=v1,V2=v2},
                    new Arista(){V1=v2,V2=v3},
                    new Arista(){V1=v3,V2=v1},
                    new Arista(){V1=v1,V2=v3},
                    new Arista(){V1=v3,V2=v2},
                    new Arista(){V1=v2,V2=v1}
                };
            }

            public bool ContainsArista(Arista a)
            {
                // Uses Point3D equality, which compares coordinates exactly; vertices that differ
                // by rounding do not match.
                return Aristas.Any(p => p.V1 == a.V1 && p.V2 == a.V2);
            }
        }

        /// <summary>
        /// Creates or replaces the aligner-number tag for the current section. With updateOnly true
        /// it only refreshes an existing tag. It shows the manipulator only in section 0, and it
        /// removes both visuals when the tooth should not be on screen.
        /// </summary>
        internal void AddTag(bool updateOnly = false)
        {
            // An update request with no tag yet does nothing; only a full call creates the first
            // tag.
            if (TagVisual == null && updateOnly) return;

            string alignerNumber = GetAlignerNumber(MainViewModel.ModelStatus.Section);
            // No aligner number for this section (null or empty) means no tag is built or
            // replaced.
            if (string.IsNullOrEmpty(alignerNumber)) return;

            var newTag = MainViewModel.GetTag(alignerNumber, "Gadugi",
                0.5, 3f);

            // Stands the text up by turning it 90 degrees about X around its own bounds centre.
            newTag.Transform = Transform3DHelper.CombineTransform(newTag.Transform,
                new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), 90),
                    Visual3DHelper.FindBounds(
                        newTag, Transform3D.Identity).GetCenter()));

            // The centre is measured again after the first rotation, so the Y turn pivots on the
            // rotated text rather than the original one.
            newTag.Transform = Transform3DHelper.CombineTransform(newTag.Transform,
                new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), -90),
                    Visual3DHelper.FindBounds(
                        newTag, Transform3D.Identity).GetCenter()));


            // Moves the tag so its bounds centre lands on the tooth's bounds centre.
            newTag.Transform = Transform3DHelper.CombineTransform(newTag.Transform,
                new TranslateTransform3D(this.GetBounds().GetCenter() - Visual3DHelper.FindBounds(
                    newTag, Transform3D.Identity).GetCenter()));

            if (TagVisual == null)
            {
                TagVisual = newTag;

                // The first build creates a manipulator with all three translation and rotation
                // handles, sized to the tag.
                var manipulator = new CombinedManipulator()
                {
                    TargetTransform = newTag.Transform,
                    CanTranslateX = true,
                    CanTranslateY = true,
                    CanTranslateZ = true,
                    CanRotateX = true,
                    CanRotateY = true,
                    CanRotateZ = true,
                    Diameter = 8,
                    InnerDiameter = 6,
                };

                manipulator.translateXManipulator.Length = 12;
                manipulator.translateYManipulator.Length = 12;
                manipulator.translateZManipulator.Length = 12;
                manipulator.translateXManipulator.Diameter = 0.5;
                manipulator.translateYManipulator.Diameter = 0.5;
                manipulator.translateZManipulator.Diameter = 0.5;

                manipulator.Position = newTag.Content.Bounds.GetCenter();
                manipulator.Pivot = newTag.Content.Bounds.GetCenter();
                manipulator.TargetTransform = newTag.Transform;
                // Records the starting placement; the else branch below reapplies TagTransform on
                // later rebuilds.
                TagTransform = TagVisual.Transform.Clone();

                manipulator.Bind(newTag);
                // Every drag updates TagTransform through this handler, so a user's manual move
                // survives later calls.
                manipulator.Transform3DTransformed += TagManipulator_Transform3DTransformed;

                TagManipulator = manipulator;

                MainWindow.ViewPort1.Children.Add(newTag);
                // The manipulator is added to the viewport only in section 0; in other sections
                // only the tag is shown.
                if (MainViewModel.ModelStatus.Section == 0)
                {
                    MainWindow.ViewPort1.Children.Add(manipulator);
                }            
            }
            else
            {
                // Rebuild path: the new text replaces the old visual, and the existing manipulator
                // is re-bound to it instead of creating a second one.
                newTag.Transform = TagVisual.Transform;

                TagManipulator.Position = newTag.Content.Bounds.GetCenter();
                TagManipulator.Pivot = newTag.Content.Bounds.GetCenter();
                TagManipulator.TargetTransform = newTag.Transform;

                TagManipulator.Bind(newTag);

                MainWindow.ViewPort1.Children.Remove(TagVisual);
                MainWindow.ViewPort1.Children.Add(newTag);

                TagVisual = newTag;
                // Keeps the manipulator's presence in step with the section: added in section 0 if
                // missing, removed otherwise.
                if (MainViewModel.ModelStatus.Section == 0 && !MainWindow.ViewPort1.Children.Contains(TagManipulator))
                {
                    MainWindow.ViewPort1.Children.Add(TagManipulator);
                }

                if (MainViewModel.ModelStatus.Section != 0 && MainWindow.ViewPort1.Children.Contains(TagManipulator))
                {
                    MainWindow.ViewPort1.Children.Remove(TagManipulator);
                }

                // Final placement is the stored user transform combined with FinalTransform3D, so
                // the computed centring above is overridden here.
                TagVisual.Transform = Transform3DHelper.CombineTransform(TagTransform, FinalTransform3D);
            }

            // Runs after either branch, so a hidden tooth ends with neither tag nor manipulator in
            // the viewport.
            if (!ShouldBeOnScreen)
            {
                if (MainWindow.ViewPort1.Children.Contains(TagVisual))
                {
                    MainWindow.ViewPort1.Children.Remove(TagVisual);
                }

                if (MainWindow.ViewPort1.Children.Contains(TagManipulator))
                {
                    MainWindow.ViewPort1.Children.Remove(TagManipulator);
                }
            }
        }

        void TagManipulator_Transform3DTransformed(object sender, Transform3DTransformedEventArgs e)
        {
            // Snapshot (clone) of the tag's current transform after each manipulation, read back
            // by AddTag when it rebuilds the tag.
            TagTransform = TagVisual.Transform.Clone();
        }

        public Transform3D TagTransform { get; set; }

        public CombinedManipulator TagManipulator { get; set; }


        /// <summary>
        /// async void: callers cannot await it. It shows the three section cameras only when the
        /// tooth, its bracket or one of its attachments is involved, and it rebuilds every section
        /// group from scratch on each call.
        /// </summary>
        public async void AskForPenetrations()
        {
            if (MainWindow.LabVersion) return;
            if (AxisToothVisual == null) return;

            // The first attachment bound to this tooth; it only decides whether the views are
            // shown, while the loop further down copies every attachment of this tooth.
            var thisVsi =
             MainViewModel.VsiList.OfType<AttachmentVsiVisual>()
                 .FirstOrDefault(p => object.Equals(p.MyTooth, this));

            // Exits silently when neither the tooth nor its bracket is selected and no attachment
            // belongs to it.
            if (!IsSelected && (MyBracket == null || !MyBracket.IsSelected) && thisVsi == null) return;

            // With no usable bracket and no attachment, the camera panel is hidden and its row
            // shrinks to auto height before returning.
            if ((MyBracket == null || MyBracket.Removed) && thisVsi == null)
            {
                MainWindow.CamerasPanel.Visibility = Visibility.Hidden;
                MainWindow.CamerasPanelGrid.Height = new GridLength(1, GridUnitType.Auto);
                return;
            }

            try
            {
                AddBox(false, false, false, false, false);
            }
            catch (Exception ex)
            {
                throw;
            }

            #region preparation

            // Each viewport needs its own copy, so three WindowedVisuals are made per object.
            WindowedVisual mesialDistalTooth = new WindowedVisual(this);
            WindowedVisual section2Tooth = new WindowedVisual(this);
            WindowedVisual section3Tooth = new WindowedVisual(this);

            mesialDistalTooth.Transform = Transform3D.Identity;
            section2Tooth.Transform = Transform3D.Identity;
            section3Tooth.Transform = Transform3D.Identity;

            WindowedVisual mesialDistalBracket = null;
            WindowedVisual section2Bracket = null;
            WindowedVisual section3Bracket = null;

            if (MyBracket != null && !MyBracket.Removed)
            {

                mesialDistalBracket = new WindowedVisual(MyBracket);
                section2Bracket = new WindowedVisual(MyBracket);
                section3Bracket = new WindowedVisual(MyBracket);
            }

            WindowedVisual mesialDistalBox = null;
            WindowedVisual section2Box = null;
            WindowedVisual section3Box = null;
            // Box copies exist only when bracket copies do, so the box is never shown without its
            // bracket.
            if (mesialDistalBracket != null)
            {
                mesialDistalBox = new WindowedVisual(AxisVisualBox) { Source = AxisVisualBox };
                // The side view leaves out the mesial-distal text labels and the occlusal view
                // leaves out the height labels; the front view keeps all of them.
                section2Box = new WindowedVisual(AxisVisualBox)
                {
                    IgnoredNames = new List<string>() { "bracketMesialDistalText", "bracketMesialDistalText2" },
                    Source = AxisVisualBox
                };
                section3Box = new WindowedVisual(AxisVisualBox)
                {
                    IgnoredNames = new List<string>() { "bracketHeightText", "bracketHeightText2" },
                    Source = AxisVisualBox
                };
            }

            // The panel is made visible on the UI thread from a background task; the method
            // continues after that task and its 10 ms pause finish.
            await TaskEx.Run(() =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    MainWindow.CamerasPanel.Visibility = Visibility.Visible;
                    MainWindow.CamerasPanelGrid.Height = new GridLength(1, GridUnitType.Star);
                }));

                Thread.Sleep(10);
            });

            // First() throws if a viewport has no CuttingPlaneGroup; each of the three viewports
            // must already contain one.
            CuttingPlaneGroup mesialDistalGroup =
                MainWindow.FrontViewViewPort.Children.OfType<CuttingPlaneGroup>().First();
            CuttingPlaneGroup section2Group =
                MainWindow.SideViewViewPort.Children.OfType<CuttingPlaneGroup>().First();
            CuttingPlaneGroup section3Group =
                MainWindow.OclussalViewViewPort.Children.OfType<CuttingPlaneGroup>().First();

            // Earlier copies are disposed before Clear so that repeated calls do not keep their
            // resources.
            foreach (IDisposable visual3D in mesialDistalGroup.Children.OfType<IDisposable>()) visual3D.Dispose();
            foreach (IDisposable visual3D in section2Group.Children.OfType<IDisposable>()) visual3D.Dispose();
            foreach (IDisposable visual3D in section3Group.Children.OfType<IDisposable>()) visual3D.Dispose();

            mesialDistalGroup.Children.Clear();
            section2Group.Children.Clear();
            section3Group.Children.Clear();

            mesialDistalGroup.Children.Add(mesialDistalTooth);
            section2Group.Children.Add(section2Tooth);
            section3Group.Children.Add(section3Tooth);

            if (mesialDistalBracket != null)
            {
                mesialDistalGroup.Children.Add(mesialDistalBracket);
                section2Group.Children.Add(section2Bracket);
                section3Group.Children.Add(section3Bracket);

                // Bracket, box and attachment copies use the simulated pre-treatment transform,
                // while the tooth copies stay at identity.
                mesialDistalBracket.Transform = MyBracket.SimulatedPreTreatmenTransform3D();
                section2Bracket.Transform = MyBracket.SimulatedPreTreatmenTransform3D();
                section3Bracket.Transform = MyBracket.SimulatedPreTreatmenTransform3D();

                mesialDistalGroup.Children.Add(mesialDistalBox);
                section2Group.Children.Add(section2Box);
                section3Group.Children.Add(section3Box);

                mesialDistalBox.Transform = AxisVisualBox.SimulatedPreTreatmenTransform3D();
                section2Box.Transform = AxisVisualBox.SimulatedPreTreatmenTransform3D();
                section3Box.Transform = AxisVisualBox.SimulatedPreTreatmenTransform3D();
            }

            // Every attachment belonging to this tooth gets one copy in each of the three views.
            foreach (var attachmentVsiVisual in
                MainViewModel.VsiList.OfType<AttachmentVsiVisual>()
                    .Where(p => Equals(p.MyTooth, this)))
            {
                WindowedVisual m = new WindowedVisual(attachmentVsiVisual);
                WindowedVisual s = new WindowedVisual(attachmentVsiVisual);
                WindowedVisual o = new WindowedVisual(attachmentVsiVisual);

                m.Transform = attachmentVsiVisual.SimulatedPreTreatmenTransform3D();
                s.Transform = attachmentVsiVisual.SimulatedPreTreatmenTransform3D();
                o.Transform = attachmentVsiVisual.SimulatedPreTreatmenTransform3D();

                mesialDistalGroup.Children.Add(m);
                section2Group.Children.Add(s);
                section3Group.Children.Add(o);
            }

            ChangeCamera3Views();

            // Each camera is fitted to its own tooth copy's bounds, so the bracket and attachments
            // may fall partly outside the framed area.
            GalronexHelpers.ZoomExtents(MainWindow.FrontViewViewPort.Camera, MainWindow.FrontViewViewPort.Viewport,
               (mesialDistalTooth).Content.Bounds);
            GalronexHelpers.ZoomExtents(MainWindow.SideViewViewPort.Camera, MainWindow.SideViewViewPort.Viewport,
                (section2Tooth).Content.Bounds);
            GalronexHelpers.ZoomExtents(MainWindow.OclussalViewViewPort.Camera, MainWindow.OclussalViewViewPort.Viewport,
                (section3Tooth).Content.Bounds);

            #endregion
        }
    }
}
