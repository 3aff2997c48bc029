/*
 * Keeps up to two point-to-point measures in a HelixViewport3D, one named OverJet and one
 * OverByte, builds them from mouse positions and stores their end points in a text file.
 * UpdatePoint starts the OverJet measure on first use unless Load restores saved ones. It adds the
 * OverByte measure once Point2 is set and no measure is current. toothW holds the measure being
 * edited. HighLightPoint and FindTooth choose that measure from the visual under the cursor, and
 * UnSelect clears the highlighting. Show and UpdatePoint refresh the cached sizes returned by
 * OverByteMeassure and OverJetMeassure.
 */
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using Point = System.Windows.Point;


namespace DalreMex
{
    class SectioningMeasures
    {
        private HelixViewport3D ViewPort;

        private System.Windows.Media.Media3D.Point3D _StartPoint;
        private System.Windows.Point _mousePoint;
        private System.Windows.Media.Media3D.Point3D _EndPoint;
        private bool _cntrl;

        public Point MousePoint
        {
            get { return _mousePoint; }
            set { _mousePoint = value; }
        }

        public System.Windows.Media.Media3D.Point3D StartPoint
        {
            get { return _StartPoint; }
            set { _StartPoint = value; }
        }

        public System.Windows.Media.Media3D.Point3D EndPoint
        {
            get { return _EndPoint; }
            set { _EndPoint = value; }
        }

        public string Name { get; set;}

        public bool CntrlPressed
        {
            get { return _cntrl; }
            set { _cntrl = value; }
        }

        List<ToothWidth> measures;
        ToothWidth toothW;
        /// <summary>
        /// Must be true before UpdatePoint will add the second measure, OverByte.
        /// </summary>
        public bool Point2 = false;
        double _oB = 0;
        double _oJ = 0;

        public double OverByteMeassure
        {
            get { return _oB; }
        }


        public double OverJetMeassure
        {
            get { return _oJ; }
        }
        /// <summary>
        /// True while FindTooth has highlighted the measures; UnSelect only resets the highlighting
        /// when this is set.
        /// </summary>
        bool selected = false;

        int count = 0;
        public string DataPath { get; set; }
        public SectioningMeasures(HelixViewport3D _viewPort)
        {
            ViewPort = _viewPort;
            measures = new List<ToothWidth>();
        }

        public void FindTooth(string name)
        {
            toothW = FindToothByName(name);
            // Highlights only when nothing is selected yet; the value HighLightMeasures returns
            // becomes the selection flag.
            if (toothW != null && !selected)
            {
                 selected = toothW.HighLightMeasures("null");
            }
        }

        public void UpdatePoint(Point newPosition, bool isHitTest = true)
        {
            if (toothW != null)
            {
                // A position given without hit testing places the second point and rewrites the
                // save file at once; a hit-tested one goes to DrawPoint.
                if (!isHitTest)
                {
                    toothW.DrawPoint2(newPosition);
                    Save();
                }
                else
                {
                    toothW.DrawPoint(newPosition);
                }

                // Names containing Byte update the overbite cache; all other names update the
                // overjet cache.
                if (toothW.Name.Contains("Byte"))
                {
                    _oB = toothW.ToothSize;
                }
                else
                {
                    _oJ = toothW.ToothSize;
                }
            }

            // Load runs only while the list is empty. If it restores nothing, the click starts an
            // OverJet measure with FixedX set and draws its first point.
            if (!measures.Any() && !Load())
            {
                toothW = new ToothWidth(ViewPort, "OverJet")
                {
                    FixedX = true
                };
                measures.Add(toothW);
                toothW.DrawPoint(newPosition);
            }
            else
                if (toothW == null && measures.Count() == 1 && Point2)
                {

                    // Adds the second measure only when no measure is current, exactly one exists
                    // and Point2 is true.
                    toothW = new ToothWidth(ViewPort, "OverByte")
                    {
                        FixedX = true
                    };
                    measures.Add(toothW);
                    toothW.DrawPoint(newPosition);
                }
        }

        public void HighLightPoint(System.Windows.Point p)
        {
            // Nothing can be picked before the first measure exists.
            if (measures.Count > 0)
            {
                var visual = ViewPort.FindNearestVisual(p);
                if (visual != null && HelixToolkit.Wpf.AttachedProperties.GetName(visual) != null)
                {
                    String name = HelixToolkit.Wpf.AttachedProperties.GetName(visual);

                    // Other named visuals leave the current selection as it is.
                    if (name.ToLower().Contains("overjet") || name.ToLower().Contains("overbyte"))
                        FindTooth(name);
                }
                else
                {
                    // Clicking empty space or an unnamed visual drops the current measure, which
                    // lets the next UpdatePoint start the OverByte one.
                    toothW = null;
                    UnSelect();
                    
                }
            }
        }

