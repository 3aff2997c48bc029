/*
 * Draws the aligner labels on the sections slider and records which label sits at each tick
 * position. Each render reads both arches' aligners from the main window's view model and walks
 * the slider range in steps of 100. At each position that has an aligner for this arch, is the
 * start, or comes while aligner mode is off, it draws a number, an asterisk or a
 * pre/post-treatment caption. It also rebuilds this arch's position-to-label map in the view
 * model, so that map is only current after a render.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DalreMex.Modeling
{
    public class GalronexTickBar : TickBar
    {
        public string Arch { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            // Any exception silently stops the rest of the drawing, leaving earlier ticks drawn
            // and the map partly filled.
            try
            {
                var frameworkElement = new FrameworkElement();
                var grid = Parent as Grid;

                var slider = grid.TemplatedParent as Slider;
                // Only the tick bar inside the slider named SectionsSlider gets custom labels; any
                // other tick bar renders normally.
                if (slider == null || slider.Name != "SectionsSlider")
                {
                    base.OnRender(dc);
                    return;
                }

                MainWindow mw = (MainWindow)Application.Current.MainWindow;
                var aligners = mw.MainViewModel.GetAlignersForSections();

                double distFromFinal = Maximum - Minimum;

                // Clearing first keeps the Add calls below from meeting positions left over from a
                // previous render.
                if (Arch == "Lower")
                {
                    mw.MainViewModel.LowerAligners.Clear();
                }
                else
                {
                    mw.MainViewModel.UpperAligners.Clear();
                }

                // The label counter rises only after position 0 and after aligners with positive
                // speed. For example, positions 0, 100 (speed 0, set up) and 200 (speed 2) are
                // labelled 0, * and 1.
                int alignerKey = 0;
                for (int i = 0; i <= distFromFinal; i += 100)
                {
                    var text = alignerKey.ToString(CultureInfo.InvariantCulture);
                    // Without aligner controls, the first tick reads as pre-treatment and every
                    // later tick as post-treatment.
                    if (!mw.ShowAlignerControls)
                    {
                        text = i == 0
                            ? mw.FindResource("PreTreatment").ToString()
                            : mw.FindResource("PostTreatment").ToString();
                    }

                    var formattedText = new FormattedText(
                        text.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new Typeface("Verdana"), 14, mw.TickNormalForeground);

                    if ((Arch == "Upper" && aligners.UpperArch.ContainsKey(i)) ||
                        (Arch == "Lower" && aligners.LowerArch.ContainsKey(i)) || i == 0 || !mw.Aligner)
                    {

                        if (((mw.ShowAlignerControls && Arch == "Lower" && aligners.LowerArch.ContainsKey(i) &&
                              aligners.LowerArch[i].IsSetup) || (Arch == "Upper" && aligners.UpperArch.ContainsKey(i) &&
                              aligners.UpperArch[i].IsSetup)))
                        {
                            formattedText = new FormattedText(
                        text.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new Typeface("Verdana"), 14, mw.TickAccentForeground);
                        }
                        if (i != 0)
                        {

                            // A later aligner with zero or negative speed shows an asterisk if set
                            // up. If not set up, it is skipped entirely, with no label and no map
                            // entry.
                            if (Arch == "Upper" && mw.ShowAlignerControls && aligners.UpperArch.ContainsKey(i) &&
                                aligners.UpperArch[i].Speed <= 0)
                            {
                                if(aligners.UpperArch[i].IsSetup)
                                formattedText = new FormattedText("*".ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new Typeface("Verdana"), 14, mw.TickAccentForeground);
                                else continue;
                            }
                            
                            if (Arch == "Lower" && mw.ShowAlignerControls && aligners.LowerArch.ContainsKey(i) &&
                                aligners.LowerArch[i].Speed <= 0) if (aligners.LowerArch[i].IsSetup)
                                formattedText = new FormattedText("*".ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new Typeface("Verdana"), 14, mw.TickAccentForeground);
                                else continue;
                        }

                        double left;
                        // The tick at Minimum is pinned near the left edge, and other labels are
                        // right-aligned to their tick; i/100 is integer division. Example: width
                        // 414 and range 400 give 100 px per step, so the text for i = 200 ends at
                        // 214 px.
                        if (Minimum == i)
                            left = 0 + 6;
                        else
                        {
                            left = (i/100)*((ActualWidth - 14)/(distFromFinal/100)) - formattedText.Width + 14;
                        }

                        double top = 0;
                        if (Arch == "Upper")
                        {
                            top = -8;
                        }

                        dc.DrawText(formattedText, new Point(left, top));
                        // The map stores the text actually drawn: a number, an asterisk or a
                        // caption.
                        if (Arch == "Upper")
                        {
                            if (i == 0 || (aligners.UpperArch.ContainsKey(i) && aligners.UpperArch[i].Speed > 0))
                            {
                                alignerKey++;
                            }
                            mw.MainViewModel.UpperAligners.Add(i, formattedText.Text);
                        }
                        if (Arch == "Lower")
                        {
                            if (i == 0 || (aligners.LowerArch.ContainsKey(i) && aligners.LowerArch[i].Speed > 0))
                            {
                                alignerKey++;
                            }
                            mw.MainViewModel.LowerAligners.Add(i, formattedText.Text);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }
    }
}
