/*
 * Looks up an application resource by key and returns its ToString text.
 */
using System.Windows;

namespace DicomViewer.Infrastructure
{
    public static class ResourceHelper
    {
        public static string FindResource(string key)
        {
            return Application.Current.FindResource(key).ToString();
        }
    }
}
