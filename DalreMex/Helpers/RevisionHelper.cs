/*
 * Static helpers for a WPF/Helix 3D view of teeth: they colour visuals as normal, hovered,
 * selected or carrying a note, draw a red arrow out from a picked point and place a window at its
 * tip, add a point light, and attach a rotate/translate manipulator to a visual. Two static fields
 * link the calls. `_point2` is written by Arrow and read by SetWindowPos, so Arrow must run first.
 * `selectedVisual` is set by the SelectVisual overloads and read by UnselecVisuals and
 * HoverVisual. A visual counts as having a note when any entry in Revisions.Instance has it as its
 * Visual3D.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Extensions;
using DalreMex.Modeling;
using DalreMex.Modifications;
using HelixToolkit.Wpf;

namespace DalreMex.Helpers
{
  public static class RevisionHelper
  {
    /// <summary>
    /// A failed cast to GalronexVisual3D throws InvalidCastException, and a null argument throws on
    /// the call; either is caught, so the result is an empty string instead.
    /// </summary>
    public static string GetVisualName(Visual3D selectedObject)
    {
      try
      {
        return ((GalronexVisual3D)selectedObject).GetModelName();
      }
      catch { return string.Empty; }
    }
    /// <summary>
    /// Offset added on each axis by SetArrowEnd, moving the arrow tip away from its start point.
    /// </summary>
    private static double Delta = 5;


    /// <summary>
    /// Fill colours for tooth materials; UnselecVisuals and HoverVisual pick among them by
    /// selection, hover and note state.
    /// </summary>
    public static Color ToothSelected = Color.FromRgb(217, 255, 219);

    public static Color ToothSelectedHover = Color.FromRgb(179,255, 183); //green
    public static Color ToothHover = Color.FromRgb(202, 255, 248);
    public static Color ToothWithNote = Color.FromArgb(255, 255, 184, 207);
    public static Color ToothWithNoteHover = Color.FromArgb(255, 255, 148, 183);
    public static Color ToothNormal = Colors.WhiteSmoke;

    private static Point3D _point2;

        #region Arrow Pos

        /// <summary>
        /// The window is placed at the screen position of the arrow tip. When the tip has negative
        /// Y its top edge sits at the tip, otherwise its bottom edge does; negative X puts its
        /// right edge at the tip, otherwise its left edge.
        /// </summary>
        public static void SetWindowPos(ToothRevision w, HelixViewport3D v)
        {
            var p = Viewport3DHelper.Point3DtoPoint2D(v.Viewport, _point2);
            p = v.PointToScreen(p);
            w.Top = _point2.Y < 0 ? p.Y : p.Y - w.Height;
            w.Left = _point2.X < 0 ? p.X - w.Width : p.X;
        }

        #endregion

        #region Arrow

        /// <summary>
        /// The visual named "arrow1" is reused by moving its ends and showing it; only if none
        /// exists is a new red arrow added with that name, so the viewport keeps one arrow.
        /// </summary>
        public static void Arrow(HelixViewport3D v, Point3D p)
        {
            _point2 = SetArrowEnd(p);
            var arrow = v.Viewport.Children.Where(a => AttachedProperties.GetName(a) != null).FirstOrDefault(a => AttachedProperties.GetName(a).Equals("arrow1"));
            if (arrow != null)
            {
                var arrowVisual3D = arrow as ArrowVisual3D;
                if (arrowVisual3D != null)
                {
                    arrowVisual3D.Point1 = p;
                    arrowVisual3D.Point2 = _point2;
                    arrowVisual3D.Visible = true;
                    return;
                }
            }
            var arrowVisual = new ArrowVisual3D { Point1 = p, Point2 = _point2, Diameter = 0.3, Fill = new SolidColorBrush(Colors.Red), Visible = true };
            AttachedProperties.SetName(arrowVisual, "arrow1");
            v.Viewport.Children.Add(arrowVisual);
        }

        /// <summary>
        /// The arrow is hidden rather than removed, so a later Arrow call can find it by name and
        /// reuse it.
        /// </summary>
        public static void HideArrow(HelixViewport3D v)
        {
            if(v==null)
                return;
            var arrow = v.Children.Where(pa => AttachedProperties.GetName(pa) != null).FirstOrDefault(a => AttachedProperties.GetName(a).Contains("arrow1"));
            if (arrow == null) return;
            var arrowVisual3D = arrow as ArrowVisual3D;
            if (arrowVisual3D != null) arrowVisual3D.Visible = false;
        }

        public static void HoverArrow()
        {

        }
        public static void ShowHoverArrow(Point3D p)
        {
        }

        public static void HideHoverArrow()
        {
        }

        /// <summary>
        /// Each of X and Y moves away from zero by Delta, and Z always grows by it. For example
        /// (-2, 3, 1) becomes (-7, 8, 6).
        /// </summary>
        private static Point3D SetArrowEnd(Point3D startPoint)
        {
            return new Point3D() { 
                X = startPoint.X < 0 ? startPoint.X - Delta : startPoint.X + Delta, 
                Y = startPoint.Y < 0 ? startPoint.Y - Delta : startPoint.Y + Delta, 
                Z = startPoint.Z + Delta 
            };

        }

        #endregion


        private static Visual3D selectedVisual;
        /// <summary>
        /// Gives the visual the selection colour at the given opacity and remembers it. Any
        /// exception is swallowed.
        /// </summary>
        public static void SelectVisual(Visual3D visual, double opacity)
        {
            try
            {
                selectedVisual = visual;
                var geomod = visual.GetGeometryModel3D();
                if (geomod != null)
                {
                    geomod.Material = MaterialHelper.CreateMaterial(ToothSelected, opacity);
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Unlike the public overload, this takes the visual from
        /// Revisions.Instance.SelectedRevisionNote and replaces selectedVisual with it. It does
        /// nothing when no note is selected.
        /// </summary>
        private static void SelectVisual(double opacity)
        {
            if (Revisions.Instance.SelectedRevisionNote == null)
                return;
            selectedVisual = Revisions.Instance.SelectedRevisionNote.Visual3D;
            try
            {
                var geomod = selectedVisual.GetGeometryModel3D();
                if (geomod != null)
                {
                    geomod.Material = MaterialHelper.CreateMaterial(ToothSelected, opacity);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Every child with a geometry model is reset to the note colour or the normal colour,
        /// using its parent model's opacity. Children that are not GalronexVisual3D are skipped.
        /// </summary>
        public static void UnselecVisuals(MainWindow m, bool reSelect = true)
        {
            if(m==null)
                return;
            // After the loop this holds the opacity of the last GalronexVisual3D visited, and that
            // value is used for reselection.
            var opacity = 1.0;
            foreach (var visual in m.MainViewModel.Model.Children)
            {
                var geomod = visual.GetGeometryModel3D();
                if (geomod == null)
                    continue;

                var color = Revisions.Instance.Any(p => p.Visual3D == visual) ? ToothWithNote : ToothNormal;
                var model = visual as GalronexVisual3D;
                if(model==null)
                    continue;
                opacity = model.ParentTheModel.Opacity;
                geomod.Material = MaterialHelper.CreateMaterial(color, opacity);
            }
            if (selectedVisual != null && reSelect)
            {
                SelectVisual(opacity);
            }

        }

         /// <summary>
         /// Opacity comes from the hovered model's parent when it is a GalronexVisual3D, otherwise
         /// it stays 1.0.
         /// </summary>
         public static void HoverVisual(Visual3D v, Point3D pointer)
         {
             var opacity = 1.0;
             var model = v as GalronexVisual3D;
             if (model != null)
             {
                 opacity = model.ParentTheModel.Opacity;
             }
           HideHoverArrow();
             if(v==null)
                 return;
             Revision rev = null;
             if (Revisions.Instance.Any(p => p.Visual3D == v))
             {
                 rev = (Revision) Revisions.Instance.First(p => p.Visual3D == v);
             }

           // Hovering the selected visual keeps the selection colour instead of a hover colour.
           if (selectedVisual != null && v == selectedVisual)
             {
                 if (rev != null)
                     ShowHoverArrow(pointer);
                 SelectVisual(opacity);
             }
             else
             {
                 try
                 {
                     var geoModel3D = v.GetGeometryModel3D();
                     if (geoModel3D != null)
                     {
                         if (Revisions.Instance.Any(p => p.Visual3D == v))
                         {
                             if (rev != null)
                                 ShowHoverArrow(pointer);
                             geoModel3D.Material = MaterialHelper.CreateMaterial(ToothWithNoteHover, opacity);
                         }
                         else
                         {
                             geoModel3D.Material = MaterialHelper.CreateMaterial(ToothHover, opacity);
                         }
                     }
                 }
                 catch
                 {
                 }
             }

         }
        #region Light
        /// <summary>
        /// The light's offset starts as up × 300 = (0, 300, 0). A 120° turn about the Z look axis
        /// gives about (-259.8, -150, 0), and a 5° tilt follows about `right`, which is Z × Y =
        /// (-1, 0, 0). Subtracting that offset from (0, 0, -191) places the white light near
        /// (259.8, 150, -191) before the tilt.
        /// </summary>
        public static void AddLight(HelixViewport3D v)
        {
            var lookDir = new Vector3D(0, 0, 1);
            var upDir = new Vector3D(0, 1, 0);
           
            Vector3D right;
            Vector3D lookDir2 = lookDir;
            Vector3D upDir2 = upDir;
            lookDir2.Normalize();
            upDir2.Normalize();
            right = Vector3D.CrossProduct(lookDir, upDir);

            var position = new Point3D(0, 0, -191);

            var RotRight = new RotateTransform3D(new AxisAngleRotation3D(lookDir2, 120));
            var RotUp = new RotateTransform3D(new AxisAngleRotation3D(right, 5));
            var pos = upDir2 * 300;
            pos = RotRight.Transform(pos);
            pos = RotUp.Transform(pos);
            byte a = 255;
            v.Lights.Children.Add(new PointLight(Color.FromRgb(a, a, a), position - pos));
        }
        #endregion


         /// <summary>
         /// For example X = 2 with SizeX = 10 gives a centre X of 7.
         /// </summary>
         public static Point3D GetCenterfromBounds(Rect3D bounds)
         {
              return  new Point3D(bounds.X + (bounds.SizeX / 2), bounds.Y + (bounds.SizeY / 2), bounds.Z + (bounds.SizeZ / 2));
         }


             /// <summary>
             /// Returns the CombinedManipulator bound to the visual, creating one in the viewport
             /// if none is bound yet. The visual is moved onto the content first so that the
             /// manipulator starts from an empty transform. Alt drops the gap and stops a new mouse
             /// position from being stored.
             /// </summary>
             public static CombinedManipulator AddRotateManipulatortoVisual(Viewport3D viewport3D, ModelVisual3D visual, Point3D? mousePosition, bool Alt)
             {
                 var gap = -0.3;
                 if (Alt)
                 {
                     gap = 0;
                 }
                 // The visual's own transform is folded into its content's transform and then
                 // replaced with an empty group. The bounds used below therefore already include
                 // the earlier placement.
                 visual.Content.Transform = visual.Content.Transform.CombineTransform(visual.Transform);
                 visual.Transform = new Transform3DGroup();
                 var lookDirection = new Vector3D();
                 if (viewport3D.Camera != null)
                 {
                     // The cast assumes an orthographic camera; any other camera type throws
                     // InvalidCastException.
                     lookDirection = ((OrthographicCamera)viewport3D.Camera).LookDirection;
                 }
                 lookDirection.Normalize();

                 var lookDirectionX = new Vector3D(0, 1, 0);
                 // Move the manipulator towards camera
                 var pivot = Vector3D.Add(lookDirection * -6, GetCenterfromBounds(visual.Content.Bounds));

                 if (mousePosition.HasValue && !Alt)
                 {
                     // The translate direction is the unit vector from a point 6.3 units toward
                     // the camera (6 with Alt) to the mouse point.
                     var position = Vector3D.Add(lookDirection * (-6 + gap), GetCenterfromBounds(visual.Content.Bounds));
                     var mPos = mousePosition.Value;
                     var dir = Point3D.Subtract(mPos, position);
                     dir.Normalize();
                     lookDirectionX = dir;
                 }
                 CombinedManipulator manip = null;

                // Get existing manipulator, if it exists..
                 foreach (var visual3d in viewport3D.Children.Where(p => p.GetType() == typeof(CombinedManipulator)))
                 {
                       var manipulator =  (CombinedManipulator)visual3d;
                     if (manipulator.Visual == visual)
                     {
                         manip = manipulator;
                     }
                 }

                 if (manip == null)
                 {
                     // The new manipulator is sized by the content's bounds, and rotation and
                     // translation about Y and Z are turned off.
                     manip = new CombinedManipulator(new Point3D(visual.Content.Bounds.SizeX, visual.Content.Bounds.SizeY, visual.Content.Bounds.SizeZ), viewport3D, lookDirectionX);
                     manip.CanRotateY = false;
                     manip.CanRotateZ = false;
                     manip.CanTranslateY = false;
                     manip.CanTranslateZ = false;
                     viewport3D.Children.Add(manip);
                 }

                 if (mousePosition.HasValue && !Alt)
                 {
                     // The mouse position is stored on the translate manipulator, so later calls,
                     // including ones made with Alt, can rebuild the direction from it.
                     manip.translateXManipulator.MousePosition = mousePosition;
                 }
                 manip.rotateXManipulator.Axis = lookDirection;
                
                 
                 // Whenever a stored mouse position exists, the translate direction is recomputed
                 // from it. With Alt this reuses a position kept from an earlier call.
                 if (manip.translateXManipulator.MousePosition.HasValue && Alt)
                 {
                     var position = Vector3D.Add(lookDirection * (-6 + gap), GetCenterfromBounds(visual.Content.Bounds));
                     var mPos = manip.translateXManipulator.MousePosition.Value;
                     var dir = Point3D.Subtract(mPos, position);
                     dir.Normalize();
                     lookDirectionX = dir;
                 }
                 else if (manip.translateXManipulator.MousePosition.HasValue && !Alt)
                 {
                     var position = Vector3D.Add(lookDirection * (-6 + gap), GetCenterfromBounds(visual.Content.Bounds));
                     var mPos = manip.translateXManipulator.MousePosition.Value;
                     var dir = Point3D.Subtract(mPos, position);
                     dir.Normalize();
                     lookDirectionX = dir;
                 }
                  manip.translateXManipulator.Direction = lookDirectionX;
                 manip.rotateXManipulator.TargetTransform = manip.rotateXManipulator.TargetTransform;
                 manip.Position = pivot;
                 // Position is set before Bind and Pivot after it, both to the same point in front
                 // of the model.
                 manip.Bind(visual);
                 manip.Pivot = pivot;
                 return manip;
             }
    }
}
