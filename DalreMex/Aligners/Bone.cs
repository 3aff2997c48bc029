/*
 * Shows a CBCT bone mesh in the viewport while the bone checkbox is ticked, and in the main
 * window's CBCT orientation mode it gathers points clicked on its surface. Each click on this
 * visual appends the hit point to OrientationPoints and redraws every gathered point as a small
 * blue sphere in the viewport's cutting-plane children. Before redrawing, the spheres drawn last
 * time are taken out of that collection, so the list of visuals and the scene stay in step.
 * Colour, opacity and arch are fixed values, and several interface handlers are left empty.
 */
using DalreMex.Extensions;
using DalreMex.Modeling;
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DalreMex.Aligners
{
    public class CbctBoneVsiVisual : VsiVisual, IShowable, IListable, IPaintable, ISelectable, IClickable
    {

        /// <summary>
        /// Spheres currently placed in the cutting-plane children; rebuilt on every
        /// PaintOrientationPoints call.
        /// </summary>
        public List<Visual3D> OrientationPointVisuals { get; set; } = new List<Visual3D>();
        /// <summary>
        /// Hit points in click order; nothing here clears them, so each click adds to the full set
        /// that gets redrawn.
        /// </summary>
        public List<Point3D> OrientationPoints { get; set; } = new List<Point3D>();

        public CbctBoneVsiVisual( GalronexViewPort galronexViewPort, ModelVisual3D parentVisual,
            Model3D content)
            : base(galronexViewPort, parentVisual, content)
        {
            GalronexViewPort = galronexViewPort;
        }

        /// <summary>
        /// True only when the checkbox is checked; an unchecked or null (indeterminate) state
        /// counts as false, and IsHidden is not consulted.
        /// </summary>
        public bool ShouldBeOnScreen
            =>
                GalronexViewPort.MainWindow.control.ShowCbctBone.IsChecked == true ? true : false;

        public void Show()
        {
            if (ShouldBeOnScreen)
            {
                AddVisualToScreen();
            }
            else
            {
                RemoveFromScreen();
            }
        }
        public bool IsHidden { get; set; }
        

        public bool IsSelected { get; set; }


        public void SingleObject_Checked(object sender, RoutedEventArgs e)
        {

        }

        public void SingleObject_Unchecked(object sender, RoutedEventArgs e)
        {
        }


        public void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e)
        {
            // Acts only when this bone is the selected visual, since every subscribed visual
            // receives the event.
            if (Equals(e.SelectedVisual, this))
            {
                if (GalronexViewPort.MainWindow.CBCTOrientationMode)
                {
                    // A click without a hit point still triggers a repaint but adds nothing.
                    if(e.Point!=null)
                        OrientationPoints.Add((Point3D)e.Point);

                    PaintOrientationPoints();
                }
            }
        }

        public void PaintOrientationPoints()
        {
            // Earlier spheres are found by equality and removed; any no longer in the collection
            // are skipped.
            foreach (var pVisual in OrientationPointVisuals)
            {
                var x = GalronexViewPort.CuttingPlaneChildrens.FirstOrDefault(p => p.Equals(pVisual));
                if (x != null)
                {
                    GalronexViewPort.CuttingPlaneChildrens.Remove(x);
                }
            }

            OrientationPointVisuals.Clear();




            foreach (var item in OrientationPoints)
            {
                var meshBuilder1 = new MeshBuilder();
                // Sphere of radius 0.1 on all axes, with 20 and 10 divisions around and along.
                meshBuilder1.AddEllipsoid(item, 0.1, 0.1, 0.1, 20, 10);
                var d0 = meshBuilder1.ToModelVisual3D(Materials.Blue);
                OrientationPointVisuals.Add(d0);
            }



            // Added only after the whole list is built, so the scene gets the full fresh set.
            foreach (var item in OrientationPointVisuals)
            {
                GalronexViewPort.CuttingPlaneChildrens.Add(item);
            }


        }


        public void GalronexViewPort_AllDeselected(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

       

        public void HideOptions()
        {

        }

        public Color Color => Colors.BurlyWood;

        public double Opacity => 1;

        public Material Material { get; set; }

        public bool IsHover { get; set; }

        /// <summary>
        /// The bone belongs to both arches.
        /// </summary>
        public override TheModel.Arches Arch => TheModel.Arches.Both;

        public Modifications.GalronexContextMenu GalronexContextMenu { get; }
    }
}
