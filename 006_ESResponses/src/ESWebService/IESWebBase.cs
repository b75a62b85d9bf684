/*
 * Declares the HTTP surface of the web service as a WCF contract. Most members bind an HTTP verb
 * and a fixed route to a method, and the class that implements this interface does the work. Typed
 * parameters such as definitions, libraries and configuration objects are deserialized by WCF from
 * the request body, usually as members of a wrapper object named after each parameter. Stream
 * parameters hand the raw body to the implementation to parse itself. Results come back as
 * response objects serialized as JSON or XML per operation, and many operations also carry the
 * QVMethod attribute.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using ESObjects;
using ESResponses;
using ESWebService.Utils;

namespace ESWebService
{
    /// <summary>
    /// Defines WCF Service Contract
    /// </summary>
    [ServiceContract(Namespace = "ESWebServices")]
    public interface IESWebBase
    {
        #region TM1SQL Methods

        /// <summary>
        /// The query definition arrives as a raw Stream, so the implementation reads and parses the
        /// XML body itself instead of WCF deserializing a typed object; the reply is serialized as
        /// XML to match the request format.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", UriTemplate = "/SQLQueryByDefn",
                   RequestFormat = WebMessageFormat.Xml)]
        SQLQueryByDefnResponse SQLQueryByDefn(Stream SQLDefn);

        /// <summary>
        /// Has the same XML-in, XML-out Stream shape as SQLQueryByDefn; only the route and the
        /// response type differ, so a client can switch between the two by changing the URL.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", UriTemplate = "/SQLQueryByDefnString",
                   RequestFormat = WebMessageFormat.Xml)]
        SQLQueryByDefnStringResponse SQLQueryByDefnString(Stream SQLDefn);

        /// <summary>
        /// ParentName and PublishedOnly are not named in the UriTemplate, so WCF's template binding
        /// does not read them from the URL path or query string.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SQLDefnGet", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        SQLDefnGetResponse SQLDefnGet(string ParentName, bool PublishedOnly);


        /// <summary>
        /// The wrapped JSON body holds the definition under a member named after the parameter,
        /// e.g. {"SQLDefn": {...}}, which WCF deserializes into an SQLDefn object.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SQLDefnSave", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        SQLDefnSaveResponse SQLDefnSave(SQLDefn SQLDefn);

        /// <summary>
        /// Deletion is a POST rather than an HTTP DELETE, and it uses the same {"SQLDefn": ...}
        /// wrapper as SQLDefnSave, so the object a client saved can be sent back unchanged.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SQLDefnDelete", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        SQLDefnDeleteResponse SQLDefnDelete(SQLDefn SQLDefn);


        /// <summary>
        /// Takes the same raw XML Stream input as SQLQueryByDefn, so a client can post the
        /// definition document here before it runs it.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", UriTemplate = "/SQLDefnValidate",
                   RequestFormat = WebMessageFormat.Xml)]
        SQLDefnValidateResponse SQLDefnValidate(Stream SQLDefn);


        /// <summary>
        /// A parameterless JSON GET; nothing in the request narrows the list that comes back.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SQLLibraries", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        SQLLibrariesResponse SQLLibraries();

        /// <summary>
        /// An argument-free JSON GET, like SQLLibraries.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SQLTables", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        SQLTablesResponse SQLTables();

        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SQLViews", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        SQLViewsResponse SQLViews();

        /// <summary>
        /// TableName does not appear in the UriTemplate, so it is not bound from the query string.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SQLTableViews", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        SQLTableViewsResponse SQLTableViews(string TableName);


        /// <summary>
        /// Despite the Get in its name, this is a POST that takes its body as a raw Stream named
        /// ODBCDefn and answers in JSON, unlike the XML stream operations above.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", UriTemplate = "/SQLQueryFromDefnGet",
                   RequestFormat = WebMessageFormat.Json)]
        SQLQueryFromDefnGetResponse SQLQueryFromDefnGet(Stream ODBCDefn);


        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SQLStoredProcedures", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        SQLStoredProceduresResponse SQLStoredProcedures();

        /// <summary>
        /// With the Bare body style and one parameter, WCF expects ProcedureName as the whole
        /// request body rather than inside a wrapper object.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SQLStoredProcedureDefnGet", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        SQLStoredProcedureDefnGetResponse SQLStoredProcedureDefnGet(string ProcedureName);

        /// <summary>
        /// Uses the same Bare single-parameter shape as SQLStoredProcedureDefnGet.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SQLStoredProcedureViews", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        SQLStoredProcedureViewsResponse SQLStoredProcedureViews(string ProcedureName);


        /// <summary>
        /// The wrapped JSON member must be named StoredProcedureDefn, after the parameter and not
        /// the type SQLStoredProcedureDefn, e.g. {"StoredProcedureDefn": {...}}.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SQLStoredProcedureDefnSave", Method = "POST",
                   BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json)]
        SQLStoredProcedureDefnSaveResponse SQLStoredProcedureDefnSave(SQLStoredProcedureDefn StoredProcedureDefn);

        /// <summary>
        /// Uses the HTTP DELETE verb with a body, unlike SQLDefnDelete's POST, so clients must
        /// issue DELETE and send the wrapped {"StoredProcedureDefn": ...} object.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/SQLStoredProcedureDefnDelete", Method = "DELETE",
                   BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json)]
        SQLStoredProcedureDefnDeleteResponse SQLStoredProcedureDefnDelete(SQLStoredProcedureDefn StoredProcedureDefn);


        /// <summary>
        /// Takes raw Stream input and returns JSON; the stored-procedure execute pair exchanges
        /// JSON, while the SQL query pair exchanges XML.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST",
                   UriTemplate = "/SQLStoredProcedureExecuteByDefn", RequestFormat = WebMessageFormat.Json)]
        SQLStoredProcedureExecuteByDefnResponse SQLStoredProcedureExecuteByDefn(Stream StoredProcedureDefn);

        /// <summary>
        /// The string variant of SQLStoredProcedureExecuteByDefn: the request shape and route style
        /// are identical, and only the response type differs.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST",
                   UriTemplate = "/SQLStoredProcedureExecuteByDefnString", RequestFormat = WebMessageFormat.Json)]
        SQLStoredProcedureExecuteByDefnStringResponse SQLStoredProcedureExecuteByDefnString(Stream StoredProcedureDefn);


        /// <summary>
        /// Takes XML in and returns XML, so stored-procedure validation uses a different format
        /// from the JSON declared by the execute operations above it.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", UriTemplate = "/SQLStoredProcedureDefnValidate",
                   RequestFormat = WebMessageFormat.Xml)]
        SQLStoredProcedureDefnValidateResponse SQLStoredProcedureDefnValidate(Stream StoredProcedureDefn);

        #endregion

        #region ESConfig Calls

        /// <summary>
        /// A JSON GET with no inputs; it carries QVMethod in addition to the usual WCF attributes.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ConnectViewDefnListGet", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        TM1ConnectViewDefnListGetResponse TM1ConnectViewDefnListGet();

        /// <summary>
        /// Returns the same response type as TM1ConnectViewDefnListGet, so one client-side parser
        /// handles both replies.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ConnectViewDefnListReset", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        TM1ConnectViewDefnListGetResponse TM1ConnectViewDefnListReset();

        /// <summary>
        /// A parameterless JSON GET.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ConnectExtractTypesGet", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        TM1ConnectExtractTypesGetResponse TM1ConnectExtractTypesGet();

        #endregion

        #region Data Hub Calls

        /// <summary>
        /// The Bare style with no parameters means the request carries no body for WCF to read.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESConfigGet", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        ESConfigGetResponse ESConfigGet();

        /// <summary>
        /// A POST whose wrapped JSON body names its member Config, e.g. {"Config": {...}}, which
        /// WCF deserializes into an ESConfig.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESConfigSave", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESConfigSaveResponse ESConfigSave(ESConfig Config);


        /// <summary>
        /// MethodName is the only parameter under the Bare style and is absent from the
        /// UriTemplate, so WCF looks for it as the raw request body.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESMethodNameAvailable", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        ESMethodNameAvailableResponse ESMethodNameAvailable(string MethodName);


        /// <summary>
        /// Lists libraries with no input.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESLibrariesGet", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        ESLibrariesGetResponse ESLibrariesGet();

        /// <summary>
        /// LibraryName is not a template variable, so it is not bound from the URL.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESLibraryGet", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        ESLibraryGetResponse ESLibraryGet(string LibraryName);

        /// <summary>
        /// The wrapped body member is named Library; ESLibraryDelete expects the same ESLibrary
        /// shape under the same name.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESLibrarySave", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESLibrarySaveResponse ESLibrarySave(ESLibrary Library);

        /// <summary>
        /// Deletes through a POST that carries the whole ESLibrary object, not just its name,
        /// inside the {"Library": ...} wrapper.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESLibraryDelete", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESLibraryDeleteResponse ESLibraryDelete(ESLibrary Library);


        /// <summary>
        /// Path is a wrapped request member here, not a route segment, because the UriTemplate
        /// declares no variables.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESApplicationFileGet", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESApplicationFileGetResponse ESApplicationFileGet(string Path);

        /// <summary>
        /// File content arrives as a raw Stream named AppFileDefn, so the implementation parses the
        /// body itself.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESApplicationFilePut", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESApplicationFilePutResponse ESApplicationFilePut(Stream AppFileDefn);


        /// <summary>
        /// The four strings travel as members of one wrapped JSON object, e.g. {"Name": "a",
        /// "Path": "b", "Type": "c", "Reference": "d"}.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESApplicationCreate", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESApplicationCreateResponse ESApplicationCreate(string Name, string Path, string Type, string Reference);

        /// <summary>
        /// Takes the full ESApplicationDefn under the member AppDefn, unlike ESApplicationRemove,
        /// which identifies its target by Path.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESApplicationDelete", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESApplicationDeleteResponse ESApplicationDelete(ESApplicationDefn AppDefn);

        /// <summary>
        /// The Delete flag travels with Path in the wrapper, e.g. {"Path": "x", "Delete": true},
        /// and it is a JSON boolean rather than a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESApplicationRemove", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESApplicationRemoveResponse ESApplicationRemove(string Path, bool Delete);

        /// <summary>
        /// A parameterless JSON GET.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESApplications", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        ESApplicationsGetResponse ESApplications();

        /// <summary>
        /// Recurse and FollowLinks are bool parameters, so clients send them as JSON true or false
        /// rather than as text.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESApplicationDefnGet", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        ESApplicationDefnGetResponse ESApplicationDefnGet(string Path, bool Recurse, bool FollowLinks, string Filter);

        /// <summary>
        /// FolderName is the only wrapped member.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESApplicationFolderCreate", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESApplicationFolderCreateResponse ESApplicationFolderCreate(string FolderName);

        /// <summary>
        /// Returns ESApplicationRemoveResponse rather than a rename-specific type, so callers read
        /// its result with the same type as ESApplicationRemove.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESApplicationRename", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESApplicationRemoveResponse ESApplicationRename(string Path, string Name, bool RenameSource);

        /// <summary>
        /// Saves by sending the complete ESApplicationDefn in an {"AppDefn": ...} wrapper, the same
        /// member name that ESApplicationDelete expects.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESApplicationSave", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESApplicationSaveResponse ESApplicationSave(ESApplicationDefn AppDefn);

        #endregion

        #region TM1 Calls

        /// <summary>
        /// AppName and FolderPath are strings and IncludeContent is a boolean, all carried in the
        /// wrapper; none of them are taken from the URL.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ApplicationDefnGet", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ApplicationDefnGetResponse TM1ApplicationDefnGet(string AppName, string FolderPath, bool IncludeContent);

        /// <summary>
        /// Declared as a GET although it adds a file; FileLocation, FileName and FolderPath are
        /// each separate wrapped members.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ApplicationFileAdd", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ApplicationFileAddResponse TM1ApplicationFileAdd(string FileLocation, string FileName, string FolderPath);

        /// <summary>
        /// FolderPath and URLName are wrapped string members of a GET.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ApplicationURLDelete", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ApplicationURLDeleteResponse TM1ApplicationURLDelete(string FolderPath, string URLName);

        /// <summary>
        /// Uses WrappedRequest with no parameters, so there is nothing to unwrap.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ServerApplications", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ServerApplicationsResponse TM1ServerApplications();


        /// <summary>
        /// ChoreName is the sole Bare parameter, so it forms the entire request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ChoreDefnGet", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ChoreDefnGetResponse TM1ChoreDefnGet(string ChoreName);

        /// <summary>
        /// A POST with ChoreName as the whole Bare body, e.g. the JSON string "c1" rather than
        /// {"ChoreName": "c1"}.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ChoreExecute", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ChoreExecuteResponse TM1ChoreExecute(string ChoreName);

        /// <summary>
        /// The background variant adds Email and switches to WrappedRequest, so the body becomes
        /// {"Email": ..., "ChoreName": ...} instead of TM1ChoreExecute's bare string.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ChoreExecuteBackground", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ChoreExecuteBackgroundResponse TM1ChoreExecuteBackground(string Email, string ChoreName);

        /// <summary>
        /// IncludeControlObjects is a JSON boolean in the wrapper.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ServerChores", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ServerChoresResponse TM1ServerChores(bool IncludeControlObjects);


        /// <summary>
        /// CubeName is the sole Bare parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1CubeDimensions", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        TM1CubeDimensionsResponse TM1CubeDimensions(string CubeName);

        /// <summary>
        /// Has the same Bare single-parameter shape as TM1CubeDimensions.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1CubeRuleDefnGet", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        TM1CubeRuleDefnGetResponse TM1CubeRuleDefnGet(string CubeName);

        /// <summary>
        /// Takes CubeName plus two boolean flags, IncludePrivateViews and
        /// DisplayPublishedViewsOnly, which filter the view list.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1CubeViews", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        TM1CubeViewsResponse TM1CubeViews(string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly);

        /// <summary>
        /// Shares its parameter names and order, IncludeControlObjects then DisplayPublishedOnly,
        /// with TM1ServerDimensions.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ServerCubes", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ServerCubesResponse TM1ServerCubes(bool IncludeControlObjects, bool DisplayPublishedOnly);


        /// <summary>
        /// MemberIDFormat and AutoNumberByHierarchy travel in the wrapper alongside the names; no
        /// MemberID is supplied, unlike TM1DimensionInsertMember.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionAppendMember", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionAppendMemberResponse TM1DimensionAppendMember(string DimName, string ParentMemberID, string MemberIDFormat, bool AutoNumberByHierarchy, string MemberName);

        /// <summary>
        /// DimName is the only wrapped member.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionAttributes", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionAttributesResponse TM1DimensionAttributes(string DimName);

        /// <summary>
        /// Removes by DimName and MemberID; the AndChildren variant below takes exactly the same
        /// inputs.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionDeleteMember", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionDeleteMemberResponse TM1DimensionDeleteMember(string DimName, string MemberID);

        /// <summary>
        /// Takes the same two wrapped members as TM1DimensionDeleteMember.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionDeleteMemberAndChildren", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionDeleteMemberAndChildrenResponse TM1DimensionDeleteMemberAndChildren(string DimName, string MemberID);

        /// <summary>
        /// Weight is a double, so its JSON member is a number, e.g. {"Weight": 1.0}; MemberType is
        /// passed as free text.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionInsertMember", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionInsertMemberResponse TM1DimensionInsertMember(string DimName, string ParentMemberID, string MemberID, string MemberName, string MemberType, double Weight);

        /// <summary>
        /// Sort and up to five attribute names, AttrName1 to AttrName5, shape the result; this
        /// five-slot pattern repeats across the member queries below, so extending it means
        /// changing every one of those signatures.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionLeaves", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionLeavesResponse TM1DimensionLeaves(string DimName, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);

        /// <summary>
        /// Wrapped members are named after the parameters, so renaming BreakHierarchy or any
        /// AttrName slot changes the JSON that clients must send.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionMembers", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionMembersResponse TM1DimensionMembers(string DimName, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);

        /// <summary>
        /// AttrName and AttrValue are wrapped members separate from AttrName1 to AttrName5, so the
        /// unnumbered pair and the numbered slots must not be confused by clients.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionMembersByAttribute", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionMembersByAttributeResponse TM1DimensionMembersByAttribute(string DimName, string AttrName, string AttrValue, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);

        /// <summary>
        /// Level is an int, so it is sent as a JSON number such as 0 or 2.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionMembersByLevel", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionMembersByLevelResponse TM1DimensionMembersByLevel(string DimName, int Level, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);

        /// <summary>
        /// Matches TM1DimensionMembersByLevel with an added MemberID, which sits between Level and
        /// Sort.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionMembersByLevelFromMember", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionMembersByLevelFromMemberResponse TM1DimensionMembersByLevelFromMember(string DimName, int Level, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);

        /// <summary>
        /// The MDX expression travels as a string inside the wrapped body; unlike the
        /// DimensionMembers queries above it, this one has no Sort parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionMembersByMDX", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionMembersByMDXResponse TM1DimensionMembersByMDX(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);

        /// <summary>
        /// DimName is the only wrapped member.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionSizeGet", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionSizeGetResponse TM1DimensionSizeGet(string DimName);

        /// <summary>
        /// Follows the same private-then-published flag pattern as TM1CubeViews.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1DimensionSubsets", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1DimensionSubsetsResponse TM1DimensionSubsets(string DimName, bool IncludePrivateSubsets, bool DisplayPublishedSubsetsOnly);

        /// <summary>
        /// Takes the same two flags, in the same order, as TM1ServerCubes.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ServerDimensions", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ServerDimensionsResponse TM1ServerDimensions(bool IncludeControlObjects, bool DisplayPublishedOnly);


        /// <summary>
        /// A single-member lookup with the five attribute slots but no Sort.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1Member", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1MemberResponse TM1Member(string DimName, string MemberID, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);

        /// <summary>
        /// Takes the same first three parameters as TM1MemberAttributeSet; the Set variant adds
        /// Value, and both are GET requests.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1MemberAttributeGet", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        TM1MemberAttributeGetResponse TM1MemberAttributeGet(string DimName, string MemberID, string AttrName);

        /// <summary>
        /// Writes an attribute through a GET request; Value is typed as a string whatever type the
        /// attribute holds.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1MemberAttributeSet", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        TM1MemberAttributeSetResponse TM1MemberAttributeSet(string DimName, string MemberID, string AttrName, string Value);

        /// <summary>
        /// Has the same DimName, MemberID, Sort and five-slot shape as TM1MemberLeaves.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1MemberChildren", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1MemberChildrenResponse TM1MemberChildren(string DimName, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);

        /// <summary>
        /// Adds BreakHierarchy to the children and leaves shape.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1MemberDrill", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1MemberDrillResponse TM1MemberDrill(string DimName, string MemberID, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);

        /// <summary>
        /// Takes two wrapped strings and returns an existence result.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1MemberExists", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1MemberExistsResponse TM1MemberExists(string DimName, string MemberID);

        /// <summary>
        /// Shares its signature with TM1MemberChildren.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1MemberLeaves", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1MemberLeavesResponse TM1MemberLeaves(string DimName, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);


        /// <summary>
        /// ProcessName is the sole Bare parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ProcessDefnGet", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ProcessDefnGetResponse TM1ProcessDefnGet(string ProcessName);

        /// <summary>
        /// The wrapped body member ProcessDefn carries an ESProcessDefn; TM1ProcessDefnDelete and
        /// TM1ProcessExecuteByDefn accept the same member.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ProcessDefnSave", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ProcessDefnSaveResponse TM1ProcessDefnSave(ESProcessDefn ProcessDefn);

        /// <summary>
        /// A POST carrying the whole ESProcessDefn under ProcessDefn.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ProcessDefnDelete", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ProcessDefnDeleteResponse TM1ProcessDefnDelete(ESProcessDefn ProcessDefn);


        /// <summary>
        /// Param1 to Param15 are all strings, so numeric inputs are sent as text, e.g.
        /// {"ProcessName": "p", "Param1": "10"}; passing more than fifteen values needs a new
        /// signature.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ProcessExecute", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ProcessExecuteResponse TM1ProcessExecute(string ProcessName, string Param1, string Param2, string Param3, string Param4, string Param5, string Param6, string Param7,
                                                    string Param8, string Param9, string Param10, string Param11,
                                                    string Param12, string Param13, string Param14, string Param15);

        /// <summary>
        /// The background variant puts Email before ProcessName and keeps the same fifteen string
        /// slots.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ProcessExecuteBackground", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ProcessExecuteBackgroundResponse TM1ProcessExecuteBackground(string Email, string ProcessName, string Param1, string Param2, string Param3, string Param4, string Param5,
                                                                        string Param6, string Param7, string Param8, string Param9, string Param10,
                                                                        string Param11, string Param12, string Param13, string Param14,
                                                                        string Param15);

        /// <summary>
        /// Runs from a full definition object rather than from a name and parameters.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ProcessExecuteByDefn", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ProcessExecuteByDefnResponse TM1ProcessExecuteByDefn(ESProcessDefn ProcessDefn);


        /// <summary>
        /// ProcessName is a wrapped member of a GET.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ProcessParameters", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ProcessParametersResponse TM1ProcessParameters(string ProcessName);

        /// <summary>
        /// Three boolean filters in order: control objects, private processes, and published
        /// processes only.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ServerProcesses", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ServerProcessesResponse TM1ServerProcesses(bool IncludeControlObjects, bool IncludePrivateProcesses, bool DisplayPublishedProcessesOnly);


        /// <summary>
        /// A parameterless JSON GET.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ServerName", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        TM1ServerNameResponse TM1ServerName();


        /// <summary>
        /// Most sandbox operations are GETs that name the sandbox in a wrapped SandboxName member;
        /// TM1SandboxGetActive and TM1ServerSandboxes take no input.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SandboxCommit", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SandboxCommitResponse TM1SandboxCommit(string SandboxName);

        /// <summary>
        /// BasedOn is a second wrapped string that comes after the new SandboxName.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SandboxCreate", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SandboxCreateResponse TM1SandboxCreate(string SandboxName, string BasedOn);

        /// <summary>
        /// SandboxName is the only wrapped member.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SandboxDelete", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SandboxDeleteResponse TM1SandboxDelete(string SandboxName);

        /// <summary>
        /// Takes no parameters.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SandboxGetActive", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        TM1SandboxGetActiveResponse TM1SandboxGetActive();

        /// <summary>
        /// SandboxName is the only wrapped member.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SandboxReset", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SandboxResetResponse TM1SandboxReset(string SandboxName);

        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SandboxSetActive", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SandboxSetActiveResponse TM1SandboxSetActive(string SandboxName);

        /// <summary>
        /// UseLabels is a boolean, and SandboxName comes last, after the cube and view identifiers.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SandboxView", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SandboxViewResponse TM1SandboxView(string CubeName, string ViewName, bool UseLabels, string SandboxName);

        /// <summary>
        /// Takes no parameters.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ServerSandboxes", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        TM1ServerSandboxesResponse TM1ServerSandboxes();


        /// <summary>
        /// Carries QVMethod, like the adjacent TM1IsAdmin, TM1IsConnected, TM1Login and TM1Logout.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ConnectionTypeGet", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        TM1ConnectionTypeGetResponse TM1ConnectionTypeGet();

        /// <summary>
        /// A parameterless JSON GET.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1IsAdmin", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        TM1IsAdminResponse TM1IsAdmin();

        /// <summary>
        /// A parameterless JSON GET.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1IsConnected", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        TM1IsConnectedResponse TM1IsConnected();

        /// <summary>
        /// UserName, Password, CAMNamespace and CAMPassport are all string members of the wrapped
        /// request for this GET.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1Login", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1LoginResponse TM1Login(string UserName, string Password, string CAMNamespace, string CAMPassport);

        /// <summary>
        /// Takes no parameters.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1Logout", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        TM1LogoutResponse TM1Logout();

        /// <summary>
        /// MethodName is the sole Bare parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1MethodParametersGet", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
                   RequestFormat = WebMessageFormat.Json)]
        TM1MethodParametersResponse TM1MethodParametersGet(string MethodName);


        /// <summary>
        /// Has the same parameter list as TM1DimensionMembersByMDX but returns its own response
        /// type and carries QVMethod.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SubsetByMDX", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SubsetByMDXResponse TM1SubsetByMDX(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);

        /// <summary>
        /// IgnorePublished is a boolean wrapped member placed alongside DimName and SubsetName.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SubsetDefnGet", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SubsetDefnGetResponse TM1SubsetDefnGet(string DimName, string SubsetName, bool IgnorePublished);

        /// <summary>
        /// The lower-case parameter name subsetDefn makes the wrapped JSON member {"subsetDefn":
        /// ...}, which differs in case from most members in this contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SubsetDefnSave", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SubsetDefnSaveResponse TM1SubsetDefnSave(ESSubsetDefn subsetDefn);

        /// <summary>
        /// Takes XML in and returns XML.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", UriTemplate = "/TM1SubsetDefnValidate",
                   RequestFormat = WebMessageFormat.Xml)]
        TM1SubsetDefnValidateResponse TM1SubsetDefnValidate(Stream SubsetDefn);

        /// <summary>
        /// Takes XML input but returns JSON, unlike TM1SubsetDefnValidate, which answers in XML.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", UriTemplate = "/TM1SubsetByDefn",
                   RequestFormat = WebMessageFormat.Xml)]
        TM1SubsetByDefnResponse TM1SubsetByDefn(Stream SubsetDefn);

        /// <summary>
        /// The JSON counterpart of TM1SubsetByDefn: it has the same Stream parameter but declares a
        /// JSON request format.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", UriTemplate = "/TM1SubsetByDefnJSON",
                   RequestFormat = WebMessageFormat.Json)]
        TM1SubsetByDefnJSONResponse TM1SubsetByDefnJSON(Stream SubsetDefn);


        /// <summary>
        /// Also uses the lower-case subsetDefn member, so a body shaped for TM1SubsetDefnSave can
        /// be posted here unchanged.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SubsetDefnDelete", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SubsetDefnDeleteResponse TM1SubsetDefnDelete(ESSubsetDefn subsetDefn);


        /// <summary>
        /// DimName and SubsetName are wrapped members of a GET.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SubsetExpressionGet", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SubsetExpressionGetResponse TM1SubsetExpressionGet(string DimName, string SubsetName);

        /// <summary>
        /// Takes the subset pair plus BreakHierarchy and the five attribute slots.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SubsetMembers", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SubsetMembersResponse TM1SubsetMembers(string DimName, string SubsetName, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);

        /// <summary>
        /// Takes the same two inputs as TM1SubsetExpressionGet.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1SubsetSizeGet", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1SubsetSizeGetResponse TM1SubsetSizeGet(string DimName, string SubsetName);

        /// <summary>
        /// Has no OperationContract or WebInvoke attribute, so WCF does not publish it as an HTTP
        /// operation; it is reachable only as an interface member from code.
        /// </summary>
        TM1PublishedSubsetListGetResponse TM1PublishedSubsetListGet();


        /// <summary>
        /// A parameterless JSON GET.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1UserName", Method = "GET", RequestFormat = WebMessageFormat.Json)]
        TM1UserNameResponse TM1UserName();


        /// <summary>
        /// CubeName and ViewName are wrapped members of a GET; TM1SandboxView takes the same pair
        /// plus UseLabels and SandboxName.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1View", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ViewResponse TM1View(string CubeName, string ViewName);

        /// <summary>
        /// Takes an XML Stream in and returns XML.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", UriTemplate = "/TM1ViewByDefn",
                   RequestFormat = WebMessageFormat.Xml)]
        TM1ViewByDefnResponse TM1ViewByDefn(Stream ViewDefn);

        /// <summary>
        /// The string variant of TM1ViewByDefn, with the same XML Stream input.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", UriTemplate = "/TM1ViewByDefnString",
                   RequestFormat = WebMessageFormat.Xml)]
        TM1ViewByDefnStringResponse TM1ViewByDefnString(Stream ViewDefn);

        /// <summary>
        /// CubeName and MDX are strings and UseLabels is a boolean, all wrapped.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ViewByMDX", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ViewByMDXResponse TM1ViewByMDX(string CubeName, string MDX, bool UseLabels);


        /// <summary>
        /// Takes a raw Stream named ViewData, just as TM1ViewWrite does.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ViewClear", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ViewClearResponse TM1ViewClear(Stream ViewData);

        /// <summary>
        /// Private is a boolean wrapped member; as a parameter name it is legal C#, because only
        /// the lower-case private is a keyword.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ViewDefnGet", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ViewDefnGetResponse TM1ViewDefnGet(string CubeName, string ViewName, bool Private);

        /// <summary>
        /// Delete, Save and Update all take an ESViewDefn under the member name ViewDefn.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ViewDefnDelete", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ViewDefnDeleteResponse TM1ViewDefnDelete(ESViewDefn ViewDefn);

        /// <summary>
        /// Takes XML in and returns XML.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.WrappedRequest, Method = "POST", UriTemplate = "/TM1ViewDefnValidate",
                   RequestFormat = WebMessageFormat.Xml)]
        TM1ViewDefnValidateResponse TM1ViewDefnValidate(Stream ViewDefn);

        /// <summary>
        /// A POST with {"ViewDefn": {...}}.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ViewDefnSave", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ViewDefnSaveResponse TM1ViewDefnSave(ESViewDefn ViewDefn);

        /// <summary>
        /// Takes the same wrapped ESViewDefn shape as TM1ViewDefnSave.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ViewDefnUpdate", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ViewDefnUpdateResponse TM1ViewDefnUpdate(ESViewDefn ViewDefn);


        /// <summary>
        /// The view data arrives as a raw Stream for the implementation to parse.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ViewWrite", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ViewWriteResponse TM1ViewWrite(Stream ViewData);


        /// <summary>
        /// The body member named Request is deserialized into an ESViewAddRequest.
        /// </summary>
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1ViewAdd", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1ViewAddResponse TM1ViewAdd(ESViewAddRequest Request);


        /// <summary>
        /// A POST with no parameters and no BodyStyle, so WCF applies the default Bare style and
        /// has no body parameter to fill.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1PublishedViewListGet", Method = "POST", RequestFormat = WebMessageFormat.Json)]
        TM1PublishedViewListGetResponse TM1PublishedViewListGet();

        /// <summary>
        /// Has the same parameterless POST shape as TM1PublishedViewListGet.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1PublishedViewNamesGet", Method = "POST", RequestFormat = WebMessageFormat.Json)]
        TM1PublishedViewNamesGetResponse TM1PublishedViewNamesGet();

        /// <summary>
        /// Obsolete makes the compiler warn at any call site in code, while WCF still exposes the
        /// endpoint.
        /// </summary>
        [Obsolete]
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1PublishedViewBySql", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1PublishedViewBySqlResponse TM1PublishedViewBySql(string sql);

        /// <summary>
        /// The SQL text arrives as a JSON string in the lower-case member sql.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/TM1PublishedViewDefnBySql", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        TM1PublishedViewDefnBySqlResponse TM1PublishedViewDefnBySql(string sql);

        /// <summary>
        /// Belongs to the same family as the BySql operations above but receives the SQL as a raw
        /// Stream rather than as a wrapped string.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESViewBySql", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESViewBySqlResponse ESViewBySql(Stream sql);

        /// <summary>
        /// CubeName and ViewName are wrapped members of a GET.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESViewColumnsGet", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESViewColumnsGetResponse ESViewColumnsGet(string CubeName, string ViewName);

        /// <summary>
        /// A wrapped GET with no parameters.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESCacheLoadViews", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESCacheLoadViewsResponse ESCacheLoadViews();

        /// <summary>
        /// ForceCheck is a JSON boolean member.
        /// </summary>
        [QVMethod]
        [OperationContract]
        [WebInvoke(ResponseFormat = WebMessageFormat.Json, UriTemplate = "/ESUpdateCheck", Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest,
                   RequestFormat = WebMessageFormat.Json)]
        ESUpdateCheckResponse ESUpdateCheck(bool ForceCheck);

        #endregion
    }


}
