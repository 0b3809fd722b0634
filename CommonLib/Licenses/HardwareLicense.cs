/*
 * Holds one license's eight fields, which can be set only by the public constructor or, when a
 * BinaryFormatter reads a license back, by the protected serialization constructor. GetObjectData
 * writes the same eight names and types that constructor reads, so a field added to one and not
 * the other breaks reading. A derived class can add its own entries by overriding GetObjectData
 * and chaining to the protected constructor.
 */
using System;
using System.Runtime.Serialization;

namespace CommonLib.Licenses
{
    /// <summary>
    /// A license for one piece of hardware, as the license service issues it.
    /// </summary>
    [Serializable()]
    public class HardwareLicense : ISerializable
    {
        public string SerialNumber { get; private set; }
        public string ParentSerialNumber { get; private set; }
        public string IFSCustomerNumber { get; private set; }
        public string Status { get; private set; }
        public DateTime SubscriptionExpirationDate { get; private set; }
        public string HardwareId { get; private set; }
        public string LicenseBlob { get; private set; }
        public UInt64 Features { get; private set; }

        public HardwareLicense(string serialNumber,
            string parentSerialNumber,
            string ifsCustomer,
            string status,
            DateTime subscriptionExpirationDate,
            string hardwareId,
            string licenseBlob,
            UInt64 features)
        {
            SerialNumber = serialNumber;
            ParentSerialNumber = parentSerialNumber;
            IFSCustomerNumber = ifsCustomer;
            Status = status;
            SubscriptionExpirationDate = subscriptionExpirationDate;
            HardwareId = hardwareId;
            LicenseBlob = licenseBlob;
            Features = features;
        }

        /// <summary>
        /// Called by the formatter. Each Get call throws SerializationException when its name is
        /// missing, so data lacking any one of the eight entries cannot be read as this type.
        /// </summary>
        protected HardwareLicense(SerializationInfo info, StreamingContext context)
        {
            SerialNumber = info.GetString("SerialNumber");
            ParentSerialNumber = info.GetString("ParentSerialNumber");
            IFSCustomerNumber = info.GetString("IFSCustomerNumber");
            Status = info.GetString("Status");
            SubscriptionExpirationDate = info.GetDateTime("SubscriptionExpirationDate");
            HardwareId = info.GetString("HardwareId");
            LicenseBlob = info.GetString("LicenseBlob");
            Features = info.GetUInt64("Features");
        }

        /// <summary>
        /// An override should call this method so that the eight base entries stay in the data that
        /// the protected constructor expects.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("SerialNumber", SerialNumber);
            info.AddValue("ParentSerialNumber", ParentSerialNumber);
            info.AddValue("IFSCustomerNumber", IFSCustomerNumber);
            info.AddValue("Status", Status);
            info.AddValue("SubscriptionExpirationDate", SubscriptionExpirationDate);
            info.AddValue("HardwareId", HardwareId);
            info.AddValue("LicenseBlob", LicenseBlob);
            info.AddValue("Features", Features);
        }

        /// <summary>
        /// A license as issued keeps no update dates, so there is nothing to renew here; a license kept on a
        /// computer renews its own.
        /// </summary>
        public virtual void Renew()
        {
        }
    }
}
