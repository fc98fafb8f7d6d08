// A stand-in for the update service that UpdateHelper asks, for running the update check off the
// real service. Usage: UpdateServer <port> <appId>=<version> ...
// It listens on 127.0.0.1 and answers GET /update-checker/check/ref/<appId> with the app's version.
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace UpdateServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var versions = args.Skip(1).Select(pair => pair.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/update-checker/check/ref/");
            listener.Start();
            Console.WriteLine($"Listening on http://127.0.0.1:{args[0]}");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string version;
                if (context.Request.HttpMethod == "GET" && versions.TryGetValue(context.Request.Url.Segments.Last(), out version))
                {
                    byte[] body = Encoding.UTF8.GetBytes($"<appinfo><version>{version}</version></appinfo>");
                    context.Response.ContentType = "text/xml";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }
    }
}
