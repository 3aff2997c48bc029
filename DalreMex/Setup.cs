/*
 * Holds one saved setup: wire info, a tooth matrix, an optional bracket matrix, the user and save
 * time, aligners keyed by number, attachments and a pontic flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace DalreMex
{
    public class Setup
    {
        public WireInfo WireInfo { get; set; }
        public Matrix3D ToothRevision { get; set; }
        public Matrix3D? BracketRevision { get; set; }
        public String UserName { get; set; }
        public DateTime SavedDate { get; set; }
        public Dictionary<int, AlignerSetup> Aligners { get; set; }
        public List<AttachmentModel> Attachments { get; set; }
        public bool Pontic { get; set;}
    }
}
