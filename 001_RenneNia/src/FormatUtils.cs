/*
 * Classifies and renders cell format strings. Both the date test and the formatter cut the string
 * at its first form-feed character and drop a leading "b:" or "c:" prefix, then look for any of
 * the letters h, n, s, d, m or y. GetFormattedValue turns a date-looking format into .NET custom
 * date specifiers and reads double values as OLE Automation dates; any other format goes to
 * String.Format, and a type name is reported through the ref argument. ConvertToTM1Value works the
 * other way, turning text into a number or an OA date serial, and ApplyAutoNumberFormat fills IDs
 * and a counter into a composite format.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace RenneNia
{
    public static class FormatUtils
    {
        /// <summary>
        /// IndexOf is called on the argument directly, so a null format throws. Example:
        /// "b:#,##0\f1.0.6" is cut to "#,##0", which contains none of the date letters, so the
        /// result is false.
        /// </summary>
        public static bool IsDateFormat(string sTM1Format)
        {
            string sTrimmedFormat = "";
            //  Remove length and other formatting info thar Cognos adds to the end of the format
            //  \f1.0.6    << remove
            int rfIndex = sTM1Format.IndexOf("\f");
            if (rfIndex != -1)
                sTrimmedFormat = sTM1Format.Substring(0, rfIndex);
            else
                sTrimmedFormat = sTM1Format;
            //  Check for type prefix
            if (sTrimmedFormat.StartsWith("b:") || sTrimmedFormat.StartsWith("c:"))
                sTrimmedFormat = sTrimmedFormat.Substring(2);
            return HasDateFormatChars(sTrimmedFormat);
        }

        private static bool HasDateFormatChars(string trimmedFormat)
        {
            // The test is case-sensitive, so uppercase letters are not counted.
            if (trimmedFormat.IndexOfAny(new[] { 'h', 'n', 's', 'd', 'm', 'y' }) != -1)
                return true;
            return false;
        }

        public static string GetFormattedValue(string sTM1Format, double dVal)
        {
            string formattedType = "";
            // Boxing to object lets the shared overload see a double and format it through
            // FromOADate when the format is a date; the reported type is thrown away.
            return GetFormattedValue(sTM1Format, (object)dVal, ref formattedType);
        }

        public static bool ConvertToTM1Value(string sVal, out double dVal)
        {
            // A plain number is tried first, so "45000" stays 45000 rather than being read as a
            // date.
            if (Double.TryParse(sVal, out dVal))
                return true;
            DateTime dateTime;
            if (ConvertToDateTimeValue(sVal, out dateTime))
            {
                // Only the date part is kept, so the time of day is dropped. A date at or before
                // the OA epoch gives 0 or less and is rejected.
                dVal = dateTime.Date.ToOADate();
                if (dVal > 0)
                    return true;
            }
            return false;
        }

        public static bool ConvertToDateTimeValue(string sVal, out DateTime dateTime)
        {
            //assume ODATA type date
            Regex regex = new Regex(@"/Date[\(](\d+[\-\+]?\d+)[\)]/");
            // Matches text such as /Date(1600000000000)/, optionally with a signed offset. The
            // digits-sign-digits pattern needs at least two digits.
            Match match = regex.Match(sVal);
            if (regex.IsMatch(sVal))
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // All slashes are removed and the value is rewrapped as the escaped JSON string
                // "\/Date(...)\/", a form JavaScriptSerializer reads as a date. The result is then
                // converted to local time.
                dateTime = serializer.Deserialize<DateTime>("\"" + @"\/" + sVal.Replace("/", "") + @"\/" + "\"").ToLocalTime();
                return true;
            }
            else
            {
                //  CultureInfo.InvariantCulture causes yyyy/mm/dd not to be parsed
                CultureInfo cultureInfo = CultureInfo.CurrentCulture;
                // Every standard pattern of the current culture is tried, and the text must match
                // one of them exactly, so what parses depends on the machine's regional settings.
                string[] formats = cultureInfo.DateTimeFormat.GetAllDateTimePatterns();
                if (DateTime.TryParseExact(sVal, formats, cultureInfo, DateTimeStyles.AssumeLocal, out dateTime))
                    return true;
            }
            return false;
        }

        public static string GetFormattedValue(string sTM1Format, string sVal)
        {
            string formattedType = "";
            return GetFormattedValue(sTM1Format, (object)sVal, ref formattedType);
        }

        public static string GetFormattedValue(string sTM1Format, object oVal, ref string formattedType)
        {
            string sRetVal = "";

            // A null value yields "". On any exception, the catch returns oVal.ToString().
            // formattedType is changed only for a "b:" prefix or a date format; otherwise it keeps
            // its incoming value.
            if (oVal == null)
                return sRetVal;

            try
            {
                string sTrimmedFormat = "";
                //  Remove length and other formatting info thar Cognos adds to the end of the format
                //  \f1.0.6    << remove
                int rfIndex = sTM1Format.IndexOf("\f");
                if (rfIndex != -1)
                    sTrimmedFormat = sTM1Format.Substring(0, rfIndex);
                else
                    sTrimmedFormat = sTM1Format;

                //  Check for type prefix
                if (sTrimmedFormat.StartsWith("b:"))
                {
                    sTrimmedFormat = sTrimmedFormat.Substring(2);
                    // Percent is tested before currency, so a format containing both symbols
                    // reports "percent".
                    if (sTrimmedFormat.Contains("%"))
                        formattedType = "percent";
                    else if (sTrimmedFormat.Contains("$"))
                        formattedType = "currency";
                    else
                        formattedType = "numeric";
                }
                // This is not an else branch, so a "c:" that follows a removed "b:" is also
                // stripped.
                if (sTrimmedFormat.StartsWith("c:"))
                    sTrimmedFormat = sTrimmedFormat.Substring(2);
                // This runs after the prefixes are removed and overrides any numeric type set
                // above.
                if (HasDateFormatChars(sTrimmedFormat))
                {
                    formattedType = "date";
                    // The order matters. m becomes M for months before the n minute code becomes
                    // m; swapping these two steps would turn minutes into months. Example:
                    // "dd/mm/yyyy hh:nn" becomes "dd/MM/yyyy HH:mm".
                    sTrimmedFormat = sTrimmedFormat.Replace("m", "M");
                    sTrimmedFormat = sTrimmedFormat.Replace("n", "m");
                    sTrimmedFormat = sTrimmedFormat.Replace("h", "H");
                    sTrimmedFormat = sTrimmedFormat.Replace("AMPM", "tt");
                    // Only doubles are read as OA dates. A string value falls through to
                    // String.Format, which ignores the format for strings and returns the text
                    // unchanged.
                    if (oVal.GetType() == typeof(System.Double))
                    {
                        DateTime dt = System.DateTime.FromOADate((System.Double)oVal);
                        return dt.ToString(sTrimmedFormat);
                    }
                }
                // The cleaned format becomes the format item. For example, "#,##0.00" with 1234.5
                // gives "1,234.50" under a culture that uses those separators.
                sRetVal = String.Format("{0:" + sTrimmedFormat + "}", oVal);
            }
            catch (Exception e)
            {
                sRetVal = oVal.ToString();
            }

            return sRetVal;
        }

        public static string ApplyAutoNumberFormat(int number, string format)
        {
            return ApplyAutoNumberFormat(number, format, "", "");
        }

        public static string ApplyAutoNumberFormat(int number, string format, string memberID, string parentID)
        {
            string result = "";
            // The literal texts "Parent.ID" and "Member.ID" are replaced before {0} receives the
            // number. If formatting throws, or gives back the format unchanged (ignoring case)
            // because it has no placeholder, the number is appended instead: "Item-" with 7 gives
            // "Item-7", as does "Item-{0}". An empty format yields just the number.
            if (!String.IsNullOrEmpty(format))
            {
                if (!String.IsNullOrEmpty(parentID))
                    format = format.Replace("Parent.ID", parentID);
                if (!String.IsNullOrEmpty(memberID))
                    format = format.Replace("Member.ID", memberID);
                try
                {
                    result = string.Format(format, number);
                }
                catch (Exception e)
                {
                    result = format;
                }
                if (result.ToLower() == format.ToLower())
                    result = format + number;
            }
            else
                result = number.ToString();
            return result;
        }

        /// <summary>
        /// check to see if value is a numeric type
        /// </summary>
        public static bool IsNumericType(object value)
        {
            if (value == null)
            {
                return false;
            }
            int d;
            // The value's text must parse as an Int32 under the current culture: 42 passes, but
            // 1.5 does not.
            return int.TryParse(value.ToString(), out d);
        }
    }

}
