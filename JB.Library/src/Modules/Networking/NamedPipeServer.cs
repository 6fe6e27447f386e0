using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace JB.Modules.Networking
{
    /// <summary>
    /// Listens on a local named pipe and raises <see cref="DataReceived"/> for every message a
    /// <see cref="NamedPipeClient"/> sends. The event is raised on the server's own background thread.
    /// </summary>
    public class NamedPipeServer
    {
        private CancellationTokenSource stopping;

        /// <summary>
        /// Raised for each received message.
        /// </summary>
        public event CommonNetworking.NetworkDataReceivedHandler DataReceived;

        /// <summary>
        /// Name of the pipe.
        /// </summary>
        public string PipeName { get; private set; }

        /// <summary>
        /// How many clients can be connected at the same time.
        /// </summary>
        public int MaxConnections { get; private set; }

        public NamedPipeServer(string pipeName, int maxConnections)
        {
            PipeName = pipeName;
            MaxConnections = maxConnections;
        }

        /// <summary>
        /// Starts listening (one background thread per allowed connection).
        /// </summary>
        public void Start()
        {
            if (stopping != null)
                return;
            stopping = new CancellationTokenSource();
            for (int i = 0; i < MaxConnections; i++)
                new Thread(Listen) { IsBackground = true, Name = "NamedPipeServer " + PipeName }.Start(stopping.Token);
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            if (stopping == null)
                return;
            stopping.Cancel();
            stopping = null;
            // Wakes the threads waiting for a client, so they see the stop and close their pipe.
            for (int i = 0; i < MaxConnections; i++)
            {
                try
                {
                    using (NamedPipeClientStream wake = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                        wake.Connect(100);
                }
                catch (TimeoutException) { }
                catch (IOException) { }
            }
        }

        private void Listen(object state)
        {
            CancellationToken token = (CancellationToken)state;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(PipeName, PipeDirection.In, MaxConnections, PipeTransmissionMode.Byte))
                    {
                        // The same pipe instance serves one client after the other.
                        while (!token.IsCancellationRequested)
                        {
                            pipe.WaitForConnection();
                            if (token.IsCancellationRequested)
                                break;
                            BinaryReader reader = new BinaryReader(pipe, new UTF8Encoding(false));
                            while (true)
                            {
                                string message;
                                try { message = reader.ReadString(); }
                                catch (EndOfStreamException) { break; }
                                CommonNetworking.NetworkDataReceivedHandler handler = DataReceived;
                                if (handler != null)
                                    handler(this, new CommonNetworking.NetworkDataReceivedEventArgs(message));
                            }
                            pipe.Disconnect();
                        }
                    }
                }
                catch (IOException) { }         // the client went away in the middle of a message
            }
        }
    }
}
