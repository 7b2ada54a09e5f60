namespace nunit_dashboard.WebServices.Dashboard.TestResult {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;

    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="TestResultSoap", Namespace="http://reg_dashboard/TestResult/")]
    public class TestResult : System.Web.Services.Protocols.SoapHttpClientProtocol {
        private System.Threading.SendOrPostCallback PublishNewTestResultOperationCompleted;
        
        private System.Threading.SendOrPostCallback PublishObtainedOutputOperationCompleted;
        
        private System.Threading.SendOrPostCallback BeginProcessingTestOperationCompleted;
        
        private System.Threading.SendOrPostCallback EndProcessingTestOperationCompleted;
        
        private System.Threading.SendOrPostCallback PublishObtainedMessagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback PublishObtainedOutputWithErrorOperationCompleted;
        
        private System.Threading.SendOrPostCallback PublishObtainedMessagesWithErrorOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public TestResult() {
            this.Url = "http://engineering.bridania.net/reg_dashboard/TestResult.asmx";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }

        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        /// <remarks/>
        public event PublishNewTestResultCompletedEventHandler PublishNewTestResultCompleted;
        
        /// <remarks/>
        public event PublishObtainedOutputCompletedEventHandler PublishObtainedOutputCompleted;

        /// <remarks/>
        public event BeginProcessingTestCompletedEventHandler BeginProcessingTestCompleted;
        
        /// <remarks/>
        public event EndProcessingTestCompletedEventHandler EndProcessingTestCompleted;
        
        /// <remarks/>
        public event PublishObtainedMessagesCompletedEventHandler PublishObtainedMessagesCompleted;
        
        /// <remarks/>
        public event PublishObtainedOutputWithErrorCompletedEventHandler PublishObtainedOutputWithErrorCompleted;
        
        /// <remarks/>
        public event PublishObtainedMessagesWithErrorCompletedEventHandler PublishObtainedMessagesWithErrorCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/TestResult/PublishNewTestResult", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("TestResultId")]
        public int PublishNewTestResult(int RunId, int InstanceId, string TestName, string TestKind, bool TestOk, string ResultDescription, int Milliseconds) {
            object[] results = this.Invoke("PublishNewTestResult", new object[] {
                        RunId,
                        InstanceId,
                        TestName,
                        TestKind,
                        TestOk,
                        ResultDescription,
                        Milliseconds});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPublishNewTestResult(int RunId, int InstanceId, string TestName, string TestKind, bool TestOk, string ResultDescription, int Milliseconds, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishNewTestResult", new object[] {
                        RunId,
                        InstanceId,
                        TestName,
                        TestKind,
                        TestOk,
                        ResultDescription,
                        Milliseconds}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndPublishNewTestResult(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void PublishNewTestResultAsync(int RunId, int InstanceId, string TestName, string TestKind, bool TestOk, string ResultDescription, int Milliseconds) {
            this.PublishNewTestResultAsync(RunId, InstanceId, TestName, TestKind, TestOk, ResultDescription, Milliseconds, null);
        }
        
        /// <remarks/>
        public void PublishNewTestResultAsync(int RunId, int InstanceId, string TestName, string TestKind, bool TestOk, string ResultDescription, int Milliseconds, object userState) {
            if ((this.PublishNewTestResultOperationCompleted == null)) {
                this.PublishNewTestResultOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPublishNewTestResultOperationCompleted);
            }
            this.InvokeAsync("PublishNewTestResult", new object[] {
                        RunId,
                        InstanceId,
                        TestName,
                        TestKind,
                        TestOk,
                        ResultDescription,
                        Milliseconds}, this.PublishNewTestResultOperationCompleted, userState);
        }
        
        private void OnPublishNewTestResultOperationCompleted(object arg) {
            if ((this.PublishNewTestResultCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PublishNewTestResultCompleted(this, new PublishNewTestResultCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/TestResult/PublishObtainedOutput", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void PublishObtainedOutput(int InstanceId, int TestResultId, string UnitName, string BrowserName, string Url, string Output) {
            this.Invoke("PublishObtainedOutput", new object[] {
                        InstanceId,
                        TestResultId,
                        UnitName,
                        BrowserName,
                        Url,
                        Output});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPublishObtainedOutput(int InstanceId, int TestResultId, string UnitName, string BrowserName, string Url, string Output, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishObtainedOutput", new object[] {
                        InstanceId,
                        TestResultId,
                        UnitName,
                        BrowserName,
                        Url,
                        Output}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndPublishObtainedOutput(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void PublishObtainedOutputAsync(int InstanceId, int TestResultId, string UnitName, string BrowserName, string Url, string Output) {
            this.PublishObtainedOutputAsync(InstanceId, TestResultId, UnitName, BrowserName, Url, Output, null);
        }
        
        /// <remarks/>
        public void PublishObtainedOutputAsync(int InstanceId, int TestResultId, string UnitName, string BrowserName, string Url, string Output, object userState) {
            if ((this.PublishObtainedOutputOperationCompleted == null)) {
                this.PublishObtainedOutputOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPublishObtainedOutputOperationCompleted);
            }
            this.InvokeAsync("PublishObtainedOutput", new object[] {
                        InstanceId,
                        TestResultId,
                        UnitName,
                        BrowserName,
                        Url,
                        Output}, this.PublishObtainedOutputOperationCompleted, userState);
        }
        
        private void OnPublishObtainedOutputOperationCompleted(object arg) {
            if ((this.PublishObtainedOutputCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PublishObtainedOutputCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/TestResult/BeginProcessingTest", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("TestResultId")]
        public int BeginProcessingTest(int RunId, int InstanceId, string TestName, string TestKind) {
            object[] results = this.Invoke("BeginProcessingTest", new object[] {
                        RunId,
                        InstanceId,
                        TestName,
                        TestKind});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginBeginProcessingTest(int RunId, int InstanceId, string TestName, string TestKind, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("BeginProcessingTest", new object[] {
                        RunId,
                        InstanceId,
                        TestName,
                        TestKind}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndBeginProcessingTest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void BeginProcessingTestAsync(int RunId, int InstanceId, string TestName, string TestKind) {
            this.BeginProcessingTestAsync(RunId, InstanceId, TestName, TestKind, null);
        }
        
        /// <remarks/>
        public void BeginProcessingTestAsync(int RunId, int InstanceId, string TestName, string TestKind, object userState) {
            if ((this.BeginProcessingTestOperationCompleted == null)) {
                this.BeginProcessingTestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnBeginProcessingTestOperationCompleted);
            }
            this.InvokeAsync("BeginProcessingTest", new object[] {
                        RunId,
                        InstanceId,
                        TestName,
                        TestKind}, this.BeginProcessingTestOperationCompleted, userState);
        }
        
        private void OnBeginProcessingTestOperationCompleted(object arg) {
            if ((this.BeginProcessingTestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.BeginProcessingTestCompleted(this, new BeginProcessingTestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/TestResult/EndProcessingTest", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void EndProcessingTest(int RunId, int InstanceId, string TestName, string TestKind, int Milliseconds) {
            this.Invoke("EndProcessingTest", new object[] {
                        RunId,
                        InstanceId,
                        TestName,
                        TestKind,
                        Milliseconds});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginEndProcessingTest(int RunId, int InstanceId, string TestName, string TestKind, int Milliseconds, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("EndProcessingTest", new object[] {
                        RunId,
                        InstanceId,
                        TestName,
                        TestKind,
                        Milliseconds}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndEndProcessingTest(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void EndProcessingTestAsync(int RunId, int InstanceId, string TestName, string TestKind, int Milliseconds) {
            this.EndProcessingTestAsync(RunId, InstanceId, TestName, TestKind, Milliseconds, null);
        }
        
        /// <remarks/>
        public void EndProcessingTestAsync(int RunId, int InstanceId, string TestName, string TestKind, int Milliseconds, object userState) {
            if ((this.EndProcessingTestOperationCompleted == null)) {
                this.EndProcessingTestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnEndProcessingTestOperationCompleted);
            }
            this.InvokeAsync("EndProcessingTest", new object[] {
                        RunId,
                        InstanceId,
                        TestName,
                        TestKind,
                        Milliseconds}, this.EndProcessingTestOperationCompleted, userState);
        }
        
        private void OnEndProcessingTestOperationCompleted(object arg) {
            if ((this.EndProcessingTestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.EndProcessingTestCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/TestResult/PublishObtainedMessages", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void PublishObtainedMessages(int InstanceId, int TestResultId, string UnitName, ObtainedMessage[] Messages) {
            this.Invoke("PublishObtainedMessages", new object[] {
                        InstanceId,
                        TestResultId,
                        UnitName,
                        Messages});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPublishObtainedMessages(int InstanceId, int TestResultId, string UnitName, ObtainedMessage[] Messages, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishObtainedMessages", new object[] {
                        InstanceId,
                        TestResultId,
                        UnitName,
                        Messages}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndPublishObtainedMessages(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void PublishObtainedMessagesAsync(int InstanceId, int TestResultId, string UnitName, ObtainedMessage[] Messages) {
            this.PublishObtainedMessagesAsync(InstanceId, TestResultId, UnitName, Messages, null);
        }
        
        /// <remarks/>
        public void PublishObtainedMessagesAsync(int InstanceId, int TestResultId, string UnitName, ObtainedMessage[] Messages, object userState) {
            if ((this.PublishObtainedMessagesOperationCompleted == null)) {
                this.PublishObtainedMessagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPublishObtainedMessagesOperationCompleted);
            }
            this.InvokeAsync("PublishObtainedMessages", new object[] {
                        InstanceId,
                        TestResultId,
                        UnitName,
                        Messages}, this.PublishObtainedMessagesOperationCompleted, userState);
        }
        
        private void OnPublishObtainedMessagesOperationCompleted(object arg) {
            if ((this.PublishObtainedMessagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PublishObtainedMessagesCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/TestResult/PublishObtainedOutputWithError", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void PublishObtainedOutputWithError(int InstanceId, int TestResultId, string UnitName, string BrowserName, string Url, string ErrorMessage) {
            this.Invoke("PublishObtainedOutputWithError", new object[] {
                        InstanceId,
                        TestResultId,
                        UnitName,
                        BrowserName,
                        Url,
                        ErrorMessage});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPublishObtainedOutputWithError(int InstanceId, int TestResultId, string UnitName, string BrowserName, string Url, string ErrorMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishObtainedOutputWithError", new object[] {
                        InstanceId,
                        TestResultId,
                        UnitName,
                        BrowserName,
                        Url,
                        ErrorMessage}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndPublishObtainedOutputWithError(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void PublishObtainedOutputWithErrorAsync(int InstanceId, int TestResultId, string UnitName, string BrowserName, string Url, string ErrorMessage) {
            this.PublishObtainedOutputWithErrorAsync(InstanceId, TestResultId, UnitName, BrowserName, Url, ErrorMessage, null);
        }
        
        /// <remarks/>
        public void PublishObtainedOutputWithErrorAsync(int InstanceId, int TestResultId, string UnitName, string BrowserName, string Url, string ErrorMessage, object userState) {
            if ((this.PublishObtainedOutputWithErrorOperationCompleted == null)) {
                this.PublishObtainedOutputWithErrorOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPublishObtainedOutputWithErrorOperationCompleted);
            }
            this.InvokeAsync("PublishObtainedOutputWithError", new object[] {
                        InstanceId,
                        TestResultId,
                        UnitName,
                        BrowserName,
                        Url,
                        ErrorMessage}, this.PublishObtainedOutputWithErrorOperationCompleted, userState);
        }
        
        private void OnPublishObtainedOutputWithErrorOperationCompleted(object arg) {
            if ((this.PublishObtainedOutputWithErrorCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PublishObtainedOutputWithErrorCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/TestResult/PublishObtainedMessagesWithError", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void PublishObtainedMessagesWithError(int InstanceId, int TestResultId, string UnitName, string ErrorMessage) {
            this.Invoke("PublishObtainedMessagesWithError", new object[] {
                        InstanceId,
                        TestResultId,
                        UnitName,
                        ErrorMessage});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPublishObtainedMessagesWithError(int InstanceId, int TestResultId, string UnitName, string ErrorMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishObtainedMessagesWithError", new object[] {
                        InstanceId,
                        TestResultId,
                        UnitName,
                        ErrorMessage}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndPublishObtainedMessagesWithError(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void PublishObtainedMessagesWithErrorAsync(int InstanceId, int TestResultId, string UnitName, string ErrorMessage) {
            this.PublishObtainedMessagesWithErrorAsync(InstanceId, TestResultId, UnitName, ErrorMessage, null);
        }
        
        /// <remarks/>
        public void PublishObtainedMessagesWithErrorAsync(int InstanceId, int TestResultId, string UnitName, string ErrorMessage, object userState) {
            if ((this.PublishObtainedMessagesWithErrorOperationCompleted == null)) {
                this.PublishObtainedMessagesWithErrorOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPublishObtainedMessagesWithErrorOperationCompleted);
            }
            this.InvokeAsync("PublishObtainedMessagesWithError", new object[] {
                        InstanceId,
                        TestResultId,
                        UnitName,
                        ErrorMessage}, this.PublishObtainedMessagesWithErrorOperationCompleted, userState);
        }
        
        private void OnPublishObtainedMessagesWithErrorOperationCompleted(object arg) {
            if ((this.PublishObtainedMessagesWithErrorCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PublishObtainedMessagesWithErrorCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }

        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.bridania.com")]
    public class ObtainedMessage {
        private int idField;
        
        private int obtainedMessageSetIdField;
        
        private int orderField;
        
        private string typeField;
        
        private string messageField;
        
        private string detailField;
        
        private string moduleField;

        /// <remarks/>
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        /// <remarks/>
        public int ObtainedMessageSetId {
            get {
                return this.obtainedMessageSetIdField;
            }
            set {
                this.obtainedMessageSetIdField = value;
            }
        }

        /// <remarks/>
        public int Order {
            get {
                return this.orderField;
            }
            set {
                this.orderField = value;
            }
        }

        /// <remarks/>
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }

        /// <remarks/>
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }

        /// <remarks/>
        public string Detail {
            get {
                return this.detailField;
            }
            set {
                this.detailField = value;
            }
        }

        /// <remarks/>
        public string Module {
            get {
                return this.moduleField;
            }
            set {
                this.moduleField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void PublishNewTestResultCompletedEventHandler(object sender, PublishNewTestResultCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class PublishNewTestResultCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal PublishNewTestResultCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void PublishObtainedOutputCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void BeginProcessingTestCompletedEventHandler(object sender, BeginProcessingTestCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class BeginProcessingTestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal BeginProcessingTestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void EndProcessingTestCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void PublishObtainedMessagesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void PublishObtainedOutputWithErrorCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void PublishObtainedMessagesWithErrorCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
