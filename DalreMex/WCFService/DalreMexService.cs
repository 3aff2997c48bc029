// Service reference of the media service the 3DViewer variant reaches through DalreMexService.GetClient()
// (token, media-sender status, OBJ download), in the style svcutil generates. Its endpoint is in App.config.
namespace DalreMex.WCFService {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MediaSenderStatusModel", Namespace="http://schemas.datacontract.org/2004/07/DalreMexService.Models")]
    [System.SerializableAttribute()]
    public partial class MediaSenderStatusModel : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LocalFileNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MD5Field;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id {
            get {
                return this.IdField;
            }
            set {
                if ((this.IdField.Equals(value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LocalFileName {
            get {
                return this.LocalFileNameField;
            }
            set {
                if ((object.ReferenceEquals(this.LocalFileNameField, value) != true)) {
                    this.LocalFileNameField = value;
                    this.RaisePropertyChanged("LocalFileName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MD5 {
            get {
                return this.MD5Field;
            }
            set {
                if ((object.ReferenceEquals(this.MD5Field, value) != true)) {
                    this.MD5Field = value;
                    this.RaisePropertyChanged("MD5");
                }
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MediaSenderVersionModel", Namespace="http://schemas.datacontract.org/2004/07/DalreMexService.Models")]
    [System.SerializableAttribute()]
    public partial class MediaSenderVersionModel : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int M_IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int MT_IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ExtensionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LocalFileNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private DalreMex.WCFService.MediaSenderStatusModel MSVField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id {
            get {
                return this.IdField;
            }
            set {
                if ((this.IdField.Equals(value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int M_Id {
            get {
                return this.M_IdField;
            }
            set {
                if ((this.M_IdField.Equals(value) != true)) {
                    this.M_IdField = value;
                    this.RaisePropertyChanged("M_Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MT_Id {
            get {
                return this.MT_IdField;
            }
            set {
                if ((this.MT_IdField.Equals(value) != true)) {
                    this.MT_IdField = value;
                    this.RaisePropertyChanged("MT_Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code {
            get {
                return this.CodeField;
            }
            set {
                if ((object.ReferenceEquals(this.CodeField, value) != true)) {
                    this.CodeField = value;
                    this.RaisePropertyChanged("Code");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Extension {
            get {
                return this.ExtensionField;
            }
            set {
                if ((object.ReferenceEquals(this.ExtensionField, value) != true)) {
                    this.ExtensionField = value;
                    this.RaisePropertyChanged("Extension");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LocalFileName {
            get {
                return this.LocalFileNameField;
            }
            set {
                if ((object.ReferenceEquals(this.LocalFileNameField, value) != true)) {
                    this.LocalFileNameField = value;
                    this.RaisePropertyChanged("LocalFileName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DalreMex.WCFService.MediaSenderStatusModel MSV {
            get {
                return this.MSVField;
            }
            set {
                if ((object.ReferenceEquals(this.MSVField, value) != true)) {
                    this.MSVField = value;
                    this.RaisePropertyChanged("MSV");
                }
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MediasSenders", Namespace="http://schemas.datacontract.org/2004/07/DalreMexService.Models")]
    [System.SerializableAttribute()]
    public partial class MediasSenders : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<DalreMex.WCFService.MediaSenderVersionModel> MediaSendersField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id {
            get {
                return this.IdField;
            }
            set {
                if ((this.IdField.Equals(value) != true)) {
                    this.IdField = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code {
            get {
                return this.CodeField;
            }
            set {
                if ((object.ReferenceEquals(this.CodeField, value) != true)) {
                    this.CodeField = value;
                    this.RaisePropertyChanged("Code");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<DalreMex.WCFService.MediaSenderVersionModel> MediaSenders {
            get {
                return this.MediaSendersField;
            }
            set {
                if ((object.ReferenceEquals(this.MediaSendersField, value) != true)) {
                    this.MediaSendersField = value;
                    this.RaisePropertyChanged("MediaSenders");
                }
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
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ResponseModel", Namespace="http://schemas.datacontract.org/2004/07/DalreMexService.Models")]
    [System.SerializableAttribute()]
    public partial class ResponseModel : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool SuccessField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MessageField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Success {
            get {
                return this.SuccessField;
            }
            set {
                if ((this.SuccessField.Equals(value) != true)) {
                    this.SuccessField = value;
                    this.RaisePropertyChanged("Success");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                if ((object.ReferenceEquals(this.MessageField, value) != true)) {
                    this.MessageField = value;
                    this.RaisePropertyChanged("Message");
                }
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="WCFService.IDalreMexService")]
    public interface IDalreMexService {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:DalreMexService/GetToken", ReplyAction="urn:DalreMexService/GetTokenResponse")]
        string GetToken();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:DalreMexService/GetMediaSenderStatusByMSId", ReplyAction="urn:DalreMexService/GetMediaSenderStatusByMSIdResponse")]
        DalreMex.WCFService.MediaSenderStatusModel GetMediaSenderStatusByMSId(int Id);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:DalreMexService/DownloadObjFile", ReplyAction="urn:DalreMexService/DownloadObjFileResponse")]
        DalreMex.WCFService.ResponseModel DownloadObjFile(string token);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:DalreMexService/DownloadObjFile", ReplyAction="urn:DalreMexService/DownloadObjFileResponse")]
        System.Threading.Tasks.Task<DalreMex.WCFService.ResponseModel> DownloadObjFileAsync(string token);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:DalreMexService/GetMediaSenderById", ReplyAction="urn:DalreMexService/GetMediaSenderByIdResponse")]
        DalreMex.WCFService.MediasSenders GetMediaSenderById(string MSVId, int MId);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:DalreMexService/GetMediaSenderById", ReplyAction="urn:DalreMexService/GetMediaSenderByIdResponse")]
        System.Threading.Tasks.Task<DalreMex.WCFService.MediasSenders> GetMediaSenderByIdAsync(string MSVId, int MId);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IDalreMexServiceChannel : DalreMex.WCFService.IDalreMexService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DalreMexServiceClient : System.ServiceModel.ClientBase<DalreMex.WCFService.IDalreMexService>, DalreMex.WCFService.IDalreMexService {
        
        public DalreMexServiceClient() {
        }
        
        public DalreMexServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DalreMexServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DalreMexServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DalreMexServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GetToken() {
            return base.Channel.GetToken();
        }
        
        public DalreMex.WCFService.MediaSenderStatusModel GetMediaSenderStatusByMSId(int Id) {
            return base.Channel.GetMediaSenderStatusByMSId(Id);
        }
        
        public DalreMex.WCFService.MediasSenders GetMediaSenderById(string MSVId, int MId) {
            return base.Channel.GetMediaSenderById(MSVId, MId);
        }
        
        public System.Threading.Tasks.Task<DalreMex.WCFService.MediasSenders> GetMediaSenderByIdAsync(string MSVId, int MId) {
            return base.Channel.GetMediaSenderByIdAsync(MSVId, MId);
        }
        
        DalreMex.WCFService.ResponseModel DalreMex.WCFService.IDalreMexService.DownloadObjFile(string token) {
            return base.Channel.DownloadObjFile(token);
        }
        
        System.Threading.Tasks.Task<DalreMex.WCFService.ResponseModel> DalreMex.WCFService.IDalreMexService.DownloadObjFileAsync(string token) {
            return base.Channel.DownloadObjFileAsync(token);
        }
        
        // The model and version ids go as HTTP headers (MDLID, MSVID); the reply names the file the service wrote.
        public string DownloadObjFile(string token, System.Collections.Generic.Dictionary<string, string> header) {
            using (new System.ServiceModel.OperationContextScope(this.InnerChannel)) {
                this.AddHttpHeaders(header);
                return base.Channel.DownloadObjFile(token).Message;
            }
        }
        
        public System.Threading.Tasks.Task<DalreMex.WCFService.ResponseModel> DownloadObjFileAsync(string token, System.Collections.Generic.Dictionary<string, string> header) {
            using (new System.ServiceModel.OperationContextScope(this.InnerChannel)) {
                this.AddHttpHeaders(header);
                return base.Channel.DownloadObjFileAsync(token);
            }
        }
        
        private void AddHttpHeaders(System.Collections.Generic.Dictionary<string, string> header) {
            System.ServiceModel.Channels.HttpRequestMessageProperty property = new System.ServiceModel.Channels.HttpRequestMessageProperty();
            foreach (System.Collections.Generic.KeyValuePair<string, string> item in header) {
                property.Headers[item.Key] = item.Value;
            }
            System.ServiceModel.OperationContext.Current.OutgoingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] = property;
        }
    }
}
