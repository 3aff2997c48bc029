// Service reference of the company service (validates a doctor's credentials before an order is signed), in the style svcutil generates.
// Its endpoint is in App.config.
namespace DalreMex.CompanyService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="CompanyService.CompanyService")]
    public interface CompanyService {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CompanyService/ValudateCredentialsPassword", ReplyAction="urn:CompanyService/ValudateCredentialsPasswordResponse")]
        bool ValudateCredentialsPassword(string UserName, string Password, string ApiSecret);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface CompanyServiceChannel : DalreMex.CompanyService.CompanyService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class CompanyServiceClient : System.ServiceModel.ClientBase<DalreMex.CompanyService.CompanyService>, DalreMex.CompanyService.CompanyService {
        
        public CompanyServiceClient() {
        }
        
        public CompanyServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CompanyServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CompanyServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CompanyServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool ValudateCredentialsPassword(string UserName, string Password, string ApiSecret) {
            return base.Channel.ValudateCredentialsPassword(UserName, Password, ApiSecret);
        }
    }
}
