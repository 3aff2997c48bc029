/*
 * Data-contract type for named wire data: upper and lower arch wires, one value set, and
 * string-keyed setups, each property serialized as a data member.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace DalreMex.Modeling
{
    [DataContract]
    public partial class WireData
    {
        [DataMember]
        public ArchWireData UpperWire { get; set; }

        [DataMember]
        public ArchWireData LowerWire { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ArchWireData WireDataValues { get; set; }

        [DataMember]
        public IDictionary<string, ArchWireData> SetupList { get; set; }
    }
}
