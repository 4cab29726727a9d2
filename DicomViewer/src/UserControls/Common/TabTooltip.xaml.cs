/*
 * Fills a tooltip's text blocks with a title, series description and path, for one series or a
 * CT/PET pair; the CT rows show only for the pair.
 */
using DicomViewer.Common;
using System.Windows;
using System.Windows.Controls;

namespace DicomViewer.UserControls.Common
{
    /// <summary>
    /// TabTooltip.xaml 的交互逻辑
    /// </summary>
    public partial class TabTooltip : UserControl
    {
        public TabTooltip()
        {
            InitializeComponent();
        }


        public void SetPara(string title, string serirsDescription, string path)
        {
            txtTille.Text = title;
            txtSeriesDescription.Text = serirsDescription;
            txtPath.Text = path;

            // Collapsing the CT rows undoes an earlier paired call on the same control, which made
            // them visible.
            txtCtSeriesDescription.Visibility = Visibility.Collapsed;
            txtCtPath.Visibility = Visibility.Collapsed;
        }

        public void SetPara(string title, string ctSerirsDescription, string ctpath, string petSerirsDescription, string petPath)
        {
            txtTille.Text = title;
            // For a pair, the main rows hold the PET values; CT values use the separate rows.
            txtSeriesDescription.Text = petSerirsDescription;
            txtPath.Text = petPath;

            txtCtSeriesDescription.Text = ctSerirsDescription;
            txtCtPath.Text = ctpath;

            txtCtSeriesDescription.Visibility = Visibility.Visible;
            txtCtPath.Visibility = Visibility.Visible;
        }
    }
}
