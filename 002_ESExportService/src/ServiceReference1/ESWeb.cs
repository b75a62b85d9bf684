namespace ESExportService.ServiceReference1 {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.ESWeb")]
    public interface ESWeb {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESCacheLoadViews", ReplyAction="http://tempuri.org/ESWeb/ESCacheLoadViewsResponse")]
        ESResponses.ESCacheLoadViewsResponse ESCacheLoadViews();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESCacheLoadViews", ReplyAction="http://tempuri.org/ESWeb/ESCacheLoadViewsResponse")]
        System.Threading.Tasks.Task<ESResponses.ESCacheLoadViewsResponse> ESCacheLoadViewsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESConfigGet", ReplyAction="http://tempuri.org/ESWeb/ESConfigGetResponse")]
        ESResponses.ESConfigGetResponse ESConfigGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESConfigGet", ReplyAction="http://tempuri.org/ESWeb/ESConfigGetResponse")]
        System.Threading.Tasks.Task<ESResponses.ESConfigGetResponse> ESConfigGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESConfigSave", ReplyAction="http://tempuri.org/ESWeb/ESConfigSaveResponse")]
        ESResponses.ESConfigSaveResponse ESConfigSave(ESObjects.ESConfig Config);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESConfigSave", ReplyAction="http://tempuri.org/ESWeb/ESConfigSaveResponse")]
        System.Threading.Tasks.Task<ESResponses.ESConfigSaveResponse> ESConfigSaveAsync(ESObjects.ESConfig Config);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibrariesGet", ReplyAction="http://tempuri.org/ESWeb/ESLibrariesGetResponse")]
        ESResponses.ESLibrariesGetResponse ESLibrariesGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibrariesGet", ReplyAction="http://tempuri.org/ESWeb/ESLibrariesGetResponse")]
        System.Threading.Tasks.Task<ESResponses.ESLibrariesGetResponse> ESLibrariesGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibraryDelete", ReplyAction="http://tempuri.org/ESWeb/ESLibraryDeleteResponse")]
        ESResponses.ESLibraryDeleteResponse ESLibraryDelete(ESObjects.ESLibrary Library);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibraryDelete", ReplyAction="http://tempuri.org/ESWeb/ESLibraryDeleteResponse")]
        System.Threading.Tasks.Task<ESResponses.ESLibraryDeleteResponse> ESLibraryDeleteAsync(ESObjects.ESLibrary Library);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibraryGet", ReplyAction="http://tempuri.org/ESWeb/ESLibraryGetResponse")]
        ESResponses.ESLibraryGetResponse ESLibraryGet(string LibraryName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibraryGet", ReplyAction="http://tempuri.org/ESWeb/ESLibraryGetResponse")]
        System.Threading.Tasks.Task<ESResponses.ESLibraryGetResponse> ESLibraryGetAsync(string LibraryName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibrarySave", ReplyAction="http://tempuri.org/ESWeb/ESLibrarySaveResponse")]
        ESResponses.ESLibrarySaveResponse ESLibrarySave(ESObjects.ESLibrary Library);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibrarySave", ReplyAction="http://tempuri.org/ESWeb/ESLibrarySaveResponse")]
        System.Threading.Tasks.Task<ESResponses.ESLibrarySaveResponse> ESLibrarySaveAsync(ESObjects.ESLibrary Library);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESMethodNameAvailable", ReplyAction="http://tempuri.org/ESWeb/ESMethodNameAvailableResponse")]
        ESResponses.ESMethodNameAvailableResponse ESMethodNameAvailable(string MethodName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESMethodNameAvailable", ReplyAction="http://tempuri.org/ESWeb/ESMethodNameAvailableResponse")]
        System.Threading.Tasks.Task<ESResponses.ESMethodNameAvailableResponse> ESMethodNameAvailableAsync(string MethodName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESViewBySql", ReplyAction="http://tempuri.org/ESWeb/ESViewBySqlResponse")]
        ESResponses.ESViewBySqlResponse ESViewBySql(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESViewBySql", ReplyAction="http://tempuri.org/ESWeb/ESViewBySqlResponse")]
        System.Threading.Tasks.Task<ESResponses.ESViewBySqlResponse> ESViewBySqlAsync(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESViewColumnsGet", ReplyAction="http://tempuri.org/ESWeb/ESViewColumnsGetResponse")]
        ESResponses.ESViewColumnsGetResponse ESViewColumnsGet(string CubeName, string ViewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESViewColumnsGet", ReplyAction="http://tempuri.org/ESWeb/ESViewColumnsGetResponse")]
        System.Threading.Tasks.Task<ESResponses.ESViewColumnsGetResponse> ESViewColumnsGetAsync(string CubeName, string ViewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectExtractTypesGet", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectExtractTypesGetResponse")]
        ESResponses.TM1ConnectExtractTypesGetResponse TM1ConnectExtractTypesGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectExtractTypesGet", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectExtractTypesGetResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ConnectExtractTypesGetResponse> TM1ConnectExtractTypesGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectionTypeGet", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectionTypeGetResponse")]
        ESResponses.TM1ConnectionTypeGetResponse TM1ConnectionTypeGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectionTypeGet", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectionTypeGetResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ConnectionTypeGetResponse> TM1ConnectionTypeGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectViewDefnListGet", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectViewDefnListGetResponse")]
        ESResponses.TM1ConnectViewDefnListGetResponse TM1ConnectViewDefnListGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectViewDefnListGet", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectViewDefnListGetResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ConnectViewDefnListGetResponse> TM1ConnectViewDefnListGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectViewDefnListReset", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectViewDefnListResetResponse")]
        ESResponses.TM1ConnectViewDefnListGetResponse TM1ConnectViewDefnListReset();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectViewDefnListReset", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectViewDefnListResetResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ConnectViewDefnListGetResponse> TM1ConnectViewDefnListResetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1CubeViews", ReplyAction="http://tempuri.org/ESWeb/TM1CubeViewsResponse")]
        ESResponses.TM1CubeViewsResponse TM1CubeViews(string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1CubeViews", ReplyAction="http://tempuri.org/ESWeb/TM1CubeViewsResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1CubeViewsResponse> TM1CubeViewsAsync(string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionAttributes", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionAttributesResponse")]
        ESResponses.TM1DimensionAttributesResponse TM1DimensionAttributes(string DimName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionAttributes", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionAttributesResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1DimensionAttributesResponse> TM1DimensionAttributesAsync(string DimName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionMembers", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionMembersResponse")]
        ESResponses.TM1DimensionMembersResponse TM1DimensionMembers(string DimName, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionMembers", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionMembersResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1DimensionMembersResponse> TM1DimensionMembersAsync(string DimName, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionSizeGet", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionSizeGetResponse")]
        ESResponses.TM1DimensionSizeGetResponse TM1DimensionSizeGet(string DimName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionSizeGet", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionSizeGetResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1DimensionSizeGetResponse> TM1DimensionSizeGetAsync(string DimName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionSubsets", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionSubsetsResponse")]
        ESResponses.TM1DimensionSubsetsResponse TM1DimensionSubsets(string DimName, bool IncludePrivateSubsets, bool DisplayPublishedSubsetsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionSubsets", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionSubsetsResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1DimensionSubsetsResponse> TM1DimensionSubsetsAsync(string DimName, bool IncludePrivateSubsets, bool DisplayPublishedSubsetsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1IsAdmin", ReplyAction="http://tempuri.org/ESWeb/TM1IsAdminResponse")]
        ESResponses.TM1IsAdminResponse TM1IsAdmin();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1IsAdmin", ReplyAction="http://tempuri.org/ESWeb/TM1IsAdminResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1IsAdminResponse> TM1IsAdminAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1IsConnected", ReplyAction="http://tempuri.org/ESWeb/TM1IsConnectedResponse")]
        ESResponses.TM1IsConnectedResponse TM1IsConnected();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1IsConnected", ReplyAction="http://tempuri.org/ESWeb/TM1IsConnectedResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1IsConnectedResponse> TM1IsConnectedAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1Login", ReplyAction="http://tempuri.org/ESWeb/TM1LoginResponse")]
        ESResponses.TM1LoginResponse TM1Login(string UserName, string Password, string CAMNamespace, string CAMPassport);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1Login", ReplyAction="http://tempuri.org/ESWeb/TM1LoginResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1LoginResponse> TM1LoginAsync(string UserName, string Password, string CAMNamespace, string CAMPassport);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1Logout", ReplyAction="http://tempuri.org/ESWeb/TM1LogoutResponse")]
        ESResponses.TM1LogoutResponse TM1Logout();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1Logout", ReplyAction="http://tempuri.org/ESWeb/TM1LogoutResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1LogoutResponse> TM1LogoutAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewBySql", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewBySqlResponse")]
        ESResponses.TM1PublishedViewBySqlResponse TM1PublishedViewBySql(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewBySql", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewBySqlResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1PublishedViewBySqlResponse> TM1PublishedViewBySqlAsync(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewDefnBySql", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewDefnBySqlResponse")]
        ESResponses.TM1PublishedViewDefnBySqlResponse TM1PublishedViewDefnBySql(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewDefnBySql", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewDefnBySqlResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1PublishedViewDefnBySqlResponse> TM1PublishedViewDefnBySqlAsync(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewListGet", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewListGetResponse")]
        ESResponses.TM1PublishedViewListGetResponse TM1PublishedViewListGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewListGet", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewListGetResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1PublishedViewListGetResponse> TM1PublishedViewListGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewNamesGet", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewNamesGetResponse")]
        ESResponses.TM1PublishedViewNamesGetResponse TM1PublishedViewNamesGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewNamesGet", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewNamesGetResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1PublishedViewNamesGetResponse> TM1PublishedViewNamesGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerCubes", ReplyAction="http://tempuri.org/ESWeb/TM1ServerCubesResponse")]
        ESResponses.TM1ServerCubesResponse TM1ServerCubes(bool IncludeControlObjects, bool DisplayPublishedOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerCubes", ReplyAction="http://tempuri.org/ESWeb/TM1ServerCubesResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ServerCubesResponse> TM1ServerCubesAsync(bool IncludeControlObjects, bool DisplayPublishedOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerDimensions", ReplyAction="http://tempuri.org/ESWeb/TM1ServerDimensionsResponse")]
        ESResponses.TM1ServerDimensionsResponse TM1ServerDimensions(bool IncludeControlObjects, bool DisplayPublishedOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerDimensions", ReplyAction="http://tempuri.org/ESWeb/TM1ServerDimensionsResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ServerDimensionsResponse> TM1ServerDimensionsAsync(bool IncludeControlObjects, bool DisplayPublishedOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerName", ReplyAction="http://tempuri.org/ESWeb/TM1ServerNameResponse")]
        ESResponses.TM1ServerNameResponse TM1ServerName();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerName", ReplyAction="http://tempuri.org/ESWeb/TM1ServerNameResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ServerNameResponse> TM1ServerNameAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetByDefn", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetByDefnResponse")]
        ESResponses.TM1SubsetByDefnResponse TM1SubsetByDefn(System.IO.Stream SubsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetByDefn", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetByDefnResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1SubsetByDefnResponse> TM1SubsetByDefnAsync(System.IO.Stream SubsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetByDefnJSON", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetByDefnJSONResponse")]
        ESResponses.TM1SubsetByDefnJSONResponse TM1SubsetByDefnJSON(System.IO.Stream SubsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetByDefnJSON", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetByDefnJSONResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1SubsetByDefnJSONResponse> TM1SubsetByDefnJSONAsync(System.IO.Stream SubsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetByMDX", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetByMDXResponse")]
        ESResponses.TM1SubsetByMDXResponse TM1SubsetByMDX(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetByMDX", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetByMDXResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1SubsetByMDXResponse> TM1SubsetByMDXAsync(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetDefnGetResponse")]
        ESResponses.TM1SubsetDefnGetResponse TM1SubsetDefnGet(string DimName, string SubsetName, bool IgnorePublished);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetDefnGetResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1SubsetDefnGetResponse> TM1SubsetDefnGetAsync(string DimName, string SubsetName, bool IgnorePublished);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetDefnValidate", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetDefnValidateResponse")]
        ESResponses.TM1SubsetDefnValidateResponse TM1SubsetDefnValidate(System.IO.Stream SubsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetDefnValidate", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetDefnValidateResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1SubsetDefnValidateResponse> TM1SubsetDefnValidateAsync(System.IO.Stream SubsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetExpressionGet", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetExpressionGetResponse")]
        ESResponses.TM1SubsetExpressionGetResponse TM1SubsetExpressionGet(string DimName, string SubsetName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetExpressionGet", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetExpressionGetResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1SubsetExpressionGetResponse> TM1SubsetExpressionGetAsync(string DimName, string SubsetName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetMembers", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetMembersResponse")]
        ESResponses.TM1SubsetMembersResponse TM1SubsetMembers(string DimName, string SubsetName, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetMembers", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetMembersResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1SubsetMembersResponse> TM1SubsetMembersAsync(string DimName, string SubsetName, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetSizeGet", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetSizeGetResponse")]
        ESResponses.TM1SubsetSizeGetResponse TM1SubsetSizeGet(string DimName, string SubsetName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetSizeGet", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetSizeGetResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1SubsetSizeGetResponse> TM1SubsetSizeGetAsync(string DimName, string SubsetName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1UserName", ReplyAction="http://tempuri.org/ESWeb/TM1UserNameResponse")]
        ESResponses.TM1UserNameResponse TM1UserName();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1UserName", ReplyAction="http://tempuri.org/ESWeb/TM1UserNameResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1UserNameResponse> TM1UserNameAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewByDefn", ReplyAction="http://tempuri.org/ESWeb/TM1ViewByDefnResponse")]
        ESResponses.TM1ViewByDefnResponse TM1ViewByDefn(System.IO.Stream ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewByDefn", ReplyAction="http://tempuri.org/ESWeb/TM1ViewByDefnResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ViewByDefnResponse> TM1ViewByDefnAsync(System.IO.Stream ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewByDefnString", ReplyAction="http://tempuri.org/ESWeb/TM1ViewByDefnStringResponse")]
        ESResponses.TM1ViewByDefnStringResponse TM1ViewByDefnString(System.IO.Stream ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewByDefnString", ReplyAction="http://tempuri.org/ESWeb/TM1ViewByDefnStringResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ViewByDefnStringResponse> TM1ViewByDefnStringAsync(System.IO.Stream ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewByMDX", ReplyAction="http://tempuri.org/ESWeb/TM1ViewByMDXResponse")]
        ESResponses.TM1ViewByMDXResponse TM1ViewByMDX(string CubeName, string MDX, bool UseLabels);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewByMDX", ReplyAction="http://tempuri.org/ESWeb/TM1ViewByMDXResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ViewByMDXResponse> TM1ViewByMDXAsync(string CubeName, string MDX, bool UseLabels);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnDelete", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnDeleteResponse")]
        ESResponses.TM1ViewDefnDeleteResponse TM1ViewDefnDelete(ESObjects.ESViewDefn ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnDelete", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnDeleteResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ViewDefnDeleteResponse> TM1ViewDefnDeleteAsync(ESObjects.ESViewDefn ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnGetResponse")]
        ESResponses.TM1ViewDefnGetResponse TM1ViewDefnGet(string CubeName, string ViewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnGetResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ViewDefnGetResponse> TM1ViewDefnGetAsync(string CubeName, string ViewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnSave", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnSaveResponse")]
        ESResponses.TM1ViewDefnSaveResponse TM1ViewDefnSave(ESObjects.ESViewDefn ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnSave", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnSaveResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ViewDefnSaveResponse> TM1ViewDefnSaveAsync(ESObjects.ESViewDefn ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnUpdate", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnUpdateResponse")]
        ESResponses.TM1ViewDefnUpdateResponse TM1ViewDefnUpdate(ESObjects.ESViewDefn ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnUpdate", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnUpdateResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ViewDefnUpdateResponse> TM1ViewDefnUpdateAsync(ESObjects.ESViewDefn ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnValidate", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnValidateResponse")]
        ESResponses.TM1ViewDefnValidateResponse TM1ViewDefnValidate(System.IO.Stream ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnValidate", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnValidateResponse")]
        System.Threading.Tasks.Task<ESResponses.TM1ViewDefnValidateResponse> TM1ViewDefnValidateAsync(System.IO.Stream ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/HandleNotFound", ReplyAction="http://tempuri.org/ESWeb/HandleNotFoundResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(byte[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.ESCacheLoadViewsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.ESConfigGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.ESConfigSaveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.ESLibrariesGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.ESLibraryDeleteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.ESLibraryGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.ESLibrarySaveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.ESMethodNameAvailableResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESExportService.ServiceReference1.TM1ObjectType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.ESViewBySqlResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.ESViewColumnsGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ConnectExtractTypesGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ConnectionTypeGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ConnectViewDefnListGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1CubeViewsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1DimensionAttributesResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1DimensionMembersResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1DimensionSizeGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1DimensionSubsetsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1IsAdminResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1IsConnectedResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1LoginResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1LogoutResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1PublishedViewBySqlResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1PublishedViewDefnBySqlResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1PublishedViewListGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1PublishedViewNamesGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ServerCubesResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ServerDimensionsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ServerNameResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1SubsetByDefnResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1SubsetByDefnJSONResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1SubsetByMDXResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1SubsetDefnGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1SubsetDefnValidateResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1SubsetExpressionGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1SubsetMembersResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1SubsetSizeGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1UserNameResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ViewByDefnResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ViewByDefnStringResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ViewByMDXResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ViewDefnDeleteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ViewDefnGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ViewDefnSaveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ViewDefnUpdateResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESResponses.TM1ViewDefnValidateResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESBaseResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESBase))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESError))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESError[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESConfig))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.CacheSettings))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESMethod[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESMethod))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.Features))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.CachedDimension[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.CachedDimension))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.CachedObject))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.CacheLoadMethod))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.CacheRefresh))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.CacheStoreMethod))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.CachedView[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.CachedView))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TraceFlags))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESLibrary[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESLibrary))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.LibraryParameter[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.LibraryParameter))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDataTable))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDataColumnInfo[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDataColumnInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDataColumn[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDataColumn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDataColumn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.SerializableTuple[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.SerializableTuple))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESViewDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESViewDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1ViewDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1RowDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1DimensionDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDimensionMemberList))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESAttributeDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESAttributeDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1AttributeDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESAttributeType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESTitleDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDimensionDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESColumnDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESRowDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESAutoInsertMethod))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESMemberHandlingMethod))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1ColumnDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1TitleDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESColumnDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDimensionDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.Schedule))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.Schedule.DayOfWeek[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.Schedule.DayOfWeek))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.Schedule.DayOfMonthType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.Schedule.Month[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.Schedule.Month))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.Schedule.Epoch))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESMapping[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESMapping))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.OutputFormat))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESRowDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESTitleDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESList))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESListItem[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESListItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESObjectType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESListType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESViewItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESCubeItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESAttribute[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESAttribute))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESSubset))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESMember[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESMember))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESMemberType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESView))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDimension[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDimension))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDataType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESColumnAttribute[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESColumnAttribute))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESColumnAttributeDimension[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESColumnAttributeDimension))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESRowSet))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESRow[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESRow))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESRowDimension[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESRowDimension))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESColumn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESColumn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.FormattedType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESSubsetDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESSubsetSortDirection))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RenneNia.TM1Connection))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(bool[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.IntPtr))]
        object HandleNotFound();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/HandleNotFound", ReplyAction="http://tempuri.org/ESWeb/HandleNotFoundResponse")]
        System.Threading.Tasks.Task<object> HandleNotFoundAsync();
    }
}
