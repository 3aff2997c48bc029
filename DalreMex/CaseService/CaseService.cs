// Service reference of the case service (approve, revise, send to GP, case extras), in the style svcutil generates.
// Its endpoint (CustomBinding_CaseService) is in App.config.
namespace DalreMex.CaseService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="CaseService.CaseService")]
    public interface CaseService {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CaseService/ApproveSetup", ReplyAction="urn:CaseService/ApproveSetupResponse")]
        bool ApproveSetup(int CaseID, int RXID, string RXName, string User, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CaseService/ReviseSetup", ReplyAction="urn:CaseService/ReviseSetupResponse")]
        bool ReviseSetup(int CaseID, int RXID, string Comments, string RXName, string User, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CaseService/SendToTalvatiaGP", ReplyAction="urn:CaseService/SendToTalvatiaGPResponse")]
        bool SendToTalvatiaGP(int CaseID, string User, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CaseService/WriteCaseExtras", ReplyAction="urn:CaseService/WriteCaseExtrasResponse")]
        void WriteCaseExtras(int CaseID, System.Guid Id, string Category, System.Collections.Generic.List<DynamicProperty.DataProperty> Properties);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CaseService/ReadCaseExtras", ReplyAction="urn:CaseService/ReadCaseExtrasResponse")]
        System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<DynamicProperty.DataProperty>> ReadCaseExtras(int CaseID, string Category);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface CaseServiceChannel : DalreMex.CaseService.CaseService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class CaseServiceClient : System.ServiceModel.ClientBase<DalreMex.CaseService.CaseService>, DalreMex.CaseService.CaseService {
        
        public CaseServiceClient() {
        }
        
        public CaseServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CaseServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CaseServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CaseServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool ApproveSetup(int CaseID, int RXID, string RXName, string User, string Password) {
            return base.Channel.ApproveSetup(CaseID, RXID, RXName, User, Password);
        }
        
        public bool ReviseSetup(int CaseID, int RXID, string Comments, string RXName, string User, string Password) {
            return base.Channel.ReviseSetup(CaseID, RXID, Comments, RXName, User, Password);
        }
        
        public bool SendToTalvatiaGP(int CaseID, string User, string Password) {
            return base.Channel.SendToTalvatiaGP(CaseID, User, Password);
        }
        
        public void WriteCaseExtras(int CaseID, System.Guid Id, string Category, System.Collections.Generic.List<DynamicProperty.DataProperty> Properties) {
            base.Channel.WriteCaseExtras(CaseID, Id, Category, Properties);
        }
        
        public System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<DynamicProperty.DataProperty>> ReadCaseExtras(int CaseID, string Category) {
            return base.Channel.ReadCaseExtras(CaseID, Category);
        }
    }
}
