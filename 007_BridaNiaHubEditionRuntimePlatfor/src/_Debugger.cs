using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace BridaNia.HubEdition.RuntimePlatform {
    /// <summary>
    /// Client proxy of the Debugger web service (_debugger.asmx) as it runs on a peer node. Debugger
    /// declares no [WebService] or [SoapDocumentMethod], so it is served with the defaults: binding
    /// DebuggerSoap, namespace http://tempuri.org/, document/literal wrapped, SOAP action
    /// http://tempuri.org/&lt;method&gt;.
    /// </summary>
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [WebServiceBindingAttribute(Name = "DebuggerSoap", Namespace = "http://tempuri.org/")]
    public class _Debugger : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public _Debugger()

        {
            // No default address: Debugger.GetDebuggerWebService sets Url to the peer's
            // _debugger.asmx after construction.
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/SetHandleExceptionMode", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string SetHandleExceptionMode(string debugSessionToken, string mode)
        {
            // Argument names and order must match the web method's parameters (wrapped literal:
            // each becomes a child element of the request). results[0] holds the returned string.
            object[] results = this.Invoke("SetHandleExceptionMode", new object[] {
                        debugSessionToken,
                        mode});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/AddBreakpoints", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string AddBreakpoints(string debugSessionToken, string breakpointsIds)
        {
            object[] results = this.Invoke("AddBreakpoints", new object[] {
                        debugSessionToken,
                        breakpointsIds});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/RemoveBreakpoint", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string RemoveBreakpoint(string debugSessionToken, string breakpointId)
        {
            object[] results = this.Invoke("RemoveBreakpoint", new object[] {
                        debugSessionToken,
                        breakpointId});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/ClearBreakpoints", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ClearBreakpoints(string debugSessionToken)
        {
            object[] results = this.Invoke("ClearBreakpoints", new object[] {
                        debugSessionToken});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/SuspendAllThreads", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string SuspendAllThreads(string debugSessionToken)
        {
            object[] results = this.Invoke("SuspendAllThreads", new object[] {
                        debugSessionToken});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/ContinueThread", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ContinueThread(string debugSessionToken, string threadId)
        {
            object[] results = this.Invoke("ContinueThread", new object[] {
                        debugSessionToken,
                        threadId});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/Stop", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string Stop(string debugSessionToken, string threadId)
        {
            object[] results = this.Invoke("Stop", new object[] {
                        debugSessionToken,
                        threadId});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/RunTo", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string RunTo(string debugSessionToken, string threadId, string breakpointId)
        {
            object[] results = this.Invoke("RunTo", new object[] {
                        debugSessionToken,
                        threadId,
                        breakpointId});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/StepInto", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string StepInto(string debugSessionToken, string threadId)
        {
            object[] results = this.Invoke("StepInto", new object[] {
                        debugSessionToken,
                        threadId});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/StepOver", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string StepOver(string debugSessionToken, string threadId)
        {
            object[] results = this.Invoke("StepOver", new object[] {
                        debugSessionToken,
                        threadId});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/StepOut", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string StepOut(string debugSessionToken, string threadId)
        {
            object[] results = this.Invoke("StepOut", new object[] {
                        debugSessionToken,
                        threadId});
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/Evaluate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string Evaluate(string debugSessionToken, string threadId, string vars)
        {
            object[] results = this.Invoke("Evaluate", new object[] {
                        debugSessionToken,
                        threadId,
                        vars});
            return ((string)(results[0]));
        }
    }
}
