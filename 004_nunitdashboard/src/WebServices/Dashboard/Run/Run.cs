namespace nunit_dashboard.WebServices.Dashboard.Run
{

    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RunSoap", Namespace="http://reg_dashboard/Run/")]
    public class Run : System.Web.Services.Protocols.SoapHttpClientProtocol {

        private System.Threading.SendOrPostCallback GetRunIdOperationCompleted;

        private System.Threading.SendOrPostCallback PublishBaseOmlReportOperationCompleted;

        private System.Threading.SendOrPostCallback PublishBuildReportOperationCompleted;

        private System.Threading.SendOrPostCallback GetInstanceIdOperationCompleted;

        private System.Threading.SendOrPostCallback PublishUnitTestsReportOperationCompleted;

        private System.Threading.SendOrPostCallback PublishInstallationReportOperationCompleted;

        private System.Threading.SendOrPostCallback PublishBuildBinaryOperationCompleted;

        private System.Threading.SendOrPostCallback RequestReportIdOperationCompleted;

        private System.Threading.SendOrPostCallback GetCurrentRunIdOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

        public Run() {
            this.Url = "http://engineering.bridania.net/reg_dashboard/Run.asmx";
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
        
        public event GetRunIdCompletedEventHandler GetRunIdCompleted;
        
        public event PublishBaseOmlReportCompletedEventHandler PublishBaseOmlReportCompleted;

        public event PublishBuildReportCompletedEventHandler PublishBuildReportCompleted;

        public event GetInstanceIdCompletedEventHandler GetInstanceIdCompleted;
        
        public event PublishUnitTestsReportCompletedEventHandler PublishUnitTestsReportCompleted;
        
        public event PublishInstallationReportCompletedEventHandler PublishInstallationReportCompleted;

        public event PublishBuildBinaryCompletedEventHandler PublishBuildBinaryCompleted;
        
        public event RequestReportIdCompletedEventHandler RequestReportIdCompleted;

        public event GetCurrentRunIdCompletedEventHandler GetCurrentRunIdCompleted;        
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/Run/GetRunId", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("RunId")]
        public int GetRunId(string InstanceName, string InstanceBranch, System.DateTime HSVersion, System.DateTime SSVersion, System.DateTime ISVersion, System.DateTime SCVersion, bool IsFull, out int InstanceId) {
            object[] results = this.Invoke("GetRunId", new object[] {
                        InstanceName,
                        InstanceBranch,
                        HSVersion,
                        SSVersion,
                        ISVersion,
                        SCVersion,
                        IsFull});
            InstanceId = ((int)(results[1]));
            return ((int)(results[0]));
        }

        public System.IAsyncResult BeginGetRunId(string InstanceName, string InstanceBranch, System.DateTime HSVersion, System.DateTime SSVersion, System.DateTime ISVersion, System.DateTime SCVersion, bool IsFull, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetRunId", new object[] {
                        InstanceName,
                        InstanceBranch,
                        HSVersion,
                        SSVersion,
                        ISVersion,
                        SCVersion,
                        IsFull}, callback, asyncState);
        }

        public int EndGetRunId(System.IAsyncResult asyncResult, out int InstanceId) {
            object[] results = this.EndInvoke(asyncResult);
            InstanceId = ((int)(results[1]));
            return ((int)(results[0]));
        }

        public void GetRunIdAsync(string InstanceName, string InstanceBranch, System.DateTime HSVersion, System.DateTime SSVersion, System.DateTime ISVersion, System.DateTime SCVersion, bool IsFull) {
            this.GetRunIdAsync(InstanceName, InstanceBranch, HSVersion, SSVersion, ISVersion, SCVersion, IsFull, null);
        }

        public void GetRunIdAsync(string InstanceName, string InstanceBranch, System.DateTime HSVersion, System.DateTime SSVersion, System.DateTime ISVersion, System.DateTime SCVersion, bool IsFull, object userState) {
            if ((this.GetRunIdOperationCompleted == null)) {
                this.GetRunIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRunIdOperationCompleted);
            }

            this.InvokeAsync("GetRunId", new object[] {
                        InstanceName,
                        InstanceBranch,
                        HSVersion,
                        SSVersion,
                        ISVersion,
                        SCVersion,
                        IsFull}, this.GetRunIdOperationCompleted, userState);
        }
        
        private void OnGetRunIdOperationCompleted(object arg) {
            if ((this.GetRunIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRunIdCompleted(this, new GetRunIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/Run/PublishBaseOmlReport", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void PublishBaseOmlReport(int RunId, int ReportId, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] ReportData, int Errors, int Warnings) {
            this.Invoke("PublishBaseOmlReport", new object[] {
                        RunId,
                        ReportId,
                        ReportData,
                        Errors,
                        Warnings});
        }
        
        public System.IAsyncResult BeginPublishBaseOmlReport(int RunId, int ReportId, byte[] ReportData, int Errors, int Warnings, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishBaseOmlReport", new object[] {
                        RunId,
                        ReportId,
                        ReportData,
                        Errors,
                        Warnings}, callback, asyncState);
        }
        
        public void EndPublishBaseOmlReport(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void PublishBaseOmlReportAsync(int RunId, int ReportId, byte[] ReportData, int Errors, int Warnings) {
            this.PublishBaseOmlReportAsync(RunId, ReportId, ReportData, Errors, Warnings, null);
        }
        
        public void PublishBaseOmlReportAsync(int RunId, int ReportId, byte[] ReportData, int Errors, int Warnings, object userState) {
            if ((this.PublishBaseOmlReportOperationCompleted == null)) {
                this.PublishBaseOmlReportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPublishBaseOmlReportOperationCompleted);
            }
            this.InvokeAsync("PublishBaseOmlReport", new object[] {
                        RunId,
                        ReportId,
                        ReportData,
                        Errors,
                        Warnings}, this.PublishBaseOmlReportOperationCompleted, userState);
        }
        
        private void OnPublishBaseOmlReportOperationCompleted(object arg) {
            if ((this.PublishBaseOmlReportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PublishBaseOmlReportCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/Run/PublishBuildReport", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void PublishBuildReport(int RunId, int ReportId, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] ReportData, int Errors, int Warnings) {
            this.Invoke("PublishBuildReport", new object[] {
                        RunId,
                        ReportId,
                        ReportData,
                        Errors,
                        Warnings});
        }
        
        public System.IAsyncResult BeginPublishBuildReport(int RunId, int ReportId, byte[] ReportData, int Errors, int Warnings, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishBuildReport", new object[] {
                        RunId,
                        ReportId,
                        ReportData,
                        Errors,
                        Warnings}, callback, asyncState);
        }
        
        public void EndPublishBuildReport(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void PublishBuildReportAsync(int RunId, int ReportId, byte[] ReportData, int Errors, int Warnings) {
            this.PublishBuildReportAsync(RunId, ReportId, ReportData, Errors, Warnings, null);
        }
        
        public void PublishBuildReportAsync(int RunId, int ReportId, byte[] ReportData, int Errors, int Warnings, object userState) {
            if ((this.PublishBuildReportOperationCompleted == null)) {
                this.PublishBuildReportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPublishBuildReportOperationCompleted);
            }
            this.InvokeAsync("PublishBuildReport", new object[] {
                        RunId,
                        ReportId,
                        ReportData,
                        Errors,
                        Warnings}, this.PublishBuildReportOperationCompleted, userState);
        }
        
        private void OnPublishBuildReportOperationCompleted(object arg) {
            if ((this.PublishBuildReportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PublishBuildReportCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/Run/GetInstanceId", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("InstanceId")]
        public int GetInstanceId(string InstanceName, string InstanceBranch) {
            object[] results = this.Invoke("GetInstanceId", new object[] {
                        InstanceName,
                        InstanceBranch});
            return ((int)(results[0]));
        }

        public System.IAsyncResult BeginGetInstanceId(string InstanceName, string InstanceBranch, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetInstanceId", new object[] {
                        InstanceName,
                        InstanceBranch}, callback, asyncState);
        }

        public int EndGetInstanceId(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }

        public void GetInstanceIdAsync(string InstanceName, string InstanceBranch) {
            this.GetInstanceIdAsync(InstanceName, InstanceBranch, null);
        }

        public void GetInstanceIdAsync(string InstanceName, string InstanceBranch, object userState) {
            if ((this.GetInstanceIdOperationCompleted == null)) {
                this.GetInstanceIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetInstanceIdOperationCompleted);
            }
            this.InvokeAsync("GetInstanceId", new object[] {
                        InstanceName,
                        InstanceBranch}, this.GetInstanceIdOperationCompleted, userState);
        }

        private void OnGetInstanceIdOperationCompleted(object arg) {
            if ((this.GetInstanceIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetInstanceIdCompleted(this, new GetInstanceIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/Run/PublishUnitTestsReport", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void PublishUnitTestsReport(int RunId, int ReportId, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] ReportData, int Errors, int Warnings) {
            this.Invoke("PublishUnitTestsReport", new object[] {
                        RunId,
                        ReportId,
                        ReportData,
                        Errors,
                        Warnings});
        }
        
        public System.IAsyncResult BeginPublishUnitTestsReport(int RunId, int ReportId, byte[] ReportData, int Errors, int Warnings, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishUnitTestsReport", new object[] {
                        RunId,
                        ReportId,
                        ReportData,
                        Errors,
                        Warnings}, callback, asyncState);
        }
        
        public void EndPublishUnitTestsReport(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void PublishUnitTestsReportAsync(int RunId, int ReportId, byte[] ReportData, int Errors, int Warnings) {
            this.PublishUnitTestsReportAsync(RunId, ReportId, ReportData, Errors, Warnings, null);
        }
        
        public void PublishUnitTestsReportAsync(int RunId, int ReportId, byte[] ReportData, int Errors, int Warnings, object userState) {
            if ((this.PublishUnitTestsReportOperationCompleted == null)) {
                this.PublishUnitTestsReportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPublishUnitTestsReportOperationCompleted);
            }
            this.InvokeAsync("PublishUnitTestsReport", new object[] {
                        RunId,
                        ReportId,
                        ReportData,
                        Errors,
                        Warnings}, this.PublishUnitTestsReportOperationCompleted, userState);
        }
        
        private void OnPublishUnitTestsReportOperationCompleted(object arg) {
            if ((this.PublishUnitTestsReportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PublishUnitTestsReportCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/Run/PublishInstallationReport", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void PublishInstallationReport(int RunId, int ReportId, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] ReportData, int Errors, int Warnings) {
            this.Invoke("PublishInstallationReport", new object[] {
                        RunId,
                        ReportId,
                        ReportData,
                        Errors,
                        Warnings});
        }
        
        public System.IAsyncResult BeginPublishInstallationReport(int RunId, int ReportId, byte[] ReportData, int Errors, int Warnings, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishInstallationReport", new object[] {
                        RunId,
                        ReportId,
                        ReportData,
                        Errors,
                        Warnings}, callback, asyncState);
        }
        
        public void EndPublishInstallationReport(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void PublishInstallationReportAsync(int RunId, int ReportId, byte[] ReportData, int Errors, int Warnings) {
            this.PublishInstallationReportAsync(RunId, ReportId, ReportData, Errors, Warnings, null);
        }
        
        public void PublishInstallationReportAsync(int RunId, int ReportId, byte[] ReportData, int Errors, int Warnings, object userState) {
            if ((this.PublishInstallationReportOperationCompleted == null)) {
                this.PublishInstallationReportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPublishInstallationReportOperationCompleted);
            }
            this.InvokeAsync("PublishInstallationReport", new object[] {
                        RunId,
                        ReportId,
                        ReportData,
                        Errors,
                        Warnings}, this.PublishInstallationReportOperationCompleted, userState);
        }
        
        private void OnPublishInstallationReportOperationCompleted(object arg) {
            if ((this.PublishInstallationReportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PublishInstallationReportCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/Run/PublishBuildBinary", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void PublishBuildBinary(string Component, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] Binary, string FileName, System.DateTime BuildDate, string BranchName) {
            this.Invoke("PublishBuildBinary", new object[] {
                        Component,
                        Binary,
                        FileName,
                        BuildDate,
                        BranchName});
        }

        public System.IAsyncResult BeginPublishBuildBinary(string Component, byte[] Binary, string FileName, System.DateTime BuildDate, string BranchName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishBuildBinary", new object[] {
                        Component,
                        Binary,
                        FileName,
                        BuildDate,
                        BranchName}, callback, asyncState);
        }
        
        public void EndPublishBuildBinary(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void PublishBuildBinaryAsync(string Component, byte[] Binary, string FileName, System.DateTime BuildDate, string BranchName) {
            this.PublishBuildBinaryAsync(Component, Binary, FileName, BuildDate, BranchName, null);
        }
        
        public void PublishBuildBinaryAsync(string Component, byte[] Binary, string FileName, System.DateTime BuildDate, string BranchName, object userState) {
            if ((this.PublishBuildBinaryOperationCompleted == null)) {
                this.PublishBuildBinaryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPublishBuildBinaryOperationCompleted);
            }
            this.InvokeAsync("PublishBuildBinary", new object[] {
                        Component,
                        Binary,
                        FileName,
                        BuildDate,
                        BranchName}, this.PublishBuildBinaryOperationCompleted, userState);
        }
        
        private void OnPublishBuildBinaryOperationCompleted(object arg) {
            if ((this.PublishBuildBinaryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PublishBuildBinaryCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/Run/RequestReportId", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ReportId")]
        public int RequestReportId() {
            object[] results = this.Invoke("RequestReportId", new object[0]);
            return ((int)(results[0]));
        }

        public System.IAsyncResult BeginRequestReportId(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RequestReportId", new object[0], callback, asyncState);
        }

        public int EndRequestReportId(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }

        public void RequestReportIdAsync() {
            this.RequestReportIdAsync(null);
        }

        public void RequestReportIdAsync(object userState) {
            if ((this.RequestReportIdOperationCompleted == null)) {
                this.RequestReportIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestReportIdOperationCompleted);
            }
            this.InvokeAsync("RequestReportId", new object[0], this.RequestReportIdOperationCompleted, userState);
        }

        private void OnRequestReportIdOperationCompleted(object arg) {
            if ((this.RequestReportIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestReportIdCompleted(this, new RequestReportIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/Run/GetCurrentRunId", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("RunId")]
        public int GetCurrentRunId(string InstanceName, out int InstanceId) {
            object[] results = this.Invoke("GetCurrentRunId", new object[] {
                        InstanceName});
            InstanceId = ((int)(results[1]));
            return ((int)(results[0]));
        }

        public System.IAsyncResult BeginGetCurrentRunId(string InstanceName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetCurrentRunId", new object[] {
                        InstanceName}, callback, asyncState);
        }

        public int EndGetCurrentRunId(System.IAsyncResult asyncResult, out int InstanceId) {
            object[] results = this.EndInvoke(asyncResult);
            InstanceId = ((int)(results[1]));
            return ((int)(results[0]));
        }

        public void GetCurrentRunIdAsync(string InstanceName) {
            this.GetCurrentRunIdAsync(InstanceName, null);
        }

        public void GetCurrentRunIdAsync(string InstanceName, object userState) {
            if ((this.GetCurrentRunIdOperationCompleted == null)) {
                this.GetCurrentRunIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCurrentRunIdOperationCompleted);
            }
            this.InvokeAsync("GetCurrentRunId", new object[] {
                        InstanceName}, this.GetCurrentRunIdOperationCompleted, userState);
        }

        private void OnGetCurrentRunIdOperationCompleted(object arg) {
            if ((this.GetCurrentRunIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCurrentRunIdCompleted(this, new GetCurrentRunIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void GetRunIdCompletedEventHandler(object sender, GetRunIdCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetRunIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetRunIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
        
        public int InstanceId {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[1]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void PublishBaseOmlReportCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void PublishBuildReportCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void GetInstanceIdCompletedEventHandler(object sender, GetInstanceIdCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetInstanceIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetInstanceIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void PublishUnitTestsReportCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void PublishInstallationReportCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void PublishBuildBinaryCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void RequestReportIdCompletedEventHandler(object sender, RequestReportIdCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class RequestReportIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RequestReportIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void GetCurrentRunIdCompletedEventHandler(object sender, GetCurrentRunIdCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetCurrentRunIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetCurrentRunIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
        
        public int InstanceId {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[1]));
            }
        }
    }
}
