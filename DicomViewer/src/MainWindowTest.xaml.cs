/*
 * Runs a test window with three ImageHost controls and the app's font settings. Buttons load one
 * folder into the first host, or a pair of folders as a fusion into the second or third host, and
 * another button saves the first host as a PNG in the user's Pictures folder. On closing, all
 * three hosts are cleared.
 */
using DicomViewer.ImageHost;
using DicomViewer.Logic.Common;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DicomViewer
{
    /// <summary>
    /// MainWindowTest.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindowTest : Window
    {
        /// <summary>
        /// A collection of ImageHost objects that the code here never fills.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ImageHost.ImageHost> TabItems
        {
            get { return _tabItems; }
            set { _tabItems = value; }
        }
        private System.Collections.ObjectModel.ObservableCollection<ImageHost.ImageHost> _tabItems = new System.Collections.ObjectModel.ObservableCollection<ImageHost.ImageHost>();
        public MainWindowTest()
        {
            InitializeComponent();
            //获取字体名称
            string fontName = System.Configuration.ConfigurationManager.AppSettings["ApplicationFontFamily"];
            this.FontFamily = new FontFamily(fontName);


            //设置Resource,不然自绘文本都是默认字体
            this.Resources["Control.FontFamily"] = new FontFamily(fontName);

            //设置整个应用程序默认字体
            TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), new FrameworkPropertyMetadata(new FontFamily(fontName)));
            TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(new FontFamily(fontName)));
            
        }

        private void btnload_Click(object sender, RoutedEventArgs e)
        {
            string path = @"C:\dsdf";
            // The load is started asynchronously and its result is not awaited, so the click
            // returns at once.
            this.ImageHost1.LoadFromFolderAsync(path);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Each host is cleared before the window closes.
            ImageHost1.ClearAll();
            this.ImageHost2.ClearAll();
            this.ImageHost3.ClearAll();
        }

        private void btnload1_Click(object sender, RoutedEventArgs e)
        {
            string ctPath = @"D:\CT\Anonymous03040705\CT_Body";
            string ptPath = @"D:\CT\Anonymous03040705\PET WB";
            // The first folder goes in as the CT series and the second as the PET series of the
            // fusion.
            this.ImageHost2.LoadFusionFromFolderAsync(ctPath, ptPath);

        }

        private void btnload2_Click(object sender, RoutedEventArgs e)
        {
            string ctPath = @"D:\CT\Anonymous03040706\CT_Body";
            string ptPath = @"D:\CT\Anonymous03040706\PET WB";
            this.ImageHost3.LoadFusionFromFolderAsync(ctPath, ptPath);
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnCa_Click(object sender, RoutedEventArgs e)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures) + "\\小赛截图_1.png";
            // The capture renders only ImageHost1 and writes it to the fixed file name, replacing
            // an earlier capture.
            CaptureHelper.SaveControlToImage(this.ImageHost1, path);
        }
    }
}
