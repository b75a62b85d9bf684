namespace QvTM1FormsConnector.WebRef {
    using System;
    using ESResponses;
    using ESObjects;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WebRef.ESWeb")]
    public interface ESWeb {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationCreate", ReplyAction="http://tempuri.org/ESWeb/ESApplicationCreateResponse")]
        ESApplicationCreateResponse ESApplicationCreate(string Name, string Path, string Type, string Reference);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationCreate", ReplyAction="http://tempuri.org/ESWeb/ESApplicationCreateResponse")]
        System.Threading.Tasks.Task<ESApplicationCreateResponse> ESApplicationCreateAsync(string Name, string Path, string Type, string Reference);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationDefnGet", ReplyAction="http://tempuri.org/ESWeb/ESApplicationDefnGetResponse")]
        ESApplicationDefnGetResponse ESApplicationDefnGet(string Path, bool Recurse, bool FollowLinks, string Filter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationDefnGet", ReplyAction="http://tempuri.org/ESWeb/ESApplicationDefnGetResponse")]
        System.Threading.Tasks.Task<ESApplicationDefnGetResponse> ESApplicationDefnGetAsync(string Path, bool Recurse, bool FollowLinks, string Filter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationDelete", ReplyAction="http://tempuri.org/ESWeb/ESApplicationDeleteResponse")]
        ESApplicationDeleteResponse ESApplicationDelete(ESObjects.ESApplicationDefn AppDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationDelete", ReplyAction="http://tempuri.org/ESWeb/ESApplicationDeleteResponse")]
        System.Threading.Tasks.Task<ESApplicationDeleteResponse> ESApplicationDeleteAsync(ESObjects.ESApplicationDefn AppDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationFileGet", ReplyAction="http://tempuri.org/ESWeb/ESApplicationFileGetResponse")]
        ESApplicationFileGetResponse ESApplicationFileGet(string Path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationFileGet", ReplyAction="http://tempuri.org/ESWeb/ESApplicationFileGetResponse")]
        System.Threading.Tasks.Task<ESApplicationFileGetResponse> ESApplicationFileGetAsync(string Path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationFilePut", ReplyAction="http://tempuri.org/ESWeb/ESApplicationFilePutResponse")]
        ESApplicationFilePutResponse ESApplicationFilePut(System.IO.Stream AppFileDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationFilePut", ReplyAction="http://tempuri.org/ESWeb/ESApplicationFilePutResponse")]
        System.Threading.Tasks.Task<ESApplicationFilePutResponse> ESApplicationFilePutAsync(System.IO.Stream AppFileDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationFolderCreate", ReplyAction="http://tempuri.org/ESWeb/ESApplicationFolderCreateResponse")]
        ESApplicationFolderCreateResponse ESApplicationFolderCreate(string FolderName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationFolderCreate", ReplyAction="http://tempuri.org/ESWeb/ESApplicationFolderCreateResponse")]
        System.Threading.Tasks.Task<ESApplicationFolderCreateResponse> ESApplicationFolderCreateAsync(string FolderName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationRemove", ReplyAction="http://tempuri.org/ESWeb/ESApplicationRemoveResponse")]
        ESApplicationRemoveResponse ESApplicationRemove(string Path, bool Delete);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationRemove", ReplyAction="http://tempuri.org/ESWeb/ESApplicationRemoveResponse")]
        System.Threading.Tasks.Task<ESApplicationRemoveResponse> ESApplicationRemoveAsync(string Path, bool Delete);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationRename", ReplyAction="http://tempuri.org/ESWeb/ESApplicationRenameResponse")]
        ESApplicationRemoveResponse ESApplicationRename(string Path, string Name, bool RenameSource);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationRename", ReplyAction="http://tempuri.org/ESWeb/ESApplicationRenameResponse")]
        System.Threading.Tasks.Task<ESApplicationRemoveResponse> ESApplicationRenameAsync(string Path, string Name, bool RenameSource);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplications", ReplyAction="http://tempuri.org/ESWeb/ESApplicationsResponse")]
        ESApplicationsGetResponse ESApplications(string Path, bool Recurse, bool FollowLinks, string Filter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplications", ReplyAction="http://tempuri.org/ESWeb/ESApplicationsResponse")]
        System.Threading.Tasks.Task<ESApplicationsGetResponse> ESApplicationsAsync(string Path, bool Recurse, bool FollowLinks, string Filter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationSave", ReplyAction="http://tempuri.org/ESWeb/ESApplicationSaveResponse")]
        ESApplicationSaveResponse ESApplicationSave(ESObjects.ESApplicationDefn AppDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESApplicationSave", ReplyAction="http://tempuri.org/ESWeb/ESApplicationSaveResponse")]
        System.Threading.Tasks.Task<ESApplicationSaveResponse> ESApplicationSaveAsync(ESObjects.ESApplicationDefn AppDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESCacheLoadViews", ReplyAction="http://tempuri.org/ESWeb/ESCacheLoadViewsResponse")]
        ESCacheLoadViewsResponse ESCacheLoadViews();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESCacheLoadViews", ReplyAction="http://tempuri.org/ESWeb/ESCacheLoadViewsResponse")]
        System.Threading.Tasks.Task<ESCacheLoadViewsResponse> ESCacheLoadViewsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESConfigGet", ReplyAction="http://tempuri.org/ESWeb/ESConfigGetResponse")]
        ESConfigGetResponse ESConfigGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESConfigGet", ReplyAction="http://tempuri.org/ESWeb/ESConfigGetResponse")]
        System.Threading.Tasks.Task<ESConfigGetResponse> ESConfigGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESConfigSave", ReplyAction="http://tempuri.org/ESWeb/ESConfigSaveResponse")]
        ESConfigSaveResponse ESConfigSave(ESObjects.ESConfig Config);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESConfigSave", ReplyAction="http://tempuri.org/ESWeb/ESConfigSaveResponse")]
        System.Threading.Tasks.Task<ESConfigSaveResponse> ESConfigSaveAsync(ESObjects.ESConfig Config);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibrariesGet", ReplyAction="http://tempuri.org/ESWeb/ESLibrariesGetResponse")]
        ESLibrariesGetResponse ESLibrariesGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibrariesGet", ReplyAction="http://tempuri.org/ESWeb/ESLibrariesGetResponse")]
        System.Threading.Tasks.Task<ESLibrariesGetResponse> ESLibrariesGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibraryDelete", ReplyAction="http://tempuri.org/ESWeb/ESLibraryDeleteResponse")]
        ESLibraryDeleteResponse ESLibraryDelete(ESObjects.ESLibrary Library);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibraryDelete", ReplyAction="http://tempuri.org/ESWeb/ESLibraryDeleteResponse")]
        System.Threading.Tasks.Task<ESLibraryDeleteResponse> ESLibraryDeleteAsync(ESObjects.ESLibrary Library);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibraryGet", ReplyAction="http://tempuri.org/ESWeb/ESLibraryGetResponse")]
        ESLibraryGetResponse ESLibraryGet(string LibraryName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibraryGet", ReplyAction="http://tempuri.org/ESWeb/ESLibraryGetResponse")]
        System.Threading.Tasks.Task<ESLibraryGetResponse> ESLibraryGetAsync(string LibraryName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibrarySave", ReplyAction="http://tempuri.org/ESWeb/ESLibrarySaveResponse")]
        ESLibrarySaveResponse ESLibrarySave(ESObjects.ESLibrary Library);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESLibrarySave", ReplyAction="http://tempuri.org/ESWeb/ESLibrarySaveResponse")]
        System.Threading.Tasks.Task<ESLibrarySaveResponse> ESLibrarySaveAsync(ESObjects.ESLibrary Library);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESMethodNameAvailable", ReplyAction="http://tempuri.org/ESWeb/ESMethodNameAvailableResponse")]
        ESMethodNameAvailableResponse ESMethodNameAvailable(string MethodName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESMethodNameAvailable", ReplyAction="http://tempuri.org/ESWeb/ESMethodNameAvailableResponse")]
        System.Threading.Tasks.Task<ESMethodNameAvailableResponse> ESMethodNameAvailableAsync(string MethodName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESViewBySql", ReplyAction="http://tempuri.org/ESWeb/ESViewBySqlResponse")]
        ESViewBySqlResponse ESViewBySql(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESViewBySql", ReplyAction="http://tempuri.org/ESWeb/ESViewBySqlResponse")]
        System.Threading.Tasks.Task<ESViewBySqlResponse> ESViewBySqlAsync(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESViewColumnsGet", ReplyAction="http://tempuri.org/ESWeb/ESViewColumnsGetResponse")]
        ESViewColumnsGetResponse ESViewColumnsGet(string CubeName, string ViewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/ESViewColumnsGet", ReplyAction="http://tempuri.org/ESWeb/ESViewColumnsGetResponse")]
        System.Threading.Tasks.Task<ESViewColumnsGetResponse> ESViewColumnsGetAsync(string CubeName, string ViewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLDefnDelete", ReplyAction="http://tempuri.org/ESWeb/SQLDefnDeleteResponse")]
        SQLDefnDeleteResponse SQLDefnDelete(ESObjects.SQLDefn SQLDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLDefnDelete", ReplyAction="http://tempuri.org/ESWeb/SQLDefnDeleteResponse")]
        System.Threading.Tasks.Task<SQLDefnDeleteResponse> SQLDefnDeleteAsync(ESObjects.SQLDefn SQLDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLDefnGet", ReplyAction="http://tempuri.org/ESWeb/SQLDefnGetResponse")]
        SQLDefnGetResponse SQLDefnGet(string ParentName, bool PublishedOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLDefnGet", ReplyAction="http://tempuri.org/ESWeb/SQLDefnGetResponse")]
        System.Threading.Tasks.Task<SQLDefnGetResponse> SQLDefnGetAsync(string ParentName, bool PublishedOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLDefnSave", ReplyAction="http://tempuri.org/ESWeb/SQLDefnSaveResponse")]
        SQLDefnSaveResponse SQLDefnSave(ESObjects.SQLDefn SQLDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLDefnSave", ReplyAction="http://tempuri.org/ESWeb/SQLDefnSaveResponse")]
        System.Threading.Tasks.Task<SQLDefnSaveResponse> SQLDefnSaveAsync(ESObjects.SQLDefn SQLDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLDefnValidate", ReplyAction="http://tempuri.org/ESWeb/SQLDefnValidateResponse")]
        SQLDefnValidateResponse SQLDefnValidate(System.IO.Stream SQLDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLDefnValidate", ReplyAction="http://tempuri.org/ESWeb/SQLDefnValidateResponse")]
        System.Threading.Tasks.Task<SQLDefnValidateResponse> SQLDefnValidateAsync(System.IO.Stream SQLDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLLibraries", ReplyAction="http://tempuri.org/ESWeb/SQLLibrariesResponse")]
        SQLLibrariesResponse SQLLibraries();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLLibraries", ReplyAction="http://tempuri.org/ESWeb/SQLLibrariesResponse")]
        System.Threading.Tasks.Task<SQLLibrariesResponse> SQLLibrariesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLQueryByDefn", ReplyAction="http://tempuri.org/ESWeb/SQLQueryByDefnResponse")]
        SQLQueryByDefnResponse SQLQueryByDefn(System.IO.Stream SQLDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLQueryByDefn", ReplyAction="http://tempuri.org/ESWeb/SQLQueryByDefnResponse")]
        System.Threading.Tasks.Task<SQLQueryByDefnResponse> SQLQueryByDefnAsync(System.IO.Stream SQLDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLQueryByDefnString", ReplyAction="http://tempuri.org/ESWeb/SQLQueryByDefnStringResponse")]
        SQLQueryByDefnStringResponse SQLQueryByDefnString(System.IO.Stream SQLDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLQueryByDefnString", ReplyAction="http://tempuri.org/ESWeb/SQLQueryByDefnStringResponse")]
        System.Threading.Tasks.Task<SQLQueryByDefnStringResponse> SQLQueryByDefnStringAsync(System.IO.Stream SQLDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLQueryFromDefnGet", ReplyAction="http://tempuri.org/ESWeb/SQLQueryFromDefnGetResponse")]
        SQLQueryFromDefnGetResponse SQLQueryFromDefnGet(System.IO.Stream ODBCDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLQueryFromDefnGet", ReplyAction="http://tempuri.org/ESWeb/SQLQueryFromDefnGetResponse")]
        System.Threading.Tasks.Task<SQLQueryFromDefnGetResponse> SQLQueryFromDefnGetAsync(System.IO.Stream ODBCDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureDefnDelete", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureDefnDeleteResponse")]
        SQLStoredProcedureDefnDeleteResponse SQLStoredProcedureDefnDelete(ESObjects.SQLStoredProcedureDefn StoredProcedureDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureDefnDelete", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureDefnDeleteResponse")]
        System.Threading.Tasks.Task<SQLStoredProcedureDefnDeleteResponse> SQLStoredProcedureDefnDeleteAsync(ESObjects.SQLStoredProcedureDefn StoredProcedureDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureDefnGet", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureDefnGetResponse")]
        SQLStoredProcedureDefnGetResponse SQLStoredProcedureDefnGet(string ProcedureName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureDefnGet", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureDefnGetResponse")]
        System.Threading.Tasks.Task<SQLStoredProcedureDefnGetResponse> SQLStoredProcedureDefnGetAsync(string ProcedureName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureDefnSave", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureDefnSaveResponse")]
        SQLStoredProcedureDefnSaveResponse SQLStoredProcedureDefnSave(ESObjects.SQLStoredProcedureDefn StoredProcedureDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureDefnSave", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureDefnSaveResponse")]
        System.Threading.Tasks.Task<SQLStoredProcedureDefnSaveResponse> SQLStoredProcedureDefnSaveAsync(ESObjects.SQLStoredProcedureDefn StoredProcedureDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureDefnValidate", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureDefnValidateResponse")]
        SQLStoredProcedureDefnValidateResponse SQLStoredProcedureDefnValidate(System.IO.Stream StoredProcedureDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureDefnValidate", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureDefnValidateResponse")]
        System.Threading.Tasks.Task<SQLStoredProcedureDefnValidateResponse> SQLStoredProcedureDefnValidateAsync(System.IO.Stream StoredProcedureDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureExecuteByDefn", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureExecuteByDefnResponse")]
        SQLStoredProcedureExecuteByDefnResponse SQLStoredProcedureExecuteByDefn(System.IO.Stream StoredProcedureDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureExecuteByDefn", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureExecuteByDefnResponse")]
        System.Threading.Tasks.Task<SQLStoredProcedureExecuteByDefnResponse> SQLStoredProcedureExecuteByDefnAsync(System.IO.Stream StoredProcedureDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureExecuteByDefnString", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureExecuteByDefnStringResponse")]
        SQLStoredProcedureExecuteByDefnStringResponse SQLStoredProcedureExecuteByDefnString(System.IO.Stream StoredProcedureDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureExecuteByDefnString", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureExecuteByDefnStringResponse")]
        System.Threading.Tasks.Task<SQLStoredProcedureExecuteByDefnStringResponse> SQLStoredProcedureExecuteByDefnStringAsync(System.IO.Stream StoredProcedureDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedures", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProceduresResponse")]
        SQLStoredProceduresResponse SQLStoredProcedures();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedures", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProceduresResponse")]
        System.Threading.Tasks.Task<SQLStoredProceduresResponse> SQLStoredProceduresAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureViews", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureViewsResponse")]
        SQLStoredProcedureViewsResponse SQLStoredProcedureViews(string ProcedureName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLStoredProcedureViews", ReplyAction="http://tempuri.org/ESWeb/SQLStoredProcedureViewsResponse")]
        System.Threading.Tasks.Task<SQLStoredProcedureViewsResponse> SQLStoredProcedureViewsAsync(string ProcedureName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLTables", ReplyAction="http://tempuri.org/ESWeb/SQLTablesResponse")]
        SQLTablesResponse SQLTables();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLTables", ReplyAction="http://tempuri.org/ESWeb/SQLTablesResponse")]
        System.Threading.Tasks.Task<SQLTablesResponse> SQLTablesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLTableViews", ReplyAction="http://tempuri.org/ESWeb/SQLTableViewsResponse")]
        SQLTableViewsResponse SQLTableViews(string TableName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLTableViews", ReplyAction="http://tempuri.org/ESWeb/SQLTableViewsResponse")]
        System.Threading.Tasks.Task<SQLTableViewsResponse> SQLTableViewsAsync(string TableName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLViews", ReplyAction="http://tempuri.org/ESWeb/SQLViewsResponse")]
        SQLViewsResponse SQLViews();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/SQLViews", ReplyAction="http://tempuri.org/ESWeb/SQLViewsResponse")]
        System.Threading.Tasks.Task<SQLViewsResponse> SQLViewsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/StreamTest", ReplyAction="http://tempuri.org/ESWeb/StreamTestResponse")]
        System.IO.Stream StreamTest(string view);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/StreamTest", ReplyAction="http://tempuri.org/ESWeb/StreamTestResponse")]
        System.Threading.Tasks.Task<System.IO.Stream> StreamTestAsync(string view);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ApplicationDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1ApplicationDefnGetResponse")]
        TM1ApplicationDefnGetResponse TM1ApplicationDefnGet(string AppName, string FolderPath, bool IncludeContent);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ApplicationDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1ApplicationDefnGetResponse")]
        System.Threading.Tasks.Task<TM1ApplicationDefnGetResponse> TM1ApplicationDefnGetAsync(string AppName, string FolderPath, bool IncludeContent);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ApplicationFileAdd", ReplyAction="http://tempuri.org/ESWeb/TM1ApplicationFileAddResponse")]
        TM1ApplicationFileAddResponse TM1ApplicationFileAdd(string FileLocation, string FileName, string FolderPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ApplicationFileAdd", ReplyAction="http://tempuri.org/ESWeb/TM1ApplicationFileAddResponse")]
        System.Threading.Tasks.Task<TM1ApplicationFileAddResponse> TM1ApplicationFileAddAsync(string FileLocation, string FileName, string FolderPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ApplicationURLDelete", ReplyAction="http://tempuri.org/ESWeb/TM1ApplicationURLDeleteResponse")]
        TM1ApplicationURLDeleteResponse TM1ApplicationURLDelete(string FolderPath, string URLName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ApplicationURLDelete", ReplyAction="http://tempuri.org/ESWeb/TM1ApplicationURLDeleteResponse")]
        System.Threading.Tasks.Task<TM1ApplicationURLDeleteResponse> TM1ApplicationURLDeleteAsync(string FolderPath, string URLName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ChoreDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1ChoreDefnGetResponse")]
        TM1ChoreDefnGetResponse TM1ChoreDefnGet(string ChoreName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ChoreDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1ChoreDefnGetResponse")]
        System.Threading.Tasks.Task<TM1ChoreDefnGetResponse> TM1ChoreDefnGetAsync(string ChoreName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ChoreExecute", ReplyAction="http://tempuri.org/ESWeb/TM1ChoreExecuteResponse")]
        TM1ChoreExecuteResponse TM1ChoreExecute(string ChoreName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ChoreExecute", ReplyAction="http://tempuri.org/ESWeb/TM1ChoreExecuteResponse")]
        System.Threading.Tasks.Task<TM1ChoreExecuteResponse> TM1ChoreExecuteAsync(string ChoreName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ChoreExecuteBackground", ReplyAction="http://tempuri.org/ESWeb/TM1ChoreExecuteBackgroundResponse")]
        TM1ChoreExecuteBackgroundResponse TM1ChoreExecuteBackground(string Email, string ChoreName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ChoreExecuteBackground", ReplyAction="http://tempuri.org/ESWeb/TM1ChoreExecuteBackgroundResponse")]
        System.Threading.Tasks.Task<TM1ChoreExecuteBackgroundResponse> TM1ChoreExecuteBackgroundAsync(string Email, string ChoreName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectExtractTypesGet", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectExtractTypesGetResponse")]
        TM1ConnectExtractTypesGetResponse TM1ConnectExtractTypesGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectExtractTypesGet", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectExtractTypesGetResponse")]
        System.Threading.Tasks.Task<TM1ConnectExtractTypesGetResponse> TM1ConnectExtractTypesGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectionTypeGet", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectionTypeGetResponse")]
        TM1ConnectionTypeGetResponse TM1ConnectionTypeGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectionTypeGet", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectionTypeGetResponse")]
        System.Threading.Tasks.Task<TM1ConnectionTypeGetResponse> TM1ConnectionTypeGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectViewDefnListGet", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectViewDefnListGetResponse")]
        TM1ConnectViewDefnListGetResponse TM1ConnectViewDefnListGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectViewDefnListGet", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectViewDefnListGetResponse")]
        System.Threading.Tasks.Task<TM1ConnectViewDefnListGetResponse> TM1ConnectViewDefnListGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectViewDefnListReset", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectViewDefnListResetResponse")]
        TM1ConnectViewDefnListGetResponse TM1ConnectViewDefnListReset();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ConnectViewDefnListReset", ReplyAction="http://tempuri.org/ESWeb/TM1ConnectViewDefnListResetResponse")]
        System.Threading.Tasks.Task<TM1ConnectViewDefnListGetResponse> TM1ConnectViewDefnListResetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1CubeDimensions", ReplyAction="http://tempuri.org/ESWeb/TM1CubeDimensionsResponse")]
        TM1CubeDimensionsResponse TM1CubeDimensions(string CubeName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1CubeDimensions", ReplyAction="http://tempuri.org/ESWeb/TM1CubeDimensionsResponse")]
        System.Threading.Tasks.Task<TM1CubeDimensionsResponse> TM1CubeDimensionsAsync(string CubeName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1CubeRuleDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1CubeRuleDefnGetResponse")]
        TM1CubeRuleDefnGetResponse TM1CubeRuleDefnGet(string CubeName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1CubeRuleDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1CubeRuleDefnGetResponse")]
        System.Threading.Tasks.Task<TM1CubeRuleDefnGetResponse> TM1CubeRuleDefnGetAsync(string CubeName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1CubeViews", ReplyAction="http://tempuri.org/ESWeb/TM1CubeViewsResponse")]
        TM1CubeViewsResponse TM1CubeViews(string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1CubeViews", ReplyAction="http://tempuri.org/ESWeb/TM1CubeViewsResponse")]
        System.Threading.Tasks.Task<TM1CubeViewsResponse> TM1CubeViewsAsync(string CubeName, bool IncludePrivateViews, bool DisplayPublishedViewsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionAppendMember", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionAppendMemberResponse")]
        TM1DimensionAppendMemberResponse TM1DimensionAppendMember(string DimName, string ParentMemberID, string MemberIDFormat, bool AutoNumberByHierarchy, string MemberName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionAppendMember", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionAppendMemberResponse")]
        System.Threading.Tasks.Task<TM1DimensionAppendMemberResponse> TM1DimensionAppendMemberAsync(string DimName, string ParentMemberID, string MemberIDFormat, bool AutoNumberByHierarchy, string MemberName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionAttributes", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionAttributesResponse")]
        TM1DimensionAttributesResponse TM1DimensionAttributes(string DimName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionAttributes", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionAttributesResponse")]
        System.Threading.Tasks.Task<TM1DimensionAttributesResponse> TM1DimensionAttributesAsync(string DimName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionDeleteMember", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionDeleteMemberResponse")]
        TM1DimensionDeleteMemberResponse TM1DimensionDeleteMember(string DimName, string MemberID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionDeleteMember", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionDeleteMemberResponse")]
        System.Threading.Tasks.Task<TM1DimensionDeleteMemberResponse> TM1DimensionDeleteMemberAsync(string DimName, string MemberID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionDeleteMemberAndChildren", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionDeleteMemberAndChildrenResponse")]
        TM1DimensionDeleteMemberAndChildrenResponse TM1DimensionDeleteMemberAndChildren(string DimName, string MemberID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionDeleteMemberAndChildren", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionDeleteMemberAndChildrenResponse")]
        System.Threading.Tasks.Task<TM1DimensionDeleteMemberAndChildrenResponse> TM1DimensionDeleteMemberAndChildrenAsync(string DimName, string MemberID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionInsertMember", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionInsertMemberResponse")]
        TM1DimensionInsertMemberResponse TM1DimensionInsertMember(string DimName, string ParentMemberID, string MemberID, string MemberName, string MemberType, double Weight);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionInsertMember", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionInsertMemberResponse")]
        System.Threading.Tasks.Task<TM1DimensionInsertMemberResponse> TM1DimensionInsertMemberAsync(string DimName, string ParentMemberID, string MemberID, string MemberName, string MemberType, double Weight);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionLeaves", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionLeavesResponse")]
        TM1DimensionLeavesResponse TM1DimensionLeaves(string DimName, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionLeaves", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionLeavesResponse")]
        System.Threading.Tasks.Task<TM1DimensionLeavesResponse> TM1DimensionLeavesAsync(string DimName, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionMembers", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionMembersResponse")]
        TM1DimensionMembersResponse TM1DimensionMembers(string DimName, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionMembers", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionMembersResponse")]
        System.Threading.Tasks.Task<TM1DimensionMembersResponse> TM1DimensionMembersAsync(string DimName, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionMembersByAttribute", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionMembersByAttributeResponse")]
        TM1DimensionMembersByAttributeResponse TM1DimensionMembersByAttribute(string DimName, string AttrName, string AttrValue, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionMembersByAttribute", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionMembersByAttributeResponse")]
        System.Threading.Tasks.Task<TM1DimensionMembersByAttributeResponse> TM1DimensionMembersByAttributeAsync(string DimName, string AttrName, string AttrValue, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionMembersByLevel", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionMembersByLevelResponse")]
        TM1DimensionMembersByLevelResponse TM1DimensionMembersByLevel(string DimName, int Level, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionMembersByLevel", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionMembersByLevelResponse")]
        System.Threading.Tasks.Task<TM1DimensionMembersByLevelResponse> TM1DimensionMembersByLevelAsync(string DimName, int Level, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionMembersByLevelFromMember", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionMembersByLevelFromMemberResponse")]
        TM1DimensionMembersByLevelFromMemberResponse TM1DimensionMembersByLevelFromMember(string DimName, int Level, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionMembersByLevelFromMember", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionMembersByLevelFromMemberResponse")]
        System.Threading.Tasks.Task<TM1DimensionMembersByLevelFromMemberResponse> TM1DimensionMembersByLevelFromMemberAsync(string DimName, int Level, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionMembersByMDX", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionMembersByMDXResponse")]
        TM1DimensionMembersByMDXResponse TM1DimensionMembersByMDX(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionMembersByMDX", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionMembersByMDXResponse")]
        System.Threading.Tasks.Task<TM1DimensionMembersByMDXResponse> TM1DimensionMembersByMDXAsync(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionSizeGet", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionSizeGetResponse")]
        TM1DimensionSizeGetResponse TM1DimensionSizeGet(string DimName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionSizeGet", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionSizeGetResponse")]
        System.Threading.Tasks.Task<TM1DimensionSizeGetResponse> TM1DimensionSizeGetAsync(string DimName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionSubsets", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionSubsetsResponse")]
        TM1DimensionSubsetsResponse TM1DimensionSubsets(string DimName, bool IncludePrivateSubsets, bool DisplayPublishedSubsetsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1DimensionSubsets", ReplyAction="http://tempuri.org/ESWeb/TM1DimensionSubsetsResponse")]
        System.Threading.Tasks.Task<TM1DimensionSubsetsResponse> TM1DimensionSubsetsAsync(string DimName, bool IncludePrivateSubsets, bool DisplayPublishedSubsetsOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1IsAdmin", ReplyAction="http://tempuri.org/ESWeb/TM1IsAdminResponse")]
        TM1IsAdminResponse TM1IsAdmin();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1IsAdmin", ReplyAction="http://tempuri.org/ESWeb/TM1IsAdminResponse")]
        System.Threading.Tasks.Task<TM1IsAdminResponse> TM1IsAdminAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1IsConnected", ReplyAction="http://tempuri.org/ESWeb/TM1IsConnectedResponse")]
        TM1IsConnectedResponse TM1IsConnected();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1IsConnected", ReplyAction="http://tempuri.org/ESWeb/TM1IsConnectedResponse")]
        System.Threading.Tasks.Task<TM1IsConnectedResponse> TM1IsConnectedAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1Login", ReplyAction="http://tempuri.org/ESWeb/TM1LoginResponse")]
        TM1LoginResponse TM1Login(string UserName, string Password, string CAMNamespace, string CAMPassport);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1Login", ReplyAction="http://tempuri.org/ESWeb/TM1LoginResponse")]
        System.Threading.Tasks.Task<TM1LoginResponse> TM1LoginAsync(string UserName, string Password, string CAMNamespace, string CAMPassport);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1Logout", ReplyAction="http://tempuri.org/ESWeb/TM1LogoutResponse")]
        TM1LogoutResponse TM1Logout();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1Logout", ReplyAction="http://tempuri.org/ESWeb/TM1LogoutResponse")]
        System.Threading.Tasks.Task<TM1LogoutResponse> TM1LogoutAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1Member", ReplyAction="http://tempuri.org/ESWeb/TM1MemberResponse")]
        TM1MemberResponse TM1Member(string DimName, string MemberID, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1Member", ReplyAction="http://tempuri.org/ESWeb/TM1MemberResponse")]
        System.Threading.Tasks.Task<TM1MemberResponse> TM1MemberAsync(string DimName, string MemberID, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MemberAttributeGet", ReplyAction="http://tempuri.org/ESWeb/TM1MemberAttributeGetResponse")]
        TM1MemberAttributeGetResponse TM1MemberAttributeGet(string DimName, string MemberID, string AttrName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MemberAttributeGet", ReplyAction="http://tempuri.org/ESWeb/TM1MemberAttributeGetResponse")]
        System.Threading.Tasks.Task<TM1MemberAttributeGetResponse> TM1MemberAttributeGetAsync(string DimName, string MemberID, string AttrName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MemberAttributeSet", ReplyAction="http://tempuri.org/ESWeb/TM1MemberAttributeSetResponse")]
        TM1MemberAttributeSetResponse TM1MemberAttributeSet(string DimName, string MemberID, string AttrName, string Value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MemberAttributeSet", ReplyAction="http://tempuri.org/ESWeb/TM1MemberAttributeSetResponse")]
        System.Threading.Tasks.Task<TM1MemberAttributeSetResponse> TM1MemberAttributeSetAsync(string DimName, string MemberID, string AttrName, string Value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MemberChildren", ReplyAction="http://tempuri.org/ESWeb/TM1MemberChildrenResponse")]
        TM1MemberChildrenResponse TM1MemberChildren(string DimName, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MemberChildren", ReplyAction="http://tempuri.org/ESWeb/TM1MemberChildrenResponse")]
        System.Threading.Tasks.Task<TM1MemberChildrenResponse> TM1MemberChildrenAsync(string DimName, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MemberDrill", ReplyAction="http://tempuri.org/ESWeb/TM1MemberDrillResponse")]
        TM1MemberDrillResponse TM1MemberDrill(string DimName, string MemberID, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MemberDrill", ReplyAction="http://tempuri.org/ESWeb/TM1MemberDrillResponse")]
        System.Threading.Tasks.Task<TM1MemberDrillResponse> TM1MemberDrillAsync(string DimName, string MemberID, bool BreakHierarchy, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MemberExists", ReplyAction="http://tempuri.org/ESWeb/TM1MemberExistsResponse")]
        TM1MemberExistsResponse TM1MemberExists(string DimName, string MemberID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MemberExists", ReplyAction="http://tempuri.org/ESWeb/TM1MemberExistsResponse")]
        System.Threading.Tasks.Task<TM1MemberExistsResponse> TM1MemberExistsAsync(string DimName, string MemberID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MemberLeaves", ReplyAction="http://tempuri.org/ESWeb/TM1MemberLeavesResponse")]
        TM1MemberLeavesResponse TM1MemberLeaves(string DimName, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MemberLeaves", ReplyAction="http://tempuri.org/ESWeb/TM1MemberLeavesResponse")]
        System.Threading.Tasks.Task<TM1MemberLeavesResponse> TM1MemberLeavesAsync(string DimName, string MemberID, string Sort, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MethodParametersGet", ReplyAction="http://tempuri.org/ESWeb/TM1MethodParametersGetResponse")]
        TM1MethodParametersResponse TM1MethodParametersGet(string MethodName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1MethodParametersGet", ReplyAction="http://tempuri.org/ESWeb/TM1MethodParametersGetResponse")]
        System.Threading.Tasks.Task<TM1MethodParametersResponse> TM1MethodParametersGetAsync(string MethodName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessDefnDelete", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessDefnDeleteResponse")]
        TM1ProcessDefnDeleteResponse TM1ProcessDefnDelete(ESObjects.ESProcessDefn ProcessDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessDefnDelete", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessDefnDeleteResponse")]
        System.Threading.Tasks.Task<TM1ProcessDefnDeleteResponse> TM1ProcessDefnDeleteAsync(ESObjects.ESProcessDefn ProcessDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessDefnGetResponse")]
        TM1ProcessDefnGetResponse TM1ProcessDefnGet(string ProcessName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessDefnGetResponse")]
        System.Threading.Tasks.Task<TM1ProcessDefnGetResponse> TM1ProcessDefnGetAsync(string ProcessName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessDefnSave", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessDefnSaveResponse")]
        TM1ProcessDefnSaveResponse TM1ProcessDefnSave(ESObjects.ESProcessDefn ProcessDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessDefnSave", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessDefnSaveResponse")]
        System.Threading.Tasks.Task<TM1ProcessDefnSaveResponse> TM1ProcessDefnSaveAsync(ESObjects.ESProcessDefn ProcessDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessExecute", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessExecuteResponse")]
        TM1ProcessExecuteResponse TM1ProcessExecute(string ProcessName, string Param1, string Param2, string Param3, string Param4, string Param5, string Param6, string Param7, string Param8, string Param9, string Param10, string Param11, string Param12, string Param13, string Param14, string Param15);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessExecute", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessExecuteResponse")]
        System.Threading.Tasks.Task<TM1ProcessExecuteResponse> TM1ProcessExecuteAsync(string ProcessName, string Param1, string Param2, string Param3, string Param4, string Param5, string Param6, string Param7, string Param8, string Param9, string Param10, string Param11, string Param12, string Param13, string Param14, string Param15);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessExecuteBackground", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessExecuteBackgroundResponse")]
        TM1ProcessExecuteBackgroundResponse TM1ProcessExecuteBackground(string Email, string ProcessName, string Param1, string Param2, string Param3, string Param4, string Param5, string Param6, string Param7, string Param8, string Param9, string Param10, string Param11, string Param12, string Param13, string Param14, string Param15);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessExecuteBackground", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessExecuteBackgroundResponse")]
        System.Threading.Tasks.Task<TM1ProcessExecuteBackgroundResponse> TM1ProcessExecuteBackgroundAsync(string Email, string ProcessName, string Param1, string Param2, string Param3, string Param4, string Param5, string Param6, string Param7, string Param8, string Param9, string Param10, string Param11, string Param12, string Param13, string Param14, string Param15);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessExecuteByDefn", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessExecuteByDefnResponse")]
        TM1ProcessExecuteByDefnResponse TM1ProcessExecuteByDefn(ESObjects.ESProcessDefn ProcessDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessExecuteByDefn", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessExecuteByDefnResponse")]
        System.Threading.Tasks.Task<TM1ProcessExecuteByDefnResponse> TM1ProcessExecuteByDefnAsync(ESObjects.ESProcessDefn ProcessDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessParameters", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessParametersResponse")]
        TM1ProcessParametersResponse TM1ProcessParameters(string ProcessName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ProcessParameters", ReplyAction="http://tempuri.org/ESWeb/TM1ProcessParametersResponse")]
        System.Threading.Tasks.Task<TM1ProcessParametersResponse> TM1ProcessParametersAsync(string ProcessName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedSubsetListGet", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedSubsetListGetResponse")]
        TM1PublishedSubsetListGetResponse TM1PublishedSubsetListGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedSubsetListGet", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedSubsetListGetResponse")]
        System.Threading.Tasks.Task<TM1PublishedSubsetListGetResponse> TM1PublishedSubsetListGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewBySql", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewBySqlResponse")]
        TM1PublishedViewBySqlResponse TM1PublishedViewBySql(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewBySql", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewBySqlResponse")]
        System.Threading.Tasks.Task<TM1PublishedViewBySqlResponse> TM1PublishedViewBySqlAsync(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewDefnBySql", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewDefnBySqlResponse")]
        TM1PublishedViewDefnBySqlResponse TM1PublishedViewDefnBySql(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewDefnBySql", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewDefnBySqlResponse")]
        System.Threading.Tasks.Task<TM1PublishedViewDefnBySqlResponse> TM1PublishedViewDefnBySqlAsync(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewListGet", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewListGetResponse")]
        TM1PublishedViewListGetResponse TM1PublishedViewListGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewListGet", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewListGetResponse")]
        System.Threading.Tasks.Task<TM1PublishedViewListGetResponse> TM1PublishedViewListGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewNamesGet", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewNamesGetResponse")]
        TM1PublishedViewNamesGetResponse TM1PublishedViewNamesGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1PublishedViewNamesGet", ReplyAction="http://tempuri.org/ESWeb/TM1PublishedViewNamesGetResponse")]
        System.Threading.Tasks.Task<TM1PublishedViewNamesGetResponse> TM1PublishedViewNamesGetAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxCommit", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxCommitResponse")]
        TM1SandboxCommitResponse TM1SandboxCommit(string SandboxName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxCommit", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxCommitResponse")]
        System.Threading.Tasks.Task<TM1SandboxCommitResponse> TM1SandboxCommitAsync(string SandboxName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxCreate", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxCreateResponse")]
        TM1SandboxCreateResponse TM1SandboxCreate(string SandboxName, string BasedOn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxCreate", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxCreateResponse")]
        System.Threading.Tasks.Task<TM1SandboxCreateResponse> TM1SandboxCreateAsync(string SandboxName, string BasedOn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxDelete", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxDeleteResponse")]
        TM1SandboxDeleteResponse TM1SandboxDelete(string SandboxName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxDelete", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxDeleteResponse")]
        System.Threading.Tasks.Task<TM1SandboxDeleteResponse> TM1SandboxDeleteAsync(string SandboxName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxGetActive", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxGetActiveResponse")]
        TM1SandboxGetActiveResponse TM1SandboxGetActive();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxGetActive", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxGetActiveResponse")]
        System.Threading.Tasks.Task<TM1SandboxGetActiveResponse> TM1SandboxGetActiveAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxReset", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxResetResponse")]
        TM1SandboxResetResponse TM1SandboxReset(string SandboxName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxReset", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxResetResponse")]
        System.Threading.Tasks.Task<TM1SandboxResetResponse> TM1SandboxResetAsync(string SandboxName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxSetActive", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxSetActiveResponse")]
        TM1SandboxSetActiveResponse TM1SandboxSetActive(string SandboxName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxSetActive", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxSetActiveResponse")]
        System.Threading.Tasks.Task<TM1SandboxSetActiveResponse> TM1SandboxSetActiveAsync(string SandboxName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxView", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxViewResponse")]
        TM1SandboxViewResponse TM1SandboxView(string CubeName, string ViewName, bool UseLabels, string SandboxName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SandboxView", ReplyAction="http://tempuri.org/ESWeb/TM1SandboxViewResponse")]
        System.Threading.Tasks.Task<TM1SandboxViewResponse> TM1SandboxViewAsync(string CubeName, string ViewName, bool UseLabels, string SandboxName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerApplications", ReplyAction="http://tempuri.org/ESWeb/TM1ServerApplicationsResponse")]
        TM1ServerApplicationsResponse TM1ServerApplications();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerApplications", ReplyAction="http://tempuri.org/ESWeb/TM1ServerApplicationsResponse")]
        System.Threading.Tasks.Task<TM1ServerApplicationsResponse> TM1ServerApplicationsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerChores", ReplyAction="http://tempuri.org/ESWeb/TM1ServerChoresResponse")]
        TM1ServerChoresResponse TM1ServerChores(bool IncludeControlObjects);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerChores", ReplyAction="http://tempuri.org/ESWeb/TM1ServerChoresResponse")]
        System.Threading.Tasks.Task<TM1ServerChoresResponse> TM1ServerChoresAsync(bool IncludeControlObjects);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerCubes", ReplyAction="http://tempuri.org/ESWeb/TM1ServerCubesResponse")]
        TM1ServerCubesResponse TM1ServerCubes(bool IncludeControlObjects, bool DisplayPublishedOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerCubes", ReplyAction="http://tempuri.org/ESWeb/TM1ServerCubesResponse")]
        System.Threading.Tasks.Task<TM1ServerCubesResponse> TM1ServerCubesAsync(bool IncludeControlObjects, bool DisplayPublishedOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerDimensions", ReplyAction="http://tempuri.org/ESWeb/TM1ServerDimensionsResponse")]
        TM1ServerDimensionsResponse TM1ServerDimensions(bool IncludeControlObjects, bool DisplayPublishedOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerDimensions", ReplyAction="http://tempuri.org/ESWeb/TM1ServerDimensionsResponse")]
        System.Threading.Tasks.Task<TM1ServerDimensionsResponse> TM1ServerDimensionsAsync(bool IncludeControlObjects, bool DisplayPublishedOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerName", ReplyAction="http://tempuri.org/ESWeb/TM1ServerNameResponse")]
        TM1ServerNameResponse TM1ServerName();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerName", ReplyAction="http://tempuri.org/ESWeb/TM1ServerNameResponse")]
        System.Threading.Tasks.Task<TM1ServerNameResponse> TM1ServerNameAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerProcesses", ReplyAction="http://tempuri.org/ESWeb/TM1ServerProcessesResponse")]
        TM1ServerProcessesResponse TM1ServerProcesses(bool IncludeControlObjects, bool IncludePrivateProcesses, bool DisplayPublishedProcessesOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerProcesses", ReplyAction="http://tempuri.org/ESWeb/TM1ServerProcessesResponse")]
        System.Threading.Tasks.Task<TM1ServerProcessesResponse> TM1ServerProcessesAsync(bool IncludeControlObjects, bool IncludePrivateProcesses, bool DisplayPublishedProcessesOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerSandboxes", ReplyAction="http://tempuri.org/ESWeb/TM1ServerSandboxesResponse")]
        TM1ServerSandboxesResponse TM1ServerSandboxes();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ServerSandboxes", ReplyAction="http://tempuri.org/ESWeb/TM1ServerSandboxesResponse")]
        System.Threading.Tasks.Task<TM1ServerSandboxesResponse> TM1ServerSandboxesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetByDefn", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetByDefnResponse")]
        TM1SubsetByDefnResponse TM1SubsetByDefn(System.IO.Stream SubsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetByDefn", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetByDefnResponse")]
        System.Threading.Tasks.Task<TM1SubsetByDefnResponse> TM1SubsetByDefnAsync(System.IO.Stream SubsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetByDefnJSON", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetByDefnJSONResponse")]
        TM1SubsetByDefnJSONResponse TM1SubsetByDefnJSON(System.IO.Stream SubsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetByDefnJSON", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetByDefnJSONResponse")]
        System.Threading.Tasks.Task<TM1SubsetByDefnJSONResponse> TM1SubsetByDefnJSONAsync(System.IO.Stream SubsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetByMDX", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetByMDXResponse")]
        TM1SubsetByMDXResponse TM1SubsetByMDX(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetByMDX", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetByMDXResponse")]
        System.Threading.Tasks.Task<TM1SubsetByMDXResponse> TM1SubsetByMDXAsync(string DimName, string MDX, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetDefnDelete", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetDefnDeleteResponse")]
        TM1SubsetDefnDeleteResponse TM1SubsetDefnDelete(ESObjects.ESSubsetDefn subsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetDefnDelete", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetDefnDeleteResponse")]
        System.Threading.Tasks.Task<TM1SubsetDefnDeleteResponse> TM1SubsetDefnDeleteAsync(ESObjects.ESSubsetDefn subsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetDefnGetResponse")]
        TM1SubsetDefnGetResponse TM1SubsetDefnGet(string DimName, string SubsetName, bool IgnorePublished);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetDefnGetResponse")]
        System.Threading.Tasks.Task<TM1SubsetDefnGetResponse> TM1SubsetDefnGetAsync(string DimName, string SubsetName, bool IgnorePublished);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetDefnSave", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetDefnSaveResponse")]
        TM1SubsetDefnSaveResponse TM1SubsetDefnSave(ESObjects.ESSubsetDefn subsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetDefnSave", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetDefnSaveResponse")]
        System.Threading.Tasks.Task<TM1SubsetDefnSaveResponse> TM1SubsetDefnSaveAsync(ESObjects.ESSubsetDefn subsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetDefnValidate", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetDefnValidateResponse")]
        TM1SubsetDefnValidateResponse TM1SubsetDefnValidate(System.IO.Stream SubsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetDefnValidate", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetDefnValidateResponse")]
        System.Threading.Tasks.Task<TM1SubsetDefnValidateResponse> TM1SubsetDefnValidateAsync(System.IO.Stream SubsetDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetExpressionGet", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetExpressionGetResponse")]
        TM1SubsetExpressionGetResponse TM1SubsetExpressionGet(string DimName, string SubsetName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetExpressionGet", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetExpressionGetResponse")]
        System.Threading.Tasks.Task<TM1SubsetExpressionGetResponse> TM1SubsetExpressionGetAsync(string DimName, string SubsetName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetMembers", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetMembersResponse")]
        TM1SubsetMembersResponse TM1SubsetMembers(string DimName, string SubsetName, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetMembers", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetMembersResponse")]
        System.Threading.Tasks.Task<TM1SubsetMembersResponse> TM1SubsetMembersAsync(string DimName, string SubsetName, bool BreakHierarchy, string AttrName1, string AttrName2, string AttrName3, string AttrName4, string AttrName5);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetSizeGet", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetSizeGetResponse")]
        TM1SubsetSizeGetResponse TM1SubsetSizeGet(string DimName, string SubsetName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1SubsetSizeGet", ReplyAction="http://tempuri.org/ESWeb/TM1SubsetSizeGetResponse")]
        System.Threading.Tasks.Task<TM1SubsetSizeGetResponse> TM1SubsetSizeGetAsync(string DimName, string SubsetName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1UserName", ReplyAction="http://tempuri.org/ESWeb/TM1UserNameResponse")]
        TM1UserNameResponse TM1UserName();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1UserName", ReplyAction="http://tempuri.org/ESWeb/TM1UserNameResponse")]
        System.Threading.Tasks.Task<TM1UserNameResponse> TM1UserNameAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1View", ReplyAction="http://tempuri.org/ESWeb/TM1ViewResponse")]
        TM1ViewResponse TM1View(string CubeName, string ViewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1View", ReplyAction="http://tempuri.org/ESWeb/TM1ViewResponse")]
        System.Threading.Tasks.Task<TM1ViewResponse> TM1ViewAsync(string CubeName, string ViewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewAdd", ReplyAction="http://tempuri.org/ESWeb/TM1ViewAddResponse")]
        TM1ViewAddResponse TM1ViewAdd(ESObjects.ESViewAddRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewAdd", ReplyAction="http://tempuri.org/ESWeb/TM1ViewAddResponse")]
        System.Threading.Tasks.Task<TM1ViewAddResponse> TM1ViewAddAsync(ESObjects.ESViewAddRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewByDefn", ReplyAction="http://tempuri.org/ESWeb/TM1ViewByDefnResponse")]
        TM1ViewByDefnResponse TM1ViewByDefn(System.IO.Stream ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewByDefn", ReplyAction="http://tempuri.org/ESWeb/TM1ViewByDefnResponse")]
        System.Threading.Tasks.Task<TM1ViewByDefnResponse> TM1ViewByDefnAsync(System.IO.Stream ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewByDefnString", ReplyAction="http://tempuri.org/ESWeb/TM1ViewByDefnStringResponse")]
        TM1ViewByDefnStringResponse TM1ViewByDefnString(System.IO.Stream ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewByDefnString", ReplyAction="http://tempuri.org/ESWeb/TM1ViewByDefnStringResponse")]
        System.Threading.Tasks.Task<TM1ViewByDefnStringResponse> TM1ViewByDefnStringAsync(System.IO.Stream ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewByMDX", ReplyAction="http://tempuri.org/ESWeb/TM1ViewByMDXResponse")]
        TM1ViewByMDXResponse TM1ViewByMDX(string CubeName, string MDX, bool UseLabels);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewByMDX", ReplyAction="http://tempuri.org/ESWeb/TM1ViewByMDXResponse")]
        System.Threading.Tasks.Task<TM1ViewByMDXResponse> TM1ViewByMDXAsync(string CubeName, string MDX, bool UseLabels);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewClear", ReplyAction="http://tempuri.org/ESWeb/TM1ViewClearResponse")]
        TM1ViewClearResponse TM1ViewClear(System.IO.Stream ViewData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewClear", ReplyAction="http://tempuri.org/ESWeb/TM1ViewClearResponse")]
        System.Threading.Tasks.Task<TM1ViewClearResponse> TM1ViewClearAsync(System.IO.Stream ViewData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnDelete", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnDeleteResponse")]
        TM1ViewDefnDeleteResponse TM1ViewDefnDelete(ESObjects.ESViewDefn ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnDelete", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnDeleteResponse")]
        System.Threading.Tasks.Task<TM1ViewDefnDeleteResponse> TM1ViewDefnDeleteAsync(ESObjects.ESViewDefn ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnGetResponse")]
        TM1ViewDefnGetResponse TM1ViewDefnGet(string CubeName, string ViewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnGet", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnGetResponse")]
        System.Threading.Tasks.Task<TM1ViewDefnGetResponse> TM1ViewDefnGetAsync(string CubeName, string ViewName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnSave", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnSaveResponse")]
        TM1ViewDefnSaveResponse TM1ViewDefnSave(ESObjects.ESViewDefn ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnSave", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnSaveResponse")]
        System.Threading.Tasks.Task<TM1ViewDefnSaveResponse> TM1ViewDefnSaveAsync(ESObjects.ESViewDefn ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnUpdate", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnUpdateResponse")]
        TM1ViewDefnUpdateResponse TM1ViewDefnUpdate(ESObjects.ESViewDefn ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnUpdate", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnUpdateResponse")]
        System.Threading.Tasks.Task<TM1ViewDefnUpdateResponse> TM1ViewDefnUpdateAsync(ESObjects.ESViewDefn ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnValidate", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnValidateResponse")]
        TM1ViewDefnValidateResponse TM1ViewDefnValidate(System.IO.Stream ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewDefnValidate", ReplyAction="http://tempuri.org/ESWeb/TM1ViewDefnValidateResponse")]
        System.Threading.Tasks.Task<TM1ViewDefnValidateResponse> TM1ViewDefnValidateAsync(System.IO.Stream ViewDefn);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewWrite", ReplyAction="http://tempuri.org/ESWeb/TM1ViewWriteResponse")]
        TM1ViewWriteResponse TM1ViewWrite(System.IO.Stream ViewData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/TM1ViewWrite", ReplyAction="http://tempuri.org/ESWeb/TM1ViewWriteResponse")]
        System.Threading.Tasks.Task<TM1ViewWriteResponse> TM1ViewWriteAsync(System.IO.Stream ViewData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/HandleNotFound", ReplyAction="http://tempuri.org/ESWeb/HandleNotFoundResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.IntPtr))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESApplicationCreateResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESApplicationDefnGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESApplicationDeleteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESApplicationFileGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESApplicationFilePutResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESApplicationFolderCreateResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESApplicationRemoveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESApplicationsGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESApplicationSaveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESCacheLoadViewsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESConfigGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESConfigSaveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESLibrariesGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESLibraryDeleteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESLibraryGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESLibrarySaveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESMethodNameAvailableResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ObjectType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESViewBySqlResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESViewColumnsGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLDefnDeleteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLDefnGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLDefnSaveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLDefnValidateResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLLibrariesResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLQueryByDefnResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLQueryByDefnStringResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLQueryFromDefnGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLStoredProcedureDefnDeleteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLStoredProcedureDefnGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLStoredProcedureDefnSaveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLStoredProcedureDefnValidateResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLStoredProcedureExecuteByDefnResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLStoredProcedureExecuteByDefnStringResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLStoredProceduresResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLStoredProcedureViewsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLTablesResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLTableViewsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SQLViewsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ApplicationDefnGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ApplicationFileAddResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ApplicationURLDeleteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ChoreDefnGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ChoreExecuteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ChoreExecuteBackgroundResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ConnectExtractTypesGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ConnectionTypeGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ConnectViewDefnListGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1CubeDimensionsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1CubeRuleDefnGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1CubeViewsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionAppendMemberResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionAttributesResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionDeleteMemberResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionDeleteMemberAndChildrenResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionInsertMemberResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionLeavesResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionMembersResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionMembersByAttributeResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionMembersByLevelResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionMembersByLevelFromMemberResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionMembersByMDXResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionSizeGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1DimensionSubsetsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1IsAdminResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1IsConnectedResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1LoginResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1LogoutResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1MemberResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1MemberAttributeGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1MemberAttributeSetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1MemberChildrenResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1MemberDrillResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1MemberExistsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1MemberLeavesResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1MethodParametersResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ParamInfo[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ParamInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ProcessDefnDeleteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ProcessDefnGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ProcessDefnSaveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ProcessExecuteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ProcessExecuteBackgroundResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ProcessExecuteByDefnResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ProcessParametersResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1PublishedSubsetListGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1PublishedViewBySqlResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1PublishedViewDefnBySqlResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1PublishedViewListGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1PublishedViewNamesGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SandboxCommitResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SandboxCreateResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SandboxDeleteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SandboxGetActiveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SandboxResetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SandboxSetActiveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SandboxViewResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ServerApplicationsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ServerChoresResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ServerCubesResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ServerDimensionsResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ServerNameResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ServerProcessesResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ServerSandboxesResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SubsetByDefnResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SubsetByDefnJSONResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SubsetByMDXResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SubsetDefnDeleteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SubsetDefnGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SubsetDefnSaveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SubsetDefnValidateResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SubsetExpressionGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SubsetMembersResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1SubsetSizeGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1UserNameResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ViewResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ViewAddResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ViewByDefnResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ViewByDefnStringResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ViewByMDXResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ViewClearResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ViewDefnDeleteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ViewDefnGetResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ViewDefnSaveResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ViewDefnUpdateResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ViewDefnValidateResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TM1ViewWriteResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESBaseResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESBase))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESError))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESError[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESApplicationDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1ApplicationDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESApplicationType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESApplicationDefn[]))]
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
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.SQLDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDataColumnDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDataColumnDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.OutputFormat))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESWebMethodParameter[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESWebMethodParameter))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESList))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESListItem[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESListItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESObjectType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESListType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESCubeItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESViewItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.SQLResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.SQLRowSet))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.SerializableTuple[][]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.SerializableTuple[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.SerializableTuple))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.SQLStoredProcedureDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESChoreDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1ChoreDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESChoreProcess[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESChoreProcess))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESChoreProcessParam[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESChoreProcessParam))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ChoreParamType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESViewDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESViewDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1ViewDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1DimensionDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1DimensionDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESDimensionMemberList))]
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
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1TitleDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1TitleDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1RowDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1RowDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1ColumnDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1ColumnDefn))]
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
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESRowDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESTitleDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDimension[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDimension))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESDataType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESAttribute[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESAttribute))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESRuleDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1RuleDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESSubset))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESMember[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESMember))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESProcessDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.TM1ProcessDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESProcessDatasource))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESProcessDatasourceType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESProcessColumn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESProcessColumn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESProcessVarType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESProcessColType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESProcessParameter[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESProcessParameter))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESProcessParameterType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESProcessWizardData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESSubsetDefn[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESSubsetDefn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESSubsetSortDirection))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESView))]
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
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESApplication[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESApplication))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESSandbox[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESSandbox))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ESObjects.ESViewAddRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(byte[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RenneNia.TM1Connection))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(bool[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
        object HandleNotFound();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ESWeb/HandleNotFound", ReplyAction="http://tempuri.org/ESWeb/HandleNotFoundResponse")]
        System.Threading.Tasks.Task<object> HandleNotFoundAsync();
    }
}
