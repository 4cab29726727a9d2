using System.Collections.Generic;

namespace DicomViewer.Data.Dicom
{
    /// <summary>
    /// One element of a file for the tag viewer; a sequence's items are its Children.
    /// </summary>
    public class DicomTagInfo
    {
        /// <summary>
        /// "(gggg,eeee)" in upper-case hex.
        /// </summary>
        public string TagID { get; set; }

        public string Description { get; set; }

        public string Value { get; set; }

        public List<DicomTagInfo> Children { get; set; } = new List<DicomTagInfo>();
    }
}
