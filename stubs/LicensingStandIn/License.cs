// Stand-in for the license-file library that src/SoftwareKeyProtection.cs derives from: only the members
// that it calls, written from those calls.
using System;

namespace com.softwarekey.Client.Licensing
{
    /// <summary>
    /// The fields that a license file keeps.
    /// </summary>
    public class License
    {
        public DateTime EffectiveStartDate { get; set; }
        public DateTime EffectiveEndDate { get; set; }
        public DateTime SignatureDate { get; protected set; }
        public DateTime LastUpdated { get; protected set; }
        public string UserDefinedString1 { get; set; }
        public string UserDefinedString2 { get; set; }
        public DateTime UserDefinedDate1 { get; set; }
        public Customer Customer { get; } = new Customer();
        public Product Product { get; } = new Product();
        public LicenseError LastError { get; protected set; } = new LicenseError(0);
    }

    public class Customer
    {
        /// <summary>
        /// 0 for none.
        /// </summary>
        public int CustomerID { get; set; }
    }

    public class Product
    {
        public int ProductID { get; set; }
    }

    public class LicenseError
    {
        /// <summary>
        /// Set when an alias copy of the license file differs from the license file.
        /// </summary>
        public const int AliasMismatch = 9500;

        public LicenseError(int errorNumber)
        {
            ErrorNumber = errorNumber;
        }

        /// <summary>
        /// 0 for none.
        /// </summary>
        public int ErrorNumber { get; private set; }
    }
}
