/*
 * Immutable name–value pair: the constructor sets both strings once and the setters are private.
 */
namespace GarveNo.Xrm.Configuration.Extension.Models
{
    public class ConfigurationEntry
    {
        public string Name { get; private set; }

        public string Value { get; private set; }

        public ConfigurationEntry(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
