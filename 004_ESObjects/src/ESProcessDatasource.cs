/*
 * Data contracts that describe a process's input and settings. ESProcessDatasource holds the
 * details for each kind of source together with its column list. ESProcessColumn describes one
 * column, ESProcessParameter describes one parameter, and ESProcessWizardData holds free-form name
 * and value pairs. Most members use EmitDefaultValue = false, so nulls, zeros, false and the enum
 * zero value are left out of the XML and come back as those same defaults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// Where a process reads its records: a file, an ODBC query, a cube view or a subset, and
    /// the variables (Columns) it reads them into.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESProcessDatasource
    {
        /// <summary>
        /// Only a newly constructed object gets these values. DataContractSerializer skips
        /// constructors, so a deserialized datasource keeps only what the XML holds, and Columns
        /// stays null if its element is absent.
        /// </summary>
        public ESProcessDatasource()
        {
            Type = ESProcessDatasourceType.None;
            Columns = new List<ESProcessColumn>();
        }

        /// <summary>
        /// Omitted from the XML when it holds the enum's zero value, which is also what an absent
        /// element reads back as.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public ESProcessDatasourceType Type { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Name { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Source { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Filename { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string LocalFilename { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Location { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string DelimiterType { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Delimiter { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Quote { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string DecimalSeparator { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string ThousandsSeparator { get; set; }
        /// <summary>
        /// Zero is not written, and a missing element reads as zero, so zero and absent cannot be
        /// told apart; the same holds for Unicode with false.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public int HeaderRecords { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public bool Unicode { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string DSN { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Server { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Provider { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Catalog { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Username { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Password { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Query { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Cube { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string View { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Dimension { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Subset { get; set; }
        /// <summary>
        /// Written only when not null; an empty list is still written as an empty element.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public List<ESProcessColumn> Columns { get; set; }
    }

    /// <summary>
    /// A variable of a process's data source.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESProcessColumn
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public int Index { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Name { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public ESProcessVarType Type { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public ESProcessColType ColType { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public int Position { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public int VarPosition { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public int Length { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string VarFormula { get; set; }
        /// <summary>
        /// No constructor creates this list, so it is null on a new column until assigned, and it
        /// loads as null when it was null at save time.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public List<SerializableTuple> AdditionalValues { get; set; }
    }

    /// <summary>
    /// A parameter of a process; IncludeInWebMethod makes it a parameter of the published web
    /// method, under WebMethodName when that is set.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESProcessParameter
    {
        /// <summary>
        /// Deserialization bypasses this constructor, so the true default reaches only objects
        /// built in code.
        /// </summary>
        public ESProcessParameter()
        {
            IncludeInWebMethod = true;
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string ID { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Name { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public ESProcessParameterType Type { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Default { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string Prompt { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)] public string WebMethodName { get; set; }
        /// <summary>
        /// EmitDefaultValue = true makes false get written too, so a cleared flag survives a save
        /// and load. If the element is absent from a file, it reads as false, not true.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = true)] public bool IncludeInWebMethod { get; set; }
    }

    /// <summary>
    /// The process wizard's settings, kept as name and value pairs.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ESProcessWizardData
    {
        /// <summary>
        /// A deserialized object keeps AdditionalValues null when the XML lacks the element,
        /// because this constructor does not run then.
        /// </summary>
        public ESProcessWizardData()
        {
            AdditionalValues = new List<SerializableTuple>();
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<SerializableTuple> AdditionalValues { get; set; }
    }
}
