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
    public class GetCountingNetworkDetailsWithIndexCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetCountingNetworkDetailsWithIndexCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetCountingNetworkDetailsWithIndexResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetCountingNetworkDetailsWithIndexResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetCountingNetworkDetailsTotalCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetCountingNetworkDetailsTotalCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetCountingNetworkDetailsTotalResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetCountingNetworkDetailsTotalResponse)(this.results[0]));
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
    public class StopToolsServerOnCountingNetworkCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public StopToolsServerOnCountingNetworkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public StopToolsServerOnCountingNetworkResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((StopToolsServerOnCountingNetworkResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class RestartToolsServerOnCountingNetworkCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public RestartToolsServerOnCountingNetworkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public RestartToolsServerOnCountingNetworkResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((RestartToolsServerOnCountingNetworkResponse)(this.results[0]));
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
    public class StartCounterServerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public StartCounterServerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public StartCounterServerResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((StartCounterServerResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class RestartCounterServerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public RestartCounterServerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public RestartCounterServerResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((RestartCounterServerResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class StopCounterServerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public StopCounterServerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public StopCounterServerResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((StopCounterServerResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetServiceLogListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetServiceLogListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetServiceLogListResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetServiceLogListResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetLogTypeListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetLogTypeListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetLogTypeListResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetLogTypeListResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PrepareLogsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public PrepareLogsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public PrepareLogsResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((PrepareLogsResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetLogsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetLogsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetLogsResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetLogsResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetErrorLogCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetErrorLogCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetErrorLogResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetErrorLogResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetListOfCountersOnNetworkCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetListOfCountersOnNetworkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetListOfCountersOnNetworkResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetListOfCountersOnNetworkResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetListOfActionsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetListOfActionsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetListOfActionsResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetListOfActionsResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetStatusResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetStatusResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetVersionNumberCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetVersionNumberCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetVersionNumberResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetVersionNumberResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class StartSilverLightToolsSeverOnCountingNetworkCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public StartSilverLightToolsSeverOnCountingNetworkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public StartSilverLightToolsSeverOnCountingNetworkResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((StartSilverLightToolsSeverOnCountingNetworkResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AnySilverlightPortsFreeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public AnySilverlightPortsFreeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public AnySilverlightPortsFreeResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((AnySilverlightPortsFreeResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class EnableOutgoingConfigCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public EnableOutgoingConfigCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public EnableOutgoingConfigResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((EnableOutgoingConfigResponse)(this.results[0]));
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
        
        private BeginOperationDelegate onBeginGetCountingNetworkDetailsWithIndexDelegate;
        
        private EndOperationDelegate onEndGetCountingNetworkDetailsWithIndexDelegate;
        
        private System.Threading.SendOrPostCallback onGetCountingNetworkDetailsWithIndexCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetCountingNetworkDetailsTotalDelegate;
        
        private EndOperationDelegate onEndGetCountingNetworkDetailsTotalDelegate;
        
        private System.Threading.SendOrPostCallback onGetCountingNetworkDetailsTotalCompletedDelegate;
        
        private BeginOperationDelegate onBeginStartToolsSeverOnCountingNetworkDelegate;
        
        private EndOperationDelegate onEndStartToolsSeverOnCountingNetworkDelegate;
        
        private System.Threading.SendOrPostCallback onStartToolsSeverOnCountingNetworkCompletedDelegate;
        
        private BeginOperationDelegate onBeginStopToolsServerOnCountingNetworkDelegate;
        
        private EndOperationDelegate onEndStopToolsServerOnCountingNetworkDelegate;
        
        private System.Threading.SendOrPostCallback onStopToolsServerOnCountingNetworkCompletedDelegate;
        
        private BeginOperationDelegate onBeginRestartToolsServerOnCountingNetworkDelegate;
        
        private EndOperationDelegate onEndRestartToolsServerOnCountingNetworkDelegate;
        
        private System.Threading.SendOrPostCallback onRestartToolsServerOnCountingNetworkCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetCounterServerDetailsDelegate;
        
        private EndOperationDelegate onEndGetCounterServerDetailsDelegate;
        
        private System.Threading.SendOrPostCallback onGetCounterServerDetailsCompletedDelegate;
        
        private BeginOperationDelegate onBeginStartCounterServerDelegate;
        
        private EndOperationDelegate onEndStartCounterServerDelegate;
        
        private System.Threading.SendOrPostCallback onStartCounterServerCompletedDelegate;
        
        private BeginOperationDelegate onBeginRestartCounterServerDelegate;
        
        private EndOperationDelegate onEndRestartCounterServerDelegate;
        
        private System.Threading.SendOrPostCallback onRestartCounterServerCompletedDelegate;
        
        private BeginOperationDelegate onBeginStopCounterServerDelegate;
        
        private EndOperationDelegate onEndStopCounterServerDelegate;
        
        private System.Threading.SendOrPostCallback onStopCounterServerCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetServiceLogListDelegate;
        
        private EndOperationDelegate onEndGetServiceLogListDelegate;
        
        private System.Threading.SendOrPostCallback onGetServiceLogListCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetLogTypeListDelegate;
        
        private EndOperationDelegate onEndGetLogTypeListDelegate;
        
        private System.Threading.SendOrPostCallback onGetLogTypeListCompletedDelegate;
        
        private BeginOperationDelegate onBeginPrepareLogsDelegate;
        
        private EndOperationDelegate onEndPrepareLogsDelegate;
        
        private System.Threading.SendOrPostCallback onPrepareLogsCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetLogsDelegate;
        
        private EndOperationDelegate onEndGetLogsDelegate;
        
        private System.Threading.SendOrPostCallback onGetLogsCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetErrorLogDelegate;
        
        private EndOperationDelegate onEndGetErrorLogDelegate;
        
        private System.Threading.SendOrPostCallback onGetErrorLogCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetListOfCountersOnNetworkDelegate;
        
        private EndOperationDelegate onEndGetListOfCountersOnNetworkDelegate;
        
        private System.Threading.SendOrPostCallback onGetListOfCountersOnNetworkCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetListOfActionsDelegate;
        
        private EndOperationDelegate onEndGetListOfActionsDelegate;
        
        private System.Threading.SendOrPostCallback onGetListOfActionsCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetStatusDelegate;
        
        private EndOperationDelegate onEndGetStatusDelegate;
        
        private System.Threading.SendOrPostCallback onGetStatusCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetVersionNumberDelegate;
        
        private EndOperationDelegate onEndGetVersionNumberDelegate;
        
        private System.Threading.SendOrPostCallback onGetVersionNumberCompletedDelegate;
        
        private BeginOperationDelegate onBeginStartSilverLightToolsSeverOnCountingNetworkDelegate;
        
        private EndOperationDelegate onEndStartSilverLightToolsSeverOnCountingNetworkDelegate;
        
        private System.Threading.SendOrPostCallback onStartSilverLightToolsSeverOnCountingNetworkCompletedDelegate;
        
        private BeginOperationDelegate onBeginAnySilverlightPortsFreeDelegate;
        
        private EndOperationDelegate onEndAnySilverlightPortsFreeDelegate;
        
        private System.Threading.SendOrPostCallback onAnySilverlightPortsFreeCompletedDelegate;
        
        private BeginOperationDelegate onBeginEnableOutgoingConfigDelegate;
        
        private EndOperationDelegate onEndEnableOutgoingConfigDelegate;
        
        private System.Threading.SendOrPostCallback onEnableOutgoingConfigCompletedDelegate;
        
        public ConnectionDetailsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public event System.EventHandler<GetCountingNetworkDetailsCompletedEventArgs> GetCountingNetworkDetailsCompleted;
        
        public event System.EventHandler<GetCountingNetworkDetailsWithIndexCompletedEventArgs> GetCountingNetworkDetailsWithIndexCompleted;
        
        public event System.EventHandler<GetCountingNetworkDetailsTotalCompletedEventArgs> GetCountingNetworkDetailsTotalCompleted;
        
        public event System.EventHandler<StartToolsSeverOnCountingNetworkCompletedEventArgs> StartToolsSeverOnCountingNetworkCompleted;
        
        public event System.EventHandler<StopToolsServerOnCountingNetworkCompletedEventArgs> StopToolsServerOnCountingNetworkCompleted;
        
        public event System.EventHandler<RestartToolsServerOnCountingNetworkCompletedEventArgs> RestartToolsServerOnCountingNetworkCompleted;
        
        public event System.EventHandler<GetCounterServerDetailsCompletedEventArgs> GetCounterServerDetailsCompleted;
        
        public event System.EventHandler<StartCounterServerCompletedEventArgs> StartCounterServerCompleted;
        
        public event System.EventHandler<RestartCounterServerCompletedEventArgs> RestartCounterServerCompleted;
        
        public event System.EventHandler<StopCounterServerCompletedEventArgs> StopCounterServerCompleted;
        
        public event System.EventHandler<GetServiceLogListCompletedEventArgs> GetServiceLogListCompleted;
        
        public event System.EventHandler<GetLogTypeListCompletedEventArgs> GetLogTypeListCompleted;
        
        public event System.EventHandler<PrepareLogsCompletedEventArgs> PrepareLogsCompleted;
        
        public event System.EventHandler<GetLogsCompletedEventArgs> GetLogsCompleted;
        
        public event System.EventHandler<GetErrorLogCompletedEventArgs> GetErrorLogCompleted;
        
        public event System.EventHandler<GetListOfCountersOnNetworkCompletedEventArgs> GetListOfCountersOnNetworkCompleted;
        
        public event System.EventHandler<GetListOfActionsCompletedEventArgs> GetListOfActionsCompleted;
        
        public event System.EventHandler<GetStatusCompletedEventArgs> GetStatusCompleted;
        
        public event System.EventHandler<GetVersionNumberCompletedEventArgs> GetVersionNumberCompleted;
        
        public event System.EventHandler<StartSilverLightToolsSeverOnCountingNetworkCompletedEventArgs> StartSilverLightToolsSeverOnCountingNetworkCompleted;
        
        public event System.EventHandler<AnySilverlightPortsFreeCompletedEventArgs> AnySilverlightPortsFreeCompleted;
        
        public event System.EventHandler<EnableOutgoingConfigCompletedEventArgs> EnableOutgoingConfigCompleted;
        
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
        
        private System.IAsyncResult OnBeginGetCountingNetworkDetailsWithIndex(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetCountingNetworkDetailsWithIndexRequest request = ((GetCountingNetworkDetailsWithIndexRequest)(inValues[0]));
            return this.BeginGetCountingNetworkDetailsWithIndex(request, callback, asyncState);
        }
        
        private object[] OnEndGetCountingNetworkDetailsWithIndex(System.IAsyncResult result)
        {
            GetCountingNetworkDetailsWithIndexResponse retVal = this.EndGetCountingNetworkDetailsWithIndex(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCountingNetworkDetailsWithIndexCompleted(object state)
        {
            if ((this.GetCountingNetworkDetailsWithIndexCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetCountingNetworkDetailsWithIndexCompleted(this, new GetCountingNetworkDetailsWithIndexCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCountingNetworkDetailsWithIndexAsync(GetCountingNetworkDetailsWithIndexRequest request)
        {
            this.GetCountingNetworkDetailsWithIndexAsync(request, null);
        }
        
        public void GetCountingNetworkDetailsWithIndexAsync(GetCountingNetworkDetailsWithIndexRequest request, object userState)
        {
            if ((this.onBeginGetCountingNetworkDetailsWithIndexDelegate == null))
            {
                this.onBeginGetCountingNetworkDetailsWithIndexDelegate = new BeginOperationDelegate(this.OnBeginGetCountingNetworkDetailsWithIndex);
            }
            if ((this.onEndGetCountingNetworkDetailsWithIndexDelegate == null))
            {
                this.onEndGetCountingNetworkDetailsWithIndexDelegate = new EndOperationDelegate(this.OnEndGetCountingNetworkDetailsWithIndex);
            }
            if ((this.onGetCountingNetworkDetailsWithIndexCompletedDelegate == null))
            {
                this.onGetCountingNetworkDetailsWithIndexCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCountingNetworkDetailsWithIndexCompleted);
            }
            this.InvokeAsync(this.onBeginGetCountingNetworkDetailsWithIndexDelegate, new object[] {
                        request}, this.onEndGetCountingNetworkDetailsWithIndexDelegate, this.onGetCountingNetworkDetailsWithIndexCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginGetCountingNetworkDetailsTotal(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetCountingNetworkDetailsTotalRequest request = ((GetCountingNetworkDetailsTotalRequest)(inValues[0]));
            return this.BeginGetCountingNetworkDetailsTotal(request, callback, asyncState);
        }
        
        private object[] OnEndGetCountingNetworkDetailsTotal(System.IAsyncResult result)
        {
            GetCountingNetworkDetailsTotalResponse retVal = this.EndGetCountingNetworkDetailsTotal(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCountingNetworkDetailsTotalCompleted(object state)
        {
            if ((this.GetCountingNetworkDetailsTotalCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetCountingNetworkDetailsTotalCompleted(this, new GetCountingNetworkDetailsTotalCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCountingNetworkDetailsTotalAsync(GetCountingNetworkDetailsTotalRequest request)
        {
            this.GetCountingNetworkDetailsTotalAsync(request, null);
        }
        
        public void GetCountingNetworkDetailsTotalAsync(GetCountingNetworkDetailsTotalRequest request, object userState)
        {
            if ((this.onBeginGetCountingNetworkDetailsTotalDelegate == null))
            {
                this.onBeginGetCountingNetworkDetailsTotalDelegate = new BeginOperationDelegate(this.OnBeginGetCountingNetworkDetailsTotal);
            }
            if ((this.onEndGetCountingNetworkDetailsTotalDelegate == null))
            {
                this.onEndGetCountingNetworkDetailsTotalDelegate = new EndOperationDelegate(this.OnEndGetCountingNetworkDetailsTotal);
            }
            if ((this.onGetCountingNetworkDetailsTotalCompletedDelegate == null))
            {
                this.onGetCountingNetworkDetailsTotalCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCountingNetworkDetailsTotalCompleted);
            }
            this.InvokeAsync(this.onBeginGetCountingNetworkDetailsTotalDelegate, new object[] {
                        request}, this.onEndGetCountingNetworkDetailsTotalDelegate, this.onGetCountingNetworkDetailsTotalCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginStopToolsServerOnCountingNetwork(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            StopToolsServerOnCountingNetworkRequest request = ((StopToolsServerOnCountingNetworkRequest)(inValues[0]));
            return this.BeginStopToolsServerOnCountingNetwork(request, callback, asyncState);
        }
        
        private object[] OnEndStopToolsServerOnCountingNetwork(System.IAsyncResult result)
        {
            StopToolsServerOnCountingNetworkResponse retVal = this.EndStopToolsServerOnCountingNetwork(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStopToolsServerOnCountingNetworkCompleted(object state)
        {
            if ((this.StopToolsServerOnCountingNetworkCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.StopToolsServerOnCountingNetworkCompleted(this, new StopToolsServerOnCountingNetworkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StopToolsServerOnCountingNetworkAsync(StopToolsServerOnCountingNetworkRequest request)
        {
            this.StopToolsServerOnCountingNetworkAsync(request, null);
        }
        
        public void StopToolsServerOnCountingNetworkAsync(StopToolsServerOnCountingNetworkRequest request, object userState)
        {
            if ((this.onBeginStopToolsServerOnCountingNetworkDelegate == null))
            {
                this.onBeginStopToolsServerOnCountingNetworkDelegate = new BeginOperationDelegate(this.OnBeginStopToolsServerOnCountingNetwork);
            }
            if ((this.onEndStopToolsServerOnCountingNetworkDelegate == null))
            {
                this.onEndStopToolsServerOnCountingNetworkDelegate = new EndOperationDelegate(this.OnEndStopToolsServerOnCountingNetwork);
            }
            if ((this.onStopToolsServerOnCountingNetworkCompletedDelegate == null))
            {
                this.onStopToolsServerOnCountingNetworkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStopToolsServerOnCountingNetworkCompleted);
            }
            this.InvokeAsync(this.onBeginStopToolsServerOnCountingNetworkDelegate, new object[] {
                        request}, this.onEndStopToolsServerOnCountingNetworkDelegate, this.onStopToolsServerOnCountingNetworkCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginRestartToolsServerOnCountingNetwork(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            RestartToolsServerOnCountingNetworkRequest request = ((RestartToolsServerOnCountingNetworkRequest)(inValues[0]));
            return this.BeginRestartToolsServerOnCountingNetwork(request, callback, asyncState);
        }
        
        private object[] OnEndRestartToolsServerOnCountingNetwork(System.IAsyncResult result)
        {
            RestartToolsServerOnCountingNetworkResponse retVal = this.EndRestartToolsServerOnCountingNetwork(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRestartToolsServerOnCountingNetworkCompleted(object state)
        {
            if ((this.RestartToolsServerOnCountingNetworkCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RestartToolsServerOnCountingNetworkCompleted(this, new RestartToolsServerOnCountingNetworkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RestartToolsServerOnCountingNetworkAsync(RestartToolsServerOnCountingNetworkRequest request)
        {
            this.RestartToolsServerOnCountingNetworkAsync(request, null);
        }
        
        public void RestartToolsServerOnCountingNetworkAsync(RestartToolsServerOnCountingNetworkRequest request, object userState)
        {
            if ((this.onBeginRestartToolsServerOnCountingNetworkDelegate == null))
            {
                this.onBeginRestartToolsServerOnCountingNetworkDelegate = new BeginOperationDelegate(this.OnBeginRestartToolsServerOnCountingNetwork);
            }
            if ((this.onEndRestartToolsServerOnCountingNetworkDelegate == null))
            {
                this.onEndRestartToolsServerOnCountingNetworkDelegate = new EndOperationDelegate(this.OnEndRestartToolsServerOnCountingNetwork);
            }
            if ((this.onRestartToolsServerOnCountingNetworkCompletedDelegate == null))
            {
                this.onRestartToolsServerOnCountingNetworkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRestartToolsServerOnCountingNetworkCompleted);
            }
            this.InvokeAsync(this.onBeginRestartToolsServerOnCountingNetworkDelegate, new object[] {
                        request}, this.onEndRestartToolsServerOnCountingNetworkDelegate, this.onRestartToolsServerOnCountingNetworkCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginStartCounterServer(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            StartCounterServerRequest request = ((StartCounterServerRequest)(inValues[0]));
            return this.BeginStartCounterServer(request, callback, asyncState);
        }
        
        private object[] OnEndStartCounterServer(System.IAsyncResult result)
        {
            StartCounterServerResponse retVal = this.EndStartCounterServer(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStartCounterServerCompleted(object state)
        {
            if ((this.StartCounterServerCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.StartCounterServerCompleted(this, new StartCounterServerCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StartCounterServerAsync(StartCounterServerRequest request)
        {
            this.StartCounterServerAsync(request, null);
        }
        
        public void StartCounterServerAsync(StartCounterServerRequest request, object userState)
        {
            if ((this.onBeginStartCounterServerDelegate == null))
            {
                this.onBeginStartCounterServerDelegate = new BeginOperationDelegate(this.OnBeginStartCounterServer);
            }
            if ((this.onEndStartCounterServerDelegate == null))
            {
                this.onEndStartCounterServerDelegate = new EndOperationDelegate(this.OnEndStartCounterServer);
            }
            if ((this.onStartCounterServerCompletedDelegate == null))
            {
                this.onStartCounterServerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStartCounterServerCompleted);
            }
            this.InvokeAsync(this.onBeginStartCounterServerDelegate, new object[] {
                        request}, this.onEndStartCounterServerDelegate, this.onStartCounterServerCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginRestartCounterServer(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            RestartCounterServerRequest request = ((RestartCounterServerRequest)(inValues[0]));
            return this.BeginRestartCounterServer(request, callback, asyncState);
        }
        
        private object[] OnEndRestartCounterServer(System.IAsyncResult result)
        {
            RestartCounterServerResponse retVal = this.EndRestartCounterServer(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRestartCounterServerCompleted(object state)
        {
            if ((this.RestartCounterServerCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RestartCounterServerCompleted(this, new RestartCounterServerCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RestartCounterServerAsync(RestartCounterServerRequest request)
        {
            this.RestartCounterServerAsync(request, null);
        }
        
        public void RestartCounterServerAsync(RestartCounterServerRequest request, object userState)
        {
            if ((this.onBeginRestartCounterServerDelegate == null))
            {
                this.onBeginRestartCounterServerDelegate = new BeginOperationDelegate(this.OnBeginRestartCounterServer);
            }
            if ((this.onEndRestartCounterServerDelegate == null))
            {
                this.onEndRestartCounterServerDelegate = new EndOperationDelegate(this.OnEndRestartCounterServer);
            }
            if ((this.onRestartCounterServerCompletedDelegate == null))
            {
                this.onRestartCounterServerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRestartCounterServerCompleted);
            }
            this.InvokeAsync(this.onBeginRestartCounterServerDelegate, new object[] {
                        request}, this.onEndRestartCounterServerDelegate, this.onRestartCounterServerCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginStopCounterServer(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            StopCounterServerRequest request = ((StopCounterServerRequest)(inValues[0]));
            return this.BeginStopCounterServer(request, callback, asyncState);
        }
        
        private object[] OnEndStopCounterServer(System.IAsyncResult result)
        {
            StopCounterServerResponse retVal = this.EndStopCounterServer(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStopCounterServerCompleted(object state)
        {
            if ((this.StopCounterServerCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.StopCounterServerCompleted(this, new StopCounterServerCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StopCounterServerAsync(StopCounterServerRequest request)
        {
            this.StopCounterServerAsync(request, null);
        }
        
        public void StopCounterServerAsync(StopCounterServerRequest request, object userState)
        {
            if ((this.onBeginStopCounterServerDelegate == null))
            {
                this.onBeginStopCounterServerDelegate = new BeginOperationDelegate(this.OnBeginStopCounterServer);
            }
            if ((this.onEndStopCounterServerDelegate == null))
            {
                this.onEndStopCounterServerDelegate = new EndOperationDelegate(this.OnEndStopCounterServer);
            }
            if ((this.onStopCounterServerCompletedDelegate == null))
            {
                this.onStopCounterServerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStopCounterServerCompleted);
            }
            this.InvokeAsync(this.onBeginStopCounterServerDelegate, new object[] {
                        request}, this.onEndStopCounterServerDelegate, this.onStopCounterServerCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginGetServiceLogList(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetServiceLogListRequest request = ((GetServiceLogListRequest)(inValues[0]));
            return this.BeginGetServiceLogList(request, callback, asyncState);
        }
        
        private object[] OnEndGetServiceLogList(System.IAsyncResult result)
        {
            GetServiceLogListResponse retVal = this.EndGetServiceLogList(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetServiceLogListCompleted(object state)
        {
            if ((this.GetServiceLogListCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetServiceLogListCompleted(this, new GetServiceLogListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetServiceLogListAsync(GetServiceLogListRequest request)
        {
            this.GetServiceLogListAsync(request, null);
        }
        
        public void GetServiceLogListAsync(GetServiceLogListRequest request, object userState)
        {
            if ((this.onBeginGetServiceLogListDelegate == null))
            {
                this.onBeginGetServiceLogListDelegate = new BeginOperationDelegate(this.OnBeginGetServiceLogList);
            }
            if ((this.onEndGetServiceLogListDelegate == null))
            {
                this.onEndGetServiceLogListDelegate = new EndOperationDelegate(this.OnEndGetServiceLogList);
            }
            if ((this.onGetServiceLogListCompletedDelegate == null))
            {
                this.onGetServiceLogListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetServiceLogListCompleted);
            }
            this.InvokeAsync(this.onBeginGetServiceLogListDelegate, new object[] {
                        request}, this.onEndGetServiceLogListDelegate, this.onGetServiceLogListCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginGetLogTypeList(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetLogTypeListRequest request = ((GetLogTypeListRequest)(inValues[0]));
            return this.BeginGetLogTypeList(request, callback, asyncState);
        }
        
        private object[] OnEndGetLogTypeList(System.IAsyncResult result)
        {
            GetLogTypeListResponse retVal = this.EndGetLogTypeList(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetLogTypeListCompleted(object state)
        {
            if ((this.GetLogTypeListCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetLogTypeListCompleted(this, new GetLogTypeListCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetLogTypeListAsync(GetLogTypeListRequest request)
        {
            this.GetLogTypeListAsync(request, null);
        }
        
        public void GetLogTypeListAsync(GetLogTypeListRequest request, object userState)
        {
            if ((this.onBeginGetLogTypeListDelegate == null))
            {
                this.onBeginGetLogTypeListDelegate = new BeginOperationDelegate(this.OnBeginGetLogTypeList);
            }
            if ((this.onEndGetLogTypeListDelegate == null))
            {
                this.onEndGetLogTypeListDelegate = new EndOperationDelegate(this.OnEndGetLogTypeList);
            }
            if ((this.onGetLogTypeListCompletedDelegate == null))
            {
                this.onGetLogTypeListCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetLogTypeListCompleted);
            }
            this.InvokeAsync(this.onBeginGetLogTypeListDelegate, new object[] {
                        request}, this.onEndGetLogTypeListDelegate, this.onGetLogTypeListCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginPrepareLogs(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            PrepareLogsRequest request = ((PrepareLogsRequest)(inValues[0]));
            return this.BeginPrepareLogs(request, callback, asyncState);
        }
        
        private object[] OnEndPrepareLogs(System.IAsyncResult result)
        {
            PrepareLogsResponse retVal = this.EndPrepareLogs(result);
            return new object[] {
                    retVal};
        }
        
        private void OnPrepareLogsCompleted(object state)
        {
            if ((this.PrepareLogsCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.PrepareLogsCompleted(this, new PrepareLogsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void PrepareLogsAsync(PrepareLogsRequest request)
        {
            this.PrepareLogsAsync(request, null);
        }
        
        public void PrepareLogsAsync(PrepareLogsRequest request, object userState)
        {
            if ((this.onBeginPrepareLogsDelegate == null))
            {
                this.onBeginPrepareLogsDelegate = new BeginOperationDelegate(this.OnBeginPrepareLogs);
            }
            if ((this.onEndPrepareLogsDelegate == null))
            {
                this.onEndPrepareLogsDelegate = new EndOperationDelegate(this.OnEndPrepareLogs);
            }
            if ((this.onPrepareLogsCompletedDelegate == null))
            {
                this.onPrepareLogsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPrepareLogsCompleted);
            }
            this.InvokeAsync(this.onBeginPrepareLogsDelegate, new object[] {
                        request}, this.onEndPrepareLogsDelegate, this.onPrepareLogsCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginGetLogs(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetLogsRequest request = ((GetLogsRequest)(inValues[0]));
            return this.BeginGetLogs(request, callback, asyncState);
        }
        
        private object[] OnEndGetLogs(System.IAsyncResult result)
        {
            GetLogsResponse retVal = this.EndGetLogs(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetLogsCompleted(object state)
        {
            if ((this.GetLogsCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetLogsCompleted(this, new GetLogsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetLogsAsync(GetLogsRequest request)
        {
            this.GetLogsAsync(request, null);
        }
        
        public void GetLogsAsync(GetLogsRequest request, object userState)
        {
            if ((this.onBeginGetLogsDelegate == null))
            {
                this.onBeginGetLogsDelegate = new BeginOperationDelegate(this.OnBeginGetLogs);
            }
            if ((this.onEndGetLogsDelegate == null))
            {
                this.onEndGetLogsDelegate = new EndOperationDelegate(this.OnEndGetLogs);
            }
            if ((this.onGetLogsCompletedDelegate == null))
            {
                this.onGetLogsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetLogsCompleted);
            }
            this.InvokeAsync(this.onBeginGetLogsDelegate, new object[] {
                        request}, this.onEndGetLogsDelegate, this.onGetLogsCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginGetErrorLog(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetErrorLogRequest request = ((GetErrorLogRequest)(inValues[0]));
            return this.BeginGetErrorLog(request, callback, asyncState);
        }
        
        private object[] OnEndGetErrorLog(System.IAsyncResult result)
        {
            GetErrorLogResponse retVal = this.EndGetErrorLog(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetErrorLogCompleted(object state)
        {
            if ((this.GetErrorLogCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetErrorLogCompleted(this, new GetErrorLogCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetErrorLogAsync(GetErrorLogRequest request)
        {
            this.GetErrorLogAsync(request, null);
        }
        
        public void GetErrorLogAsync(GetErrorLogRequest request, object userState)
        {
            if ((this.onBeginGetErrorLogDelegate == null))
            {
                this.onBeginGetErrorLogDelegate = new BeginOperationDelegate(this.OnBeginGetErrorLog);
            }
            if ((this.onEndGetErrorLogDelegate == null))
            {
                this.onEndGetErrorLogDelegate = new EndOperationDelegate(this.OnEndGetErrorLog);
            }
            if ((this.onGetErrorLogCompletedDelegate == null))
            {
                this.onGetErrorLogCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetErrorLogCompleted);
            }
            this.InvokeAsync(this.onBeginGetErrorLogDelegate, new object[] {
                        request}, this.onEndGetErrorLogDelegate, this.onGetErrorLogCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginGetListOfCountersOnNetwork(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetListOfCountersOnNetworkRequest request = ((GetListOfCountersOnNetworkRequest)(inValues[0]));
            return this.BeginGetListOfCountersOnNetwork(request, callback, asyncState);
        }
        
        private object[] OnEndGetListOfCountersOnNetwork(System.IAsyncResult result)
        {
            GetListOfCountersOnNetworkResponse retVal = this.EndGetListOfCountersOnNetwork(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetListOfCountersOnNetworkCompleted(object state)
        {
            if ((this.GetListOfCountersOnNetworkCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetListOfCountersOnNetworkCompleted(this, new GetListOfCountersOnNetworkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetListOfCountersOnNetworkAsync(GetListOfCountersOnNetworkRequest request)
        {
            this.GetListOfCountersOnNetworkAsync(request, null);
        }
        
        public void GetListOfCountersOnNetworkAsync(GetListOfCountersOnNetworkRequest request, object userState)
        {
            if ((this.onBeginGetListOfCountersOnNetworkDelegate == null))
            {
                this.onBeginGetListOfCountersOnNetworkDelegate = new BeginOperationDelegate(this.OnBeginGetListOfCountersOnNetwork);
            }
            if ((this.onEndGetListOfCountersOnNetworkDelegate == null))
            {
                this.onEndGetListOfCountersOnNetworkDelegate = new EndOperationDelegate(this.OnEndGetListOfCountersOnNetwork);
            }
            if ((this.onGetListOfCountersOnNetworkCompletedDelegate == null))
            {
                this.onGetListOfCountersOnNetworkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetListOfCountersOnNetworkCompleted);
            }
            this.InvokeAsync(this.onBeginGetListOfCountersOnNetworkDelegate, new object[] {
                        request}, this.onEndGetListOfCountersOnNetworkDelegate, this.onGetListOfCountersOnNetworkCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginGetListOfActions(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetListOfActionsRequest request = ((GetListOfActionsRequest)(inValues[0]));
            return this.BeginGetListOfActions(request, callback, asyncState);
        }
        
        private object[] OnEndGetListOfActions(System.IAsyncResult result)
        {
            GetListOfActionsResponse retVal = this.EndGetListOfActions(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetListOfActionsCompleted(object state)
        {
            if ((this.GetListOfActionsCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetListOfActionsCompleted(this, new GetListOfActionsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetListOfActionsAsync(GetListOfActionsRequest request)
        {
            this.GetListOfActionsAsync(request, null);
        }
        
        public void GetListOfActionsAsync(GetListOfActionsRequest request, object userState)
        {
            if ((this.onBeginGetListOfActionsDelegate == null))
            {
                this.onBeginGetListOfActionsDelegate = new BeginOperationDelegate(this.OnBeginGetListOfActions);
            }
            if ((this.onEndGetListOfActionsDelegate == null))
            {
                this.onEndGetListOfActionsDelegate = new EndOperationDelegate(this.OnEndGetListOfActions);
            }
            if ((this.onGetListOfActionsCompletedDelegate == null))
            {
                this.onGetListOfActionsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetListOfActionsCompleted);
            }
            this.InvokeAsync(this.onBeginGetListOfActionsDelegate, new object[] {
                        request}, this.onEndGetListOfActionsDelegate, this.onGetListOfActionsCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginGetStatus(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetStatusRequest request = ((GetStatusRequest)(inValues[0]));
            return this.BeginGetStatus(request, callback, asyncState);
        }
        
        private object[] OnEndGetStatus(System.IAsyncResult result)
        {
            GetStatusResponse retVal = this.EndGetStatus(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetStatusCompleted(object state)
        {
            if ((this.GetStatusCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetStatusCompleted(this, new GetStatusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetStatusAsync(GetStatusRequest request)
        {
            this.GetStatusAsync(request, null);
        }
        
        public void GetStatusAsync(GetStatusRequest request, object userState)
        {
            if ((this.onBeginGetStatusDelegate == null))
            {
                this.onBeginGetStatusDelegate = new BeginOperationDelegate(this.OnBeginGetStatus);
            }
            if ((this.onEndGetStatusDelegate == null))
            {
                this.onEndGetStatusDelegate = new EndOperationDelegate(this.OnEndGetStatus);
            }
            if ((this.onGetStatusCompletedDelegate == null))
            {
                this.onGetStatusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetStatusCompleted);
            }
            this.InvokeAsync(this.onBeginGetStatusDelegate, new object[] {
                        request}, this.onEndGetStatusDelegate, this.onGetStatusCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginGetVersionNumber(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetVersionNumberRequest request = ((GetVersionNumberRequest)(inValues[0]));
            return this.BeginGetVersionNumber(request, callback, asyncState);
        }
        
        private object[] OnEndGetVersionNumber(System.IAsyncResult result)
        {
            GetVersionNumberResponse retVal = this.EndGetVersionNumber(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetVersionNumberCompleted(object state)
        {
            if ((this.GetVersionNumberCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetVersionNumberCompleted(this, new GetVersionNumberCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetVersionNumberAsync(GetVersionNumberRequest request)
        {
            this.GetVersionNumberAsync(request, null);
        }
        
        public void GetVersionNumberAsync(GetVersionNumberRequest request, object userState)
        {
            if ((this.onBeginGetVersionNumberDelegate == null))
            {
                this.onBeginGetVersionNumberDelegate = new BeginOperationDelegate(this.OnBeginGetVersionNumber);
            }
            if ((this.onEndGetVersionNumberDelegate == null))
            {
                this.onEndGetVersionNumberDelegate = new EndOperationDelegate(this.OnEndGetVersionNumber);
            }
            if ((this.onGetVersionNumberCompletedDelegate == null))
            {
                this.onGetVersionNumberCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetVersionNumberCompleted);
            }
            this.InvokeAsync(this.onBeginGetVersionNumberDelegate, new object[] {
                        request}, this.onEndGetVersionNumberDelegate, this.onGetVersionNumberCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginStartSilverLightToolsSeverOnCountingNetwork(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            StartSilverLightToolsSeverOnCountingNetworkRequest request = ((StartSilverLightToolsSeverOnCountingNetworkRequest)(inValues[0]));
            return this.BeginStartSilverLightToolsSeverOnCountingNetwork(request, callback, asyncState);
        }
        
        private object[] OnEndStartSilverLightToolsSeverOnCountingNetwork(System.IAsyncResult result)
        {
            StartSilverLightToolsSeverOnCountingNetworkResponse retVal = this.EndStartSilverLightToolsSeverOnCountingNetwork(result);
            return new object[] {
                    retVal};
        }
        
        private void OnStartSilverLightToolsSeverOnCountingNetworkCompleted(object state)
        {
            if ((this.StartSilverLightToolsSeverOnCountingNetworkCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.StartSilverLightToolsSeverOnCountingNetworkCompleted(this, new StartSilverLightToolsSeverOnCountingNetworkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void StartSilverLightToolsSeverOnCountingNetworkAsync(StartSilverLightToolsSeverOnCountingNetworkRequest request)
        {
            this.StartSilverLightToolsSeverOnCountingNetworkAsync(request, null);
        }
        
        public void StartSilverLightToolsSeverOnCountingNetworkAsync(StartSilverLightToolsSeverOnCountingNetworkRequest request, object userState)
        {
            if ((this.onBeginStartSilverLightToolsSeverOnCountingNetworkDelegate == null))
            {
                this.onBeginStartSilverLightToolsSeverOnCountingNetworkDelegate = new BeginOperationDelegate(this.OnBeginStartSilverLightToolsSeverOnCountingNetwork);
            }
            if ((this.onEndStartSilverLightToolsSeverOnCountingNetworkDelegate == null))
            {
                this.onEndStartSilverLightToolsSeverOnCountingNetworkDelegate = new EndOperationDelegate(this.OnEndStartSilverLightToolsSeverOnCountingNetwork);
            }
            if ((this.onStartSilverLightToolsSeverOnCountingNetworkCompletedDelegate == null))
            {
                this.onStartSilverLightToolsSeverOnCountingNetworkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnStartSilverLightToolsSeverOnCountingNetworkCompleted);
            }
            this.InvokeAsync(this.onBeginStartSilverLightToolsSeverOnCountingNetworkDelegate, new object[] {
                        request}, this.onEndStartSilverLightToolsSeverOnCountingNetworkDelegate, this.onStartSilverLightToolsSeverOnCountingNetworkCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginAnySilverlightPortsFree(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            AnySilverlightPortsFreeRequest request = ((AnySilverlightPortsFreeRequest)(inValues[0]));
            return this.BeginAnySilverlightPortsFree(request, callback, asyncState);
        }
        
        private object[] OnEndAnySilverlightPortsFree(System.IAsyncResult result)
        {
            AnySilverlightPortsFreeResponse retVal = this.EndAnySilverlightPortsFree(result);
            return new object[] {
                    retVal};
        }
        
        private void OnAnySilverlightPortsFreeCompleted(object state)
        {
            if ((this.AnySilverlightPortsFreeCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.AnySilverlightPortsFreeCompleted(this, new AnySilverlightPortsFreeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AnySilverlightPortsFreeAsync(AnySilverlightPortsFreeRequest request)
        {
            this.AnySilverlightPortsFreeAsync(request, null);
        }
        
        public void AnySilverlightPortsFreeAsync(AnySilverlightPortsFreeRequest request, object userState)
        {
            if ((this.onBeginAnySilverlightPortsFreeDelegate == null))
            {
                this.onBeginAnySilverlightPortsFreeDelegate = new BeginOperationDelegate(this.OnBeginAnySilverlightPortsFree);
            }
            if ((this.onEndAnySilverlightPortsFreeDelegate == null))
            {
                this.onEndAnySilverlightPortsFreeDelegate = new EndOperationDelegate(this.OnEndAnySilverlightPortsFree);
            }
            if ((this.onAnySilverlightPortsFreeCompletedDelegate == null))
            {
                this.onAnySilverlightPortsFreeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAnySilverlightPortsFreeCompleted);
            }
            this.InvokeAsync(this.onBeginAnySilverlightPortsFreeDelegate, new object[] {
                        request}, this.onEndAnySilverlightPortsFreeDelegate, this.onAnySilverlightPortsFreeCompletedDelegate, userState);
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
        
        private System.IAsyncResult OnBeginEnableOutgoingConfig(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            EnableOutgoingConfigRequest request = ((EnableOutgoingConfigRequest)(inValues[0]));
            return this.BeginEnableOutgoingConfig(request, callback, asyncState);
        }
        
        private object[] OnEndEnableOutgoingConfig(System.IAsyncResult result)
        {
            EnableOutgoingConfigResponse retVal = this.EndEnableOutgoingConfig(result);
            return new object[] {
                    retVal};
        }
        
        private void OnEnableOutgoingConfigCompleted(object state)
        {
            if ((this.EnableOutgoingConfigCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.EnableOutgoingConfigCompleted(this, new EnableOutgoingConfigCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void EnableOutgoingConfigAsync(EnableOutgoingConfigRequest request)
        {
            this.EnableOutgoingConfigAsync(request, null);
        }
        
        public void EnableOutgoingConfigAsync(EnableOutgoingConfigRequest request, object userState)
        {
            if ((this.onBeginEnableOutgoingConfigDelegate == null))
            {
                this.onBeginEnableOutgoingConfigDelegate = new BeginOperationDelegate(this.OnBeginEnableOutgoingConfig);
            }
            if ((this.onEndEnableOutgoingConfigDelegate == null))
            {
                this.onEndEnableOutgoingConfigDelegate = new EndOperationDelegate(this.OnEndEnableOutgoingConfig);
            }
            if ((this.onEnableOutgoingConfigCompletedDelegate == null))
            {
                this.onEnableOutgoingConfigCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnEnableOutgoingConfigCompleted);
            }
            this.InvokeAsync(this.onBeginEnableOutgoingConfigDelegate, new object[] {
                        request}, this.onEndEnableOutgoingConfigDelegate, this.onEnableOutgoingConfigCompletedDelegate, userState);
        }
    }
}
