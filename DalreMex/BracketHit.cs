namespace DalreMex
{
    /// <summary>
    /// The barycentric part of a ray hit on a mesh (RayMeshGeometry3DHitTestResult), kept so the point
    /// can be saved and found again on the mesh (Extensions.GetPoint3D).
    /// </summary>
    public class BracketHit
    {
        /// <summary>
        /// The hit triangle's vertex indices, paired by number with the weights below. They stay
        /// meaningful only while the mesh keeps the same positions in the same order.
        /// </summary>
        public int VertexIndex1 { get; set; }

        public int VertexIndex2 { get; set; }

        public int VertexIndex3 { get; set; }

        /// <summary>
        /// Barycentric weights of the hit point; the point is the sum of each weight times its
        /// vertex.
        /// </summary>
        public double VertexWeight1 { get; set; }

        public double VertexWeight2 { get; set; }

        public double VertexWeight3 { get; set; }
    }
}
