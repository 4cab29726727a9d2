namespace DicomViewer.Logic.Common
{
    public static class CaptureHelper
    {
        /// <summary>
        /// Saves the host's current image as a PNG at the path, at the host's size.
        /// </summary>
        public static bool SaveControlToImage(ImageHost.ImageHost imageHost, string path)
        {
            return imageHost.ExportImage(imageHost, path);
        }
    }
}
