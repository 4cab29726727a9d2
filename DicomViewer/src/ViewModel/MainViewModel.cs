/*
 * Manages the main window's tabs, language and guide panel for a DICOM viewer. Opening a 2D, 3D,
 * fusion or tag view builds a unique tag string and reuses any open tab with that tag; otherwise
 * it creates a new tab, broadcasts it with the "AddTabItem" token, and adds it to TabItems. Tabs
 * are closed directly or through Messenger tokens, and every tab except a Tags tab has its
 * ImageHost cleared first. Guide visibility and language are read from and written to
 * GlobalVal.ParaConfig, which InitData loads from an XML file.
 */
using DicomViewer.Common;
using DicomViewer.Data;
using DicomViewer.Data.Dicom;
using DicomViewer.Data.Enums;
using DicomViewer.Infrastructure;
using DicomViewer.UserControls.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace DicomViewer.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The view binds to this collection of open tabs, and every open, close and clear path
        /// changes it in place.
        /// </summary>
        private ObservableCollection<TabItemWithClose> _tabItems = new ObservableCollection<TabItemWithClose>();

        private Dictionary<string, string> _languageList;

        public ObservableCollection<TabItemWithClose> TabItems
        {
            get
            {
                return _tabItems;
            }
            set
            {
                _tabItems = value;
                RaisePropertyChanged<ObservableCollection<TabItemWithClose>>(() => TabItems);
            }
        }

        public bool ShowGuide
        {
            get
            {
                // The view model keeps no copy of this value; the getter and setter go straight to
                // the shared config object, so any change to GlobalVal.ParaConfig shows here.
                return GlobalVal.ParaConfig.ShowGuide;
            }
            set
            {
                GlobalVal.ParaConfig.ShowGuide = value;
                RaisePropertyChanged<bool>(() => ShowGuide);
            }
        }

        public Dictionary<string, string> LanguageList
        {
            get
            {
                return _languageList;
            }
            set
            {
                _languageList = value;
                RaisePropertyChanged<Dictionary<string, string>>(() => LanguageList);
            }
        }

        public string SelectLanguage
        {
            get
            {
                return GlobalVal.ParaConfig.Language;
            }
            set
            {
                GlobalVal.ParaConfig.Language = value;
                RaisePropertyChanged<string>(() => SelectLanguage);
                // The setter stores the code in the shared config and then swaps the resource
                // dictionary straight away, so choosing a language in the UI changes the text
                // without a command.
                SelectLanguageEvent();
            }
        }

        public RelayCommand OpenOrCloseGuideCommand { get; set; }

        public RelayCommand SelectLanguageCommand { get; set; }

        public MainViewModel()
        {
            // InitData runs before anything else because it may replace GlobalVal.ParaConfig, and
            // SelectLanguageEvent reads the language from it.
            InitData();

            OpenOrCloseGuideCommand = new RelayCommand(OpenOrCloseGuide);
            SelectLanguageCommand = new RelayCommand(SelectLanguageEvent);
            DicomDictionaryData.LoadData();

            // With MvvmLight, a handler only receives messages sent with the same message type and
            // the same token string. For example, ClearView needs a DBNull sent with "ClearView".
            Messenger.Default.Register<TabItemWithClose>(this, "DeleteTabItem", DeleteTabItem);
            Messenger.Default.Register<List<TabItemWithClose>>(this, "DeleteTabItemList", DeleteTabItemList);
            Messenger.Default.Register<DBNull>(this, "ClearView", ClearView);
            Messenger.Default.Register<string>(this, "ShowDicomTags", ShowDicomTags);  //展示dicom标签
        }

        /// <summary>
        /// 初始数据源
        /// </summary>
        private void InitData()
        {
            try
            {
                // The saved config is loaded and the language applied only when the file exists;
                // if it does not, the existing ParaConfig value stays.
                if (System.IO.File.Exists(GlobalVal.ParaConfigFile))
                {
                    GlobalVal.ParaConfig = CommonXmlSerializer.DeserializeFromFile<Data.Dtos.ParaConfigDto>(GlobalVal.ParaConfigFile);
                    SelectLanguageEvent();
                }
            }
            catch (Exception ex)
            {
                // A load or deserialize failure is shown to the user and does not stop
                // construction.
                MessageBox.Show("1" + ex.ToString());
            }

            // The language choices are set whether or not the config loaded. Keys are the culture
            // codes that SelectLanguageEvent checks; values are the display names.
            LanguageList = new Dictionary<string, string>();
            LanguageList.Add("zh-CN", "中文");
            LanguageList.Add("en-US", "English");
        }

        /// <summary>
        /// 打开或者关闭左侧引导页面
        /// </summary>
        private void OpenOrCloseGuide()  //CN:操作左侧引导    EN:Open or Close Left Guide
        {
            // The toggle goes through the setter, so the config changes and PropertyChanged is
            // raised.
            ShowGuide = !ShowGuide;
        }

        /// <summary>
        /// 选择语言切换
        /// </summary>
        private void SelectLanguageEvent()
        {
            // Only "zh-CN" and "en-US" swap the resources; any other code leaves the current
            // dictionary as it is.
            if (SelectLanguage == "zh-CN")
            {
                var dictionary = new ResourceDictionary()
                {
                    Source = new Uri("/Resources/Langs/zh-CN.xaml", UriKind.RelativeOrAbsolute)
                };
                // This assumes the language dictionary sits at index 0 of the application's merged
                // dictionaries, and it overwrites that slot rather than adding a new one.
                Application.Current.Resources.MergedDictionaries[0] = dictionary;
            }
            else if (SelectLanguage == "en-US")
            {
                var dictionary = new ResourceDictionary()
                {
                    Source = new Uri("/Resources/Langs/en-US.xaml", UriKind.RelativeOrAbsolute)
                };
                Application.Current.Resources.MergedDictionaries[0] = dictionary;
            }
            // Setting ShowGuide to its own value raises PropertyChanged, so bindings on it re-read
            // and pick up strings from the new dictionary.
            ShowGuide = ShowGuide; //CN:重新刷新菜单    EN:Refresh menu
        }

        /// <summary>
        /// 删除选项卡
        /// </summary>
        /// <param name="itemRemove"></param>
        public void DeleteTabItem(TabItemWithClose itemRemove) //CN:删除当前选项卡   EN:Delete current tab item
        {
            // Tags tabs hold no image display, so only image tabs that have an ImageHost get
            // ClearAll before removal.
            if (itemRemove.DicomShowType != DicomShowType.Tags && itemRemove.ImageHost != null)
            {

                itemRemove.ImageHost.ClearAll();
            }

            // ObservableCollection.Remove returns false and does nothing if the item is not in
            // TabItems.
            TabItems.Remove(itemRemove);
        }

        /// <summary>
        /// 删除筛选条件以外的选项卡
        /// </summary>
        /// <param name="itemListRemove"></param>
        public void DeleteTabItemList(List<TabItemWithClose> itemListRemove) //CN:删除筛选选项卡以外的所有选项卡   EN:Delete all tab items except Deleted tab item
        {
            // This loops over the caller's list, not TabItems, so removing from TabItems during
            // the loop does not disturb the enumeration.
            foreach (var itemRemove in itemListRemove)
            {
                if (itemRemove.DicomShowType != DicomShowType.Tags && itemRemove.ImageHost != null)
                {

                    itemRemove.ImageHost.ClearAll();
                }

                TabItems.Remove(itemRemove);
            }
        }

        public void ClearView(DBNull d)  //CN:删除所有选项卡   EN:Delete all tab items
        {
            // Items cannot be removed inside a foreach over TabItems, because changing the
            // collection during enumeration throws. So hosts are cleared first and the collection
            // is emptied after the loop.
            foreach (var itemRemove in TabItems)
            {
                if (itemRemove.DicomShowType != DicomShowType.Tags && itemRemove.ImageHost != null)
                {
                    itemRemove.ImageHost.ClearAll();
                }
            }
            TabItems.Clear();
        }

        /// <summary>
        /// 关闭全部选项卡
        /// </summary>
        public void ClearAllTabItems()
        {
            // Same steps as ClearView, but it is called directly rather than through a Messenger
            // token.
            foreach (var itemRemove in TabItems)
            {
                if (itemRemove.DicomShowType != DicomShowType.Tags && itemRemove.ImageHost != null)
                {

                    itemRemove.ImageHost.ClearAll();
                }
            }
            TabItems.Clear();
        }

        /// <summary>
        /// 打开2D影像
        /// </summary>
        /// <param name="dicomFile"></param>
        public void OpenDicom2D(DicomFileDto dicomFile)
        {
            string SerirsDescriptionStr = string.Format("{0} - {1}", dicomFile.DicomInfo.PatientName, dicomFile.DicomInfo.SeriesDescription);
            // The tag identifies the tab. For example, a patient name "A" with series UID "1.2"
            // gives "tab2DA1.2", so reopening the same series selects the existing tab.
            string tagStr = "tab2D" + dicomFile.DicomInfo.PatientName + dicomFile.SeriesInstanceUid;
            bool isOpen = false;
            //判断是否已经打开选项卡
            foreach (TabItemWithClose item in this.TabItems)
            {
                // There is no break, so every tab whose tag matches is selected.
                if (item.Tag.ToString() == tagStr)
                {
                    item.IsSelected = true;
                    isOpen = true;
                }
            }
            if (!isOpen)
            {
                TabItemWithClose tab = new TabItemWithClose();
                tab.Header = SerirsDescriptionStr;
                tab.SerirsDescription = SerirsDescriptionStr;
                tab.DicomShowType = DicomShowType.Dicom2D;
                tab.LogoIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Icons/Files/img_2D_Small.png", UriKind.Relative));
                tab.Tag = "tab2D" + dicomFile.DicomInfo.PatientName + dicomFile.SeriesInstanceUid;
                tab.Path = dicomFile.Path;
                tab.FilePaths = dicomFile.SeriesDicomList.Select(x => x.Path).ToList();
                tab.Count = dicomFile.Count;
                // string.Contains is case-sensitive, so "Brain" and "head" match only with that
                // exact casing.
                if (dicomFile.SeriesDescription.Contains("Brain") || dicomFile.SeriesDescription.Contains("head"))//pet 二维图像座椅判断，只对pet是这样
                {
                    tab.IsPetBrain = true;
                }
                tab.Modality = dicomFile.ModalityType;
                tab.IsSelected = true;

                // Listeners receive the new tab before it is added to TabItems.
                MessageManager.SendMsg(tab, "AddTabItem"); //通知选项卡内容页面，控件初始化以及初始化控件数据源
                TabItems.Add(tab);
            }
        }

        /// <summary>
        /// 打开3D影像
        /// </summary>
        /// <param name="dicomFile"></param>
        public void OpenDicom3D(DicomFileDto dicomFile)
        {
            string SerirsDescriptionStr = string.Format("{0} - {1}", dicomFile.DicomInfo.PatientName, dicomFile.DicomInfo.SeriesDescription);
            string tagStr = "tabMPR" + dicomFile.DicomInfo.PatientName + dicomFile.SeriesInstanceUid;
            bool isOpen = false;
            //判断是否已经打开选项卡
            foreach (TabItemWithClose item in this.TabItems)
            {
                if (item.Tag.ToString() == tagStr)
                {
                    item.IsSelected = true;
                    isOpen = true;
                }
            }
            if (!isOpen)
            {
                TabItemWithClose tab = new TabItemWithClose();
                tab.Header = SerirsDescriptionStr;
                tab.SerirsDescription = SerirsDescriptionStr;
                tab.DicomShowType = DicomShowType.Mpr3D;
                tab.LogoIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Icons/Files/img_3D_Small.png", UriKind.Relative));
                tab.Tag = "tabMPR" + dicomFile.DicomInfo.PatientName + dicomFile.SeriesInstanceUid;
                tab.Path = dicomFile.Path;
                tab.FilePaths = dicomFile.SeriesDicomList.Select(x => x.Path).ToList();
                tab.Count = dicomFile.Count;
                if (dicomFile.SeriesDescription.Contains("Brain") || dicomFile.SeriesDescription.Contains("head"))//pet 三维图像座椅判断，只对pet是这样
                {
                    tab.IsPetBrain = true;
                }
                tab.Modality = dicomFile.ModalityType;
                tab.IsSelected = true;

                MessageManager.SendMsg(tab, "AddTabItem");
                TabItems.Add(tab);
            }
        }

        /// <summary>
        /// 打开融合影像
        /// </summary>
        /// <param name="dicomFilelist"></param>
        public void OpenDicomFuse(List<DicomFileDto> dicomFilelist)
        {
            // Checks run in order: an empty or null list, then a count other than two, then a
            // missing CT or PT, each shows a message and returns. Two CT series pass the count
            // check but fail the PT lookup.
            if (dicomFilelist == null || dicomFilelist.Count == 0)
            {
                MessageBox.Show(ResourceHelper.FindResource("MSG_OpenFusionScreen"),
                    ResourceHelper.FindResource("Global_Msg_Info"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (dicomFilelist.Count != 2)
            {
                MessageBox.Show(ResourceHelper.FindResource("MSG_SelectCTandPET"),
                    ResourceHelper.FindResource("Global_Msg_Info"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            DicomFileDto dicomctFile = dicomFilelist.FirstOrDefault(x => x.Modality == "CT");
            DicomFileDto dicompetFile = dicomFilelist.FirstOrDefault(x => x.Modality == "PT");
            if (dicomctFile == null || dicompetFile == null)
            {
                MessageBox.Show(ResourceHelper.FindResource("MSG_SelectCTandPET"),
                    ResourceHelper.FindResource("Global_Msg_Info"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Series from different studies can still be fused after the user confirms; answering
            // No aborts.
            if (dicomctFile.DicomInfo.StudyInstanceUid != dicompetFile.DicomInfo.StudyInstanceUid)
            {
                if (MessageBox.Show(ResourceHelper.FindResource("MSG_ContinueFusionCTAndPET"), ResourceHelper.FindResource("MSG_Inquiry"), MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                {
                    return;
                }
            }

            string SerirsDescriptionStr = string.Format("{0} - {1}", dicompetFile.DicomInfo.PatientName, dicompetFile.DicomInfo.SeriesDescription);
            // The key joins patient name and series UID for both CT and PET, so the same pair
            // always maps to the same tab.
            string tagStr = "tabFusion" + dicomctFile.DicomInfo.PatientName + dicomctFile.SeriesInstanceUid + dicompetFile.DicomInfo.PatientName + dicompetFile.SeriesInstanceUid;
            bool isOpen = false;
            //判断是否已经打开选项卡
            foreach (TabItemWithClose item in this.TabItems)
            {
                if (item.Tag.ToString() == tagStr)
                {
                    item.IsSelected = true;
                    isOpen = true;
                }
            }
            if (!isOpen)
            {
                TabItemWithClose tab = new TabItemWithClose();
                tab.Header = SerirsDescriptionStr;
                tab.SerirsDescription = string.Format("{0} - {1}", dicomctFile.DicomInfo.PatientName, dicomctFile.DicomInfo.SeriesDescription);
                tab.SerirsDescription2 = string.Format("{0} - {1}", dicompetFile.DicomInfo.PatientName, dicompetFile.DicomInfo.SeriesDescription);
                tab.DicomShowType = DicomShowType.DicomFuse;
                tab.LogoIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Icons/Files/img_fuse_Small.png", UriKind.Relative));
                tab.Tag = "tabFusion" + dicomctFile.DicomInfo.PatientName + dicomctFile.SeriesInstanceUid + dicompetFile.DicomInfo.PatientName + dicompetFile.SeriesInstanceUid;
                tab.Path = dicomctFile.Path;
                tab.PetPath = dicompetFile.Path;
                tab.FilePaths = dicomctFile.SeriesDicomList.Select(x => x.Path).ToList();
                tab.PetFilePaths = dicompetFile.SeriesDicomList.Select(x => x.Path).ToList();
                // Count is the smaller of the two series counts. For example, CT 120 and PET 90
                // gives 90.
                tab.Count = dicomctFile.Count <= dicompetFile.Count ? dicomctFile.Count : dicompetFile.Count;
                if (dicompetFile.SeriesDescription.Contains("Brain") || dicompetFile.SeriesDescription.Contains("head"))//pet 三维图像座椅判断，只对pet是这样
                {
                    tab.IsPetBrain = true;
                }
                tab.Modality = DicomViewer.Data.Dicom.Modality.FUSE;
                tab.IsSelected = true;

                MessageManager.SendMsg(tab, "AddTabItem");
                TabItems.Add(tab);
            }

            //车新选项时，去掉选中样式
            foreach (DicomFileDto dicomFile in CommonServiceLocator.ServiceLocator.Current.GetInstance<DicomFileViewModel>().DicomFileList)
            {
                dicomFile.SeriesDataList.ForEach(i =>
                {
                    i.IsSelected = false;
                    if (i.ModalityType == Data.Dicom.Modality.CT || i.ModalityType == Data.Dicom.Modality.PT)
                    {
                        i.CanSelected = true;
                    }
                });
            }
        }

        /// <summary>
        /// 打开Dicom Tag的选项卡
        /// </summary>
        /// <param name="dicomFile"></param>
        public void ShowDicomTags(DicomFileDto dicomFile)
        {
            // SeriesDicomList must have at least one entry; the first image supplies the header,
            // tag key and folder.
            var dicomInfo = dicomFile.SeriesDicomList[0];
            string SerirsDescriptionStr = string.Format("{0} - {1}", dicomInfo.PatientName, dicomInfo.SeriesDescription);
            // The key uses the first image's SopInstanceUid, so each series maps to one tags tab.
            string tagStr = "tag" + dicomInfo.PatientName + dicomInfo.SopInstanceUid;
            bool isOpen = false;
            //判断是否已经打开选项卡
            foreach (TabItemWithClose item in this.TabItems)
            {
                if (item.Tag.ToString() == tagStr)
                {
                    item.IsSelected = true;
                    isOpen = true;
                }
            }
            if (!isOpen)
            {
                TabItemWithClose tab = new TabItemWithClose();
                tab.DicomInfoList = dicomFile.SeriesDicomList;
                tab.Header = SerirsDescriptionStr;
                tab.SerirsDescription = SerirsDescriptionStr;
                tab.DicomShowType = DicomShowType.Tags;
                tab.LogoIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Icons/Navigation/img_tags_small.png", UriKind.Relative));
                tab.Tag = tagStr;
                tab.Path = System.IO.Path.GetDirectoryName(dicomInfo.Path);

                tab.IsSelected = true;

                MessageManager.SendMsg(tab, "AddTabItem");
                TabItems.Add(tab);
            }
        }

        /// <summary>
        /// This overload is the one registered for the "ShowDicomTags" token, and it finds the
        /// series by searching DicomFileViewModel's loaded files.
        /// </summary>
        public void ShowDicomTags(string SopInstanceUid)
        {
            List<DicomInfo> ListDicomInfo = new List<DicomInfo>();
            foreach (DicomFileDto dicomFile in CommonServiceLocator.ServiceLocator.Current.GetInstance<DicomFileViewModel>().DicomFileList)
            {
                foreach (DicomFileDto seriesDto in dicomFile.SeriesDataList)
                {
                    foreach (var dicomInfo in seriesDto.SeriesDicomList)
                    {
                        // The argument is compared with each DicomInfo.Path. The break leaves only
                        // the innermost loop, so the search goes on and a later matching series
                        // replaces ListDicomInfo.
                        if (dicomInfo.Path == SopInstanceUid)
                        {
                            ListDicomInfo = seriesDto.SeriesDicomList;
                            break;
                        }
                    }
                }
            }
            // At least one series must have matched, because ListDicomInfo[0] is read here.
            string SerirsDescriptionStr = string.Format("{0} - {1}", ListDicomInfo[0].PatientName, ListDicomInfo[0].SeriesDescription);
            // This key is "tag" plus the argument with no patient name, so it differs from the key
            // the other overload builds.
            string tagStr = "tag" + SopInstanceUid;
            bool isOpen = false;
            //判断是否已经打开选项卡
            foreach (TabItemWithClose item in this.TabItems)
            {
                if (item.Tag.ToString() == tagStr)
                {
                    item.IsSelected = true;
                    isOpen = true;
                }
            }
            if (!isOpen)
            {
                TabItemWithClose tab = new TabItemWithClose();
                tab.DicomInfoList = ListDicomInfo;
                tab.SopInstanceUid = SopInstanceUid;
                tab.Header = SerirsDescriptionStr;
                tab.SerirsDescription = SerirsDescriptionStr;
                tab.DicomShowType = DicomShowType.Tags;
                tab.LogoIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Icons/Navigation/img_tags_small.png", UriKind.Relative));
                tab.Tag = tagStr;
                tab.Path = System.IO.Path.GetDirectoryName(ListDicomInfo[0].Path);
                tab.IsSelected = true;
                MessageManager.SendMsg(tab, "AddTabItem");
                TabItems.Add(tab);
            }
        }
    }
}
