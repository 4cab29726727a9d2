namespace DicomViewer.Data.Dicom
{
    /// <summary>
    /// Named by the DICOM Modality values; FUSE and MIP stand for the program's own views.
    /// </summary>
    public enum Modality
    {
        CR,
        CT,
        MR,
        NM,
        PT,
        RTDOSE,
        FUSE,
        MIP
    }

    public enum CheckType
    {
        Unchecked,
        Checked
    }
}
