using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DicomViewer.Data.Update;

namespace DicomViewer.Logic
{
    /// <summary>
    /// Talks to the vendor's cloud service over HTTP: registers the client, asks whether this
    /// version may run, and records the close time. The address comes from the CloudServiceUrl
    /// setting in App.config.
    /// </summary>
    public class CloudLogic
    {
        private const int TimeoutMilliseconds = 5000;

        private readonly string serviceUrl;

        public CloudLogic() : this(ConfigurationManager.AppSettings["CloudServiceUrl"])
        {
        }

        public CloudLogic(string serviceUrl)
        {
            this.serviceUrl = serviceUrl;
        }

        private static string Client => Environment.MachineName + " " + typeof(CloudLogic).Assembly.GetName().Version;

        public void RegisterClient()
        {
            Post("register", Client);
        }

        public void RecordProgramCloseTime()
        {
            Post("close", Client + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// Asks off the calling thread; the callback runs on a pool thread. An answer that is
        /// not "Avaliable=true", or no answer at all, reaches the callback as not available.
        /// </summary>
        public void GetDicomViewerVerson(Action<DicomViewerVersionDto> callback)
        {
            Task.Run(() =>
            {
                var version = new DicomViewerVersionDto { Avaliable = false };
                try
                {
                    foreach (string line in Send("version?client=" + Uri.EscapeDataString(Client), null).Split('\n'))
                    {
                        string[] pair = line.Trim().Split(new[] { '=' }, 2);
                        if (pair.Length == 2 && pair[0] == "Avaliable")
                        {
                            version.Avaliable = pair[1] == "true";
                        }
                        else if (pair.Length == 2 && pair[0] == "NewVersion" && pair[1] != "")
                        {
                            version.NewVersion = pair[1];
                        }
                    }
                }
                catch (Exception ex)
                {
                    version = new DicomViewerVersionDto { Avaliable = false };
                    Common.LogHelper.WriteLog("Version check failed", ex);
                }
                callback(version);
            });
        }

        private void Post(string path, string body)
        {
            try
            {
                Send(path, body);
            }
            catch (Exception ex)
            {
                Common.LogHelper.WriteLog("Cloud service call failed: " + path, ex);
            }
        }

        /// <summary>
        /// A GET where body is null, else a POST of the body as text; returns the answer's text.
        /// </summary>
        private string Send(string path, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(serviceUrl), path));
            request.Timeout = TimeoutMilliseconds;
            request.Proxy = null;
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.Method = "POST";
                request.ContentType = "text/plain; charset=utf-8";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
