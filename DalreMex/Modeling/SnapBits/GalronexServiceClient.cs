using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalreMex.Helpers;
using Newtonsoft.Json;

namespace DalreMex.Modeling.SnapBits
{
    /// <summary>
    /// Contact computations the model service does for two neighbouring teeth at a stage.
    /// </summary>
    public static class GalronexServiceClient
    {
        /// <summary>
        /// The contact points between tooth <paramref name="key"/> and its mesial (or distal) neighbour <paramref name="otherKey"/>
        /// at <paramref name="section"/>; null when the service finds the teeth collided.
        /// </summary>
        public static async Task<PenetrationContacts> PenetrationContactPositionDistal(string key, string otherKey, int section, bool mesial)
        {
            // One client per call, disposed when the request finishes.
            using (var client = new GalronexApiHttpClient())
            {
                // Keys are escaped so characters such as '&' or spaces cannot break the query; a
                // null key throws in EscapeDataString.
                var response = await client.GetAsync(String.Format("/api/tooth/PenetrationContactPositionDistal?key={0}&otherKey={1}&section={2}&mesial={3}",
                    Uri.EscapeDataString(key), Uri.EscapeDataString(otherKey), section, mesial));
                // A non-success status throws before the body is read.
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<PenetrationContacts>(await response.Content.ReadAsStringAsync());
            }
        }
    }

    public class PenetrationContacts
    {
        /// <summary>Distance at each contact point, negative where the teeth penetrate.</summary>
        public List<double> Distances { get; set; }

        /// <summary>
        /// Null or empty Distances give 0; otherwise the plain mean, so -0.2 and 0.4 give 0.1.
        /// </summary>
        public double GetAverageDistance()
        {
            return Distances == null || Distances.Count == 0 ? 0 : Distances.Average();
        }
    }
}
