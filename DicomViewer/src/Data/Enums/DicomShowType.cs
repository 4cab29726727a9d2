namespace DicomViewer.Data.Enums
{
    /// <summary>
    /// What a tab shows: a 2D series, an MPR volume, a CT/PET fusion or the DICOM tags.
    /// </summary>
    public enum DicomShowType
    {
        Dicom2D,
        Mpr3D,
        DicomFuse,
        Tags
    }
}
