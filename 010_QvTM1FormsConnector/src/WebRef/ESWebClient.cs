namespace QvTM1FormsConnector.WebRef {
    using ESResponses;
    using ESObjects;
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ESWebClient : System.ServiceModel.ClientBase<QvTM1FormsConnector.WebRef.ESWeb>, QvTM1FormsConnector.WebRef.ESWeb {
        
        public ESWebClient() {
        }
        
        public ESWebClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ESWebClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ESWebClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ESWebClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public ESApplicationCreateResponse ESApplicationCreate(string Name, string Path, string Type, string Reference) {
            return base.Channel.ESApplicationCreate(Name, Path, Type, Reference);
        }
        
        public System.Threading.Tasks.Task<ESApplicationCreateResponse> ESApplicationCreateAsync(string Name, string Path, string Type, string Reference) {
            return base.Channel.ESApplicationCreateAsync(Name, Path, Type, Reference);
        }
        
        public ESApplicationDefnGetResponse ESApplicationDefnGet(string Path, bool Recurse, bool FollowLinks, string Filter) {
            return base.Channel.ESApplicationDefnGet(Path, Recurse, FollowLinks, Filter);
        }
        
        public System.Threading.Tasks.Task<ESApplicationDefnGetResponse> ESApplicationDefnGetAsync(string Path, bool Recurse, bool FollowLinks, string Filter) {
            return base.Channel.ESApplicationDefnGetAsync(Path, Recurse, FollowLinks, Filter);
        }
        
        public ESApplicationDeleteResponse ESApplicationDelete(ESObjects.ESApplicationDefn AppDefn) {
            return base.Channel.ESApplicationDelete(AppDefn);
        }
        
        public System.Threading.Tasks.Task<ESApplicationDeleteResponse> ESApplicationDeleteAsync(ESObjects.ESApplicationDefn AppDefn) {
            return base.Channel.ESApplicationDeleteAsync(AppDefn);
        }
        
        public ESApplicationFileGetResponse ESApplicationFileGet(string Path) {
            return base.Channel.ESApplicationFileGet(Path);
        }
        
        public System.Threading.Tasks.Task<ESApplicationFileGetResponse> ESApplicationFileGetAsync(string Path) {
            return base.Channel.ESApplicationFileGetAsync(Path);
        }
        
        public ESApplicationFilePutResponse ESApplicationFilePut(System.IO.Stream AppFileDefn) {
            return base.Channel.ESApplicationFilePut(AppFileDefn);
        }
        
        public System.Threading.Tasks.Task<ESApplicationFilePutResponse> ESApplicationFilePutAsync(System.IO.Stream AppFileDefn) {
            return base.Channel.ESApplicationFilePutAsync(AppFileDefn);
        }
        
        public ESApplicationFolderCreateResponse ESApplicationFolderCreate(string FolderName) {
            return base.Channel.ESApplicationFolderCreate(FolderName);
        }
        
        public System.Threading.Tasks.Task<ESApplicationFolderCreateResponse> ESApplicationFolderCreateAsync(string FolderName) {
            return base.Channel.ESApplicationFolderCreateAsync(FolderName);
        }
        
        public ESApplicationRemoveResponse ESApplicationRemove(string Path, bool Delete) {
            return base.Channel.ESApplicationRemove(Path, Delete);
        }
        
        public System.Threading.Tasks.Task<ESApplicationRemoveResponse> ESApplicationRemoveAsync(string Path, bool Delete) {
            return base.Channel.ESApplicationRemoveAsync(Path, Delete);
        }
        
        public ESApplicationRemoveResponse ESApplicationRename(string Path, string Name, bool RenameSource) {
            return base.Channel.ESApplicationRename(Path, Name, RenameSource);
        }
        
        public System.Threading.Tasks.Task<ESApplicationRemoveResponse> ESApplicationRenameAsync(string Path, string Name, bool RenameSource) {
            return base.Channel.ESApplicationRenameAsync(Path, Name, RenameSource);
        }
        
        public ESApplicationsGetResponse ESApplications(string Path, bool Recurse, bool FollowLinks, string Filter) {
            return base.Channel.ESApplications(Path, Recurse, FollowLinks, Filter);
        }
        
        public System.Threading.Tasks.Task<ESApplicationsGetResponse> ESApplicationsAsync(string Path, bool Recurse, bool FollowLinks, string Filter) {
            return base.Channel.ESApplicationsAsync(Path, Recurse, FollowLinks, Filter);
        }
        
        public ESApplicationSaveResponse ESApplicationSave(ESObjects.ESApplicationDefn AppDefn) {
            return base.Channel.ESApplicationSave(AppDefn);
        }
        
        public System.Threading.Tasks.Task<ESApplicationSaveResponse> ESApplicationSaveAsync(ESObjects.ESApplicationDefn AppDefn) {
            return base.Channel.ESApplicationSaveAsync(AppDefn);
        }
        
        public ESCacheLoadViewsResponse ESCacheLoadViews() {
            return base.Channel.ESCacheLoadViews();
        }
        
        public System.Threading.Tasks.Task<ESCacheLoadViewsResponse> ESCacheLoadViewsAsync() {
            return base.Channel.ESCacheLoadViewsAsync();
        }
        
        public ESConfigGetResponse ESConfigGet() {
            return base.Channel.ESConfigGet();
        }
        
        public System.Threading.Tasks.Task<ESConfigGetResponse> ESConfigGetAsync() {
            return base.Channel.ESConfigGetAsync();
        }
        
        public ESConfigSaveResponse ESConfigSave(ESObjects.ESConfig Config) {
            return base.Channel.ESConfigSave(Config);
        }
        
        public System.Threading.Tasks.Task<ESConfigSaveResponse> ESConfigSaveAsync(ESObjects.ESConfig Config) {
            return base.Channel.ESConfigSaveAsync(Config);
        }
        
        public ESLibrariesGetResponse ESLibrariesGet() {
            return base.Channel.ESLibrariesGet();
        }
        
        public System.Threading.Tasks.Task<ESLibrariesGetResponse> ESLibrariesGetAsync() {
            return base.Channel.ESLibrariesGetAsync();
        }
        
        public ESLibraryDeleteResponse ESLibraryDelete(ESObjects.ESLibrary Library) {
            return base.Channel.ESLibraryDelete(Library);
        }
        
        public System.Threading.Tasks.Task<ESLibraryDeleteResponse> ESLibraryDeleteAsync(ESObjects.ESLibrary Library) {
            return base.Channel.ESLibraryDeleteAsync(Library);
        }
        
        public ESLibraryGetResponse ESLibraryGet(string LibraryName) {
            return base.Channel.ESLibraryGet(LibraryName);
        }
        
        public System.Threading.Tasks.Task<ESLibraryGetResponse> ESLibraryGetAsync(string LibraryName) {
            return base.Channel.ESLibraryGetAsync(LibraryName);
        }
        
        public ESLibrarySaveResponse ESLibrarySave(ESObjects.ESLibrary Library) {
            return base.Channel.ESLibrarySave(Library);
        }
        
        public System.Threading.Tasks.Task<ESLibrarySaveResponse> ESLibrarySaveAsync(ESObjects.ESLibrary Library) {
            return base.Channel.ESLibrarySaveAsync(Library);
        }
        
        public ESMethodNameAvailableResponse ESMethodNameAvailable(string MethodName) {
            return base.Channel.ESMethodNameAvailable(MethodName);
        }
        
        public System.Threading.Tasks.Task<ESMethodNameAvailableResponse> ESMethodNameAvailableAsync(string MethodName) {
            return base.Channel.ESMethodNameAvailableAsync(MethodName);
        }
        
        public ESViewBySqlResponse ESViewBySql(string sql) {
            return base.Channel.ESViewBySql(sql);
        }
        
        public System.Threading.Tasks.Task<ESViewBySqlResponse> ESViewBySqlAsync(string sql) {
            return base.Channel.ESViewBySqlAsync(sql);
        }
        
        public ESViewColumnsGetResponse ESViewColumnsGet(string CubeName, string ViewName) {
            return base.Channel.ESViewColumnsGet(CubeName, ViewName);
        }
        
        public System.Threading.Tasks.Task<ESViewColumnsGetResponse> ESViewColumnsGetAsync(string CubeName, string ViewName) {
            return base.Channel.ESViewColumnsGetAsync(CubeName, ViewName);
        }
        
        public SQLDefnDeleteResponse SQLDefnDelete(ESObjects.SQLDefn SQLDefn) {
            return base.Channel.SQLDefnDelete(SQLDefn);
        }
        
        public System.Threading.Tasks.Task<SQLDefnDeleteResponse> SQLDefnDeleteAsync(ESObjects.SQLDefn SQLDefn) {
            return base.Channel.SQLDefnDeleteAsync(SQLDefn);
        }
        
        public SQLDefnGetResponse SQLDefnGet(string ParentName, bool PublishedOnly) {
            return base.Channel.SQLDefnGet(ParentName, PublishedOnly);
        }
        
        public System.Threading.Tasks.Task<SQLDefnGetResponse> SQLDefnGetAsync(string ParentName, bool PublishedOnly) {
            return base.Channel.SQLDefnGetAsync(ParentName, PublishedOnly);
        }
        
        public SQLDefnSaveResponse SQLDefnSave(ESObjects.SQLDefn SQLDefn) {
            return base.Channel.SQLDefnSave(SQLDefn);
        }
        
        public System.Threading.Tasks.Task<SQLDefnSaveResponse> SQLDefnSaveAsync(ESObjects.SQLDefn SQLDefn) {
            return base.Channel.SQLDefnSaveAsync(SQLDefn);
        }
        
        public SQLDefnValidateResponse SQLDefnValidate(System.IO.Stream SQLDefn) {
            return base.Channel.SQLDefnValidate(SQLDefn);
        }
        
        public System.Threading.Tasks.Task<SQLDefnValidateResponse> SQLDefnValidateAsync(System.IO.Stream SQLDefn) {
            return base.Channel.SQLDefnValidateAsync(SQLDefn);
        }
        
        public SQLLibrariesResponse SQLLibraries() {
            return base.Channel.SQLLibraries();
        }
        
        public System.Threading.Tasks.Task<SQLLibrariesResponse> SQLLibrariesAsync() {
            return base.Channel.SQLLibrariesAsync();
        }
        
        public SQLQueryByDefnResponse SQLQueryByDefn(System.IO.Stream SQLDefn) {
            return base.Channel.SQLQueryByDefn(SQLDefn);
        }
        
        public System.Threading.Tasks.Task<SQLQueryByDefnResponse> SQLQueryByDefnAsync(System.IO.Stream SQLDefn) {
            return base.Channel.SQLQueryByDefnAsync(SQLDefn);
        }
        
        public SQLQueryByDefnStringResponse SQLQueryByDefnString(System.IO.Stream SQLDefn) {
            return base.Channel.SQLQueryByDefnString(SQLDefn);
        }
        
        public System.Threading.Tasks.Task<SQLQueryByDefnStringResponse> SQLQueryByDefnStringAsync(System.IO.Stream SQLDefn) {
            return base.Channel.SQLQueryByDefnStringAsync(SQLDefn);
        }
        
        public SQLQueryFromDefnGetResponse SQLQueryFromDefnGet(System.IO.Stream ODBCDefn) {
            return base.Channel.SQLQueryFromDefnGet(ODBCDefn);
        }
        
        public System.Threading.Tasks.Task<SQLQueryFromDefnGetResponse> SQLQueryFromDefnGetAsync(System.IO.Stream ODBCDefn) {
            return base.Channel.SQLQueryFromDefnGetAsync(ODBCDefn);
        }
        
        public SQLStoredProcedureDefnDeleteResponse SQLStoredProcedureDefnDelete(ESObjects.SQLStoredProcedureDefn StoredProcedureDefn) {
            return base.Channel.SQLStoredProcedureDefnDelete(StoredProcedureDefn);
        }
        
        public System.Threading.Tasks.Task<SQLStoredProcedureDefnDeleteResponse> SQLStoredProcedureDefnDeleteAsync(ESObjects.SQLStoredProcedureDefn StoredProcedureDefn) {
            return base.Channel.SQLStoredProcedureDefnDeleteAsync(StoredProcedureDefn);
        }
        
        public SQLStoredProcedureDefnGetResponse SQLStoredProcedureDefnGet(string ProcedureName) {
            return base.Channel.SQLStoredProcedureDefnGet(ProcedureName);
        }
        
        public System.Threading.Tasks.Task<SQLStoredProcedureDefnGetResponse> SQLStoredProcedureDefnGetAsync(string ProcedureName) {
            return base.Channel.SQLStoredProcedureDefnGetAsync(ProcedureName);
        }
        
        public SQLStoredProcedureDefnSaveResponse SQLStoredProcedureDefnSave(ESObjects.SQLStoredProcedureDefn StoredProcedureDefn) {
            return base.Channel.SQLStoredProcedureDefnSave(StoredProcedureDefn);
        }
        
        public System.Threading.Tasks.Task<SQLStoredProcedureDefnSaveResponse> SQLStoredProcedureDefnSaveAsync(ESObjects.SQLStoredProcedureDefn StoredProcedureDefn) {
            return base.Channel.SQLStoredProcedureDefnSaveAsync(StoredProcedureDefn);
        }
        
        public SQLStoredProcedureDefnValidateResponse SQLStoredProcedureDefnValidate(System.IO.Stream StoredProcedureDefn) {
            return base.Channel.SQLStoredProcedureDefnValidate(StoredProcedureDefn);
        }
        
        public System.Threading.Tasks.Task<SQLStoredProcedureDefnValidateResponse> SQLStoredProcedureDefnValidateAsync(System.IO.Stream StoredProcedureDefn) {
            return base.Channel.SQLStoredProcedureDefnValidateAsync(StoredProcedureDefn);
        }
        
        public SQLStoredProcedureExecuteByDefnResponse SQLStoredProcedureExecuteByDefn(System.IO.Stream StoredProcedureDefn) {
            return base.Channel.SQLStoredProcedureExecuteByDefn(StoredProcedureDefn);
        }
        
        public System.Threading.Tasks.Task<SQLStoredProcedureExecuteByDefnResponse> SQLStoredProcedureExecuteByDefnAsync(System.IO.Stream StoredProcedureDefn) {
            return base.Channel.SQLStoredProcedureExecuteByDefnAsync(StoredProcedureDefn);
        }
        
        public SQLStoredProcedureExecuteByDefnStringResponse SQLStoredProcedureExecuteByDefnString(System.IO.Stream StoredProcedureDefn) {
            return base.Channel.SQLStoredProcedureExecuteByDefnString(StoredProcedureDefn);
        }
        
        public System.Threading.Tasks.Task<SQLStoredProcedureExecuteByDefnStringResponse> SQLStoredProcedureExecuteByDefnStringAsync(System.IO.Stream StoredProcedureDefn) {
            return base.Channel.SQLStoredProcedureExecuteByDefnStringAsync(StoredProcedureDefn);
        }
        
        public SQLStoredProceduresResponse SQLStoredProcedures() {
            return base.Channel.SQLStoredProcedures();
        }
        
        public System.Threading.Tasks.Task<SQLStoredProceduresResponse> SQLStoredProceduresAsync() {
            return base.Channel.SQLStoredProceduresAsync();
        }
        
        public SQLStoredProcedureViewsResponse SQLStoredProcedureViews(string ProcedureName) {
            return base.Channel.SQLStoredProcedureViews(ProcedureName);
        }
        
        public System.Threading.Tasks.Task<SQLStoredProcedureViewsResponse> SQLStoredProcedureViewsAsync(string ProcedureName) {
            return base.Channel.SQLStoredProcedureViewsAsync(ProcedureName);
        }
        
        public SQLTablesResponse SQLTables() {
            return base.Channel.SQLTables();
        }
        
        public System.Threading.Tasks.Task<SQLTablesResponse> SQLTablesAsync() {
            return base.Channel.SQLTablesAsync();
        }
        
        public SQLTableViewsResponse SQLTableViews(string TableName) {
            return base.Channel.SQLTableViews(TableName);
        }
        
        public System.Threading.Tasks.Task<SQLTableViewsResponse> SQLTableViewsAsync(string TableName) {
            return base.Channel.SQLTableViewsAsync(TableName);
        }
        
        public SQLViewsResponse SQLViews() {
            return base.Channel.SQLViews();
        }
        
        public System.Threading.Tasks.Task<SQLViewsResponse> SQLViewsAsync() {
            return base.Channel.SQLViewsAsync();
        }
        
        public System.IO.Stream StreamTest(string view) {
            return base.Channel.StreamTest(view);
        }
        
        public System.Threading.Tasks.Task<System.IO.Stream> StreamTestAsync(string view) {
            return base.Channel.StreamTestAsync(view);
        }
        
        public TM1ApplicationDefnGetResponse TM1ApplicationDefnGet(string AppName, string FolderPath, bool IncludeContent) {
            return base.Channel.TM1ApplicationDefnGet(AppName, FolderPath, IncludeContent);
        }
        
        public System.Threading.Tasks.Task<TM1ApplicationDefnGetResponse> TM1ApplicationDefnGetAsync(string AppName, string FolderPath, bool IncludeContent) {
            return base.Channel.TM1ApplicationDefnGetAsync(AppName, FolderPath, IncludeContent);
        }
        
        public TM1ApplicationFileAddResponse TM1ApplicationFileAdd(string FileLocation, string FileName, string FolderPath) {
            return base.Channel.TM1ApplicationFileAdd(FileLocation, FileName, FolderPath);
        }
        
        public System.Threading.Tasks.Task<TM1ApplicationFileAddResponse> TM1ApplicationFileAddAsync(string FileLocation, string FileName, string FolderPath) {
            return base.Channel.TM1ApplicationFileAddAsync(FileLocation, FileName, FolderPath);
        }
        
        public TM1ApplicationURLDeleteResponse TM1ApplicationURLDelete(string FolderPath, string URLName) {
            return base.Channel.TM1ApplicationURLDelete(FolderPath, URLName);
        }
        
        public System.Threading.Tasks.Task<TM1ApplicationURLDeleteResponse> TM1ApplicationURLDeleteAsync(string FolderPath, string URLName) {
            return base.Channel.TM1ApplicationURLDeleteAsync(FolderPath, URLName);
        }
        
        public TM1ChoreDefnGetResponse TM1ChoreDefnGet(string ChoreName) {
            return base.Channel.TM1ChoreDefnGet(ChoreName);
        }
        
        public System.Threading.Tasks.Task<TM1ChoreDefnGetResponse> TM1ChoreDefnGetAsync(string ChoreName) {
            return base.Channel.TM1ChoreDefnGetAsync(ChoreName);
        }
        
        public TM1ChoreExecuteResponse TM1ChoreExecute(string ChoreName) {
            return base.Channel.TM1ChoreExecute(ChoreName);
        }
        
        public System.Threading.Tasks.Task<TM1ChoreExecuteResponse> TM1ChoreExecuteAsync(string ChoreName) {
            return base.Channel.TM1ChoreExecuteAsync(ChoreName);
        }
        
        public TM1ChoreExecuteBackgroundResponse TM1ChoreExecuteBackground(string Email, string ChoreName) {
            return base.Channel.TM1ChoreExecuteBackground(Email, ChoreName);
        }
        
        public System.Threading.Tasks.Task<TM1ChoreExecuteBackgroundResponse> TM1ChoreExecuteBackgroundAsync(string Email, string ChoreName) {
            return base.Channel.TM1ChoreExecuteBackgroundAsync(Email, ChoreName);
        }
        
        public TM1ConnectExtractTypesGetResponse TM1ConnectExtractTypesGet() {
            return base.Channel.TM1ConnectExtractTypesGet();
        }
        
        public System.Threading.Tasks.Task<TM1ConnectExtractTypesGetResponse> TM1ConnectExtractTypesGetAsync() {
            return base.Channel.TM1ConnectExtractTypesGetAsync();
        }
        
        public TM1ConnectionTypeGetResponse TM1ConnectionTypeGet() {
            return base.Channel.TM1ConnectionTypeGet();
        }
        
        public System.Threading.Tasks.Task<TM1ConnectionTypeGetResponse> TM1ConnectionTypeGetAsync() {
            return base.Channel.TM1ConnectionTypeGetAsync();
        }
        
        public TM1ConnectViewDefnListGetResponse TM1ConnectViewDefnListGet() {
            return base.Channel.TM1ConnectViewDefnListGet();
        }
        
        public System.Threading.Tasks.Task<TM1ConnectViewDefnListGetResponse> TM1ConnectViewDefnListGetAsync() {
            return base.Channel.TM1ConnectViewDefnListGetAsync();
        }
        
        public TM1ConnectViewDefnListGetResponse TM1ConnectViewDefnListReset() {
            return base.Channel.TM1ConnectViewDefnListReset();
        }
        
        public System.Threading.Tasks.Task<TM1ConnectViewDefnListGetResponse> TM1ConnectViewDefnListResetAsync() {
            return base.Channel.TM1ConnectViewDefnListResetAsync();
        }
        
        public TM1CubeDimensionsResponse TM1CubeDimensions(string CubeName) {
            return base.Channel.TM1CubeDimensions(CubeName);
        }
        
        public System.Threading.Tasks.Task<TM1CubeDimensionsResponse> TM1CubeDimensionsAsync(string CubeName) {
            return base.Channel.TM1CubeDimensionsAsync(CubeName);
        }
        
        public TM1CubeRuleDefnGetResponse TM1CubeRuleDefnGet(string CubeName) {
            return base.Channel.TM1CubeRuleDefnGet(CubeName);
        }
        
        public System.Threading.Tasks.Task<TM1CubeRuleDefnGetResponse> TM1CubeRuleDefnGetAsync(string CubeName) {
            return base.Channel.TM1CubeRuleDefnGetAsync(CubeName);
        }
        
        public TM1CubeViewsResponse TM1CubeViews(string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly) {
            return base.Channel.TM1CubeViews(CubeName, IncludePrivateViews, DisplayPublishedViewsOnly);
        }
        
        public System.Threading.Tasks.Task<TM1CubeViewsResponse> TM1CubeViewsAsync(string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly) {
            return base.Channel.TM1CubeViewsAsync(CubeName, IncludePrivateViews, DisplayPublishedViewsOnly);
        }
        
        public TM1DimensionAppendMemberResponse TM1DimensionAppendMember(string DimName, string ParentMemberID, string MemberIDFormat, bool AutoNumberByHierarchy, string MemberName) {
            return base.Channel.TM1DimensionAppendMember(DimName, ParentMemberID, MemberIDFormat, AutoNumberByHierarchy, MemberName);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionAppendMemberResponse> TM1DimensionAppendMemberAsync(string DimName, string ParentMemberID, string MemberIDFormat, bool AutoNumberByHierarchy, string MemberName) {
            return base.Channel.TM1DimensionAppendMemberAsync(DimName, ParentMemberID, MemberIDFormat, AutoNumberByHierarchy, MemberName);
        }
        
        public TM1DimensionAttributesResponse TM1DimensionAttributes(string DimName) {
            return base.Channel.TM1DimensionAttributes(DimName);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionAttributesResponse> TM1DimensionAttributesAsync(string DimName) {
            return base.Channel.TM1DimensionAttributesAsync(DimName);
        }
        
        public TM1DimensionDeleteMemberResponse TM1DimensionDeleteMember(string DimName, string MemberID) {
            return base.Channel.TM1DimensionDeleteMember(DimName, MemberID);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionDeleteMemberResponse> TM1DimensionDeleteMemberAsync(string DimName, string MemberID) {
            return base.Channel.TM1DimensionDeleteMemberAsync(DimName, MemberID);
        }
        
        public TM1DimensionDeleteMemberAndChildrenResponse TM1DimensionDeleteMemberAndChildren(string DimName, string MemberID) {
            return base.Channel.TM1DimensionDeleteMemberAndChildren(DimName, MemberID);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionDeleteMemberAndChildrenResponse> TM1DimensionDeleteMemberAndChildrenAsync(string DimName, string MemberID) {
            return base.Channel.TM1DimensionDeleteMemberAndChildrenAsync(DimName, MemberID);
        }
        
        public TM1DimensionInsertMemberResponse TM1DimensionInsertMember(string DimName, string ParentMemberID, string MemberID, string MemberName, string MemberType, double Weight) {
            return base.Channel.TM1DimensionInsertMember(DimName, ParentMemberID, MemberID, MemberName, MemberType, Weight);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionInsertMemberResponse> TM1DimensionInsertMemberAsync(string DimName, string ParentMemberID, string MemberID, string MemberName, string MemberType, double Weight) {
            return base.Channel.TM1DimensionInsertMemberAsync(DimName, ParentMemberID, MemberID, MemberName, MemberType, Weight);
        }
        
        public TM1DimensionLeavesResponse TM1DimensionLeaves(string DimName, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionLeaves(DimName, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionLeavesResponse> TM1DimensionLeavesAsync(string DimName, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionLeavesAsync(DimName, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public TM1DimensionMembersResponse TM1DimensionMembers(string DimName, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionMembers(DimName, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionMembersResponse> TM1DimensionMembersAsync(string DimName, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionMembersAsync(DimName, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public TM1DimensionMembersByAttributeResponse TM1DimensionMembersByAttribute(string DimName, string AttrName, string AttrValue, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionMembersByAttribute(DimName, AttrName, AttrValue, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionMembersByAttributeResponse> TM1DimensionMembersByAttributeAsync(string DimName, string AttrName, string AttrValue, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionMembersByAttributeAsync(DimName, AttrName, AttrValue, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public TM1DimensionMembersByLevelResponse TM1DimensionMembersByLevel(string DimName, int Level, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionMembersByLevel(DimName, Level, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionMembersByLevelResponse> TM1DimensionMembersByLevelAsync(string DimName, int Level, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionMembersByLevelAsync(DimName, Level, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public TM1DimensionMembersByLevelFromMemberResponse TM1DimensionMembersByLevelFromMember(string DimName, int Level, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionMembersByLevelFromMember(DimName, Level, MemberID, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionMembersByLevelFromMemberResponse> TM1DimensionMembersByLevelFromMemberAsync(string DimName, int Level, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionMembersByLevelFromMemberAsync(DimName, Level, MemberID, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public TM1DimensionMembersByMDXResponse TM1DimensionMembersByMDX(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionMembersByMDX(DimName, MDX, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionMembersByMDXResponse> TM1DimensionMembersByMDXAsync(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionMembersByMDXAsync(DimName, MDX, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public TM1DimensionSizeGetResponse TM1DimensionSizeGet(string DimName) {
            return base.Channel.TM1DimensionSizeGet(DimName);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionSizeGetResponse> TM1DimensionSizeGetAsync(string DimName) {
            return base.Channel.TM1DimensionSizeGetAsync(DimName);
        }
        
        public TM1DimensionSubsetsResponse TM1DimensionSubsets(string DimName, bool IncludePrivateSubsets, bool DisplayPublishedSubsetsOnly) {
            return base.Channel.TM1DimensionSubsets(DimName, IncludePrivateSubsets, DisplayPublishedSubsetsOnly);
        }
        
        public System.Threading.Tasks.Task<TM1DimensionSubsetsResponse> TM1DimensionSubsetsAsync(string DimName, bool IncludePrivateSubsets, bool DisplayPublishedSubsetsOnly) {
            return base.Channel.TM1DimensionSubsetsAsync(DimName, IncludePrivateSubsets, DisplayPublishedSubsetsOnly);
        }
        
        public TM1IsAdminResponse TM1IsAdmin() {
            return base.Channel.TM1IsAdmin();
        }
        
        public System.Threading.Tasks.Task<TM1IsAdminResponse> TM1IsAdminAsync() {
            return base.Channel.TM1IsAdminAsync();
        }
        
        public TM1IsConnectedResponse TM1IsConnected() {
            return base.Channel.TM1IsConnected();
        }
        
        public System.Threading.Tasks.Task<TM1IsConnectedResponse> TM1IsConnectedAsync() {
            return base.Channel.TM1IsConnectedAsync();
        }
        
        public TM1LoginResponse TM1Login(string UserName, string Password, string CAMNamespace, string CAMPassport) {
            return base.Channel.TM1Login(UserName, Password, CAMNamespace, CAMPassport);
        }
        
        public System.Threading.Tasks.Task<TM1LoginResponse> TM1LoginAsync(string UserName, string Password, string CAMNamespace, string CAMPassport) {
            return base.Channel.TM1LoginAsync(UserName, Password, CAMNamespace, CAMPassport);
        }
        
        public TM1LogoutResponse TM1Logout() {
            return base.Channel.TM1Logout();
        }
        
        public System.Threading.Tasks.Task<TM1LogoutResponse> TM1LogoutAsync() {
            return base.Channel.TM1LogoutAsync();
        }
        
        public TM1MemberResponse TM1Member(string DimName, string MemberID, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1Member(DimName, MemberID, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public System.Threading.Tasks.Task<TM1MemberResponse> TM1MemberAsync(string DimName, string MemberID, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1MemberAsync(DimName, MemberID, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public TM1MemberAttributeGetResponse TM1MemberAttributeGet(string DimName, string MemberID, string AttrName) {
            return base.Channel.TM1MemberAttributeGet(DimName, MemberID, AttrName);
        }
        
        public System.Threading.Tasks.Task<TM1MemberAttributeGetResponse> TM1MemberAttributeGetAsync(string DimName, string MemberID, string AttrName) {
            return base.Channel.TM1MemberAttributeGetAsync(DimName, MemberID, AttrName);
        }
        
        public TM1MemberAttributeSetResponse TM1MemberAttributeSet(string DimName, string MemberID, string AttrName, string Value) {
            return base.Channel.TM1MemberAttributeSet(DimName, MemberID, AttrName, Value);
        }
        
        public System.Threading.Tasks.Task<TM1MemberAttributeSetResponse> TM1MemberAttributeSetAsync(string DimName, string MemberID, string AttrName, string Value) {
            return base.Channel.TM1MemberAttributeSetAsync(DimName, MemberID, AttrName, Value);
        }
        
        public TM1MemberChildrenResponse TM1MemberChildren(string DimName, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1MemberChildren(DimName, MemberID, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public System.Threading.Tasks.Task<TM1MemberChildrenResponse> TM1MemberChildrenAsync(string DimName, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1MemberChildrenAsync(DimName, MemberID, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public TM1MemberDrillResponse TM1MemberDrill(string DimName, string MemberID, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1MemberDrill(DimName, MemberID, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public System.Threading.Tasks.Task<TM1MemberDrillResponse> TM1MemberDrillAsync(string DimName, string MemberID, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1MemberDrillAsync(DimName, MemberID, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public TM1MemberExistsResponse TM1MemberExists(string DimName, string MemberID) {
            return base.Channel.TM1MemberExists(DimName, MemberID);
        }
        
        public System.Threading.Tasks.Task<TM1MemberExistsResponse> TM1MemberExistsAsync(string DimName, string MemberID) {
            return base.Channel.TM1MemberExistsAsync(DimName, MemberID);
        }
        
        public TM1MemberLeavesResponse TM1MemberLeaves(string DimName, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1MemberLeaves(DimName, MemberID, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public System.Threading.Tasks.Task<TM1MemberLeavesResponse> TM1MemberLeavesAsync(string DimName, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1MemberLeavesAsync(DimName, MemberID, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public TM1MethodParametersResponse TM1MethodParametersGet(string MethodName) {
            return base.Channel.TM1MethodParametersGet(MethodName);
        }
        
        public System.Threading.Tasks.Task<TM1MethodParametersResponse> TM1MethodParametersGetAsync(string MethodName) {
            return base.Channel.TM1MethodParametersGetAsync(MethodName);
        }
        
        public TM1ProcessDefnDeleteResponse TM1ProcessDefnDelete(ESObjects.ESProcessDefn ProcessDefn) {
            return base.Channel.TM1ProcessDefnDelete(ProcessDefn);
        }
        
        public System.Threading.Tasks.Task<TM1ProcessDefnDeleteResponse> TM1ProcessDefnDeleteAsync(ESObjects.ESProcessDefn ProcessDefn) {
            return base.Channel.TM1ProcessDefnDeleteAsync(ProcessDefn);
        }
        
        public TM1ProcessDefnGetResponse TM1ProcessDefnGet(string ProcessName) {
            return base.Channel.TM1ProcessDefnGet(ProcessName);
        }
        
        public System.Threading.Tasks.Task<TM1ProcessDefnGetResponse> TM1ProcessDefnGetAsync(string ProcessName) {
            return base.Channel.TM1ProcessDefnGetAsync(ProcessName);
        }
        
        public TM1ProcessDefnSaveResponse TM1ProcessDefnSave(ESObjects.ESProcessDefn ProcessDefn) {
            return base.Channel.TM1ProcessDefnSave(ProcessDefn);
        }
        
        public System.Threading.Tasks.Task<TM1ProcessDefnSaveResponse> TM1ProcessDefnSaveAsync(ESObjects.ESProcessDefn ProcessDefn) {
            return base.Channel.TM1ProcessDefnSaveAsync(ProcessDefn);
        }
        
        public TM1ProcessExecuteResponse TM1ProcessExecute(string ProcessName, string Param1, string Param2, string Param3, string Param4, string Param5, string Param6, string Param7, string Param8, string Param9, string Param10, string Param11, string Param12, string Param13, string Param14, string Param15) {
            return base.Channel.TM1ProcessExecute(ProcessName, Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9, Param10, Param11, Param12, Param13, Param14, Param15);
        }
        
        public System.Threading.Tasks.Task<TM1ProcessExecuteResponse> TM1ProcessExecuteAsync(string ProcessName, string Param1, string Param2, string Param3, string Param4, string Param5, string Param6, string Param7, string Param8, string Param9, string Param10, string Param11, string Param12, string Param13, string Param14, string Param15) {
            return base.Channel.TM1ProcessExecuteAsync(ProcessName, Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9, Param10, Param11, Param12, Param13, Param14, Param15);
        }
        
        public TM1ProcessExecuteBackgroundResponse TM1ProcessExecuteBackground(string Email, string ProcessName, string Param1, string Param2, string Param3, string Param4, string Param5, string Param6, string Param7, string Param8, string Param9, string Param10, string Param11, string Param12, string Param13, string Param14, string Param15) {
            return base.Channel.TM1ProcessExecuteBackground(Email, ProcessName, Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9, Param10, Param11, Param12, Param13, Param14, Param15);
        }
        
        public System.Threading.Tasks.Task<TM1ProcessExecuteBackgroundResponse> TM1ProcessExecuteBackgroundAsync(string Email, string ProcessName, string Param1, string Param2, string Param3, string Param4, string Param5, string Param6, string Param7, string Param8, string Param9, string Param10, string Param11, string Param12, string Param13, string Param14, string Param15) {
            return base.Channel.TM1ProcessExecuteBackgroundAsync(Email, ProcessName, Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9, Param10, Param11, Param12, Param13, Param14, Param15);
        }
        
        public TM1ProcessExecuteByDefnResponse TM1ProcessExecuteByDefn(ESObjects.ESProcessDefn ProcessDefn) {
            return base.Channel.TM1ProcessExecuteByDefn(ProcessDefn);
        }
        
        public System.Threading.Tasks.Task<TM1ProcessExecuteByDefnResponse> TM1ProcessExecuteByDefnAsync(ESObjects.ESProcessDefn ProcessDefn) {
            return base.Channel.TM1ProcessExecuteByDefnAsync(ProcessDefn);
        }
        
        public TM1ProcessParametersResponse TM1ProcessParameters(string ProcessName) {
            return base.Channel.TM1ProcessParameters(ProcessName);
        }
        
        public System.Threading.Tasks.Task<TM1ProcessParametersResponse> TM1ProcessParametersAsync(string ProcessName) {
            return base.Channel.TM1ProcessParametersAsync(ProcessName);
        }
        
        public TM1PublishedSubsetListGetResponse TM1PublishedSubsetListGet() {
            return base.Channel.TM1PublishedSubsetListGet();
        }
        
        public System.Threading.Tasks.Task<TM1PublishedSubsetListGetResponse> TM1PublishedSubsetListGetAsync() {
            return base.Channel.TM1PublishedSubsetListGetAsync();
        }
        
        public TM1PublishedViewBySqlResponse TM1PublishedViewBySql(string sql) {
            return base.Channel.TM1PublishedViewBySql(sql);
        }
        
        public System.Threading.Tasks.Task<TM1PublishedViewBySqlResponse> TM1PublishedViewBySqlAsync(string sql) {
            return base.Channel.TM1PublishedViewBySqlAsync(sql);
        }
        
        public TM1PublishedViewDefnBySqlResponse TM1PublishedViewDefnBySql(string sql) {
            return base.Channel.TM1PublishedViewDefnBySql(sql);
        }
        
        public System.Threading.Tasks.Task<TM1PublishedViewDefnBySqlResponse> TM1PublishedViewDefnBySqlAsync(string sql) {
            return base.Channel.TM1PublishedViewDefnBySqlAsync(sql);
        }
        
        public TM1PublishedViewListGetResponse TM1PublishedViewListGet() {
            return base.Channel.TM1PublishedViewListGet();
        }
        
        public System.Threading.Tasks.Task<TM1PublishedViewListGetResponse> TM1PublishedViewListGetAsync() {
            return base.Channel.TM1PublishedViewListGetAsync();
        }
        
        public TM1PublishedViewNamesGetResponse TM1PublishedViewNamesGet() {
            return base.Channel.TM1PublishedViewNamesGet();
        }
        
        public System.Threading.Tasks.Task<TM1PublishedViewNamesGetResponse> TM1PublishedViewNamesGetAsync() {
            return base.Channel.TM1PublishedViewNamesGetAsync();
        }
        
        public TM1SandboxCommitResponse TM1SandboxCommit(string SandboxName) {
            return base.Channel.TM1SandboxCommit(SandboxName);
        }
        
        public System.Threading.Tasks.Task<TM1SandboxCommitResponse> TM1SandboxCommitAsync(string SandboxName) {
            return base.Channel.TM1SandboxCommitAsync(SandboxName);
        }
        
        public TM1SandboxCreateResponse TM1SandboxCreate(string SandboxName, string BasedOn) {
            return base.Channel.TM1SandboxCreate(SandboxName, BasedOn);
        }
        
        public System.Threading.Tasks.Task<TM1SandboxCreateResponse> TM1SandboxCreateAsync(string SandboxName, string BasedOn) {
            return base.Channel.TM1SandboxCreateAsync(SandboxName, BasedOn);
        }
        
        public TM1SandboxDeleteResponse TM1SandboxDelete(string SandboxName) {
            return base.Channel.TM1SandboxDelete(SandboxName);
        }
        
        public System.Threading.Tasks.Task<TM1SandboxDeleteResponse> TM1SandboxDeleteAsync(string SandboxName) {
            return base.Channel.TM1SandboxDeleteAsync(SandboxName);
        }
        
        public TM1SandboxGetActiveResponse TM1SandboxGetActive() {
            return base.Channel.TM1SandboxGetActive();
        }
        
        public System.Threading.Tasks.Task<TM1SandboxGetActiveResponse> TM1SandboxGetActiveAsync() {
            return base.Channel.TM1SandboxGetActiveAsync();
        }
        
        public TM1SandboxResetResponse TM1SandboxReset(string SandboxName) {
            return base.Channel.TM1SandboxReset(SandboxName);
        }
        
        public System.Threading.Tasks.Task<TM1SandboxResetResponse> TM1SandboxResetAsync(string SandboxName) {
            return base.Channel.TM1SandboxResetAsync(SandboxName);
        }
        
        public TM1SandboxSetActiveResponse TM1SandboxSetActive(string SandboxName) {
            return base.Channel.TM1SandboxSetActive(SandboxName);
        }
        
        public System.Threading.Tasks.Task<TM1SandboxSetActiveResponse> TM1SandboxSetActiveAsync(string SandboxName) {
            return base.Channel.TM1SandboxSetActiveAsync(SandboxName);
        }
        
        public TM1SandboxViewResponse TM1SandboxView(string CubeName, string ViewName, bool UseLabels, string SandboxName) {
            return base.Channel.TM1SandboxView(CubeName, ViewName, UseLabels, SandboxName);
        }
        
        public System.Threading.Tasks.Task<TM1SandboxViewResponse> TM1SandboxViewAsync(string CubeName, string ViewName, bool UseLabels, string SandboxName) {
            return base.Channel.TM1SandboxViewAsync(CubeName, ViewName, UseLabels, SandboxName);
        }
        
        public TM1ServerApplicationsResponse TM1ServerApplications() {
            return base.Channel.TM1ServerApplications();
        }
        
        public System.Threading.Tasks.Task<TM1ServerApplicationsResponse> TM1ServerApplicationsAsync() {
            return base.Channel.TM1ServerApplicationsAsync();
        }
        
        public TM1ServerChoresResponse TM1ServerChores(bool IncludeControlObjects) {
            return base.Channel.TM1ServerChores(IncludeControlObjects);
        }
        
        public System.Threading.Tasks.Task<TM1ServerChoresResponse> TM1ServerChoresAsync(bool IncludeControlObjects) {
            return base.Channel.TM1ServerChoresAsync(IncludeControlObjects);
        }
        
        public TM1ServerCubesResponse TM1ServerCubes(bool IncludeControlObjects, bool DisplayPublishedOnly) {
            return base.Channel.TM1ServerCubes(IncludeControlObjects, DisplayPublishedOnly);
        }
        
        public System.Threading.Tasks.Task<TM1ServerCubesResponse> TM1ServerCubesAsync(bool IncludeControlObjects, bool DisplayPublishedOnly) {
            return base.Channel.TM1ServerCubesAsync(IncludeControlObjects, DisplayPublishedOnly);
        }
        
        public TM1ServerDimensionsResponse TM1ServerDimensions(bool IncludeControlObjects, bool DisplayPublishedOnly) {
            return base.Channel.TM1ServerDimensions(IncludeControlObjects, DisplayPublishedOnly);
        }
        
        public System.Threading.Tasks.Task<TM1ServerDimensionsResponse> TM1ServerDimensionsAsync(bool IncludeControlObjects, bool DisplayPublishedOnly) {
            return base.Channel.TM1ServerDimensionsAsync(IncludeControlObjects, DisplayPublishedOnly);
        }
        
        public TM1ServerNameResponse TM1ServerName() {
            return base.Channel.TM1ServerName();
        }
        
        public System.Threading.Tasks.Task<TM1ServerNameResponse> TM1ServerNameAsync() {
            return base.Channel.TM1ServerNameAsync();
        }
        
        public TM1ServerProcessesResponse TM1ServerProcesses(bool IncludeControlObjects, bool IncludePrivateProcesses, bool DisplayPublishedProcessesOnly) {
            return base.Channel.TM1ServerProcesses(IncludeControlObjects, IncludePrivateProcesses, DisplayPublishedProcessesOnly);
        }
        
        public System.Threading.Tasks.Task<TM1ServerProcessesResponse> TM1ServerProcessesAsync(bool IncludeControlObjects, bool IncludePrivateProcesses, bool DisplayPublishedProcessesOnly) {
            return base.Channel.TM1ServerProcessesAsync(IncludeControlObjects, IncludePrivateProcesses, DisplayPublishedProcessesOnly);
        }
        
        public TM1ServerSandboxesResponse TM1ServerSandboxes() {
            return base.Channel.TM1ServerSandboxes();
        }
        
        public System.Threading.Tasks.Task<TM1ServerSandboxesResponse> TM1ServerSandboxesAsync() {
            return base.Channel.TM1ServerSandboxesAsync();
        }
        
        public TM1SubsetByDefnResponse TM1SubsetByDefn(System.IO.Stream SubsetDefn) {
            return base.Channel.TM1SubsetByDefn(SubsetDefn);
        }
        
        public System.Threading.Tasks.Task<TM1SubsetByDefnResponse> TM1SubsetByDefnAsync(System.IO.Stream SubsetDefn) {
            return base.Channel.TM1SubsetByDefnAsync(SubsetDefn);
        }
        
        public TM1SubsetByDefnJSONResponse TM1SubsetByDefnJSON(System.IO.Stream SubsetDefn) {
            return base.Channel.TM1SubsetByDefnJSON(SubsetDefn);
        }
        
        public System.Threading.Tasks.Task<TM1SubsetByDefnJSONResponse> TM1SubsetByDefnJSONAsync(System.IO.Stream SubsetDefn) {
            return base.Channel.TM1SubsetByDefnJSONAsync(SubsetDefn);
        }
        
        public TM1SubsetByMDXResponse TM1SubsetByMDX(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1SubsetByMDX(DimName, MDX, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public System.Threading.Tasks.Task<TM1SubsetByMDXResponse> TM1SubsetByMDXAsync(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1SubsetByMDXAsync(DimName, MDX, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public TM1SubsetDefnDeleteResponse TM1SubsetDefnDelete(ESObjects.ESSubsetDefn subsetDefn) {
            return base.Channel.TM1SubsetDefnDelete(subsetDefn);
        }
        
        public System.Threading.Tasks.Task<TM1SubsetDefnDeleteResponse> TM1SubsetDefnDeleteAsync(ESObjects.ESSubsetDefn subsetDefn) {
            return base.Channel.TM1SubsetDefnDeleteAsync(subsetDefn);
        }
        
        public TM1SubsetDefnGetResponse TM1SubsetDefnGet(string DimName, string SubsetName, bool IgnorePublished) {
            return base.Channel.TM1SubsetDefnGet(DimName, SubsetName, IgnorePublished);
        }
        
        public System.Threading.Tasks.Task<TM1SubsetDefnGetResponse> TM1SubsetDefnGetAsync(string DimName, string SubsetName, bool IgnorePublished) {
            return base.Channel.TM1SubsetDefnGetAsync(DimName, SubsetName, IgnorePublished);
        }
        
        public TM1SubsetDefnSaveResponse TM1SubsetDefnSave(ESObjects.ESSubsetDefn subsetDefn) {
            return base.Channel.TM1SubsetDefnSave(subsetDefn);
        }
        
        public System.Threading.Tasks.Task<TM1SubsetDefnSaveResponse> TM1SubsetDefnSaveAsync(ESObjects.ESSubsetDefn subsetDefn) {
            return base.Channel.TM1SubsetDefnSaveAsync(subsetDefn);
        }
        
        public TM1SubsetDefnValidateResponse TM1SubsetDefnValidate(System.IO.Stream SubsetDefn) {
            return base.Channel.TM1SubsetDefnValidate(SubsetDefn);
        }
        
        public System.Threading.Tasks.Task<TM1SubsetDefnValidateResponse> TM1SubsetDefnValidateAsync(System.IO.Stream SubsetDefn) {
            return base.Channel.TM1SubsetDefnValidateAsync(SubsetDefn);
        }
        
        public TM1SubsetExpressionGetResponse TM1SubsetExpressionGet(string DimName, string SubsetName) {
            return base.Channel.TM1SubsetExpressionGet(DimName, SubsetName);
        }
        
        public System.Threading.Tasks.Task<TM1SubsetExpressionGetResponse> TM1SubsetExpressionGetAsync(string DimName, string SubsetName) {
            return base.Channel.TM1SubsetExpressionGetAsync(DimName, SubsetName);
        }
        
        public TM1SubsetMembersResponse TM1SubsetMembers(string DimName, string SubsetName, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1SubsetMembers(DimName, SubsetName, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public System.Threading.Tasks.Task<TM1SubsetMembersResponse> TM1SubsetMembersAsync(string DimName, string SubsetName, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1SubsetMembersAsync(DimName, SubsetName, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }
        
        public TM1SubsetSizeGetResponse TM1SubsetSizeGet(string DimName, string SubsetName) {
            return base.Channel.TM1SubsetSizeGet(DimName, SubsetName);
        }
        
        public System.Threading.Tasks.Task<TM1SubsetSizeGetResponse> TM1SubsetSizeGetAsync(string DimName, string SubsetName) {
            return base.Channel.TM1SubsetSizeGetAsync(DimName, SubsetName);
        }
        
        public TM1UserNameResponse TM1UserName() {
            return base.Channel.TM1UserName();
        }
        
        public System.Threading.Tasks.Task<TM1UserNameResponse> TM1UserNameAsync() {
            return base.Channel.TM1UserNameAsync();
        }
        
        public TM1ViewResponse TM1View(string CubeName, string ViewName) {
            return base.Channel.TM1View(CubeName, ViewName);
        }
        
        public System.Threading.Tasks.Task<TM1ViewResponse> TM1ViewAsync(string CubeName, string ViewName) {
            return base.Channel.TM1ViewAsync(CubeName, ViewName);
        }
        
        public TM1ViewAddResponse TM1ViewAdd(ESObjects.ESViewAddRequest Request) {
            return base.Channel.TM1ViewAdd(Request);
        }
        
        public System.Threading.Tasks.Task<TM1ViewAddResponse> TM1ViewAddAsync(ESObjects.ESViewAddRequest Request) {
            return base.Channel.TM1ViewAddAsync(Request);
        }
        
        public TM1ViewByDefnResponse TM1ViewByDefn(System.IO.Stream ViewDefn) {
            return base.Channel.TM1ViewByDefn(ViewDefn);
        }
        
        public System.Threading.Tasks.Task<TM1ViewByDefnResponse> TM1ViewByDefnAsync(System.IO.Stream ViewDefn) {
            return base.Channel.TM1ViewByDefnAsync(ViewDefn);
        }
        
        public TM1ViewByDefnStringResponse TM1ViewByDefnString(System.IO.Stream ViewDefn) {
            return base.Channel.TM1ViewByDefnString(ViewDefn);
        }
        
        public System.Threading.Tasks.Task<TM1ViewByDefnStringResponse> TM1ViewByDefnStringAsync(System.IO.Stream ViewDefn) {
            return base.Channel.TM1ViewByDefnStringAsync(ViewDefn);
        }
        
        public TM1ViewByMDXResponse TM1ViewByMDX(string CubeName, string MDX, bool UseLabels) {
            return base.Channel.TM1ViewByMDX(CubeName, MDX, UseLabels);
        }
        
        public System.Threading.Tasks.Task<TM1ViewByMDXResponse> TM1ViewByMDXAsync(string CubeName, string MDX, bool UseLabels) {
            return base.Channel.TM1ViewByMDXAsync(CubeName, MDX, UseLabels);
        }
        
        public TM1ViewClearResponse TM1ViewClear(System.IO.Stream ViewData) {
            return base.Channel.TM1ViewClear(ViewData);
        }
        
        public System.Threading.Tasks.Task<TM1ViewClearResponse> TM1ViewClearAsync(System.IO.Stream ViewData) {
            return base.Channel.TM1ViewClearAsync(ViewData);
        }
        
        public TM1ViewDefnDeleteResponse TM1ViewDefnDelete(ESObjects.ESViewDefn ViewDefn) {
            return base.Channel.TM1ViewDefnDelete(ViewDefn);
        }
        
        public System.Threading.Tasks.Task<TM1ViewDefnDeleteResponse> TM1ViewDefnDeleteAsync(ESObjects.ESViewDefn ViewDefn) {
            return base.Channel.TM1ViewDefnDeleteAsync(ViewDefn);
        }
        
        public TM1ViewDefnGetResponse TM1ViewDefnGet(string CubeName, string ViewName) {
            return base.Channel.TM1ViewDefnGet(CubeName, ViewName);
        }
        
        public System.Threading.Tasks.Task<TM1ViewDefnGetResponse> TM1ViewDefnGetAsync(string CubeName, string ViewName) {
            return base.Channel.TM1ViewDefnGetAsync(CubeName, ViewName);
        }
        
        public TM1ViewDefnSaveResponse TM1ViewDefnSave(ESObjects.ESViewDefn ViewDefn) {
            return base.Channel.TM1ViewDefnSave(ViewDefn);
        }
        
        public System.Threading.Tasks.Task<TM1ViewDefnSaveResponse> TM1ViewDefnSaveAsync(ESObjects.ESViewDefn ViewDefn) {
            return base.Channel.TM1ViewDefnSaveAsync(ViewDefn);
        }
        
        public TM1ViewDefnUpdateResponse TM1ViewDefnUpdate(ESObjects.ESViewDefn ViewDefn) {
            return base.Channel.TM1ViewDefnUpdate(ViewDefn);
        }
        
        public System.Threading.Tasks.Task<TM1ViewDefnUpdateResponse> TM1ViewDefnUpdateAsync(ESObjects.ESViewDefn ViewDefn) {
            return base.Channel.TM1ViewDefnUpdateAsync(ViewDefn);
        }
        
        public TM1ViewDefnValidateResponse TM1ViewDefnValidate(System.IO.Stream ViewDefn) {
            return base.Channel.TM1ViewDefnValidate(ViewDefn);
        }
        
        public System.Threading.Tasks.Task<TM1ViewDefnValidateResponse> TM1ViewDefnValidateAsync(System.IO.Stream ViewDefn) {
            return base.Channel.TM1ViewDefnValidateAsync(ViewDefn);
        }
        
        public TM1ViewWriteResponse TM1ViewWrite(System.IO.Stream ViewData) {
            return base.Channel.TM1ViewWrite(ViewData);
        }
        
        public System.Threading.Tasks.Task<TM1ViewWriteResponse> TM1ViewWriteAsync(System.IO.Stream ViewData) {
            return base.Channel.TM1ViewWriteAsync(ViewData);
        }
        
        public object HandleNotFound() {
            return base.Channel.HandleNotFound();
        }
        
        public System.Threading.Tasks.Task<object> HandleNotFoundAsync() {
            return base.Channel.HandleNotFoundAsync();
        }
    }
}
