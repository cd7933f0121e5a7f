namespace VelriBex.ConnectionRouterWCFService {
    using System.Runtime.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ConnectionRouterWCFService.IConnectionDetails")]
    public interface IConnectionDetails {
        
        // CODEGEN: Generating message contract since the wrapper name (GetCountingNetworkDetailsRequest) of message GetCountingNetworkDetailsRequest does not match the default value (GetCountingNetworkDetails)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetails", ReplyAction="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsResponse")]
        GetCountingNetworkDetailsResponse GetCountingNetworkDetails(GetCountingNetworkDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetails", ReplyAction="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsResponse")]
        System.IAsyncResult BeginGetCountingNetworkDetails(GetCountingNetworkDetailsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetCountingNetworkDetailsResponse EndGetCountingNetworkDetails(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (GetCountingNetworkDetailsWithIndexRequest) of message GetCountingNetworkDetailsWithIndexRequest does not match the default value (GetCountingNetworkDetailsWithIndex)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsWithIndex", ReplyAction="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsWithIndexResponse")]
        GetCountingNetworkDetailsWithIndexResponse GetCountingNetworkDetailsWithIndex(GetCountingNetworkDetailsWithIndexRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsWithIndex", ReplyAction="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsWithIndexResponse")]
        System.IAsyncResult BeginGetCountingNetworkDetailsWithIndex(GetCountingNetworkDetailsWithIndexRequest request, System.AsyncCallback callback, object asyncState);
        
        GetCountingNetworkDetailsWithIndexResponse EndGetCountingNetworkDetailsWithIndex(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (GetCountingNetworkDetailsTotalRequest) of message GetCountingNetworkDetailsTotalRequest does not match the default value (GetCountingNetworkDetailsTotal)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsTotal", ReplyAction="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsTotalResponse")]
        GetCountingNetworkDetailsTotalResponse GetCountingNetworkDetailsTotal(GetCountingNetworkDetailsTotalRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsTotal", ReplyAction="http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsTotalResponse")]
        System.IAsyncResult BeginGetCountingNetworkDetailsTotal(GetCountingNetworkDetailsTotalRequest request, System.AsyncCallback callback, object asyncState);
        
        GetCountingNetworkDetailsTotalResponse EndGetCountingNetworkDetailsTotal(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (StartToolsSeverOnCountingNetworkRequest) of message StartToolsSeverOnCountingNetworkRequest does not match the default value (StartToolsSeverOnCountingNetwork)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/StartToolsSeverOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/StartToolsSeverOnCountingNetworkResponse")]
        StartToolsSeverOnCountingNetworkResponse StartToolsSeverOnCountingNetwork(StartToolsSeverOnCountingNetworkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/StartToolsSeverOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/StartToolsSeverOnCountingNetworkResponse")]
        System.IAsyncResult BeginStartToolsSeverOnCountingNetwork(StartToolsSeverOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState);
        
        StartToolsSeverOnCountingNetworkResponse EndStartToolsSeverOnCountingNetwork(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (StopToolsServerOnCountingNetworkRequest) of message StopToolsServerOnCountingNetworkRequest does not match the default value (StopToolsServerOnCountingNetwork)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/StopToolsServerOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/StopToolsServerOnCountingNetworkResponse")]
        StopToolsServerOnCountingNetworkResponse StopToolsServerOnCountingNetwork(StopToolsServerOnCountingNetworkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/StopToolsServerOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/StopToolsServerOnCountingNetworkResponse")]
        System.IAsyncResult BeginStopToolsServerOnCountingNetwork(StopToolsServerOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState);
        
        StopToolsServerOnCountingNetworkResponse EndStopToolsServerOnCountingNetwork(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (RestartToolsServerOnCountingNetworkRequest) of message RestartToolsServerOnCountingNetworkRequest does not match the default value (RestartToolsServerOnCountingNetwork)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/RestartToolsServerOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/RestartToolsServerOnCountingNetworkResponse")]
        RestartToolsServerOnCountingNetworkResponse RestartToolsServerOnCountingNetwork(RestartToolsServerOnCountingNetworkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/RestartToolsServerOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/RestartToolsServerOnCountingNetworkResponse")]
        System.IAsyncResult BeginRestartToolsServerOnCountingNetwork(RestartToolsServerOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState);
        
        RestartToolsServerOnCountingNetworkResponse EndRestartToolsServerOnCountingNetwork(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (GetCounterServerDetailsRequest) of message GetCounterServerDetailsRequest does not match the default value (GetCounterServerDetails)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetCounterServerDetails", ReplyAction="http://tempuri.org/IConnectionDetails/GetCounterServerDetailsResponse")]
        GetCounterServerDetailsResponse GetCounterServerDetails(GetCounterServerDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetCounterServerDetails", ReplyAction="http://tempuri.org/IConnectionDetails/GetCounterServerDetailsResponse")]
        System.IAsyncResult BeginGetCounterServerDetails(GetCounterServerDetailsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetCounterServerDetailsResponse EndGetCounterServerDetails(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (StartCounterServerRequest) of message StartCounterServerRequest does not match the default value (StartCounterServer)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/StartCounterServer", ReplyAction="http://tempuri.org/IConnectionDetails/StartCounterServerResponse")]
        StartCounterServerResponse StartCounterServer(StartCounterServerRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/StartCounterServer", ReplyAction="http://tempuri.org/IConnectionDetails/StartCounterServerResponse")]
        System.IAsyncResult BeginStartCounterServer(StartCounterServerRequest request, System.AsyncCallback callback, object asyncState);
        
        StartCounterServerResponse EndStartCounterServer(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (RestartCounterServerRequest) of message RestartCounterServerRequest does not match the default value (RestartCounterServer)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/RestartCounterServer", ReplyAction="http://tempuri.org/IConnectionDetails/RestartCounterServerResponse")]
        RestartCounterServerResponse RestartCounterServer(RestartCounterServerRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/RestartCounterServer", ReplyAction="http://tempuri.org/IConnectionDetails/RestartCounterServerResponse")]
        System.IAsyncResult BeginRestartCounterServer(RestartCounterServerRequest request, System.AsyncCallback callback, object asyncState);
        
        RestartCounterServerResponse EndRestartCounterServer(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (StopCounterServerRequest) of message StopCounterServerRequest does not match the default value (StopCounterServer)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/StopCounterServer", ReplyAction="http://tempuri.org/IConnectionDetails/StopCounterServerResponse")]
        StopCounterServerResponse StopCounterServer(StopCounterServerRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/StopCounterServer", ReplyAction="http://tempuri.org/IConnectionDetails/StopCounterServerResponse")]
        System.IAsyncResult BeginStopCounterServer(StopCounterServerRequest request, System.AsyncCallback callback, object asyncState);
        
        StopCounterServerResponse EndStopCounterServer(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (GetServiceLogListRequest) of message GetServiceLogListRequest does not match the default value (GetServiceLogList)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetServiceLogList", ReplyAction="http://tempuri.org/IConnectionDetails/GetServiceLogListResponse")]
        GetServiceLogListResponse GetServiceLogList(GetServiceLogListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetServiceLogList", ReplyAction="http://tempuri.org/IConnectionDetails/GetServiceLogListResponse")]
        System.IAsyncResult BeginGetServiceLogList(GetServiceLogListRequest request, System.AsyncCallback callback, object asyncState);
        
        GetServiceLogListResponse EndGetServiceLogList(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (GetLogTypeListRequest) of message GetLogTypeListRequest does not match the default value (GetLogTypeList)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetLogTypeList", ReplyAction="http://tempuri.org/IConnectionDetails/GetLogTypeListResponse")]
        GetLogTypeListResponse GetLogTypeList(GetLogTypeListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetLogTypeList", ReplyAction="http://tempuri.org/IConnectionDetails/GetLogTypeListResponse")]
        System.IAsyncResult BeginGetLogTypeList(GetLogTypeListRequest request, System.AsyncCallback callback, object asyncState);
        
        GetLogTypeListResponse EndGetLogTypeList(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (PrepareLogsRequest) of message PrepareLogsRequest does not match the default value (PrepareLogs)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/PrepareLogs", ReplyAction="http://tempuri.org/IConnectionDetails/PrepareLogsResponse")]
        PrepareLogsResponse PrepareLogs(PrepareLogsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/PrepareLogs", ReplyAction="http://tempuri.org/IConnectionDetails/PrepareLogsResponse")]
        System.IAsyncResult BeginPrepareLogs(PrepareLogsRequest request, System.AsyncCallback callback, object asyncState);
        
        PrepareLogsResponse EndPrepareLogs(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (GetLogsRequest) of message GetLogsRequest does not match the default value (GetLogs)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetLogs", ReplyAction="http://tempuri.org/IConnectionDetails/GetLogsResponse")]
        GetLogsResponse GetLogs(GetLogsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetLogs", ReplyAction="http://tempuri.org/IConnectionDetails/GetLogsResponse")]
        System.IAsyncResult BeginGetLogs(GetLogsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetLogsResponse EndGetLogs(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (GetErrorLogRequest) of message GetErrorLogRequest does not match the default value (GetErrorLog)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetErrorLog", ReplyAction="http://tempuri.org/IConnectionDetails/GetErrorLogResponse")]
        GetErrorLogResponse GetErrorLog(GetErrorLogRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetErrorLog", ReplyAction="http://tempuri.org/IConnectionDetails/GetErrorLogResponse")]
        System.IAsyncResult BeginGetErrorLog(GetErrorLogRequest request, System.AsyncCallback callback, object asyncState);
        
        GetErrorLogResponse EndGetErrorLog(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (GetListOfCountersOnNetworkRequest) of message GetListOfCountersOnNetworkRequest does not match the default value (GetListOfCountersOnNetwork)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetListOfCountersOnNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/GetListOfCountersOnNetworkResponse")]
        GetListOfCountersOnNetworkResponse GetListOfCountersOnNetwork(GetListOfCountersOnNetworkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetListOfCountersOnNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/GetListOfCountersOnNetworkResponse")]
        System.IAsyncResult BeginGetListOfCountersOnNetwork(GetListOfCountersOnNetworkRequest request, System.AsyncCallback callback, object asyncState);
        
        GetListOfCountersOnNetworkResponse EndGetListOfCountersOnNetwork(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (GetListOfActionsRequest) of message GetListOfActionsRequest does not match the default value (GetListOfActions)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetListOfActions", ReplyAction="http://tempuri.org/IConnectionDetails/GetListOfActionsResponse")]
        GetListOfActionsResponse GetListOfActions(GetListOfActionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetListOfActions", ReplyAction="http://tempuri.org/IConnectionDetails/GetListOfActionsResponse")]
        System.IAsyncResult BeginGetListOfActions(GetListOfActionsRequest request, System.AsyncCallback callback, object asyncState);
        
        GetListOfActionsResponse EndGetListOfActions(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (GetStatusRequest) of message GetStatusRequest does not match the default value (GetStatus)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetStatus", ReplyAction="http://tempuri.org/IConnectionDetails/GetStatusResponse")]
        GetStatusResponse GetStatus(GetStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetStatus", ReplyAction="http://tempuri.org/IConnectionDetails/GetStatusResponse")]
        System.IAsyncResult BeginGetStatus(GetStatusRequest request, System.AsyncCallback callback, object asyncState);
        
        GetStatusResponse EndGetStatus(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (GetVersionNumberRequest) of message GetVersionNumberRequest does not match the default value (GetVersionNumber)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/GetVersionNumber", ReplyAction="http://tempuri.org/IConnectionDetails/GetVersionNumberResponse")]
        GetVersionNumberResponse GetVersionNumber(GetVersionNumberRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/GetVersionNumber", ReplyAction="http://tempuri.org/IConnectionDetails/GetVersionNumberResponse")]
        System.IAsyncResult BeginGetVersionNumber(GetVersionNumberRequest request, System.AsyncCallback callback, object asyncState);
        
        GetVersionNumberResponse EndGetVersionNumber(System.IAsyncResult result);

        // CODEGEN: Generating message contract since the wrapper name (StartSilverLightToolsSeverOnCountingNetworkRequest) of message StartSilverLightToolsSeverOnCountingNetworkRequest does not match the default value (StartSilverLightToolsSeverOnCountingNetwork)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/StartSilverLightToolsSeverOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/StartSilverLightToolsSeverOnCountingNetworkResponse")]
        StartSilverLightToolsSeverOnCountingNetworkResponse StartSilverLightToolsSeverOnCountingNetwork(StartSilverLightToolsSeverOnCountingNetworkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/StartSilverLightToolsSeverOnCountingNetwork", ReplyAction="http://tempuri.org/IConnectionDetails/StartSilverLightToolsSeverOnCountingNetworkResponse")]
        System.IAsyncResult BeginStartSilverLightToolsSeverOnCountingNetwork(StartSilverLightToolsSeverOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState);
        
        StartSilverLightToolsSeverOnCountingNetworkResponse EndStartSilverLightToolsSeverOnCountingNetwork(System.IAsyncResult result);

        // CODEGEN: Generating message contract since the wrapper name (AnySilverlightPortsFreeRequest) of message AnySilverlightPortsFreeRequest does not match the default value (AnySilverlightPortsFree)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/AnySilverlightPortsFree", ReplyAction="http://tempuri.org/IConnectionDetails/AnySilverlightPortsFreeResponse")]
        AnySilverlightPortsFreeResponse AnySilverlightPortsFree(AnySilverlightPortsFreeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/AnySilverlightPortsFree", ReplyAction="http://tempuri.org/IConnectionDetails/AnySilverlightPortsFreeResponse")]
        System.IAsyncResult BeginAnySilverlightPortsFree(AnySilverlightPortsFreeRequest request, System.AsyncCallback callback, object asyncState);
        
        AnySilverlightPortsFreeResponse EndAnySilverlightPortsFree(System.IAsyncResult result);

        // CODEGEN: Generating message contract since the wrapper name (EnableOutgoingConfigRequest) of message EnableOutgoingConfigRequest does not match the default value (EnableOutgoingConfig)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionDetails/EnableOutgoingConfig", ReplyAction="http://tempuri.org/IConnectionDetails/EnableOutgoingConfigResponse")]
        EnableOutgoingConfigResponse EnableOutgoingConfig(EnableOutgoingConfigRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IConnectionDetails/EnableOutgoingConfig", ReplyAction="http://tempuri.org/IConnectionDetails/EnableOutgoingConfigResponse")]
        System.IAsyncResult BeginEnableOutgoingConfig(EnableOutgoingConfigRequest request, System.AsyncCallback callback, object asyncState);
        
        EnableOutgoingConfigResponse EndEnableOutgoingConfig(System.IAsyncResult result);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ConnectionRouterWCFService.IPolicies")]
    public interface IPolicies {
        
        // CODEGEN: Generating message contract since the wrapper name (GetClientAccessPolicyRequest) of message GetClientAccessPolicyRequest does not match the default value (GetClientAccessPolicy)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPolicies/GetClientAccessPolicy", ReplyAction="http://tempuri.org/IPolicies/GetClientAccessPolicyResponse")]
        GetClientAccessPolicyResponse GetClientAccessPolicy(GetClientAccessPolicyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IPolicies/GetClientAccessPolicy", ReplyAction="http://tempuri.org/IPolicies/GetClientAccessPolicyResponse")]
        System.IAsyncResult BeginGetClientAccessPolicy(GetClientAccessPolicyRequest request, System.AsyncCallback callback, object asyncState);
        
        GetClientAccessPolicyResponse EndGetClientAccessPolicy(System.IAsyncResult result);
        
        // CODEGEN: Generating message contract since the wrapper name (GetCrossDomainPolicyRequest) of message GetCrossDomainPolicyRequest does not match the default value (GetCrossDomainPolicy)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPolicies/GetCrossDomainPolicy", ReplyAction="http://tempuri.org/IPolicies/GetCrossDomainPolicyResponse")]
        GetCrossDomainPolicyResponse GetCrossDomainPolicy(GetCrossDomainPolicyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IPolicies/GetCrossDomainPolicy", ReplyAction="http://tempuri.org/IPolicies/GetCrossDomainPolicyResponse")]
        System.IAsyncResult BeginGetCrossDomainPolicy(GetCrossDomainPolicyRequest request, System.AsyncCallback callback, object asyncState);
        
        GetCrossDomainPolicyResponse EndGetCrossDomainPolicy(System.IAsyncResult result);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="eLogType", Namespace="http://schemas.datacontract.org/2004/07/ConnectionRouterWCF")]
    public enum eLogType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Debug = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="eOCStatusAllSame", Namespace="http://schemas.datacontract.org/2004/07/ConnectionRouterWCF")]
    public enum eOCStatusAllSame : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MixedState = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SameStateEnabled = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SameStateDisabled = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="eServiceMessageLogType", Namespace="http://schemas.datacontract.org/2004/07/ConnectionRouterWCF")]
    public enum eServiceMessageLogType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IncomingCounterConnectionMade = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CollectedUnitSummary = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateOutgoingConnection = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TryingToConnectOut = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConnectedOutSuccessfully = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClosedOutgoingConnection = 6,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="eServiceType", Namespace="http://schemas.datacontract.org/2004/07/ConnectionRouterWCF")]
    public enum eServiceType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CounterServices = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceConfig = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OutgoingConnection = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ToolServer = 4,
    }
}
