/*
 * Implements IClientLicense by wrapping a LicenseProtection built on a SoftwareKeyProtection,
 * loading any previously stored licenses from its data store path at construction. The three
 * server retrieval methods clear errors, send the computer id to the license web service,
 * deserialize the returned bytes into a HardwareLicense list, import it, mark licensing renewed
 * and write the data store back to disk. The local file import, queries and transfers delegate to
 * the wrapped object, and TransferFrom also rewrites the data store.
 */
using ClientLicenseLib.LicenseService;
using CommonLib.Exceptions;
using CommonLib.Helpers.Utilities;
using CommonLib.Licenses;
using System.Collections.Generic;
using System.IO;
namespace ClientLicenseLib
{
    public sealed class ViperClientLicense : IClientLicense
    {
        private LicenseProtection mLicenseProtection;

        public ViperClientLicense(string licenseDirectory = null)
        {
            var protection = new SoftwareKeyProtection("Viper", 1, licenseDirectory, 2u);
            mLicenseProtection = new LicenseProtection(protection);

            // Loading here means GetLicenses and FindLicenseBySerialNumber reflect saved licenses
            // right after construction, before any retrieval call.
            ReadLicenses(mLicenseProtection.LicenseDataStore);
        }
        public string IFSCustomerNumber
        {
            get
            {
                return mLicenseProtection.Protection.IFSCustomerNumber;
            }
        }
        public void RetrieveLicenses(string[] hardwareList)
        {
            string customer = "1";

            mLicenseProtection.ClearErrors();
            // Validation of the fixed customer number happens before the remote-transfer check and
            // before any service call.
            mLicenseProtection.ValidateCustomer(customer);

            // Only this hardware lookup refuses to contact the server when the current licenses
            // came from a transfer.
            if (mLicenseProtection.Protection.IsLicensedRemotely)
            {
                throw new LicenseException("This computer cannot retrieve licenses from the license server.  The current license information was obtained through a license transfer.");
            }

            var client = new LicenseServiceClient();
            var licenseData = client.GetLicensesByHardwareIds(mLicenseProtection.Protection.ComputerId, customer, hardwareList, null);

            var licenses = DataHelper.Deserialize<LicenseList<HardwareLicense>>(licenseData);
            client.Close();

            // A null deserialization result skips import, renewal and the file write, so the
            // stored licenses stay as they were.
            if (licenses != null)
            {
                mLicenseProtection.ImportRemoteLicenses(licenses, customer);
                mLicenseProtection.LicensingRenewed();

                // The write comes after the import so the persisted file includes the licenses
                // just received.
                WriteLicenses(mLicenseProtection.LicenseDataStore);
            }
        }
        public void RetrieveLicensesLocal(string[] hardwareList, string fileLocation)
        {
            string customer = "1";

            mLicenseProtection.ClearErrors();
            mLicenseProtection.ValidateCustomer(customer);

            // The constructor's load passes false here where this call passes true, and no
            // WriteLicenses call follows.
            mLicenseProtection.ImportLocalLicenses(fileLocation, true);
        }
        /// <summary>
        /// Sends the caller's customer list itself to the service and does neither customer
        /// validation nor the transferred-license check.
        /// </summary>
        public void RetrieveLicensesIFS(string[] ifsCustomerList)
        {
            mLicenseProtection.ClearErrors();

            var client = new LicenseServiceClient();
            var licenseData = client.GetLicensesByIfsIds(mLicenseProtection.Protection.ComputerId, ifsCustomerList, null);

            var licenses = DataHelper.Deserialize<LicenseList<HardwareLicense>>(licenseData);
            client.Close();

            if (licenses != null)
            {
                mLicenseProtection.ImportRemoteLicenses(licenses, "1");
                mLicenseProtection.LicensingRenewed();

                WriteLicenses(mLicenseProtection.LicenseDataStore);
            }
        }
        /// <summary>
        /// Like the customer-list lookup, this skips customer validation and the
        /// transferred-license check.
        /// </summary>
        public void RetrieveLicensesParent(string[] parentList)
        {
            string customer = "1";

            mLicenseProtection.ClearErrors();

            var client = new LicenseServiceClient();
            var licenseData = client.GetLicensesByParentIds(mLicenseProtection.Protection.ComputerId, customer, parentList, null);

            var licenses = DataHelper.Deserialize<LicenseList<HardwareLicense>>(licenseData);
            client.Close();

            if (licenses != null)
            {
                mLicenseProtection.ImportRemoteLicenses(licenses, customer);
                mLicenseProtection.LicensingRenewed();

                WriteLicenses(mLicenseProtection.LicenseDataStore);
            }
        }
        private void ReadLicenses(string path)
        {
            try
            {
                // With no file yet, nothing is imported and the instance starts with whatever the
                // protection holds.
                if (File.Exists(path))
                {
                    mLicenseProtection.ImportLocalLicenses(path, false);
                }
            }
            catch (LicenseException)
            { }
        }
        private void WriteLicenses(string path)
        {
            mLicenseProtection.ExportLicenses(path, null);
        }
        public bool IsValid()
        {
            return mLicenseProtection.Protection.IsValid();
        }
        public List<LocalHardwareLicense> GetLicenses()
        {
            return mLicenseProtection.Licenses.Licenses;
        }
        public LocalHardwareLicense FindLicenseBySerialNumber(string serialNumber)
        {
            return mLicenseProtection.Licenses.FindLicenseBySerialNumber(serialNumber);
        }
        public void TransferTo(string directoryPath, List<LocalHardwareLicense> licenses)
        {
            mLicenseProtection.TransferTo(directoryPath, licenses);
        }
        public void TransferFrom(string filePath)
        {
            mLicenseProtection.TransferFrom(filePath);
            // Persisting after the import keeps transferred licenses available to the next
            // instance's constructor load.
            WriteLicenses(mLicenseProtection.LicenseDataStore);
        }
    }
}
