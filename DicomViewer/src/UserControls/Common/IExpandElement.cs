/*
 * A contract for an element that exposes an image and raises a routed Click event.
 */
using System.Windows;
using System.Windows.Media;

namespace DicomViewer.UserControls.Common
{
    public interface IExpandElement
    {
        ImageSource ImageSource { get; set; }

        event RoutedEventHandler Click;
    }
}
