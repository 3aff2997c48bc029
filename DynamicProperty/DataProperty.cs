namespace DynamicProperty
{
    /// <summary>
    /// One named value of a SmartProperty tree; its children are in ExtendedProperties.
    /// </summary>
    public class DataProperty
    {
        private SmartProperty _extendedProperties;

        public string Name { get; set; }

        /// <summary>
        /// Alias of Name: setting either changes both.
        /// </summary>
        public string Key
        {
            get { return Name; }
            set { Name = value; }
        }

        public string Value { get; set; }

        public SmartProperty ExtendedProperties
        {
            // Created on first read, so reading never gives null; assigning null makes the next
            // read start a new empty tree.
            get { return _extendedProperties ?? (_extendedProperties = new SmartProperty()); }
            set { _extendedProperties = value; }
        }
    }
}
