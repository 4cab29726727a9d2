// Stand-in for the outside DICOM library (stubs/Dicom): reads the first frame of uncompressed,
// single-sample pixel data as modality values (8 or 16 bits, signed or not, through the rescale
// slope and intercept).
using System;

namespace Dicom.Imaging
{
    public class DicomPixelData
    {
        private readonly DicomDataset dataset;

        private DicomPixelData(DicomDataset dataset)
        {
            this.dataset = dataset;
            Width = (int)dataset.GetDouble(DicomTag.Columns, 0);
            Height = (int)dataset.GetDouble(DicomTag.Rows, 0);
        }

        /// <summary>
        /// Refuses a data set without rows, columns or pixel data with a DicomFileException.
        /// </summary>
        public static DicomPixelData Create(DicomDataset dataset)
        {
            var pixelData = new DicomPixelData(dataset);
            if (pixelData.Width <= 0 || pixelData.Height <= 0 || dataset.GetBytes(DicomTag.PixelData) == null)
            {
                throw new DicomFileException("The data set holds no image");
            }
            return pixelData;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// Width*Height values, row by row: the stored value times the rescale slope plus the
        /// rescale intercept.
        /// </summary>
        public double[] GetFrame()
        {
            byte[] bytes = dataset.GetBytes(DicomTag.PixelData);
            int bits = (int)dataset.GetDouble(DicomTag.BitsAllocated, 16);
            bool signed = dataset.GetDouble(DicomTag.PixelRepresentation, 0) == 1;
            double slope = dataset.GetDouble(DicomTag.RescaleSlope, 1);
            double intercept = dataset.GetDouble(DicomTag.RescaleIntercept, 0);
            int count = Width * Height;
            if (bytes.Length < count * bits / 8)
            {
                throw new DicomFileException("The pixel data is shorter than the image");
            }
            var values = new double[count];
            for (int i = 0; i < count; i++)
            {
                double stored = bits == 8
                    ? (signed ? (double)(sbyte)bytes[i] : bytes[i])
                    : (signed ? (double)BitConverter.ToInt16(bytes, i * 2) : BitConverter.ToUInt16(bytes, i * 2));
                values[i] = stored * slope + intercept;
            }
            return values;
        }
    }
}
