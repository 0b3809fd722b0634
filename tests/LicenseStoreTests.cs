/*
 * Tests local license state. The computer id survives deletion of the license file, and IsValid
 * follows the virtual machine check. LicenseProtection refuses other computers and customers,
 * LocalLicenseList selects licenses by their update dates, and LicensingRenewed clears the remote
 * flag and renews every license. Each test starts from a new empty folder from NewFolder.
 */
using CommonLib.Exceptions;
using com.softwarekey.Client.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using static ClientLicenseLib.Tests.TestComputer;

namespace ClientLicenseLib.Tests
{
    public class LicenseStoreTests
    {
        [Fact]
        public void StoreKeepsItsComputerIdWhenTheLicenseFileIsDeleted()
        {
            string folder = NewFolder();
            ViperClientLicense viper = new ViperClientLicense(folder);
            string licenseFile = Path.Combine(folder, "Viper.lf");
            // Building ViperClientLicense on an empty folder creates Viper.lf and starts with
            // customer number "0".
            Assert.True(File.Exists(licenseFile));
            Assert.Equal("0", viper.IFSCustomerNumber);
            string computerId = new SoftwareKeyProtection("Viper", 1, folder).ComputerId;
            Assert.True(Guid.TryParse(computerId, out _));

            File.Delete(licenseFile);
            // A new protection on the same folder still reports the same id after Viper.lf is
            // gone, so the id is not kept only in that file.
            Assert.Equal(computerId, new SoftwareKeyProtection("Viper", 1, folder).ComputerId);
        }

        [Fact]
        public void IsValidAgreesWithTheVirtualMachineCheck()
        {
            VirtualMachineValidation host = new VirtualMachineValidation();
            host.Validate();
            // IsValid is expected to be false exactly on a virtual machine, so the test passes on
            // either kind of host.
            Assert.Equal(!host.IsVirtual, new ViperClientLicense(NewFolder()).IsValid());
        }

        [Fact]
        public void AnotherComputerOrCustomerIsRefused()
        {
            SoftwareKeyProtection protection = new SoftwareKeyProtection("Viper", 1, NewFolder());
            LicenseProtection licenseProtection = new LicenseProtection(protection);
            // A fresh random GUID cannot match the computer id, while the computer's own id passes
            // without throwing.
            Assert.Throws<LicenseException>(() => licenseProtection.ValidateComputer(Guid.NewGuid().ToString()));
            licenseProtection.ValidateComputer(protection.ComputerId);

            // With the starting customer "0", checking "5" passes; after SetCustomer("5"),
            // checking "6" must fail.
            licenseProtection.ValidateCustomer("5");
            protection.SetCustomer("5");
            try
            {
                Assert.Throws<LicenseException>(() => licenseProtection.ValidateCustomer("6"));
            }
            finally
            {
                // Restores the starting customer even when the assertion fails, so later tests do
                // not see customer "5".
                protection.SetCustomer("0");
            }
        }

        [Fact]
        public void LicensesDueForUpdate()
        {
            LocalLicenseList list = new LocalLicenseList();
            LocalHardwareLicense dueSoon = License("SN-1", DateTime.Now.AddDays(-300), DateTime.Now.AddDays(5));
            LocalHardwareLicense updatedYesterday = License("SN-2", DateTime.Now.AddDays(-1), DateTime.Now.AddYears(1));
            LocalHardwareLicense overdue = License("SN-3", DateTime.Now.AddYears(-1), DateTime.Now.AddDays(-2));
            list.AddLicense(dueSoon);
            list.AddLicense(updatedYesterday);
            list.AddLicense(overdue);

            // With a 30-day window, SN-1 (due in 5 days) and SN-3 (2 days past due) qualify, but
            // SN-2 (due in a year) does not. Only the past-due SN-3 counts as update required.
            // Results keep insertion order.
            Assert.Equal(new List<LocalHardwareLicense> { dueSoon, overdue }, list.RequiresUpdateWithinXDays(30));
            Assert.Equal(new List<LocalHardwareLicense> { overdue }, list.UpdateRequiredLicenses());
            Assert.Equal(5, dueSoon.DaysRemainingForUpdate());
        }

        [Fact]
        public void LicensingRenewedEndsTheTransferAndRenewsEachLicense()
        {
            SoftwareKeyProtection protection = new SoftwareKeyProtection("Viper", 1, NewFolder());
            protection.IsLicensedRemotely = true;
            LicenseProtection licenseProtection = new LicenseProtection(protection);
            licenseProtection.Licenses.AddLicense(License("SN-1", DateTime.Now.AddYears(-1), DateTime.Now.AddDays(3)));

            licenseProtection.LicensingRenewed();

            Assert.False(protection.IsLicensedRemotely);
            // SN-1 was due in 3 days and must now be due one year from today; comparing only dates
            // keeps the check independent of the time of day.
            Assert.Equal(DateTime.Now.AddYears(1).Date, licenseProtection.Licenses.Licenses[0].RequireUpdateByDate.Date);
        }
    }
}
