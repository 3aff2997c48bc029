/*
 * Gathers every bracket visual in the main window's scene whose API bracket points carry manually
 * applied incongruences, pairs each with its tooth id, and posts that list as JSON to the
 * AttachmentIncongruences big-data table under the patient's case id.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows;
using DalreMex;
using DalreMex.Helpers;
using GalronexApiClient;
using Newtonsoft.Json;
using DalreMex.Modeling;

namespace ModelApi.Model
{
    public static class ModelAligner
    {
        /// <summary>
        /// Saves the incongruences set by hand on the attachments (brackets) of the patient's case to the model service.
        /// </summary>
        public static void SaveAttachmentIncongruences(Patient patient)
        {
            // The application's main window must be a MainWindow, or this cast throws
            // InvalidCastException.
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            // Brackets without API points or without manual incongruences are dropped; if none
            // remain, an empty JSON array is still posted.
            var incongruences = mainWindow.MainViewModel.AllVisuals.OfType<BracketGalronexVisual3D>()
                .Where(p => p.BracketPointsFromApi != null && p.BracketPointsFromApi.ManualApplyIncongruences != null)
                .Select(p => new { p.MyTooth.ToothId, p.BracketPointsFromApi.ManualApplyIncongruences })
                .ToList();
            using (var client = new GalronexApiHttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(incongruences), Encoding.UTF8, "application/json");
                // .Result waits for the response, and a non-success status throws
                // HttpRequestException.
                client.PostAsync($"/api/BigData/DynamicBigData?tablename=AttachmentIncongruences&uniqueid={patient.CaseId}", content)
                    .Result.EnsureSuccessStatusCode();
            }
        }
    }
}
