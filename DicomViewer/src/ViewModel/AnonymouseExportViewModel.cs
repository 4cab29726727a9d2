/*
 * Holds the state of the anonymous export dialog and runs the export. InitDicomDto has to be
 * called first: it records the entry's patient name and ID and collects the image paths. Export
 * later passes those paths, with the target folder and the new name and ID, to
 * DicomLoader.ExportAnonymous. BrowseCommand fills TargetFolder from a folder picker.
 * ExportCommand refuses an empty or blank folder and reports the count the loader returns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DicomViewer.Infrastructure;
using DicomViewer.Logic.Dicom;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace DicomViewer.ViewModel
{
    /// <summary>
    /// The anonymous export of one patient or series: the replacement name and ID, the target
    /// folder, and the export itself through DicomLoader.ExportAnonymous.
    /// </summary>
    public class AnonymouseExportViewModel : ViewModelBase
    {
        /// <summary>
        /// Empty until InitDicomDto runs, so an export started before it passes no files.
        /// </summary>
        private List<string> files = new List<string>();
        private string _newPatientName = "Anonymous";
        private string _newPatientId = "";
        private string _targetFolder = "";

        public AnonymouseExportViewModel()
        {
            BrowseCommand = new RelayCommand(Browse);
            ExportCommand = new RelayCommand(Export);
        }

        public string PatientName { get; private set; }

        public string PatientId { get; private set; }

        public string NewPatientName
        {
            get { return _newPatientName; }
            set { _newPatientName = value; RaisePropertyChanged(() => NewPatientName); }
        }

        public string NewPatientId
        {
            get { return _newPatientId; }
            set { _newPatientId = value; RaisePropertyChanged(() => NewPatientId); }
        }

        public string TargetFolder
        {
            get { return _targetFolder; }
            set { _targetFolder = value; RaisePropertyChanged(() => TargetFolder); }
        }

        public RelayCommand BrowseCommand { get; private set; }

        public RelayCommand ExportCommand { get; private set; }

        /// <summary>
        /// Takes every image under the entry: a patient's series, or the series itself.
        /// </summary>
        public void InitDicomDto(DicomFileDto dicomFileDto)
        {
            PatientName = dicomFileDto.PatientName;
            PatientId = dicomFileDto.PatientId;
            // A patient entry contributes the images of each of its series, and a series entry
            // contributes its own list; Distinct keeps each path once, so a file listed in both
            // places is exported only once.
            files = dicomFileDto.SeriesDataList.SelectMany(s => s.SeriesDicomList).Concat(dicomFileDto.SeriesDicomList)
                .Select(i => i.Path).Distinct().ToList();
        }

        private void Browse()
        {
            // The picker starts at the current folder; if the user cancels, TargetFolder keeps its
            // old value.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = TargetFolder })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    TargetFolder = dialog.SelectedPath;
                }
            }
        }

        private void Export()
        {
            if (string.IsNullOrWhiteSpace(TargetFolder))
            {
                MessageBox.Show(ResourceHelper.FindResource("Anon_EmptyFolder"), ResourceHelper.FindResource("Global_Msg_Info"));
                return;
            }
            int count = new DicomLoader().ExportAnonymous(files, TargetFolder, NewPatientName, NewPatientId);
            MessageBox.Show(string.Format(ResourceHelper.FindResource("Anon_Done"), count), ResourceHelper.FindResource("Global_Msg_Info"));
        }
    }
}
