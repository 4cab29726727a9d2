using System.Windows;

namespace DicomViewer.View
{
    /// <summary>
    /// Exports the images of a patient or series with the patient replaced; its DataContext is
    /// an AnonymouseExportViewModel.
    /// </summary>
    public partial class AnonymousExport : Window
    {
        public AnonymousExport()
        {
            InitializeComponent();
        }
    }
}
