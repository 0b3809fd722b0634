using ClientLicenseLib;
using System;
using System.IO;
using Xunit;

// The tests of this process are one computer (one registry folder and working folder, given by tests/run):
// they share its alias copies, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientLicenseLib.Tests
{
    internal static class TestComputer
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static LocalHardwareLicense License(string serialNumber, DateTime updatedOn, DateTime requireUpdateBy)
        {
            return new LocalHardwareLicense(serialNumber, "P-" + serialNumber, "0", "Active", DateTime.Now.AddYears(2),
                updatedOn, requireUpdateBy, "HW-" + serialNumber, "blob", 1);
        }
    }
}
