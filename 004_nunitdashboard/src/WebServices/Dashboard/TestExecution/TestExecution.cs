namespace nunit_dashboard.WebServices.Dashboard.TestExecution {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="TestExecutionSoap", Namespace="http://reg_dashboard/TestExecution/")]
    public class TestExecution : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public TestExecution() {
            this.Url = "http://engineering.bridania.net/reg_dashboard/TestExecution.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://reg_dashboard/TestExecution/GetTestsDisabledBulk", RequestNamespace="http://www.bridania.com", ResponseNamespace="http://www.bridania.com", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TestExecutionInfo[] GetTestsDisabledBulk(string InstanceName, string TestKind) {
            object[] results = this.Invoke("GetTestsDisabledBulk", new object[] {
                        InstanceName,
                        TestKind});
            return ((TestExecutionInfo[])(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.bridania.com")]
    public class TestExecutionInfo {
        private string nameField;
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
