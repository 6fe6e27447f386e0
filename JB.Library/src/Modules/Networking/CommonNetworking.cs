using System;

namespace JB.Modules.Networking
{
    /// <summary>
    /// Types shared by the network classes.
    /// </summary>
    public class CommonNetworking
    {
        /// <summary>
        /// Called for each message a server receives.
        /// </summary>
        public delegate void NetworkDataReceivedHandler(object sender, NetworkDataReceivedEventArgs e);

        /// <summary>
        /// One received message.
        /// </summary>
        public class NetworkDataReceivedEventArgs : EventArgs
        {
            public NetworkDataReceivedEventArgs(object receivedMessage)
            {
                ReceivedMessage = receivedMessage;
            }

            /// <summary>
            /// The message as sent: a message is carried as text, so this is a string.
            /// </summary>
            public object ReceivedMessage { get; private set; }
        }

        /// <summary>
        /// The pipe server name for a host name: "localhost" is the local machine (".").
        /// </summary>
        internal static string PipeServerName(string server)
        {
            if (string.IsNullOrEmpty(server) || string.Equals(server, "localhost", StringComparison.OrdinalIgnoreCase))
                return ".";
            return server;
        }
    }
}
