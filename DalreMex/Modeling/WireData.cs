namespace DalreMex.Modeling
{
    public partial class WireData
    {
        /// <summary>
        /// The arch (Maxilla or Mandible) the wire points were saved for.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public TheModel.Arches MaxillaMandible { get; set; }
    }
}
