/*
 * Stand-in for the CRM web API that the tray app talks to; not the real service.
 * Each file in a folder is one document whose id is the file name without extension (any letter
 * case); its document store has the same id. Serves GET api/documents/<id>,
 * GET api/documentstores/<id> and PUT api/documentstores/ on 127.0.0.1, each behind a random
 * bearer token made at start. Changes replaces or adds fields of a document's answers, such as its
 * name or type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CrmApi
{
    public class CrmApiServer
    {
        private readonly string folder;
        private readonly HttpListener listener = new HttpListener();

        public string BaseUrl { get; }
        public string Token { get; } = Guid.NewGuid().ToString("N");
        public Dictionary<string, JObject> Changes { get; } = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);

        public CrmApiServer(string folder, int port)
        {
            this.folder = folder;
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
        }

        public static void Main(string[] args)
        {
            CrmApiServer server = new CrmApiServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 5080);
            server.Start();
            Console.WriteLine("CRM API stand-in on " + server.BaseUrl);
            foreach (string file in Directory.GetFiles(args[0]))
            {
                string id = Path.GetFileNameWithoutExtension(file);
                Console.WriteLine(server.Link(id, false));
                Console.WriteLine(server.Link(id, true));
            }
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    Handle(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        public string Link(string documentId, bool signFile)
        {
            JObject accessPackage = new JObject { ["BaseUrl"] = BaseUrl, ["access_token"] = Token, ["expires_at"] = DateTime.UtcNow.AddHours(8) };
            if (signFile) accessPackage["sign_file"] = true;
            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(accessPackage.ToString(Formatting.None))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return "ccrm://open?documentId=" + documentId + "&accessPackage=" + encoded;
        }

        private string FindFile(string id)
        {
            return Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), id, StringComparison.OrdinalIgnoreCase));
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            JObject answer = null;
            int status = 200;
            if (request.Headers["Authorization"] != "Bearer " + Token)
                status = 401;
            else if (request.HttpMethod == "PUT" && path.Length == 2 && path[1] == "documentstores")
            {
                JObject body = JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                string file = FindFile((string)body["id"]);
                if (file == null) status = 404;
                else File.WriteAllBytes(file, Convert.FromBase64String((string)body["fileData"]));
            }
            else if (request.HttpMethod == "GET" && path.Length == 3 && FindFile(path[2]) is string file)
            {
                string id = Path.GetFileNameWithoutExtension(file);
                if (path[1] == "documents")
                    answer = new JObject { ["id"] = id, ["name"] = Path.GetFileName(file), ["documentStore"] = id };
                else if (path[1] == "documentstores")
                    answer = new JObject { ["id"] = id, ["type"] = Path.GetExtension(file), ["fileData"] = Convert.ToBase64String(File.ReadAllBytes(file)) };
                else status = 404;
                if (answer != null && Changes.TryGetValue(id, out JObject changed)) answer.Merge(changed);
            }
            else status = 404;

            context.Response.StatusCode = status;
            if (answer != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }
    }
}
