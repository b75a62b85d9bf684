/*
 * Serves TM1 view data and manages view definitions for the web service. Each public method first
 * calls EnsureMethodPermission, or reaches a method that does, and catches any exception into the
 * response's ErrorInfo, so callers always receive a response object. View data normally comes from
 * the shared _tm1ApiManager after TM1Login. The admin path instead builds its own manager and
 * disconnects it when done. Definitions sent as streams are parsed by ESViewDefnExtract, while
 * stored definitions are read and written through ESMgrWeb after ESWebDataPath has been set.
 */
using AutoMapper;
using RenneNia;
using ESDynamicWCFService;
using ESManager;
using ESObjects;
using ESResponses;
using ESWebService.Utils;
using MiscUtils = ESWebService.Utils.MiscUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;

namespace ESWebService
{
    public partial class ESWeb : ESBase, IESWebBase
    {
        /// <summary>
        /// Serves a view by cube and view name, preferring a matching published view so its stored
        /// definition is used with the large-view threshold and no row paging (start and end row
        /// 0).
        /// </summary>
        public TM1ViewResponse TM1View(string CubeName, string ViewName)
        {
            TM1ViewResponse response = new TM1ViewResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                bool isAboveThreshold = false;
                // Both names are compared lower-cased on each side, so a request for "SALES"
                // matches a published view named "Sales".
                var publishedView = PublishedViews.FirstOrDefault(x => x.ViewDefn.GetMethodName().ToLower() == ViewName.ToLower() && ((TM1ViewDefn)x.ViewDefn).CubeName.ToLower() == CubeName.ToLower());
                if (publishedView != null)
                {
                    response.Results = _tm1ApiManager.TM1ViewByDefn(publishedView.ViewDefn, _esConfig.LargeViewThreshold, ref isAboveThreshold, false, 0, 0, false);
                }
                else
                {
                    response.Results = _tm1ApiManager.TM1View(CubeName, ViewName);
                }
                // Only the published-view branch can set isAboveThreshold, so the by-name branch
                // always reports false.
                response.IsAboveThreshold = isAboveThreshold;
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Stream entry point. The permission check happens in the overload it delegates to; when
        /// extraction yields null, the response is returned with no Results.
        /// </summary>
        public TM1ViewByDefnResponse TM1ViewByDefn(Stream ViewDefn)
        {
            TM1ViewByDefnResponse response = new TM1ViewByDefnResponse();
            try
            {
                ESViewDefn viewDefn = ESViewDefnExtract(ViewDefn);
                if (viewDefn != null)
                {
                    return TM1ViewByDefn(viewDefn);
                }
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        private TM1ViewByDefnResponse TM1ViewByDefn(ESViewDefn ViewDefn)
        {
            return TM1ViewByDefn(ViewDefn, false);
        }

        /// <summary>
        /// Core view fetch with two modes. The normal mode uses the session's shared manager with
        /// paging, preview limits and dimension caching. The useAdmin mode logs in with a private
        /// manager, always sets parent, and applies no threshold or paging.
        /// </summary>
        internal TM1ViewByDefnResponse TM1ViewByDefn(ESViewDefn ViewDefn, bool setParent, bool useAdmin = false, Action<ESBase> onObjectCreated = null)
        {
            TM1ViewByDefnResponse response = new TM1ViewByDefnResponse();
            TM1APINet.TM1APINetManager tm1ApiManager = null;
            // Asks the runtime to compact the large object heap on the next blocking full
            // collection. This setting is process-wide and resets itself after that collection.
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                bool isAboveThreshold = false;
                var cubeName = ViewDefn.GetMethodName();
                if (!useAdmin)
                {
                    TM1Login();
                    var startRow = 0;
                    var endRow = 0;
                    // Paging bounds are optional query-string values. HttpContext.Current is null
                    // outside an ASP.NET request, and a missing or non-numeric value such as
                    // "StartRow=abc" leaves the bound at 0.
                    if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.QueryString != null)
                    {
                        var startRowString = HttpContext.Current.Request.QueryString.Get("StartRow");
                        if (!string.IsNullOrEmpty(startRowString))
                        {
                            var startRowInt = 0;
                            if (Int32.TryParse(startRowString, out startRowInt))
                            {
                                startRow = startRowInt;
                            }
                        }
                        // The startRowString variable is reused here to hold the EndRow text.
                        startRowString = HttpContext.Current.Request.QueryString.Get("EndRow");
                        if (!string.IsNullOrEmpty(startRowString))
                        {
                            var endRowInt = 0;
                            if (Int32.TryParse(startRowString, out endRowInt))
                            {
                                endRow = endRowInt;
                            }
                        }
                    }
                    // For OData previews, RowLimit is set on the value returned by Clone rather
                    // than on the instance passed in, capping the preview at PreviewViewRowLimit
                    // rows.
                    if (_useOdata && ViewDefn.IsPreview)
                    {
                        ViewDefn = ViewDefn.Clone<ESViewDefn>();
                        ViewDefn.RowLimit = _esConfig.PreviewViewRowLimit;
                    }

                    response.Results = _tm1ApiManager.TM1ViewByDefn(ViewDefn, _esConfig.LargeViewThreshold, ref isAboveThreshold, setParent, startRow, endRow, _esConfig.EmailInfoGet(), false, onObjectCreated, _esConfig.ViewChunkSize);
                    response.IsAboveThreshold = isAboveThreshold;

                    // Without OData, every title, row and column dimension of the definition is
                    // loaded into the global cache after the view is fetched. A dimension listed
                    // in several places is loaded once per listing.
                    if (!_useOdata)
                    {
                        foreach (ESTitleDefn md in ViewDefn.TitleDims)
                        {
                            GlobalCacheLoadDimension(md.Name);
                        }

                        foreach (ESRowDefn md in ViewDefn.RowDims)
                        {
                            GlobalCacheLoadDimension(md.Name);
                        }

                        foreach (ESColumnDefn md in ViewDefn.ColumnDims)
                        {
                            GlobalCacheLoadDimension(md.Name);
                        }
                    }
                }
                else
                {
                    // The admin branch builds a fresh manager from the global language, logger,
                    // config, data cache and default connection. It logs in with the admin flag,
                    // then fetches with threshold 0, setParent true, no email info and a chunk
                    // size of 5000.
                    tm1ApiManager = new TM1APINet.TM1APINetManager(Global.GetLanguage(), Global.GetLogger());
                    tm1ApiManager.Initialize(Global.GetConfig(), Global.GetDataCache(), Global.GetDefaultConnectionName());
                    TM1Login(true, tm1ApiManager);
                    response.Results = tm1ApiManager.TM1ViewByDefn(ViewDefn, 0, ref isAboveThreshold, true, 0, 0, null, false, onObjectCreated, 5000);
                }
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            finally
            {
                // Only the admin branch assigns this local manager, so the shared _tm1ApiManager
                // is never disconnected here. A failed disconnect is swallowed so it cannot
                // replace the response already built.
                try
                {
                    if (tm1ApiManager != null)
                        tm1ApiManager.Disconnect();
                }
                catch
                {

                }
            }

            return response;
        }

        /// <summary>
        /// Returns the view serialized as text. The result is wrapped as a published view, a
        /// response type is generated for it, the result is mapped into that type with AutoMapper,
        /// and the output is written in the definition's OutputFormat.
        /// </summary>
        public TM1ViewByDefnStringResponse TM1ViewByDefnString(Stream ViewDefn)
        {
            TM1ViewByDefnStringResponse response = new TM1ViewByDefnStringResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                ESViewDefn viewDefn = ESViewDefnExtract(ViewDefn);
                if (viewDefn != null)
                {
                    // Parent links are requested only for flattened definitions that carry at
                    // least one mapping.
                    var setParent = viewDefn.IsFlattened && viewDefn.Mappings != null && viewDefn.Mappings.Count > 0;
                    TM1ViewByDefnResponse tm1ViewByDefnResponse = TM1ViewByDefn(viewDefn, setParent);
                    var publishedView = new ESPublishedView() { Results = new ESResponse() { Results = tm1ViewByDefnResponse.Results, ErrorInfo = tm1ViewByDefnResponse.ErrorInfo }, ViewDefn = viewDefn };
                    // A failed fetch returns its ErrorInfo directly, skipping type generation and
                    // serialization.
                    if (!publishedView.Results.ErrorInfo.Success)
                    {
                        response.ErrorInfo = publishedView.Results.ErrorInfo;
                        return response;
                    }
                    else
                    {
                        // Appending the current tick count gives each call its own method name,
                        // for example "SalesView" with ticks 1234 becomes "SalesView1234". Because
                        // publishedView.ViewDefn is the same object as viewDefn, later reads of
                        // viewDefn see the suffixed name too.
                        publishedView.ViewDefn.MethodName = viewDefn.GetMethodName() + DateTime.Now.Ticks.ToString();
                        ((ESView)publishedView.Results.Results).RefParent = this;
                        var viewType = ServiceContractGenerator.GenerateResponseType(publishedView);
                        var which = Mapper.Map(publishedView.Results, typeof(ESResponse), viewType);
                        response.Results = MiscUtils.ObjectToString(which, viewDefn.OutputFormat);
                        response.IsAboveThreshold = tm1ViewByDefnResponse.IsAboveThreshold;
                    }
                }
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Passes the cube name, MDX text and label flag straight to the shared manager after
        /// login.
        /// </summary>
        public TM1ViewByMDXResponse TM1ViewByMDX(string CubeName, string MDX, bool UseLabels)
        {
            TM1ViewByMDXResponse response = new TM1ViewByMDXResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                response.Results = _tm1ApiManager.TM1ViewByMDX(CubeName, MDX, UseLabels);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }


        /// <summary>
        /// Returns a stored definition when ESMgrWeb has one; otherwise it asks TM1, which applies
        /// LargeSubsetThreshold and the Private flag itself.
        /// </summary>
        public TM1ViewDefnGetResponse TM1ViewDefnGet(string CubeName, string ViewName, bool Private)
        {
            TM1ViewDefnGetResponse response = new TM1ViewDefnGetResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // ESWebDataPath must be set before any ESMgrWeb lookup so it reads from the web
                // data folder.
                ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;
                var viewDefn = ESMgrWeb.ESViewDefnGet(CubeName, ViewName);
                if (viewDefn == null)
                {
                    TM1Login();
                    viewDefn = _tm1ApiManager.TM1ViewDefnGet(CubeName, ViewName, _esConfig.LargeSubsetThreshold, Private);
                }
                else
                {
                    // For stored definitions, only row dimensions flagged above threshold are
                    // trimmed to their first LargeSubsetThreshold members; a threshold of 100 cuts
                    // 250 members to 100. A threshold of 0 or less skips trimming entirely.
                    if (_esConfig.LargeSubsetThreshold > 0)
                    {
                        foreach (ESRowDefn rd in viewDefn.RowDims)
                        {
                            if (rd.IsAboveThreshold)
                            {
                                if (rd.Members != null && rd.Members.Count > 0)
                                {
                                    rd.Members = new ESDimensionMemberList(rd.Members.Take(_esConfig.LargeSubsetThreshold));
                                }
                            }
                        }
                    }

                }

                response.Results = viewDefn;
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Validation is just a parse: a valid stream comes back as the parsed definition, and a
        /// parse exception comes back through ErrorInfo.
        /// </summary>
        public TM1ViewDefnValidateResponse TM1ViewDefnValidate(Stream ViewDefn)
        {
            TM1ViewDefnValidateResponse response = new TM1ViewDefnValidateResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                response.Results = ESViewDefnExtract(ViewDefn);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Deletes a published view and clears it from the global view cache. It then removes the
        /// first configured GlobalCacheViews entry whose name matches the method name
        /// case-insensitively, so the view is not recached.
        /// </summary>
        [AdminMethod]
        public TM1ViewDefnDeleteResponse TM1ViewDefnDelete(ESViewDefn ViewDefn)
        {
            TM1ViewDefnDeleteResponse response = new TM1ViewDefnDeleteResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                ESMgrWeb.ESPublishedViewDelete(ViewDefn);
                ESCache.ViewGlobalRemove(ViewDefn.GetMethodName());
                var cachedView = _esConfig.GlobalCacheViews.FirstOrDefault(x => x.Name.ToLower() == ViewDefn.GetMethodName().ToLower());
                if (cachedView != null)
                {
                    _esConfig.GlobalCacheViews.Remove(cachedView);
                }
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Saves the given definition through ESMgrWeb after pointing it at the web data folder; on
        /// success the response carries no Results.
        /// </summary>
        public TM1ViewDefnUpdateResponse TM1ViewDefnUpdate(ESViewDefn ViewDefn)
        {
            TM1ViewDefnUpdateResponse response = new TM1ViewDefnUpdateResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;
                ESMgrWeb.ESViewDefnUpdate(ViewDefn);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

    }
}
