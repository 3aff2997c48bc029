/*
 * Describes one model of a case (its arch, type, numbering, source path or blob, and display
 * state) and holds the ModelList of visuals loaded from it. ModelVisual reads straight through to
 * that list. Clone copies every descriptive field but gives the copy an empty list of its own.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using DalreMex.ALB;
using DalreMex.Modeling;
using Microsoft.WindowsAzure.Storage.Blob;
using Modeling;

namespace DalreMex
{
    /// <summary>
    /// One model file or cloud blob of the case (an arch model of a given type, section and version)
    /// and the visuals loaded from it.
    /// </summary>
    public class TheModel : ICloneable
    {
        public enum Arches
        {
            Upper,
            Lower,
            Both,
            None,
            Maxilla,
            Mandible,
            Maxillary
        }

        public enum ModelTypes
        {
            Tooth,
            Base,
            Bracket,
            Jig,
            CustomJig,
            Root,
            TemporaryRoot,
            Print,
            PostTreatmentSetup,
            Gum,
            Alb,
            Wire,
            WirePlane,
            ToothBox,
            Middle
        }

        public static class ArchType
        {
            /// <summary>
            /// An alias: Maxilar is Arches.Upper, not Arches.Maxilla or Arches.Maxillary.
            /// </summary>
            public const Arches Maxilar = Arches.Upper;
        }

        public TheModel()
        {
            // A new model starts with an empty ModelList, full opacity and visible.
            Models = new ModelList();
            Opacity = 1;
            Visible = true;
        }

        public Arches Arch { get; set; }
        public ModelTypes ModelType { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public int Number { get; set; }
        public int Section { get; set; }
        public int Version { get; set; }
        public int SetupNumber { get; set; }

        public ModelList Models { get; set; }
        public AlbFile ALBFile { get; set; }
        /// <summary>
        /// Not stored: it reads the current Models, so it follows any replacement of that list.
        /// </summary>
        public List<GalronexVisual3D> ModelVisual => Models.Model3DVisual;

        public double Opacity { get; set; }
        public bool Visible { get; set; }
        public bool Downloaded { get; set; }
        public int DownloadOrder { get; set; }
        public bool IsReport { get; set; }
        public bool IsFromPost { get; set; }

        public Uri URI { get; set; }
        public CloudBlockBlob Blob { get; set; }
        public IDictionary<string, string> Metadata { get; set; }
        public DateTimeOffset? ModifiedDate { get; set; }
        public string RootFolder { get; set; }
        public string Occurrence { get; set; }
        public string MDL_Filename { get; set; }

        public Transform3D Transformation { get; set; }
        public Model.UnitTypes UnitType { get; set; }

        public object Clone()
        {
            // MemberwiseClone shares reference members such as Blob, Metadata, Transformation and
            // ALBFile with the original.
            var clone = (TheModel)MemberwiseClone();
            // The visuals are not shared: the copy gets a new, empty ModelList and has to load its
            // own.
            clone.Models = new ModelList();
            return clone;
        }
    }
}
