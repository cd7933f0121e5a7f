namespace VelriBex.ConnectionRouterWCFService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ConnectionRouterWCF", Name="StatusItem")]
    [System.SerializableAttribute()]
    public class StatusItem : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ConnectionRouterPortField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int TotalConnectedMasterCountersField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int TotalNumberConnectedOutGoingConnectionField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int TotalNumberOfToolServerRunningField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int TotalNumberOfToolsConnectedField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int TotalServerField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int TotalServerRunningField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ConnectionRouterPort {
            get {
                return this.ConnectionRouterPortField;
            }
            set {
                if ((object.ReferenceEquals(this.ConnectionRouterPortField, value) != true)) {
                    this.ConnectionRouterPortField = value;
                    this.RaisePropertyChanged("ConnectionRouterPort");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TotalConnectedMasterCounters {
            get {
                return this.TotalConnectedMasterCountersField;
            }
            set {
                if ((this.TotalConnectedMasterCountersField.Equals(value) != true)) {
                    this.TotalConnectedMasterCountersField = value;
                    this.RaisePropertyChanged("TotalConnectedMasterCounters");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TotalNumberConnectedOutGoingConnection {
            get {
                return this.TotalNumberConnectedOutGoingConnectionField;
            }
            set {
                if ((this.TotalNumberConnectedOutGoingConnectionField.Equals(value) != true)) {
                    this.TotalNumberConnectedOutGoingConnectionField = value;
                    this.RaisePropertyChanged("TotalNumberConnectedOutGoingConnection");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TotalNumberOfToolServerRunning {
            get {
                return this.TotalNumberOfToolServerRunningField;
            }
            set {
                if ((this.TotalNumberOfToolServerRunningField.Equals(value) != true)) {
                    this.TotalNumberOfToolServerRunningField = value;
                    this.RaisePropertyChanged("TotalNumberOfToolServerRunning");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TotalNumberOfToolsConnected {
            get {
                return this.TotalNumberOfToolsConnectedField;
            }
            set {
                if ((this.TotalNumberOfToolsConnectedField.Equals(value) != true)) {
                    this.TotalNumberOfToolsConnectedField = value;
                    this.RaisePropertyChanged("TotalNumberOfToolsConnected");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TotalServer {
            get {
                return this.TotalServerField;
            }
            set {
                if ((this.TotalServerField.Equals(value) != true)) {
                    this.TotalServerField = value;
                    this.RaisePropertyChanged("TotalServer");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TotalServerRunning {
            get {
                return this.TotalServerRunningField;
            }
            set {
                if ((this.TotalServerRunningField.Equals(value) != true)) {
                    this.TotalServerRunningField = value;
                    this.RaisePropertyChanged("TotalServerRunning");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}


namespace VelriBex.ConnectionRouterWCFService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCountingNetworkDetailsWithIndex", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCountingNetworkDetailsWithIndexRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string counterServerID;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int indexStart;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public int indexEnd;
        
        public GetCountingNetworkDetailsWithIndexRequest() {
        }
        
        public GetCountingNetworkDetailsWithIndexRequest(string counterServerID, int indexStart, int indexEnd) {
            this.counterServerID = counterServerID;
            this.indexStart = indexStart;
            this.indexEnd = indexEnd;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PrepareLogs", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class PrepareLogsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Nullable<int> LogTypeId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public System.Nullable<int> ServiceTypeID;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public System.DateTime startDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public System.DateTime endDate;
        
        public PrepareLogsRequest() {
        }
        
        public PrepareLogsRequest(System.Nullable<int> LogTypeId, System.Nullable<int> ServiceTypeID, System.DateTime startDate, System.DateTime endDate) {
            this.LogTypeId = LogTypeId;
            this.ServiceTypeID = ServiceTypeID;
            this.startDate = startDate;
            this.endDate = endDate;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogs", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetLogsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int startIndex;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int numResults;
        
        public GetLogsRequest() {
        }
        
        public GetLogsRequest(int startIndex, int numResults) {
            this.startIndex = startIndex;
            this.numResults = numResults;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetErrorLog", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetErrorLogRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string id;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string counterNetworkID;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string IPAddress;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public int start;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public int end;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 5)]
        public int NumberOfEntrys;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=6)]
        public bool fullLog;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=7)]
        public int lastestIndex;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=8)]
        public int earlistIndex;
        
        public GetErrorLogRequest() {
        }
        
        public GetErrorLogRequest(string id, string counterNetworkID, string IPAddress, int start, int end, int NumberOfEntrys, bool fullLog, int lastestIndex, int earlistIndex) {
            this.id = id;
            this.counterNetworkID = counterNetworkID;
            this.IPAddress = IPAddress;
            this.start = start;
            this.end = end;
            this.NumberOfEntrys = NumberOfEntrys;
            this.fullLog = fullLog;
            this.lastestIndex = lastestIndex;
            this.earlistIndex = earlistIndex;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetErrorLogResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetErrorLogResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public VelriBex.ConnectionRouterWCFService.CounterLog[] GetErrorLogResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int start;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public int end;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public int lastestIndex;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public int earlistIndex;
        
        public GetErrorLogResponse() {
        }
        
        public GetErrorLogResponse(VelriBex.ConnectionRouterWCFService.CounterLog[] GetErrorLogResult, int start, int end, int lastestIndex, int earlistIndex) {
            this.GetErrorLogResult = GetErrorLogResult;
            this.start = start;
            this.end = end;
            this.lastestIndex = lastestIndex;
            this.earlistIndex = earlistIndex;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetListOfCountersOnNetwork", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetListOfCountersOnNetworkRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string id;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string counterNetworkID;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string IPAddress;
        
        public GetListOfCountersOnNetworkRequest() {
        }
        
        public GetListOfCountersOnNetworkRequest(string id, string counterNetworkID, string IPAddress) {
            this.id = id;
            this.counterNetworkID = counterNetworkID;
            this.IPAddress = IPAddress;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetListOfActionsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetListOfActionsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Collections.Generic.Queue<VelriBex.ConnectionRouterWCFService.LogItem> GetListOfActionsResult;
        
        public GetListOfActionsResponse() {
        }
        
        public GetListOfActionsResponse(System.Collections.Generic.Queue<VelriBex.ConnectionRouterWCFService.LogItem> GetListOfActionsResult) {
            this.GetListOfActionsResult = GetListOfActionsResult;
        }
    }
}
