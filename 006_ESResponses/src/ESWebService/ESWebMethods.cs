/*
 * Exposes the ESWeb service endpoints, and nearly all of them follow one pattern: create the
 * response, check permission with the method's own MethodBase, log in to TM1 where the server is
 * needed, delegate to _tm1ApiManager or ESMgrWeb, and turn any exception into the response's
 * ErrorInfo. Dimension member queries also load the dimension into the global cache after a
 * successful fetch. Library and published-process endpoints work through ESMgrWeb and the
 * Libraries member, and only reach TM1 when a definition is not found locally. All
 * process-execution endpoints meet in the private TM1ProcessExecute. That method maps caller
 * values onto the server's process parameters, builds the optional e-mail settings, and runs the
 * process either inline or on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Reflection;
using ESManager;
using ESWebService;
using ESResponses;
using RenneNia;
using ESObjects;
using ESWebService.Utils;
using System.Web;

namespace ESWebService
{ 
    public partial class ESWeb : ESBase, IESWebBase
    {
        #region iESWebService Method Implementations

        /// <summary>
        /// TM1DimensionLeaves
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public TM1DimensionLeavesResponse TM1DimensionLeaves(string DimName, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            
            // The response is created before the try so the catch block has an object to fill.
            // When anything below throws, Results stays unset and the failure is reported only
            // through ErrorInfo, so the caller gets a response instead of an exception.
            TM1DimensionLeavesResponse response = new TM1DimensionLeavesResponse();

            try
            {
                // The permission check comes before the TM1 login, so a refused call never opens a
                // session. It receives the MethodBase of the running method, which ties the check
                // to this particular endpoint. Because it sits inside the try, a refusal comes
                // back as ErrorInfo.
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // Each _tm1ApiManager call in this file is preceded by a TM1Login call in the same
                // method or in the private TM1ProcessExecute.
                TM1Login();
                response.Results = _tm1ApiManager.TM1DimensionLeaves(DimName, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
                // This cache load is reached only when the fetch above succeeded, because an
                // exception from the manager jumps straight to the catch. If the cache load itself
                // throws, Results is already set, so the response carries both Results and
                // ErrorInfo.
                GlobalCacheLoadDimension(DimName);
            }
            catch (Exception e)
            {
                // ESErrorGet receives the exception together with this method's MethodBase, and
                // its result becomes the only error report the caller sees.
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return response;
        }

        /// <summary>
        /// TM1DimensionMembers
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="BreakHierarchy"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public TM1DimensionMembersResponse TM1DimensionMembers(string DimName, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            
            TM1DimensionMembersResponse response = new TM1DimensionMembersResponse();

            try
            {
                // The same guard order as TM1DimensionLeaves applies: permission, then login, then
                // the manager call.
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // BreakHierarchy, Sort and the five attribute names are passed through unchanged.
                // Nothing here checks them, so null or empty values reach the manager as given.
                response.Results = _tm1ApiManager.TM1DimensionMembers(DimName, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
                // This runs only after a successful fetch, so a failed member query never triggers
                // the cache load for the dimension.
                GlobalCacheLoadDimension(DimName);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1DimensionMembersByAttribute
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="AttrName"></param>
        /// <param name="AttrValue"></param>
        /// <param name="BreakHierarchy"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public TM1DimensionMembersByAttributeResponse TM1DimensionMembersByAttribute(string DimName, string AttrName, string AttrValue, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            
            TM1DimensionMembersByAttributeResponse response = new TM1DimensionMembersByAttributeResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // AttrName and AttrValue select the members, while AttrName1 to AttrName5 are
                // passed separately. This method does no matching or validation of its own, so
                // comparison rules are whatever the manager applies.
                response.Results = _tm1ApiManager.TM1DimensionMembersByAttribute(DimName, AttrName, AttrValue, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
                GlobalCacheLoadDimension(DimName);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1DimensionMembersByLevel
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="Level"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public TM1DimensionMembersByLevelResponse TM1DimensionMembersByLevel(string DimName, int Level, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            
            TM1DimensionMembersByLevelResponse response = new TM1DimensionMembersByLevelResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // Level is an int passed without any range check here, so a negative or too-large
                // level is left entirely to the manager.
                response.Results = _tm1ApiManager.TM1DimensionMembersByLevel(DimName, Level, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
                GlobalCacheLoadDimension(DimName);

            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return response;
        }

        /// <summary>
        /// TM1DimensionMembersByLevelFromMember
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="Level"></param>
        /// <param name="MemberID"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public TM1DimensionMembersByLevelFromMemberResponse TM1DimensionMembersByLevelFromMember(string DimName, int Level, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            
            TM1DimensionMembersByLevelFromMemberResponse response = new TM1DimensionMembersByLevelFromMemberResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // MemberID and Level are both forwarded as given. Whether the member must exist in
                // DimName is decided by the manager, and a failure there skips the cache load
                // below.
                response.Results = _tm1ApiManager.TM1DimensionMembersByLevelFromMember(DimName, Level, MemberID, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
                GlobalCacheLoadDimension(DimName);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1DimensionMembersByMDX
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="MDX"></param>
        /// <param name="BreakHierarchy"></param>
        /// <returns></returns>
        public TM1DimensionMembersByMDXResponse TM1DimensionMembersByMDX(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            
            TM1DimensionMembersByMDXResponse response = new TM1DimensionMembersByMDXResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // This query takes no Sort argument, unlike the other member lists, so the result
                // order is whatever the manager returns for the MDX.
                response.Results = _tm1ApiManager.TM1DimensionMembersByMDX(DimName, MDX, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
                GlobalCacheLoadDimension(DimName);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1DimensionSizeGet
        /// </summary>
        /// <param name="DimName"></param>
        /// <returns></returns>
        public TM1DimensionSizeGetResponse TM1DimensionSizeGet(string DimName)
        {
            TM1DimensionSizeGetResponse response = new TM1DimensionSizeGetResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // No GlobalCacheLoadDimension call follows here, so asking for a dimension's size
                // never loads that dimension into the global cache.
                response.Results = _tm1ApiManager.TM1DimensionSizeGet(DimName);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1DimensionSubsets
        /// </summary>
        /// <param name="DimName"></param>
        /// <returns></returns>
        public TM1DimensionSubsetsResponse TM1DimensionSubsets(string DimName, bool IncludePrivateSubsets, bool DisplayPublishedSubsetsOnly)
        {
            
            TM1DimensionSubsetsResponse response = new TM1DimensionSubsetsResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // PublishedSubsets, a member of this class, is handed to the manager along with
                // the two flags. This method adds no filtering of its own, so any effect of
                // DisplayPublishedSubsetsOnly is decided inside the manager.
                response.Results = _tm1ApiManager.TM1DimensionSubsets(DimName, IncludePrivateSubsets, DisplayPublishedSubsetsOnly, PublishedSubsets);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }


        /// <summary>
        /// TM1ServerDimensions
        /// </summary>
        /// <returns></returns>
        public TM1ServerDimensionsResponse TM1ServerDimensions(bool IncludeControlObjects, bool DisplayPublishedOnly)
        {
            
            TM1ServerDimensionsResponse response = new TM1ServerDimensionsResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // There is no dimension name here, so no cache load follows. PublishedSubsets is
                // passed again, this time alongside IncludeControlObjects and
                // DisplayPublishedOnly.
                response.Results = _tm1ApiManager.TM1ServerDimensions(IncludeControlObjects, DisplayPublishedOnly, PublishedSubsets);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// ESLibrariesGet
        /// </summary>
        /// <returns></returns>
        public ESLibrariesGetResponse ESLibrariesGet()
        {
            
            ESLibrariesGetResponse response = new ESLibrariesGetResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // Libraries is read from this class without a TM1 login, so this endpoint works
                // even when the TM1 server cannot be reached.
                response.Libraries = Libraries;
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return response;
        }

        /// <summary>
        /// ESLibraryGet
        /// </summary>
        /// <param name="LibraryName"></param>
        /// <returns></returns>
        public ESLibraryGetResponse ESLibraryGet(string LibraryName)
        {
            ESLibraryGetResponse response = new ESLibraryGetResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // Both sides are lowercased, so the match ignores case; for example, "Sales" finds
                // a library named "SALES". When nothing matches, Library stays null with no
                // ErrorInfo set. A null LibraryName, or a library whose Name is null, throws
                // inside the lambda and ends up in ErrorInfo.
                response.Library = Libraries.FirstOrDefault(x => x.Name.ToLower() == LibraryName.ToLower());
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// ESLibrarySave
        /// </summary>
        /// <param name="Library"></param>
        /// <returns></returns>
        [AdminMethod]
        public ESLibrarySaveResponse ESLibrarySave(ESLibrary Library)
        {
            ESLibrarySaveResponse response = new ESLibrarySaveResponse();

            try
            {
                // The method carries AdminMethod, and the permission check runs before anything is
                // saved, so a refused call changes nothing.
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // Saving goes through ESMgrWeb rather than TM1, so no login is needed. The
                // response has no payload, and success shows only as an unset ErrorInfo.
                ESMgrWeb.ESLibrarySave(Library);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// ESLibraryDelete
        /// </summary>
        /// <param name="Library"></param>
        /// <returns></returns>
        [AdminMethod]
        public ESLibraryDeleteResponse ESLibraryDelete(ESLibrary Library)
        {
            ESLibraryDeleteResponse response = new ESLibraryDeleteResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // The library object is passed whole to ESMgrWeb, and this method does not check
                // whether it exists first.
                ESMgrWeb.ESLibraryDelete(Library);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1Member
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="MemberID"></param>
        /// <returns></returns>
        public TM1MemberResponse TM1Member(string DimName, string MemberID, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            
            TM1MemberResponse response = new TM1MemberResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // Unlike the dimension-wide queries, a single-member lookup does not trigger
                // GlobalCacheLoadDimension.
                response.Results = _tm1ApiManager.TM1Member(DimName, MemberID, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1MemberAttributeGet
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="MemberID"></param>
        /// <param name="AttrName"></param>
        /// <returns></returns>
        public TM1MemberAttributeGetResponse TM1MemberAttributeGet(string DimName, string MemberID, string AttrName)
        {
            
            TM1MemberAttributeGetResponse response = new TM1MemberAttributeGetResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // DimName, MemberID and AttrName go straight to the manager; the value read comes
                // back in Results.
                response.Results = _tm1ApiManager.TM1MemberAttributeGet(DimName, MemberID, AttrName);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1MemberAttributeSet
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="MemberID"></param>
        /// <param name="AttrName"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public TM1MemberAttributeSetResponse TM1MemberAttributeSet(string DimName, string MemberID, string AttrName, string Value)
        {
            
            TM1MemberAttributeSetResponse response = new TM1MemberAttributeSetResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // The setter's outcome is not stored, so a caller can tell success only from the
                // absence of ErrorInfo.
                _tm1ApiManager.TM1MemberAttributeSet(DimName, MemberID, AttrName, Value);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1MemberChildren
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="MemberID"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public TM1MemberChildrenResponse TM1MemberChildren(string DimName, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            
            TM1MemberChildrenResponse response = new TM1MemberChildrenResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // Only the direct children query runs here. Sort and the attribute names are
                // forwarded unchanged, and there is no cache load.
                response.Results = _tm1ApiManager.TM1MemberChildren(DimName, MemberID, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1MemberDrill
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="MemberID"></param>
        /// <param name="BreakHierarchy"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public TM1MemberDrillResponse TM1MemberDrill(string DimName, string MemberID, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            
            TM1MemberDrillResponse response = new TM1MemberDrillResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // BreakHierarchy and Sort are forwarded with the member; the drill logic itself
                // lives in the manager.
                response.Results = _tm1ApiManager.TM1MemberDrill(DimName, MemberID, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1MemberExists
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="MemberID"></param>
        /// <returns></returns>
        public TM1MemberExistsResponse TM1MemberExists(string DimName, string MemberID)
        {
            
            TM1MemberExistsResponse response = new TM1MemberExistsResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // The existence test's answer is placed in Results. An exception during the test
                // surfaces as ErrorInfo rather than as a false result.
                response.Results = _tm1ApiManager.TM1MemberExists(DimName, MemberID);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1MemberLeaves
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="MemberID"></param>
        /// <param name="Sort"></param>
        /// <returns></returns>
        public TM1MemberLeavesResponse TM1MemberLeaves(string DimName, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5)
        {
            
            TM1MemberLeavesResponse response = new TM1MemberLeavesResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // Leaves below MemberID are fetched the same way as the children and drill
                // queries, with no cache step afterwards.
                response.Results = _tm1ApiManager.TM1MemberLeaves(DimName, MemberID, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1ProcessDefnGet
        /// </summary>
        /// <param name="ProcessName"></param>
        /// <returns></returns>
        public TM1ProcessDefnGetResponse TM1ProcessDefnGet(string ProcessName)
        {
            
            TM1ProcessDefnGetResponse response = new TM1ProcessDefnGetResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // The data path is set on ESMgrWeb before the lookup, because the lookup on the
                // next line reads published definitions through ESMgrWeb.
                ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;

                ESProcessDefn ProcessDefn = ESMgrWeb.ESProcessDefnGet(ProcessName);

                // A locally published definition takes priority. Only when none is found by this
                // name does the method ask the TM1 server.
                if (ProcessDefn == null)
                {
                    // The login happens only on this fallback branch, so a request answered from
                    // published definitions needs no TM1 session.
                    TM1Login();
                    ProcessDefn = _tm1ApiManager.TM1ProcessDefnGet(ProcessName);
                }

                response.Results = ProcessDefn;
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return response;
        }

        /// <summary>
        /// TM1ProcessDefnSave
        /// </summary>
        /// <param name="ProcessDefn"></param>
        /// <returns></returns>
        [AdminMethod]
        public TM1ProcessDefnSaveResponse TM1ProcessDefnSave(ESProcessDefn ProcessDefn)
        {
            
            TM1ProcessDefnSaveResponse response = new TM1ProcessDefnSaveResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // The definition is stamped with GetVersionString before it is saved, so each
                // stored definition carries the service version that wrote it. A null ProcessDefn
                // throws a NullReferenceException here, and it is reported through ErrorInfo.
                ProcessDefn.Version = GetVersionString();
                ESMgrWeb.ESPublishedProcessSave(ProcessDefn);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1ProcessDefnDelete
        /// </summary>
        /// <param name="ProcessDefn"></param>
        /// <returns></returns>
        [AdminMethod]
        public TM1ProcessDefnDeleteResponse TM1ProcessDefnDelete(ESProcessDefn ProcessDefn)
        {
            
            TM1ProcessDefnDeleteResponse response = new TM1ProcessDefnDeleteResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // Deletion goes only through ESMgrWeb; the TM1 server is not contacted.
                ESMgrWeb.ESPublishedProcessDelete(ProcessDefn);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1ProcessExecute
        /// </summary>
        /// <param name="ProcessName"></param>
        /// <param name="Param1"></param>
        /// <param name="Param2"></param>
        /// <param name="Param3"></param>
        /// <param name="Param4"></param>
        /// <param name="Param5"></param>
        /// <param name="Param6"></param>
        /// <param name="Param7"></param>
        /// <param name="Param8"></param>
        /// <param name="Param9"></param>
        /// <param name="Param10"></param>
        /// <param name="Param11"></param>
        /// <param name="Param12"></param>
        /// <param name="Param13"></param>
        /// <param name="Param14"></param>
        /// <param name="Param15"></param>
        /// <returns></returns>
        public TM1ProcessExecuteResponse TM1ProcessExecute(string ProcessName,
            string Param1, string Param2, string Param3, string Param4, string Param5,
            string Param6, string Param7, string Param8, string Param9, string Param10,
            string Param11, string Param12, string Param13, string Param14, string Param15)
        {
            // This permission check sits before the try, unlike the other endpoints. An exception
            // it throws leaves the method directly instead of being converted into ErrorInfo.
            EnsureMethodPermission(MethodBase.GetCurrentMethod());

            TM1ProcessExecuteResponse response = new TM1ProcessExecuteResponse();
            // The list is positional, and its entries carry only ParamValue. It always holds 15
            // entries, with null for any ParamN the caller left out, and the private
            // TM1ProcessExecute decides how the entries are matched to server parameters.
            ParameterList Parameters = new ParameterList();

            Parameters.Add(new Parameter() { ParamValue = Param1 });
            Parameters.Add(new Parameter() { ParamValue = Param2 });
            Parameters.Add(new Parameter() { ParamValue = Param3 });
            Parameters.Add(new Parameter() { ParamValue = Param4 });
            Parameters.Add(new Parameter() { ParamValue = Param5 });
            Parameters.Add(new Parameter() { ParamValue = Param6 });
            Parameters.Add(new Parameter() { ParamValue = Param7 });
            Parameters.Add(new Parameter() { ParamValue = Param8 });
            Parameters.Add(new Parameter() { ParamValue = Param9 });
            Parameters.Add(new Parameter() { ParamValue = Param10 });
            Parameters.Add(new Parameter() { ParamValue = Param11 });
            Parameters.Add(new Parameter() { ParamValue = Param12 });
            Parameters.Add(new Parameter() { ParamValue = Param13 });
            Parameters.Add(new Parameter() { ParamValue = Param14 });
            Parameters.Add(new Parameter() { ParamValue = Param15 });
            
            try
            {
                // These defaults apply when the name is not a published process: the run is in the
                // foreground, and with an empty SuccessNotify no e-mail settings are built later.
                bool IsBackground = false;
                string SuccessNotify = "";
                ESProcessDefn processDefn = null;

                //see if this is a published process
                ESBase pub = ESManager.ESMgrWeb.FindPublishedObject(ProcessName);

                // The type test also accepts types derived from ESProcessDefn. Any other object
                // is not treated as published, and the process then runs by name with the
                // positional parameters.
                if (pub is ESProcessDefn)
                {
                    // A published definition overrides the defaults with its own Background and
                    // SuccessNotify values, so the caller cannot choose between a foreground and a
                    // background run here.
                    processDefn = (ESProcessDefn)pub;
                    IsBackground = processDefn.Background;
                    SuccessNotify = processDefn.SuccessNotify;
                }

                // The private overload receives a null processDefn for unpublished names, and that
                // null is what selects its positional parameter branch.
                TM1ProcessExecute(ProcessName, SuccessNotify, processDefn, Parameters, IsBackground);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }
    
        /// <summary>
        /// Both published and unpublished runs end up here. The server's parameter list is filled
        /// either by name, from the published definition, or by position, from Parameters. E-mail
        /// settings are then built if any notification is requested, and the process runs inline or
        /// on a new background thread. When it runs inline, exceptions propagate to the public
        /// caller's catch.
        /// </summary>
        private void TM1ProcessExecute(string ProcessName, string SuccessNotify, ESProcessDefn processDefn, ParameterList Parameters, bool IsBackground)
        {
            // The login comes first because the parameter lookup below already needs the server.
            // TM1ProcessExecuteByDefn has logged in before calling, so on that path TM1Login runs
            // twice.
            TM1Login();
            string TM1ProcessName = "";
            EmailInfo emailInfo = null;
            bool NotifyOnSuccess = false;
            bool NotifyOnFailure = false;
            List<ESProcessParameter> processParams = null;

            // The cast to TM1ProcessDefn in this branch throws InvalidCastException for any other
            // ESProcessDefn subtype, and the public caller reports that exception as ErrorInfo.
            if (processDefn != null)
            {   //this is a published process
                NotifyOnSuccess = processDefn.NotifyOnSuccess;
                NotifyOnFailure = processDefn.NotifyOnFailure;
                TM1ProcessName = ((TM1ProcessDefn)processDefn).Name;
                // The server's current parameter list is the base of the run. Any server parameter
                // without a matching published entry keeps the default the server reported.
                processParams = _tm1ApiManager.TM1ProcessParameters(TM1ProcessName);
                // The published parameters are cloned, so the lookups below work on a copy rather
                // than on the list inside the published definition.
                List<ESProcessParameter> pubParams = ((TM1ProcessDefn)processDefn).Parameters.Clone();

                for (int i = 0; i < processParams.Count; i++)
                {
                    ESProcessParameter processParam = processParams[i];
                    // The name match ignores case, and only parameters flagged IncludeInWebMethod
                    // can receive a value. An excluded published parameter leaves the server
                    // default untouched.
                    ESProcessParameter pubParam = pubParams.FirstOrDefault(x => x.Name.ToLower() == processParam.Name.ToLower() && x.IncludeInWebMethod);

                    if (pubParam != null)
                    {
                        // The key callers must use is WebMethodName when it is set, and the
                        // parameter's own Name otherwise. For example, a parameter named Region
                        // with WebMethodName pRegion is looked up as pRegion.
                        string keyName = string.IsNullOrEmpty(pubParam.WebMethodName) ? pubParam.Name : pubParam.WebMethodName;
                        Parameter passedParam = null;
                        string paramValue = "";

                        if (Parameters != null)
                        {
                            // When Parameters is null, as with TM1ProcessExecuteByDefn, this
                            // lookup is skipped and every included parameter falls back to its
                            // published Default.
                            if ((passedParam = Parameters.FindCleanParameter(keyName)) != null)
                            {
                                paramValue = passedParam.ParamValue.ToString();
                            }
                        }

                        // A missing value and an empty one are treated alike. For example, with
                        // pRegion passed as "" and a published Default of "North", the server
                        // parameter gets "North".
                        if (string.IsNullOrEmpty(paramValue))
                        {
                            paramValue = pubParam.Default;
                        }
                        // The chosen value is written into Default on the server parameter object,
                        // and that list is what the process is executed with.
                        processParam.Default = paramValue;
                    }
                }
            }
            else
            {   //not a published process
                // For an unpublished process, the caller's name is used as the TM1 process name
                // directly.
                TM1ProcessName = ProcessName;
                processParams = _tm1ApiManager.TM1ProcessParameters(TM1ProcessName);
                if (Parameters != null)
                {
                    // The mapping is purely positional and stops at the shorter list. For example,
                    // with 15 values passed and a process that has 3 parameters, only Param1 to
                    // Param3 are used and the rest are ignored.
                    for (int i = 0; i < Parameters.Count && i < processParams.Count; i++)
                    {
                        // A null ParamValue leaves the server default in place.
                        if (Parameters[i].ParamValue == null)
                        {
                            continue;
                        }
                        // An empty string is not null, so "" overwrites the server default here,
                        // unlike the published branch, which replaces empty values with the
                        // published Default.
                        string paramValue = Parameters[i].ParamValue.ToString();
                        processParams[i].Default = paramValue;
                    }
                }
            }

            // E-mail settings are built only when there is a recipient override or a notification
            // flag. Otherwise emailInfo stays null when the manager runs the process.
            if (!String.IsNullOrEmpty(SuccessNotify) || NotifyOnSuccess || NotifyOnFailure)
            {
                emailInfo = _esConfig.EmailInfoGet();
                // On the unpublished path, both flags are false, so the block can only be entered
                // through SuccessNotify, and success notification is then forced on. For example,
                // TM1ProcessExecuteBackground with an Email and an unpublished name yields
                // NotifyOnSuccess true and NotifyOnFailure false.
                emailInfo.NotifyOnSuccess = processDefn != null ? NotifyOnSuccess : true;    //for published processes override the emailInfo by the json NotifyOnSuccess.
                emailInfo.NotifyOnFailure = NotifyOnFailure;

                if (!String.IsNullOrEmpty(SuccessNotify))
                {
                    // A non-empty SuccessNotify replaces the configured success recipients;
                    // otherwise the recipients from _esConfig are kept.
                    emailInfo.SuccessRecipients = SuccessNotify;
                }
            }

            if (IsBackground)
            {
                // processParams, emailInfo and TM1ProcessName are captured by the delegate, so the
                // thread runs with the values computed above. The caller returns as soon as the
                // thread starts, so any exception thrown during the run never reaches the caller's
                // catch or ErrorInfo.
                System.Threading.Thread thread = new System.Threading.Thread((System.Threading.ThreadStart)delegate ()
                {
                    _tm1ApiManager.TM1ProcessExecute(TM1ProcessName, processParams, emailInfo);
                }
                ) { IsBackground = true };
                // Because IsBackground is set on the thread, it does not keep the hosting process
                // alive if that process shuts down before the run ends.
                thread.Start();
            }
            else
            {
                // The inline run blocks until the manager returns, so its exceptions travel up to
                // the public endpoint's catch.
                _tm1ApiManager.TM1ProcessExecute(TM1ProcessName, processParams, emailInfo);
            }
        }

        /// <summary>
        /// TM1ProcessExecuteBackground
        /// </summary>
        /// <param name="ProcessName"></param>
        /// <param name="Param1"></param>
        /// <param name="Param2"></param>
        /// <param name="Param3"></param>
        /// <param name="Param4"></param>
        /// <param name="Param5"></param>
        /// <param name="Param6"></param>
        /// <param name="Param7"></param>
        /// <param name="Param8"></param>
        /// <param name="Param9"></param>
        /// <param name="Param10"></param>
        /// <param name="Param11"></param>
        /// <param name="Param12"></param>
        /// <param name="Param13"></param>
        /// <param name="Param14"></param>
        /// <param name="Param15"></param>
        /// <returns></returns>
        public TM1ProcessExecuteBackgroundResponse TM1ProcessExecuteBackground(string Email, string ProcessName,
            string Param1, string Param2, string Param3, string Param4, string Param5,
            string Param6, string Param7, string Param8, string Param9, string Param10,
            string Param11, string Param12, string Param13, string Param14, string Param15)
        {

            // This variant always runs in the background. A successful response means only that
            // the run was started, not that the process finished.
            TM1ProcessExecuteBackgroundResponse response = new TM1ProcessExecuteBackgroundResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());

                // The 15 values are gathered positionally exactly as in TM1ProcessExecute, but
                // here the permission check and list building both sit inside the try.
                ParameterList Parameters = new ParameterList();

                Parameters.Add(new Parameter() { ParamValue = Param1 });
                Parameters.Add(new Parameter() { ParamValue = Param2 });
                Parameters.Add(new Parameter() { ParamValue = Param3 });
                Parameters.Add(new Parameter() { ParamValue = Param4 });
                Parameters.Add(new Parameter() { ParamValue = Param5 });
                Parameters.Add(new Parameter() { ParamValue = Param6 });
                Parameters.Add(new Parameter() { ParamValue = Param7 });
                Parameters.Add(new Parameter() { ParamValue = Param8 });
                Parameters.Add(new Parameter() { ParamValue = Param9 });
                Parameters.Add(new Parameter() { ParamValue = Param10 });
                Parameters.Add(new Parameter() { ParamValue = Param11 });
                Parameters.Add(new Parameter() { ParamValue = Param12 });
                Parameters.Add(new Parameter() { ParamValue = Param13 });
                Parameters.Add(new Parameter() { ParamValue = Param14 });
                Parameters.Add(new Parameter() { ParamValue = Param15 });
                
                ESProcessDefn processDefn = null;
                //see if this is a published process
                ESBase pub = ESManager.ESMgrWeb.FindPublishedObject(ProcessName);

                if (pub is ESProcessDefn)
                {
                    processDefn = (ESProcessDefn)pub;
                }

                // Email stands in for SuccessNotify, and true is passed for IsBackground
                // regardless of the published definition's Background flag.
                TM1ProcessExecute(ProcessName, Email, processDefn, Parameters, true);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1ProcessExecuteByDefn
        /// </summary>
        /// <param name="ProcessDefn"></param>
        /// <returns></returns>
        public TM1ProcessExecuteByDefnResponse TM1ProcessExecuteByDefn(ESProcessDefn ProcessDefn)
        {
            // A null parameter list is passed on, so every included parameter of the definition
            // takes its published Default.
            return TM1ProcessExecuteByDefn(ProcessDefn, null);
        }


        /// <summary>
        /// TM1ProcessExecuteByDefn
        /// </summary>
        /// <param name="ProcessDefn"></param>
        /// <returns></returns>
        private TM1ProcessExecuteByDefnResponse TM1ProcessExecuteByDefn(ESProcessDefn ProcessDefn, ParameterList paramList)
        {
            TM1ProcessExecuteByDefnResponse response = new TM1ProcessExecuteByDefnResponse();

            try
            {
                // The MethodBase here is that of this private overload, not the public
                // TM1ProcessExecuteByDefn, so the permission check sees the private method.
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();

                // The definition supplies the name, recipients and background flag. A definition
                // that is not a TM1ProcessDefn fails the cast, and the failure is reported through
                // ErrorInfo.
                TM1ProcessExecute(((TM1ProcessDefn)ProcessDefn).Name, ProcessDefn.SuccessNotify, ProcessDefn, paramList, ProcessDefn.Background);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1ProcessParameters
        /// </summary>
        /// <param name="ProcessName"></param>
        /// <returns></returns>
        public TM1ProcessParametersResponse TM1ProcessParameters(string ProcessName)
        {
            
            TM1ProcessParametersResponse response = new TM1ProcessParametersResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();

                // This returns the server's own parameter list, with the defaults the server
                // reports and no published overrides applied.
                response.Results = _tm1ApiManager.TM1ProcessParameters(ProcessName);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1ServerProcesses
        /// </summary>
        /// <param name="IncludeControlObjects"></param>
        /// <param name="IncludePrivateProcesses"></param>
        /// <returns></returns>
        public TM1ServerProcessesResponse TM1ServerProcesses(bool IncludeControlObjects, bool IncludePrivateProcesses, bool DisplayPublishedProcessesOnly)
        {            
            TM1ServerProcessesResponse response = new TM1ServerProcessesResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // PublishedProcesses is passed with the three flags; the filtering for
                // DisplayPublishedProcessesOnly is not done in this method.
                response.Results = _tm1ApiManager.TM1ServerProcesses(IncludeControlObjects, IncludePrivateProcesses, DisplayPublishedProcessesOnly, PublishedProcesses);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }

            return response;
        }

        /// <summary>
        /// TM1SandboxCommit
        /// </summary>
        /// <param name="SandboxName"></param>
        /// <returns></returns>
        [AdminMethod]
        public TM1SandboxCommitResponse TM1SandboxCommit(string SandboxName)
        {
            TM1SandboxCommitResponse response = new TM1SandboxCommitResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // Commit returns nothing here, so the caller sees success only as an unset
                // ErrorInfo.
                _tm1ApiManager.TM1SandboxCommit(SandboxName);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1SandboxCreate
        /// </summary>
        /// <param name="SandboxName"></param>
        /// <param name="BasedOn"></param>
        /// <returns></returns>
        [AdminMethod]
        public TM1SandboxCreateResponse TM1SandboxCreate(string SandboxName, string BasedOn)
        {
            TM1SandboxCreateResponse response = new TM1SandboxCreateResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // SandboxName and BasedOn are forwarded unchecked, so null or duplicate names are
                // handled by the manager.
                _tm1ApiManager.TM1SandboxCreate(SandboxName, BasedOn);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// TM1SandboxDelete
        /// </summary>
        /// <param name="SandboxName"></param>
        /// <returns></returns>
        [AdminMethod]
        public TM1SandboxDeleteResponse TM1SandboxDelete(string SandboxName)
        {
            TM1SandboxDeleteResponse response = new TM1SandboxDeleteResponse();

            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // As with create and commit, only the AdminMethod endpoint's permission check
                // stands between the caller and the manager call.
                _tm1ApiManager.TM1SandboxDelete(SandboxName);
            }
            catch (Exception e)
            {
                response.ErrorInfo = ESErrorGet(e, MethodBase.GetCurrentMethod());
            }
            return response;
        }


        #endregion

    }
}
