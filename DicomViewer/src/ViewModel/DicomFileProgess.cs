/*
 * Carries the state of a progress display for binding: path, maximum, current value, visibility
 * and description, each raising PropertyChanged when set through its property. The bar starts
 * collapsed, with an empty description and zero for both max and value; nothing checks that Value
 * stays within Max.
 */
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Forms;

namespace DicomViewer.ViewModel
{
    public class DicomFileProgess:ViewModelBase
    {
        private string _path;
        private int _max;
        /// <summary>
        /// Public like the two fields below; writing the field directly skips RaisePropertyChanged,
        /// so bound views only see changes made through the property.
        /// </summary>
        public int _value;
        public Visibility _visibilityBar = Visibility.Collapsed;
        public string _desc = "";

        /// <summary>
        /// 导入文件的路径
        /// </summary>
        public string Path
        {
            get { return _path; }
            set
            {
                _path = value; RaisePropertyChanged(() => Path);
            }
        }

        /// <summary>
        /// ProgressBar最大值
        /// </summary>
        public int Max
        {
            get { return _max; }
            set
            {
                _max = value; RaisePropertyChanged(() => Max);
            }
        }

        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        /// <summary>
        /// ProgressBar显示控制
        /// </summary>
        public Visibility VisibilityBar
        {
            get { return _visibilityBar; }
            set { _visibilityBar = value; RaisePropertyChanged(() => VisibilityBar); }
        }

        /// <summary>
        /// 进度条描述
        /// </summary>
        public string Desc
        {
            get { return _desc; }
            set
            {
                _desc = value;
                RaisePropertyChanged(() => Desc);
            }
        }
    }
}
