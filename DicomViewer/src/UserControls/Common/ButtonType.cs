/*
 * Defines whether a button shows normal content, an icon, text, or both.
 */
namespace DicomViewer.UserControls.Common
{
    public enum ButtonType
    {
        Normal,
        Icon,
        Text,
        IconText
    }
}
