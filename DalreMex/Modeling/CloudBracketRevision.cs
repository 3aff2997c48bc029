namespace DalreMex.Modeling {
    public class CloudBracketRevision {
        /// <summary>
        /// Matrix3D is a struct, so a revision that never sets this holds the identity transform,
        /// not null.
        /// </summary>
        public System.Windows.Media.Media3D.Matrix3D PostTreatmentTransform3D { get; set; }

        /// <summary>
        /// Keeps track of which tooth this bracket belongs to.
        /// </summary>
        public string MyTooth { get; set; }

        public int NearestWirePoint { get; set; }

        /// <summary>
        /// Null means no quadrant has been assigned.
        /// </summary>
        public Quadrant? Quadrant { get; set; }

        /// <summary>
        /// Indicates that this bracket has been removed
        /// </summary>
        public bool Removed { get; set; }

        public double Torque { get; set; }

        public DalreMex.Modifications.Bracket BracketPointsFromCloud { get; set; }
    }
}
