using System.Net;
using System.Threading.Tasks;
using DalreMex.Helpers;

namespace DalreMex
{
    /// <summary>
    /// Cloud storage of an order on the model service: the revisions saved for it (table CloudRevisions).
    /// </summary>
    public static class ConfigurationService
    {
        /// <summary>
        /// Returns the revisions stored for the order, or an empty string when it has none.
        /// </summary>
        public static async Task<string> LoadOrderCloudStorageAsync(string orderId)
        {
            using (var client = new GalronexApiHttpClient())
            {
                var response = await client.GetAsync($"/api/BigData/DynamicBigData?tablename=CloudRevisions&uniqueid={orderId}");
                // Both 404 and 204 mean the order has no stored revisions. They must be checked
                // before EnsureSuccessStatusCode, which would throw on 404.
                if (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.NoContent)
                    return "";
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync() ?? "";
            }
        }
    }
}
