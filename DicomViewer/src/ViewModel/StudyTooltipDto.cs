/*
 * Holds three bindable tooltip values, a title, a series count and a series description, each
 * raising PropertyChanged on set; the strings start empty rather than null so readers can use them
 * without a null check.
 */
using GalaSoft.MvvmLight;

namespace DicomViewer.ViewModel
{
   public class StudyTooltipDto:ViewModelBase
    {
        private string _studyTitle="";
        private int _studySeriesCount;
        private string _studySeriesDescription="";

        public string StudyTitle
        {
            get { return _studyTitle; }
            set { _studyTitle = value; RaisePropertyChanged(()=>StudyTitle); }
        }

        public int StudySeriesCount
        {
            get { return _studySeriesCount; }
            set { _studySeriesCount = value; RaisePropertyChanged(() => StudySeriesCount); }
        }

        public string StudySeriesDescription
        {
            get { return _studySeriesDescription; }
            set { _studySeriesDescription = value; RaisePropertyChanged(() => StudySeriesDescription); }
        }
    }
}
