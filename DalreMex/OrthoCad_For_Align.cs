using System.IO;
using System.Linq;
using DalreMex.ALB;
using Newtonsoft.Json;

namespace DalreMex
{
    /// <summary>
    /// Prepares a saved ALB case for the OrthoCAD aligner upload: reads the case module from the ALB file
    /// and collects the points of each tooth into the teeth points the upload sends.
    /// </summary>
    public class OrthoCad_For_Align
    {
        public OrthoCad_For_Align(TeethPointsDict teethPoints, int caseId, ModelType modelType)
        {
            TeethPoints = teethPoints;
            CaseId = caseId;
            ModelType = modelType;
        }

        public TeethPointsDict TeethPoints { get; private set; }

        public int CaseId { get; private set; }

        public ModelType ModelType { get; private set; }

        public GalronexCase Module { get; private set; }

        /// <summary>The case module an ALB file holds (the same JSON LoadAlbModels reads).</summary>
        public GalronexCase GetModuleFromAlb(string albPath)
        {
            // The readers are disposed before returning, so the ALB file is not held open once the
            // module is read.
            using (var streamReader = new StreamReader(albPath))
            using (JsonReader jsonReader = new JsonTextReader(streamReader))
            {
                return new JsonSerializer().Deserialize<GalronexCase>(jsonReader);
            }
        }

        /// <summary>
        /// Takes <paramref name="module"/> as the module to upload and fills the teeth points with each file's vertices,
        /// by file index; <paramref name="clear"/> drops the points collected before.
        /// </summary>
        public void GetModuleViewer(bool clear, GalronexCase module)
        {
            Module = module;
            if (clear) TeethPoints.Clear();
            // Files without geometry are skipped and keep whatever points are already stored under
            // their index.
            foreach (var file in module.Files.Where(p => p.Geometry != null))
            {
                // Assigning by index replaces rather than appends: a later file with the same
                // index overwrites the earlier file's points.
                TeethPoints[file.Index] = file.Geometry.Positions.ToList();
            }
        }
    }
}
