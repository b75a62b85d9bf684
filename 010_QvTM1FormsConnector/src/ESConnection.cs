/*
 * Opens a TM1 web-service session from the connection parameters and turns a query into a QVX
 * table. Init clears the table list and connects. ExtractQuery connects again and builds an
 * ESViewTable over the shared WebServiceManager with the flattened query text. It then adds that
 * table to MTables and returns it wrapped in a QvxDataTable.
 */
using System;
using System.Collections.Generic;
using RenneNia;
using ESObjects;
using QlikView.Qvx.QvxLibrary;
using ServiceReference = QvTM1FormsConnector.WebRef;

namespace QvTM1FormsConnector
{
    /// <summary>
    ///     Handles the login and server connection for a user using Qlikview Personal Edition.
    /// </summary>
    public class ESConnection : QvxConnection
    {
        /// <summary>
        /// One manager per connection. Connect re-initializes it on each call, and ExtractQuery
        /// hands this same instance to ESViewTable, so view and SQL requests use the session set up
        /// here.
        /// </summary>
        private readonly WebServiceManager _es = new WebServiceManager();

        #region Connection Methods

        private bool _IsInit()
        {
            return MTables != null && MTables.Count > 0;
        }

        /// <summary>
        ///     Verifies the credentials of the user on login.
        /// </summary>
        public virtual void VerifyCredentials()
        {
            ESManager.ESTraceLog.AddItem("Enter VerifyCredentials",
                System.Diagnostics.EventLogEntryType.Information);
        }

        /// <summary>
        /// Returns false without touching the service when there is no Server parameter. Other keys
        /// are optional: when one is absent, TryGetValue sets its variable to null, and that null
        /// is what reaches the TM1Connection. Otherwise the result is whatever Initialize reports.
        /// </summary>
        private bool Connect()
        {
            TM1Connection connection = new TM1Connection();
            string authMethod = "";
            string userName = "";
            string password = "";
            string serverName = "";
            string namespaceName = "";
            string camUri = "";
            if (MParameters.TryGetValue("Server", out serverName))
            {
                MParameters.TryGetValue("UserName", out userName);
                MParameters.TryGetValue("Password", out password);
                MParameters.TryGetValue("AuthMethod", out authMethod);
                MParameters.TryGetValue("CAMNamespace", out namespaceName);
                MParameters.TryGetValue("CAMDispatchUri", out camUri);

                connection.UserName = userName;
                connection.Password = password;
                connection.AuthType = authMethod;
                connection.CamNamespace = namespaceName;
                connection.CamUri = camUri;

                return _es.Initialize(serverName, connection);
            }

            return false;
        }

        /// <summary>
        /// A failed connection is only logged and not rethrown, so Init returns normally even when
        /// Connect fails. ExtractQuery connects again later and does throw on failure.
        /// </summary>
        public override void Init()
        {
            try
            {
                ESManager.ESTraceLog.AddItem("Enter Init",
                    System.Diagnostics.EventLogEntryType.Information);
                if (MTables == null)
                {
                    MTables = new List<QvxTable>();
                }
                MTables.Clear();
                if (!Connect())
                {
                    throw new Exception("Connection Failed");
                }
            }
            catch (Exception ex)
            {
                ESManager.ESTraceLog.AddItem(ex, null, System.Diagnostics.EventLogEntryType.Error);
            }
            ESManager.ESTraceLog.AddItem("Leave Init",
                System.Diagnostics.EventLogEntryType.Information);
        }

        /// <summary>
        /// Any failure, including an unresolved view definition or an empty SQL response, is logged
        /// and rethrown to the caller. The same QvxTable is both added to MTables and wrapped as
        /// the returned QvxDataTable.
        /// </summary>
        public override QvxDataTable ExtractQuery(string query, List<QvxTable> tables)
        {
            ESViewTable esTable = null;
            try
            {
                if (!Connect())
                {
                    throw new Exception("Unable to connect.");
                }
                // Newlines and tabs become spaces before the query is sent, so a
                // multi-line statement arrives as one line and words on adjacent lines
                // stay separated.
                esTable = new ESViewTable(_es, query.Replace(System.Environment.NewLine, " ").Replace("\t", " "));
                MTables.Add(esTable.GetTable());
            }
            catch (Exception ex)
            {
                ESManager.ESTraceLog.AddItem(ex, null, System.Diagnostics.EventLogEntryType.Error);
                throw;
            }
            return new QvxDataTable(esTable.GetTable());
        }

        #endregion
    }
}
