namespace LanbeZa.TemplateService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="TemplateService.TemplateService")]
    public interface TemplateService {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetToothIDByCatalogNumber", ReplyAction="urn:TemplateService/GetToothIDByCatalogNumberResponse")]
        string GetToothIDByCatalogNumber(string CatalogNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetBracktsFullCatalog", ReplyAction="urn:TemplateService/GetBracktsFullCatalogResponse")]
        TemplateServiceBracketList[] GetBracktsFullCatalog();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetToothList", ReplyAction="urn:TemplateService/GetToothListResponse")]
        TemplateServiceToothList[] GetToothList();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetBracketProperties", ReplyAction="urn:TemplateService/GetBracketPropertiesResponse")]
        TemplateServiceBracketList GetBracketProperties(string CatalogNumber, string ToothID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/CreateEditBracketTemplate", ReplyAction="urn:TemplateService/CreateEditBracketTemplateResponse")]
        bool CreateEditBracketTemplate(int TemplateID, string Name, string TemplateType, TemplateServiceBracketList[] TemplateList, int CustomerID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/CreateEditBracketHeightTemplate", ReplyAction="urn:TemplateService/CreateEditBracketHeightTemplateResponse")]
        bool CreateEditBracketHeightTemplate(int TemplateID, string Name, string TemplateType, TemplateServiceBracketHeightList[] TemplateList, int CustomerID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetTemplates", ReplyAction="urn:TemplateService/GetTemplatesResponse")]
        TemplateServiceTemplateList[] GetTemplates(out TemplateServiceRXProperties[] DefaultWire);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetBracketHeightTemplate", ReplyAction="urn:TemplateService/GetBracketHeightTemplateResponse")]
        TemplateServiceBracketHeightList[] GetBracketHeightTemplate(int TemplateID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetTemplate", ReplyAction="urn:TemplateService/GetTemplateResponse")]
        TemplateServiceBracketList[] GetTemplate(int TemplateID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/DeleteTemplate", ReplyAction="urn:TemplateService/DeleteTemplateResponse")]
        bool DeleteTemplate(int TemplateID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetWireVendorList", ReplyAction="urn:TemplateService/GetWireVendorListResponse")]
        string[] GetWireVendorList();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetWirebyVendor", ReplyAction="urn:TemplateService/GetWirebyVendorResponse")]
        TemplateServiceWireList[] GetWirebyVendor(string vendor);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetDoctors", ReplyAction="urn:TemplateService/GetDoctorsResponse")]
        TemplateServiceRXProperties[] GetDoctors();
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetRXProperties", ReplyAction="urn:TemplateService/GetRXPropertiesResponse")]
        TemplateServiceRXProperties[] GetRXProperties(out TemplateServiceDefaulTemplates[] default_RX_template);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/SetDefaultRXTemplate", ReplyAction="urn:TemplateService/SetDefaultRXTemplateResponse")]
        bool SetDefaultRXTemplate(TemplateServiceDefaulTemplates[] template);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/DeleteDraft", ReplyAction="urn:TemplateService/DeleteDraftResponse")]
        bool DeleteDraft(int RXID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/CreateCase", ReplyAction="urn:TemplateService/CreateCaseResponse")]
        System.Nullable<int> CreateCase(TemplateServiceRXList rxl, TemplateServiceBracketList[] bracketlist, string[] Extractions, TemplateServiceRXProperties[] Tooth_Eruption, TemplateServiceRXProperties[] IPR, TemplateServiceRXProperties[] Bracket_Heights);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetRX", ReplyAction="urn:TemplateService/GetRXResponse")]
        bool GetRX(out TemplateServiceBracketList[] BracketList, out TemplateServiceRXList rx, out string[] Extractions, out TemplateServiceRXProperties[] IPR, out TemplateServiceRXProperties[] Tooth_Eruption, out TemplateServiceRXProperties[] Bracket_Height, out TemplateServiceWorkOrderList[] WorkOrders, System.Nullable<int> RxID, System.Nullable<int> CaseID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/CanBeApproved", ReplyAction="urn:TemplateService/CanBeApprovedResponse")]
        TemplateServiceRXList[] CanBeApproved(int CaseID, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/EditRX", ReplyAction="urn:TemplateService/EditRXResponse")]
        System.Nullable<int> EditRX(TemplateServiceRXList rxl, TemplateServiceBracketList[] bracketlist, string[] Extractions, TemplateServiceRXProperties[] Tooth_Eruption, TemplateServiceRXProperties[] IPR, TemplateServiceRXProperties[] Bracket_Heights);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetAdditionalOptions", ReplyAction="urn:TemplateService/GetAdditionalOptionsResponse")]
        TemplateServiceAdditionalOptions[] GetAdditionalOptions(int SOH);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetCaseCompanyNotes", ReplyAction="urn:TemplateService/GetCaseCompanyNotesResponse")]
        string GetCaseCompanyNotes(int CaseID, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetCaseDoctorNotes", ReplyAction="urn:TemplateService/GetCaseDoctorNotesResponse")]
        string GetCaseDoctorNotes(int CaseID, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/SaveCaseDoctorNotes", ReplyAction="urn:TemplateService/SaveCaseDoctorNotesResponse")]
        bool SaveCaseDoctorNotes(int CaseID, string Notes, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/UpdateAdditionalOptions", ReplyAction="urn:TemplateService/UpdateAdditionalOptionsResponse")]
        bool UpdateAdditionalOptions(int SOH, TemplateServiceAdditionalOptions[] addtionaloptions);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/SetDefaultWire", ReplyAction="urn:TemplateService/SetDefaultWireResponse")]
        bool SetDefaultWire(int wireID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/CreateAdditionalSetup2", ReplyAction="urn:TemplateService/CreateAdditionalSetup2Response")]
        System.Nullable<int> CreateAdditionalSetup2(TemplateServiceRXList rxl, TemplateServiceBracketList[] bracketlist, string[] Extractions, TemplateServiceRXProperties[] Tooth_Eruption, TemplateServiceRXProperties[] IPR, TemplateServiceRXProperties[] Bracket_Heights);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetRxes", ReplyAction="urn:TemplateService/GetRxesResponse")]
        TemplateServiceRXList[] GetRxes(int CaseID, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:TemplateService/GetCaseWorkOrders", ReplyAction="urn:TemplateService/GetCaseWorkOrdersResponse")]
        TemplateServiceWorkOrderList[] GetCaseWorkOrders(int CaseID, string Password);
    }
}
