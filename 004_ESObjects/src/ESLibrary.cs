/*
 * Data contract types for a named MDX expression and its list of name and value parameters, which
 * ESDimensionDefn.LibraryToMDX substitutes into the MDX.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// A named MDX library expression; %Name% in its MDX stands for a parameter.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESLibrary
    {
        public ESLibrary()
        {
            // A new library starts with an empty parameter list, but one read without that member
            // may still hold null.
            Parameters = new List<LibraryParameter>();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string MDX { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<LibraryParameter> Parameters { get; set; }
    }

    [Serializable]
    [DataContract]
    public class LibraryParameter
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Value { get; set; }
    }
}
