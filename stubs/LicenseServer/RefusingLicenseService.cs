// Stand-in for the license server: it says what each request asked for and refuses it, always. It grants no
// license to anyone.
using ClientLicenseLib.LicenseService;
using System;
using System.ServiceModel;

namespace LicenseServer
{
    public class RefusingLicenseService : ILicenseService
    {
        public string GetMessage(string messageId)
        {
            throw Refuse("GetMessage: message " + messageId);
        }

        public byte[] GetLicensesByHardwareIds(string computerId, string ifsCustomerNumber, string[] hardwareIds, string requestedBy = null)
        {
            throw Refuse(string.Format("GetLicensesByHardwareIds: computer {0}, customer {1}, hardware ids {2}",
                computerId, ifsCustomerNumber, string.Join(" ", hardwareIds ?? new string[0])));
        }

        public byte[] GetLicensesByIfsIds(string computerId, string[] ifsCustomerList, string requestedBy = null)
        {
            throw Refuse(string.Format("GetLicensesByIfsIds: computer {0}, customers {1}",
                computerId, string.Join(" ", ifsCustomerList ?? new string[0])));
        }

        public byte[] GetLicensesByParentIds(string computerId, string ifsCustomerNumber, string[] parentList, string requestedBy = null)
        {
            throw Refuse(string.Format("GetLicensesByParentIds: computer {0}, customer {1}, parent serials {2}",
                computerId, ifsCustomerNumber, string.Join(" ", parentList ?? new string[0])));
        }

        private static FaultException Refuse(string request)
        {
            Console.WriteLine(request + " -> refused");
            return new FaultException("The license server stand-in refuses every request: " + request);
        }
    }
}
