using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESManager;
using ESObjects;
using ESResponses;
using EvviTix.ES;
using RenneNia;

namespace ESWebService.Utils
{
    /// <summary>
    /// The table-mapping route of ESViewBySql: a SQL table names a published view, and a SELECT
    /// runs over the view that its FROM clause names, as TM1ODataNet runs it.
    /// </summary>
    public static class TableMapper
    {
        /// <summary>
        /// The published view that a table name maps to: the view whose method name, or cube and
        /// method name ("Sales.UnitsByRegion"), is the table's without regard to case or spaces,
        /// published under the table's name. Null when no view has that name.
        /// </summary>
        public static ESPublishedView TableMapToView(string tableName)
        {
            ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;
            string name = TextUtils.CleanName(tableName ?? "");
            ESPublishedView view = ESMgrWeb.PublishedViews.FirstOrDefault(v => v.ViewDefn != null
                && (String.Equals(TextUtils.CleanName(v.Id), name, StringComparison.OrdinalIgnoreCase)
                    || String.Equals(TextUtils.CleanName(v.ViewDefn.CubeName + "." + v.Id), name, StringComparison.OrdinalIgnoreCase)));
            if (view == null)
                return null;
            ESViewDefn defn = view.ViewDefn.Clone();
            defn.MethodName = tableName;
            return new ESPublishedView { ViewDefn = defn, Results = view.Results };
        }

        /// <summary>
        /// Runs the SELECT over the view that getView gives for its FROM clause and writes the
        /// JSON of an ESViewBySqlResponse to the stream: the columns it selects and the rows
        /// that its WHERE keeps, in the order of its ORDER BY, one of equal rows with DISTINCT
        /// (or distinct), up to its LIMIT; or, when it fails, its error. A view that a session
        /// hands on (as its RefParent) is read by that session, behind the licence check of its
        /// TM1ViewByDefn; any other view answers with its own rows.
        /// </summary>
        public static void ReturnJsonRecords(string sql, Stream stream, Func<string, ESPublishedView> getView, Func<ESPublishedView, ESViewDefn> getViewDefn,
            Func<ESPublishedView, List<ESDataColumnInfo>> getViewColumns, Func<ESPublishedView, ESRow, Hashtable> getMappedValues, bool distinct)
        {
            Func<ESPublishedView, List<ESDataColumnInfo>> viewColumns = null;
            if (getViewColumns != null)
            {
                viewColumns = view =>
                {
                    ESGenerics.View = view;
                    try
                    {
                        return getViewColumns(view);
                    }
                    finally
                    {
                        ESGenerics.View = null;
                    }
                };
            }
            TM1ODataNet.WriteSqlResponse(stream, () => TM1ODataNet.SqlResults(sql, getView, viewColumns, getMappedValues, getViewDefn, ReadView, null, distinct));
        }

        private static ESView ReadView(ESPublishedView view, ESViewDefn defn)
        {
            var session = view.RefParent as ESWeb;
            if (session == null)
                return null;
            TM1ViewByDefnResponse response = session.TM1ViewByDefn(defn, defn.IsFlattened && defn.Mappings != null && defn.Mappings.Count > 0);
            if (!response.ErrorInfo.Success)
                throw new Exception(response.ErrorInfo.Message);
            return response.Results;
        }
    }
}
