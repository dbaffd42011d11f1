// Stand-in for the PMS web service, an outside server that cannot be had here. It answers every
// request with 200 and prints one line for each: method, path, content type and body.
using System;
using System.IO;
using System.Net;

namespace brideVo.Stubs
{
    public class PmsService
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
            listener.Start();
            Console.WriteLine("PMS stand-in listening on " + string.Join(" ", listener.Prefixes));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                Console.WriteLine("{0} {1} {2} {3}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.ContentType, body);
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        }
    }
}
