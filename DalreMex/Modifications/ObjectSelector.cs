/*
 * Drives pointer and keyboard interaction in the 3D viewport for revision notes: hover
 * highlighting, selection on right-click, and the rotate manipulator of a visual being moved. The
 * constructor registers itself and the window with the shared Revisions instance and hooks window
 * and viewport events, which UnregisterEvents detaches. Window moves, resizes and camera changes
 * re-place the selected note, and camera changes also rebuild the manipulator. _selected,
 * _lastHover and _isAltDown carry state between events.
 */
using DalreMex.Extensions;
using DalreMex.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace DalreMex.Modifications
{
    public class ObjectSelector
    {
        /// <summary>
        /// Visual of the selected note, taken on right-button down and compared with the hovered
        /// visual.
        /// </summary>
        private Visual3D _selected;
        private Visual3D _lastHover;
        /// <summary>
        /// True while Space is held; passed along whenever the rotate manipulator is rebuilt.
        /// </summary>
        private bool _isAltDown;
        public Manipulator _selectedManipulator;
        /// <summary>
        /// Last pointer position, used to ignore mouse-move events with no real movement.
        /// </summary>
        private Point _mPosition;
        public MainWindow MainWindow { get; set; }
        private HelixViewport3D Viewport3D { get; set; }

        public ObjectSelector(MainWindow mainWindow)
        {
            Viewport3D = mainWindow.ViewPort1;
            MainWindow = mainWindow;
            // Revisions needs the window and this selector before any handler runs.
            Revisions.Instance.SetViewPort(MainWindow);
            Revisions.Instance.SetObjectSelector(this);

            mainWindow.SizeChanged += MainWindow_SizeChanged;
            mainWindow.LocationChanged += MainWindow_LocationChanged;

            Viewport3D.MouseMove += Viewport3D_MouseMove;
            Viewport3D.MouseRightButtonDown += Viewport3D_MouseDown;
            Viewport3D.MouseRightButtonUp += Viewport3D_MouseRightButtonUp;

            Viewport3D.KeyDown += Viewport3D_KeyDown;
            Viewport3D.KeyUp += Viewport3D_KeyUp;

            Viewport3D.CameraChanged += Viewport3D_CameraChanged;
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Revisions.Instance.ShowSelectedRevisionNote();
        }

        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            Revisions.Instance.ShowSelectedRevisionNote();
        }

        private void Viewport3D_CameraChanged(object sender, RoutedEventArgs e)
        {
            Revisions.Instance.ShowSelectedRevisionNote();
            UpdateManipulator();
        }

        private void Viewport3D_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Acts only while a visual is being moved, rebuilding its rotate manipulator with no hover
        /// point and the current Space state.
        /// </summary>
        private void UpdateManipulator()
        {
            if (Revisions.Instance.MovingVisual)
            {
                Helpers.RevisionHelper.AddRotateManipulatortoVisual(Viewport3D.Viewport,
                    (ModelVisual3D)Revisions.Instance.MenuVisual3D, null, _isAltDown);
            }
        }

        /// <summary>
        /// Releasing Space rebuilds the manipulator. Any key release restores the left-click camera
        /// rotation that KeyDown removed.
        /// </summary>
        private void Viewport3D_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space && _isAltDown)
            {
                _isAltDown = false;
                UpdateManipulator();
            }

            var gRot = new MouseGesture { MouseAction = MouseAction.LeftClick };
            Viewport3D.RotateGesture = gRot;
        }

        /// <summary>
        /// Any key press sets an empty rotate gesture, so dragging while a key is held does not
        /// spin the view.
        /// </summary>
        private void Viewport3D_KeyDown(object sender, KeyEventArgs e)
        {
            Viewport3D.RotateGesture = new MouseGesture();
            if (e.Key == Key.Space && !_isAltDown)
            {
                _isAltDown = true;
                UpdateManipulator();
            }
        }

        /// <summary>
        /// Call this before dropping the selector, since the subscribed window and viewport keep
        /// references to it.
        /// </summary>
        public void UnregisterEvents()
        {
            MainWindow.SizeChanged -= MainWindow_SizeChanged;
            MainWindow.LocationChanged -= MainWindow_LocationChanged;
            Viewport3D.MouseMove -= Viewport3D_MouseMove;
            Viewport3D.MouseRightButtonDown -= Viewport3D_MouseDown;

            Viewport3D.CameraChanged -= Viewport3D_CameraChanged;
            Viewport3D.ContextMenu = null;
        }

        /// <summary>
        /// While a visual is moving, this remembers a hit manipulator and marks the event handled
        /// so the viewport ignores it. Otherwise it clears the hover arrow, notes and selection,
        /// then takes the selected note's visual, or null, as the new selection.
        /// </summary>
        private void Viewport3D_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Revisions.Instance.MouseDownPoint = e.GetPosition(Viewport3D);
            if (Revisions.Instance.MovingVisual)
            {
                var hit = Viewport3D.FindNearestVisual(Revisions.Instance.MouseDownPoint);
                if (hit is Manipulator)
                {
                    _selectedManipulator = hit as Manipulator;
                }
                e.Handled = true;
            }
            else
            {
                Helpers.RevisionHelper.HideHoverArrow();
                Revisions.Instance.HideAllNotes();
                Helpers.RevisionHelper.UnselecVisuals(MainWindow, false);
                _selected = Revisions.Instance.SelectedRevisionNote != null ? Revisions.Instance.SelectedRevisionNote.Visual3D : null;
            }
        }

        private void Viewport3D_MouseMove(object sender, MouseEventArgs e)
        {
            if (_mPosition != e.GetPosition(Viewport3D))
            {
                _mPosition = e.GetPosition(Viewport3D);
                var point = Viewport3D.FindNearestPoint(e.GetPosition(Viewport3D));
                var visual = Viewport3D.FindNearestVisual(e.GetPosition(Viewport3D));
                // When the menu visual has a manipulator with an X rotation part and the pointer
                // is over a rotate manipulator, the manipulator is rebuilt at the hovered point,
                // except during a right-button drag.
                if (Revisions.Instance.MenuVisual3D != null)
                {
                    var v = Revisions.Instance.MenuVisual3D;
                    if (Revisions.Instance.Contains(v) && Revisions.Instance[v].Manipulator != null)
                        if (Revisions.Instance[v].Manipulator.rotateXManipulator != null &&
                            visual is RotateManipulator)
                        {
                            if (point.HasValue)
                            {
                                var pos = point.Value;
                                if (e.RightButton != MouseButtonState.Pressed)
                                {
                                    Helpers.RevisionHelper.AddRotateManipulatortoVisual(Viewport3D.Viewport,
                                        (ModelVisual3D)Revisions.Instance.MenuVisual3D, pos, _isAltDown);
                                }


                            }
                        }


                }
                // Highlights do not change while either button is pressed, so dragging does not
                // flicker them.
                if (e.RightButton == MouseButtonState.Pressed || e.LeftButton == MouseButtonState.Pressed)
                {
                    return;
                }
                Helpers.RevisionHelper.HideHoverArrow();
                
                var current = Viewport3D.FindNearestVisual(e.GetPosition(Viewport3D));
                if (current == null) return;
                // Hovering anything but the selection clears earlier highlights and marks the
                // hovered visual at its surface point.
                if (_selected == null || current != _selected)
                {
                    Helpers.RevisionHelper.UnselecVisuals(MainWindow, true);

                    var p = Viewport3D.FindNearestPoint(e.GetPosition(Viewport3D));
                    if (p.HasValue)
                        Helpers.RevisionHelper.HoverVisual(current, p.Value);
                }
                // Hovering the selection applies the selected-hover material and returns before
                // _lastHover is updated.
                if (current == _selected)
                {
                    try
                    {
                        GeometryModel3D mod = current.GetGeometryModel3D();
                        if (mod != null)
                        {
                            mod.Material = Materials.ToothSelectedHover;
                        }
                        return;
                    }
                    catch { }
                    
                }
                else if (_lastHover != current)
                {
                    // Restores the previous hover target's material: the note material if
                    // Revisions holds it, otherwise the normal one. The empty catch keeps a
                    // failure here from stopping the hover update.
                    try
                    {
                        GeometryModel3D mod = _lastHover.GetGeometryModel3D();
                        if (mod != null)
                        {
                            mod.Material = Revisions.Instance.Contains(_lastHover)
                                ? Materials.ToothWithNote
                                : Materials.ToothNormal;
                        }
                    }
                    catch { }
                    
                }
                _lastHover = current;
            }
        }
    }
}
