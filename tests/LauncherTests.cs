using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using DALVALIA.Licensing;
using JB.Modules.Networking;
using telriNoAppLauncher;
using Xunit;

namespace telriNo.Tests
{
    /// <summary>
    /// 005 (tray launcher) against the values telriNo's QuickRecordWindow stores (CurrentUser, its salt).
    /// </summary>
    public class LauncherTests
    {
        /// <summary>
        /// The storage as 004's QuickRecordWindow opens it. Static like there: on Mono, closing one key of a path
        /// (RegistryStorage's finalizer) invalidates every open key of that path, Operations' too.
        /// </summary>
        static readonly RegistryStorage QuickRecordWindowStorage =
            new RegistryStorage(RegistryStorage.RegistryTarget.User, @"SOFTWARE\DALVALIA\telriNo\ServerConfig", "YOUR_REGISTRY_SALT");

        [Fact]
        public void RequestStartQuickRecordMenu_DeliversTokenToTheStoredPipe()
        {
            string pipename = "DALVALIATelriNoQRWPipe" + Guid.NewGuid().ToString("N").Substring(0, 10);
            QuickRecordWindowStorage["Pipename"] = pipename;
            object received = null;
            var arrived = new ManualResetEventSlim();
            var server = new NamedPipeServer(pipename, 1);
            server.DataReceived += (sender, e) => { received = e.ReceivedMessage; arrived.Set(); };
            server.Start();
            try
            {
                Operations.RequestStartQuickRecordMenu();
                Assert.True(arrived.Wait(10000));
                Assert.Equal("RequireLaunchQuickRecordWindow", received);

                // The server takes the next request (the next click on the tray) after the first client has gone.
                arrived.Reset();
                Operations.RequestStartQuickRecordMenu();
                Assert.True(arrived.Wait(10000));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void CloseOnTelriNoProcessExit_RunningProcess_SubscribesWithoutMessage()
        {
            QuickRecordWindowStorage["ProcessId"] = Process.GetCurrentProcess().Id.ToString();
            // The other branch opens a MessageBox, which would not return.
            Assert.True(Task.Run(() => Diagnostics.CloseOnTelriNoProcessExit()).Wait(10000));
        }
    }
}
