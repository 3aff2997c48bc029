/*
 * Records a gum point's index, distance, tooth index and edge points for JSON. The view model,
 * tooth visual, post-treatment transform and percentage are left out of JSON. The tooth visual is
 * looked up lazily by matching ToothIndex against ToothIdIndex and is then cached.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    public class GumPoint
    {
        [JsonIgnore]
        ToothGalronexVisual3D _toothGalronexVisual3D = null;

        [JsonIgnore]
        public MainViewModel MainViewModel { get; set; }

        [JsonIgnore]
        ToothGalronexVisual3D ToothGalronexVisual3D
        {
            get
            {
                if (_toothGalronexVisual3D == null)
                {
                    // First throws when no tooth visual has a matching ToothIdIndex, and a null
                    // MainViewModel fails here as well.
                    _toothGalronexVisual3D = MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().First(p => p.ToothIdIndex == ToothIndex);
                }

                return _toothGalronexVisual3D;
            }
            set
            {
                _toothGalronexVisual3D = value;
            }
        }

        public List<Point3D> EdgePoints { get; set; }

        public ToothGalronexVisual3D GetToothGalronexVisual3D(MainViewModel mvm)
        {
            // The view model is filled in only when none is set, so an earlier one wins and mvm is
            // ignored.
            if (MainViewModel == null)
            {
                MainViewModel = mvm;
            }

            return ToothGalronexVisual3D;
        }
        [JsonIgnore]
        public Transform3D PostTreatmentTransform {get;set;}
        public int Index { get; set; }
        public double Distance { get; set; }
        [JsonIgnore]
        public double Percentage { get; set; }
        public int ToothIndex { get; set; }
    }
}
