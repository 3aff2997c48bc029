/*
 * Computes Bolton tooth-size ratios and discrepancies from a list of measured tooth widths. It
 * picks arches by the quadrant text in each tooth name: "UR"/"UL" for upper and "LR"/"LL" for
 * lower. It picks tooth groups by the integer parsed from the name after its first two characters.
 * Teeth numbered 1 to 3 form the anterior set and teeth up to 6 form the 5_2_5 set, and every
 * method recomputes its sums from the list on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalreMex
{
    class BoltonAnalysis
    {
        private readonly List<ToothWidth> _teeth;

        public BoltonAnalysis(List<ToothWidth> teeth)
        {
            _teeth = teeth;
        }

        public double GetAnteriorMaxillary()
        {
            double sum = 0;
            foreach (ToothWidth tw in _teeth)
            {
                if ((tw.Name.Contains("UR") || tw.Name.Contains("UL")))
                {
                    // The name must have digits from its third character onward, as in "UR3";
                    // anything else makes int.Parse throw.
                    int teethnum = int.Parse(tw.Name.Substring(2));
                    if (teethnum < 4)
                        sum = sum + tw.ToothSize;
                }
            }
            return sum;
        }

        public double GetAnteriorMandibular()
        {
            double sum = 0;
            foreach (ToothWidth tw in _teeth)
            {
                if ((tw.Name.Contains("LR") || tw.Name.Contains("LL")))
                {
                    int teethnum = int.Parse(tw.Name.Substring(2));
                    if (teethnum < 4)
                        sum = sum + tw.ToothSize;
                }
            }
            return sum;
        }

        public double GetMaxillaryFullArch()
        {
            double sum = 0;
            foreach (ToothWidth tw in _teeth)
            {
                if ((tw.Name.Contains("UR") || tw.Name.Contains("UL")))
                {
                    sum = sum + tw.ToothSize;
                }
            }
            return sum;
        }

        public double GetMandibullarFullArch()
        {
            double sum = 0;
            foreach (ToothWidth tw in _teeth)
            {
                if ((tw.Name.Contains("LR") || tw.Name.Contains("LL")))
                {
                    sum = sum + tw.ToothSize;
                }
            }
            return sum;
        }

        /// <summary>
        /// Anterior ratio is mandibular over maxillary times 100; a zero maxillary sum gives
        /// Infinity or NaN, not an exception.
        /// </summary>
        public double GetAnteriorToothRatio()
        {
            return GetAnteriorMandibular() / GetAnteriorMaxillary() * 100.0;
        }

        public double GetOverallRatio()
        {
            return GetMandibullarFullArch() / GetMaxillaryFullArch() * 100;
        }

        /// <summary>
        /// Below 91.3 the upper arch is in excess and the result is the extra maxillary width.
        /// Example: 100 upper and 90 lower gives a ratio of 90, so 100 - 9000/91.3 ≈ 1.42.
        /// Otherwise the lower arch is in excess: 100 upper and 93 lower gives 93 - 91.3 = 1.7.
        /// </summary>
        public double GetTotalDiscrepancy()
        {
            if (GetOverallRatio() < 91.3)
                return (GetMaxillaryFullArch() - ((GetMandibullarFullArch() * 100) / 91.3));
            return GetMandibullarFullArch() - ((GetMaxillaryFullArch() * 91.3) / 100);
        }

        /// <summary>
        /// Same scheme as the overall discrepancy, with 77.2 as the anterior reference ratio.
        /// </summary>
        public double GetAnteriorDiscrepancy()
        {
            if (GetAnteriorToothRatio() < 77.2)
                return (GetAnteriorMaxillary() - ((GetAnteriorMandibular() * 100) / 77.2));
            return (GetAnteriorMandibular() - ((GetAnteriorMaxillary() * 77.2) / 100));
        }

        public double GetMaxillar5_2_5()
        {
            double sum = 0;
            foreach (ToothWidth tw in _teeth)
            {
                if ((tw.Name.Contains("UR") || tw.Name.Contains("UL")))
                {
                    int teethnum = int.Parse(tw.Name.Substring(2));
                    if (teethnum <= 6) sum = sum + tw.ToothSize;
                }
            }
            return sum;
        }

        public double GetMandible5_2_5()
        {
            double sum = 0;
            foreach (ToothWidth tw in _teeth)
            {
                if ((tw.Name.Contains("LR") || tw.Name.Contains("LL")))
                {
                    int teethnum = int.Parse(tw.Name.Substring(2));
                    if (teethnum <= 6) sum = sum + tw.ToothSize;
                }
            }
            return sum;
        }
    }
}
