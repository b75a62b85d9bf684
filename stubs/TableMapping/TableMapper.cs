// Stand-in for the table-mapping route of ESViewBySql (TableMapper and ESGenerics), which the
// web service takes when the appSetting UseTableMappings is true on a TM1 REST connection. The
// engine behind it (SQL over table maps of the cube views, with its own TM1 connection) is not
// part of this build and is not rebuilt: each member refuses with NotSupportedException, and the
// web service's own route for ESViewBySql (UseTableMappings false) does the work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ESObjects;

namespace ESWebService.Utils
{
    public static class TableMapper
    {
        private const string NotInBuild = "Table mappings are not part of this build; set the appSetting UseTableMappings to false.";

        public static ESPublishedView TableMapToView(string tableName)
        {
            throw new NotSupportedException(NotInBuild);
        }

        public static void ReturnJsonRecords(string sql, Stream stream, Func<string, ESPublishedView> getView, Func<ESPublishedView, ESViewDefn> getViewDefn,
            Func<ESPublishedView, List<ESDataColumnInfo>> getViewColumns, Func<ESPublishedView, ESRow, Hashtable> getMappedValues, bool distinct)
        {
            throw new NotSupportedException(NotInBuild);
        }
    }

    public static class ESGenerics
    {
        public static Type PublishedViewResponseType(string typeName)
        {
            throw new NotSupportedException("Table mappings are not part of this build; set the appSetting UseTableMappings to false.");
        }
    }
}
