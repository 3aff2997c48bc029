/*
 * Data holder for one tooth's state: tooth id and index, post-treatment matrix, aligner setups
 * keyed by integer, extraction and pontic flags, optional axis matrix, attachments and stripper
 * data.
 */
using DalreMex.Aligners;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    public class CloudToothRevision
    {
        public string ToothId { get; set; }
        public int ToothIdIndex { get; set; }
        public Matrix3D PostTreatmentTransform3D { get; set; }
        public Dictionary<int, AlignerSetup> Aligners { get; set; }
        public bool Extracted { get; set; }
        public Matrix3D? AxisTransformation { get; set; }
        public List<AttachmentModel> Attachments { get; set; }
        public bool IsPontic { get; set; }
        public List<StripperData> Strippers { get; set; }
    }
}
