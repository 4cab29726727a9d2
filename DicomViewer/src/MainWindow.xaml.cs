/*
 * Runs the viewer's main window. It restores the saved window bounds and sets the app-wide font,
 * then listens for Messenger tokens that add tabs, update taskbar progress and open the anonymous
 * export window. Paths from the command line and from dropped files go to
 * DicomFileViewModel.GetDicomListFromFolder, and a series dragged from the tree opens in 2D when
 * dropped on the tab control. Tab removal flows from MainViewModel.TabItems back into the tab
 * control. On Loaded a version check may disable and close the window; on Closing, tabs are
 * cleared and the window settings and ParaConfig are written.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DicomViewer.View;
using DicomViewer.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using DicomViewer.UserControls.Common;
using GalaSoft.MvvmLight.Ioc;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using DicomViewer.Logic;
using DicomViewer.Logic.Common;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Data;
using DicomViewer.Common;
using DicomViewer.Data.Dtos;
using Dicom;
using DicomViewer.Data.Enums;
using GalaSoft.MvvmLight.Command;
using System.Diagnostics;
using Dicom.Imaging;
using System.Windows.Shell;
using System.ComponentModel;
using DicomViewer.Data.Update;
using CommonServiceLocator;

namespace DicomViewer
{
    public partial class MainWindow : Window
    {
        #region Constructor
        private string path = "";
        /// <summary>
        /// Every command-line argument; MainWindow_Loaded passes them all to the loader at once.
        /// </summary>
        private List<string> paths = new List<string>();
        public MainWindow()
        {
            InitializeComponent();

            Init();
        }
        /// <summary>
        /// Only this constructor hooks Loaded, so loading the argument paths and the version check
        /// run only when the window is built through it.
        /// </summary>
        public MainWindow(string[] args)
        {
            InitializeComponent();
            Init();
            // With no arguments the list stays empty and MainWindow_Loaded skips loading.
            if (args.Length > 0)
            {
                this.paths.AddRange(args);
                this.path = args[0];
            }
            this.Loaded += this.MainWindow_Loaded;

        }
        private void Init()
        {
            //以下为：读取上一次关闭前窗口的大小及位置,并恢复
            //此段代码解决一个bug，窗口还原时，窗口被卡住了
            try
            {
                System.Windows.Rect rest = Properties.Settings.Default.MainRestoreBounds;
                // Switching to Normal before writing the bounds makes them apply to the restored
                // size; the saved state, which may be Maximized, is applied last, so leaving it
                // returns to these bounds.
                this.WindowState = WindowState.Normal;
                this.Left = rest.Left;
                this.Top = rest.Top;
                this.Width = rest.Width;
                this.Height = rest.Height;
                this.WindowState = Properties.Settings.Default.MainWindowState;
            }
            catch
            {
            }

            // Handlers fire only for messages sent with these exact tokens; only removals are
            // mirrored from TabItems, while new tabs reach the control through AddTabItem.
            Messenger.Default.Register<TabItemWithClose>(this, "AddTabItem", AddTabItem);
            Messenger.Default.Register<DicomFileProgess>(this, "LoadProgess", LoadProgess);
            Messenger.Default.Register<DicomFileDto>(this, "ShowAnonyous", ShowAnonyous);
            // Tabs that MainViewModel drops (close, close others, clear) leave the tab control too.
            ServiceLocator.Current.GetInstance<MainViewModel>().TabItems.CollectionChanged += TabItems_CollectionChanged;
            //获取字体名称
            string fontName = System.Configuration.ConfigurationManager.AppSettings["ApplicationFontFamily"];
            // AppSettings gives null when ApplicationFontFamily is missing, so the key must be
            // present in the config for these FontFamily objects.
            this.FontFamily = new FontFamily(fontName);
            //设置Resource,不然自绘文本都是默认字体
            this.Resources["Control.FontFamily"] = new FontFamily(fontName);

            //设置整个应用程序默认字体
            System.Windows.Documents.TextElement.FontFamilyProperty.OverrideMetadata(typeof(System.Windows.Documents.TextElement), new FrameworkPropertyMetadata(new FontFamily(fontName)));
            // A dependency property accepts one metadata override per type per process and a
            // second one throws, so this setup and the same one in MainWindowTest cannot both run
            // in one process.
            TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(new FontFamily(fontName)));
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.paths.Count > 0)
            {
                ServiceLocator.Current.GetInstance<DicomFileViewModel>().GetDicomListFromFolder(paths.ToArray());
            }

            // The client is registered first; the version answer then arrives through the
            // DicomViewerVerson callback.
            var cloud = new CloudLogic();
            cloud.RegisterClient();
            cloud.GetDicomViewerVerson(DicomViewerVerson);
        }

        public void DicomViewerVerson(DicomViewerVersionDto ver)
        {
            // Invoke runs the body on the UI thread, since it changes IsEnabled and opens windows
            // while the callback may come from another thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The MessageWindow flags follow the case: unavailable with no new version gives
                // (false, false), unavailable with one gives (false, true), and available with one
                // gives (true, true); available with none shows nothing.
                if (!ver.Avaliable)
                {
                    this.IsEnabled = false;
                    if (ver.NewVersion == null)
                    {
                        DicomViewer.View.MessageWindow mw = new View.MessageWindow(false, false);
                        mw.Owner = this;
                        mw.ShowDialog();
                        // ShowDialog blocks until the message closes; Close then raises
                        // Window_Closing, which still saves settings.
                        Close();
                    }
                    else
                    {
                        DicomViewer.View.MessageWindow mw = new View.MessageWindow(false, true);
                        mw.Owner = this;
                        mw.ShowDialog();
                        Close();
                    }
                }
                else
                {
                    if (ver.NewVersion != null)
                    {
                        DicomViewer.View.MessageWindow mw = new View.MessageWindow(true, true);
                        mw.Owner = this;
                        mw.ShowDialog();
                    }
                }

            });
        }

        #endregion
        #region DragDrop
        private void Window_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Only file drops are accepted; anything else shows the no-drop cursor.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {

                e.Effects = System.Windows.DragDropEffects.Link;
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        private void Window_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // FileDrop data is an array of path strings, copied into a string array for the
            // loader.
            Array paths = (Array)e.Data.GetData(DataFormats.FileDrop);
            string[] pathStrs = new string[paths.Length];
            for (int i = 0; i < paths.Length; i++)
            {
                pathStrs[i] = paths.GetValue(i).ToString();
            }
            ServiceLocator.Current.GetInstance<DicomFileViewModel>().GetDicomListFromFolder(pathStrs);
        }
        #endregion
        #region Files
        private void AddTabItem(TabItemWithClose item)
        {
            this.tabControlView.Items.Add(item);
        }
        private void TabItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Tabs still in the control but no longer in TabItems are removed; ToList takes a
            // snapshot because removing while enumerating Items would throw. Every item must be a
            // TabItemWithClose or Cast throws.
            var tabItems = ServiceLocator.Current.GetInstance<MainViewModel>().TabItems;
            foreach (var tab in this.tabControlView.Items.Cast<TabItemWithClose>().Where(t => !tabItems.Contains(t)).ToList())
            {
                this.tabControlView.Items.Remove(tab);
            }
        }

        private void treeDicom_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The as cast gives null for a node that is not a DicomFileDto, which clears the
            // current file.
            ServiceLocator.Current.GetInstance<DicomFileViewModel>().CurrentDicomFile = e.NewValue as DicomFileDto;
        }

        /// <summary>
        /// Null means no left-button press is being tracked, or a drag for it has already started.
        /// </summary>
        private Point? dragStart;

        private void treeDicom_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(this.treeDicom);
        }

        /// <summary>
        /// Dragging a series past the system's drag distance starts a drag with its DicomFileDto,
        /// which tabControlView_Drop opens in 2D. A plain click, as on a check box, starts none.
        /// </summary>
        private void treeDicom_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Releasing the button or missing the press resets tracking, so a later move cannot
            // start a stale drag.
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed || dragStart == null)
            {
                dragStart = null;
                return;
            }
            Vector moved = e.GetPosition(this.treeDicom) - dragStart.Value;
            var series = ServiceLocator.Current.GetInstance<DicomFileViewModel>().CurrentSeries;
            // A drag starts only after the mouse leaves the system drag box on either axis and a
            // series is selected.
            if ((Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
                && series != null)
            {
                // Cleared before DoDragDrop so one press starts at most one drag.
                dragStart = null;
                // The payload is the view model's CurrentSeries, keyed by type, which
                // tabControlView_Drop checks for; DoDragDrop blocks until the drop ends.
                DragDrop.DoDragDrop(this.treeDicom, new DataObject(typeof(DicomFileDto), series), DragDropEffects.Copy);
            }
        }

        private void LoadProgess(DicomFileProgess dicomLoadProgess)
        {
            TaskbarItemInfo tbif = new TaskbarItemInfo();
            // A zero or negative Max hides the progress bar and avoids dividing by it.
            if (dicomLoadProgess.Max <= 0)
            {
                tbif.ProgressValue = 0;
                tbif.ProgressState = TaskbarItemProgressState.None;
            }
            else
            {
                // The fraction runs from 0 to 1; for Max 200 and Value 50 it is 1.0 / 200 * 50 =
                // 0.25.
                double percent = 1.0 / dicomLoadProgess.Max * dicomLoadProgess.Value;
                tbif.ProgressValue = percent;
                tbif.ProgressState = TaskbarItemProgressState.Normal;
            }
            // A new TaskbarItemInfo replaces the previous one on each message.
            this.TaskbarItemInfo = tbif;
        }

        private void ShowAnonyous(DicomFileDto dicomFileDto)
        {
            AnonymouseExportViewModel anonymouse = new AnonymouseExportViewModel();
            anonymouse.InitDicomDto(dicomFileDto);

            AnonymousExport anonymousWin = new AnonymousExport();
            // Shown modeless but owned, so it stays above this window and closes with it.
            anonymousWin.Owner = this;
            anonymousWin.DataContext = anonymouse;
            anonymousWin.Show();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// 窗口关闭与客户端通讯
        /// </summary>

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clearing the tabs raises TabItems.CollectionChanged, which also removes them from
            // the tab control.
            ServiceLocator.Current.GetInstance<MainViewModel>().ClearAllTabItems();
            //把当前关闭时间发到服务器
            var cloud = new CloudLogic();
            cloud.RecordProgramCloseTime();

            //窗体还原之前大小及位置
            DicomViewer.Properties.Settings.Default.MainRestoreBounds = this.RestoreBounds;
            //窗体最后状态
            DicomViewer.Properties.Settings.Default.MainWindowState = this.WindowState;

            // The restore bounds and state are saved together so Init can apply them on the next
            // start.
            Properties.Settings.Default.Save();
            // ParaConfig is written to the path in GlobalVal.ParaConfigFile on each close.
            CommonXmlSerializer.SerializeToFile<ParaConfigDto>(GlobalVal.ParaConfigFile, GlobalVal.ParaConfig);
        }

        private void tabControlView_Drop(object sender, System.Windows.DragEventArgs e)
        {
            var d = e.Data.GetData(typeof(DicomFileDto));
            // The dropped object only confirms the format; Dicom2D works on the view model's own
            // current selection.
            if (d is DicomFileDto)
            {
                ServiceLocator.Current.GetInstance<DicomFileViewModel>().Dicom2D();
                e.Handled = true;
            }
        }
        #endregion
        //尺寸变化时，通知子项重新设置宽度
        private void tabControlView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Broadcast with a null payload; receivers of SetChildWidth recompute their widths.
            MessageManager.SendMsg<DBNull>(null, "SetChildWidth");
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the default mail handler through a mailto URI.
            System.Diagnostics.Process.Start("mailto:service@helpdesk.example");
        }
        #region 选择项发生变化时，把tabitem数据更新一次，使二维截图不模糊
        private void tabControlView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            foreach (TabItemWithClose tab in this.tabControlView.Items)
            {
                // Only the selected tab is rendered again, and tabs with no ImageHost are skipped.
                if (tab.IsSelected && tab.ImageHost != null)
                {
                    tab.ImageHost.Render();
                }
            }
        }
        #endregion
    }
}
