/*
 * Builds a two-item context menu for 3D models that works through the shared Revisions singleton.
 * Add Note asks it to add a revision and clears the moving flag. Move Element attaches a rotate
 * manipulator to the visual the menu was opened on. It either creates an editable revision for
 * that visual or reuses the existing one, selects it, and sets the moving flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DalreMex.Helpers;
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;

namespace DalreMex.Modifications
{
    public class ModelContextMenu : ContextMenu
    {
        public ModelContextMenu()
        {
            CreateMenu();
        }

        private void CreateMenu()
        {
            var menuAddNote = new MenuItem();
            menuAddNote.Click += addNote_Click;
            menuAddNote.Header = "Add Note";

            var menuMove = new MenuItem();
            menuMove.Click += moveTooth_Click;
            menuMove.Header = "Move Element";

            Items.Add(menuAddNote);
            Items.Add(menuMove);
        }
        void addNote_Click(object sender, EventArgs e)
        {
            Revisions.Instance.AddRevision();
            Revisions.Instance.MovingVisual = false;
        }

        void moveTooth_Click(object sender, EventArgs e)
        {
            // A new revision is created only when a menu visual exists and has no revision yet.
            // Otherwise the else branch indexes Revisions by MenuVisual3D and expects an entry for
            // it.
            if (Revisions.Instance.MenuVisual3D != null && !Revisions.Instance.Contains(Revisions.Instance.MenuVisual3D))
            {
                CombinedManipulator m = RevisionHelper.AddRotateManipulatortoVisual(Revisions.Instance.Viewport3D.Viewport, (ModelVisual3D)Revisions.Instance.MenuVisual3D, null, false);
                var revisionNote = Revisions.Instance.CreateRevision();
                revisionNote.IsEditable = true;
                // The new note is stamped with the version slider's maximum, tying it to the
                // latest version.
                revisionNote.RevisionNumber = MainWindow.VersionSlider.Maximum;
                revisionNote.Manipulator = m;
                Revisions.Instance.RevisionList.Add(revisionNote);
                Revisions.Instance.SelectedRevisionNote = revisionNote;
            }
            else
            {
                // The existing revision's manipulator is replaced with a fresh one on the same
                // visual.
                Revisions.Instance[Revisions.Instance.MenuVisual3D].Manipulator = RevisionHelper.AddRotateManipulatortoVisual(Revisions.Instance.Viewport3D.Viewport, (ModelVisual3D)Revisions.Instance.MenuVisual3D, null, false);                
                Revisions.Instance.SelectedRevisionNote = Revisions.Instance[Revisions.Instance.MenuVisual3D];
            }
            // The flag is set on both paths, after the selection has changed.
            Revisions.Instance.MovingVisual = true;
        }

        /// <summary>
        /// Returns this instance, typed as a plain ContextMenu.
        /// </summary>
        public ContextMenu GetMenu()
        {
            return this;
        }

        public MainWindow MainWindow { get; set; }
    }
}
