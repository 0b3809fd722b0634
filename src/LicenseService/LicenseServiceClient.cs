using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
namespace ClientLicenseLib.LicenseService
{
    /// <summary>
    /// Client of the license service; its endpoint comes from the configuration of the program that runs the
    /// library (contract "LicenseService.ILicenseService", basicHttpBinding).
    /// </summary>
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public partial class LicenseServiceClient : ClientBase<ILicenseService>, ILicenseService
    {
        public LicenseServiceClient()
        {
        }

        public string GetMessage(string messageId)
        {
            return Channel.GetMessage(messageId);
        }

        public byte[] GetLicensesByHardwareIds(string computerId, string ifsCustomerNumber, string[] hardwareIds, string requestedBy = null)
        {
            return Channel.GetLicensesByHardwareIds(computerId, ifsCustomerNumber, hardwareIds, requestedBy);
        }

        public byte[] GetLicensesByIfsIds(string computerId, string[] ifsCustomerList, string requestedBy = null)
        {
            return Channel.GetLicensesByIfsIds(computerId, ifsCustomerList, requestedBy);
        }

        public byte[] GetLicensesByParentIds(string computerId, string ifsCustomerNumber, string[] parentList, string requestedBy = null)
        {
            return Channel.GetLicensesByParentIds(computerId, ifsCustomerNumber, parentList, requestedBy);
        }
    }
}
