// Stand-in for Mindscape.Raygun4Net (crash reporting, an outside service): keeps the user and sends nothing.
using System;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        public RaygunClient(string apiKey = null)
        {
        }

        public Messages.RaygunIdentifierMessage UserInfo { get; set; }

        public void Send(Exception exception)
        {
        }

        public void SendInBackground(Exception exception)
        {
        }
    }
}

namespace Mindscape.Raygun4Net.Messages
{
    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user)
        {
        }
    }
}
