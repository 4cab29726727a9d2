using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Interop;

using DicomViewer.ImageHost;
using DicomViewer.UserControls.Common;
using DicomViewer.Data.Dicom;
using DicomViewer.View;
using DicomViewer.ViewModel;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices;
using DicomViewer.Infrastructure;
using System.ComponentModel;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using DicomViewerInterop;

namespace DicomViewer.UserControls
{
    /// <summary>
    /// NavigationBar.xaml 的交互逻辑
    /// </summary>
    public partial class NavigationBar : UserControl
    {
        /// <summary>
        /// Read in UserControl_Loaded and Init to decide whether PET or RTDOSE controls are
        /// prepared, so it has to be assigned before the control loads; any other value skips that
        /// setup.
        /// </summary>
        public Modality Modality;
        /// <summary>
        /// Filled by InitComboClut and handed to ColorSilder as its source; each profile supplies
        /// per-channel mappings of 256 entries that the selection handlers pack into one lookup
        /// table.
        /// </summary>
        private IList<ClutProfile> clutProFiles;
        /// <summary>
        /// Set false while the pointer is over the export popup so the delayed close in
        /// HideExportTip leaves it open, and true again when the pointer leaves.
        /// </summary>
        bool canHide = true;
        /// <summary>
        /// Guards UserControl_Loaded so its setup runs on the first Loaded event only; WPF raises
        /// Loaded again when a control is re-added to the visual tree. Being public, setting it to
        /// true beforehand skips that setup entirely.
        /// </summary>
        public bool FirstLoaded = false;

        public NavigationBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prepares the colour slider once, by modality. PT only gets the colour profiles; RTDOSE
        /// also gets value 0.5, max 1 and the modality handed to the slider itself.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!FirstLoaded)
            {
                FirstLoaded = true;
                if(Modality==Modality.PT)
                {
                    InitComboClut();
                }
                if (Modality == Modality.RTDOSE)
                {
                    InitComboClut();
                    ColorSilder.Value = 0.5;
                    ColorSilder.Max = 1;
                    ColorSilder.SetModality(Modality);
                }
            }
        }

