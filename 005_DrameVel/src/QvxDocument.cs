/*
 * Builds a QVX table in memory and writes it to a stream as three parts: an XML header from
 * QvxTableHeader, a short separator, and then every row as ASCII fields, each followed by a zero
 * byte. Add field headers before rows, because AddDataRow checks each row's length against the
 * current column count. File output runs in three steps: BeginWriteQvxFile, then row writing, then
 * EndWriteQvxFile, which records the length and closes the stream. WriteQvxFile chains these steps
 * for the stored rows.
 */
namespace DrameVel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
    using System.IO;


    // QVX Document Container
    // What we do here is create the complete QVX (xml header stream + ASCIIZ data
    // with a \0 after each field).
    public class QvxDocument
    {
        // ASCII encoder
        private static ASCIIEncoding ENC = new ASCIIEncoding();

        // QVX File
        public string QvxFilePath { get; set; }

        /// <summary>
        /// EndWriteQvxFile sets this from the stream length just before closing, so it holds the
        /// byte count of the last file written.
        /// </summary>
        public double QvxFileLength { get; set; }

        public static string QvxBoolean(bool bVal)
        {
            // Gives the lowercase text used for every boolean element in the XML header.
            return bVal ? "true" : "false"; 
        }

        // Data table
        protected QvxTableHeader TableHeader { get; private set; }
        public List<QvxRow> DataRows = new List<QvxRow>();

        // Constructor, name the table
        public QvxDocument(string sName = "Table_Name")
        {
            TableHeader = new QvxTableHeader(sName);
        }


        // add data
        public void AddFieldHeader(QvxFieldHeader fh)
        {
            TableHeader.AddField(fh);
        }

        /// <summary>
        /// The row must have exactly as many values as there are columns, so a two-value row
        /// against three field headers throws.
        /// </summary>
        protected void _IsColumnValid(int nCol)
        {
            if (this.ColumnCount() != nCol)
            {
                throw new NotImplementedException();
            }
        }

        protected void _IsColumnIndexValid(int nCol)
        {
            if (nCol < 0 || nCol >= this.ColumnCount())
            {
                throw new ArgumentOutOfRangeException("nCol");
            }
        }

        public int AddDataRow(QvxRow row)
        {
            _IsColumnValid(row.Count);
            DataRows.Add(row);
            // Returns the zero-based index of the new row, so the first row added returns 0.
            return DataRows.Count - 1;
        }

        // Memory based output
        public void WriteQvxMemory(MemoryStream stream)
        {
            // The XmlWriter in CreateXml leaves the stream open, so the separator and rows follow
            // the header in the same stream.
            TableHeader.CreateXml(stream);
            WriteDataSegmentHeader(stream);
            WriteDataSegment(stream);
            stream.Flush();
        }

        // else file based output
        public void WriteQvxFile(string sPath)
        {
            System.IO.FileStream fileOut = this.BeginWriteQvxFile(sPath);
            this.WriteDataSegment(fileOut);
            EndWriteQvxFile(fileOut);
        }

        public System.IO.FileStream BeginWriteQvxFile(string sPath)
        {
			this.QvxFilePath = sPath;
            
            System.IO.FileStream fileOut = null;
            try
            {
                // FileMode.Create replaces any existing file at the path, truncating it.
                fileOut = new System.IO.FileStream(sPath, System.IO.FileMode.Create);
                this.TableHeader.CreateXml(fileOut);
                this.WriteDataSegmentHeader(fileOut);
            }
            catch(Exception)
            {
                // On failure the partly written file stream is disposed and the original exception
                // is rethrown, so the caller never gets a stream back.
                try
                {
                  if(fileOut != null)
                  {
                      fileOut.Dispose();
                      fileOut = null;
                  }
                }
                catch
                { 
                    // don't care, we already have a good idea what's going on
                }
                throw;
            }
            // The returned stream sits just after the header and separator, ready for WriteRow
            // calls, and must later be passed to EndWriteQvxFile.
            return fileOut;
        }

        public int ColumnCount()
        {
            return this.TableHeader.FieldCount();
        }

        public string ColumnName(int nCol)
        {
            _IsColumnIndexValid(nCol);

            return this.TableHeader.Fields[nCol].FieldName;
        }

        public QvxFieldHeader Column(int nCol)
        {
            _IsColumnIndexValid(nCol);
            return this.TableHeader.Fields[nCol];
        }

        public void WriteDataSegmentHeader(Stream stream)
        {
            // ensure a newline
            stream.Write(ENC.GetBytes(Environment.NewLine), 0, Environment.NewLine.Length);

            // With UsesSeparatorByte set, two zero bytes follow the newline; otherwise one.
            if (this.TableHeader.UsesSeparatorByte)
            {
                stream.WriteByte(0x00);
            }
            
            stream.WriteByte(0x00);
        }

        public void WriteDataSegment(Stream stream)
        {
            foreach (QvxRow row in this.DataRows)
            {
                this.WriteRow(stream, row);
            }
        }

        // write out a row
        public void WriteRow(Stream stream, QvxRow row)
        {
            if (stream != null)
            {
                foreach (string sVal in row)
                {
                    string sWrite = sVal;
                    // Empty values are written as a single tab, so "" becomes a tab byte followed
                    // by a zero byte.
                    if (sWrite.Length < 1)
                    {
                        sWrite = "\t";
                    }

                    // ASCIIEncoding yields one byte per character, so sWrite.Length is also the
                    // byte count written.
                    stream.Write(ENC.GetBytes(sWrite), 0, sWrite.Length);
                    stream.WriteByte(0x00);
                }
            }
        }

        public void EndWriteQvxFile(Stream stream)
        {
            if (stream != null)
            {
                // The length is read before closing because a closed FileStream no longer reports
                // it.
                this.QvxFileLength = stream.Length;

                stream.Flush();
                stream.Close();
            }
        }

    }
}
