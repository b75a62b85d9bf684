/*
 * Opens a SOAP client session on the web service and reads TM1 views, subsets and dimension
 * members through it. Initialize builds the client for the endpoint derived from the given URL and
 * logs in with the connection's credentials. A refusal or exception is recorded in LastError and
 * the trace log, and Initialize returns false. WebService is set only by Initialize, so every
 * getter depends on an earlier call. Each getter makes one service call and passes the reply's
 * error and results through Results, so callers get the data or an exception, never a failed
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using ESManager;
using ESObjects;
using RenneNia;
using QvTM1FormsConnector.WebRef;

namespace QvTM1FormsConnector
{
    /// <summary>
    /// The connector's calls to the web service, over its SOAP endpoint (ESWeb.svc/soap), in the
    /// session that Initialize opens with TM1Login.
    /// </summary>
    public class WebServiceManager
    {
        public ESWebClient WebService { get; private set; }

        public string URL { get; private set; }

        /// <summary>The reason the last Initialize failed.</summary>
        public string LastError { get; private set; }

        /// <summary>
        /// Signs in to the web service at url; false, with LastError, when it refuses.
        /// </summary>
        public bool Initialize(string url, TM1Connection connection)
        {
            // Cleared first so that a successful call does not keep the reason from an earlier
            // failure.
            LastError = null;
            try
            {
                URL = ESResponses.ESWebEndpoint.SoapUrl(url);
                // The client is assigned before the login, so it stays set even when the login is
                // refused. The int.MaxValue size limit lifts the binding's default cap on received
                // messages, which large views would exceed.
                WebService = new ESWebClient(new BasicHttpBinding { AllowCookies = true, MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress(URL));
                ESError error = WebService.TM1Login(connection.UserName, connection.Password, connection.CamNamespace, connection.CamPassport).ErrorInfo;
                // A reply without ErrorInfo counts as a success, the same rule Results applies.
                if (error == null || error.Success)
                    return true;
                LastError = error.Message;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            // Both failure paths reach this line; when SoapUrl itself threw, URL still holds the
            // value from an earlier call, or null on the first call.
            ESTraceLog.AddItem("Unable to connect to [" + URL + "]. " + LastError, EventLogEntryType.Error);
            return false;
        }

        /// <summary>The definition of the published view that a SELECT reads.</summary>
        public ESViewDefn ViewDefnBySqlGet(string sql)
        {
            var response = WebService.TM1PublishedViewDefnBySql(sql);
            return Results(response.ErrorInfo, response.Results);
        }

        public ESView ViewByDefnGet(ESViewDefn defn)
        {
            // The definition is sent as XML serialized with its runtime type rather than the
            // declared one.
            var response = WebService.TM1ViewByDefn(NamespacelessXmlSerializer.Serialize(defn, defn.GetType()));
            return Results(response.ErrorInfo, response.Results);
        }

        public ESSubset SubsetByDefnGet(ESDimensionDefn defn)
        {
            var response = WebService.TM1SubsetByDefn(NamespacelessXmlSerializer.Serialize(defn, defn.GetType()));
            return Results(response.ErrorInfo, response.Results);
        }

        public ESSubset DimensionMembersByMDXGet(string dimName, string mdx, bool breakHierarchy)
        {
            var response = WebService.TM1DimensionMembersByMDX(dimName, mdx, breakHierarchy, "", "", "", "", "");
            return Results(response.ErrorInfo, response.Results);
        }

        /// <summary>The members of a dimension that its library's MDX selects.</summary>
        public ESSubset DimensionMembersByLibraryGet(ESDimensionDefn defn)
        {
            // The library's MDX is expanded from its parameters, then resolved like any other MDX
            // selection.
            return DimensionMembersByMDXGet(defn.Name, defn.LibraryToMDX(), defn.BreakHierarchy);
        }

        public List<ESMember> DimensionMembersGet(string dimName, bool breakHierarchy)
        {
            var response = WebService.TM1DimensionMembers(dimName, breakHierarchy, "", "", "", "", "", "");
            ESSubset subset = Results(response.ErrorInfo, response.Results);
            // A reply without results gives null rather than an empty list.
            return subset == null ? null : subset.Members;
        }

        public int DimensionMemberCountGet(string dimName)
        {
            var response = WebService.TM1DimensionSizeGet(dimName);
            return Results(response.ErrorInfo, response.Results);
        }

        /// <summary>
        /// A reply whose error is present and unsuccessful becomes a plain Exception carrying the
        /// service's message. Otherwise the results are returned as they are, null included. For
        /// example, Success false with message "Denied" throws Exception("Denied").
        /// </summary>
        private static T Results<T>(ESError error, T results)
        {
            if (error != null && !error.Success)
                throw new Exception(error.Message);
            return results;
        }
    }
}
