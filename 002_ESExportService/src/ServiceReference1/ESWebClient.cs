namespace ESExportService.ServiceReference1 {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ESWebClient : System.ServiceModel.ClientBase<ESWeb>, ESWeb {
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

        public ESResponses.ESCacheLoadViewsResponse ESCacheLoadViews() {
            return base.Channel.ESCacheLoadViews();
        }

        public System.Threading.Tasks.Task<ESResponses.ESCacheLoadViewsResponse> ESCacheLoadViewsAsync() {
            return base.Channel.ESCacheLoadViewsAsync();
        }

        public ESResponses.ESConfigGetResponse ESConfigGet() {
            return base.Channel.ESConfigGet();
        }

        public System.Threading.Tasks.Task<ESResponses.ESConfigGetResponse> ESConfigGetAsync() {
            return base.Channel.ESConfigGetAsync();
        }

        public ESResponses.ESConfigSaveResponse ESConfigSave(ESObjects.ESConfig Config) {
            return base.Channel.ESConfigSave(Config);
        }

        public System.Threading.Tasks.Task<ESResponses.ESConfigSaveResponse> ESConfigSaveAsync(ESObjects.ESConfig Config) {
            return base.Channel.ESConfigSaveAsync(Config);
        }

        public ESResponses.ESLibrariesGetResponse ESLibrariesGet() {
            return base.Channel.ESLibrariesGet();
        }

        public System.Threading.Tasks.Task<ESResponses.ESLibrariesGetResponse> ESLibrariesGetAsync() {
            return base.Channel.ESLibrariesGetAsync();
        }

        public ESResponses.ESLibraryDeleteResponse ESLibraryDelete(ESObjects.ESLibrary Library) {
            return base.Channel.ESLibraryDelete(Library);
        }

        public System.Threading.Tasks.Task<ESResponses.ESLibraryDeleteResponse> ESLibraryDeleteAsync(ESObjects.ESLibrary Library) {
            return base.Channel.ESLibraryDeleteAsync(Library);
        }

        public ESResponses.ESLibraryGetResponse ESLibraryGet(string LibraryName) {
            return base.Channel.ESLibraryGet(LibraryName);
        }

        public System.Threading.Tasks.Task<ESResponses.ESLibraryGetResponse> ESLibraryGetAsync(string LibraryName) {
            return base.Channel.ESLibraryGetAsync(LibraryName);
        }

        public ESResponses.ESLibrarySaveResponse ESLibrarySave(ESObjects.ESLibrary Library) {
            return base.Channel.ESLibrarySave(Library);
        }

        public System.Threading.Tasks.Task<ESResponses.ESLibrarySaveResponse> ESLibrarySaveAsync(ESObjects.ESLibrary Library) {
            return base.Channel.ESLibrarySaveAsync(Library);
        }

        public ESResponses.ESMethodNameAvailableResponse ESMethodNameAvailable(string MethodName) {
            return base.Channel.ESMethodNameAvailable(MethodName);
        }

        public System.Threading.Tasks.Task<ESResponses.ESMethodNameAvailableResponse> ESMethodNameAvailableAsync(string MethodName) {
            return base.Channel.ESMethodNameAvailableAsync(MethodName);
        }

        public ESResponses.ESViewBySqlResponse ESViewBySql(string sql) {
            return base.Channel.ESViewBySql(sql);
        }

        public System.Threading.Tasks.Task<ESResponses.ESViewBySqlResponse> ESViewBySqlAsync(string sql) {
            return base.Channel.ESViewBySqlAsync(sql);
        }

        public ESResponses.ESViewColumnsGetResponse ESViewColumnsGet(string CubeName, string ViewName) {
            return base.Channel.ESViewColumnsGet(CubeName, ViewName);
        }

        public System.Threading.Tasks.Task<ESResponses.ESViewColumnsGetResponse> ESViewColumnsGetAsync(string CubeName, string ViewName) {
            return base.Channel.ESViewColumnsGetAsync(CubeName, ViewName);
        }

        public ESResponses.TM1ConnectExtractTypesGetResponse TM1ConnectExtractTypesGet() {
            return base.Channel.TM1ConnectExtractTypesGet();
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ConnectExtractTypesGetResponse> TM1ConnectExtractTypesGetAsync() {
            return base.Channel.TM1ConnectExtractTypesGetAsync();
        }

        public ESResponses.TM1ConnectionTypeGetResponse TM1ConnectionTypeGet() {
            return base.Channel.TM1ConnectionTypeGet();
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ConnectionTypeGetResponse> TM1ConnectionTypeGetAsync() {
            return base.Channel.TM1ConnectionTypeGetAsync();
        }

        public ESResponses.TM1ConnectViewDefnListGetResponse TM1ConnectViewDefnListGet() {
            return base.Channel.TM1ConnectViewDefnListGet();
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ConnectViewDefnListGetResponse> TM1ConnectViewDefnListGetAsync() {
            return base.Channel.TM1ConnectViewDefnListGetAsync();
        }

        public ESResponses.TM1ConnectViewDefnListGetResponse TM1ConnectViewDefnListReset() {
            return base.Channel.TM1ConnectViewDefnListReset();
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ConnectViewDefnListGetResponse> TM1ConnectViewDefnListResetAsync() {
            return base.Channel.TM1ConnectViewDefnListResetAsync();
        }

        public ESResponses.TM1CubeViewsResponse TM1CubeViews(string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly) {
            return base.Channel.TM1CubeViews(CubeName, IncludePrivateViews, DisplayPublishedViewsOnly);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1CubeViewsResponse> TM1CubeViewsAsync(string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly) {
            return base.Channel.TM1CubeViewsAsync(CubeName, IncludePrivateViews, DisplayPublishedViewsOnly);
        }

        public ESResponses.TM1DimensionAttributesResponse TM1DimensionAttributes(string DimName) {
            return base.Channel.TM1DimensionAttributes(DimName);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1DimensionAttributesResponse> TM1DimensionAttributesAsync(string DimName) {
            return base.Channel.TM1DimensionAttributesAsync(DimName);
        }

        public ESResponses.TM1DimensionMembersResponse TM1DimensionMembers(string DimName, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionMembers(DimName, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1DimensionMembersResponse> TM1DimensionMembersAsync(string DimName, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1DimensionMembersAsync(DimName, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }

        public ESResponses.TM1DimensionSizeGetResponse TM1DimensionSizeGet(string DimName) {
            return base.Channel.TM1DimensionSizeGet(DimName);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1DimensionSizeGetResponse> TM1DimensionSizeGetAsync(string DimName) {
            return base.Channel.TM1DimensionSizeGetAsync(DimName);
        }

        public ESResponses.TM1DimensionSubsetsResponse TM1DimensionSubsets(string DimName, bool IncludePrivateSubsets, bool DisplayPublishedSubsetsOnly) {
            return base.Channel.TM1DimensionSubsets(DimName, IncludePrivateSubsets, DisplayPublishedSubsetsOnly);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1DimensionSubsetsResponse> TM1DimensionSubsetsAsync(string DimName, bool IncludePrivateSubsets, bool DisplayPublishedSubsetsOnly) {
            return base.Channel.TM1DimensionSubsetsAsync(DimName, IncludePrivateSubsets, DisplayPublishedSubsetsOnly);
        }

        public ESResponses.TM1IsAdminResponse TM1IsAdmin() {
            return base.Channel.TM1IsAdmin();
        }

        public System.Threading.Tasks.Task<ESResponses.TM1IsAdminResponse> TM1IsAdminAsync() {
            return base.Channel.TM1IsAdminAsync();
        }

        public ESResponses.TM1IsConnectedResponse TM1IsConnected() {
            return base.Channel.TM1IsConnected();
        }

        public System.Threading.Tasks.Task<ESResponses.TM1IsConnectedResponse> TM1IsConnectedAsync() {
            return base.Channel.TM1IsConnectedAsync();
        }

        public ESResponses.TM1LoginResponse TM1Login(string UserName, string Password, string CAMNamespace, string CAMPassport) {
            return base.Channel.TM1Login(UserName, Password, CAMNamespace, CAMPassport);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1LoginResponse> TM1LoginAsync(string UserName, string Password, string CAMNamespace, string CAMPassport) {
            return base.Channel.TM1LoginAsync(UserName, Password, CAMNamespace, CAMPassport);
        }

        public ESResponses.TM1LogoutResponse TM1Logout() {
            return base.Channel.TM1Logout();
        }

        public System.Threading.Tasks.Task<ESResponses.TM1LogoutResponse> TM1LogoutAsync() {
            return base.Channel.TM1LogoutAsync();
        }

        public ESResponses.TM1PublishedViewBySqlResponse TM1PublishedViewBySql(string sql) {
            return base.Channel.TM1PublishedViewBySql(sql);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1PublishedViewBySqlResponse> TM1PublishedViewBySqlAsync(string sql) {
            return base.Channel.TM1PublishedViewBySqlAsync(sql);
        }

        public ESResponses.TM1PublishedViewDefnBySqlResponse TM1PublishedViewDefnBySql(string sql) {
            return base.Channel.TM1PublishedViewDefnBySql(sql);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1PublishedViewDefnBySqlResponse> TM1PublishedViewDefnBySqlAsync(string sql) {
            return base.Channel.TM1PublishedViewDefnBySqlAsync(sql);
        }

        public ESResponses.TM1PublishedViewListGetResponse TM1PublishedViewListGet() {
            return base.Channel.TM1PublishedViewListGet();
        }

        public System.Threading.Tasks.Task<ESResponses.TM1PublishedViewListGetResponse> TM1PublishedViewListGetAsync() {
            return base.Channel.TM1PublishedViewListGetAsync();
        }

        public ESResponses.TM1PublishedViewNamesGetResponse TM1PublishedViewNamesGet() {
            return base.Channel.TM1PublishedViewNamesGet();
        }

        public System.Threading.Tasks.Task<ESResponses.TM1PublishedViewNamesGetResponse> TM1PublishedViewNamesGetAsync() {
            return base.Channel.TM1PublishedViewNamesGetAsync();
        }

        public ESResponses.TM1ServerCubesResponse TM1ServerCubes(bool IncludeControlObjects, bool DisplayPublishedOnly) {
            return base.Channel.TM1ServerCubes(IncludeControlObjects, DisplayPublishedOnly);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ServerCubesResponse> TM1ServerCubesAsync(bool IncludeControlObjects, bool DisplayPublishedOnly) {
            return base.Channel.TM1ServerCubesAsync(IncludeControlObjects, DisplayPublishedOnly);
        }

        public ESResponses.TM1ServerDimensionsResponse TM1ServerDimensions(bool IncludeControlObjects, bool DisplayPublishedOnly) {
            return base.Channel.TM1ServerDimensions(IncludeControlObjects, DisplayPublishedOnly);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ServerDimensionsResponse> TM1ServerDimensionsAsync(bool IncludeControlObjects, bool DisplayPublishedOnly) {
            return base.Channel.TM1ServerDimensionsAsync(IncludeControlObjects, DisplayPublishedOnly);
        }

        public ESResponses.TM1ServerNameResponse TM1ServerName() {
            return base.Channel.TM1ServerName();
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ServerNameResponse> TM1ServerNameAsync() {
            return base.Channel.TM1ServerNameAsync();
        }

        public ESResponses.TM1SubsetByDefnResponse TM1SubsetByDefn(System.IO.Stream SubsetDefn) {
            return base.Channel.TM1SubsetByDefn(SubsetDefn);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1SubsetByDefnResponse> TM1SubsetByDefnAsync(System.IO.Stream SubsetDefn) {
            return base.Channel.TM1SubsetByDefnAsync(SubsetDefn);
        }

        public ESResponses.TM1SubsetByDefnJSONResponse TM1SubsetByDefnJSON(System.IO.Stream SubsetDefn) {
            return base.Channel.TM1SubsetByDefnJSON(SubsetDefn);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1SubsetByDefnJSONResponse> TM1SubsetByDefnJSONAsync(System.IO.Stream SubsetDefn) {
            return base.Channel.TM1SubsetByDefnJSONAsync(SubsetDefn);
        }

        public ESResponses.TM1SubsetByMDXResponse TM1SubsetByMDX(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1SubsetByMDX(DimName, MDX, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1SubsetByMDXResponse> TM1SubsetByMDXAsync(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1SubsetByMDXAsync(DimName, MDX, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }

        public ESResponses.TM1SubsetDefnGetResponse TM1SubsetDefnGet(string DimName, string SubsetName, bool IgnorePublished) {
            return base.Channel.TM1SubsetDefnGet(DimName, SubsetName, IgnorePublished);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1SubsetDefnGetResponse> TM1SubsetDefnGetAsync(string DimName, string SubsetName, bool IgnorePublished) {
            return base.Channel.TM1SubsetDefnGetAsync(DimName, SubsetName, IgnorePublished);
        }

        public ESResponses.TM1SubsetDefnValidateResponse TM1SubsetDefnValidate(System.IO.Stream SubsetDefn) {
            return base.Channel.TM1SubsetDefnValidate(SubsetDefn);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1SubsetDefnValidateResponse> TM1SubsetDefnValidateAsync(System.IO.Stream SubsetDefn) {
            return base.Channel.TM1SubsetDefnValidateAsync(SubsetDefn);
        }

        public ESResponses.TM1SubsetExpressionGetResponse TM1SubsetExpressionGet(string DimName, string SubsetName) {
            return base.Channel.TM1SubsetExpressionGet(DimName, SubsetName);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1SubsetExpressionGetResponse> TM1SubsetExpressionGetAsync(string DimName, string SubsetName) {
            return base.Channel.TM1SubsetExpressionGetAsync(DimName, SubsetName);
        }

        public ESResponses.TM1SubsetMembersResponse TM1SubsetMembers(string DimName, string SubsetName, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1SubsetMembers(DimName, SubsetName, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1SubsetMembersResponse> TM1SubsetMembersAsync(string DimName, string SubsetName, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5) {
            return base.Channel.TM1SubsetMembersAsync(DimName, SubsetName, BreakHierarchy, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
        }

        public ESResponses.TM1SubsetSizeGetResponse TM1SubsetSizeGet(string DimName, string SubsetName) {
            return base.Channel.TM1SubsetSizeGet(DimName, SubsetName);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1SubsetSizeGetResponse> TM1SubsetSizeGetAsync(string DimName, string SubsetName) {
            return base.Channel.TM1SubsetSizeGetAsync(DimName, SubsetName);
        }

        public ESResponses.TM1UserNameResponse TM1UserName() {
            return base.Channel.TM1UserName();
        }

        public System.Threading.Tasks.Task<ESResponses.TM1UserNameResponse> TM1UserNameAsync() {
            return base.Channel.TM1UserNameAsync();
        }

        public ESResponses.TM1ViewByDefnResponse TM1ViewByDefn(System.IO.Stream ViewDefn) {
            return base.Channel.TM1ViewByDefn(ViewDefn);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ViewByDefnResponse> TM1ViewByDefnAsync(System.IO.Stream ViewDefn) {
            return base.Channel.TM1ViewByDefnAsync(ViewDefn);
        }

        public ESResponses.TM1ViewByDefnStringResponse TM1ViewByDefnString(System.IO.Stream ViewDefn) {
            return base.Channel.TM1ViewByDefnString(ViewDefn);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ViewByDefnStringResponse> TM1ViewByDefnStringAsync(System.IO.Stream ViewDefn) {
            return base.Channel.TM1ViewByDefnStringAsync(ViewDefn);
        }

        public ESResponses.TM1ViewByMDXResponse TM1ViewByMDX(string CubeName, string MDX, bool UseLabels) {
            return base.Channel.TM1ViewByMDX(CubeName, MDX, UseLabels);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ViewByMDXResponse> TM1ViewByMDXAsync(string CubeName, string MDX, bool UseLabels) {
            return base.Channel.TM1ViewByMDXAsync(CubeName, MDX, UseLabels);
        }

        public ESResponses.TM1ViewDefnDeleteResponse TM1ViewDefnDelete(ESObjects.ESViewDefn ViewDefn) {
            return base.Channel.TM1ViewDefnDelete(ViewDefn);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ViewDefnDeleteResponse> TM1ViewDefnDeleteAsync(ESObjects.ESViewDefn ViewDefn) {
            return base.Channel.TM1ViewDefnDeleteAsync(ViewDefn);
        }

        public ESResponses.TM1ViewDefnGetResponse TM1ViewDefnGet(string CubeName, string ViewName) {
            return base.Channel.TM1ViewDefnGet(CubeName, ViewName);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ViewDefnGetResponse> TM1ViewDefnGetAsync(string CubeName, string ViewName) {
            return base.Channel.TM1ViewDefnGetAsync(CubeName, ViewName);
        }

        public ESResponses.TM1ViewDefnSaveResponse TM1ViewDefnSave(ESObjects.ESViewDefn ViewDefn) {
            return base.Channel.TM1ViewDefnSave(ViewDefn);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ViewDefnSaveResponse> TM1ViewDefnSaveAsync(ESObjects.ESViewDefn ViewDefn) {
            return base.Channel.TM1ViewDefnSaveAsync(ViewDefn);
        }

        public ESResponses.TM1ViewDefnUpdateResponse TM1ViewDefnUpdate(ESObjects.ESViewDefn ViewDefn) {
            return base.Channel.TM1ViewDefnUpdate(ViewDefn);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ViewDefnUpdateResponse> TM1ViewDefnUpdateAsync(ESObjects.ESViewDefn ViewDefn) {
            return base.Channel.TM1ViewDefnUpdateAsync(ViewDefn);
        }

        public ESResponses.TM1ViewDefnValidateResponse TM1ViewDefnValidate(System.IO.Stream ViewDefn) {
            return base.Channel.TM1ViewDefnValidate(ViewDefn);
        }

        public System.Threading.Tasks.Task<ESResponses.TM1ViewDefnValidateResponse> TM1ViewDefnValidateAsync(System.IO.Stream ViewDefn) {
            return base.Channel.TM1ViewDefnValidateAsync(ViewDefn);
        }

        public object HandleNotFound() {
            return base.Channel.HandleNotFound();
        }

        public System.Threading.Tasks.Task<object> HandleNotFoundAsync() {
            return base.Channel.HandleNotFoundAsync();
        }
    }
}
