// Stand-in for the Mockaroo web service's mock-API endpoint, for local runs and tests only: it is
// not the real service. It answers GET /<api>.json?key=<key> on 127.0.0.1 with a JSON array of
// records generated from the template <api>.json (a RandomDataTemplate) in its folder.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CYMEVEL.Data.Common;
using Newtonsoft.Json;

namespace CYMEVEL.Data.Random.Stubs
{
    public static class MockarooStub
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: Mockaroo <port> <key> <folder> [rows]");
                Environment.Exit(2);
            }

            int rows = args.Length > 3 ? Int32.Parse(args[3]) : 10;
            Start(Int32.Parse(args[0]), args[1], args[2], rows);
            Console.WriteLine("Mockaroo stand-in listening on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string key, string folder, int rows)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();

            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        // The listener was stopped.
                        break;
                    }

                    Answer(context, key, folder, rows);
                }
            });

            return listener;
        }

        private static void Answer(HttpListenerContext context, string key, string folder, int rows)
        {
            string apiName = context.Request.Url.AbsolutePath.Trim('/');
            string fileName = Path.Combine(folder, apiName);
            int status = 200;
            string body;

            try
            {
                if (String.IsNullOrEmpty(key) || context.Request.QueryString["key"] != key)
                {
                    status = 401;
                    body = JsonConvert.SerializeObject(new { error = "Invalid API key" });
                }
                else if (context.Request.HttpMethod != "GET" || !apiName.EndsWith(".json") || !File.Exists(fileName))
                {
                    status = 404;
                    body = JsonConvert.SerializeObject(new { error = "No mock API named " + apiName });
                }
                else
                {
                    RandomDataTemplate template = RandomDataTemplate.FromFile(fileName);
                    body = JsonDataTableConverter.ToJson(RandomDataGenerator.GenerateDataTable(template, rows), false);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                body = JsonConvert.SerializeObject(new { error = ex.Message });
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
