/*
 * Shows the DICOM tags of one file from a set, with a text filter and previous/next navigation
 * through the set. Init sorts the set by instance number and loads a first file. LoadDicomTags
 * reads that file's tags through DicomLoader and flattens nested tags into indented rows in
 * DicomTagslist. It then rebinds the grid through txtFilter, so the current search text still
 * applies. The 1-based position and the total drive the counter text and which navigation buttons
 * are enabled.
 */
using DicomViewer.Data.Dicom;
using DicomViewer.Logic.Dicom;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DicomViewer.UserControls.Common
{
    /// <summary>
    /// DICom标签查看控件
    /// </summary>
    public partial class TagsControl : UserControl
    {
        /// <summary>
        /// 加载的dicom集合
        /// </summary>
        private List<DicomInfo> DicomList = new List<DicomInfo>();

        /// <summary>
        /// InstanceNumberList
        /// </summary>
        private List<int> InstanceNumberList = new List<int>();
        /// <summary>
        /// dicom总数
        /// </summary>
        private int totalCount;
        /// <summary>
        /// 当前序列索引
        /// </summary>
        private int currentInstanceNumberIndex;

        /// <summary>
        /// 标签列表
        /// </summary>
        private List<DicomTagInfo> DicomTagslist = new List<DicomTagInfo>();

        #region 构造方法

        public TagsControl()
        {
            InitializeComponent();

            // Each preview wheel over the grid is re-raised as a MouseWheel event from the grid,
            // with the same device, timestamp and delta, so bubbling handlers above the grid
            // receive it. The original event is not marked handled.
            datagridTags.PreviewMouseWheel += (sender, e) =>
            {
                MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                datagridTags.RaiseEvent(eventArg);
            };
        }

        #endregion


        #region 初始化方法

        public void Init(List<DicomInfo> dicomList, string SopInstanceUid = null)
        {
            // A null or empty set leaves the previous rows and counters as they were.
            if (dicomList == null || dicomList.Count <= 0)
                return;
            // Sorting first makes DicomList and InstanceNumberList share positions, which the
            // 1-based index and the navigation rely on.
            DicomList = dicomList.OrderBy(x => x.InstanceNumber).ToList();
            InstanceNumberList = DicomList.Select(x => x.InstanceNumber).ToList();
            totalCount = InstanceNumberList.Count;
            if (SopInstanceUid == null)
            {
                LoadDicomTags(DicomList[0]);
                return;
            }
            var DicomInfo = new DicomInfo();
            // The first item with an equal SopInstanceUid is chosen.
            foreach (var item in DicomList)
            {
                if (item.SopInstanceUid == SopInstanceUid)
                {
                    DicomInfo = item;
                    break;
                }
            }
            // The chosen item, whether matched or freshly created, falls back to the lowest
            // instance number when its Path is null or empty.
            if (string.IsNullOrEmpty(DicomInfo.Path))
            {
                LoadDicomTags(DicomList[0]);
                return;
            }
            LoadDicomTags(DicomInfo);
        }
        #endregion

        #region DICOM标签

        /// <summary>
        /// 加载Dicom标签
        /// </summary>
        /// <param name="dicomInfo"></param>
        public void LoadDicomTags(DicomInfo dicomInfo)
        {
            // The row list is replaced before SetItemSource appends to it, so rows from the
            // previous file do not remain.
            DicomTagslist = new List<DicomTagInfo>();
            List<DicomTagInfo> TagsList = new DicomLoader().GetAllDicomTags(dicomInfo.Path);
            // IndexOf finds the first equal instance number, and adding one makes it 1-based. For
            // instance numbers 3, 5, 9 and a file numbered 5 this gives 2, shown as 2/3.
            currentInstanceNumberIndex = currentInstanceNumberIndex = InstanceNumberList.IndexOf(dicomInfo.InstanceNumber) + 1;
            txtbNumber.Text = currentInstanceNumberIndex.ToString() + "/" + totalCount.ToString();
            SetItemSource(TagsList);
            SetBtnStatus();
        }

        /// <summary>
        /// SetItemSource
        /// </summary>
        public void SetItemSource(List<DicomTagInfo> TagsList)
        {
            Trace.WriteLine(DateTime.Now.ToString("mm:ss:fff") + " 1");
            // Top-level tags are sorted by TagID as strings. Children keep their order and follow
            // their parent.
            TagsList = TagsList.OrderBy(x => x.TagID).ToList();
            Trace.WriteLine(DateTime.Now.ToString("mm:ss:fff") + " 2");
            foreach (var tag in TagsList)
            {
                // SetBing copies each tag, so the indentation prefix never alters the loader's tag
                // objects.
                SetBing(tag, 0);
            }
            Trace.WriteLine(DateTime.Now.ToString("mm:ss:fff") + " 3");
            txtFilter();
            Trace.WriteLine(DateTime.Now.ToString("mm:ss:fff") + " 4");

        }

        /// <summary>
        /// 标签数据绑定
        /// </summary>
        /// <param name="item"></param>
        /// <param name="level"></param>
        void SetBing(DicomTagInfo item, int level)
        {
            // An exception while copying a tag or walking its children ends that branch, while
            // rows added before it stay.
            try
            {
                DicomTagInfo tag = new DicomTagInfo();
                tag.TagID = item.TagID;
                tag.Description = item.Description;
                tag.Value = item.Value;
                // Each nesting level adds three spaces in front of TagID, so level 2 gets six. The
                // filter matches against these padded IDs too.
                for (int i = 0; i < level; i++)
                {
                    tag.TagID = "   " + tag.TagID;
                }
                DicomTagslist.Add(tag);
                // Children are added right after their parent, depth first, giving the grid a
                // flattened tree.
                if (item.Children != null && item.Children.Count > 0)
                {
                    foreach (var child in item.Children)
                    {
                        SetBing(child, level + 1);
                    }
                }
            }
            catch (Exception)
            {

            }

        }
        #endregion

        #region 搜索筛选
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The clear button is shown only while there is search text.
            if (string.IsNullOrEmpty(txtSearch.Text))
                btnClearTxt.Visibility = Visibility.Collapsed;
            else
                btnClearTxt.Visibility = Visibility.Visible;
            txtFilter();
        }

        private void txtFilter()
        {
            string txt = txtSearch.Text;
            if (string.IsNullOrEmpty(txt))
            {
                datagridTags.ItemsSource = DicomTagslist;
                return;
            }
            // The match is an ordinal, case-insensitive substring test on TagID, Description or
            // Value. Matching nested rows are shown without their parent rows.
            var filterList = DicomTagslist.Where(x => x.TagID.IndexOf(txt, StringComparison.OrdinalIgnoreCase) >= 0
            || (x.Description != null && x.Description.IndexOf(txt, StringComparison.OrdinalIgnoreCase) >= 0)
             || (x.Value != null && x.Value.IndexOf(txt, StringComparison.OrdinalIgnoreCase) >= 0)
            ).ToList();
            datagridTags.ItemsSource = filterList;
        }
        #endregion

        #region 切换前后
        private void btnPre_Click(object sender, RoutedEventArgs e)
        {
            // The index is 1-based, so one is subtracted to read InstanceNumberList.
            var currentInstanceNumber = InstanceNumberList[currentInstanceNumberIndex - 1];
            // Takes the nearest lower instance number. If none exists, the second query wraps to
            // the highest: with 3, 5, 9 and current 3 it gives 9.
            var previous = DicomList.Where(x => x.InstanceNumber < currentInstanceNumber).OrderByDescending(x => x.InstanceNumber).FirstOrDefault();
            if (previous == null)
            {
                previous = DicomList.Where(x => x.InstanceNumber > currentInstanceNumber).OrderByDescending(x => x.InstanceNumber).FirstOrDefault();
            }
            LoadDicomTags(previous);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            var currentInstanceNumber = InstanceNumberList[currentInstanceNumberIndex - 1];
            // Takes the nearest higher instance number, wrapping to the lowest when none exists:
            // with 3, 5, 9 and current 9 it gives 3.
            var next = DicomList.Where(x => x.InstanceNumber > currentInstanceNumber).OrderBy(x => x.InstanceNumber).FirstOrDefault();
            if (next == null)
            {
                next = DicomList.Where(x => x.InstanceNumber < currentInstanceNumber).OrderBy(x => x.InstanceNumber).FirstOrDefault();
            }
            LoadDicomTags(next);
        }

        /// <summary>
        /// btn 设置不可用状态
        /// </summary>
        private void SetBtnStatus()
        {
            // Both buttons are enabled first, then the ends are disabled. A set of one file
            // disables both, since index 1 equals the total.
            btnPre.IsEnabled = true;
            btnNext.IsEnabled = true;
            if (currentInstanceNumberIndex == 1)
            {
                btnPre.IsEnabled = false;
            }
            if (currentInstanceNumberIndex == totalCount)
            {
                btnNext.IsEnabled = false;
            }
        }
        #endregion


        private void btnClearTxt_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text raises TextChanged, which hides this button and rebinds the full
            // list.
            txtSearch.Text = "";
            txtSearch.Focus();
        }
    }
}
