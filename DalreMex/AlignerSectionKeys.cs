using System.Collections.Generic;

namespace DalreMex
{
    /// <summary>
    /// The sections of both arches (MainViewModel.GetAlignersForSections), and the stages to export.
    /// </summary>
    public class AlignerSectionKeys
    {
        public Dictionary<int, AlignerSection> UpperArch { get; set; }

        public Dictionary<int, AlignerSection> LowerArch { get; set; }

        /// <summary>
        /// Stage numbers to export. Like both arch maps, it stays null until assigned.
        /// </summary>
        public List<int> FromTeethList { get; set; }
    }
}
