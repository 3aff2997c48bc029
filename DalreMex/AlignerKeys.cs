using System.Collections.Generic;

namespace DalreMex
{
    /// <summary>
    /// The active aligners of both arches: section → whether it is a setup stage.
    /// </summary>
    public class AlignerKeys
    {
        /// <summary>
        /// Stays null until assigned; no dictionary is created by default.
        /// </summary>
        public IDictionary<int, bool> UpperArch { get; set; }

        public IDictionary<int, bool> LowerArch { get; set; }
    }
}
