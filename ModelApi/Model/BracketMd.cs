using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using DalreMex.Helpers;
using DalreMex.Modifications;
using Newtonsoft.Json;

namespace ModelApi.Model
{
    /// <summary>
    /// A bracket on the aligner model of one tooth and stage (identified by DataApi.GetAlignerTransformationId).
    /// </summary>
    public class BracketMd
    {
        public BracketMd(Bracket bracket, string alignerTransformationId)
        {
            Bracket = bracket;
            AlignerTransformationId = alignerTransformationId;
        }

        public Bracket Bracket { get; private set; }

        public string AlignerTransformationId { get; private set; }

        /// <summary>Sends the bracket to the model service to be printed on that aligner model in the given colour.</summary>
        public async Task PrintIncongruenceAsync(SolidColorBrush brush)
        {
            // A null brush sends Color as null; otherwise WPF writes the colour as #AARRGGBB text,
            // so opaque red goes as #FFFF0000.
            var data = new { AlignerTransformationId, Bracket, Color = brush == null ? null : brush.Color.ToString() };
            using (var client = new GalronexApiHttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                var response = await client.PostAsync($"/api/BigData/DynamicBigData?tablename=PrintIncongruences&uniqueid={AlignerTransformationId}", content);
                // A non-success status throws HttpRequestException here, so the awaiting caller
                // sees the failure as an exception.
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
