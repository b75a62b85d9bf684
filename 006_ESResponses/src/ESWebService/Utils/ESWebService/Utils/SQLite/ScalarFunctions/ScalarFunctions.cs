/*
 * Exposes a set of SQL scalar functions to SQLite queries. Each class carries a SQLiteFunction
 * attribute that gives the SQL name and argument count. Its Invoke override turns SQLite's
 * argument values into strings or integers and passes them to the matching SQLScalarFunctions
 * method, whose result goes back to the query. CONVERT and TIMESTAMPADD first map a numeric code
 * to a name through a lookup array on SQLScalarFunctions, and reject codes past the end of that
 * array.
 */
using System;
using System.Data.SQLite;

namespace ESWebService.Utils.ESWebService.Utils.SQLite.ScalarFunctions
{
    // scalar/built-in functions supported
    [SQLiteFunction(Name = "CONVERT", Arguments = 2, FuncType = FunctionType.Scalar)]
    class CONVERT : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            string strFunctionArg1 = "";
            int iType = Int32.Parse(args[1].ToString());
            // args[1] is a numeric type code used as an index into SQL_DATA_TYPES; e.g.
            // CONVERT(col, 2) passes col's text and SQL_DATA_TYPES[2]. A SQL NULL code arrives as
            // DBNull, whose text is empty, so Int32.Parse throws before this check.
            if (iType >= SQLScalarFunctions.SQL_DATA_TYPES.Length)
            {
                // Codes equal to or above the array length would index past its end, so they are
                // reported as an unknown type instead.
                throw new Exception("Unknown data type specified in the CONVERT function.");
            }
            strFunctionArg1 = SQLScalarFunctions.SQL_DATA_TYPES[iType];
            return SQLScalarFunctions.CONVERT(Convert.ToString(args[0]), strFunctionArg1, null);
        }
    }
    [SQLiteFunction(Name = "TRUNCATE", Arguments = 2, FuncType = FunctionType.Scalar)]
    class TRUNCATE : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // Convert.ToString turns a SQL NULL (DBNull) argument into an empty string, so the
            // helper receives text rather than null.
            return SQLScalarFunctions.TRUNCATE(Convert.ToString(args[0]), Convert.ToString(args[1]), null);
        }
    }
    [SQLiteFunction(Name = "CONCAT", Arguments = 2, FuncType = FunctionType.Scalar)]
    class CONCAT : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return SQLScalarFunctions.CONCAT(Convert.ToString(args[0]), Convert.ToString(args[1]), null);
        }
    }
    [SQLiteFunction(Name = "EXTRACT", Arguments = 2, FuncType = FunctionType.Scalar)]
    class EXTRACT : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return SQLScalarFunctions.EXTRACT(Convert.ToString(args[0]), Convert.ToString(args[1]), null);
        }
    }
    [SQLiteFunction(Name = "DAYNAME", Arguments = 1, FuncType = FunctionType.Scalar)]
    class DAYNAME : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return SQLScalarFunctions.DAYNAME(Convert.ToString(args[0]), null);
        }
    }
    [SQLiteFunction(Name = "DAYOFMONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
    class DAYOFMONTH : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return SQLScalarFunctions.DAYOFMONTH(Convert.ToString(args[0]), null);
        }
    }
    [SQLiteFunction(Name = "DAYOFWEEK", Arguments = 1, FuncType = FunctionType.Scalar)]
    class DAYOFWEEK : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return SQLScalarFunctions.DAYOFWEEK(Convert.ToString(args[0]), null);
        }
    }
    [SQLiteFunction(Name = "DAYOFYEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
    class DAYOFYEAR : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return SQLScalarFunctions.DAYOFYEAR(Convert.ToString(args[0]), null);
        }
    }
    [SQLiteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
    class YEAR : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return SQLScalarFunctions.YEAR(Convert.ToString(args[0]), null);
        }
    }
    [SQLiteFunction(Name = "QUARTER", Arguments = 1, FuncType = FunctionType.Scalar)]
    class QUARTER : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return SQLScalarFunctions.QUARTER(Convert.ToString(args[0]), null);
        }
    }
    [SQLiteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
    class MONTH : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return SQLScalarFunctions.MONTH(Convert.ToString(args[0]), null);
        }
    }
    [SQLiteFunction(Name = "WEEK", Arguments = 1, FuncType = FunctionType.Scalar)]
    class WEEK : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return SQLScalarFunctions.WEEK(Convert.ToString(args[0]), null);
        }
    }
    [SQLiteFunction(Name = "TIMESTAMPADD", Arguments = 3, FuncType = FunctionType.Scalar)]
    class TIMESTAMPADD : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            string strFunctionArg1 ="";
            // The first argument is an interval code, not an interval name; it is bounds-checked
            // against SQL_TIMESTAMP_INTERVALS in the same way CONVERT checks its type code.
            int iInterval = Int32.Parse(args[0].ToString());
            if (iInterval >= SQLScalarFunctions.SQL_TIMESTAMP_INTERVALS.Length)
            {
                throw new Exception("Unknown interval specified in the TIMESTAMPADD function.");
            }
            //convert row filter numeric interval functions
            strFunctionArg1 = SQLScalarFunctions.SQL_TIMESTAMP_INTERVALS[iInterval];
            // Arguments are passed as interval name, integer count, then timestamp text; e.g.
            // TIMESTAMPADD(1, 5, t) passes SQL_TIMESTAMP_INTERVALS[1], 5 and t.
            return SQLScalarFunctions.TIMESTAMPADD(strFunctionArg1, Convert.ToInt32(args[1]), Convert.ToString(args[2]), null);
        }
    }
    /// <summary>
    /// Registered under the SQL name SCALAR_RIGHT rather than RIGHT, so queries must call it by
    /// that name.
    /// </summary>
    [SQLiteFunction(Name = "SCALAR_RIGHT", Arguments = 2, FuncType = FunctionType.Scalar)]
    class RIGHT : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // SQLite calls this with the two arguments declared in the attribute; any other count
            // yields the integer 0 instead of text.
            if (args.Length == 2)
            {
                string text = args[0].ToString();
                // The length is parsed from its text form, so a non-numeric or NULL length throws
                // FormatException.
                int nLength = Int32.Parse(args[1].ToString());
                return SQLScalarFunctions.RIGHT(text, nLength, null);
            }
            return 0;
        }
    }
}
