namespace VelriBex.ConnectionRouterWCFService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCountingNetworkDetails", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCountingNetworkDetailsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string counterServerID;
        
        public GetCountingNetworkDetailsRequest() {
        }
        
        public GetCountingNetworkDetailsRequest(string counterServerID) {
            this.counterServerID = counterServerID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCountingNetworkDetailsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCountingNetworkDetailsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public VelriBex.ConnectionRouterWCFService.CountingNetworkDetails[] GetCountingNetworkDetailsResult;
        
        public GetCountingNetworkDetailsResponse() {
        }
        
        public GetCountingNetworkDetailsResponse(VelriBex.ConnectionRouterWCFService.CountingNetworkDetails[] GetCountingNetworkDetailsResult) {
            this.GetCountingNetworkDetailsResult = GetCountingNetworkDetailsResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCountingNetworkDetailsWithIndexResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCountingNetworkDetailsWithIndexResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public VelriBex.ConnectionRouterWCFService.CountingNetworkDetails[] GetCountingNetworkDetailsWithIndexResult;
        
        public GetCountingNetworkDetailsWithIndexResponse() {
        }
        
        public GetCountingNetworkDetailsWithIndexResponse(VelriBex.ConnectionRouterWCFService.CountingNetworkDetails[] GetCountingNetworkDetailsWithIndexResult) {
            this.GetCountingNetworkDetailsWithIndexResult = GetCountingNetworkDetailsWithIndexResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCountingNetworkDetailsTotal", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCountingNetworkDetailsTotalRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string counterServerID;
        
        public GetCountingNetworkDetailsTotalRequest() {
        }
        
        public GetCountingNetworkDetailsTotalRequest(string counterServerID) {
            this.counterServerID = counterServerID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCountingNetworkDetailsTotalResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCountingNetworkDetailsTotalResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int GetCountingNetworkDetailsTotalResult;
        
        public GetCountingNetworkDetailsTotalResponse() {
        }
        
        public GetCountingNetworkDetailsTotalResponse(int GetCountingNetworkDetailsTotalResult) {
            this.GetCountingNetworkDetailsTotalResult = GetCountingNetworkDetailsTotalResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="StartToolsSeverOnCountingNetwork", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StartToolsSeverOnCountingNetworkRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string serialNumber;
        
        public StartToolsSeverOnCountingNetworkRequest() {
        }
        
        public StartToolsSeverOnCountingNetworkRequest(string serialNumber) {
            this.serialNumber = serialNumber;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="StartToolsSeverOnCountingNetworkResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StartToolsSeverOnCountingNetworkResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public bool StartToolsSeverOnCountingNetworkResult;
        
        public StartToolsSeverOnCountingNetworkResponse() {
        }
        
        public StartToolsSeverOnCountingNetworkResponse(bool StartToolsSeverOnCountingNetworkResult) {
            this.StartToolsSeverOnCountingNetworkResult = StartToolsSeverOnCountingNetworkResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="StopToolsServerOnCountingNetwork", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StopToolsServerOnCountingNetworkRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string serialNumber;
        
        public StopToolsServerOnCountingNetworkRequest() {
        }
        
        public StopToolsServerOnCountingNetworkRequest(string serialNumber) {
            this.serialNumber = serialNumber;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="StopToolsServerOnCountingNetworkResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StopToolsServerOnCountingNetworkResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public bool StopToolsServerOnCountingNetworkResult;
        
        public StopToolsServerOnCountingNetworkResponse() {
        }
        
        public StopToolsServerOnCountingNetworkResponse(bool StopToolsServerOnCountingNetworkResult) {
            this.StopToolsServerOnCountingNetworkResult = StopToolsServerOnCountingNetworkResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RestartToolsServerOnCountingNetwork", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RestartToolsServerOnCountingNetworkRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string serialNumber;
        
        public RestartToolsServerOnCountingNetworkRequest() {
        }
        
        public RestartToolsServerOnCountingNetworkRequest(string serialNumber) {
            this.serialNumber = serialNumber;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RestartToolsServerOnCountingNetworkResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RestartToolsServerOnCountingNetworkResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public bool RestartToolsServerOnCountingNetworkResult;
        
        public RestartToolsServerOnCountingNetworkResponse() {
        }
        
        public RestartToolsServerOnCountingNetworkResponse(bool RestartToolsServerOnCountingNetworkResult) {
            this.RestartToolsServerOnCountingNetworkResult = RestartToolsServerOnCountingNetworkResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCounterServerDetails", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCounterServerDetailsRequest {
        
        public GetCounterServerDetailsRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCounterServerDetailsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCounterServerDetailsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public VelriBex.ConnectionRouterWCFService.CounterServerDetails[] GetCounterServerDetailsResult;
        
        public GetCounterServerDetailsResponse() {
        }
        
        public GetCounterServerDetailsResponse(VelriBex.ConnectionRouterWCFService.CounterServerDetails[] GetCounterServerDetailsResult) {
            this.GetCounterServerDetailsResult = GetCounterServerDetailsResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="StartCounterServer", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StartCounterServerRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string counterServerID;
        
        public StartCounterServerRequest() {
        }
        
        public StartCounterServerRequest(string counterServerID) {
            this.counterServerID = counterServerID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="StartCounterServerResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StartCounterServerResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public bool StartCounterServerResult;
        
        public StartCounterServerResponse() {
        }
        
        public StartCounterServerResponse(bool StartCounterServerResult) {
            this.StartCounterServerResult = StartCounterServerResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RestartCounterServer", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RestartCounterServerRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string counterServerID;
        
        public RestartCounterServerRequest() {
        }
        
        public RestartCounterServerRequest(string counterServerID) {
            this.counterServerID = counterServerID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RestartCounterServerResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RestartCounterServerResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public bool RestartCounterServerResult;
        
        public RestartCounterServerResponse() {
        }
        
        public RestartCounterServerResponse(bool RestartCounterServerResult) {
            this.RestartCounterServerResult = RestartCounterServerResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="StopCounterServer", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StopCounterServerRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string counterServerID;
        
        public StopCounterServerRequest() {
        }
        
        public StopCounterServerRequest(string counterServerID) {
            this.counterServerID = counterServerID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="StopCounterServerResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StopCounterServerResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public bool StopCounterServerResult;
        
        public StopCounterServerResponse() {
        }
        
        public StopCounterServerResponse(bool StopCounterServerResult) {
            this.StopCounterServerResult = StopCounterServerResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetServiceLogList", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetServiceLogListRequest {
        
        public GetServiceLogListRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetServiceLogListResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetServiceLogListResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public VelriBex.ConnectionRouterWCFService.eServiceType[] GetServiceLogListResult;
        
        public GetServiceLogListResponse() {
        }
        
        public GetServiceLogListResponse(VelriBex.ConnectionRouterWCFService.eServiceType[] GetServiceLogListResult) {
            this.GetServiceLogListResult = GetServiceLogListResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogTypeList", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetLogTypeListRequest {
        
        public GetLogTypeListRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogTypeListResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetLogTypeListResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public VelriBex.ConnectionRouterWCFService.eLogType[] GetLogTypeListResult;
        
        public GetLogTypeListResponse() {
        }
        
        public GetLogTypeListResponse(VelriBex.ConnectionRouterWCFService.eLogType[] GetLogTypeListResult) {
            this.GetLogTypeListResult = GetLogTypeListResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PrepareLogsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class PrepareLogsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int PrepareLogsResult;
        
        public PrepareLogsResponse() {
        }
        
        public PrepareLogsResponse(int PrepareLogsResult) {
            this.PrepareLogsResult = PrepareLogsResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetLogsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public VelriBex.ConnectionRouterWCFService.LogItem[] GetLogsResult;
        
        public GetLogsResponse() {
        }
        
        public GetLogsResponse(VelriBex.ConnectionRouterWCFService.LogItem[] GetLogsResult) {
            this.GetLogsResult = GetLogsResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetListOfCountersOnNetworkResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetListOfCountersOnNetworkResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public VelriBex.ConnectionRouterWCFService.UnitDetails[] GetListOfCountersOnNetworkResult;
        
        public GetListOfCountersOnNetworkResponse() {
        }
        
        public GetListOfCountersOnNetworkResponse(VelriBex.ConnectionRouterWCFService.UnitDetails[] GetListOfCountersOnNetworkResult) {
            this.GetListOfCountersOnNetworkResult = GetListOfCountersOnNetworkResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetListOfActions", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetListOfActionsRequest {
        
        public GetListOfActionsRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetStatus", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetStatusRequest {
        
        public GetStatusRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetStatusResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetStatusResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public VelriBex.ConnectionRouterWCFService.StatusItem GetStatusResult;
        
        public GetStatusResponse() {
        }
        
        public GetStatusResponse(VelriBex.ConnectionRouterWCFService.StatusItem GetStatusResult) {
            this.GetStatusResult = GetStatusResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVersionNumber", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetVersionNumberRequest {
        
        public GetVersionNumberRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVersionNumberResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetVersionNumberResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string GetVersionNumberResult;
        
        public GetVersionNumberResponse() {
        }
        
        public GetVersionNumberResponse(string GetVersionNumberResult) {
            this.GetVersionNumberResult = GetVersionNumberResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="StartSilverLightToolsSeverOnCountingNetwork", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StartSilverLightToolsSeverOnCountingNetworkRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string serialNumber;
        
        public StartSilverLightToolsSeverOnCountingNetworkRequest() {
        }
        
        public StartSilverLightToolsSeverOnCountingNetworkRequest(string serialNumber) {
            this.serialNumber = serialNumber;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="StartSilverLightToolsSeverOnCountingNetworkResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class StartSilverLightToolsSeverOnCountingNetworkResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public bool StartSilverLightToolsSeverOnCountingNetworkResult;
        
        public StartSilverLightToolsSeverOnCountingNetworkResponse() {
        }
        
        public StartSilverLightToolsSeverOnCountingNetworkResponse(bool StartSilverLightToolsSeverOnCountingNetworkResult) {
            this.StartSilverLightToolsSeverOnCountingNetworkResult = StartSilverLightToolsSeverOnCountingNetworkResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AnySilverlightPortsFree", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class AnySilverlightPortsFreeRequest {
        
        public AnySilverlightPortsFreeRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AnySilverlightPortsFreeResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class AnySilverlightPortsFreeResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public bool AnySilverlightPortsFreeResult;
        
        public AnySilverlightPortsFreeResponse() {
        }
        
        public AnySilverlightPortsFreeResponse(bool AnySilverlightPortsFreeResult) {
            this.AnySilverlightPortsFreeResult = AnySilverlightPortsFreeResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="EnableOutgoingConfig", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class EnableOutgoingConfigRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public bool enable;
        
        public EnableOutgoingConfigRequest() {
        }
        
        public EnableOutgoingConfigRequest(bool enable) {
            this.enable = enable;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="EnableOutgoingConfigResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class EnableOutgoingConfigResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public VelriBex.ConnectionRouterWCFService.eOCStatusAllSame EnableOutgoingConfigResult;
        
        public EnableOutgoingConfigResponse() {
        }
        
        public EnableOutgoingConfigResponse(VelriBex.ConnectionRouterWCFService.eOCStatusAllSame EnableOutgoingConfigResult) {
            this.EnableOutgoingConfigResult = EnableOutgoingConfigResult;
        }
    }
}
