using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DorlaTia.BlackfinCore;
using CommsModel;
using System.Net.Sockets;
using System.IO;
using System.Collections.Generic;
namespace VelriBex.ConnectionRouterWCFService
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetClientAccessPolicy", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetClientAccessPolicyRequest
    {
        
        public GetClientAccessPolicyRequest()
        {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetClientAccessPolicyResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetClientAccessPolicyResponse
    {
        
        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream GetClientAccessPolicyResult;
        
        public GetClientAccessPolicyResponse()
        {
        }
        
        public GetClientAccessPolicyResponse(System.IO.Stream GetClientAccessPolicyResult)
        {
            this.GetClientAccessPolicyResult = GetClientAccessPolicyResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetCrossDomainPolicy", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCrossDomainPolicyRequest
    {
        
        public GetCrossDomainPolicyRequest()
        {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetCrossDomainPolicyResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetCrossDomainPolicyResponse
    {
        
        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.IO.Stream GetCrossDomainPolicyResult;
        
        public GetCrossDomainPolicyResponse()
        {
        }
        
        public GetCrossDomainPolicyResponse(System.IO.Stream GetCrossDomainPolicyResult)
        {
            this.GetCrossDomainPolicyResult = GetCrossDomainPolicyResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetClientAccessPolicyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetClientAccessPolicyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetClientAccessPolicyResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetClientAccessPolicyResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetCrossDomainPolicyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        
        private object[] results;
        
        public GetCrossDomainPolicyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
        {
            this.results = results;
        }
        
        public GetCrossDomainPolicyResponse Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetCrossDomainPolicyResponse)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PoliciesClient : System.ServiceModel.ClientBase<IPolicies>, IPolicies
    {
        
        private BeginOperationDelegate onBeginGetClientAccessPolicyDelegate;
        
        private EndOperationDelegate onEndGetClientAccessPolicyDelegate;
        
        private System.Threading.SendOrPostCallback onGetClientAccessPolicyCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetCrossDomainPolicyDelegate;
        
        private EndOperationDelegate onEndGetCrossDomainPolicyDelegate;
        
        private System.Threading.SendOrPostCallback onGetCrossDomainPolicyCompletedDelegate;
        
        public PoliciesClient()
        {
        }
        
        public PoliciesClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public PoliciesClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public PoliciesClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public PoliciesClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public event System.EventHandler<GetClientAccessPolicyCompletedEventArgs> GetClientAccessPolicyCompleted;
        
        public event System.EventHandler<GetCrossDomainPolicyCompletedEventArgs> GetCrossDomainPolicyCompleted;
        
        public GetClientAccessPolicyResponse GetClientAccessPolicy(GetClientAccessPolicyRequest request)
        {
            return base.Channel.GetClientAccessPolicy(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetClientAccessPolicy(GetClientAccessPolicyRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetClientAccessPolicy(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetClientAccessPolicyResponse EndGetClientAccessPolicy(System.IAsyncResult result)
        {
            return base.Channel.EndGetClientAccessPolicy(result);
        }
        
        private System.IAsyncResult OnBeginGetClientAccessPolicy(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetClientAccessPolicyRequest request = ((GetClientAccessPolicyRequest)(inValues[0]));
            return this.BeginGetClientAccessPolicy(request, callback, asyncState);
        }
        
        private object[] OnEndGetClientAccessPolicy(System.IAsyncResult result)
        {
            GetClientAccessPolicyResponse retVal = this.EndGetClientAccessPolicy(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetClientAccessPolicyCompleted(object state)
        {
            if ((this.GetClientAccessPolicyCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetClientAccessPolicyCompleted(this, new GetClientAccessPolicyCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetClientAccessPolicyAsync(GetClientAccessPolicyRequest request)
        {
            this.GetClientAccessPolicyAsync(request, null);
        }
        
        public void GetClientAccessPolicyAsync(GetClientAccessPolicyRequest request, object userState)
        {
            if ((this.onBeginGetClientAccessPolicyDelegate == null))
            {
                this.onBeginGetClientAccessPolicyDelegate = new BeginOperationDelegate(this.OnBeginGetClientAccessPolicy);
            }
            if ((this.onEndGetClientAccessPolicyDelegate == null))
            {
                this.onEndGetClientAccessPolicyDelegate = new EndOperationDelegate(this.OnEndGetClientAccessPolicy);
            }
            if ((this.onGetClientAccessPolicyCompletedDelegate == null))
            {
                this.onGetClientAccessPolicyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetClientAccessPolicyCompleted);
            }
            this.InvokeAsync(this.onBeginGetClientAccessPolicyDelegate, new object[] {
                        request}, this.onEndGetClientAccessPolicyDelegate, this.onGetClientAccessPolicyCompletedDelegate, userState);
        }
        
        public GetCrossDomainPolicyResponse GetCrossDomainPolicy(GetCrossDomainPolicyRequest request)
        {
            return base.Channel.GetCrossDomainPolicy(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCrossDomainPolicy(GetCrossDomainPolicyRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetCrossDomainPolicy(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetCrossDomainPolicyResponse EndGetCrossDomainPolicy(System.IAsyncResult result)
        {
            return base.Channel.EndGetCrossDomainPolicy(result);
        }
        
        private System.IAsyncResult OnBeginGetCrossDomainPolicy(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            GetCrossDomainPolicyRequest request = ((GetCrossDomainPolicyRequest)(inValues[0]));
            return this.BeginGetCrossDomainPolicy(request, callback, asyncState);
        }
        
        private object[] OnEndGetCrossDomainPolicy(System.IAsyncResult result)
        {
            GetCrossDomainPolicyResponse retVal = this.EndGetCrossDomainPolicy(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCrossDomainPolicyCompleted(object state)
        {
            if ((this.GetCrossDomainPolicyCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetCrossDomainPolicyCompleted(this, new GetCrossDomainPolicyCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCrossDomainPolicyAsync(GetCrossDomainPolicyRequest request)
        {
            this.GetCrossDomainPolicyAsync(request, null);
        }
        
        public void GetCrossDomainPolicyAsync(GetCrossDomainPolicyRequest request, object userState)
        {
            if ((this.onBeginGetCrossDomainPolicyDelegate == null))
            {
                this.onBeginGetCrossDomainPolicyDelegate = new BeginOperationDelegate(this.OnBeginGetCrossDomainPolicy);
            }
            if ((this.onEndGetCrossDomainPolicyDelegate == null))
            {
                this.onEndGetCrossDomainPolicyDelegate = new EndOperationDelegate(this.OnEndGetCrossDomainPolicy);
            }
            if ((this.onGetCrossDomainPolicyCompletedDelegate == null))
            {
                this.onGetCrossDomainPolicyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCrossDomainPolicyCompleted);
            }
            this.InvokeAsync(this.onBeginGetCrossDomainPolicyDelegate, new object[] {
                        request}, this.onEndGetCrossDomainPolicyDelegate, this.onGetCrossDomainPolicyCompletedDelegate, userState);
        }
    }
}