        private ToothWidth FindToothByName(string name)
        {
            // Matches on the first seven characters, for example OverJet or OverByt. Names shorter
            // than seven characters make Substring throw.
            string toothFdi = name.Substring(0, 7);
            if ( measures.Count > 0 )
            {
                return measures.Where(p => p.Name.StartsWith(toothFdi)).FirstOrDefault();
            }
            return null;
        }

        public void setXCoord(double X)
        {
            foreach(ToothWidth t in measures)
            {
                t.SetXCoord(X);
            }
        }

        public void Show(bool show)
        {
            // Besides switching visibility, this refreshes both cached sizes from every measure.
            foreach (ToothWidth t in measures)
            {
                t.Show(show);
                if (t.Name.Contains("Byte"))
                {
                    _oB = t.ToothSize;
                }
                else
                {
                    _oJ = t.ToothSize;
                }
            }
        }

        private void Save()
        {

            List<string> pointsSave = new List<string>();

            foreach(ToothWidth t in measures)
            {
                // Each measure becomes two lines, such as [SOverJet 1.5,2,3] and [EOverJet 4,2,3],
                // written with the invariant culture so Load parses them the same way under any
                // locale.
                pointsSave.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "[S{0} {1},{2},{3}]", t.Name, t.StartPoint.X, t.StartPoint.Y, t.StartPoint.Z));
                pointsSave.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "[E{0} {1},{2},{3}]", t.Name, t.EndPoint.X, t.EndPoint.Y, t.EndPoint.Z));
            }

            // DataPath is joined without a separator, so it must already end with one for the file
            // to land inside that folder.
            System.IO.File.WriteAllLines(DataPath + "OBOJ.txt", pointsSave);
        }

        public bool Load()
        {
            string lastline;
            int count = 0;
            // Saved data is only read into an empty list.
            if (measures.Count != 0 || !System.IO.File.Exists(DataPath + "OBOJ.txt")) return false;

            System.IO.StreamReader reader = new System.IO.StreamReader(DataPath + "OBOJ.txt");

            ToothWidth tw = new ToothWidth(ViewPort, "OverJet") { FixedX = true };
            ToothWidth tb = new ToothWidth(ViewPort, "OverByte") { FixedX = true };

            while ((lastline = reader.ReadLine()) != null)
            {
                // For [SOverJet 1.5,2,3], line[0] is [SOverJet and line[1] is 1.5,2,3]. The S or E
                // after the bracket marks a start or an end point. A malformed coordinate makes
                // double.Parse throw out of Load.
                String[] line = lastline.Split(' ');

                String[] sPoint = line[1].TrimEnd(']').Split(',');
                var p = new System.Windows.Media.Media3D.Point3D() { X = double.Parse(sPoint[0], System.Globalization.CultureInfo.InvariantCulture),
                    Y = double.Parse(sPoint[1], System.Globalization.CultureInfo.InvariantCulture),
                    Z = double.Parse(sPoint[2], System.Globalization.CultureInfo.InvariantCulture) };
                string name = line[0].TrimStart('[');
                if (name.ToLower().Contains("overbyte"))
                {
                    if (name.StartsWith("S"))
                    {
                        tb.StartPoint = p;
                        count++;
                    }
                    else if (name.StartsWith("E"))
                    {
                        tb.EndPoint = p;
                        count++;
                    }

                }
                else if (name.ToLower().Contains("overjet"))
                {
                    if (name.StartsWith("S"))
                    {
                        tw.StartPoint = p;
                        count++;
                    }
                    else if (name.StartsWith("E"))
                    {
                        tw.EndPoint = p;
                        count++;
                    }
                } 
            }

            reader.Close();

            // Two recognised lines add only the OverJet measure and four add both. Any other
            // count, duplicates included, adds nothing and returns false.
            if (count == 2)
            {
                tw.SetEndPoint(ViewPort, tw.EndPoint);
                measures.Add(tw);
                return true;
            }
            else if (count == 4)
            {
                tw.SetEndPoint(ViewPort, tw.EndPoint);
                tb.SetEndPoint(ViewPort, tb.EndPoint);
                measures.Add(tw);
                measures.Add(tb);
                return true;
            }
            return false;
        }

        public void UnSelect()
        {
            // Acts only while something is highlighted, and passes each measure a different string
            // from the one FindTooth passes.
            if (selected)
            {
                foreach (ToothWidth p in measures)
                {
                    p.HighLightMeasures("nada");
                    count++;
                }
                selected = false;
            }
        }
    }
}
