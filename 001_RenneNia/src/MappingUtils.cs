/*
 * Converts cell values held as text into typed values for reading, and into text, numbers or OLE
 * Automation dates for writing back. GetFormattedValue is the main entry: it branches first on the
 * mapping data type, then on the output or writeback format type. In writeback mode it often hands
 * a partly parsed value to ConvertToWritebackValue. Helpers for boolean text, boolean formatting
 * and numeric expression parsing are shared across these branches. The class keeps no state, so
 * calls can come in any order, and failures inside GetFormattedValue are rethrown as an Exception
 * naming the value and the column.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Data;
using System.Web.Script.Serialization;
using System.Xml.XPath;
using System.Runtime.Serialization.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Globalization;
using System.Windows;
using System.Web.UI.WebControls;
using Newtonsoft.Json;



namespace RenneNia
{
    /// <summary>
    /// Utility methods for handling cube mapping operations
    /// </summary>
    public class MappingUtils
    {

        
        /// <summary>
        /// Formats a boolean value using a format string
        /// </summary>
        /// <param name="format">Format string in format "TrueValue,FalseValue"</param>
        /// <param name="value">Boolean value to format</param>
        /// <returns>Formatted string representation of the boolean value</returns>
        /// <remarks>
        /// Example format strings:
        /// - "Yes,No" - returns "Yes" for true, "No" for false
        /// - "1,0" - returns "1" for true, "0" for false
        /// - "True,False" - returns "True" for true, "False" for false
        /// </remarks>
        private static string FormatBoolean(string format, bool value)
        {
            // A null or empty format falls back to bool.ToString, giving "True" or "False".
            if (string.IsNullOrEmpty(format))
            {
                return value.ToString();
            }

            // The first part is the text for true and the second the text for false, so "Yes,No"
            // with false returns "No".
            string[] strFormat = format.Split(',');

            // Any other part count, such as "Yes" or "A,B,C", falls back to "True"/"False". "Yes,"
            // still splits into two parts, so false returns an empty string.
            if (strFormat.Length == 2)
            {
                if (!value)
                {
                    return strFormat[1];
                }
                else
                {
                    return strFormat[0];
                }
            }
            else
            {
                return value.ToString();
            }
        }
        
        /// <summary>
        /// Parses a string value to double with the current culture
        /// </summary>
        /// <param name="strValue">String value to parse</param>
        /// <returns>Double value parsed with the current culture</returns>
        /// <remarks>
        /// Uses DataTable.Compute for arithmetic expression evaluation (e.g., "2*3+1")
        /// </remarks>
        private static double ParseNumericOrThrow(string strValue)
        {
            try
            {
                // Inicjalizacja DataTable do obliczeń matematycznych (np. wyrażenia typu "2*3+1")
                DataTable dt = new DataTable();
                dt.Locale = CultureInfo.CurrentCulture;

                // Commas become dots first, so "1,5" is evaluated as 1.5 instead of failing.
                // DataTable.Compute evaluates the text as an expression, so "2*3+1" yields 7. Its
                // result is turned back into text and parsed with the current culture.
                if (double.TryParse(dt.Compute(strValue.Replace(",", "."), "").ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out double dValue))
                {
                    // NaN or infinite results are replaced by 0 instead of being rejected.
                    if (double.IsNaN(dValue) || double.IsInfinity(dValue))
                    {
                        dValue = 0;
                    }
                    return dValue;
                }
                else
                {
                    // The catch just below replaces this with a message that carries the input
                    // text.
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                // Every failure ends here, including expression errors from Compute and a null
                // input. Only the input text is kept in the message, not the inner exception.
                throw new Exception("Unable to convert value [" + strValue + "] to numeric type.");
            }
        }
        
        
        /// <summary>
        /// Converts object value to writeback value based on target TM1 type and format
        /// </summary>
        /// <param name="oValue">Original value as object (bool/double/DateTime/string)</param>
        /// <param name="tm1Type">Target TM1 data type (string, numeric, or other)</param>
        /// <param name="formatType">Writeback format type (bool, date, string)</param>
        /// <param name="format">Optional format string for writeback conversion</param>
        /// <returns>Converted value suitable for TM1 writeback</returns>
        /// <remarks>
        /// Performs type-specific conversions:
        /// - String type: formats boolean/date using provided format string
        /// - Numeric type: returns 1/0 for boolean
        /// - Mixed type: converts string input to target type
        /// </remarks>
        private static object ConvertToWritebackValue(object oValue, string tm1Type, string formatType, string format)
        {

            // A null format type is treated as empty, so it reaches the default branch below.
            if (formatType == null)
            {
                formatType = "";
            }

            // The format type is lower-cased, so "Bool" and "BOOL" match the same case.
            switch (formatType.ToLower())
            {
                case "bool":
                case "boolean":
                case "boolcustom":
                    {
                        bool dValue = false;
                        // A double counts as true only when positive: 0.5 gives true, while 0 or
                        // -1 give false.
                        if (oValue.GetType() == typeof(double))
                        {
                            dValue = (double)oValue > 0;
                        }
                        else
                        {
                            if (oValue.GetType() == typeof(bool))
                            {
                                bool bValue = (bool)oValue;
                                dValue = bValue;
                            }
                            else if (oValue.GetType() == typeof(string) && !string.IsNullOrEmpty(format) && format.Contains(oValue.ToString()) == false)
                            {
                                return oValue.ToString();
                            }
                            else if (oValue.GetType() == typeof(string))
                            {
                                // Without a two-part format the general text rules apply. With
                                // one, only an exact match of the first part is true, so "No" or
                                // "yes" give false under "Yes,No".
                                if (string.IsNullOrEmpty(format) || format.Split(',').Length != 2)
                                {
                                    dValue = StringToBooleanDefault(oValue.ToString());
                                }
                                else
                                {
                                    dValue = format.Split(',')[0] == oValue.ToString();
                                }
                            }
                        }
                        // Input of any other type, such as DateTime, leaves the flag false. The
                        // tm1Type check is case-sensitive. A string target gets formatted text;
                        // any other target gets the int 1 or 0, not a double.
                        if (tm1Type == "string")
                        {
                            return FormatBoolean(format, dValue);
                        }
                        else
                        {
                            return dValue ? 1 : 0;
                        }
                    }
                case "date":
                case "datetime":
                case "datecustom":
                    {
                        //TM1 stores dates as doubles
                        DateTime dtmValue = DateTime.MaxValue;
                        // A double is read as an OLE Automation date. Input of any other type
                        // keeps the starting value DateTime.MaxValue.
                        if (oValue.GetType() == typeof(double))
                        {
                            dtmValue = DateTime.FromOADate((double)oValue);
                        }
                        else if (oValue.GetType() == typeof(string))
                        {
                            if (DateTime.TryParse(oValue.ToString(), out DateTime dt))
                            {
                                dtmValue = dt;
                            }
                            else
                            {
                                // Text that does not parse as a date returns the int 0 rather than
                                // throwing, for either target type.
                                return 0;
                            }
                        }
                        else if (oValue.GetType() == typeof(DateTime))
                        {
                            dtmValue = (DateTime)oValue;
                        }

                        // A string target gets text, using format as a custom date pattern when
                        // given, otherwise the current culture's default. Any other target gets
                        // the OLE Automation double.
                        if (tm1Type == "string")
                        {
                            if (!string.IsNullOrEmpty(format))
                            {
                                return dtmValue.ToString(format);
                            }
                            else
                            {
                                return dtmValue.ToString();
                            }
                        }
                        else
                        {
                            return dtmValue.ToOADate();
                        }
                    }
                // For other format types, a "numeric" target gets the value evaluated as a number,
                // which may throw; anything else gets ToString.
                default:
                    {
                        if (tm1Type == "numeric")
                        {
                            return ParseNumericOrThrow(oValue.ToString());
                        }
                        else
                        {
                            return oValue.ToString();
                        }
                    }

            }

        }
        /// <summary>
        /// Converts string value to boolean using "anything but false is true" logic
        /// </summary>
        /// <param name="strValue">String value to convert</param>
        /// <returns>True for any value except: empty, 0, false, null, undefined, f, no, n</returns>
        private static bool StringToBooleanDefault(string strValue)
        {
            bool boolResult = false;
            // Null or empty text is false.
            if (string.IsNullOrEmpty(strValue))
            {
                return boolResult;
            }
            // Lower-casing makes the match case-insensitive, so "NO" and "No" are both false.
            string strNormalized = strValue.ToLower();
            switch (strNormalized)
            {
                case "0":
                case "false":
                case "null":
                case "undefined":
                case "f":
                case "no":
                case "n":
                    boolResult = false;
                    break;
                case "1":
                case "true":
                case "t":
                case "yes":
                case "y":
                    boolResult = true;
                    break;
                // Unlisted text such as "maybe" is true, the same as the listed true tokens.
                default:
                    boolResult = true;
                    break;
            }
            return boolResult;
        }

        /// <summary>
        /// Converts string value to boolean based on target TM1 data type
        /// </summary>
        /// <param name="strValue">String value to convert</param>
        /// <param name="tm1Type">Target TM1 data type</param>
        /// <param name="format">Format string (unused in current implementation)</param>
        /// <returns>Boolean representation of the input value</returns>
        /// <remarks>
        /// For string type: uses special conversion (empty, 0, false, null, undefined, f, no, n = false; everything else = true)
        /// For numeric type: parses as double and returns value > 0
        /// </remarks>
        public static bool StringToBoolean(string strValue, string tm1Type, string format)
        {
            bool boolResult = false;
            // Unlike the other checks in this class, this one is case-insensitive. tm1Type must
            // not be null here, since ToLower would throw; GetFormattedValue replaces null before
            // any call it makes.
            if (tm1Type.ToLower() == "string")
            {
                boolResult = StringToBooleanDefault(strValue);
            }
            else if (double.TryParse(strValue, out double dValue))
            {
                // For any non-string type the text is parsed as a number with the current culture.
                // "2" gives true, while "0", "-1" and unparseable text such as "abc" give false.
                boolResult = dValue > 0;
            }
            return boolResult;
        }

        /// <summary>
        /// Converts string value to formatted value for TM1 cube operations based on mapping data type and output format
        /// </summary>
        /// <param name="strValue">String value to convert to appropriate data type</param>
        /// <param name="mappingDataType">Target TM1 data type (string, numeric, boolean, bool, date, datetime)</param>
        /// <param name="tm1Type">Source TM1 data type for conversion logic</param>
        /// <param name="outputFormat">Format string for output conversion (e.g., "Yes,No" for boolean, date format strings)</param>
        /// <param name="outputFormatType">Type of output format (bool, boolean, boolcustom, date, datetime, datecustom)</param>
        /// <param name="writebackFormat">Format string for writeback operations</param>
        /// <param name="writebackFormatType">Type of writeback format (bool, boolean, boolcustom, date, datetime, datecustom)</param>
        /// <param name="columnName">Column name used for error reporting during conversion</param>
        /// <param name="writebackMode">Flag indicating whether to use writeback or output format (default: false)</param>
        /// <returns>Formatted value as object (double, bool, DateTime, or string)</returns>
        public static object GetFormattedValue(string strValue, string mappingDataType, string tm1Type, string outputFormat, string outputFormatType, string writebackFormat, string writebackFormatType, string columnName, bool writebackMode = false)
        {
            // Ustawienia domyślne
            if (string.IsNullOrEmpty(mappingDataType))
            {
                // A missing mapping type means "string", which lands in the default branch below.
                mappingDataType = "string";
            }
            if (string.IsNullOrEmpty(tm1Type))
            {
                // A missing tm1Type also means "string", so the string-target paths are taken.
                tm1Type = "string";
            }
            if (mappingDataType == null)
            {
                mappingDataType = "";
            }
            // Remaining nulls become empty so that the ToLower and IsNullOrEmpty calls below
            // cannot hit null.
            if (outputFormat == null)
            {
                outputFormat = "";
            }
            if (outputFormatType == null)
            {
                outputFormatType = "";
            }
            if (writebackFormat == null)
            {
                writebackFormat = "";
            }
            if (writebackFormatType == null)
            {
                writebackFormatType = "";
            }


            // Switch based on mapping data type
            switch (mappingDataType.ToLower())
            {
                // NUMBER
                case "numeric":
                    try
                    {
                        // The text is evaluated as an expression, so "10/4" reads as 2.5. In
                        // writeback the double then goes through the writeback format type. A bool
                        // format turns a positive value into true, a date format reads it as an
                        // OLE Automation date, and otherwise a numeric target gets the double and
                        // any other target gets its text.
                        double dValue = ParseNumericOrThrow(strValue);
                        // TM1 stores numeric as double; no output format applied
                        if (writebackMode)
                        {
                            return ConvertToWritebackValue(dValue, tm1Type, writebackFormatType, writebackFormat);
                        }
                        else
                        {
                            return dValue;
                        }
                    }
                    catch (Exception e)
                    {
                        // The inner message is appended, so messages nest, e.g. "... for column
                        // [X] to numeric type. Unable to convert value [abc] to numeric type."
                        throw new Exception("Error occurred while converting value [" + strValue + "] for column [" + columnName + "] to numeric type. " + e.Message);
                    }

                // BOOLEAN
                case "boolean":
                case "bool":
                    bool boolValue = false;
                    try
                    {
                        if (writebackMode)
                        {
                            bool boolStringValue = false;
                            // bool.TryParse accepts only "true" or "false" in any letter case.
                            // Text such as "1" or "yes" is passed on raw. ConvertToWritebackValue
                            // applies its text rules to it only when writebackFormatType is a bool
                            // type; otherwise the default branch returns text or a parsed number.
                            if (bool.TryParse(strValue, out boolStringValue))
                            {
                                boolValue = boolStringValue;
                                return ConvertToWritebackValue(boolValue, tm1Type, writebackFormatType, writebackFormat);
                            }
                            else
                            {
                                return ConvertToWritebackValue(strValue, tm1Type, writebackFormatType, writebackFormat);
                            }
                        }
                        else
                        {
                            // This check is case-sensitive. For a numeric source, a positive
                            // number is true, and zero, negatives or unparseable text are false,
                            // without throwing.
                            if (tm1Type == "numeric")
                            {
                                if (double.TryParse(strValue, out double dValue))
                                {
                                    boolValue = dValue > 0;
                                }
                                else
                                {
                                    boolValue = false;
                                }
                                return boolValue;
                            }
                            else
                            {
                                // Any other tm1Type uses the text rules: "n" gives false and "x"
                                // gives true.
                                boolValue = StringToBooleanDefault(strValue);
                                return boolValue;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Error occurred while converting value [" + strValue + "] for column [" + columnName + "] to boolean type. " + e.Message);
                    }

                // DATE
                case "date":
                case "datetime":
                    try
                    {
                        if (writebackMode)
                        {
                            // An empty writeback format type is forced to "date", so
                            // ConvertToWritebackValue takes its date branch instead of returning
                            // plain text or a number.
                            if (string.IsNullOrEmpty(writebackFormatType))
                            {
                                writebackFormatType = "date";
                            }
                            return ConvertToWritebackValue(strValue, tm1Type, writebackFormatType, writebackFormat);
                        }
                        else
                        {
                            // When reading, a string source is parsed as date text with the
                            // current culture, while any other source is read as an OLE Automation
                            // number. Both paths return a DateTime object, with outputFormat not
                            // applied.
                            if (tm1Type == "string")
                            {
                                if (DateTime.TryParse(strValue, out DateTime dtmValue))
                                {
                                    return dtmValue;
                                }
                                else
                                {
                                    // These throws are caught below and get the column name
                                    // prefixed.
                                    throw new Exception("Invalid date value [" + strValue + "]");
                                }
                            }
                            else
                            {
                                //TM1 stores dates in numeric format
                                if (Double.TryParse(strValue, out double dblValue))
                                {
                                    return DateTime.FromOADate(dblValue);
                                }
                                else
                                {
                                    throw new Exception("Invalid OA date value [" + strValue + "]");
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Error occurred while converting value [" + strValue + "] for column [" + columnName + "] to date type. " + e.Message);
                    }

                // OTHER
                default:
                    // Other data types than number/boolean/date
                    try
                    {
                        // Reached for mapping types other than numeric, bool and date. Here
                        // outputFormatType decides the shape of the result.
                        object innerResult = "";
                        switch (outputFormatType.ToLower())
                        {
                            case "bool":
                            case "boolean":
                            case "boolcustom":
                                bool innerBool;
                                // A string tm1Type uses the text rules; other types treat a
                                // positive number as true.
                                innerBool = StringToBoolean(strValue, tm1Type, outputFormat);
                                // In writeback, a string target gets writebackFormat text, e.g.
                                // "Y,N" gives "Y" for true, and other targets get 1 or 0. When
                                // reading, the result is outputFormat text rather than a bool.
                                if (writebackMode && tm1Type == "string")
                                {
                                    return  FormatBoolean(writebackFormat, innerBool);
                                }
                                if (writebackMode && tm1Type != "string")
                                {
                                    return innerBool ? 1 : 0;
                                }
                                return FormatBoolean(outputFormat, innerBool);
                            case "date":
                            case "datetime":
                            case "datecustom":
                                // Writeback always parses the value as date text, even when
                                // tm1Type is numeric. A string target gets writebackFormat text;
                                // any other target gets the OLE Automation double.
                                if (writebackMode)
                                {
                                    if (DateTime.TryParse(strValue, out DateTime dtmLogging))
                                    {
                                        if (tm1Type == "string")
                                        {
                                            if (!string.IsNullOrEmpty(writebackFormat))
                                            {
                                                return dtmLogging.ToString(writebackFormat);
                                            }
                                            else
                                            {
                                                return dtmLogging.ToString();
                                            }
                                        }
                                        else
                                        {
                                            return dtmLogging.ToOADate();
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("Invalid date value [" + strValue + "]");
                                    }
                                }
                                else
                                {
                                    //OUTPUT
                                    if (tm1Type == "string")
                                    {
                                        //strValue is written to a Date
                                        if (DateTime.TryParse(strValue, out DateTime dtmLogging))
                                        {
                                            // A string source is parsed as date text and returned
                                            // as text in outputFormat, or in the culture default
                                            // when none is given.
                                            if (!string.IsNullOrEmpty(outputFormat))
                                            {
                                                return dtmLogging.ToString(outputFormat);
                                            }
                                            else
                                            {
                                                return dtmLogging.ToString();
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception("Invalid date value [" + strValue + "]");
                                        }

                                    }
                                    else
                                    {
                                        //strValue should be converted
                                        if (double.TryParse(strValue, out double dDateValue))
                                        {
                                            // A numeric source is read as an OLE Automation
                                            // number. It is returned as formatted text, unlike the
                                            // date mapping type, which returns a DateTime.
                                            DateTime dtmDateValue = DateTime.FromOADate(dDateValue);
                                            if (!string.IsNullOrEmpty(outputFormat))
                                            {
                                                return dtmDateValue.ToString(outputFormat);
                                            }
                                            else
                                            {
                                                return dtmDateValue.ToString();
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception("Invalid OA date value [" + strValue + "]");
                                        }
                                    }
                                }
                            // Used when the output format type is neither a bool nor a date type.
                            default:
                                //WRITEBACK is applied to data outside boolean/dates/numbers data types
                                if (writebackMode)
                                {
                                    // In writeback, a non-empty writeback format type can still
                                    // force a bool or date conversion even though the output
                                    // format type did not.
                                    if (!string.IsNullOrEmpty(writebackFormatType))
                                    {
                                        switch (writebackFormatType.ToLower())
                                        {
                                            case "bool":
                                            case "boolean":
                                            case "boolcustom":
                                                // The number is tried before bool.TryParse. So "1"
                                                // gives true, "0" gives false and "2.5" gives true,
                                                // then "true"/"false" are accepted, and text such as
                                                // "yes" throws.
                                                if (double.TryParse(strValue, out double dValue))
                                                {
                                                    return ConvertToWritebackValue(dValue, tm1Type, writebackFormatType, writebackFormat);
                                                }
                                                else if (bool.TryParse(strValue, out bool bValue))
                                                {
                                                    return ConvertToWritebackValue(bValue, tm1Type, writebackFormatType, writebackFormat);
                                                }
                                                else
                                                {
                                                    throw new Exception("Unable to convert value [" + strValue + "] to boolean type.");
                                                }
                                            case "date":
                                            case "datetime":
                                            case "datecustom":
                                                // Text that parses as a number is always taken as an
                                                // OLE Automation date before any attempt to read it
                                                // as date text.
                                                if (double.TryParse(strValue, out double dDateValue))
                                                {
                                                    return ConvertToWritebackValue(DateTime.FromOADate(dDateValue), tm1Type, writebackFormatType, writebackFormat);
                                                }
                                                else if (DateTime.TryParse(strValue, out DateTime dtmDateValue))
                                                {
                                                    return ConvertToWritebackValue(dtmDateValue, tm1Type, writebackFormatType, writebackFormat);
                                                }
                                                else
                                                {
                                                    throw new Exception("Unable to convert value [" + strValue + "] to date type.");
                                                }
                                            default:
                                                // For an unknown writeback format type, a string
                                                // target gets the text unchanged. Any other target
                                                // gets it evaluated as a number, so "2*3" gives 6.
                                                if (tm1Type == "string")
                                                {
                                                    innerResult = strValue;
                                                    return innerResult;
                                                }
                                                else
                                                {
                                                    return ParseNumericOrThrow(strValue);
                                                }
                                        }
                                    }
                                    else
                                    {
                                        // With no writeback format type, the same rule applies:
                                        // the text is kept for string targets and evaluated as a
                                        // number otherwise.
                                        if (tm1Type == "string")
                                        {
                                            innerResult = strValue;
                                            return innerResult;
                                        }
                                        else
                                        {
                                            return ParseNumericOrThrow(strValue);
                                        }
                                    }
                                }
                                else
                                {
                                    // When reading with no bool or date output format, the text is
                                    // returned unchanged whatever tm1Type is.
                                    innerResult = strValue;
                                    return innerResult;
                                }
                                
                        }

                    }
                    catch (Exception e)
                    {
                        // Errors from every inner path, including the helpers' own messages, are
                        // rethrown here with the value and the column name in front.
                        throw new Exception("Error occurred while converting value [" + strValue + "] for column [" + columnName + "]. " + e.Message);
                    }
            }
        }



    }
}
