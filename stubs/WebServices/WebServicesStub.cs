// Stand-in for the product's web services, which can't be reached from here: one small HTTP server
// on 127.0.0.1 with the API (analytics saved, maintenance message), the update information
// (UpdateInfo.xml) and the registration service, which always refuses.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace WebServicesStub
{
    public sealed class WebServicesStub : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Listens on http://127.0.0.1:port/ with the paths api, UpdateInfo.xml and registration/.
        /// </summary>
        public WebServicesStub(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; private set; }

        /// <summary>
        /// The version UpdateInfo.xml names as the latest; null serves no UpdateInfo.xml.
        /// </summary>
        public string LatestApplicationVersion { get; set; }

        /// <summary>
        /// The maintenance message element the API sends with each answer, e.g.
        /// &lt;MaintainanceMode showUi="true"&gt;text&lt;/MaintainanceMode&gt;; null sends none.
        /// </summary>
        public string MaintenanceElement { get; set; }

        /// <summary>
        /// The data posted with each API call, in the order they came; the API answers POSTs only.
        /// </summary>
        public List<NameValueCollection> ApiCalls { get; } = new List<NameValueCollection>();

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var context = _listener.GetContext();
                    try
                    {
                        Answer(context);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                    }
                }
            }
            catch (Exception)
            {
                // the listener was closed
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimStart('/');
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var data = new NameValueCollection();
            AddFormData(data, context.Request.Url.Query.TrimStart('?'));
            AddFormData(data, body);
            Console.WriteLine(context.Request.HttpMethod + " /" + path + " " + string.Join("&", data.AllKeys.Select(key => key + "=" + data[key])));

            string answer = null;
            var status = 404;
            if (path == "api" && context.Request.HttpMethod != "POST")
            {
                status = 405;
            }
            else if (path == "api")
            {
                lock (ApiCalls)
                    ApiCalls.Add(data);
                // analytics are saved when counters (analytics_*) came with the call
                var saved = data.AllKeys.Any(key => key.StartsWith("analytics_")) ? "<AnalyticsSaved success=\"true\"/>" : "";
                answer = "<?xml version=\"1.0\" encoding=\"utf-8\"?><AbApi>" + saved + MaintenanceElement + "</AbApi>";
            }
            else if (path == "UpdateInfo.xml" && LatestApplicationVersion != null)
            {
                answer = "<?xml version=\"1.0\" encoding=\"utf-8\"?><UpdateInfo><LatestApplicationVersion>" + SecurityElement.Escape(LatestApplicationVersion) + "</LatestApplicationVersion></UpdateInfo>";
            }
            else if (path.StartsWith("registration/"))
            {
                // the registration service refuses every request: not registered, no newsletter, every code invalid
                answer = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Registration success=\"false\"/>";
            }

            var bytes = Encoding.UTF8.GetBytes(answer ?? "");
            context.Response.StatusCode = answer == null ? status : 200;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Adds the fields of URL-encoded form data ("a=1&amp;b=x+y"). Written here rather than with
        /// System.Web's HttpUtility: under Mono that swaps the process's configuration system for
        /// the web one, and the program's own configuration sections (log4net) are no longer found.
        /// </summary>
        private static void AddFormData(NameValueCollection data, string text)
        {
            foreach (var field in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = field.Split(new[] { '=' }, 2);
                data.Add(Decode(parts[0]), parts.Length > 1 ? Decode(parts[1]) : "");
            }
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// WebServices.exe [port] [latest application version] [maintenance message]
        /// </summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8089;
            using (var stub = new WebServicesStub(port))
            {
                stub.LatestApplicationVersion = args.Length > 1 ? args[1] : "1.0";
                if (args.Length > 2)
                    stub.MaintenanceElement = "<MaintainanceMode showUi=\"true\">" + SecurityElement.Escape(args[2]) + "</MaintainanceMode>";
                Console.WriteLine("Web services stand-in on " + stub.BaseUrl + ", Ctrl+C ends it");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
