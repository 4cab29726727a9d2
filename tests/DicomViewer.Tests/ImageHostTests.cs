/*
 * Drives BrowserHost and MedSeriesManager with files from TestFiles. A three-slice series is
 * loaded, a slice and a window are chosen, and the exported capture is checked pixel by pixel. A
 * double-click on the host must reach MouseRightDoubleClick, and a folder with no image must load
 * as IntPtr.Zero.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DicomViewer.ImageHost;
using DicomViewer.Logic;
using Xunit;

namespace DicomViewer.Tests
{
    public class ImageHostTests
    {
        public ImageHostTests()
        {
            // Creating a control would otherwise install a WindowsFormsSynchronizationContext on
            // the test thread. With no message loop running, continuations after await would then
            // never run.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        /// <summary>
        /// Three slices, each left half at 50 and right half at 150 plus 100 per slice, stored
        /// with intercept -1000.
        /// </summary>
        private static List<string> WriteSeries(string folder)
        {
            var files = new List<string>();
            // Written out of instance order, so slice index 1 only shows instance 2 if loading
            // sorts by instance number.
            foreach (int instance in new[] { 3, 1, 2 })
            {
                // Index i modulo 16 is the column, so columns 0 to 7 hold 1050 and columns 8 to 15
                // hold 1150, plus 100 per instance. With intercept -1000, slice 2 reads 150 and
                // 250.
                short[] pixels = Enumerable.Range(0, 16 * 16)
                    .Select(i => (short)(1000 + (i % 16 < 8 ? 50 : 150) + (instance - 1) * 100)).ToArray();
                string path = Path.Combine(folder, "slice" + instance + ".dcm");
                TestFiles.Write(path, true, "Doe^John", "1.2.3.1", instance, pixels, 16, 16, -1000);
                files.Add(path);
            }
            return files;
        }

        [Fact]
        public async Task BrowserHostShowsTheChosenSliceThroughTheWindow()
        {
            string folder = TestFiles.NewFolder();
            List<string> files = WriteSeries(folder);
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not DICOM");
            // The text file must be skipped without failing the load.
            files.Add(Path.Combine(folder, "notes.txt"));

            using (var host = new BrowserHost { Width = 64, Height = 32 })
            {
                await host.LoadDicomFileListAsync(files, 0);
                host.SetSliceIndex(1);
                host.SetWwwl(400, 200);
                string png = Path.Combine(folder, "capture.png");

                Assert.True(host.ExportImage(host, png));
                Assert.Equal(1, host.GetSilceIndex());
                using (var bitmap = new Bitmap(png))
                {
                    Assert.Equal(64, bitmap.Width);
                    // Slice 2 holds 150 and 250; window 400/200 maps 0..400 to 0..255.
                    Assert.Equal(96, bitmap.GetPixel(5, 10).R);
                    // x 5 falls on column 5*16/64 = 1 and x 60 on column 15. 150/400*255 = 95.6
                    // rounds to 96, and 250/400*255 = 159.4 rounds to 159; the pixel is grey, so
                    // red equals blue.
                    Assert.Equal(159, bitmap.GetPixel(60, 10).R);
                    Assert.Equal(bitmap.GetPixel(60, 10).R, bitmap.GetPixel(60, 10).B);
                }
                host.ClearAll();
            }
        }

        [Fact]
        public void DoubleClickOnTheViewRaisesMouseRightDoubleClick()
        {
            using (var host = new ClickableHost())
            using (var clicked = new ManualResetEventSlim())
            {
                host.MouseRightDoubleClick = clicked.Set;
                host.DoubleClickView();
                // The test waits up to five seconds for the handler to set the event rather than
                // checking at once.
                Assert.True(clicked.Wait(TimeSpan.FromSeconds(5)));
            }
        }

        [Fact]
        public void LoadSeriesSkipsFilesThatAreNotImagesAndReleaseIgnoresZero()
        {
            string folder = TestFiles.NewFolder();
            File.WriteAllText(Path.Combine(folder, "a.dcm"), "not DICOM");

            // A .dcm name holding plain text gives no series, reported as IntPtr.Zero, and
            // releasing IntPtr.Zero must not throw.
            Assert.Equal(IntPtr.Zero, MedSeriesManager.Instance.LoadSeries(folder));
            MedSeriesManager.Instance.ReleaseSeries(IntPtr.Zero);
        }

        private class ClickableHost : BrowserHost
        {
            public void DoubleClickView()
            {
                OnDoubleClick(EventArgs.Empty);
            }
        }
    }
}
