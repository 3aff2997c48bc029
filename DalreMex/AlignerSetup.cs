/*
 * Holds aligner settings: a transform matrix, a speed with its maximum, a setup flag, and rotation
 * and translation limits plus a multiplier that only same-assembly code can set.
 */
using System.Windows.Media.Media3D;

namespace DalreMex
{
    public class AlignerSetup
    {
        public Matrix3D Aligner { get; set; }
        public double Speed { get; set; }
        public bool IsSetup { get; set; }
        public double MaxSpeed { get; set; }
        public double MaxRotationAngulationSpeed { get; internal set; }
        public double MaxTranslationSpeed { get; internal set; }
        public double TranslationMultiplyer { get; internal set; }
    }
}
