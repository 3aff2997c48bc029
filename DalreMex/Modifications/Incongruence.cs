using System.Collections.Generic;

namespace DalreMex.Modifications
{
    /// <summary>
    /// A bracket position set by hand for a range of stages (InitSection up to EndSection), as the model service keeps it
    /// in Bracket.ManualApplyIncongruences.
    /// </summary>
    public class Incongruence
    {
        public int? InitSection { get; set; }

        public int? EndSection { get; set; }

        public string CatalogNumber { get; set; }

        public List<MarkerPoint> MarkerPoints { get; set; }

        /// <summary>The bracket as it stands over this range, in the form the model service takes.</summary>
        public Bracket GetDto()
        {
            // Only CatalogNumber and MarkerPoints carry over. The section bounds are dropped, and
            // the list is shared rather than copied.
            return new Bracket { CatalogNumber = CatalogNumber, MarkerPoints = MarkerPoints };
        }
    }
}
