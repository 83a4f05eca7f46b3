namespace calnorex.tse {
    using System.ComponentModel;
    using System.Configuration;
    using System.Data;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name="TsePublicV2Soap", Namespace="http://tsetmc.com/")]
    public class TsePublicV2 : SoapHttpClientProtocol {
        
        public TsePublicV2() {
            this.Url = ConfigurationManager.AppSettings["TsePublicV2"];
        }
        
        [SoapDocumentMethod("http://tsetmc.com/BestLimitOneIns", RequestNamespace="http://tsetmc.com/", ResponseNamespace="http://tsetmc.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public DataSet BestLimitOneIns(string UserName, string Password, long InsCode) {
            object[] results = this.Invoke("BestLimitOneIns", new object[] {
                        UserName,
                        Password,
                        InsCode});
            return ((DataSet)(results[0]));
        }
    }
}
