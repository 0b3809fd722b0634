/*
 * Command-line front end. args[0] is the license folder, args[1] is the command and the rest are
 * its values. Main opens a ViperClientLicense on the folder and runs one command; after the
 * commands that change the licenses held, it prints them. Exit codes are 0 on success, 1 on a
 * license or service error or an unknown serial, and 2 on bad usage.
 */
using ClientLicenseLib;
using CommonLib.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;

namespace Example
{
    /// <summary>
    /// The caller's part: opens the license store of this computer in the folder given and runs one command.
    /// </summary>
    internal static class Program
    {
        private const string Usage = @"usage: mono Example.exe <licenseFolder> <command>
commands:
  status                              customer, validity and the licenses held
  find <serial>                       the license with that serial number
  retrieve <hardwareId>...            ask the license service by hardware ids
  retrieve-ifs <customerId>...        ask the license service by customer ids
  retrieve-parent <parentSerial>...   ask the license service by parent serials
  import <file>                       import a transfer file (kept in memory only)
  transfer-to <folder> [serial...]    write the licenses held, or those given, to a transfer file
  transfer-from <file>                take in a transfer file made on another computer";

        private static int Main(string[] args)
        {
            string command = args.Length > 1 ? args[1] : null;
            string[] values = args.Skip(2).ToArray();
            // Only status may run without values. With fewer than two arguments the command is
            // null, so "Example.exe /lic find" and a bare "Example.exe" both print usage and
            // return 2.
            if (command == null || (values.Length == 0 && command != "status"))
            {
                Console.WriteLine(Usage);
                return 2;
            }

            try
            {
                // Inside the try, so a LicenseException or CommunicationException raised while the
                // store opens is reported like any other.
                ViperClientLicense license = new ViperClientLicense(args[0]);
                switch (command)
                {
                    case "status":
                        Console.WriteLine("customer: " + license.IFSCustomerNumber);
                        Console.WriteLine("valid: " + license.IsValid());
                        Print(license.GetLicenses());
                        return 0;
                    case "find":
                        LocalHardwareLicense found = license.FindLicenseBySerialNumber(values[0]);
                        if (found == null)
                        {
                            Console.WriteLine("no license has serial number " + values[0]);
                            return 1;
                        }
                        Print(new List<LocalHardwareLicense> { found });
                        return 0;
                    case "retrieve":
                        license.RetrieveLicenses(values);
                        break;
                    case "retrieve-ifs":
                        license.RetrieveLicensesIFS(values);
                        break;
                    case "retrieve-parent":
                        license.RetrieveLicensesParent(values);
                        break;
                    case "import":
                        license.RetrieveLicensesLocal(new string[0], values[0]);
                        break;
                    case "transfer-to":
                        // Every serial after the folder must match a held license, or the command
                        // stops with a LicenseException before TransferTo runs. With no serials
                        // the list is empty and null is passed instead.
                        List<LocalHardwareLicense> chosen = values.Skip(1).Select(serial => license.FindLicenseBySerialNumber(serial)
                            ?? throw new LicenseException("No license has serial number " + serial + ".")).ToList();
                        license.TransferTo(values[0], chosen.Count > 0 ? chosen : null);
                        // Reports the .ltf file with the latest write time in that folder as the
                        // one just written.
                        Console.WriteLine("wrote " + Directory.GetFiles(values[0], "*.ltf").OrderBy(File.GetLastWriteTimeUtc).Last());
                        return 0;
                    case "transfer-from":
                        license.TransferFrom(values[0]);
                        break;
                    default:
                        Console.WriteLine(Usage);
                        return 2;
                }
                // The retrieve, import and transfer-from commands reach this line, so the licenses
                // held after the change are printed.
                Print(license.GetLicenses());
                return 0;
            }
            catch (Exception exception) when (exception is LicenseException || exception is CommunicationException)
            {
                // The inner exception's message is appended after a space, so a wrapped cause
                // prints on the same line as the outer message.
                Console.WriteLine(exception.Message + (exception.InnerException == null ? "" : " " + exception.InnerException.Message));
                return 1;
            }
        }

        private static void Print(List<LocalHardwareLicense> licenses)
        {
            Console.WriteLine("licenses: " + licenses.Count);
            foreach (LocalHardwareLicense license in licenses)
            {
                // DaysRemainingForUpdate and IsUpdateExpired are evaluated at print time for each
                // license.
                Console.WriteLine("  {0}  status {1}  {2} days left to update  update expired: {3}",
                    license.SerialNumber, license.Status, license.DaysRemainingForUpdate(), license.IsUpdateExpired());
            }
        }
    }
}
