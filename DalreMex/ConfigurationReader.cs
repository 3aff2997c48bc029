using System.Collections.Generic;
using System.Threading.Tasks;
using DalreMex.Helpers;
using Newtonsoft.Json;

namespace DalreMex
{
    /// <summary>
    /// Reads a sheet of the configuration workbook (e.g. "STAT", the tooth matrices per arch, tooth and bracket type)
    /// from the model service, one string array a row.
    /// </summary>
    public static class ConfigurationReader
    {
        public static async Task<IList<string[]>> ReadAsTable(string sheet)
        {
            using (var client = new GalronexApiHttpClient())
            {
                var response = await client.GetAsync($"/api/Configuration/ReadAsTable?sheet={sheet}");
                // Any non-success status throws HttpRequestException here rather than returning an
                // empty table.
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                // A JSON body of "null" deserializes to null, so the caller gets an empty list
                // instead.
                return JsonConvert.DeserializeObject<List<string[]>>(json) ?? new List<string[]>();
            }
        }
    }
}
