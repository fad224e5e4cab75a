// Stand-in for DotSpatial.Serialization's SerializeAttribute (DotSpatial is not served): marks a
// property that is saved with the project under the given name.
using System;

namespace DotSpatial.Serialization
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class SerializeAttribute : Attribute
    {
        public SerializeAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The name the value is saved under.
        /// </summary>
        public string Name { get; private set; }
    }
}