        /// <summary>
        /// Runs its body on the application dispatcher, so it may be called from a worker thread.
        /// Each call adds another MouseRightDoubleClick subscription on the current host only. For
        /// PT and RTDOSE it first pushes a dose range from 0 to the slider's current value; PT then
        /// loads the unit list, which switches the host to percentage units, and reloads the colour
        /// profiles.
        /// </summary>
        public void Init()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ImageHost.ImageHost imageHost = GetCurrentImageHost();
                if (imageHost != null)
                {
                    imageHost.MouseRightDoubleClick += ImageHost_MouseRightDoubleClick;
                }
                if (Modality == Modality.PT)
                {
                    UpdateDoseRange(new Infrastructure.DoseRange { Min = 0, Max = ColorSilder.Value });
                    InitPetDostCombox();
                    InitComboClut();
                }
                if (Modality == Modality.RTDOSE)
                {
                    UpdateDoseRange(new Infrastructure.DoseRange { Min = 0, Max = ColorSilder.Value });
                }
            });
        }

        //初始化Dose选项数据源
        public void InitPetDostCombox()
        {
            // Fills the unit combo from ProfileManager; when a tab is selected and has a host,
            // that host is then set to percentage units before an entry is selected below.
            List<UnitValue> doseSourse = ProfileManager.GetUnitValueList();
            PetDostCombox.ItemsSource = doseSourse;
            
            ImageHost.ImageHost imageHost = null;
            MainViewModel main = this.DataContext as MainViewModel;
            if (main.TabItems != null && main.TabItems.Count > 0)
            {
                TabItemWithClose tabItem = main.TabItems.FirstOrDefault(x => x.IsSelected);
                if (tabItem != null)
                {
                    imageHost = tabItem.ImageHost;

                    DicomViewerInterop.SIEPixelWWWLUnit imgUnit = SIEPixelWWWLUnit.Percentage;
                    if (imageHost != null)
                    {
                        imageHost.GetPixelWWWLUnit(ref imgUnit);
                        if (doseSourse != null && imageHost != null)
                        {
                            imageHost.SetPixelWWWLUnit(SIEPixelWWWLUnit.Percentage);
                        }
                    }
                }
            }

            // When this changes the selection, the combo raises SelectionChanged; with nothing in
            // RemovedItems, PetDostCombox_SelectionChanged takes its reset branch instead of
            // converting a previous range.
            PetDostCombox.SelectedIndex = 2;
        }

        /// <summary>
        /// Reloads the profiles from ProfileManager on every call and selects index 1 in the
        /// slider; for PT it runs from both UserControl_Loaded and Init.
        /// </summary>
        public void InitComboClut()
        {
            clutProFiles = Infrastructure.ProfileManager.GetClutProfiles();
            ColorSilder.Source = clutProFiles;
            ColorSilder.SelectedIndex = 1;
        }

        /// <summary>
        /// Handles a profile chosen in the slider: swaps the colour-bar icon, then packs the
        /// profile into a 768-byte table, three channels of 256, for SetLookupTable2. With no
        /// current host only the icon changes.
        /// </summary>
        private void Clut_OnSelectionChanged(object sender, SourceSelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
                return;
            var item = (ClutProfile)e.AddedItems[0];

            // The icon is located by DisplayName under a relative Icons\ClutColorBar folder, so
            // each profile name needs a PNG of the same name there.
            var name = string.Format(@"..\Icons\ClutColorBar\{0}.png", item.DisplayName);
            ColorSilder.ImageSource = new BitmapImage(new Uri(name, UriKind.Relative));

            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null) { return; }
            // The table is channel-major: red fills bytes 0–255, green 256–511, blue 512–767. For
            // example green Mapping[10] lands in colors[266]. A colour with no setting stays all
            // zero, and a second setting for the same colour overwrites the first.
            byte[] colors = new byte[768];
            int start = 0;
            foreach (var setting in item.Settings)
            {
                if (setting.Color == Infrastructure.Color.Red)
                {
                    start = 0;
                    for (int index = 0; index < 256; index++)
                    {
                        // In the default unchecked context the byte cast keeps only the low eight
                        // bits, so mapping values belong in 0–255; 300 would become 44. A Mapping
                        // with fewer than 256 entries makes the indexer fail.
                        colors[start] = (byte)setting.Mapping[index];
                        start++;
                    }
                }
                if (setting.Color == Infrastructure.Color.Green)
                {
                    start = 256;
                    for (int index = 0; index < 256; index++)
                    {
                        colors[start] = (byte)setting.Mapping[index];
                        start++;
                    }
                }
                if (setting.Color == Infrastructure.Color.Blue)
                {
                    start = 512;
                    for (int index = 0; index < 256; index++)
                    {
                        colors[start] = (byte)setting.Mapping[index];
                        start++;
                    }
                }
            }
            imageHost.SetLookupTable2(colors);
        }

        //获取当前图像对象
        private ImageHost.ImageHost GetCurrentImageHost()
        {
            // Returns the host of the first tab whose IsSelected is true, or null when the
            // DataContext is not a MainViewModel, there are no tabs, or none is selected; callers
            // treat null as nothing to do.
            ImageHost.ImageHost imageHost = null;
            MainViewModel mainViewModel = this.DataContext as MainViewModel;
            if (mainViewModel == null || mainViewModel.TabItems == null || mainViewModel.TabItems.Count <= 0)
                return imageHost;

            TabItemWithClose tabItem =
                            mainViewModel.TabItems.FirstOrDefault(x => x.IsSelected);
            if (tabItem == null)
                return imageHost;
            imageHost = tabItem.ImageHost;
            return imageHost;
        }

        /// <summary>
        /// Same selection rule as GetCurrentImageHost but returns the tab itself, for settings that
        /// live on the tab rather than its host; it reads TabItems directly, so it expects the
        /// DataContext to be a MainViewModel.
        /// </summary>
        private TabItemWithClose GetCurrentTabItem()
        {
            TabItemWithClose tabItem = null;
            MainViewModel mainViewModel = this.DataContext as MainViewModel;
            if (mainViewModel.TabItems == null || mainViewModel.TabItems.Count <= 0)
                return tabItem;

            tabItem =
                            mainViewModel.TabItems.FirstOrDefault(x => x.IsSelected);
            return tabItem;
        }

        #region layout

        /// <summary>
        /// The main layout button and its expand arrow both just toggle the same popup.
        /// </summary>
        private void btnLayout_Click(object sender, RoutedEventArgs e)
        {
            this.popupBtnLayout.IsOpen = !this.popupBtnLayout.IsOpen;
        }

        private void btnLayout_Expand(object sender, RoutedEventArgs e)
        {
            this.popupBtnLayout.IsOpen = !this.popupBtnLayout.IsOpen;
        }

        /// <summary>
        /// Only a toggle that ends up checked changes the layout: its Name picks the SIELayout and
        /// the matching button icon. An unchecked toggle just closes the popup, while an unknown
        /// name returns early and leaves it open.
        /// </summary>
        private void grid_Layout_OntoggleButtonClick(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;

            ToggleButton toggleButton = e.Source as ToggleButton;
            if (toggleButton != null && toggleButton.IsChecked.HasValue)
            {
                if (toggleButton.IsChecked.Value)
                {
                    SIELayout layout = SIELayout.L2X2;
                    string path = "/Icons/Navigation/img_layout_2x2.png";
                    switch (toggleButton.Name)
                    {
                        case "layout1x1":
                            layout = SIELayout.L1X1;
                            path = "/Icons/Navigation/img_layout_1x1.png";
                            break;
                        case "layout1x2":
                            layout = SIELayout.L1X2;
                            path = "/Icons/Navigation/img_layout_1x2.png";
                            break;
                        case "layout2x1":
                            layout = SIELayout.L2X1;
                            path = "/Icons/Navigation/img_layout_2x1.png";
                            break;
                        case "layout2x2":
                            layout = SIELayout.L2X2;
                            path = "/Icons/Navigation/img_layout_2x2.png";
                            break;
                        case "layout2x3":
                            layout = SIELayout.L2X3;
                            path = "/Icons/Navigation/img_layout_2x3.png";
                            break;
                        case "layout3x2":
                            layout = SIELayout.L3X2;
                            path = "/Icons/Navigation/img_layout_3x2.png";
                            break;
                        case "layout3x3":
                            layout = SIELayout.L3X3;
                            path = "/Icons/Navigation/img_layout_3x3.png";
                            break;
                        default:
                            return;
                    }
                    btnLayout.ImageSource = new BitmapImage(new Uri(path, UriKind.Relative));
                    imageHost.SetLayout(layout);
                }
            }
            this.popupBtnLayout.IsOpen = false;
        }

        /// <summary>
        /// A choice in the custom layout picker only toggles the popup.
        /// </summary>
        private void cusLayout_OnSelectValue(double arg1, double arg2)
        {
            this.popupBtnLayout.IsOpen = !this.popupBtnLayout.IsOpen;
        }

        #endregion

        #region head

        private void btnHead_Click(object sender, RoutedEventArgs e)
        {
            this.popupBtnHead.IsOpen = !this.popupBtnHead.IsOpen;
        }

        private void btnHead_Expand(object sender, RoutedEventArgs e)
        {
            this.popupBtnHead.IsOpen = !this.popupBtnHead.IsOpen;
        }

        /// <summary>
        /// Maps the clicked button's Name to a view orientation and its icon. An unknown name
        /// returns before the popup closes; a source that is not a Button skips the switch and only
        /// closes it.
        /// </summary>
        private void grid_Head_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;

            Button button = e.Source as Button;
            if (button != null)
            {
                switch (button.Name)
                {
                    case "head_Axial":
                        imageHost.SetViewOrientation(SIEViewOrientation.Axial);
                        this.btnHead.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_Axial.png", UriKind.Relative));
                        break;
                    case "head_Coronal":
                        imageHost.SetViewOrientation(SIEViewOrientation.Coronal);
                        this.btnHead.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_Coronal.png", UriKind.Relative));
                        break;
                    case "head_Sagittal":
                        imageHost.SetViewOrientation(SIEViewOrientation.Sagittal);
                        this.btnHead.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_Sagittal.png", UriKind.Relative));
                        break;
                    default:
                        return;
                }
            }
            this.popupBtnHead.IsOpen = false;
        }

        #endregion

        #region btnPosition

        /// <summary>
        /// Sets the left button to the position action whatever the button's toggle state is.
        /// </summary>
        private void btnPosition_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionPosition);
        }

        #endregion

        #region btnSelect

        /// <summary>
        /// Sets the left button's action to none, again without looking at any toggle state.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionNone);
        }

        #endregion

        #region btnTranslation

        /// <summary>
        /// Checked selects panning; unchecking falls back to ActionScout, the same fallback the
        /// zoom, window and free-rotate toggles use.
        /// </summary>
        private void btnTranslation_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;

            if (btnTranslation.IsToggleChecked)
                imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionPan);
            else
                imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionScout);
        }
        #endregion

        #region btnZoom

        private void btnZoom_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            if (btnZoom.IsToggleChecked)
                imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionZoom);
            else
                imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionScout);
        }

        #endregion

        #region btnWindowWidth

        /// <summary>
        /// Checked lets a left drag adjust window width and level; unchecking returns to
        /// ActionScout.
        /// </summary>
        private void btnWW_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;

            if (btnWW.IsToggleChecked)
                imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionWWWL);
            else
                imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionScout);
        }

        private void btnWW_Expand(object sender, RoutedEventArgs e)
        {
            this.popupBtnWW.IsOpen = !this.popupBtnWW.IsOpen;
        }

        /// <summary>
        /// The button Name maps to a key that is either handled directly (default, custom) or
        /// looked up by DisplayName in the shared WWWL profile list; a non-Button source just
        /// closes the popup.
        /// </summary>
        private void grid_WW_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            Button button = e.Source as Button;
            if (button != null)
            {
                string key;
                int ww;
                int wl;
                switch (button.Name)
                {
                    case "ww_Default":
                        key = "default";
                        break;
                    // These keys must equal the DisplayName of a WindowProfiles entry exactly,
                    // case included, because the lookup compares with ==.
                    case "ww_Lung":
                        key = "CT Lungs";
                        break;
                    case "ww_head":
                        key = "CT head";
                        break;
                    case "ww_mediastinum":
                        key = "CT Mediastinum";
                        break;
                    case "ww_chest":
                        key = "CT chest";
                        break;
                    case "ww_bone":
                        key = "CT Bone";
                        break;
                    case "ww_custom":
                        key = "custom";
                        break;
                    default:
                        return;
                }
                // Any exception from the dialog, the number parsing or the profile lookup is shown
                // in a message box with its full text, and the popup still closes afterwards.
                try
                {
                    if (key == "custom")
                    {
                        CustomWWWL customWWWL = new CustomWWWL();
                        // ShowDialog blocks until the dialog closes; only a true result applies
                        // the values, so false or null leaves the window settings untouched.
                        bool? success = customWWWL.ShowDialog();
                        if (success == true)
                        {
                            // Convert.ToInt32 throws FormatException for text such as "", "abc" or
                            // "12.5" and OverflowException past the int range; both end in the
                            // catch below.
                            ww = System.Convert.ToInt32(customWWWL.txtWW.Text);
                            wl = System.Convert.ToInt32(customWWWL.txtWl.Text);
                            imageHost.SetWwwl(ww, wl);
                        }
                    }
                    else if (key == "default")
                    {
                        imageHost.SetDefaultWWWL();
                    }
                    else
                    {
                        // When no setting has this DisplayName, FirstOrDefault yields null and the
                        // next line throws, which the catch reports like any other error.
                        Infrastructure.WindowSetting windowSetting =(DicomDictionaryData.DicomSelectData[SelectType.WWWL] as WindowProfiles).Settings.FirstOrDefault(x => x.DisplayName == key);
                        // The int casts drop any fractional part toward zero, for example 1500.7
                        // becomes 1500.
                        ww = (int)windowSetting.WindowWidth;
                        wl = (int)windowSetting.WindowCenter;
                        imageHost.SetWwwl(ww, wl);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
            this.popupBtnWW.IsOpen = false;
        }

        #endregion

        #region btnTag

        /// <summary>
        /// Finds the selected tab again after GetCurrentImageHost so it can reach that tab's file
        /// list for the tag view.
        /// </summary>
        private void ww_tag_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            MainViewModel mainViewModel = this.DataContext as MainViewModel;
            if (mainViewModel.TabItems == null || mainViewModel.TabItems.Count <= 0)
                return;

            TabItemWithClose tabItem =
                            mainViewModel.TabItems.FirstOrDefault(x => x.IsSelected);
            if (tabItem == null)
                return;

            // Only the first file path is sent. FilePaths[0] throws if the tab has no files.
            MessageManager.SendMsg<string>(tabItem.FilePaths[0], "ShowDicomTags");
        }
        #endregion

        #region rotate

        /// <summary>
        /// Repeats whichever rotate menu choice grid_Rotate_Click last stored in Tag, so each click
        /// applies another 90° turn or flip, while free rotation re-arms the mouse action. With no
        /// stored choice nothing happens.
        /// </summary>
        private void btnRotate_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            var tag = btnRotate.Tag as string;
            if (tag != null)
            {
                switch (tag)
                {
                    case "rotate_free":
                        imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionRotate);
                        break;
                    case "rotate_clockwise90":
                        // Clockwise maps to -90 and anticlockwise to 90; grid_Rotate_Click uses
                        // the same signs.
                        imageHost.Rotate(-90);
                        break;
                    case "rotate_anticlockwise90":
                        imageHost.Rotate(90);
                        break;
                    case "rotate_HorizontalImage":
                        imageHost.FlipX();
                        break;
                    case "rotate_VerticallyImage":
                        imageHost.FlipY();
                        break;
                    default:
                        break;
                }
            }
        }

        private void btnRotate_Expand(object sender, RoutedEventArgs e)
        {
            this.popupBtnRotate.IsOpen = !this.popupBtnRotate.IsOpen;
        }

        /// <summary>
        /// Applies a rotate menu choice once and records it in Tag and the icon for later plain
        /// clicks. Free rotation swaps the visible button: the toggle btnFreeRotate takes
        /// btnRotate's place and becomes the popup anchor, and every other choice reverses that
        /// swap.
        /// </summary>
        private void grid_Rotate_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;

            Button button = e.Source as Button;
            if (button != null)
            {
                string path = "/Icons/Navigation/img_rotate_clockwise90.png";
                switch (button.Name)
                {
                    case "rotate_free":
                        btnRotate.Tag = "rotate_free";
                        path = "/Icons/Navigation/img_rotate_free.png";

                        // IsToggleChecked is set before the click is raised, so a handler such as
                        // btnFreeRotate_Click reading it sees the button checked and chooses
                        // ActionRotate rather than ActionScout.
                        btnFreeRotate.IsToggleChecked = true;
                        btnFreeRotate.RaiseEvent(new RoutedEventArgs(ExpandToggleButton.ClickEvent));
                        btnFreeRotate.Visibility = Visibility.Visible;
                        btnRotate.Visibility = Visibility.Hidden;
                        // Hidden keeps the hidden button's layout space, so re-anchoring makes the
                        // popup open beside whichever of the two buttons is actually visible.
                        this.popupBtnRotate.PlacementTarget = btnFreeRotate;

                        imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionRotate);
                        break;
                    case "rotate_clockwise90":
                        btnRotate.Tag = "rotate_clockwise90";
                        path = "/Icons/Navigation/img_rotate_clockwise90.png";

                        imageHost.Rotate(-90);
                        // Leaving free mode unchecks btnFreeRotate, but this method sets no mouse
                        // action for it, so the left button keeps whatever action it had.
                        btnFreeRotate.IsToggleChecked = false;
                        btnFreeRotate.Visibility = Visibility.Hidden;
                        btnRotate.Visibility = Visibility.Visible;
                        this.popupBtnRotate.PlacementTarget = btnRotate;
                        break;
                    case "rotate_anticlockwise90":
                        btnRotate.Tag = "rotate_anticlockwise90";
                        path = "/Icons/Navigation/img_rotate_anticlockwise90.png";

                        imageHost.Rotate(90);
                        btnFreeRotate.IsToggleChecked = false;
                        btnFreeRotate.Visibility = Visibility.Hidden;
                        btnRotate.Visibility = Visibility.Visible;
                        this.popupBtnRotate.PlacementTarget = btnRotate;
                        break;
                    case "rotate_HorizontalImage":
                        btnRotate.Tag = "rotate_HorizontalImage";
                        path = "/Icons/Navigation/img_rotate_HorizontalImage.png";

                        imageHost.FlipX();
                        btnFreeRotate.IsToggleChecked = false;
                        btnFreeRotate.Visibility = Visibility.Hidden;
                        btnRotate.Visibility = Visibility.Visible;
                        this.popupBtnRotate.PlacementTarget = btnRotate;
                        break;
                    case "rotate_VerticallyImage":
                        btnRotate.Tag = "rotate_VerticallyImage";
                        path = "/Icons/Navigation/img_rotate_VerticallyImage.png";

                        imageHost.FlipY();
                        btnFreeRotate.IsToggleChecked = false;
                        btnFreeRotate.Visibility = Visibility.Hidden;
                        btnRotate.Visibility = Visibility.Visible;
                        this.popupBtnRotate.PlacementTarget = btnRotate;
                        break;
                    default:
                        return;
                }
                // Skipped by the default return, which also leaves the popup open; a non-Button
                // source reaches only the close below.
                this.btnRotate.ImageSource = new BitmapImage(new Uri(path, UriKind.Relative));
            }
            this.popupBtnRotate.IsOpen = false;
        }

        #endregion

        #region btnFreeRotate

        /// <summary>
        /// Checked arms free rotation on a left drag; unchecking returns to ActionScout.
        /// </summary>
        private void btnFreeRotate_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;

            if (btnFreeRotate.IsToggleChecked)
                imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionRotate);
            else
                imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionScout);
        }

        private void btnFreeRotate_Expand(object sender, RoutedEventArgs e)
        {
            this.popupBtnRotate.IsOpen = !this.popupBtnRotate.IsOpen;
        }

        #endregion

        #region btnReset

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            imageHost.ResetView();
        }
        #endregion

        #region btnPageTurn

        /// <summary>
        /// Inverted compared with the other toggles: checked gives ActionScout and unchecked gives
        /// ActionPaging. btnExpandToggleButton_ToggleButtonCheckedChanged and
        /// ImageHost_MouseRightDoubleClick also check this button and set ActionScout together.
        /// </summary>
        private void btnPageTurn_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            if (btnPageTurn.IsToggleChecked)
                imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionScout);
            else
                imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionPaging);
        }
        #endregion

        #region btnExport
        /// <summary>
        /// Saves a PNG of the current host in the user's Pictures folder, named from a localized
        /// resource plus a timestamp. On success it shows the path in a popup that closes itself
        /// after three seconds; a false return shows nothing.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;

            // The time part uses underscores because Windows file names cannot contain colons;
            // with seconds resolution, two exports in the same second get the same path.
            string filePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures) + "\\" + ResourceHelper.FindResource("NAV_Msg_IxreZoCapture") + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss") + ".png";
            if (imageHost.ExportImage(imageHost, filePath))
            {
                this.txtExportContent.Text = ResourceHelper.FindResource("NAV_Msg_CaptureSavedTo") + " " + filePath;
                this.popupBtnExport.IsOpen = true;
                HideExportTip();
            }
        }

        /// <summary>
        /// Pins the popup: while canHide is false, every pending timer that fires leaves it open.
        /// </summary>
        private void grid_Export_MouseEnter(object sender, MouseEventArgs e)
        {
            canHide = false;
        }

        /// <summary>
        /// Leaving starts a fresh three-second timer, but timers started earlier still run. For
        /// example, export at 0 s, enter at 1 s, leave at 2 s: the export's timer fires at 3 s with
        /// canHide true and closes the popup one second after leaving.
        /// </summary>
        private void grid_Export_MouseLeave(object sender, MouseEventArgs e)
        {
            canHide = true;
            HideExportTip();
        }

        /// <summary>
        /// Sleeps on a thread-pool task rather than the UI thread, then returns through the
        /// Dispatcher because the popup may only be touched on the thread that owns it. canHide is
        /// read when the timer fires, not when it starts.
        /// </summary>
        private void HideExportTip()
        {
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3));
                this.Dispatcher.Invoke(() =>
                {
                    if (canHide)
                        this.popupBtnExport.IsOpen = false;
                });
            });
        }

        /// <summary>
        /// Opens Explorer on the Pictures folder itself rather than on the saved file, and closes
        /// the popup at once.
        /// </summary>
        private void txtExportContent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("explorer.exe", System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures));
            this.popupBtnExport.IsOpen = false;
        }
        #endregion
        #region btn2DMeasurement_Click

        /// <summary>
        /// While the toggle is checked, runs the choice stored in Tag: line or ellipse starts a new
        /// ROI, the delete options remove ROIs. Unchecked resets the left button to ActionScout. A
        /// null or unknown Tag does nothing.
        /// </summary>
        private void btn2DMeasurement_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            var tag = btn2DMeasurement.Tag as string;
            if (btn2DMeasurement.IsToggleChecked)
            {
                if (tag != null)
                {
                    switch (tag)
                    {
                        case "m2Dline":
                            imageHost.CreateRoi(SIEROIType.Distance);
                            break;
                        case "m2Dellipse":
                            imageHost.CreateRoi(SIEROIType.Ellipse);
                            break;
                        case "m2DdeleteSelect":
                            imageHost.RemoveSelectedRoi();
                            break;
                        case "m2DdeleteAll":
                            imageHost.RemoveAllRoi();
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionScout);
            }
        }
        private void btn2DMeasurement_Expand(object sender, RoutedEventArgs e)
        {
            this.popupBtn2DMeasurement.IsOpen = !this.popupBtn2DMeasurement.IsOpen;
        }
        /// <summary>
        /// A source that is not a Button skips the switch and only closes the popup; an unknown
        /// name returns and leaves the popup open.
        /// </summary>
        private void grid_2DMeasurement_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;

            Button button = e.Source as Button;
            if (button != null)
            {
                switch (button.Name)
                {
                    case "m2Dline":
                        this.btn2DMeasurement.Tag = "m2Dline";
                        this.btn2DMeasurement.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_2Dline.png", UriKind.Relative));
                        break;

                    case "m2Dellipse":
                        this.btn2DMeasurement.Tag = "m2Dellipse";
                        this.btn2DMeasurement.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_2DEllipse.png", UriKind.Relative));
                        break;
                    case "m2DdeleteSelect":
                        imageHost.RemoveSelectedRoi();
                        this.popupBtn2DMeasurement.IsOpen = false;
                        return;
                    case "m2DdeleteAll":
                        imageHost.RemoveAllRoi();
                        this.popupBtn2DMeasurement.IsOpen = false;
                        return;
                    default:
                        return;
                }

                // A measurement choice marks the tool active and raises Click by hand, so
                // btn2DMeasurement_Click runs the action now stored in Tag once. The delete options
                // only delete.
                btn2DMeasurement.IsToggleChecked = true;
                btn2DMeasurement.RaiseEvent(new RoutedEventArgs(ExpandToggleButton.ClickEvent));
            }
            this.popupBtn2DMeasurement.IsOpen = false;
        }
        #endregion
        #region btnTag_Click

        private void btnTag_Click(object sender, RoutedEventArgs e)
        {
            this.popupBtnTag.IsOpen = !this.popupBtnTag.IsOpen;
        }

        private void btnTag_Expand(object sender, RoutedEventArgs e)
        {
            this.popupBtnTag.IsOpen = !this.popupBtnTag.IsOpen;
        }

        /// <summary>
        /// tag_text starts a text ROI on the current host; any other name returns early and leaves
        /// the popup open, while a non-Button source just closes it.
        /// </summary>
        private void grid_Tag_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;

            Button button = e.Source as Button;
            if (button != null)
            {
                switch (button.Name)
                {
                    case "tag_text":
                        imageHost.CreateRoi(SIEROIType.Text);
                        break;
                    default:
                        return;
                }
            }
            this.popupBtnTag.IsOpen = false;
        }
        #endregion

        #region btnMip_Click

        /// <summary>
        /// Turning slab mode on selects the 10 preset and sets thickness 10; turning it off clears
        /// every preset and sets thickness 0. Both paths call SetSlabStatisticMode(1) after the
        /// thickness.
        /// </summary>
        private void btnMip_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            if (btnMip.IsToggleChecked)
            {
                mip_5.IsChecked = false;
                mip_10.IsChecked = true;
                mip_15.IsChecked = false;
                mip_20.IsChecked = false;
                mip_custom.IsChecked = false;
                imageHost.SetSlabThickness(10);
                imageHost.SetSlabStatisticMode(1);
            }
            else
            {
                mip_5.IsChecked = false;
                mip_10.IsChecked = false;
                mip_15.IsChecked = false;
                mip_20.IsChecked = false;
                mip_custom.IsChecked = false;
                imageHost.SetSlabThickness(0);
                imageHost.SetSlabStatisticMode(1);
            }
        }

        private void btnMip_Expand(object sender, RoutedEventArgs e)
        {
            this.popupBtnMip.IsOpen = !this.popupBtnMip.IsOpen;
        }

        /// <summary>
        /// The five checkboxes act as one exclusive choice: checking one clears the others, turns
        /// the MIP toggle on and applies its thickness. Unchecking changes nothing unless it was
        /// the last checked box, in which case slab mode turns off with thickness 0.
        /// </summary>
        private void grid_mip_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            CheckBox checkBox = e.Source as CheckBox;
            int value = 0;
            if (checkBox != null)
            {
                // IsChecked == false is false for a null state, so a three-state box reporting
                // null goes to the else branch, fails every inner IsChecked == true test, and
                // applies thickness 0 with the other boxes untouched.
                if (checkBox.IsChecked == false)
                {
                    if (mip_5.IsChecked == false && mip_10.IsChecked == false && mip_15.IsChecked == false && mip_20.IsChecked == false && mip_custom.IsChecked == false)
                    {
                        btnMip.IsToggleChecked = false;
                        imageHost.SetSlabThickness(0);
                        imageHost.SetSlabStatisticMode(1);
                    }
                }
                else
                {
                    switch (checkBox.Name)
                    {
                        case "mip_5":
                            if (checkBox.IsChecked == true)
                            {
                                value = 5;
                                mip_10.IsChecked = false;
                                mip_15.IsChecked = false;
                                mip_20.IsChecked = false;
                                mip_custom.IsChecked = false;
                                btnMip.IsToggleChecked = true;
                            }
                            break;
                        case "mip_10":
                            if (checkBox.IsChecked == true)
                            {
                                value = 10;
                                mip_5.IsChecked = false;
                                mip_15.IsChecked = false;
                                mip_20.IsChecked = false;
                                mip_custom.IsChecked = false;
                                btnMip.IsToggleChecked = true;
                            }
                            break;
                        case "mip_15":
                            if (checkBox.IsChecked == true)
                            {
                                value = 15;
                                mip_5.IsChecked = false;
                                mip_10.IsChecked = false;
                                mip_20.IsChecked = false;
                                mip_custom.IsChecked = false;
                                btnMip.IsToggleChecked = true;
                            }
                            break;
                        case "mip_20":
                            if (checkBox.IsChecked == true)
                            {
                                value = 20;
                                mip_5.IsChecked = false;
                                mip_10.IsChecked = false;
                                mip_15.IsChecked = false;
                                mip_custom.IsChecked = false;
                                btnMip.IsToggleChecked = true;
                            }
                            break;
                        case "mip_custom":
                            if (checkBox.IsChecked == true)
                            {
                                // TryParse leaves value at 0 for empty or non-integer text such as
                                // "2.5", so thickness 0 is applied while the custom box stays
                                // checked.
                                int.TryParse(txtMip.Text, out value);
                                mip_5.IsChecked = false;
                                mip_10.IsChecked = false;
                                mip_15.IsChecked = false;
                                mip_20.IsChecked = false;
                                btnMip.IsToggleChecked = true;
                            }
                            break;
                        default:
                            return;
                    }
                    imageHost.SetSlabThickness(value);
                    imageHost.SetSlabStatisticMode(1);
                }
            }
            this.popupBtnMip.IsOpen = false;
        }

        /// <summary>
        /// Return commits the typed thickness exactly as txtMip_LostFocus does: custom becomes the
        /// only checked preset, slab mode turns on and the popup closes. Other keys are ignored.
        /// </summary>
        private void txtMip_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ImageHost.ImageHost imageHost = GetCurrentImageHost();
                if (imageHost == null)
                    return;
                int value;
                int.TryParse(txtMip.Text, out value);
                mip_5.IsChecked = false;
                mip_10.IsChecked = false;
                mip_15.IsChecked = false;
                mip_20.IsChecked = false;
                mip_custom.IsChecked = true;
                btnMip.IsToggleChecked = true;
                imageHost.SetSlabThickness(value);
                imageHost.SetSlabStatisticMode(1);
                this.popupBtnMip.IsOpen = false;
            }
        }

        /// <summary>
        /// Runs on every focus loss, even without an edit, so leaving the box re-applies its
        /// current text and turns slab mode on; empty text gives thickness 0.
        /// </summary>
        private void txtMip_LostFocus(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            int value;
            int.TryParse(txtMip.Text, out value);
            mip_5.IsChecked = false;
            mip_10.IsChecked = false;
            mip_15.IsChecked = false;
            mip_20.IsChecked = false;
            mip_custom.IsChecked = true;
            btnMip.IsToggleChecked = true;
            imageHost.SetSlabThickness(value);
            imageHost.SetSlabStatisticMode(1);
            this.popupBtnMip.IsOpen = false;
        }

        /// <summary>
        /// Marks typed text as handled, and so blocks it, when it contains anything besides digits,
        /// '.' or '-'; "a" is rejected and "5" accepted. Because '.' and '-' pass, "1.5" can still
        /// reach int.TryParse and becomes 0, while "-3" parses to -3.
        /// </summary>
        public void mip_limitnumber(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9.-]+"); //正则
            e.Handled = re.IsMatch(e.Text);
        }
        #endregion

        #region btnPlay_Click
        /// <summary>
        /// Plays the selected tab's series: MovieRange receives 1 and the tab's Count, then
        /// MoviePlay starts playback on the same host.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = null;
            MainViewModel mainViewModel = this.DataContext as MainViewModel;
            if (mainViewModel.TabItems == null || mainViewModel.TabItems.Count <= 0)
                return;
            TabItemWithClose tabItem =
                            mainViewModel.TabItems.FirstOrDefault(x => x.IsSelected);
            if (tabItem == null)
                return;

            imageHost = tabItem.ImageHost;
            imageHost.MovieRange(1, tabItem.Count, 1);
            imageHost.MoviePlay();
        }

        private void btnPlay_Expand(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region btnSetup_Click()
        private void btnSetup_Click(object sender, RoutedEventArgs e)
        {
            this.popupBtnSetup.IsOpen = !this.popupBtnSetup.IsOpen;
        }

        private void btnSetup_Expand(object sender, RoutedEventArgs e)
        {
            this.popupBtnSetup.IsOpen = !this.popupBtnSetup.IsOpen;
        }

        /// <summary>
        /// Annotation toggles the host overlay and scale the ruler; window size adaptation is set
        /// on the selected tab instead and is skipped when no tab is selected. Each branch sends
        /// IsChecked == true, so a null state counts as off.
        /// </summary>
        private void grid_Setup_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;
            CheckBox checkBox = e.Source as CheckBox;
            if (checkBox != null)
            {
                switch (checkBox.Name)
                {
                    case "tag_annotation":
                        if (checkBox.IsChecked == true)
                            imageHost.ShowOverlay(true);
                        else
                            imageHost.ShowOverlay(false);
                        break;
                    case "ww_scale":
                        if (checkBox.IsChecked == true)
                            imageHost.ShowRuler(true);
                        else
                            imageHost.ShowRuler(false);
                        break;
                    case "ww_windowsize":
                        if (checkBox.IsChecked == true)
                        {
                            var item = GetCurrentTabItem();
                            item?.SetWindowSizeAdaptation(true);
                        }
                        else
                        {
                            var item = GetCurrentTabItem();
                            item?.SetWindowSizeAdaptation(false);
                        }
                        break;
                    default:
                        return;
                }
            }
            this.popupBtnSetup.IsOpen = false;
        }


        #endregion

        #region btnTasg_Click()
        private void btnTags_Expand(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region PET/DOSE
        /// <summary>
        /// Switches the host to the newly chosen unit, rebuilds the colour slider range for it,
        /// then sends the slider's min and value to the host as the PET dose range.
        /// </summary>
        private void PetDostCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
                return;
            // Value carries the SIEPixelWWWLUnit as an int; it is cast to the enum for the host
            // and compared as an int below.
            var item = e.AddedItems[0] as UnitValue;
            UnitValue previousItem = null;
            if(e.RemovedItems.Count > 0)
            {
                previousItem = e.RemovedItems[0] as UnitValue;
            }
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            MainViewModel mainViewModel = this.DataContext as MainViewModel;
            if (mainViewModel.TabItems != null && mainViewModel.TabItems.Count > 0)
            {
                TabItemWithClose tabItem =
                    mainViewModel.TabItems.FirstOrDefault(x => x.IsSelected);
                if (tabItem != null)
                {
                    imageHost = tabItem.ImageHost;
                    // The unit changes before the range is recomputed, and the conversion below
                    // still reads the slider's old min and max, which are in the previous unit.
                    imageHost.SetPixelWWWLUnit((SIEPixelWWWLUnit)item.Value);

                    double min = 0, max = 0, value = 0;
                    // SUV, or a first selection with no previous unit, resets the slider
                    // to fixed defaults instead of converting the old range. For example, a brain
                    // study gets max 30 and value 20, other studies max 30 and value 10, both with
                    // min 0.
                    if(item.Value == (int)SIEPixelWWWLUnit.SIE_PIXEL_WWWL_UNIT_SUV || previousItem == null)
                    {
                        max = 30;
                        value = tabItem.IsPetBrain ? 20 : 10;
                    }
                    else
                    {
                        // Converts the old min and max from the previous unit into the new one;
                        // value then takes the converted max, so the whole converted range is
                        // selected.
                        imageHost.ConvertPETDoseRangeByUnit((SIEPixelWWWLUnit)previousItem.Value, ColorSilder.Min,
                        ColorSilder.Max, (SIEPixelWWWLUnit)item.Value, ref min, ref max);
                        value = max;
                    }

                    UpdateColorSliderValues(min, max, value);
                    // Sent after UpdateColorSliderValues so the host gets the bounds the slider
                    // now shows; for the SUV reset that is a scale of 0–30 with a dose range of
                    // 0–10, or 0–20 for a brain study.
                    imageHost.SetPETDoseRange(ColorSilder.Min, ColorSilder.Value);
                }
            }
        }

        void UpdateColorSliderValues(double min, double max, double value)
        {
            this.ColorSilder.Min = min;
            this.ColorSilder.Max = max;
            this.ColorSilder.Value = value;
        }

        /// <summary>
        /// Each slider move sends Min and the new thumb value to the host, so the lower bound
        /// follows the slider's Min and the upper bound the thumb.
        /// </summary>
        private void ColorSilder_OnValueChanged(double value)
        {
            UpdateDoseRange(new Infrastructure.DoseRange { Min = ColorSilder.Min, Max = value });
        }

        /// <summary>
        /// Does nothing without a current host, and the range is not kept here, so another tab
        /// selected later gets no range until the next change.
        /// </summary>
        void UpdateDoseRange(DoseRange doseRange)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost != null)
            {
                imageHost.SetPETDoseRange(doseRange.Min, doseRange.Max);
            }
        }

        /// <summary>
        /// Loads a profile as a lookup table with the same packing as Clut_OnSelectionChanged but
        /// without changing the icon; the host is resolved before the selection is inspected.
        /// </summary>
        private void ColorSilder_OnSelectedChanged(object obj)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
                return;

            // The slider reports null when its selection is cleared, e.g. when Source is set again.
            var item = obj as ClutProfile;
            if (item == null)
                return;
            // Red, green and blue take bytes 0–255, 256–511 and 512–767; a colour with no setting
            // stays zero.
            byte[] colors = new byte[768];
            int start = 0;
            foreach (var setting in item.Settings)
            {
                if (setting.Color == Infrastructure.Color.Red)
                {
                    start = 0;
                    for (int index = 0; index < 256; index++)
                    {
                        colors[start] = (byte)setting.Mapping[index];
                        start++;
                    }
                }
                if (setting.Color == Infrastructure.Color.Green)
                {
                    start = 256;
                    for (int index = 0; index < 256; index++)
                    {
                        colors[start] = (byte)setting.Mapping[index];
                        start++;
                    }
                }
                if (setting.Color == Infrastructure.Color.Blue)
                {
                    start = 512;
                    for (int index = 0; index < 256; index++)
                    {
                        colors[start] = (byte)setting.Mapping[index];
                        start++;
                    }
                }
            }
            imageHost.SetLookupTable2(colors);
        }

        #endregion

        #region 点击ExpandToggleButton修改IsToggleChecked隐藏布局，序列播放等
        /// <summary>
        /// Only the unchecked transition matters. If another group1 ExpandToggleButton is still
        /// checked, its mode stays. Otherwise page turn is checked and the left button gets
        /// ActionScout, so releasing the last group1 tool still leaves page turn selected.
        /// </summary>
        private void btnExpandToggleButton_ToggleButtonCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (!(sender as ExpandToggleButton).IsToggleChecked)
            {
                foreach (var item in this.spNav.Children)
                {
                    // The exact type comparison skips subclasses of ExpandToggleButton, and only
                    // direct children of spNav are scanned.
                    if (item.GetType() == typeof(ExpandToggleButton))
                    {
                        var et = item as ExpandToggleButton;
                        if (et.Group == "group1" && et.IsToggleChecked)
                        {
                            return;
                        }
                    }
                }
                btnPageTurn.IsToggleChecked = true;
                var imageHost = GetCurrentImageHost();
                if (imageHost != null)
                {
                    imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionScout);
                }
            }
        }


        /// <summary>
        /// Raised by the host on whatever thread it uses, so the body runs on the UI dispatcher. If
        /// page turn is not active, every checked group1 button in spNav is released and page turn
        /// becomes the tool with ActionScout; if it is already active nothing changes.
        /// </summary>
        private void ImageHost_MouseRightDoubleClick()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                //切换图像翻页模式
                if (!btnPageTurn.IsToggleChecked)
                {
                    foreach (var item in this.spNav.Children)
                    {
                        if (item.GetType() == typeof(ExpandToggleButton))
                        {
                            var et = item as ExpandToggleButton;
                            if (et.Group == "group1" && et.IsToggleChecked)
                            {
                                et.IsToggleChecked = false;
                            }
                        }
                    }
                    btnPageTurn.IsToggleChecked = true;
                    var imageHost = GetCurrentImageHost();
                    if (imageHost != null)
                    {
                        imageHost.SetMouseAction(SIEMouseButton.Left, SIEBrowserMouseAction.ActionScout);
                    }
                }
            });
        }

        #endregion
    }
}
