/*
 * Holds one attachment's placement transform, source file, starting stage and penetration value.
 */
using System.Windows.Media.Media3D;

namespace DalreMex
{
    public class AttachmentModel
    {
        public Matrix3D Transform { get; set; }

        public string File { get; set; }

        public int StartStage { get; set; }

        public double Penetration { get; set; }
    }
}
