namespace DicomViewer.Data.Update
{
    /// <summary>
    /// The cloud service's answer to the version question; NewVersion is null when there is none.
    /// </summary>
    public class DicomViewerVersionDto
    {
        public bool Avaliable { get; set; }

        public string NewVersion { get; set; }
    }
}
