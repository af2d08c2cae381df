namespace Torrador.DeviceManager.Legacy.Integrations {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CardPaymentsSoap", Namespace="http://SmartGateway")]
    public class CardPayments : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback CardPaymentOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExtendedPaymentOperationCompleted;
        
        private System.Threading.SendOrPostCallback StatusCheckOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReferenceCardOperationCompleted;
        
        private System.Threading.SendOrPostCallback WhatAreYouOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public string Url {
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
        
        /// <remarks/>
        public bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event CardPaymentCompletedEventHandler CardPaymentCompleted;
        
        /// <remarks/>
        public event ExtendedPaymentCompletedEventHandler ExtendedPaymentCompleted;
        
        /// <remarks/>
        public event StatusCheckCompletedEventHandler StatusCheckCompleted;
        
        /// <remarks/>
        public event ReferenceCardCompletedEventHandler ReferenceCardCompleted;
        
        /// <remarks/>
        public event WhatAreYouCompletedEventHandler WhatAreYouCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://SmartGateway/CardPayment", RequestNamespace="http://SmartGateway", ResponseNamespace="http://SmartGateway", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CardPayment(string basicRequestXml) {
            object[] results = this.Invoke("CardPayment", new object[] {
                        basicRequestXml});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CardPaymentAsync(string basicRequestXml) {
            this.CardPaymentAsync(basicRequestXml, null);
        }
        
        /// <remarks/>
        public void CardPaymentAsync(string basicRequestXml, object userState) {
            if ((this.CardPaymentOperationCompleted == null)) {
                this.CardPaymentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCardPaymentOperationCompleted);
            }
            this.InvokeAsync("CardPayment", new object[] {
                        basicRequestXml}, this.CardPaymentOperationCompleted, userState);
        }
        
        private void OnCardPaymentOperationCompleted(object arg) {
            if ((this.CardPaymentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CardPaymentCompleted(this, new CardPaymentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://SmartGateway/ExtendedPayment", RequestNamespace="http://SmartGateway", ResponseNamespace="http://SmartGateway", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ExtendedPayment(string extendedRequestXml) {
            object[] results = this.Invoke("ExtendedPayment", new object[] {
                        extendedRequestXml});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ExtendedPaymentAsync(string extendedRequestXml) {
            this.ExtendedPaymentAsync(extendedRequestXml, null);
        }
        
        /// <remarks/>
        public void ExtendedPaymentAsync(string extendedRequestXml, object userState) {
            if ((this.ExtendedPaymentOperationCompleted == null)) {
                this.ExtendedPaymentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExtendedPaymentOperationCompleted);
            }
            this.InvokeAsync("ExtendedPayment", new object[] {
                        extendedRequestXml}, this.ExtendedPaymentOperationCompleted, userState);
        }
        
        private void OnExtendedPaymentOperationCompleted(object arg) {
            if ((this.ExtendedPaymentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExtendedPaymentCompleted(this, new ExtendedPaymentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://SmartGateway/StatusCheck", RequestNamespace="http://SmartGateway", ResponseNamespace="http://SmartGateway", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string StatusCheck(string statusCheckXml) {
            object[] results = this.Invoke("StatusCheck", new object[] {
                        statusCheckXml});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void StatusCheckAsync(string statusCheckXml) {
            this.StatusCheckAsync(statusCheckXml, null);
        }
        
        /// <remarks/>
        public void StatusCheckAsync(string statusCheckXml, object userState) {
            if ((this.StatusCheckOperationCompleted == null)) {
                this.StatusCheckOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStatusCheckOperationCompleted);
            }
            this.InvokeAsync("StatusCheck", new object[] {
                        statusCheckXml}, this.StatusCheckOperationCompleted, userState);
        }
        
        private void OnStatusCheckOperationCompleted(object arg) {
            if ((this.StatusCheckCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.StatusCheckCompleted(this, new StatusCheckCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://SmartGateway/ReferenceCard", RequestNamespace="http://SmartGateway", ResponseNamespace="http://SmartGateway", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ReferenceCard(string referenceCardXml) {
            object[] results = this.Invoke("ReferenceCard", new object[] {
                        referenceCardXml});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ReferenceCardAsync(string referenceCardXml) {
            this.ReferenceCardAsync(referenceCardXml, null);
        }
        
        /// <remarks/>
        public void ReferenceCardAsync(string referenceCardXml, object userState) {
            if ((this.ReferenceCardOperationCompleted == null)) {
                this.ReferenceCardOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReferenceCardOperationCompleted);
            }
            this.InvokeAsync("ReferenceCard", new object[] {
                        referenceCardXml}, this.ReferenceCardOperationCompleted, userState);
        }
        
        private void OnReferenceCardOperationCompleted(object arg) {
            if ((this.ReferenceCardCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReferenceCardCompleted(this, new ReferenceCardCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://SmartGateway/WhatAreYou", RequestNamespace="http://SmartGateway", ResponseNamespace="http://SmartGateway", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string WhatAreYou() {
            object[] results = this.Invoke("WhatAreYou", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void WhatAreYouAsync() {
            this.WhatAreYouAsync(null);
        }
        
        /// <remarks/>
        public void WhatAreYouAsync(object userState) {
            if ((this.WhatAreYouOperationCompleted == null)) {
                this.WhatAreYouOperationCompleted = new System.Threading.SendOrPostCallback(this.OnWhatAreYouOperationCompleted);
            }
            this.InvokeAsync("WhatAreYou", new object[0], this.WhatAreYouOperationCompleted, userState);
        }
        
        private void OnWhatAreYouOperationCompleted(object arg) {
            if ((this.WhatAreYouCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.WhatAreYouCompleted(this, new WhatAreYouCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
}
