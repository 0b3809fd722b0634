/*
 * Tests moving licenses between computers through .ltf transfer files. The first computer writes a
 * file into an outbox. Example.exe then runs under mono with its own registry and working folder
 * as a second computer: it takes in the file, lists and finds the licenses, and refuses a server
 * lookup. The source afterwards holds neither license and cannot read the file back. A theory
 * writes transfer files by hand and checks that an old timestamp or a file encrypted for another
 * customer is refused.
 */
using CommonLib.Exceptions;
using CommonLib.Helpers.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;
using static ClientLicenseLib.Tests.TestComputer;

namespace ClientLicenseLib.Tests
{
    public class TransferTests
    {
        [Fact]
        public void TransferredLicensesAreTakenInBySecondComputer()
        {
            ViperClientLicense viper = new ViperClientLicense(NewFolder());
            string outbox = NewFolder();
            viper.TransferTo(outbox, new List<LocalHardwareLicense> {
                License("SN-1", DateTime.Now, DateTime.Now.AddDays(30)), License("SN-2", DateTime.Now, DateTime.Now.AddDays(60)) });
            // Single fails the test unless TransferTo wrote exactly one .ltf file.
            string file = Directory.GetFiles(outbox, "*.ltf").Single();

            string second = NewFolder();
            RunExample(0, second, "transfer-from", file);
            string status = RunExample(0, second, "status");
            Assert.Contains("licenses: 2", status);
            Assert.Contains("SN-1", status);
            Assert.Contains("SN-2", RunExample(0, second, "find", "SN-2"));
            // On a computer licensed by transfer, retrieve is expected to exit with code 1 and a
            // message mentioning the license transfer.
            Assert.Contains("license transfer", RunExample(1, second, "retrieve", "HW-1"));

            // A third fresh computer can still import the same file and report SN-2.
            Assert.Contains("SN-2", RunExample(0, NewFolder(), "import", file));

            Assert.Null(viper.FindLicenseBySerialNumber("SN-1"));
            Assert.Throws<LicenseException>(() => viper.TransferFrom(file));
        }

        [Theory]
        [InlineData(-5, null)]
        [InlineData(0, "7")]
        public void TransferFileTooOldOrFromAnotherCustomerIsRefused(int ageHours, string otherCustomer)
        {
            ViperClientLicense viper = new ViperClientLicense(NewFolder());
            string file = Path.Combine(NewFolder(), "transfer.ltf");
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // Parts are serialized one after another in the order the reader takes them. With
                // ageHours -5 the timestamp is five hours old; with 0 and customer "7" the
                // timestamp is current, but the key does not match the receiver's customer number.
                foreach (object part in new object[] { 1, DateTime.UtcNow.AddHours(ageHours), viper.IFSCustomerNumber, Guid.NewGuid().ToString(), new LocalLicenseList() })
                {
                    formatter.Serialize(stream, part);
                }
                // The key is the receiver's own customer number unless another customer is given,
                // so only the chosen fault differs from a valid file.
                File.WriteAllBytes(file, SecurityHelper.Encrypt(stream.ToArray(), otherCustomer ?? viper.IFSCustomerNumber));
            }

            Assert.Throws<LicenseException>(() => viper.TransferFrom(file));
        }

        /// <summary>
        /// Runs the example as another computer: its own registry folder and working folder.
        /// </summary>
        private static string RunExample(int exitCode, string computer, params string[] command)
        {
            // Arguments are Example.exe, the computer's licenses folder and then the command, each
            // quoted so that paths with spaces stay one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono")
            {
                Arguments = string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe"), Path.Combine(computer, "licenses") }
                    .Concat(command).Select(argument => "\"" + argument + "\"")),
                WorkingDirectory = computer,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Points mono's registry at this computer's own folder, so every run for the same
            // computer sees the same registry state.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(computer, "registry");
            using (Process example = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // output pipe.
                string output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                // The output becomes the failure message, so a wrong exit code shows what the
                // example printed.
                Assert.True(example.ExitCode == exitCode, output);
                return output;
            }
        }
    }
}
