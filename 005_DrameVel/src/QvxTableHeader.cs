/*
 * Holds table-level QVX metadata and the list of field headers, and serialises them as an indented
 * QvxTableHeader XML document into a stream. QvxDocument calls CreateXml first and then writes its
 * binary separator and row data after the XML in the same stream.
 */
namespace DrameVel
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.IO;

    // This class creates the XML Header for the QVX file
    public class QvxTableHeader
    {
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public string CreateUtcTime { get; set; }
        public string TableName { get; set; }
        public bool UsesSeparatorByte { get; set; }
        public int BlockSize { get; set; }

        // Get the number of fields
        public int FieldCount()
        {
            return this.Fields.Count;
        }

        // List of fields
        public List<QvxFieldHeader> Fields = new List<QvxFieldHeader>();

        // constructor
        public QvxTableHeader(string sTableName = "")
        {
            MajorVersion = 1;
            MinorVersion = 0;
            // The timestamp is captured once at construction, so every CreateXml call on this
            // instance writes the same time.
            CreateUtcTime = DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss");
            TableName = sTableName;
            UsesSeparatorByte = false;
            BlockSize = 0;
        }

        // add a field
        public int AddField(QvxFieldHeader fld)
        {
            Fields.Add(fld);
            // Returns the zero-based position of the added field, so the first field gets 0.
            return Fields.Count - 1;
        }

        // Create the XML document and optionally write it to a stream
        public void CreateXml(Stream stream=null)
        {
            XmlWriterSettings set = new XmlWriterSettings();
            set.Indent = true;

            // create a memory stream if none given
            if(stream == null)
            {
                stream = new MemoryStream();
            }

            XmlWriter doc = XmlWriter.Create(stream, set);
            // Passing true marks the document as standalone in the XML declaration.
            doc.WriteStartDocument(true);

            doc.WriteStartElement("QvxTableHeader");

            doc.WriteStartElement("MajorVersion");
            doc.WriteString(MajorVersion.ToString());
            doc.WriteEndElement();

            doc.WriteStartElement("MinorVersion");
            doc.WriteString(MinorVersion.ToString());
            doc.WriteEndElement();

            doc.WriteStartElement("CreateUtcTime");
            doc.WriteString(CreateUtcTime);
            doc.WriteEndElement();
            
            doc.WriteStartElement("TableName");
            doc.WriteString(TableName);
            doc.WriteEndElement();

            doc.WriteStartElement("UsesSeparatorByte");
            doc.WriteString(QvxDocument.QvxBoolean(UsesSeparatorByte));
            doc.WriteEndElement();

            doc.WriteStartElement("BlockSize");
            doc.WriteString(BlockSize.ToString());
            doc.WriteEndElement();

            // Now write the fields items
            doc.WriteStartElement("Fields");
            foreach(QvxFieldHeader field in Fields)
            {
                // Each field writes its own element, so the Fields element lists them in the order
                // AddField received them.
                field.AddToXmlWriter(doc);
            }

            doc.WriteEndElement();
            doc.WriteEndElement();

            doc.WriteEndDocument();

            // Closing the writer flushes the buffered XML; CloseOutput defaults to false, so the
            // underlying stream stays open for the data that follows.
            doc.Close();
        }

    }
}
