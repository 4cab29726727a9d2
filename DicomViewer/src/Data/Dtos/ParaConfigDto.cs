namespace DicomViewer.Data.Dtos
{
    /// <summary>
    /// The parameter file: written on close and read at start.
    /// </summary>
    public class ParaConfigDto
    {
        public bool ShowGuide { get; set; } = true;

        public string Language { get; set; } = "zh-CN";
    }
}
