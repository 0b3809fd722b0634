/*
 * A serializable list of local licenses, built from a base license list or from a chosen subset.
 * It can report licenses whose update deadline has passed or is near. It serializes as a single
 * "Licenses" entry holding a List, which the serialization binder accepts as a List of an allowed
 * type.
 */
using CommonLib.Licenses;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ClientLicenseLib
{
    [Serializable()]
    public class LocalLicenseList : LicenseList<LocalHardwareLicense>
    {
        public LocalLicenseList()
            : base()
        {
        }
        
        /// <summary>
        /// Every incoming license gets a fresh one-year deadline through the LocalHardwareLicense
        /// conversion constructor.
        /// </summary>
        public LocalLicenseList(LicenseList<HardwareLicense> licenses)
            :this()
        {
            foreach (HardwareLicense license in licenses.Licenses)
            {
                LocalHardwareLicense localLicense = new LocalHardwareLicense(license);
                AddLicense(localLicense);
            }
        }

        /// <summary>
        /// Collects only licenses whose deadline date has already passed.
        /// </summary>
        public List<LocalHardwareLicense> UpdateRequiredLicenses()
        {
            List<LocalHardwareLicense> list = new List<LocalHardwareLicense>();

            foreach (LocalHardwareLicense license in Licenses)
            {
                if(license.IsUpdateExpired())
                    list.Add(license); 
            }

            return list;
        }

        /// <summary>
        /// Already-expired licenses are included too, because their remaining days are negative.
        /// </summary>
        public List<LocalHardwareLicense> RequiresUpdateWithinXDays(uint days)
        {
            List<LocalHardwareLicense> list = new List<LocalHardwareLicense>();

            foreach (LocalHardwareLicense license in Licenses)
            {
                if (license.IsUpdateRequiredWithinXDays(days))
                    list.Add(license);
            }

            return list;
        }

        /// <summary>
        /// Reads back the single entry written by GetObjectData.
        /// </summary>
        public LocalLicenseList(SerializationInfo info, StreamingContext context)
        {
            mLicenses = (List<LocalHardwareLicense>)info.GetValue("Licenses", typeof(List<LocalHardwareLicense>));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The identity ConvertAll yields a new List holding the same license objects, so the
            // serialized list is separate from mLicenses.
            List<LocalHardwareLicense> toInclude = mLicenses.ConvertAll((LocalHardwareLicense x) => { return x; });
            info.AddValue("Licenses", toInclude);
        }

        /// <summary>
        /// The result holds the restricted licenses in the order given.
        /// </summary>
        public static LocalLicenseList GetLocalLicenseListSubset(LocalLicenseList fullList, List<LocalHardwareLicense> restrictedLicenses)
        {
            LocalLicenseList list = new LocalLicenseList();

            foreach (LocalHardwareLicense license in restrictedLicenses)
            {
                list.AddLicense(license);
            }

            return list;
        }

    }
}
