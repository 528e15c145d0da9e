namespace Zenlelio.Licensing.ActivationLibrary.ActivationUtilityService {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://license.zenlelio.org/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ActivateCertificateRequestEx))]
    public class ActivateCertificateRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string[] activationIdsField;
        
        private string hostIdField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        public string[] ActivationIds {
            get {
                return this.activationIdsField;
            }
            set {
                this.activationIdsField = value;
                this.RaisePropertyChanged("ActivationIds");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string HostId {
            get {
                return this.hostIdField;
            }
            set {
                this.hostIdField = value;
                this.RaisePropertyChanged("HostId");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://license.zenlelio.org/")]
    public class ActivateEmbeddedLicenseResponse : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string deviceIDField;
        
        private string licenseField;
        
        private bool successField;
        
        private string errorCodeField;
        
        private string errorMessageField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string DeviceID {
            get {
                return this.deviceIDField;
            }
            set {
                this.deviceIDField = value;
                this.RaisePropertyChanged("DeviceID");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string License {
            get {
                return this.licenseField;
            }
            set {
                this.licenseField = value;
                this.RaisePropertyChanged("License");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
                this.RaisePropertyChanged("Success");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string ErrorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
                this.RaisePropertyChanged("ErrorCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string ErrorMessage {
            get {
                return this.errorMessageField;
            }
            set {
                this.errorMessageField = value;
                this.RaisePropertyChanged("ErrorMessage");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://license.zenlelio.org/")]
    public class ActivateEmbeddedLicenseRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string activationIDField;
        
        private string deviceIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ActivationID {
            get {
                return this.activationIDField;
            }
            set {
                this.activationIDField = value;
                this.RaisePropertyChanged("ActivationID");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string DeviceID {
            get {
                return this.deviceIDField;
            }
            set {
                this.deviceIDField = value;
                this.RaisePropertyChanged("DeviceID");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://license.zenlelio.org/")]
    public class RepairLicensesRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string xmlRequestField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string XmlRequest {
            get {
                return this.xmlRequestField;
            }
            set {
                this.xmlRequestField = value;
                this.RaisePropertyChanged("XmlRequest");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://license.zenlelio.org/")]
    public class ReturnLicensesRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string xmlRequestField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string XmlRequest {
            get {
                return this.xmlRequestField;
            }
            set {
                this.xmlRequestField = value;
                this.RaisePropertyChanged("XmlRequest");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://license.zenlelio.org/")]
    public class ActivationStatus : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string activationIdField;
        
        private Status statusField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ActivationId {
            get {
                return this.activationIdField;
            }
            set {
                this.activationIdField = value;
                this.RaisePropertyChanged("ActivationId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public Status Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
                this.RaisePropertyChanged("Status");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://license.zenlelio.org/")]
    public class Status : object, System.ComponentModel.INotifyPropertyChanged {
        
        private bool successField;
        
        private string messageField;
        
        private string flexnetErrorCodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
                this.RaisePropertyChanged("success");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
                this.RaisePropertyChanged("message");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string flexnetErrorCode {
            get {
                return this.flexnetErrorCodeField;
            }
            set {
                this.flexnetErrorCodeField = value;
                this.RaisePropertyChanged("flexnetErrorCode");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://license.zenlelio.org/")]
    public class CertificateFile : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string fileNameField;
        
        private string fileContentField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
                this.RaisePropertyChanged("FileName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string FileContent {
            get {
                return this.fileContentField;
            }
            set {
                this.fileContentField = value;
                this.RaisePropertyChanged("FileContent");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://license.zenlelio.org/")]
    public class ActivateLicensesResponse : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string activationResponseField;
        
        private CertificateFile[] certificatesField;
        
        private ActivationStatus[] statusesField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ActivationResponse {
            get {
                return this.activationResponseField;
            }
            set {
                this.activationResponseField = value;
                this.RaisePropertyChanged("ActivationResponse");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=1)]
        public CertificateFile[] Certificates {
            get {
                return this.certificatesField;
            }
            set {
                this.certificatesField = value;
                this.RaisePropertyChanged("Certificates");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=2)]
        public ActivationStatus[] Statuses {
            get {
                return this.statusesField;
            }
            set {
                this.statusesField = value;
                this.RaisePropertyChanged("Statuses");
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://license.zenlelio.org/")]
    public class ActivateLicensesRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string activationRequestField;
        
        private string versionField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ActivationRequest {
            get {
                return this.activationRequestField;
            }
            set {
                this.activationRequestField = value;
                this.RaisePropertyChanged("ActivationRequest");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
                this.RaisePropertyChanged("Version");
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
