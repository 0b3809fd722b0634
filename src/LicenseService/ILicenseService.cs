using System.CodeDom.Compiler;
using System.ServiceModel;
namespace ClientLicenseLib.LicenseService
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "LicenseService.ILicenseService")]
    public interface ILicenseService
    {
        [OperationContract(Action = "http://tempuri.org/ILicenseService/GetMessage", ReplyAction = "http://tempuri.org/ILicenseService/GetMessageResponse")]
        string GetMessage(string messageId);

        [OperationContract(Action = "http://tempuri.org/ILicenseService/GetLicensesByHardwareIds", ReplyAction = "http://tempuri.org/ILicenseService/GetLicensesByHardwareIdsResponse")]
        byte[] GetLicensesByHardwareIds(string computerId, string ifsCustomerNumber, string[] hardwareIds, string requestedBy = null);

        [OperationContract(Action = "http://tempuri.org/ILicenseService/GetLicensesByIfsIds", ReplyAction = "http://tempuri.org/ILicenseService/GetLicensesByHardwareIdsResponse")]
        byte[] GetLicensesByIfsIds(string computerId, string[] ifsCustomerList, string requestedBy = null);

        [OperationContract(Action = "http://tempuri.org/ILicenseService/GetLicensesByParentIds", ReplyAction = "http://tempuri.org/ILicenseService/GetLicensesByHardwareIdsResponse")]
        byte[] GetLicensesByParentIds(string computerId, string ifsCustomerNumber, string[] parentList, string requestedBy = null);
    }
}
