/*
 * Holds the fields that DicomLoader.ReadDicomInfo takes from one file. The loader then groups
 * these records into patients and series by the patient and series fields, and orders each series
 * by InstanceNumber.
 */
using System;

namespace DicomViewer.Data.Dicom
{
    /// <summary>
    /// One image file as the loader read it.
    /// </summary>
    public class DicomInfo
    {
        public string Path { get; set; }

        public string PatientName { get; set; }

        public string PatientId { get; set; }

        public string PatientSex { get; set; }

        public string PatientAge { get; set; }

        /// <summary>
        /// Null when the birth date is missing or is not in yyyyMMdd form.
        /// </summary>
        public DateTime? PatientBirthDate { get; set; }

        public string StudyInstanceUid { get; set; }

        public string StudyDescription { get; set; }

        public DateTime? StudyDate { get; set; }

        public string SeriesInstanceUid { get; set; }

        public string SopInstanceUid { get; set; }

        /// <summary>
        /// Empty rather than null when the file has no series description.
        /// </summary>
        public string SeriesDescription { get; set; }

        public DateTime? SeriesDate { get; set; }

        public string Modality { get; set; }

        /// <summary>
        /// 0 when the file has no InstanceNumber; a fractional value is cut, so 3.7 gives 3.
        /// </summary>
        public int InstanceNumber { get; set; }
    }
}
