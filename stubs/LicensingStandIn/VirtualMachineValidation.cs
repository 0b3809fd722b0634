// Stand-in for the license-file library that src/SoftwareKeyProtection.cs derives from: only the members
// that it calls, written from those calls.
using System.IO;
using System.Linq;

namespace com.softwarekey.Client.Utils
{
    /// <summary>
    /// Tells whether this computer is a virtual machine: on Linux, whether the processor reports the
    /// hypervisor flag in /proc/cpuinfo.
    /// </summary>
    public class VirtualMachineValidation
    {
        private const string CpuInfoPath = "/proc/cpuinfo";

        public bool IsVirtual { get; private set; }

        public void Validate()
        {
            IsVirtual = File.Exists(CpuInfoPath) && File.ReadAllLines(CpuInfoPath)
                .Any(line => line.StartsWith("flags") && line.Split(' ', '\t').Contains("hypervisor"));
        }
    }
}
