// Stands in for the licensing web service that DALVALIA.Licensing.DALVALIALicenseController posts to
// (PassPhrase=...&Content=<DALVALIALicenseTransferTicketField as XML>), which cannot be had. It answers
// every request with a refusal: the asked field comes back with the value NotValid. It makes no key
// and lets no licence check pass. Listens on loopback only.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using DALVALIA.Licensing;

namespace LicenceServer
{
    /// <summary>
    /// Licensing service that refuses every request
    /// </summary>
    public class RefusingLicenceServer
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Prefix the server listens on, e.g. http://127.0.0.1:8090/
        /// </summary>
        public string Prefix { get; private set; }

        public RefusingLicenceServer(string _Prefix)
        {
            Prefix = _Prefix;
            listener.Prefixes.Add(Prefix);
        }

        /// <summary>
        /// Starts answering requests in the background
        /// </summary>
        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(Answer, null);
        }

        /// <summary>
        /// Stops the server
        /// </summary>
        public void Stop()
        {
            listener.Close();
        }

        private void Answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(Answer, null);
            }
            catch (Exception) { return; } // stopped

            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var form = HttpUtility.ParseQueryString(body);

            // The refusal names the field that was asked for.
            string column = "LicenseStatus";
            if (!string.IsNullOrEmpty(form["Content"]))
            {
                try { column = Xml.SerializeFromString<DALVALIALicenseTransferTicketField>(form["Content"]).ColumnName ?? column; }
                catch (InvalidOperationException) { }
            }
            Console.WriteLine($"{DateTime.Now} {context.Request.HttpMethod} {context.Request.Url.AbsolutePath}: {column} refused");

            byte[] answer = Encoding.UTF8.GetBytes(Xml.SerializeObject(new DALVALIALicenseTransferTicketField()
            {
                ColumnName = column,
                Value = DALVALIALicenseStatus.NotValid.ToString()
            }));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Runs the server until the process is ended (Ctrl+C): LicenceServer.exe [prefix]
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            var server = new RefusingLicenceServer(args.Length > 0 ? args[0] : "http://127.0.0.1:8090/");
            server.Start();
            Console.WriteLine($"Refusing licensing requests on {server.Prefix} (Ctrl+C ends)");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
