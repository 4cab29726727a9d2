using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Dicom;
using Dicom.Imaging;
using DicomViewerInterop;
using SINOIMAGEVIEWER;

namespace DicomViewer.Logic
{
    /// <summary>
    /// Builds the native viewer's series from DICOM files and releases them.
    /// </summary>
    public class MedSeriesManager
    {
        public static MedSeriesManager Instance { get; } = new MedSeriesManager();

        /// <summary>
        /// Loads the files directly in the folder.
        /// </summary>
        public IntPtr LoadSeries(string folder)
        {
            return LoadSeries(Directory.GetFiles(folder).ToList());
        }

        /// <summary>
        /// Reads each file, skips those that are not DICOM images or whose size differs from the
        /// first slice, orders the slices by InstanceNumber and returns the series in unmanaged
        /// memory, or IntPtr.Zero when no slice was read. Values are stored as 16-bit modality
        /// values; the window is the first slice's, else the range of all values.
        /// </summary>
        public IntPtr LoadSeries(List<string> files)
        {
            var slices = new List<Tuple<int, DicomDataset, DicomPixelData, short[]>>();
            foreach (string file in files)
            {
                try
                {
                    DicomDataset dataset = DicomFile.Open(file).Dataset;
                    DicomPixelData pixelData = DicomPixelData.Create(dataset);
                    short[] frame = pixelData.GetFrame().Select(v => (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(v)))).ToArray();
                    slices.Add(Tuple.Create((int)dataset.GetDouble(DicomTag.InstanceNumber, 0), dataset, pixelData, frame));
                }
                catch (DicomFileException)
                {
                }
            }
            if (slices.Count == 0)
            {
                return IntPtr.Zero;
            }
            slices = slices.OrderBy(s => s.Item1).ToList();
            DicomPixelData first = slices[0].Item3;
            slices = slices.Where(s => s.Item3.Width == first.Width && s.Item3.Height == first.Height).ToList();
            short[] values = slices.SelectMany(s => s.Item4).ToArray();
            var header = new MED_STRUCT_SERIES
            {
                Rows = first.Height,
                Columns = first.Width,
                SliceCount = slices.Count,
                WindowCenter = slices[0].Item2.GetDouble(DicomTag.WindowCenter, 0),
                WindowWidth = slices[0].Item2.GetDouble(DicomTag.WindowWidth, 0),
                Pixels = Marshal.AllocHGlobal(values.Length * 2)
            };
            if (header.WindowWidth <= 0)
            {
                header.WindowWidth = Math.Max(1, values.Max() - values.Min());
                header.WindowCenter = values.Min() + header.WindowWidth / 2;
            }
            Marshal.Copy(values, 0, header.Pixels, values.Length);
            IntPtr series = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MED_STRUCT_SERIES)));
            Marshal.StructureToPtr(header, series, false);
            return series;
        }

        public void ReleaseSeries(IntPtr series)
        {
            if (series == IntPtr.Zero)
            {
                return;
            }
            ImageViewerWrapper.ReleaseMedSeries(series);
        }
    }
}
