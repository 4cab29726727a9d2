using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using DicomViewer.Logic.Dicom;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace DicomViewer.ViewModel
{
    /// <summary>
    /// The guide's patients and series, loaded from files and folders, and the actions the guide
    /// offers on its current series.
    /// </summary>
    public class DicomFileViewModel : ViewModelBase
    {
        /// <summary>
        /// The loaded patients; changed only by one load or clear at a time, under its own lock,
        /// and copied to DicomFileList on the UI thread.
        /// </summary>
        private readonly List<DicomFileDto> patients = new List<DicomFileDto>();
        private ObservableCollection<DicomFileDto> _dicomFileList = new ObservableCollection<DicomFileDto>();
        private DicomFileDto _currentDicomFile;

        public DicomFileViewModel()
        {
            Dicom2DCommand = new RelayCommand(Dicom2D);
            Dicom3DCommand = new RelayCommand(Dicom3D);
            DicomFuseCommand = new RelayCommand(DicomFuse);
            DicomTagsCommand = new RelayCommand(DicomTags);
            AnonymousExportCommand = new RelayCommand(AnonymousExport);
            ClearCommand = new RelayCommand(Clear);
        }

        public ObservableCollection<DicomFileDto> DicomFileList
        {
            get { return _dicomFileList; }
            set { _dicomFileList = value; RaisePropertyChanged(() => DicomFileList); }
        }

        /// <summary>
        /// The guide's current entry, a patient or a series.
        /// </summary>
        public DicomFileDto CurrentDicomFile
        {
            get { return _currentDicomFile; }
            set { _currentDicomFile = value; RaisePropertyChanged(() => CurrentDicomFile); }
        }

        public RelayCommand Dicom2DCommand { get; private set; }

        public RelayCommand Dicom3DCommand { get; private set; }

        public RelayCommand DicomFuseCommand { get; private set; }

        public RelayCommand DicomTagsCommand { get; private set; }

        public RelayCommand AnonymousExportCommand { get; private set; }

        public RelayCommand ClearCommand { get; private set; }

        private static MainViewModel Main
        {
            get { return ServiceLocator.Current.GetInstance<MainViewModel>(); }
        }

        /// <summary>
        /// The current entry when it is a series with images, else null.
        /// </summary>
        public DicomFileDto CurrentSeries
        {
            get { return CurrentDicomFile != null && CurrentDicomFile.SeriesDicomList.Count > 0 ? CurrentDicomFile : null; }
        }

        /// <summary>
        /// Loads the paths off the UI thread, sending "LoadProgess" as files are read and one
        /// with Max 0 at the end, then shows the new list.
        /// </summary>
        public void GetDicomListFromFolder(string[] paths)
        {
            Task.Run(() =>
            {
                lock (patients)
                {
                    try
                    {
                        new DicomLoader().AddDicomFiles(patients, paths, (max, value, path) =>
                            MessageManager.SendMsgOnUI(new DicomFileProgess { Max = max, Value = value, Path = path }, "LoadProgess"));
                    }
                    finally
                    {
                        MessageManager.SendMsgOnUI(new DicomFileProgess { Max = 0 }, "LoadProgess");
                        var list = new ObservableCollection<DicomFileDto>(patients);
                        DispatcherHelper.CheckBeginInvokeOnUI(() => DicomFileList = list);
                    }
                }
            });
        }

        public void Dicom2D()
        {
            if (CurrentSeries != null)
            {
                Main.OpenDicom2D(CurrentSeries);
            }
        }

        public void Dicom3D()
        {
            if (CurrentSeries != null)
            {
                Main.OpenDicom3D(CurrentSeries);
            }
        }

        /// <summary>
        /// Fuses the checked series; MainViewModel checks that they are one CT and one PET.
        /// </summary>
        public void DicomFuse()
        {
            Main.OpenDicomFuse(DicomFileList.SelectMany(p => p.SeriesDataList).Where(s => s.IsSelected).ToList());
        }

        public void DicomTags()
        {
            if (CurrentSeries != null)
            {
                Main.ShowDicomTags(CurrentSeries);
            }
        }

        public void AnonymousExport()
        {
            if (CurrentDicomFile != null)
            {
                MessageManager.SendMsg(CurrentDicomFile, "ShowAnonyous");
            }
        }

        public void Clear()
        {
            lock (patients)
            {
                patients.Clear();
            }
            DicomFileList = new ObservableCollection<DicomFileDto>();
            CurrentDicomFile = null;
            MessageManager.SendMsg<DBNull>(null, "ClearView");
        }
    }
}
