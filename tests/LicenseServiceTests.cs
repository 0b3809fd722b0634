/*
 * Tests that each remote license lookup of ViperClientLicense fails with a service fault naming
 * the server operation it called, and that the failure leaves no licenses in memory and no
 * Viper.lds file in the working folder. xUnit builds a new instance for every test, so the
 * constructor opens the WCF host before each test and Dispose closes it afterwards. One more test
 * marks the computer as licensed remotely and expects a LicenseException instead of a fault.
 */
using CommonLib.Exceptions;
using LicenseServer;
using System;
using System.IO;
using System.ServiceModel;
using Xunit;
using static ClientLicenseLib.Tests.TestComputer;

namespace ClientLicenseLib.Tests
{
    /// <summary>
    /// Against the license server stand-in, hosted here at the address in App.config.
    /// </summary>
    public class LicenseServiceTests : IDisposable
    {
        private readonly ServiceHost mServer = new ServiceHost(typeof(RefusingLicenseService));

        public LicenseServiceTests()
        {
            mServer.Open();
        }

        public void Dispose()
        {
            mServer.Close();
        }

        [Fact]
        public void RetrieveByHardwareIdsIsRefused()
        {
            AssertRefused(viper => viper.RetrieveLicenses(new[] { "HW-1" }), "GetLicensesByHardwareIds");
        }

        [Fact]
        public void RetrieveByCustomerListIsRefused()
        {
            AssertRefused(viper => viper.RetrieveLicensesIFS(new[] { "7" }), "GetLicensesByIfsIds");
        }

        [Fact]
        public void RetrieveByParentSerialsIsRefused()
        {
            AssertRefused(viper => viper.RetrieveLicensesParent(new[] { "P-1" }), "GetLicensesByParentIds");
        }

        [Fact]
        public void ComputerLicensedByTransferDoesNotAskTheServer()
        {
            string folder = NewFolder();
            SoftwareKeyProtection protection = new SoftwareKeyProtection("Viper", 1, folder);
            // The flag has to reach the separate ViperClientLicense built below, so it outlives
            // this object; the finally block clears it even when the assertion fails.
            protection.IsLicensedRemotely = true;
            try
            {
                Assert.Throws<LicenseException>(() => new ViperClientLicense(folder).RetrieveLicenses(new[] { "HW-1" }));
            }
            finally
            {
                protection.IsLicensedRemotely = false;
            }
        }

        /// <summary>
        /// Each call gets a fresh folder, so a missing Viper.lds shows that the failed call wrote
        /// nothing.
        /// </summary>
        private static void AssertRefused(Action<ViperClientLicense> retrieve, string operation)
        {
            string folder = NewFolder();
            ViperClientLicense viper = new ViperClientLicense(folder);

            FaultException refusal = Assert.ThrowsAny<FaultException>(() => retrieve(viper));

            // The operation name in the message ties the fault to the expected server call, not
            // just to any refusal.
            Assert.Contains(operation, refusal.Message);
            Assert.Empty(viper.GetLicenses());
            Assert.False(File.Exists(Path.Combine(folder, "Viper.lds")));
        }
    }
}
