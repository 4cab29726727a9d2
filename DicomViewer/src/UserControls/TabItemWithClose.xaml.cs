/*
 * Lets a tab be filled only after MainViewModel has set its fields and sent it. The constructor
 * registers for the "AddTabItem" message. It ignores messages that carry other tabs, then
 * unregisters and runs BuildContent once. BuildContent picks an image host and a matching toolbar
 * by DicomShowType. It puts the host in a WindowsFormsHost below the toolbar and starts loading
 * with the toolbar's Init as the callback. Closing sends the tab, or the list of other tabs, back
 * as a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using CommonServiceLocator;
using DicomViewer.Data.Dicom;
using DicomViewer.Data.Enums;
using DicomViewer.ImageHost;
using DicomViewer.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace DicomViewer.UserControls.Common
{
    /// <summary>
    /// A tab with an icon and a close button. When MainViewModel sends it with "AddTabItem", it
    /// builds its content for its DicomShowType: a toolbar above the image host, which loads the
    /// tab's files and then starts the toolbar, or the tag viewer.
    /// </summary>
    public partial class TabItemWithClose : TabItem
    {
        public static readonly DependencyProperty LogoIconProperty =
            DependencyProperty.Register("LogoIcon", typeof(ImageSource), typeof(TabItemWithClose), new PropertyMetadata(null));

        private WindowsFormsHost formsHost;

        public TabItemWithClose()
        {
            InitializeComponent();
            // Every tab registers under the same token, so each send reaches all waiting tabs; the
            // identity check leaves every tab but the one sent untouched.
            Messenger.Default.Register<TabItemWithClose>(this, "AddTabItem", tab =>
            {
                if (tab == this)
                {
                    // Unregistering first means a second send of the same tab builds nothing.
                    Messenger.Default.Unregister<TabItemWithClose>(this, "AddTabItem");
                    BuildContent();
                }
            });
        }

        public string SerirsDescription { get; set; }

        public string SerirsDescription2 { get; set; }

        public DicomShowType DicomShowType { get; set; }

        public ImageSource LogoIcon
        {
            get { return (ImageSource)GetValue(LogoIconProperty); }
            set { SetValue(LogoIconProperty, value); }
        }

        public string Path { get; set; }

        public string PetPath { get; set; }

        public List<string> FilePaths { get; set; }

        public List<string> PetFilePaths { get; set; }

        public int Count { get; set; }

        public bool IsPetBrain { get; set; }

        public Modality Modality { get; set; }

        public List<DicomInfo> DicomInfoList { get; set; }

        public string SopInstanceUid { get; set; }

        /// <summary>
        /// Null for a tag tab.
        /// </summary>
        public ImageHost.ImageHost ImageHost { get; private set; }

        private void BuildContent()
        {
            var tooltip = new TabTooltip();
            if (DicomShowType == DicomShowType.DicomFuse)
            {
                // A fusion tab's tooltip also names the PET series and its path.
                tooltip.SetPara(Header as string, SerirsDescription, Path, SerirsDescription2, PetPath);
            }
            else
            {
                tooltip.SetPara(Header as string, SerirsDescription, Path);
            }
            ToolTip = tooltip;

            // A tag tab gets neither toolbar nor image host, so ImageHost and formsHost stay null.
            if (DicomShowType == DicomShowType.Tags)
            {
                var tags = new TagsControl();
                Content = tags;
                tags.Init(DicomInfoList, SopInstanceUid);
                return;
            }

            // All three toolbars share the MainViewModel taken from the service locator as their
            // DataContext.
            var main = ServiceLocator.Current.GetInstance<MainViewModel>();
            FrameworkElement toolbar;
            Action init;
            switch (DicomShowType)
            {
                case DicomShowType.Mpr3D:
                    ImageHost = new MPRBrowserHost();
                    var mpr = new NavigationBarMPR { Modality = Modality, DataContext = main };
                    toolbar = mpr;
                    // Init is only stored here; it is handed to the host's load call below and not
                    // called now.
                    init = mpr.Init;
                    break;
                case DicomShowType.DicomFuse:
                    ImageHost = new FusionBrowserHost();
                    var fusion = new NavigationBarFusion { Modality = Modality, DataContext = main };
                    toolbar = fusion;
                    init = fusion.Init;
                    break;
                default:
                    ImageHost = new BrowserHost();
                    var nav = new NavigationBar { Modality = Modality, DataContext = main };
                    toolbar = nav;
                    init = nav.Init;
                    break;
            }
            var panel = new DockPanel();
            DockPanel.SetDock(toolbar, Dock.Top);
            panel.Children.Add(toolbar);
            // The image host is a Windows Forms control, so it needs a WindowsFormsHost to sit in
            // the WPF tree. As the DockPanel's last child it fills the space under the toolbar.
            formsHost = new WindowsFormsHost { Child = ImageHost };
            panel.Children.Add(formsHost);
            Content = panel;

            if (DicomShowType == DicomShowType.DicomFuse)
            {
                // A fusion tab passes both FilePaths and PetFilePaths in one call; every other
                // type of image tab passes FilePaths alone.
                ImageHost.LoadFusionDicomFileListAsync(FilePaths, PetFilePaths, 0, init);
            }
            else
            {
                ImageHost.LoadDicomFileListAsync(FilePaths, 0, init);
            }
        }

        /// <summary>
        /// True fits the image view to the tab; false leaves the view at its own size in the
        /// top-left corner.
        /// </summary>
        public void SetWindowSizeAdaptation(bool adapt)
        {
            // Before BuildContent has run, and on a tag tab, there is no forms host, so the call
            // does nothing.
            if (formsHost == null)
            {
                return;
            }
            // With Left and Top alignment, the forms host keeps its own size instead of stretching
            // to fill the DockPanel.
            formsHost.HorizontalAlignment = adapt ? HorizontalAlignment.Stretch : HorizontalAlignment.Left;
            formsHost.VerticalAlignment = adapt ? VerticalAlignment.Stretch : VerticalAlignment.Top;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The tab only sends itself; removing it is up to whoever receives "DeleteTabItem".
            Messenger.Default.Send(this, "DeleteTabItem");
        }

        private void menuCloseOthers_Click(object sender, RoutedEventArgs e)
        {
            var main = ServiceLocator.Current.GetInstance<MainViewModel>();
            // ToList copies the other tabs into a new list, so its contents don't change when the
            // receiver removes tabs from TabItems.
            Messenger.Default.Send(main.TabItems.Where(t => t != this).ToList(), "DeleteTabItemList");
        }
    }
}
