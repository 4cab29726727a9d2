using System.Windows;

namespace DicomViewer.View
{
    /// <summary>
    /// Tells the user the answer of the version check: this version is not available, not
    /// available but a newer one is, or a newer version is available.
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow(bool available, bool hasNewVersion)
        {
            InitializeComponent();
            string key = !available ? (hasNewVersion ? "MSG_VersionNotAvailableNew" : "MSG_VersionNotAvailable") : "MSG_NewVersion";
            txtMessage.SetResourceReference(System.Windows.Controls.TextBlock.TextProperty, key);
        }
    }
}
