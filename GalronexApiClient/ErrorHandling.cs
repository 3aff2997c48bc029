using System;
using DalreMex;
using TorviLio;

namespace GalronexApiClient
{
    public static class ErrorHandling
    {
        /// <summary>Logs a failed call of the model service and reports it to the crash reporting.</summary>
        public static void ReportApiError(string message, Exception ex)
        {
            // Logged first, so the failure is recorded even if sending the report fails.
            GalronexLog.Instance.LogException(message, ex);
            App._client.SendInBackground(ex);
        }
    }
}
