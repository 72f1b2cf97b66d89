// Stand-in for the update server, which cannot be had: UpdateServer.exe PORT ZIP VERSION serves
// http://localhost:PORT/. A POSTed CheckUpdateRequest gets a CheckUpdateResult computed from it:
// Available when its AppVersion is lower than VERSION. A GET of /download returns ZIP.
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using TouchServer.SetupApp.Serialization;

namespace UpdateServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Serve(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Serving version {0} of {1} at http://localhost:{2}/", args[2], args[1], args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts answering on a background thread until the returned listener is closed.
        /// </summary>
        public static HttpListener Serve(int port, string zipFile, string version)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }

                    using (var response = context.Response)
                        Answer(context.Request, response, zipFile, new Version(version));
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response, string zipFile, Version version)
        {
            byte[] body;
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/download")
            {
                response.ContentType = "application/zip";
                body = File.ReadAllBytes(zipFile);
            }
            else if (request.HttpMethod == "POST")
            {
                CheckUpdateRequest updateRequest = null;
                using (var reader = new StreamReader(request.InputStream))
                {
                    try
                    {
                        updateRequest = JsonUtil.Deserialize<CheckUpdateRequest>(reader.ReadToEnd());
                    }
                    catch (SerializationException)
                    {
                    }
                }

                var result = new CheckUpdateResult();
                Version appVersion;
                if (updateRequest == null || !Version.TryParse(updateRequest.AppVersion, out appVersion))
                {
                    result.Message = "The request holds no readable AppVersion.";
                }
                else if (appVersion < version)
                {
                    result.Available = true;
                    result.Url = request.Url.GetLeftPart(UriPartial.Authority) + "/download";
                    result.Parameters = "?version=" + version;
                }

                response.ContentType = "application/json";
                body = Encoding.UTF8.GetBytes(JsonUtil.Serialize(result));
            }
            else
            {
                response.StatusCode = 404;
                body = new byte[0];
            }

            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
