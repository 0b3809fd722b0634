/*
 * Describes the protection state a license manager relies on: customer number, computer id,
 * whether licensing came remotely, last check time and license file locations, plus validation,
 * error clearing and renewal operations.
 */
using System;
namespace ClientLicenseLib
{
    public interface IProtection
    {
        bool IsLicensedRemotely { get; set; }
        bool HasCustomer { get; }
        bool IsValidCustomer { get; }
        string ComputerId { get; }
        DateTime LastLicenseCheck { get; }
        string IFSCustomerNumber { get; }

        void SetCustomer(string ifsCustomerNumber);
        string ProductName { get; }
        string LicenseDirectory { get; }
        string LicenseFilePath { get; }

        bool IsValid();
        bool ValidateCustomer(string ifsCustomerNumber);
        bool ValidateComputer(string computerId);
        void ClearErrors();
        void Renew();
    }
}
