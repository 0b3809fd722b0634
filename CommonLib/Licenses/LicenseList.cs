/*
 * Wraps a list of one HardwareLicense type. The whole list is stored as the single entry
 * "Licenses", so each element is written and read by its own serialization members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CommonLib.Licenses
{
    [Serializable()]
    public class LicenseList<T> : ISerializable where T : HardwareLicense
    {
        protected List<T> mLicenses;

        public LicenseList()
        {
            mLicenses = new List<T>();
        }

        protected LicenseList(SerializationInfo info, StreamingContext context)
        {
            mLicenses = (List<T>)info.GetValue("Licenses", typeof(List<T>));
        }

        /// <summary>
        /// Returns the inner list itself, not a copy, so a caller's changes show up in this
        /// LicenseList.
        /// </summary>
        public List<T> Licenses
        {
            get
            {
                return mLicenses;
            }
        }

        public void AddLicense(T license)
        {
            mLicenses.Add(license);
        }

        /// <returns>The license with that serial number, or null when none has it.</returns>
        public T FindLicenseBySerialNumber(string serialNumber)
        {
            // Uses string ==, which is ordinal and case-sensitive. With duplicates, the first in
            // list order wins.
            return mLicenses.Find(license => license.SerialNumber == serialNumber);
        }

        public void Renew()
        {
            foreach (T license in mLicenses)
            {
                license.Renew();
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Licenses", mLicenses);
        }
    }
}
