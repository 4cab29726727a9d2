/*
 * Runs CloudLogic against a local CloudServer on a free loopback port. It checks that registering
 * and closing are recorded in call order, one line each starting with the machine name, and that
 * the version check reports no update. It then checks that the version check still answers once
 * the server is gone and the log folder cannot be created.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CloudService;
using DicomViewer.Data.Update;
using DicomViewer.Logic;
using DicomViewer.Logic.Common;
using Xunit;

namespace DicomViewer.Tests
{
    public class CloudLogicTests
    {
        /// <summary>
        /// Port 0 lets the system choose an unused port. The listener is stopped again at once so
        /// that the CloudServer can bind that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The callback completes the task. A reply that takes over 20 seconds fails the assertion
        /// instead of hanging the test.
        /// </summary>
        private static DicomViewerVersionDto AskVersion(CloudLogic cloud)
        {
            var answer = new TaskCompletionSource<DicomViewerVersionDto>();
            cloud.GetDicomViewerVerson(answer.SetResult);
            Assert.True(answer.Task.Wait(TimeSpan.FromSeconds(20)));
            return answer.Task.Result;
        }

        [Fact]
        public void ClientIsRecordedAndTheVersionIsNeverAvailable()
        {
            int port = FreePort();
            string record = Path.Combine(TestFiles.NewFolder(), "clients.txt");
            var cloud = new CloudLogic(string.Format("http://127.0.0.1:{0}/", port));
            DicomViewerVersionDto answer;

            using (new CloudServer(port, record))
            {
                cloud.RegisterClient();
                cloud.RecordProgramCloseTime();
                answer = AskVersion(cloud);
            }

            string[] lines = File.ReadAllLines(record);
            Assert.StartsWith("register " + Environment.MachineName, lines[0]);
            Assert.StartsWith("close " + Environment.MachineName, lines[1]);
            Assert.False(answer.Avaliable);
            Assert.Null(answer.NewVersion);

            // With no service and a log that cannot be written, the check still answers.
            if (Directory.Exists(LogHelper.LogFolder))
            {
                Directory.Delete(LogHelper.LogFolder, true);
            }
            // The folder is deleted first so that a plain file can take its path, which keeps the
            // log folder from being created. The finally deletes the file so later tests can log
            // again.
            File.WriteAllText(LogHelper.LogFolder, "");
            try
            {
                Assert.False(AskVersion(cloud).Avaliable);
                cloud.RegisterClient();
            }
            finally
            {
                File.Delete(LogHelper.LogFolder);
            }
        }
    }
}
