/*
 * Describes one column of the QVX table and writes it as a QvxFieldHeader XML element through a
 * caller-supplied XmlWriter. This lets QvxTableHeader nest each field inside its Fields element.
 * Enum properties are written by member name, booleans through QvxDocument.QvxBoolean, and numbers
 * with ToString. An optional FieldFormat block is appended when present.
 */
namespace DrameVel
{
    using System;
    using System.Xml;



    public class QvxFieldHeader
    {
        /// <summary>
        /// The member names become the text of the FieldFormat Type element.
        /// </summary>
        public enum FieldAttrType
        {
            UNKNOWN,
            ASCII,
            INTEGER,
            REAL,
            FIX,
            MONEY,
            DATE,
            TIME,
            TIMESTAMP,
            INTERVAL
        };

        /// <summary>
        /// The explicit numbers are not written; only the member name reaches the XML, for example
        /// QVX_TEXT.
        /// </summary>
        public enum QvxFieldType
        {
            QVX_SIGNED_INTEGER = 0, // C++ char, int, long, INT8, INT16, INT32
            QVX_UNSIGNED_INTEGER = 1, // unsigned short, int, long, UINT8, UINT16, UINT32
            QVX_IEEE_REAL = 2, // float, double
            QVX_PACKED_BCD = 3, // short, int, INT8, INT16, INT32, long, long long, INT64
            QVX_BLOB = 4, // Any C++ object
            QVX_TEXT = 5
        };

        /// <summary>
        /// Like the other enums here, this is serialised by name, so renaming a member changes the
        /// XML output.
        /// </summary>
        public enum QvxFieldExtent
        {
            QVX_FIX = 0, // always the same number of bytes (padded) if shorter
            QVX_COUNTED = 1, // length specified at start of item
            QVX_ZERO_TERMINATED = 2 // ASCIIZ terminated field
        };

        public enum QvxNullRepresentation
        {
            QVX_NULL_NEVER = 0, // The field is never null (undefined)
            QVX_NULL_ZERO_LENGTH = 1, // Find nulls by looking for zero length entries
            QVX_NULL_FLAG_WITH_UNDEFINED_DATA = 2,
            QVX_NULL_FLAG_SUPPRESS_DATA = 3
        };

        public class FieldAttributes
        {
            public FieldAttrType Type { get; set; }
            public int nDec { get; set;}
            public bool UseThou { get; set; }
            public string Fmt { get; set; }
            public string Dec { get; set; }
            public string Thou { get; set; }

            /// <summary>
            /// Writes a FieldFormat element with six children in fixed order: Type, nDec, UseThou,
            /// Fmt, Dec and Thou.
            /// </summary>
            public void AddToXmlWriter(XmlWriter doc)
            {
                doc.WriteStartElement("FieldFormat");

				doc.WriteStartElement("Type");
				// Enum.GetName returns the member name, such as REAL, or null for a value outside
				// the enum.
				doc.WriteString(Enum.GetName(typeof(FieldAttrType), Type));
				doc.WriteEndElement();

				doc.WriteStartElement("nDec");
				doc.WriteString(nDec.ToString());
				doc.WriteEndElement();

				doc.WriteStartElement("UseThou");
				doc.WriteString(QvxDocument.QvxBoolean(UseThou));
				doc.WriteEndElement();

				doc.WriteStartElement("Fmt");
				doc.WriteString(Fmt.ToString());
				doc.WriteEndElement();

				doc.WriteStartElement("Dec");
				doc.WriteString(Dec);
				doc.WriteEndElement();

				doc.WriteStartElement("Thou");
				doc.WriteString(Thou.ToString());
				doc.WriteEndElement();

				doc.WriteEndElement();
			}

        }


        #region FieldHeaderAttributes

        public string FieldName { get; set; }
        public QvxFieldType Type { get; set; }
        public QvxFieldExtent Extent { get; set; }
        public QvxNullRepresentation NullRepresentation { get; set; }
        public bool BigEndian { get; set; }
        public string CodePage { get; set; } // 65001 is utf8
        public int ByteWidth { get; set; }
        public int FixPointDecimals { get; set; }
        #endregion FieldHeaderAttributes

        #region FieldAttributes

        /// <summary>
        /// Stays null unless a subclass assigns it; only then does AddToXmlWriter emit a
        /// FieldFormat block.
        /// </summary>
        protected FieldAttributes FieldFormat;

        #endregion FieldAttributes

        // constructor
        public QvxFieldHeader()
        {
            // The other properties keep their C# defaults, so a new header is QVX_SIGNED_INTEGER,
            // QVX_FIX, QVX_NULL_NEVER, not big-endian, with ByteWidth 0 and FixPointDecimals 0.
            CodePage = "65001";  // utf-8
            // FieldName starts as a tab, the same character QvxDocument.WriteRow writes in place
            // of empty values.
            FieldName = "\t";
        }

        /// <summary>
        /// The child elements are written in a fixed order, from FieldName through
        /// FixPointDecimals, and the optional format block comes last before the closing tag.
        /// </summary>
        public void AddToXmlWriter(XmlWriter doc)
        {
            doc.WriteStartElement("QvxFieldHeader");

            doc.WriteStartElement("FieldName");
            doc.WriteString(FieldName);
            doc.WriteEndElement();

            doc.WriteStartElement("Type");
            doc.WriteString(Enum.GetName(typeof(QvxFieldType), Type));
            doc.WriteEndElement();

            doc.WriteStartElement("Extent");
            doc.WriteString(Enum.GetName(typeof(QvxFieldExtent), Extent));
            doc.WriteEndElement();

            doc.WriteStartElement("NullRepresentation");
            doc.WriteString(Enum.GetName(typeof(QvxNullRepresentation), NullRepresentation));
            doc.WriteEndElement();

            doc.WriteStartElement("BigEndian");
            doc.WriteString(QvxDocument.QvxBoolean(BigEndian));
            doc.WriteEndElement();

            doc.WriteStartElement("CodePage");
            doc.WriteString(CodePage);
            doc.WriteEndElement();

            doc.WriteStartElement("ByteWidth");
            doc.WriteString(ByteWidth.ToString());
            doc.WriteEndElement();

            doc.WriteStartElement("FixPointDecimals");
            doc.WriteString(FixPointDecimals.ToString());
            doc.WriteEndElement();

            // When no format is set the FieldFormat element is left out entirely rather than
            // written empty.
            if(this.FieldFormat != null)
            {
                this.FieldFormat.AddToXmlWriter(doc);
            }

            doc.WriteEndElement();
        }
    }
}
