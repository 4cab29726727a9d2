using System.Windows;

namespace DicomViewer.View
{
    /// <summary>
    /// Asks for a window width (txtWW) and level (txtWl); OK closes with DialogResult true.
    /// </summary>
    public partial class CustomWWWL : Window
    {
        public CustomWWWL()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
