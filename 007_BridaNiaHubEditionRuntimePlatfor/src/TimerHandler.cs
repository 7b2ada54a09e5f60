/*
 * SOAP client proxy for one remote ExecuteTimer operation, which takes a key and a timeout and
 * returns an int. ExecuteTimer blocks on Invoke. BeginExecuteTimer and EndExecuteTimer split the
 * same call for asynchronous use. Both paths read the int from the first element of the reply.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Security;
using System.Web.Services;
using System.Web.Services.Protocols;
using BridaNia.HubEdition.RuntimePlatform;

namespace BridaNia.HubEdition.RuntimePlatform {
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [WebServiceBindingAttribute(Name = "TimerHandlerSoap", Namespace = "http://tempuri.org/")]
    public class TimerHandler : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public static int DefaultTimerTimeout = 1200;
        public TimerHandler()

        {
            // The endpoint is fixed to one service path, over plain HTTP, on the host that
            // IISAdmin.GetHostName reports.
            this.Url = "http://" + IISAdmin.GetHostName() + "/eSpace/tenant1/timerhandler.asmx";
        }

        [SoapDocumentMethodAttribute("http://tempuri.org/ExecuteTimer", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public System.Int32 ExecuteTimer(string ssKey, System.Int32 timeout)
        {
            object[] results = this.Invoke("ExecuteTimer", new object[] {
                        ssKey,
                        timeout});
            // Invoke returns the reply values in order. Index 0 holds the return value, which is
            // unboxed here to Int32.
            return ((System.Int32)(results[0]));
        }

        public System.IAsyncResult BeginExecuteTimer(string ssKey, System.Int32 timeout, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("ExecuteTimer", new object[] {
                        ssKey,
                        timeout}, callback, asyncState);
        }

        public System.Int32 EndExecuteTimer(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Int32)(results[0]));
        }
    }
}
