/*
 * Extends HardwareLicense with a last-updated date and an update-by deadline, and answers how
 * close a license is to needing an update. Both dates use local time and are carried through
 * custom binary serialization next to the base fields.
 */
using CommonLib.Licenses;
using System;
using System.Runtime.Serialization;

namespace ClientLicenseLib
{
    [Serializable()]
    public class LocalHardwareLicense : HardwareLicense
    {
        public DateTime UpdatedOnDate
        {
            get;
            private set;
        }
        
        public DateTime RequireUpdateByDate
        {
            get;
            private set;
        }

        public LocalHardwareLicense(string serialNumber,
            string parentSerialNumber,
            string ifsCustomer,
            string status,
            DateTime subscriptionExpirationDate,
            DateTime updatedOnDate,
            DateTime requireUpdateByDate,
            string hardwareId,
            string licenseBlob,
            UInt64 features)
            :base(serialNumber, parentSerialNumber, ifsCustomer, status, subscriptionExpirationDate, hardwareId, licenseBlob, features)
        {
            UpdatedOnDate = updatedOnDate;
            RequireUpdateByDate = requireUpdateByDate;
        }

        /// <summary>
        /// Conversion from a plain license stamps it as updated now, with the deadline one year
        /// ahead.
        /// </summary>
        public LocalHardwareLicense(HardwareLicense license)
            :this(license.SerialNumber, license.ParentSerialNumber, license.IFSCustomerNumber, license.Status, license.SubscriptionExpirationDate, DateTime.Now, DateTime.Now.AddYears(1), license.HardwareId, license.LicenseBlob, license.Features)
        {
        }

        /// <summary>
        /// Only the date parts are compared, so time of day is ignored: a deadline at 23:00 on day
        /// 10, checked at 08:00 on day 7, gives 3. The result turns negative once the deadline date
        /// has passed.
        /// </summary>
        public int DaysRemainingForUpdate()
        {
            DateTime d = RequireUpdateByDate;
            return (d.Date - DateTime.Now.Date).Days;
        }

        /// <summary>
        /// The int is widened against the uint, so negative values compare correctly. A past
        /// deadline counts as required for any days; with 3 days remaining, days = 7 gives true and
        /// days = 2 gives false.
        /// </summary>
        public bool IsUpdateRequiredWithinXDays(uint days)
        {
            int daysRemaining = DaysRemainingForUpdate();
            return daysRemaining <= days;
            
        }

        /// <summary>
        /// Today's midnight is compared with the full deadline, so expiry starts on the first
        /// calendar day after the deadline's date.
        /// </summary>
        public bool IsUpdateExpired()
        {
            return DateTime.Now.Date > RequireUpdateByDate;
        }

        /// <summary>
        /// The key names must match those written in GetObjectData.
        /// </summary>
        public LocalHardwareLicense(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            UpdatedOnDate = (DateTime)info.GetValue("UpdatedOnDate", typeof(DateTime));
            RequireUpdateByDate = (DateTime)info.GetValue("RequireUpdateByDate", typeof(DateTime));
        }

        /// <summary>
        /// SetType makes the stream rebuild this derived type, so the two extra dates are read back
        /// by the constructor above.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.SetType(typeof(LocalHardwareLicense));
            info.AddValue("UpdatedOnDate", UpdatedOnDate);
            info.AddValue("RequireUpdateByDate", RequireUpdateByDate);
        }

        /// <summary>
        /// Renewal restarts the one-year window from the current local time.
        /// </summary>
        public override void Renew()
        {
            UpdatedOnDate = DateTime.Now;
            RequireUpdateByDate = DateTime.Now.AddYears(1);
        }
     
    }
}
