/*
 * Describes a cube view as a data contract and turns it into an MDX query string. The constructor
 * gives each dimension list an empty instance, callers fill RowDims, ColumnDims and TitleDims, and
 * ToMDX reads them in a fixed order: rows, then columns, then the cube name, then titles as a
 * WHERE slicer. Only CubeName, ViewName, the two zero-suppression flags and MDX are serialized.
 * The four dimension lists are ignored by the data-contract, JavaScript and XML serializers, so a
 * deserialized view carries no dimensions.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web;
using System.Web.Script.Serialization;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// KnownType registers these dimension classes with the data-contract serializer for this
    /// contract.
    /// </summary>
    [DataContract]
    [Serializable]
    [KnownType(typeof(TM1DimensionDefn))]
    [KnownType(typeof(TM1TitleDefn))]
    [KnownType(typeof(TM1RowDefn))]
    [KnownType(typeof(TM1ColumnDefn))]
    public class TM1ViewDefn : ESBase
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public String CubeName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public String ViewName { get; set; }
        /// <summary>
        /// EmitDefaultValue true writes both suppression flags even when they are false.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = true, Order = 3)]
        public bool SuppressZerosOnRows { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = true, Order = 4)]
        public bool SuppressZerosOnColumns { get; set; }
        /// <summary>
        /// The dimension lists are excluded from all three serializers and exist only for building
        /// queries in code.
        /// </summary>
        [IgnoreDataMember]
        [ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public List<TM1DimensionDefn> CubeDimensions { get; set; }
        [IgnoreDataMember]
        [ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public List<TM1TitleDefn> TitleDims { get; set; }
        [IgnoreDataMember]
        [ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public List<TM1RowDefn> RowDims { get; set; }
        [IgnoreDataMember]
        [ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public List<TM1ColumnDefn> ColumnDims { get; set; }
        /// <summary>
        /// With no Order set, MDX is written before the ordered members by the data-contract
        /// serializer.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string MDX { get; set; }

        /// <summary>
        /// The data-contract serializer does not run this constructor, so these list instances and
        /// flag defaults apply only to views built in code.
        /// </summary>
        public TM1ViewDefn()
        {
            TitleDims = new List<TM1TitleDefn>();
            ColumnDims = new List<TM1ColumnDefn>();
            RowDims = new List<TM1RowDefn>();
            CubeDimensions = new List<TM1DimensionDefn>();
            SuppressZerosOnColumns = false;
            // A new view suppresses zeros on rows but not on columns.
            SuppressZerosOnRows = true;
        }

        /// <summary>
        /// Builds the query by string concatenation, putting names inside brackets as given.
        /// Example: one row Region with members North and South, one column with MDX
        /// {[Period].[Q1]}, cube Sales, and title Version with member Actual give: select
        /// {{[Region].[North],[Region].[South]}} on rows, {{[Period].[Q1]}} on columns from [Sales]
        /// WHERE ([Version].[Actual]).
        /// </summary>
        public virtual string ToMDX()
        {
            string mdx = "select {";
            // The count starts at 1 so that " * " goes after every row dimension but the last;
            // with three rows it goes after the first and second only.
            int count = 1;

            int columnCount;

            // Each row dimension uses the first source it has: its own MDX, then a [Name].[Subset]
            // reference, then a braced list of its non-empty members.
            foreach (TM1RowDefn tr in RowDims)
            {
                //check if includes MDX
                if (!string.IsNullOrEmpty(tr.MDX))
                {
                    mdx += tr.MDX;
                }
                else
                {
                    //check if includes a subset
                    if (!string.IsNullOrEmpty(tr.Subset))
                    {
                        mdx += "[" + tr.Name + "].[" + tr.Subset + "]";
                    }
                    else
                    {
                        //check if includes members
                        if (tr.Members != null)
                        {
                            if (tr.Members?.Count > 0)
                            {
                                mdx += "{";
                                // The counter still advances past skipped empty members, because
                                // only members written to the string reach the increment.
                                int memberCount = 1;
                                foreach (string tm in tr.Members)
                                {
                                    // Empty members are skipped; any comma left after the last
                                    // written member is trimmed before the closing brace.
                                    if (string.IsNullOrEmpty(tm))
                                        continue;
                                    mdx += "[" + tr.Name + "].[" + tm + "]";
                                    if (memberCount < tr.Members.Count)
                                        mdx += ",";
                                    memberCount++;
                                }
                                if (mdx.EndsWith(","))
                                    mdx = mdx.Remove(mdx.Length - 1, 1);
                                mdx += "}";
                            }
                        }
                    }
                }

                // " * " crosses the row dimensions into one set inside the outer braces.
                if (count < RowDims.Count)
                    mdx += " * ";
                count++;
            }

            mdx += "} on rows, ";
            mdx += "{";

            columnCount = 1;
            // Columns follow the same precedence and " * " joining as rows, with columnCount in
            // place of count.
            foreach (TM1ColumnDefn tc in ColumnDims)
            {
                //check if includes MDX
                if (!string.IsNullOrEmpty(tc.MDX))
                {
                    mdx += tc.MDX;
                }
                else
                {
                    //check if includes a subset
                    if (!string.IsNullOrEmpty(tc.Subset))
                    {
                        // The column subset string is inserted as given, with no dimension-name
                        // prefix.
                        mdx += tc.Subset;
                    }
                    else
                    {
                        //check if includes members
                        if (tc.Members != null)
                        {
                            if (tc.Members.Count > 0)
                            {
                                mdx += "{";
                                int memberCount = 1;
                                foreach (string tm in tc.Members)
                                {
                                    if (string.IsNullOrEmpty(tm))
                                        continue;
                                    mdx += "[" + tc.Name + "].[" + tm + "]";
                                    if (memberCount < tc.Members.Count)
                                        mdx += ",";
                                    memberCount++;
                                }
                                if (mdx.EndsWith(","))
                                    mdx = mdx.Remove(mdx.Length - 1, 1);
                                mdx += "}";
                            }
                        }
                    }
                }

                if (columnCount < ColumnDims.Count)
                    mdx += " * ";
                columnCount++;
            }

            mdx += "} on columns";


            // The cube name is bracketed as given; a null CubeName yields "from []".
            mdx += " from [" + CubeName + "]";

            //titles
            if (TitleDims != null)
            {
                // An empty TitleDims list adds no WHERE clause.
                if (TitleDims.Count > 0)
                {
                    mdx += " WHERE (";
                    var titleDimCount = 1;
                    foreach (TM1TitleDefn tm in TitleDims)
                    {
                        if (tm.Members != null)
                        {
                            if (tm.Members.Count > 0)
                            {
                                // Only the first member of each title dimension goes into the
                                // slicer tuple; titles whose Members list is null or empty are
                                // skipped.
                                mdx += "[" + tm.Name + "].[" + tm.Members[0] + "]";

                                if (titleDimCount < TitleDims.Count)
                                    mdx += ",";
                            }
                        }

                        titleDimCount++;
                    }

                    // Removes the comma left when the last title is skipped: titles A with member
                    // x and B with no members give "[A].[x]," and then "([A].[x])".
                    if (mdx.EndsWith(","))
                        mdx = mdx.Remove(mdx.Length - 1, 1);

                    mdx += ")";
                }
            }
            return mdx;
        }
    }
}
