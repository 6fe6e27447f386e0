using System;
using System.Net;
using System.Net.Sockets;
using DALVALIA.Licensing;
using LicenceServer;

namespace LicensingExample
{
    /// <summary>
    /// Machine fingerprint, encrypted registry storage and one request to the licensing service
    /// (here the refusing stand-in on this machine).
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // a free loopback port for the stand-in licensing service
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new RefusingLicenceServer($"http://127.0.0.1:{port}/");
            server.Start();

            // stores the fingerprint in HKLM\SOFTWARE\DALVALIA\Storage on the first run, compares it afterwards
            var controller = new DALVALIALicenseController($"http://127.0.0.1:{port}/timeweb/web", "example-passphrase");
            foreach (string warning in controller.Warnings) Console.WriteLine("Warning: " + warning);
            foreach (string error in controller.Errors) Console.WriteLine("Error: " + error);

            var storage = new RegistryStorage(RegistryStorage.RegistryTarget.User, @"SOFTWARE\DALVALIA\LicensingExample", "example-salt");
            storage["LastRun"] = DateTime.Now.ToString("s");
            Console.WriteLine("Stored and read back: LastRun = " + storage["LastRun"]);

            var answer = controller.UploadAndGetWebResult(controller.RemoteServiceUri,
                new DALVALIALicenseTransferTicketField() { ColumnName = "Fingerprint", Value = DALVALIALicenseFingerprint.GetFingerprint().Fingerprint });
            Console.WriteLine($"Licensing service answered: {answer.ColumnName} = {answer.Value}");

            server.Stop();
        }
    }
}
