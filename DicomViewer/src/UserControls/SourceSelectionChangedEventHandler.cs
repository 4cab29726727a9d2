/*
 * The handler signature for events that carry SourceSelectionChangedEventArgs along with their
 * sender.
 */
namespace DicomViewer.UserControls
{
    public delegate void SourceSelectionChangedEventHandler(object sender, SourceSelectionChangedEventArgs e);
}
