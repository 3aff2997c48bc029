// Completes the TemplateService service reference of LanbeZa/TemplateService/Reference.cs:
// the data contracts its operations use and the client proxy, in the style svcutil generates. The endpoint is in App.config.
namespace LanbeZa.TemplateService {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateService.RXList", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public partial class TemplateServiceRXList : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<int> RXIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RXNameField;
        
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
        public System.Nullable<int> RXID {
            get {
                return this.RXIDField;
            }
            set {
                if ((this.RXIDField.Equals(value) != true)) {
                    this.RXIDField = value;
                    this.RaisePropertyChanged("RXID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RXName {
            get {
                return this.RXNameField;
            }
            set {
                if ((object.ReferenceEquals(this.RXNameField, value) != true)) {
                    this.RXNameField = value;
                    this.RaisePropertyChanged("RXName");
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
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateService.RXProperties", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public partial class TemplateServiceRXProperties : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateService.BracketList", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public partial class TemplateServiceBracketList : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateService.ToothList", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public partial class TemplateServiceToothList : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateService.BracketHeightList", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public partial class TemplateServiceBracketHeightList : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateService.TemplateList", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public partial class TemplateServiceTemplateList : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateService.WireList", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public partial class TemplateServiceWireList : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateService.WorkOrderList", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public partial class TemplateServiceWorkOrderList : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CommentsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CompletedByUserField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.DateTime> CompletionDateField;
        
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
        public string Comments {
            get {
                return this.CommentsField;
            }
            set {
                if ((object.ReferenceEquals(this.CommentsField, value) != true)) {
                    this.CommentsField = value;
                    this.RaisePropertyChanged("Comments");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CompletedByUser {
            get {
                return this.CompletedByUserField;
            }
            set {
                if ((object.ReferenceEquals(this.CompletedByUserField, value) != true)) {
                    this.CompletedByUserField = value;
                    this.RaisePropertyChanged("CompletedByUser");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> CompletionDate {
            get {
                return this.CompletionDateField;
            }
            set {
                if ((this.CompletionDateField.Equals(value) != true)) {
                    this.CompletionDateField = value;
                    this.RaisePropertyChanged("CompletionDate");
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
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateService.DefaulTemplates", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public partial class TemplateServiceDefaulTemplates : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateService.AdditionalOptions", Namespace="http://schemas.datacontract.org/2004/07/")]
    [System.SerializableAttribute()]
    public partial class TemplateServiceAdditionalOptions : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
    public interface TemplateServiceChannel : LanbeZa.TemplateService.TemplateService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class TemplateServiceClient : System.ServiceModel.ClientBase<LanbeZa.TemplateService.TemplateService>, LanbeZa.TemplateService.TemplateService {
        
        public TemplateServiceClient() {
        }
        
        public TemplateServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TemplateServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TemplateServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TemplateServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GetToothIDByCatalogNumber(string CatalogNumber) {
            return base.Channel.GetToothIDByCatalogNumber(CatalogNumber);
        }
        
        public TemplateServiceBracketList[] GetBracktsFullCatalog() {
            return base.Channel.GetBracktsFullCatalog();
        }
        
        public TemplateServiceToothList[] GetToothList() {
            return base.Channel.GetToothList();
        }
        
        public TemplateServiceBracketList GetBracketProperties(string CatalogNumber, string ToothID) {
            return base.Channel.GetBracketProperties(CatalogNumber, ToothID);
        }
        
        public bool CreateEditBracketTemplate(int TemplateID, string Name, string TemplateType, TemplateServiceBracketList[] TemplateList, int CustomerID) {
            return base.Channel.CreateEditBracketTemplate(TemplateID, Name, TemplateType, TemplateList, CustomerID);
        }
        
        public bool CreateEditBracketHeightTemplate(int TemplateID, string Name, string TemplateType, TemplateServiceBracketHeightList[] TemplateList, int CustomerID) {
            return base.Channel.CreateEditBracketHeightTemplate(TemplateID, Name, TemplateType, TemplateList, CustomerID);
        }
        
        public TemplateServiceTemplateList[] GetTemplates(out TemplateServiceRXProperties[] DefaultWire) {
            return base.Channel.GetTemplates(out DefaultWire);
        }
        
        public TemplateServiceBracketHeightList[] GetBracketHeightTemplate(int TemplateID) {
            return base.Channel.GetBracketHeightTemplate(TemplateID);
        }
        
        public TemplateServiceBracketList[] GetTemplate(int TemplateID) {
            return base.Channel.GetTemplate(TemplateID);
        }
        
        public bool DeleteTemplate(int TemplateID) {
            return base.Channel.DeleteTemplate(TemplateID);
        }
        
        public string[] GetWireVendorList() {
            return base.Channel.GetWireVendorList();
        }
        
        public TemplateServiceWireList[] GetWirebyVendor(string vendor) {
            return base.Channel.GetWirebyVendor(vendor);
        }
        
        public TemplateServiceRXProperties[] GetDoctors() {
            return base.Channel.GetDoctors();
        }
        
        public TemplateServiceRXProperties[] GetRXProperties(out TemplateServiceDefaulTemplates[] default_RX_template) {
            return base.Channel.GetRXProperties(out default_RX_template);
        }
        
        public bool SetDefaultRXTemplate(TemplateServiceDefaulTemplates[] template) {
            return base.Channel.SetDefaultRXTemplate(template);
        }
        
        public bool DeleteDraft(int RXID) {
            return base.Channel.DeleteDraft(RXID);
        }
        
        public System.Nullable<int> CreateCase(TemplateServiceRXList rxl, TemplateServiceBracketList[] bracketlist, string[] Extractions, TemplateServiceRXProperties[] Tooth_Eruption, TemplateServiceRXProperties[] IPR, TemplateServiceRXProperties[] Bracket_Heights) {
            return base.Channel.CreateCase(rxl, bracketlist, Extractions, Tooth_Eruption, IPR, Bracket_Heights);
        }
        
        public bool GetRX(out TemplateServiceBracketList[] BracketList, out TemplateServiceRXList rx, out string[] Extractions, out TemplateServiceRXProperties[] IPR, out TemplateServiceRXProperties[] Tooth_Eruption, out TemplateServiceRXProperties[] Bracket_Height, out TemplateServiceWorkOrderList[] WorkOrders, System.Nullable<int> RxID, System.Nullable<int> CaseID) {
            return base.Channel.GetRX(out BracketList, out rx, out Extractions, out IPR, out Tooth_Eruption, out Bracket_Height, out WorkOrders, RxID, CaseID);
        }
        
        public TemplateServiceRXList[] CanBeApproved(int CaseID, string Password) {
            return base.Channel.CanBeApproved(CaseID, Password);
        }
        
        public System.Nullable<int> EditRX(TemplateServiceRXList rxl, TemplateServiceBracketList[] bracketlist, string[] Extractions, TemplateServiceRXProperties[] Tooth_Eruption, TemplateServiceRXProperties[] IPR, TemplateServiceRXProperties[] Bracket_Heights) {
            return base.Channel.EditRX(rxl, bracketlist, Extractions, Tooth_Eruption, IPR, Bracket_Heights);
        }
        
        public TemplateServiceAdditionalOptions[] GetAdditionalOptions(int SOH) {
            return base.Channel.GetAdditionalOptions(SOH);
        }
        
        public string GetCaseCompanyNotes(int CaseID, string Password) {
            return base.Channel.GetCaseCompanyNotes(CaseID, Password);
        }
        
        public string GetCaseDoctorNotes(int CaseID, string Password) {
            return base.Channel.GetCaseDoctorNotes(CaseID, Password);
        }
        
        public bool SaveCaseDoctorNotes(int CaseID, string Notes, string Password) {
            return base.Channel.SaveCaseDoctorNotes(CaseID, Notes, Password);
        }
        
        public bool UpdateAdditionalOptions(int SOH, TemplateServiceAdditionalOptions[] addtionaloptions) {
            return base.Channel.UpdateAdditionalOptions(SOH, addtionaloptions);
        }
        
        public bool SetDefaultWire(int wireID) {
            return base.Channel.SetDefaultWire(wireID);
        }
        
        public System.Nullable<int> CreateAdditionalSetup2(TemplateServiceRXList rxl, TemplateServiceBracketList[] bracketlist, string[] Extractions, TemplateServiceRXProperties[] Tooth_Eruption, TemplateServiceRXProperties[] IPR, TemplateServiceRXProperties[] Bracket_Heights) {
            return base.Channel.CreateAdditionalSetup2(rxl, bracketlist, Extractions, Tooth_Eruption, IPR, Bracket_Heights);
        }
        
        public TemplateServiceRXList[] GetRxes(int CaseID, string password) {
            return base.Channel.GetRxes(CaseID, password);
        }
        
        public TemplateServiceWorkOrderList[] GetCaseWorkOrders(int CaseID, string Password) {
            return base.Channel.GetCaseWorkOrders(CaseID, Password);
        }
    }
}
