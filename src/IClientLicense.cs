/*
 * Declares the client-side license operations: loading licenses from a server by hardware,
 * customer or parent lists or from a local file, querying the loaded licenses, checking validity,
 * and moving licenses between locations.
 */
using System.Collections.Generic;
namespace ClientLicenseLib
{
    public interface IClientLicense
    {
        string IFSCustomerNumber { get; }
        void RetrieveLicenses(string[] hardwareList);
        void RetrieveLicensesLocal(string[] hardwareList, string fileLocation);
        void RetrieveLicensesIFS(string[] ifsCustomerList);
        void RetrieveLicensesParent(string[] parentList);
        LocalHardwareLicense FindLicenseBySerialNumber(string serialNumber);
        List<LocalHardwareLicense> GetLicenses();
        bool IsValid();
        void TransferTo(string directoryPath, List<LocalHardwareLicense> licenses);
        void TransferFrom(string filePath);
    }
}
