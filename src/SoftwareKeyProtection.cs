/*
 * Implements IProtection on top of the SoftwareKey WritableLicense. The computer id, remote flag
 * and last check date go in the license's user-defined fields, and the customer number in
 * Customer.CustomerID. Every setter here saves the license file and its alias copies at once. The
 * constructor registers four alias locations and two time servers, picks the license directory,
 * and creates or restores the license file before loading it. IsValid combines date,
 * hardware-identifier, virtual-machine and error checks, and ValidateCustomer builds on it.
 */
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace ClientLicenseLib
{
    public sealed class SoftwareKeyProtection : WritableLicense, IProtection
    {
        #region Static Data
        /// <summary>
        /// Both values are passed to AuthorEncryptionKey when the base license is constructed.
        /// </summary>
        const string ENVELOP_KEY = "YOUR_ENVELOPE_KEY";
        const string ENVELOP = "YOUR_ENVELOPE";
        #endregion

        #region IProtection Properties
        /// <summary>
        /// A missing or unparsable UserDefinedString2 reads as false; the setter stores "True" or
        /// "False" and saves.
        /// </summary>
        public bool IsLicensedRemotely
        {
            get
            {
                bool result;

                if (bool.TryParse(UserDefinedString2, out result)) {
                    return result;
                }

                return false;
            }
            set
            {
                UserDefinedString2 = Convert.ToString(value);
                SaveLicenseFile();
            }
        }

        /// <summary>
        /// Must hold a Guid string, since ValidateComputer and transfer checks parse it; the
        /// constructor fills it on first run.
        /// </summary>
        public string ComputerId
        {
            get
            {
                return UserDefinedString1;
            }

            private set
            {
                UserDefinedString1 = value;
                SaveLicenseFile();
            }
        }

        public DateTime LastLicenseCheck
        {
            get
            {
                return UserDefinedDate1;
            }
            private set
            {
                UserDefinedDate1 = value;
                SaveLicenseFile();
            }
        }

        /// <summary>
        /// A CustomerID of 0 formats as "0", which means no customer.
        /// </summary>
        public bool HasCustomer
        {
            get
            {
                return !IFSCustomerNumber.Equals("0");
            }
        }

        public bool IsValidCustomer
        {
            get 
            {
                return ValidateCustomer(IFSCustomerNumber);
            }
        }

        public string IFSCustomerNumber
        {
            get
            {
                return Customer.CustomerID.ToString();
            }
        }

        public string ProductName
        {
            get;
            private set;
        }
        #endregion
        
        /// <summary>
        /// The three identifier algorithms feed NumberOfMatchingIdentifiers; IsValid needs at least
        /// numberOfMatchingIdentifiers of them to match, two by default.
        /// </summary>
        public SoftwareKeyProtection(string productName, int productId, string licenseDirectory = null, uint numberOfMatchingIdentifiers = 2)
            : base(new AuthorEncryptionKey(ENVELOP_KEY, ENVELOP, false), true, false, productId, string.Empty,
                new List<SystemIdentifierAlgorithm>(new SystemIdentifierAlgorithm[] {
                    new NicIdentifierAlgorithm(),
                    new ComputerNameIdentifierAlgorithm(),
                    new HardDiskVolumeSerialIdentifierAlgorithm() }))
        {
            try {
                string dxCtlPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "dxctl.xml");
                // Each alias uses the license encryption key; CheckAliases and WriteAliases read
                // and write these locations.
                AddAlias(new LicenseFileSystemAlias(dxCtlPath, GetEncryptionKey(), true));

                string hardwareIniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "hardware.ini");
                AddAlias(new LicenseFileSystemAlias(hardwareIniPath, GetEncryptionKey(), true));

                AddAlias(new LicenseWindowsRegistryAlias(@"Software\Microsoft\Machine\Local", GetEncryptionKey(),
                    true, Microsoft.Win32.RegistryHive.LocalMachine, "SysBits"));

                AddAlias(new LicenseWindowsRegistryAlias(@"CLSID\{6ab7be65-8ece-4ec5-b9b6-447e795151de}\Programmable", 
                    GetEncryptionKey(), true, Microsoft.Win32.RegistryHive.ClassesRoot, "Version"));

                // The product name becomes a file name and a directory name, so invalid file-name
                // characters are refused; this throw is wrapped as a constructor exception below.
                if (productName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
                    throw new CommonLib.Exceptions.LicenseException("Product name contains invalid file characters.");
                }

                ProductName = productName;
                mNumberOfMatchingIdentifiers = numberOfMatchingIdentifiers;

                Product.ProductID = productId;

                AddTimeServerCheck("time.windows.com");
                AddTimeServerCheck("time.nist.gov");

                if (string.IsNullOrWhiteSpace(licenseDirectory)) {
                    LicenseDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductName);
                } else {
                    LicenseDirectory = licenseDirectory;
                }

                // With no license file present, a zero corruption count creates a fresh file:
                // start now, end 60 years ahead, last check at a fixed past date. Otherwise the
                // file is rebuilt from the most current alias.
                if (!File.Exists(LicenseFilePath))
                {
                    int numLocations;
                    int isCorrupted;

                    bool hasValidAliases = CheckAliases(out numLocations, out isCorrupted);

                    if (isCorrupted == 0)
                    {
                        Directory.CreateDirectory(LicenseDirectory);
                        ((License)this).EffectiveStartDate = DateTime.Now;
                        EffectiveEndDate = DateTime.Now.AddYears(60);
                        LastLicenseCheck = new DateTime(2000, 1, 1);
                        SaveLicenseFile();
                    }
                    else
                    {
                        // When the aliases are not valid, the recorded error is cleared before the
                        // file is restored from them.
                        if (!hasValidAliases) {
                            ClearErrors();
                        }

                        string filePath = LicenseFilePath;
                        WriteAliasToLicenseFile(LicenseAlias.GetMostCurrentAlias(Aliases), filePath);
                    }
                }

                if (!LoadFile(LicenseFilePath)) {
                    throw new CommonLib.Exceptions.LicenseException("Couldn't open license file.");
                }

                // The first run gets a new Guid as computer id; the setter saves it.
                if (string.IsNullOrWhiteSpace(ComputerId)) {
                    ComputerId = Guid.NewGuid().ToString();
                }

                SaveLicenseFile();
            }
            catch (Exception exception) {
                throw new CommonLib.Exceptions.LicenseException("Constructor Exception", exception);
            }
        }

        /// <summary>
        /// Writes only when the number changes; int.Parse throws for a non-numeric value.
        /// </summary>
        public void SetCustomer(string ifsCustomerNumber)
        {
            if (!IFSCustomerNumber.Equals(ifsCustomerNumber))
            {
                this.Customer.CustomerID = int.Parse(ifsCustomerNumber);
                SaveLicenseFile();
            }
        }

        #region License Renewal and File Access
        public string LicenseDirectory
        {
            get;
            private set;
        }

        public string LicenseFilePath
        {
            get
            {
                return Path.Combine(LicenseDirectory, ProductName + ".lf");
            }
        }

        /// <summary>
        /// The minimum count of matching system identifiers that IsValid requires.
        /// </summary>
        private uint mNumberOfMatchingIdentifiers;

        /// <summary>
        /// Checks run in order, and the first failure records its error number and returns false.
        /// If all pass, any error already recorded still makes the result false.
        /// </summary>
        public bool IsValid()
        {
            DateTime now = DateTime.UtcNow;
            if (now < EffectiveStartDate || now < SignatureDate)
            {
                LastError = new LicenseError(9300);
                return false;
            }

            if (NumberOfMatchingIdentifiers < mNumberOfMatchingIdentifiers)
            {
                LastError = new LicenseError(9400);
                return false;
            }

            if (LastUpdated > now)
            {
                LastError = new LicenseError(9203);
                return false;
            }

            if (EffectiveEndDate < now)
            {
                LastError = new LicenseError(9203);
                return false;
            }

            VirtualMachineValidation systemValidation = new VirtualMachineValidation();
            systemValidation.Validate();
            if (systemValidation.IsVirtual) {
                LastError = new LicenseError(9302);
                return false;
            }

            if (LastError.ErrorNumber != 0) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fails when CustomerID is 0 or its text differs from the argument. Otherwise the result
        /// is IsValid: with CustomerID 1234, "1234" goes on to IsValid while "01234" returns false.
        /// </summary>
        public bool ValidateCustomer(string ifsCustomerNumber)
        {
            bool valid = true;

            string customerNumber = Customer.CustomerID.ToString();
            if (Customer.CustomerID == 0)
            {
                //data could have been cleared
                valid = false;
            }
            else if (customerNumber != ifsCustomerNumber)
            {
                valid = false;
            }
            else if (!IFSCustomerNumber.Equals(ifsCustomerNumber, StringComparison.CurrentCultureIgnoreCase))
            {
                valid = false;
            }

            return valid && IsValid();
        }

        /// <summary>
        /// Comparing parsed Guids ignores case and brace formatting; a non-Guid value on either
        /// side throws a FormatException.
        /// </summary>
        public bool ValidateComputer(string computerId)
        {
            Guid localComputerId = new Guid(computerId);
            Guid errorComputerId = new Guid(ComputerId);
            return localComputerId.Equals(errorComputerId);
        }

        public void ClearErrors()
        {
            LastError = new LicenseError(0);
        }

        /// <summary>
        /// Records whether the error was zero before writing the file and aliases. If it was, and
        /// the alias write reports two or more corrupted locations, the error set during the write
        /// is cleared.
        /// </summary>
        private void SaveLicenseFile()
        {
            bool cleanupCorruption = false;
            
            if (LastError.ErrorNumber == 0) {
                cleanupCorruption = true;
            }

            WriteLicenseFile(LicenseFilePath);

            int numLocations;
            int numCorrupted;
            WriteAliases(out numLocations, out numCorrupted);

            if (cleanupCorruption && numCorrupted >= 2) {
                ClearErrors();
            }
        }

        /// <summary>
        /// Each setter above already saves, and a final save follows.
        /// </summary>
        public void Renew()
        {
            IsLicensedRemotely = false;
            LastLicenseCheck = DateTime.Now;
            SaveLicenseFile();
        }

        #endregion
    }
}
