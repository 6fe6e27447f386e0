using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace JB.Modules.Networking
{
    /// <summary>
    /// Connects to a <see cref="NamedPipeServer"/> and sends it messages as text.
    /// </summary>
    public class NamedPipeClient
    {
        /// <summary>
        /// Milliseconds to wait for the server to accept the connection.
        /// </summary>
        public const int ConnectTimeout = 5000;

        private readonly NamedPipeClientStream pipe;
        private readonly BinaryWriter writer;

        /// <summary>
        /// Connects to the pipe on the server ("localhost" or "." for this machine).
        /// Throws a <see cref="TimeoutException"/> if no server accepts within <see cref="ConnectTimeout"/>.
        /// </summary>
        public NamedPipeClient(string pipeName, string server)
        {
            pipe = new NamedPipeClientStream(CommonNetworking.PipeServerName(server), pipeName, PipeDirection.Out);
            pipe.Connect(ConnectTimeout);
            writer = new BinaryWriter(pipe, new UTF8Encoding(false));
        }

        /// <summary>
        /// Sends the data as one message (its text).
        /// </summary>
        public void SendData(object data)
        {
            writer.Write(Convert.ToString(data) ?? string.Empty);
            writer.Flush();
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Disconnect()
        {
            writer.Close();
        }
    }
}
