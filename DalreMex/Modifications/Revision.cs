/*
 * Represents a note attached to a tooth visual, holding the surface point its arrow targets and
 * the window with the note text. Instances come only from the CreateNote factories. One picks the
 * visual and point under a mouse position; the other finds a visual by model file name and index
 * and fills in given text. ShowNote then draws the arrow and positions and shows the window.
 */
using DalreMex.Helpers;
using DalreMex.Modeling;
using DalreMex.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DalreMex.Modifications
{
    public class Revision : ISaveable, IRevision
    {
        /// <summary>
        /// Always reports success without writing anything.
        /// </summary>
        public bool Save()
        {
            return true;
        }

        public Visual3D Visual3D { get; set; }

        public ToothRevision ToothRevision { get; private set; }

        private HelixToolkit.Wpf.HelixViewport3D Viewport3D { get; set; }

        public Point3D Point3D { get; set; }
        public double RevisionNumber { get; set; }

        public bool IsEditable { get; set; }

        public HelixToolkit.Wpf.CombinedManipulator Manipulator { get; set; }

        public Transform3D Transform { get; set; }

        /// <summary>
        /// Stops early, leaving ToothRevision null, when nothing is hit or no surface point is
        /// found; CreateNote returns null in that case.
        /// </summary>
        private Revision(Point mouseDownPoint, MainWindow mw)
        {

            Viewport3D = mw.ViewPort1;
            Visual3D = Viewport3D.FindNearestVisual(mouseDownPoint);
            if (Visual3D == null) return;
            RevisionHelper.SelectVisual(Visual3D, GetOpacity());
            var p = Viewport3D.FindNearestPoint(mouseDownPoint);
            if (!p.HasValue) return;
            Point3D = p.Value;
            RevisionHelper.HoverArrow();
            ToothRevision = new ToothRevision { Width = 250, Height = 150 };

        }

        private Revision(string fileName, int index, MainWindow mw)
        {
            Viewport3D = mw.ViewPort1;

            // Takes the first GalronexVisual3D child with the given index whose parent model path
            // contains the file name.
            foreach (GalronexVisual3D v in from Visual3D v in mw.MainViewModel.Model.Children
                                        where v is GalronexVisual3D
                                        select (GalronexVisual3D)v)
            {
                if (v.Index == index && v.ParentTheModel.Path.Contains(fileName))
                {
                    Visual3D = v;
                    break;
                }
            }

            if (Visual3D == null) return;
            RevisionHelper.HoverArrow();
            ToothRevision = new ToothRevision { Width = 250, Height = 150 };
        }

        public static Revision CreateNote(Point mouseDownPoint, MainWindow mw)
        {
            var n = new Revision(mouseDownPoint, mw);
            return n.ToothRevision != null ? n : null;
        }

        /// <summary>
        /// Needs a matching visual; without one, ToothRevision is null and setting the text fails.
        /// </summary>
        public static Revision CreateNote(string filename, int index, string text, MainWindow mw)
        {
            var n = new Revision(filename, index, mw);
            n.ToothRevision.NoteBox.Text = text;
            return n;
        }

        public void ShowNote(MainWindow mw, Point3D? newPoint3D = null)
        {
            if (newPoint3D.HasValue)
            {
                Point3D = newPoint3D.Value;
            }

            // The old arrow is removed before the new one is drawn, so only one arrow shows.
            RevisionHelper.HideArrow(Viewport3D);
            RevisionHelper.Arrow(Viewport3D, Point3D);
            if (ToothRevision != null)
            {
                RevisionHelper.SetWindowPos(ToothRevision, Viewport3D);
                ToothRevision.Owner = mw;
                ToothRevision.NoteBox.IsEnabled = IsEditable;
                ToothRevision.Show();
            }
        }

        public double GetOpacity()
        {
            var mod = Visual3D as GalronexVisual3D;
            // Any other visual counts as fully opaque.
            return mod != null ? ((GalronexVisual3D)Visual3D).ParentTheModel.Opacity : 1.0d;
        }
    }

    class SampleData
    {
        public int RevisionNumber { get; set; }
        public string FileName { get; set; }
        public int Index { get; set; }
    }
}
