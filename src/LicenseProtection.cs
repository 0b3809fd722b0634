/*
 * Keeps this machine's in-memory license list and moves it in and out of encrypted files, leaving
 * customer, computer and validity checks to an IProtection. Export writes five values in a fixed
 * order with BinaryFormatter: a version number, a UTC timestamp, the customer number, the computer
 * id and the license list. It then encrypts them, keyed by the customer number. Import decrypts
 * the file and reads the same five values in the same order, through a binder that limits which
 * types may be created. Imported or remote lists replace Licenses only after validation passes.
 */
using CommonLib.Exceptions;
using CommonLib.Helpers.Utilities;
using CommonLib.Licenses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ClientLicenseLib
{
    public class LicenseProtection
    {
        /// <summary>
        /// Starts empty and is only ever replaced as a whole by SetLicenses; lists are never
        /// merged.
        /// </summary>
        public LocalLicenseList Licenses
        {
            get;
            private set;
        }

        /// <summary>
        /// Null is rejected here because every other member reads through Protection.
        /// </summary>
        public LicenseProtection(IProtection protection)
        {
            if (protection == null) {
                throw new CommonLib.Exceptions.LicenseException("Protection must be specified and cannot be null.");
            }

            Protection = protection;
            Licenses = new LocalLicenseList();
        }

        public IProtection Protection
        {
            get;
            private set;
        }
        
        /// <summary>
        /// The file name is fixed and sits under the protection's license directory.
        /// </summary>
        public string LicenseDataStore
        {
            get
            {
                return Path.Combine(Protection.LicenseDirectory, "Viper.lds");
            }
        }

        /// <summary>
        /// The parent directory is created on demand, so a new path works on the first export;
        /// DecodeFile passes the same customer number to Decrypt.
        /// </summary>
        private void EncodeFile(byte[] data, string path)
        {
            byte[] encrypted = SecurityHelper.Encrypt(data, Protection.IFSCustomerNumber);
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }
            File.WriteAllBytes(path, encrypted);
        }

        private byte[] DecodeFile(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            return SecurityHelper.Decrypt(bytes, Protection.IFSCustomerNumber);
        }

        /// <summary>
        /// Each license is wrapped as a local license stamped with the current time and a one-year
        /// update deadline. The local ComputerId is given as the source id, so the computer check
        /// compares that id with itself.
        /// </summary>
        internal void ImportRemoteLicenses(LicenseList<HardwareLicense> list, string ifsCustomer)
        {
            LocalLicenseList localList = new LocalLicenseList(list);
            SetLicenses(localList, ifsCustomer, Protection.ComputerId, DateTime.UtcNow, false);
        }

        /// <summary>
        /// The read order below must match the write order in ExportLicenses. Any failure is
        /// rethrown as a LicenseException with the original as inner exception: decryption, a type
        /// refused by the binder, a bad cast or a failed validation.
        /// </summary>
        internal void ImportLocalLicenses(string filePath, bool isTransfer)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(DecodeFile(filePath)))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    IFormatter formatter = new BinaryFormatter();
                    // Without the binder, the formatter would create whatever type the stream
                    // names; BindToType refuses anything IsAllowed rejects.
                    formatter.Binder = new LicenseSerializationBinder();
                    int version = (int)formatter.Deserialize(stream);
                    DateTime timestamp = (DateTime)formatter.Deserialize(stream);
                    string ifsCustomerNumber = (string)formatter.Deserialize(stream);
                    string computerId = (string)formatter.Deserialize(stream);
                    LocalLicenseList licenses = formatter.Deserialize(stream) as LocalLicenseList;

                    SetLicenses(licenses, ifsCustomerNumber, computerId, timestamp, isTransfer);
                }
            }
            catch (Exception exception)
            {
                throw new CommonLib.Exceptions.LicenseException("Could not import licenses.", exception);
            }
        }

        /// <summary>
        /// Three checks: the customer check, a source computer that differs from this one, and a
        /// timestamp within 240 minutes of now in either direction. A file exported at 10:00 UTC
        /// imports at 13:59 but is refused at 14:01. Both ids must parse as Guids, or the Guid
        /// constructor throws.
        /// </summary>
        private void ValidateTransferFrom(string ifsCustomerNumber, DateTime timestamp, string computerId)
        {
            ValidateCustomer(ifsCustomerNumber);
            Guid localComputerId = new Guid(Protection.ComputerId);
            Guid errorComputerId = new Guid(computerId);
            if (localComputerId.Equals(errorComputerId))
            {
                throw new LicenseException("Licenses cannot be transfered to the computer that the licenses were transfered from.");
            }
            
            if (Math.Abs((timestamp - DateTime.UtcNow).TotalMinutes) > 240)
            {
                throw new LicenseException("This license file has expired and can no longer be imported.");
            }
        }

        /// <summary>
        /// Every check runs before any state changes, so a throw leaves the previous customer and
        /// license list untouched.
        /// </summary>
        private void SetLicenses(LocalLicenseList list, string ifsCustomerNumber, string computerId, DateTime timeStamp, bool isTransfer)
        {
            if (isTransfer)
            {
                ValidateTransferFrom(ifsCustomerNumber, timeStamp, computerId);
            }
            else
            {
                ValidateComputer(computerId);
            }

            ValidateLicenses(list);
            Protection.SetCustomer(ifsCustomerNumber);
            Licenses = list;
        }

        /// <summary>
        /// The inner ExportLicenses leaves its stream positioned at the end. CopyTo reads from the
        /// current position, so without the Seek the encrypted file would be empty.
        /// </summary>
        internal void ExportLicenses(string path, List<LocalHardwareLicense> licenseFilter)
        {
            using (Stream stream = ExportLicenses(licenseFilter))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(ms);

                    EncodeFile(ms.ToArray(), path);
                }
            }
        }

        /// <summary>
        /// A null restrictedLicenses exports every license; otherwise only the given licenses are
        /// written.
        /// </summary>
        private Stream ExportLicenses(List<LocalHardwareLicense> restrictedLicenses)
        {
            MemoryStream ms = new MemoryStream();
            IFormatter formatter = new BinaryFormatter();
            formatter.Serialize(ms, 1); //Version that can be checked on import
            formatter.Serialize(ms, DateTime.UtcNow);
            formatter.Serialize(ms, Protection.IFSCustomerNumber);
            formatter.Serialize(ms, Protection.ComputerId);
            
            if(restrictedLicenses == null) 
                formatter.Serialize(ms, Licenses);
            else
                formatter.Serialize(ms, LocalLicenseList.GetLocalLicenseListSubset(Licenses, restrictedLicenses));
            // The stream is returned unrewound and undisposed; the caller owns it and must seek
            // before reading.
            return ms;
        }

        /// <summary>
        /// The file name is the UTC time down to the second in 14 digits, followed by the .ltf
        /// extension.
        /// </summary>
        internal void TransferTo(string directoryPath, List<LocalHardwareLicense> licenses)
        {
            string filename = DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".ltf";
            string filePath = Path.Combine(directoryPath, filename);

            ExportLicenses(filePath, licenses);
        }

        /// <summary>
        /// The remote flag is set only after the import returns, so a failed transfer leaves it
        /// unchanged.
        /// </summary>
        internal void TransferFrom(string filePath)
        {
            ImportLocalLicenses(filePath, true);
            Protection.IsLicensedRemotely = true;
        }

        /// <summary>
        /// Protection.Renew clears the remote flag and records the check time, then the list's own
        /// Renew runs.
        /// </summary>
        public void LicensingRenewed()
        {
            Protection.Renew();
            Licenses.Renew();
        }

       
        private void ValidateLicenses(LocalLicenseList licenseList)
        {
            string ifsCustomerNumber = Protection.IFSCustomerNumber;
            if (ifsCustomerNumber.Equals("0"))
            {
                if (licenseList.Licenses.Count > 0) { 
                    ifsCustomerNumber = licenseList.Licenses[0].IFSCustomerNumber;
                }
            }
        }

        /// <summary>
        /// Throws only when validation fails and a customer is already stored. A protection still
        /// at customer "0" accepts any number, which SetLicenses then stores.
        /// </summary>
        public void ValidateCustomer(string ifsCustomerNumber)
        {
            if (!Protection.ValidateCustomer(ifsCustomerNumber) && Protection.HasCustomer)
            {
                throw new LicenseException("Customer Validation Failure.  Unauthorized attempt to change customer.");
            }
        }

        /// <summary>
        /// Throws whenever the ids differ as Guids; see SoftwareKeyProtection.ValidateComputer.
        /// </summary>
        public void ValidateComputer(string computerId)
        {
            if (!Protection.ValidateComputer(computerId))
            {
                throw new LicenseException("Computer Validation Failure.  Unauthorized attempt to change license data.");
            }
        }

        public void ClearErrors()
        {
            Protection.ClearErrors();
        }

        /// <summary>
        /// Each type name in the stream is resolved against its assembly. Unknown or refused types
        /// raise a SerializationException, which ImportLocalLicenses wraps.
        /// </summary>
        private sealed class LicenseSerializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Type not allowed in license file: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type, and generics only as List&lt;T&gt; with
            /// allowed arguments. Delegates are rejected before the assembly test, even ones
            /// defined in the license assemblies. For example, List&lt;LocalHardwareLicense&gt;
            /// passes while Dictionary&lt;string,string&gt; fails.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                if (type.IsGenericType)
                {
                    if (type.GetGenericTypeDefinition() != typeof(List<>))
                    {
                        return false;
                    }
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                        {
                            return false;
                        }
                    }
                    return true;
                }

                if (typeof(Delegate).IsAssignableFrom(type))
                {
                    return false;
                }

                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)
                    || type == typeof(Guid) || type == typeof(decimal) || type == typeof(TimeSpan)
                    || type.Assembly == typeof(LocalHardwareLicense).Assembly
                    || type.Assembly == typeof(HardwareLicense).Assembly;
            }
        }
    }
}
