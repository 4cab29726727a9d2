// Stand-in for the vendor's cloud service (stubs/CloudService): a small HTTP program on
// 127.0.0.1 at the port given at start. It records each client registration and close time,
// one line each, in the file named at start, and answers every version question "not
// available" with no new version, so the program's version check stays in force.
//
// Start: CloudService.exe <port> <record-file>   (under Mono: mono CloudService.exe ...)
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace CloudService
{
    public class CloudServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        private readonly string recordFile;

        public CloudServer(int port, string recordFile)
        {
            this.recordFile = recordFile;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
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
                    return;
                }
                string path = context.Request.Url.AbsolutePath.Trim('/');
                string answer = "";
                if (path == "register" || path == "close")
                {
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        File.AppendAllText(recordFile, path + " " + reader.ReadToEnd() + Environment.NewLine);
                    }
                }
                else if (path == "version")
                {
                    answer = "Avaliable=false\nNewVersion=\n";
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            using (new CloudServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Cloud service stand-in on 127.0.0.1:{0}, recording to {1}", args[0], args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
