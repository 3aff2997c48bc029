/*
 * Produces the Bolton ratios and discrepancies from the 3D tooth visuals in the main window's view
 * model, and opens the space-curve window for either jaw. PopulateTeethMeasures must run before
 * any measure method, otherwise the tooth lists are still null. It takes each tooth's width as the
 * X size of its bounding box. It splits teeth into upper and lower by the first letter of the
 * tooth id. The ratio and discrepancy formulas match the name-based Bolton analysis and use the
 * same 91.3 and 77.2 reference values.
 */
using DalreMex.Extensions;
using DalreMex.Modeling;
using DigitalRune.Mathematics.Algebra;
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media.Media3D;

namespace DalreMex
{
    public class BoltonReport
    {
        private readonly MainWindow _window;

        private List<ToothMeasures> _upperTeethMeasures;
        private List<ToothMeasures> _lowerTeethMeasures;
        private JawMeasures _upperJawMeasures;
        private JawMeasures _lowerJawMeasures;

        public BoltonReport(MainWindow w)
        {
            _window = w;
        }

        /// <summary>
        /// Takes a snapshot. Teeth added or changed afterwards are not seen until this is called
        /// again.
        /// </summary>
        public void PopulateTeethMeasures()
        {
            IEnumerable<ToothGalronexVisual3D> teethVisuals =
                _window.MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>();

            var allTeeth =
                teethVisuals.Select(p => new ToothMeasures
                                             {
                                                 Box = p.ToothBox,
                                                 Name = p.ToothId
                                             }
                            ).ToList();

            // Ids starting with neither "U" nor "L" fall into neither list and are left out of
            // every sum.
            _upperTeethMeasures = allTeeth.Where(p => p.Name.StartsWith("U")).ToList();
            _lowerTeethMeasures = allTeeth.Where(p => p.Name.StartsWith("L")).ToList();
        }

        public double GetAnteriorMaxillary()
        {
            // Teeth with no bounding box count as zero width rather than being skipped from the
            // filter.
            return _upperTeethMeasures.Where(p => p.ToothNumber < 4).Sum(p => p.Width ?? 0.0);
        }

        public double GetAnteriorMandibular()
        {
            return _lowerTeethMeasures.Where(p => p.ToothNumber < 4).Sum(p => p.Width ?? 0.0);
        }

        public double GetMaxillaryFullArch()
        {
            return _upperTeethMeasures.Sum(p => p.Width ?? 0.0);
        }

        public double GetMandibullarFullArch()
        {
            return _lowerTeethMeasures.Sum(p => p.Width ?? 0.0);
        }

        public double GetAnteriorToothRatio()
        {
            return GetAnteriorMandibular() / GetAnteriorMaxillary() * 100.0;
        }

        public double GetOverallRatio()
        {
            return GetMandibullarFullArch() / GetMaxillaryFullArch() * 100;
        }

        /// <summary>
        /// Example: upper 100 and lower 90 gives a ratio of 90 &lt; 91.3, so the result is 100 -
        /// 9000/91.3 ≈ 1.42.
        /// </summary>
        public double GetTotalDiscrepancy()
        {
            if (GetOverallRatio() < 91.3)
                return (GetMaxillaryFullArch() - ((GetMandibullarFullArch() * 100) / 91.3));
            return GetMandibullarFullArch() - ((GetMaxillaryFullArch() * 91.3) / 100);
        }

        public double GetAnteriorDiscrepancy()
        {
            if (GetAnteriorToothRatio() < 77.2)
                return (GetAnteriorMaxillary() - ((GetAnteriorMandibular() * 100) / 77.2));
            return (GetAnteriorMandibular() - ((GetAnteriorMaxillary() * 77.2) / 100));
        }

        public double GetMaxillar5_2_5()
        {
            return _upperTeethMeasures.Where(p => p.ToothNumber <= 6).Sum(p => p.Width ?? 0.0);
        }

        public double GetMandible5_2_5()
        {
            return _lowerTeethMeasures.Where(p => p.ToothNumber <= 6).Sum(p => p.Width ?? 0.0);
        }

        public void DrawUpperCurve()
        {
            DrawCurve(DrawSpacesCurve.Jaws.UpperJaw);            
        }

        public void DrawLowerCurve()
        {
            DrawCurve(DrawSpacesCurve.Jaws.LowerJaw);
        }

        /// <summary>
        /// Opens a new, non-modal DrawSpacesCurve window for the chosen jaw and the window's case
        /// id. Any exception is written to debug output and swallowed, so the caller gets no sign
        /// of failure.
        /// </summary>
        void DrawCurve(DrawSpacesCurve.Jaws p)
        {
            try
            {
                DrawSpacesCurve drawSpacesCurve;
                if (p == DrawSpacesCurve.Jaws.UpperJaw)
                {
                    drawSpacesCurve =
                        new DrawSpacesCurve(_window, DrawSpacesCurve.Jaws.UpperJaw, _window.caseid);
                    drawSpacesCurve.Show();
                }
                else
                {
                    drawSpacesCurve =
                        new DrawSpacesCurve(_window, DrawSpacesCurve.Jaws.LowerJaw, _window.caseid);
                    drawSpacesCurve.Show();
                }


            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }
    }

    /// <summary>
    /// Pairs a tooth id with its optional bounding box, and derives the width and tooth number from
    /// them.
    /// </summary>
    class ToothMeasures
    {
        public Rect3D? Box { get; set; }
        public double? Width
        {
            get
            {
                Rect3D? box = Box;
                return box == null ? default(double?) : box.GetValueOrDefault().SizeX;
            }
        }
        public string Name { get; set; }

        public int ToothNumber
        {
            get
            {
                // A blank name maps to 9999 so that it fails the anterior (< 4) and 5_2_5 (<= 6)
                // filters. Otherwise the text after the first two characters must parse as an
                // integer.
                return string.IsNullOrWhiteSpace(Name) ? 9999 : int.Parse(Name.Substring(2));
            }
        }
    }
}
