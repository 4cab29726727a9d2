/*
 * Holds the bindable values of one entry in a nested DICOM list. Every property setter stores its
 * value and then raises PropertyChanged through MvvmLight's ViewModelBase, so a bound view
 * refreshes after each assignment, even when the value has not changed. The type nests through
 * SeriesDataList, so an entry can hold child entries of the same type, while SeriesDicomList and
 * DicomInfo hold the DicomInfo data behind it. No setter reads or updates another property, so
 * values can be assigned in any order, and the caller must fill each one.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using DicomViewer.Data.Dicom;

namespace DicomViewer.ViewModel
{
    public class DicomFileDto : ViewModelBase
    {
        private string _patientName;
        /// <summary>
        /// Starts true, so a new entry appears expanded until a caller sets it to false.
        /// </summary>
        private bool _isExpanded = true;
        private bool _isSelected;
        /// <summary>
        /// Starts true, so every new entry is selectable until a caller turns it off; nothing in
        /// this class enforces the rules in the property's summary.
        /// </summary>
        private bool _canSelected = true;
        private string _patientAge;
        /// <summary>
        /// DateTime.Today is read once when the instance is created, so this field and the two date
        /// fields below hold that day rather than null until set; a caller must assign null to show
        /// no date.
        /// </summary>
        private DateTime? _batientBirthday = DateTime.Today;
        private string _sex;
        private DateTime? _seriesDateTime = DateTime.Today;
        private DateTime? _studyDateTime = DateTime.Today;
        private string _path;
        private string _seriesInstanceUid;
        private string _sopInstanceUid;
        private string _patientId;
        private string _seriesDescription;
        /// <summary>
        /// Being a ushort, the index runs from 0 to 65535, and a larger value must be narrowed by
        /// the caller before assignment.
        /// </summary>
        private ushort _imageIndex;
        /// <summary>
        /// Not nullable, unlike the dates above, so an unset value is DateTime.MinValue and sorts
        /// before every assigned time in ascending order.
        /// </summary>
        private DateTime _studyTime;
        /// <summary>
        /// This string and _modalityType are stored apart and no setter updates the other, so a new
        /// entry reports "CT" here while ModalityType holds the enum's default until both are set.
        /// </summary>
        private string _modality = "CT";
        private string _seriesOrImageCount;
        private int _count;
        /// <summary>
        /// Starts as an empty list so children can be added without a null check; the setter still
        /// accepts null, after which callers must check for it.
        /// </summary>
        private List<DicomFileDto> _seriesDataList = new List<DicomFileDto>();
        private List<DicomInfo> _seriesDicomList = new List<DicomInfo>();
        private CheckType _checkType;
        private DicomInfo _dicomInfo;
        /// <summary>
        /// Stored as a color name string for the view to convert; the default leaves the background
        /// unpainted.
        /// </summary>
        private string _studyColor = "Transparent";
        private Modality _modalityType;
        /// <summary>
        /// Unlike _patientTooltip, this starts null and stays null until StudyTooltip is assigned.
        /// </summary>
        private StudyTooltipDto _studyTooltip;
        private List<StudyTooltipDto> _patientTooltip = new List<StudyTooltipDto>();
        private int _numberOfFrames;
        private int _imageCount;

        public string PatientName
        {
            get { return _patientName; }
            // Assigns before raising, so handlers that read PatientName see the new value; every
            // setter below uses the same order.
            set { _patientName = value; RaisePropertyChanged(() => PatientName); }
        }

        /// <summary>
        /// 是否展开
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; RaisePropertyChanged(() => IsExpanded); }
        }

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; RaisePropertyChanged(() => IsSelected); }
        }

        /// <summary>
        /// 是否可以被选中
        /// 患者相同Study的不可被选中
        /// Study相同Series的不可被选中
        /// </summary>
        public bool CanSelected
        {
            get { return _canSelected; }
            set { _canSelected = value; RaisePropertyChanged(() => CanSelected); }
        }

        /// <summary>
        /// 出生日期
        /// </summary>
        public DateTime? PatientBirthday
        {
            get { return _batientBirthday; }
            set { _batientBirthday = value; RaisePropertyChanged(() => PatientBirthday); }
        }

        /// <summary>
        /// 扫描日期
        /// </summary>
        public DateTime? SeriesDateTime
        {
            get { return _seriesDateTime; }
            set { _seriesDateTime = value; RaisePropertyChanged(() => SeriesDateTime); }
        }

        /// <summary>
        /// 检查时间
        /// </summary>
        public DateTime? StudyDateTime
        {
            get { return _studyDateTime; }
            set { _studyDateTime = value; RaisePropertyChanged(() => StudyDateTime); }
        }

        /// <summary>
        /// 患者年龄
        /// </summary>
        public string PatientAge
        {
            get { return _patientAge; }
            set { _patientAge = value; RaisePropertyChanged(() => PatientAge); }
        }

        /// <summary>
        /// 患者性别
        /// </summary>
        public string Sex
        {
            get { return _sex; }
            set { _sex = value; RaisePropertyChanged(() => Sex); }
        }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string Path
        {
            get { return _path; }
            set { _path = value; RaisePropertyChanged(() => Path); }
        }

        /// <summary>
        /// 序列UID
        /// </summary>
        public string SeriesInstanceUid
        {
            get { return _seriesInstanceUid; }
            set { _seriesInstanceUid = value; RaisePropertyChanged(() => SeriesInstanceUid); }
        }

        /// <summary>
        /// sop实例
        /// </summary>
        public string SopInstanceUid
        {
            get { return _sopInstanceUid; }
            set { _sopInstanceUid = value; RaisePropertyChanged(() => SopInstanceUid); }
        }

        /// <summary>
        /// 患者ID
        /// </summary>
        public string PatientId
        {
            get { return _patientId; }
            set { _patientId = value; RaisePropertyChanged(() => PatientId); }
        }

        /// <summary>
        /// 序列描述
        /// </summary>
        public string SeriesDescription
        {
            get { return _seriesDescription; }
            set { _seriesDescription = value; RaisePropertyChanged(() => SeriesDescription); }
        }

        /// <summary>
        /// 图像序号
        /// </summary>
        public ushort ImageIndex
        {
            get { return _imageIndex; }
            set { _imageIndex = value; RaisePropertyChanged(() => ImageIndex); }
        }

        /// <summary>
        /// 检查时间
        /// 按照时间排序
        /// </summary>
        public DateTime StudyTime
        {
            get { return _studyTime; }
            set { _studyTime = value; RaisePropertyChanged(() => StudyTime); }
        }

        /// <summary>
        /// 图像模态影像类型
        /// </summary>
        public string Modality
        {
            get { return _modality; }
            set { _modality = value; RaisePropertyChanged(() => Modality); }
        }

        public string SeriesOrImageCount
        {
            get { return _seriesOrImageCount; }
            // Plain text set by callers; nothing here derives it from Count or ImageCount, so
            // whoever assigns those must update this too.
            set { _seriesOrImageCount = value; RaisePropertyChanged(() => SeriesOrImageCount); }
        }

        /// <summary>
        /// 图像在Study中的数量
        /// 折叠序列的图像数量
        /// </summary>
        public int Count
        {
            get { return _count; }
            set { _count = value; RaisePropertyChanged(() => Count); }
        }


        /// <summary>
        /// 序列集合
        /// </summary>
        public List<DicomFileDto> SeriesDataList
        {
            get { return _seriesDataList; }
            // Replacing the list raises a change, but adding to or removing from the current
            // List<T> sends no notification, so a bound view only sees edits after a new list is
            // assigned or after some other refresh.
            set { _seriesDataList = value; RaisePropertyChanged(() => SeriesDataList); }
        }

        /// <summary>
        /// 图像集合
        /// </summary>
        public List<DicomInfo> SeriesDicomList
        {
            get { return _seriesDicomList; }
            // Same rule as SeriesDataList: only a new list notifies, not edits to the existing
            // one.
            set { _seriesDicomList = value; RaisePropertyChanged(() => SeriesDicomList); }
        }

        /// <summary>
        /// 序列选中标记
        /// </summary>
        public CheckType CheckType
        {
            get { return _checkType; }
            set { _checkType = value; RaisePropertyChanged(() => CheckType); }
        }

        /// <summary>
        /// 数据集
        /// </summary>
        public DicomInfo DicomInfo
        {
            get { return _dicomInfo; }
            // Keeps the reference as given; no other property is read from it, so PatientName and
            // the rest stay as last assigned when it changes.
            set { _dicomInfo = value; RaisePropertyChanged(() => DicomInfo); }
        }

        /// <summary>
        /// 序列背景色
        /// </summary>
        public string StudyColor
        {
            get { return _studyColor; }
            set { _studyColor = value; RaisePropertyChanged(() => StudyColor); }
        }

        /// <summary>
        /// Dicom模态类型枚举
        /// </summary>
        public Modality ModalityType
        {
            get { return _modalityType; }
            set { _modalityType = value; RaisePropertyChanged(() => ModalityType); }
        }

        /// <summary>
        /// 工具提示
        /// </summary>
        public StudyTooltipDto StudyTooltip
        {
            get { return _studyTooltip; }
            set
            {
                _studyTooltip = value;
                RaisePropertyChanged(() => StudyTooltip);
            }
        }

        /// <summary>
        /// 工具提示
        /// </summary>
        public List<StudyTooltipDto> PatientTooltip
        {
            get { return _patientTooltip; }
            set
            {
                _patientTooltip = value;
                // Raises only on replacement; items added to the existing list are not announced.
                RaisePropertyChanged(() => PatientTooltip);
            }
        }

        /// <summary>
        /// 静态视频数量
        /// </summary>
        public int NumberOfFrames
        {
            get { return _numberOfFrames; }
            set { _numberOfFrames = value; RaisePropertyChanged(() => NumberOfFrames); }
        }

        /// <summary>
        /// 动态视频数量
        /// </summary>
        public int ImageCount
        {
            get { return _imageCount; }
            set { _imageCount = value; RaisePropertyChanged(() => ImageCount); }
        }
    }
}
