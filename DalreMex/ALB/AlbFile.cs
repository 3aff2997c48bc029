/*
 * Holds one file entry with a string object, an index, a parent model, object and catalog ids, and
 * geometry.
 */
using System;

namespace DalreMex.ALB
{
    public class AlbFile
    {
        public string MyObject { get; set; }

        public int Index { get; set; }

        public TheModel ParentTheModel { get; set; }

        public string ObjectId { get; set; }
        public string CatalogId { get; set; }

        public MainWindow.GalronexGeometry Geometry { get; set; }
    }
}
