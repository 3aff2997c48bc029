using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DynamicProperty
{
    /// <summary>
    /// A tree of named string properties (the case "extras": revisions, transformations).
    /// Reading a name that is not there creates it, so a whole path can be written at once.
    /// </summary>
    public class SmartProperty : IEnumerable<DataProperty>
    {
        private List<DataProperty> _properties = new List<DataProperty>();

        public List<DataProperty> Properties
        {
            get { return _properties; }
            // Null is replaced by an empty list, so lookups and enumeration never meet a null
            // list.
            set { _properties = value ?? new List<DataProperty>(); }
        }

        public DataProperty this[string name]
        {
            get
            {
                // Add does not check names, so with duplicates only the first is found.
                var property = _properties.FirstOrDefault(p => p.Name == name);
                // A mere lookup of a missing name appends it, raising Count.
                if (property == null)
                {
                    property = new DataProperty { Name = name };
                    _properties.Add(property);
                }
                return property;
            }
        }

        public int Count
        {
            get { return _properties.Count; }
        }

        public void Add(DataProperty property)
        {
            _properties.Add(property);
        }

        public IEnumerator<DataProperty> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
