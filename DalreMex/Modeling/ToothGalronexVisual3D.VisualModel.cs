using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using DalreMex.Extensions;

namespace DalreMex.Modeling
{
    public partial class ToothGalronexVisual3D
    {
        /// <summary>
        /// The centre of the arch the tooth belongs to: the same for every tooth of the arch.
        /// </summary>
        public Point3D CenterPoint => ArchTeeth.Select(p => p.Content.Bounds).Aggregate(Rect3D.Union).GetCenter();

        public string ToothAxisPath { get; set; }

        /// <summary>
        /// Measures the penetration into the mesial neighbour at the current section, off the UI thread.
        /// </summary>
        public async Task BackgroundCalcPenetrationDepth()
        {
            // Reads the section current at the moment of the call, so the result follows whatever
            // section the view model holds then.
            await CalculateMesialDistalOcclusion(MainViewModel.ModelStatus.Section, true);
        }

        /// <summary>
        /// Places the model given for each tooth where that tooth stands now.
        /// </summary>
        public static void ApplyToVisualModels(IEnumerable<KeyValuePair<int, ToothGalronexVisual3D>> teeth, Func<ToothGalronexVisual3D, GeometryModel3D> modelOf)
        {
            // Only the transform is replaced, never the geometry; an empty sequence changes
            // nothing.
            foreach (var tooth in teeth)
                modelOf(tooth.Value).Transform = tooth.Value.Transform;
        }
    }
}
