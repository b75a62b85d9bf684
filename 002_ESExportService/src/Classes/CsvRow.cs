/*
 * CsvRow holds one row's field values, and CsvFileWriter writes each row as a single line with the
 * fields joined by commas. A field containing a comma or quote is wrapped in quotes, with its
 * inner quotes doubled. A null or empty field is written as 0 when the table column at the same
 * position is numeric, and as nothing otherwise. After the write, the row keeps the exact text in
 * LineText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace ESExportService.Classes
{

    using System.IO;
        public class CsvRow : List<string>
        {
            public string LineText { get; set; }
        }

        /// <summary>
        /// Writes values directly to a stream with csv formatting.
        /// </summary>
        public class CsvFileWriter : StreamWriter
        {
            public CsvFileWriter(Stream stream)
                : base(stream)
            {
            }

            public CsvFileWriter(string filename)
                : base(filename)
            {
            }

            public void WriteRow(CsvRow row, ViewTable table = null)
            {
                StringBuilder builder = new StringBuilder();
                bool firstColumn = true;
                int i = 0;
                foreach (string value in row)
                {
                    // Add separator if this isn't the first value
                    if (!firstColumn)
                        builder.Append(',');
                    // Implement special handling for values that contain comma or quote
                    // Enclose in quotes and double up any double quotes
                    if (value != null && value.IndexOfAny(new[] { '"', ',' }) != -1)
                        builder.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
                    else
                    {
               

                        if (String.IsNullOrEmpty(value))
                        {
                            // Fields are matched to columns by position, so the table needs at
                            // least as many columns as the row has values. For example, the row a,
                            // empty, x with column 1 numeric is written as a,0,x.
                            if (table != null && table.Columns.ElementAt(i).MemberType == ESObjects.ESMemberType.Numeric)
                            {
                                builder.Append("0");
                            } else
                                builder.Append(value);
                        }
                        else
                            builder.Append(value);
                    }
                    firstColumn = false;
                    i++;
                }
                // The line text is stored on the row before writing, so callers can reuse what was
                // emitted.
                row.LineText = builder.ToString();

                this.WriteLine(row.LineText);
            }
        }
 
}
