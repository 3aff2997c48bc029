using System.Windows.Media.Media3D;
using DalreMex.Extensions;
using Newtonsoft.Json;


namespace DalreMex.Modifications
{
    public class CustomJigData
    {
        public string Slot { get; set; }
        public dynamic OriginalTransform { get; set; }

        [JsonIgnore]
        public MatrixTransform3D OriginalTransformMatrix
        {
            get
            {
                var split = ((string)OriginalTransform).Split(',');
                return new MatrixTransform3D(new Matrix3D(double.Parse(split[0]), double.Parse(split[1]), double.Parse(split[2]), double.Parse(split[3]), double.Parse(split[4]), double.Parse(split[5]), double.Parse(split[6]), double.Parse(split[7]), double.Parse(split[8]), double.Parse(split[9]), double.Parse(split[10]), double.Parse(split[11]), double.Parse(split[12]), double.Parse(split[13]), double.Parse(split[14]), double.Parse(split[15])));
            }
        }
    }
}
