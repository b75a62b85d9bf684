/*
 * Holds one name and value pair, marked for both runtime serialization and data-contract
 * serialization.
 */
using System;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// A name and value pair that serializes (unlike Tuple).
    /// </summary>
    [Serializable]
    [DataContract]
    public class SerializableTuple
    {
        public SerializableTuple() { }

        public SerializableTuple(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Neither member is required on read, and a null Name or Value is left out of the output
        /// instead of being written as nil.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public object Value { get; set; }
    }
}
