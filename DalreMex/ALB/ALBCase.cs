/*
 * Groups a list of AlbFile entries under an integer case id.
 */
using System.Collections.Generic;

namespace DalreMex.ALB
{
    public class GalronexCase
    {
        public List<AlbFile> Files { get; set; }

        public int CaseId { get; set; }
    }
}
