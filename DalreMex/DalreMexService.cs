using DalreMex.WCFService;

namespace DalreMex
{
    /// <summary>
    /// The media service of the 3DViewer variant; its endpoint is in App.config.
    /// </summary>
    public static class DalreMexService
    {
        public static DalreMexServiceClient GetClient()
        {
            // Each call opens a new client, which the caller must close or dispose.
            return new DalreMexServiceClient();
        }
    }
}
