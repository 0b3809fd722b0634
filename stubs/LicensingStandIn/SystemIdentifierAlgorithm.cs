// Stand-in for the license-file library that src/SoftwareKeyProtection.cs derives from: only the members
// that it calls, written from those calls.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace com.softwarekey.Client.Licensing
{
    /// <summary>
    /// One value that identifies this computer's hardware.
    /// </summary>
    public abstract class SystemIdentifierAlgorithm
    {
        public abstract string GetValue();
    }

    public class NicIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
        /// <returns>The addresses of the network adapters, loopback aside.</returns>
        public override string GetValue()
        {
            return string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(adapter => adapter.GetPhysicalAddress().ToString())
                .OrderBy(address => address));
        }
    }

    public class ComputerNameIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
        public override string GetValue()
        {
            return Environment.MachineName;
        }
    }

    public class HardDiskVolumeSerialIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
        private const string MachineIdPath = "/etc/machine-id";

        /// <returns>Linux has no volume serial: the id that the system volume's installation was given.</returns>
        public override string GetValue()
        {
            return File.Exists(MachineIdPath) ? File.ReadAllText(MachineIdPath).Trim() : string.Empty;
        }
    }
}
