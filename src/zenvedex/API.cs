namespace calnorex.zenvedex {
    using System.ComponentModel;
    using System.Data;

    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1586.0")]
    public delegate void signalCompletedEventHandler(object sender, signalCompletedEventArgs e);

    [System.Diagnostics.DebuggerStepThrough]
    [DesignerCategory("code")]
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1586.0")]
    public class signalCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal signalCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public DataSet Result {
            get {
                RaiseExceptionIfNecessary();
                return ((DataSet)(this.results[0]));
            }
        }
    }
}
