/*
 * Hosts a 3D viewport that switches between two mouse modes: dragging the control points of a
 * jaw's spaces curve, or placing tooth width measurement points. Mouse down, move and up all feed
 * UpdatePoint, which sends the position either to the curve or to the current ToothWidth,
 * depending on Measuring. Every call then refreshes the main window's measure data. Hovering
 * without a press highlights curve points first and, when none is hit, selects the tooth under the
 * cursor through FindTooth. Whether the control's Name contains Upper or Lower decides both the
 * curve's jaw and the file its points are saved to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using DalreMex.Extensions;
using HelixToolkit.Wpf;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for CustomViewPort.xaml
    /// </summary>
    public partial class CustomViewPort : UserControl
    {
        public List<ToothWidth> Teeth { get; set; }

        private DrawSpacesCurve _curve;
        private ToothWidth _toothW;
        private bool _pointPressed;
        private bool _measuring;
        /// <summary>
        /// Starts true, so hovering does not pick teeth until the first mouse up; FindTooth sets it
        /// again whenever it creates a new tooth.
        /// </summary>
        private bool _drawingMessure = true;

        public bool DrawingMessure
        {
            get { return _drawingMessure; }
            set { _drawingMessure = value; }
        }

        /// <summary>
        /// Reports 0 until DrawCurve has created the curve.
        /// </summary>
        public double CurveLenght
        {
            get
            {
                if (_curve != null)
                {
                    return _curve.Length;
                }
                return 0;
            }
        }

        public MainWindow Window { get; set; }

        public TeethMeassuresWindow Tmeasures { get; set; }

        public bool OperatingWithProcedures { get; set; }

        public bool Measuring
        {
            get { return _measuring; }
            set { _measuring = value; }
        }


        public CustomViewPort()
        {
            this.InitializeComponent();
            Teeth = new List<ToothWidth>();
        }

        private void ViewPort1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The press itself already moves or grabs a point, and the flag makes the following
            // mouse moves drag instead of highlight.
            UpdatePoint(e.GetPosition(this.ViewPort1));
            _pointPressed = true;
        }

        private void ViewPort1_MouseMove(object sender, MouseEventArgs e)
        {
            if (_pointPressed)
            {
                UpdatePoint(e.GetPosition(this.ViewPort1));
            }
            else
            {
                HighLightPoint(e.GetPosition(this.ViewPort1));
            }
        }

        private void ViewPort1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_pointPressed)
            {
                UpdatePoint(e.GetPosition(this.ViewPort1), false);
                _pointPressed = false;
            }
            // Clearing this after every release lets hovering select existing teeth again once a
            // new measurement has been drawn.
            this.DrawingMessure = false;

        }

        /// <summary>
        /// Passing move as false marks the end of a drag. It is used on mouse up to finish and
        /// persist the edit.
        /// </summary>
        public void UpdatePoint(Point newPosition, bool move = true)
        {
            if (!_measuring)
            {
                if (_curve != null)
                {
                    if (!move)
                    {
                        // On release the dragged sphere is dropped and the whole point list is
                        // written as pointsUpper or pointsLower. A Name containing neither word
                        // saves nothing.
                        _curve.StopPointMove();
                        if (this.Name.Contains("Upper"))
                        {
                            _curve.SavePoints("pointsUpper");
                        }
                        else if (this.Name.Contains("Lower"))
                        {
                            _curve.SavePoints("pointsLower");
                        }
                    }
                    else
                    {
                        _curve.MovePoint(newPosition);
                    }
                }
            }
            else
            {
                if (_toothW != null)
                {
                    
                    // While dragging, DrawPoint updates the measurement. On release, DrawPoint2
                    // completes it and the main window saves its data.
                    if (!move)
                    {
                        _toothW.DrawPoint2(newPosition);
                        Window.SaveData();
                    }
                    else
                    {
                        _toothW.DrawPoint(newPosition);
                    }
                }
            }
            // This runs on every path, so Window must be set before any mouse event reaches the
            // control.
            Window.UpdateMeasureData();
        }

        /// <summary>
        /// Searches a <see cref="ToothWidth"/> given a its name
        /// </summary>
        /// <param name="name">Name of the Tooth</param>
        public void FindTooth(string name)
        {
            var t = FindToothByName(name);
            _toothW = t;
            // A tooth that is not found is created on this viewport and added to Teeth, and it
            // becomes the target of later measuring drags.
            if (t == null)
            {
                this.DrawingMessure = true;
                var tooth = new ToothWidth(this.ViewPort1, name);
                Teeth.Add(tooth);
                _toothW = tooth;
            }
            else
            {
                // For an existing tooth, the first tooth of the opposite jaw's viewport is
                // highlighted with a different argument. Then this tooth's measures are
                // highlighted unless the selected report tab's name contains Space.
                if (this.Name.Contains("Upper") && Window.CustomLowerVP.Teeth.Count > 0)
                {
                    Window.CustomLowerVP.Teeth[0].HighLightMeasures("nada");
                     
                }else if (this.Name.Contains("Lower") && Window.CustomUpperVP.Teeth.Count > 0)
                    Window.CustomUpperVP.Teeth[0].HighLightMeasures("nada");

                // Requires Tmeasures to be set. A selected item that is not a TabItem leaves the
                // tooth unhighlighted.
                var tab = Tmeasures.reportsBox.TabReports.SelectedItem as TabItem;
                if (tab != null && !tab.Name.Contains("Space"))
                {
                    t.HighLightMeasures("null");
                    Window.ShowMeasures = true;
                }
                Window.UpdateMeasureData();
            }
        }

        public void DrawCurve(bool show = true)
        {
            if (show)
            {
                // The curve is created once and kept, so later calls only show or hide the same
                // visuals.
                if (_curve == null)
                {
                    _curve = this.Name.Contains("Upper") ? 
                        new DrawSpacesCurve(this.ViewPort1, DrawSpacesCurve.Jaws.UpperJaw, Window.caseid) : 
                        new DrawSpacesCurve(this.ViewPort1, DrawSpacesCurve.Jaws.LowerJaw, Window.caseid);
                }
                _curve.Show();
            }
            else
            {
                _curve?.Hide();
            }

            // The length is rounded to two places with the invariant culture, so 45.678 appears as
            // 45.68 in the maxilla or mandible box.
            if (_curve != null)
            {
                if (this.Name.Contains("Upper"))
                {
                    Window.reportsBox.TBMaxillaLenght.Text = Math.Round(_curve.Length, 2).ToString(System.Globalization.CultureInfo.InvariantCulture);;
                }
                else
                {
                    Window.reportsBox.TBMandibleLenght.Text = Math.Round(_curve.Length, 2).ToString(System.Globalization.CultureInfo.InvariantCulture); ;
                }

            }
        }

        public void DrawTeethMessures(bool show = true)
        {
            // Passes show to every ToothWidth; an empty list returns without doing anything.
            if (Teeth.Count <= 0) return;
            foreach (var tooth in Teeth)
            {
                tooth.Show(show);
            }
        }

        public void HighLightPoint(Point p)
        {
            var foundPoint = false;
            if (_curve!=null)
            {
                foundPoint = _curve.HighLightPoint(p);
            }

            // Teeth are only picked when no curve point is under the cursor and no new measurement
            // is being drawn.
            if (!foundPoint && !_drawingMessure)
            {
                if (Teeth.Count > 0)
                {
                    var res = ViewPort1.FindNearestVisual(p);
                    if (res != null)
                        if (res.GetName() != null)
                        {
                            // The first three characters of the hit visual's name are taken as the
                            // tooth name, so a visual named ABCxyz selects ABC. A name shorter
                            // than three characters throws.
                            this.FindTooth(res.GetName().Substring(0, 3));
                        }
                }
            }
        }

        private ToothWidth FindToothByName(string name)
        {
            // Returns the first tooth whose Name equals name exactly, or null.
            return Teeth.Count <= 0 ? null : Teeth.FirstOrDefault(p => p.Name.Equals(name));
        }
    }
}
