// Stand-in for the license server: hosts RefusingLicenseService at the address in App.config.
using System;
using System.ServiceModel;
using System.Threading;

namespace LicenseServer
{
    internal static class Program
    {
        private static void Main()
        {
            using (ServiceHost host = new ServiceHost(typeof(RefusingLicenseService)))
            {
                host.Open();
                Console.WriteLine("License server stand-in at {0}; it refuses every request. Ctrl+C stops it.",
                    host.Description.Endpoints[0].Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
