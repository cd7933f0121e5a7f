namespace VelriBex.ConnectionRouterWCFService
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetCountingNetworkDetailsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetCountingNetworkDetailsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetCountingNetworkDetailsResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetCountingNetworkDetailsResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class StartToolsSeverOnCountingNetworkCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public StartToolsSeverOnCountingNetworkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public StartToolsSeverOnCountingNetworkResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((StartToolsSeverOnCountingNetworkResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetCounterServerDetailsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetCounterServerDetailsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetCounterServerDetailsResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetCounterServerDetailsResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ConnectionDetailsClient : System.ServiceModel.ClientBase<IConnectionDetails>, IConnectionDetails
    {
        
        private BeginOperationDelegate onBeginGetCountingNetworkDetailsDelegate;
        
        private EndOperationDelegate onEndGetCountingNetworkDetailsDelegate;
        
        private System.Threading.SendOrPostCallback onGetCountingNetworkDetailsCompletedDelegate;
        
        private BeginOperationDelegate onBeginStartToolsSeverOnCountingNetworkDelegate;
        
        private EndOperationDelegate onEndStartToolsSeverOnCountingNetworkDelegate;
        
        private System.Threading.SendOrPostCallback onStartToolsSeverOnCountingNetworkCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetCounterServerDetailsDelegate;
        
        private EndOperationDelegate onEndGetCounterServerDetailsDelegate;
        
        private System.Threading.SendOrPostCallback onGetCounterServerDetailsCompletedDelegate;
        
        public ConnectionDetailsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public event System.EventHandler<GetCountingNetworkDetailsCompletedEventArgs> GetCountingNetworkDetailsCompleted;
        
        public event System.EventHandler<StartToolsSeverOnCountingNetworkCompletedEventArgs> StartToolsSeverOnCountingNetworkCompleted;
        
        public event System.EventHandler<GetCounterServerDetailsCompletedEventArgs> GetCounterServerDetailsCompleted;
        
        public GetCountingNetworkDetailsResponse GetCountingNetworkDetails(GetCountingNetworkDetailsRequest request)
        {
            return base.Channel.GetCountingNetworkDetails(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCountingNetworkDetails(GetCountingNetworkDetailsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetCountingNetworkDetails(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetCountingNetworkDetailsResponse EndGetCountingNetworkDetails(System.IAsyncResult result)
        {
            return base.Channel.EndGetCountingNetworkDetails(result);
        }
        
        private System.IAsyncResult OnBeginGetCountingNetworkDetails(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetCountingNetworkDetailsRequest request = ((GetCountingNetworkDetailsRequest)(inValues[0]));
            return this.BeginGetCountingNetworkDetails(request, callback, asyncState);
        }
        
        private object[] OnEndGetCountingNetworkDetails(System.IAsyncResult result)
        {
            GetCountingNetworkDetailsResponse retVal = this.EndGetCountingNetworkDetails(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCountingNetworkDetailsCompleted(object state)
        {
            if ((this.GetCountingNetworkDetailsCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetCountingNetworkDetailsCompleted(this, new GetCountingNetworkDetailsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCountingNetworkDetailsAsync(GetCountingNetworkDetailsRequest request)
        {
            this.GetCountingNetworkDetailsAsync(request, null);
        }
        
        public void GetCountingNetworkDetailsAsync(GetCountingNetworkDetailsRequest request, object userState)
        {
            if ((this.onBeginGetCountingNetworkDetailsDelegate == null))
            {
                this.onBeginGetCountingNetworkDetailsDelegate = new BeginOperationDelegate(this.OnBeginGetCountingNetworkDetails);
            }
            if ((this.onEndGetCountingNetworkDetailsDelegate == null))
            {
                this.onEndGetCountingNetworkDetailsDelegate = new EndOperationDelegate(this.OnEndGetCountingNetworkDetails);
            }
            if ((this.onGetCountingNetworkDetailsCompletedDelegate == null))
            {
                this.onGetCountingNetworkDetailsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCountingNetworkDetailsCompleted);
            }
            this.InvokeAsync(this.onBeginGetCountingNetworkDetailsDelegate, new object[] {
                        request}, this.onEndGetCountingNetworkDetailsDelegate, this.onGetCountingNetworkDetailsCompletedDelegate, userState);
        }
        
        public GetCountingNetworkDetailsWithIndexResponse GetCountingNetworkDetailsWithIndex(GetCountingNetworkDetailsWithIndexRequest request)
        {
            return base.Channel.GetCountingNetworkDetailsWithIndex(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCountingNetworkDetailsWithIndex(GetCountingNetworkDetailsWithIndexRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetCountingNetworkDetailsWithIndex(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetCountingNetworkDetailsWithIndexResponse EndGetCountingNetworkDetailsWithIndex(System.IAsyncResult result)
        {
            return base.Channel.EndGetCountingNetworkDetailsWithIndex(result);
        }
        
        public GetCountingNetworkDetailsTotalResponse GetCountingNetworkDetailsTotal(GetCountingNetworkDetailsTotalRequest request)
        {
            return base.Channel.GetCountingNetworkDetailsTotal(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCountingNetworkDetailsTotal(GetCountingNetworkDetailsTotalRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetCountingNetworkDetailsTotal(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetCountingNetworkDetailsTotalResponse EndGetCountingNetworkDetailsTotal(System.IAsyncResult result)
        {
            return base.Channel.EndGetCountingNetworkDetailsTotal(result);
        }
        
        public StartToolsSeverOnCountingNetworkResponse StartToolsSeverOnCountingNetwork(StartToolsSeverOnCountingNetworkRequest request)
        {
            return base.Channel.StartToolsSeverOnCountingNetwork(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStartToolsSeverOnCountingNetwork(StartToolsSeverOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginStartToolsSeverOnCountingNetwork(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StartToolsSeverOnCountingNetworkResponse EndStartToolsSeverOnCountingNetwork(System.IAsyncResult result)
        {
            return base.Channel.EndStartToolsSeverOnCountingNetwork(result);
        }
        
        private System.IAsyncResult OnBeginStartToolsSeverOnCountingNetwork(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            StartToolsSeverOnCountingNetworkRequest request = ((StartToolsSeverOnCountingNetworkRequest)(inValues[0]));
            return this.BeginStartToolsSeverOnCountingNetwork(request, callback, asyncState);
        }
        
        private object[] OnEndStartToolsSeverOnCountingNetwork(System.IAsyncResult result)
        {
            StartToolsSeverOnCountingNetworkResponse retVal = this.EndStartToolsSeverOnCountingNetwork(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStartToolsSeverOnCountingNetworkCompleted(object state)
        {
            if ((this.StartToolsSeverOnCountingNetworkCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.StartToolsSeverOnCountingNetworkCompleted(this, new StartToolsSeverOnCountingNetworkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StartToolsSeverOnCountingNetworkAsync(StartToolsSeverOnCountingNetworkRequest request)
        {
            this.StartToolsSeverOnCountingNetworkAsync(request, null);
        }
        
        public void StartToolsSeverOnCountingNetworkAsync(StartToolsSeverOnCountingNetworkRequest request, object userState)
        {
            if ((this.onBeginStartToolsSeverOnCountingNetworkDelegate == null))
            {
                this.onBeginStartToolsSeverOnCountingNetworkDelegate = new BeginOperationDelegate(this.OnBeginStartToolsSeverOnCountingNetwork);
            }
            if ((this.onEndStartToolsSeverOnCountingNetworkDelegate == null))
            {
                this.onEndStartToolsSeverOnCountingNetworkDelegate = new EndOperationDelegate(this.OnEndStartToolsSeverOnCountingNetwork);
            }
            if ((this.onStartToolsSeverOnCountingNetworkCompletedDelegate == null))
            {
                this.onStartToolsSeverOnCountingNetworkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStartToolsSeverOnCountingNetworkCompleted);
            }
            this.InvokeAsync(this.onBeginStartToolsSeverOnCountingNetworkDelegate, new object[] {
                        request}, this.onEndStartToolsSeverOnCountingNetworkDelegate, this.onStartToolsSeverOnCountingNetworkCompletedDelegate, userState);
        }
        
        public StopToolsServerOnCountingNetworkResponse StopToolsServerOnCountingNetwork(StopToolsServerOnCountingNetworkRequest request)
        {
            return base.Channel.StopToolsServerOnCountingNetwork(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStopToolsServerOnCountingNetwork(StopToolsServerOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginStopToolsServerOnCountingNetwork(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StopToolsServerOnCountingNetworkResponse EndStopToolsServerOnCountingNetwork(System.IAsyncResult result)
        {
            return base.Channel.EndStopToolsServerOnCountingNetwork(result);
        }
        
        public RestartToolsServerOnCountingNetworkResponse RestartToolsServerOnCountingNetwork(RestartToolsServerOnCountingNetworkRequest request)
        {
            return base.Channel.RestartToolsServerOnCountingNetwork(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRestartToolsServerOnCountingNetwork(RestartToolsServerOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginRestartToolsServerOnCountingNetwork(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public RestartToolsServerOnCountingNetworkResponse EndRestartToolsServerOnCountingNetwork(System.IAsyncResult result)
        {
            return base.Channel.EndRestartToolsServerOnCountingNetwork(result);
        }
        
        public GetCounterServerDetailsResponse GetCounterServerDetails(GetCounterServerDetailsRequest request)
        {
            return base.Channel.GetCounterServerDetails(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCounterServerDetails(GetCounterServerDetailsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetCounterServerDetails(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetCounterServerDetailsResponse EndGetCounterServerDetails(System.IAsyncResult result)
        {
            return base.Channel.EndGetCounterServerDetails(result);
        }
        
        private System.IAsyncResult OnBeginGetCounterServerDetails(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetCounterServerDetailsRequest request = ((GetCounterServerDetailsRequest)(inValues[0]));
            return this.BeginGetCounterServerDetails(request, callback, asyncState);
        }
        
        private object[] OnEndGetCounterServerDetails(System.IAsyncResult result)
        {
            GetCounterServerDetailsResponse retVal = this.EndGetCounterServerDetails(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCounterServerDetailsCompleted(object state)
        {
            if ((this.GetCounterServerDetailsCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetCounterServerDetailsCompleted(this, new GetCounterServerDetailsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCounterServerDetailsAsync(GetCounterServerDetailsRequest request)
        {
            this.GetCounterServerDetailsAsync(request, null);
        }
        
        public void GetCounterServerDetailsAsync(GetCounterServerDetailsRequest request, object userState)
        {
            if ((this.onBeginGetCounterServerDetailsDelegate == null))
            {
                this.onBeginGetCounterServerDetailsDelegate = new BeginOperationDelegate(this.OnBeginGetCounterServerDetails);
            }
            if ((this.onEndGetCounterServerDetailsDelegate == null))
            {
                this.onEndGetCounterServerDetailsDelegate = new EndOperationDelegate(this.OnEndGetCounterServerDetails);
            }
            if ((this.onGetCounterServerDetailsCompletedDelegate == null))
            {
                this.onGetCounterServerDetailsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCounterServerDetailsCompleted);
            }
            this.InvokeAsync(this.onBeginGetCounterServerDetailsDelegate, new object[] {
                        request}, this.onEndGetCounterServerDetailsDelegate, this.onGetCounterServerDetailsCompletedDelegate, userState);
        }
        
        public StartCounterServerResponse StartCounterServer(StartCounterServerRequest request)
        {
            return base.Channel.StartCounterServer(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStartCounterServer(StartCounterServerRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginStartCounterServer(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StartCounterServerResponse EndStartCounterServer(System.IAsyncResult result)
        {
            return base.Channel.EndStartCounterServer(result);
        }
        
        public RestartCounterServerResponse RestartCounterServer(RestartCounterServerRequest request)
        {
            return base.Channel.RestartCounterServer(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRestartCounterServer(RestartCounterServerRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginRestartCounterServer(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public RestartCounterServerResponse EndRestartCounterServer(System.IAsyncResult result)
        {
            return base.Channel.EndRestartCounterServer(result);
        }
        
        public StopCounterServerResponse StopCounterServer(StopCounterServerRequest request)
        {
            return base.Channel.StopCounterServer(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStopCounterServer(StopCounterServerRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginStopCounterServer(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StopCounterServerResponse EndStopCounterServer(System.IAsyncResult result)
        {
            return base.Channel.EndStopCounterServer(result);
        }
        
        public GetServiceLogListResponse GetServiceLogList(GetServiceLogListRequest request)
        {
            return base.Channel.GetServiceLogList(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetServiceLogList(GetServiceLogListRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetServiceLogList(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetServiceLogListResponse EndGetServiceLogList(System.IAsyncResult result)
        {
            return base.Channel.EndGetServiceLogList(result);
        }
        
        public GetLogTypeListResponse GetLogTypeList(GetLogTypeListRequest request)
        {
            return base.Channel.GetLogTypeList(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetLogTypeList(GetLogTypeListRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetLogTypeList(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetLogTypeListResponse EndGetLogTypeList(System.IAsyncResult result)
        {
            return base.Channel.EndGetLogTypeList(result);
        }
        
        public PrepareLogsResponse PrepareLogs(PrepareLogsRequest request)
        {
            return base.Channel.PrepareLogs(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginPrepareLogs(PrepareLogsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginPrepareLogs(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PrepareLogsResponse EndPrepareLogs(System.IAsyncResult result)
        {
            return base.Channel.EndPrepareLogs(result);
        }
        
        public GetLogsResponse GetLogs(GetLogsRequest request)
        {
            return base.Channel.GetLogs(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetLogs(GetLogsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetLogs(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetLogsResponse EndGetLogs(System.IAsyncResult result)
        {
            return base.Channel.EndGetLogs(result);
        }
        
        public GetErrorLogResponse GetErrorLog(GetErrorLogRequest request)
        {
            return base.Channel.GetErrorLog(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetErrorLog(GetErrorLogRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetErrorLog(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetErrorLogResponse EndGetErrorLog(System.IAsyncResult result)
        {
            return base.Channel.EndGetErrorLog(result);
        }
        
        public GetListOfCountersOnNetworkResponse GetListOfCountersOnNetwork(GetListOfCountersOnNetworkRequest request)
        {
            return base.Channel.GetListOfCountersOnNetwork(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetListOfCountersOnNetwork(GetListOfCountersOnNetworkRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetListOfCountersOnNetwork(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetListOfCountersOnNetworkResponse EndGetListOfCountersOnNetwork(System.IAsyncResult result)
        {
            return base.Channel.EndGetListOfCountersOnNetwork(result);
        }
        
        public GetListOfActionsResponse GetListOfActions(GetListOfActionsRequest request)
        {
            return base.Channel.GetListOfActions(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetListOfActions(GetListOfActionsRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetListOfActions(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetListOfActionsResponse EndGetListOfActions(System.IAsyncResult result)
        {
            return base.Channel.EndGetListOfActions(result);
        }
        
        public GetStatusResponse GetStatus(GetStatusRequest request)
        {
            return base.Channel.GetStatus(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetStatus(GetStatusRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetStatus(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetStatusResponse EndGetStatus(System.IAsyncResult result)
        {
            return base.Channel.EndGetStatus(result);
        }
        
        public GetVersionNumberResponse GetVersionNumber(GetVersionNumberRequest request)
        {
            return base.Channel.GetVersionNumber(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetVersionNumber(GetVersionNumberRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetVersionNumber(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetVersionNumberResponse EndGetVersionNumber(System.IAsyncResult result)
        {
            return base.Channel.EndGetVersionNumber(result);
        }
        
        public StartSilverLightToolsSeverOnCountingNetworkResponse StartSilverLightToolsSeverOnCountingNetwork(StartSilverLightToolsSeverOnCountingNetworkRequest request)
        {
            return base.Channel.StartSilverLightToolsSeverOnCountingNetwork(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginStartSilverLightToolsSeverOnCountingNetwork(StartSilverLightToolsSeverOnCountingNetworkRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginStartSilverLightToolsSeverOnCountingNetwork(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StartSilverLightToolsSeverOnCountingNetworkResponse EndStartSilverLightToolsSeverOnCountingNetwork(System.IAsyncResult result)
        {
            return base.Channel.EndStartSilverLightToolsSeverOnCountingNetwork(result);
        }
        
        public AnySilverlightPortsFreeResponse AnySilverlightPortsFree(AnySilverlightPortsFreeRequest request)
        {
            return base.Channel.AnySilverlightPortsFree(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAnySilverlightPortsFree(AnySilverlightPortsFreeRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginAnySilverlightPortsFree(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public AnySilverlightPortsFreeResponse EndAnySilverlightPortsFree(System.IAsyncResult result)
        {
            return base.Channel.EndAnySilverlightPortsFree(result);
        }
        
        public EnableOutgoingConfigResponse EnableOutgoingConfig(EnableOutgoingConfigRequest request)
        {
            return base.Channel.EnableOutgoingConfig(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginEnableOutgoingConfig(EnableOutgoingConfigRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginEnableOutgoingConfig(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public EnableOutgoingConfigResponse EndEnableOutgoingConfig(System.IAsyncResult result)
        {
            return base.Channel.EndEnableOutgoingConfig(result);
        }
    }
}
