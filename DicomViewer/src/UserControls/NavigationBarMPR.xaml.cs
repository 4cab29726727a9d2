/*
 * Turns clicks on an MPR toolbar's buttons, popups and sliders into calls on the ImageHost of the
 * tab selected in the MainViewModel that is the DataContext. Most handlers resolve that host
 * through GetCurrentImageHost, return when there is none, and pick an action from the clicked
 * element's Name or from a Tag that a popup stored on a main button. For PT and MIP, ColorSilder
 * lists CLUT profiles that are packed into 768-byte lookup tables, and its value, with the unit in
 * PetDostCombox, sets the PET dose range. Modality must be set before loading; Init hooks the
 * host's right double-click, which restores page-turn mode.
 */
using DicomViewer.ImageHost;
using DicomViewer.Infrastructure;
using DicomViewer.UserControls.Common;
using DicomViewer.View;
using DicomViewer.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DicomViewerInterop;
using System.IO;
using DicomViewer.Data.Dicom;
// ReSharper disable InconsistentlySynchronizedField

namespace DicomViewer.UserControls
{
    /// <summary>
    /// NavigationBarMPR.xaml 的交互逻辑
    /// </summary>
    public partial class NavigationBarMPR
    {
        /// <summary>
        /// Set to true on the first Loaded event. WPF can raise Loaded again when the control is
        /// re-added to the visual tree, and this flag keeps the CLUT setup in UserControl_Loaded
        /// from running a second time.
        /// </summary>
        public bool FirstLoaded;
        /// <summary>
        /// Read in UserControl_Loaded and Init, so the caller must assign it before the control
        /// loads. PT and MIP both fill the CLUT slider. Only PT also sets up the dose range and the
        /// dose-unit combo in Init.
        /// </summary>
        public Modality Modality;

        public NavigationBarMPR()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Profiles loaded by InitComboClut. The same list is handed to ColorSilder as its Source,
        /// so the slider's items are these objects.
        /// </summary>
        private IList<ClutProfile> clutProFiles;

        /// <summary>
        /// Runs the modality-specific slider setup once per control instance. Any other modality
        /// leaves ColorSilder untouched here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.FirstLoaded)
            {
                this.FirstLoaded = true;



                if (this.Modality == Modality.PT)
                {
                    this.InitComboClut();
                }
                // MIP reuses the CLUT list but uses a 0 to 1 slider scale with the value in the
                // middle, rather than the dose scale that PetDostCombox_SelectionChanged applies
                // for PT.
                if (this.Modality == Modality.MIP)
                {
                    this.InitComboClut();
                    this.ColorSilder.Value = 0.5;
                    this.ColorSilder.Max = 1;
                    this.ColorSilder.SetModality(this.Modality);
                }
            }
        }

        /// <summary>
        /// Marshals onto the application dispatcher, so callers on any thread can use it. Each call
        /// adds another MouseRightDoubleClick subscription on the host that is current at that
        /// moment. Two calls on the same host make the handler run twice per double-click.
        /// </summary>
        public void Init()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {

                var imageHost = this.GetCurrentImageHost();
                if (imageHost != null)
                {
                    imageHost.MouseRightDoubleClick += this.ImageHost_MouseRightDoubleClick;

                    // Starts the left button with no MPR action, so no tool is active until a
                    // toolbar button picks one.
                    imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                        SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_NONE);
                }

                if (this.Modality == Modality.PT)
                {
                    // Sends the host a dose range from 0 to the slider's current value before the
                    // unit combo and the CLUT are set up, so the host matches the slider from the
                    // start. Selecting the unit below can then replace both bounds.
                    UpdateDoseRange(new DoseRange
                    {
                        Min = 0,
                        Max = ColorSilder.Value,
                    });

                    //初始化Dose更多
                    this.InitPetDostCombox();
                    //初始化Clut
                    this.InitComboClut();

                }
            });
        }




        /// <summary>
        /// Fills the dose-unit combo from ProfileManager and switches the selected tab's host to
        /// the SUV pixel WW/WL unit. It then selects index 2. On the first selection
        /// SelectionChanged has no removed item, so PetDostCombox_SelectionChanged takes its
        /// default-value branch.
        /// </summary>
        public void InitPetDostCombox()
        {
            var unit = ProfileManager.GetUnitValueList();
            this.PetDostCombox.ItemsSource = unit;
            ImageHost.ImageHost imageHost = null;
            var mvm = this.DataContext as MainViewModel;
            if (mvm.TabItems != null && mvm.TabItems.Count > 0)
            {
                var tabItemWithClose = mvm.TabItems.FirstOrDefault(x => x.IsSelected);
                if (tabItemWithClose != null)
                {
                    imageHost = tabItemWithClose.ImageHost;
                    SIEPixelWWWLUnit u = SIEPixelWWWLUnit.SIE_PIXEL_WWWL_UNIT_SUV;
                    imageHost.GetPixelWWWLUnit(ref u);
                    if (unit != null && imageHost != null)
                        imageHost.SetPixelWWWLUnit(SIEPixelWWWLUnit.SIE_PIXEL_WWWL_UNIT_SUV);
                }
            }

            //初始化 SUV
            this.PetDostCombox.SelectedIndex = 2;
        }

        /// <summary>
        /// Reloads the CLUT profiles on every call, so the list can be rebuilt whenever Loaded or
        /// Init runs for PT. Index 1 selects the second profile in the list.
        /// </summary>
        public void InitComboClut()
        {
            clutProFiles = ProfileManager.GetClutProfiles();

            this.ColorSilder.Source = clutProFiles;
            this.ColorSilder.SelectedIndex = 1;
        }

        /// <summary>
        /// Uses only the first added item. The colour-bar icon is loaded by relative URI from the
        /// profile's DisplayName: a profile named Hot maps to ..\Icons\ClutColorBar\Hot.png. The
        /// icon is replaced even when no host is available, and the lookup table is sent only when
        /// a host exists.
        /// </summary>
        private void Clut_OnSelectionChanged(object sender, SourceSelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            var obj = (ClutProfile)e.AddedItems[0];
            string uri = $"..\\Icons\\ClutColorBar\\{obj.DisplayName}.png";
            this.ColorSilder.ImageSource = new BitmapImage(new Uri(uri, UriKind.Relative));

            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            // 768 = 3 × 256. Red fills bytes 0–255, green 256–511 and blue 512–767. A channel
            // missing from Settings stays zero. A repeated channel overwrites the earlier one.
            // Each Mapping needs at least 256 entries. The byte cast keeps only the low 8 bits, so
            // a mapping value of 300 becomes 44.
            byte[] colors = new byte[768];

            int i = 0;
            foreach (var item in obj.Settings)
            {
                // i is reset at the start of each channel, so the order of entries in Settings
                // does not change where each channel is written.
                if (item.Color == Color.Red)
                {
                    i = 0;
                    for (int j = 0; j < 256; j++)
                    {
                        colors[i] = (byte)item.Mapping[j];//Color  0-255
                        i++;
                    }
                }

                if (item.Color == Color.Green)
                {
                    i = 256;
                    for (int j = 0; j < 256; j++)
                    {
                        colors[i] = (byte)item.Mapping[j];//Color  0-255
                        i++;
                    }
                }

                if (item.Color == Color.Blue)
                {
                    i = 512;
                    for (int j = 0; j < 256; j++)
                    {
                        colors[i] = (byte)item.Mapping[j];//Color  0-255
                        i++;
                    }
                }
            }

            imageHost.SetLookupTable2(colors);
        }

        #region 内部方法

        /// <summary>
        /// Returns null when the DataContext is not a MainViewModel, when there are no tabs, or
        /// when no tab is selected. If several tabs report IsSelected, FirstOrDefault takes the
        /// first one. Most handlers below depend on this null to do nothing.
        /// </summary>
        private ImageHost.ImageHost GetCurrentImageHost()
        {
            ImageHost.ImageHost imageHost = null;
            var mvm = DataContext as MainViewModel;
            if (mvm == null || mvm.TabItems == null || mvm.TabItems.Count <= 0)
            {
                return imageHost;
            }

            var tabItemWithClose = mvm.TabItems.FirstOrDefault(x => x.IsSelected);
            if (tabItemWithClose == null)
            {
                return imageHost;
            }

            imageHost = tabItemWithClose.ImageHost;
            return imageHost;
        }

        /// <summary>
        /// Same lookup as GetCurrentImageHost, but it returns the tab itself. Unlike that method it
        /// reads mvm.TabItems directly, so it expects the DataContext to be a MainViewModel.
        /// </summary>
        private TabItemWithClose GetCurrentTabItem()
        {
            TabItemWithClose tabItemWithClose = null;
            var mvm = this.DataContext as MainViewModel;
            if (mvm.TabItems == null || mvm.TabItems.Count <= 0)
            {
                return tabItemWithClose;
            }

            return mvm.TabItems.FirstOrDefault(x => x.IsSelected);
        }


        #endregion

        #region 导航栏布局处理

        /// <summary>
        /// 布局
        /// </summary>
        private void btnLayout_Click(object sender, RoutedEventArgs e)
        {
            // The main button and its expand arrow both just toggle the layout popup. Picking a
            // layout happens in grid_Layout_OntoggleButtonClick.
            popupBtnLayout.IsOpen = !popupBtnLayout.IsOpen;
        }

        private void btnLayout_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnLayout.IsOpen = !popupBtnLayout.IsOpen;
        }

        /// <summary>
        /// Handles clicks that bubble up from the toggle buttons inside the layout popup, so
        /// e.Source is the button that was clicked. A layout is applied only when that toggle ends
        /// up checked. An unchecked toggle changes nothing but still closes the popup.
        /// </summary>
        private void grid_Layout_OntoggleButtonClick(object sender, RoutedEventArgs e)
        {
            var imageHost = GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            var toggleButton = e.Source as ToggleButton;
            if (toggleButton != null)
            {
                if (toggleButton.IsChecked.HasValue)
                {
                    if (toggleButton.IsChecked.Value)
                    {
                        SIELayout layout = SIELayout.SIE_LAYOUT_DOUBLE_3;
                        string imageSourcePath = "/Icons/Navigation/img_layout_2-1.png";
                        // Every known name overwrites both the layout and the icon path. An
                        // unknown name returns before the popup closes, so the initial
                        // SIE_LAYOUT_DOUBLE_3 is never applied.
                        switch (toggleButton.Name)
                        {
                            case "layout1x3":
                                layout = SIELayout.SIE_LAYOUT_SINGLE_HORIZONTAL_3;
                                imageSourcePath = "/Icons/Navigation/img_layout_1x3.png";
                                break;
                            case "layout21":
                                layout = SIELayout.SIE_LAYOUT_DOUBLE_1;
                                imageSourcePath = "/Icons/Navigation/img_layout_2-1.png";
                                break;
                            case "layout3x1":
                                layout = SIELayout.SIE_LAYOUT_SINGLE_VERTICAL_3;
                                imageSourcePath = "/Icons/Navigation/img_layout_3x1.png";
                                break;
                            case "layout12":
                                layout = SIELayout.SIE_LAYOUT_DOUBLE_2;
                                imageSourcePath = "/Icons/Navigation/img_layout_1-2.png";
                                break;
                            default:
                                return;
                        }

                        // The main button's icon is changed to match the chosen layout, so the
                        // closed toolbar shows the current layout.
                        this.btnLayout.ImageSource = new BitmapImage(new Uri(imageSourcePath, UriKind.Relative));
                        imageHost.SetLayout(layout);
                    }
                }
            }

            popupBtnLayout.IsOpen = false;
        }

        #endregion

        #region 导航栏体位处理

        private void btnHead_Click(object sender, RoutedEventArgs e)
        {
            popupBtnHead.IsOpen = !popupBtnHead.IsOpen;
        }

        private void btnHead_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnHead.IsOpen = !popupBtnHead.IsOpen;
        }

        /// <summary>
        /// Sets the view orientation from the clicked button's Name and shows the matching icon on
        /// btnHead. A source that is not a Button closes the popup with nothing changed. An unknown
        /// button name returns and leaves the popup open.
        /// </summary>
        private void grid_Head_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }
            var clickButton = e.Source as Button;
            if (clickButton != null)
            {
                switch (clickButton.Name)
                {
                    case "head_Axial":
                        imageHost.SetViewOrientation(SIEViewOrientation.SIE_VIEW_ORIENTATION_AXIAL);
                        btnHead.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_Axial.png", UriKind.Relative));
                        break;
                    case "head_Coronal":
                        imageHost.SetViewOrientation(SIEViewOrientation.SIE_VIEW_ORIENTATION_CORONAL);
                        btnHead.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_Coronal.png", UriKind.Relative));
                        break;
                    case "head_Sagittal":
                        imageHost.SetViewOrientation(SIEViewOrientation.SIE_VIEW_ORIENTATION_SAGITTAL);
                        btnHead.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_Sagittal.png", UriKind.Relative));
                        break;
                    default:
                        return;
                }
            }

            popupBtnHead.IsOpen = false;
        }

        #endregion

        #region 导航栏鼠标单击处理

        /// <summary>
        /// Switches the left button to locate mode whatever state the button is in. The toggle
        /// handlers below instead fall back to no action when they are unchecked.
        /// </summary>
        private void btnPosition_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_LOCATE);
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_ROI);
        }

        /// <summary>
        /// Checked means left-drag pans. Unchecking sets no action, so the left button does nothing
        /// until another tool is chosen. Zoom and WW below follow the same pattern.
        /// </summary>
        private void btnTranslation_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            if (this.btnTranslation.IsToggleChecked)
            {
                imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                    SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_PAN);
            }
            else
            {
                imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                    SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_NONE);
            }
        }

        private void btnZoom_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            if (this.btnZoom.IsToggleChecked)
            {
                imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                    SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_ZOOM);
            }
            else
            {
                imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                    SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_NONE);
            }
        }

        private void btnWW_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            if (this.btnWW.IsToggleChecked)
            {
                imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                    SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_WWWL);
            }
            else
            {
                imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                    SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_NONE);
            }
        }

        #endregion

        #region 导航栏WW/WL处理

        private void btnWW_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnWW.IsOpen = !popupBtnWW.IsOpen;
        }

        /// <summary>
        /// Maps the clicked button's Name to a preset key. The keys default and custom are handled
        /// specially, and every other key is looked up by DisplayName among the WWWL window
        /// profiles. Any exception in the try block is shown in a message box, and the popup then
        /// closes as usual. An unknown name returns at once and leaves the popup open.
        /// </summary>
        private void grid_WW_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            var clickButton = e.Source as Button;
            if (clickButton != null)
            {
                string key;
                int ww;
                int wl;
                switch (clickButton.Name)
                {
                    case "ww_Default":
                        key = "default";
                        break;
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



                try
                {
                    if (key == "custom")
                    {
                        var customWwwl = new CustomWWWL();
                        // ShowDialog returns a bool?, so only an explicit true applies the values.
                        // Cancelling or closing the dialog leaves the window unchanged.
                        var success = customWwwl.ShowDialog();
                        if (success == true)
                        {
                            // Convert.ToInt32 accepts 400 but throws FormatException for 40.5 or
                            // empty text. The catch below reports that error instead of applying
                            // it.
                            ww = Convert.ToInt32(customWwwl.txtWW.Text);
                            wl = Convert.ToInt32(customWwwl.txtWl.Text);

                            imageHost.SetWwwl(ww, wl);
                        }
                    }
                    else if (key == "default")
                    {
                        imageHost.SetDefaultWWWL();
                    }
                    else
                    {
                        // When no profile has this DisplayName, window is null and the next line
                        // throws, which the catch reports. The int casts truncate toward zero, so
                        // a width of 1500.7 is sent as 1500.
                        var window = (DicomDictionaryData.DicomSelectData[SelectType.WWWL] as WindowProfiles).Settings.FirstOrDefault(x => x.DisplayName == key);

                        ww = (int)window.WindowWidth;
                        wl = (int)window.WindowCenter;
                        imageHost.SetWwwl(ww, wl);
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.ToString());
                }

            }
            popupBtnWW.IsOpen = false;
        }

        #endregion

        #region 导航栏旋转镜像接口

        /// <summary>
        /// Repeats the option last chosen in the rotate popup, which grid_Rotate_Click stored in
        /// btnRotate.Tag. A null or unknown Tag does nothing. In this file a negative angle means
        /// clockwise: Rotate(-90) goes with rotate_clockwise90.
        /// </summary>
        private void btnRotate_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            string tag = btnRotate.Tag as string;
            switch (tag)
            {
                case "rotate_free":
                    imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                        SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_ROTATE);
                    break;
                case "rotate_clockwise90":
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
            }
        }

        private void btnRotate_Expand(object sender, RoutedEventArgs e)
        {
            this.popupBtnRotate.IsOpen = !this.popupBtnRotate.IsOpen;
        }

        /// <summary>
        /// Free rotation swaps the visible main button to btnFreeRotate, checks it and raises its
        /// Click event. It also sets ROTATE directly. The other options act at once and restore
        /// btnRotate as the visible button. Each case moves the popup's PlacementTarget to the
        /// visible button so the popup opens under it.
        /// </summary>
        private void grid_Rotate_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            var clickButton = e.Source as Button;
            if (clickButton != null)
            {
                string imageSourcePath = "/Icons/Navigation/img_rotate_clockwise90.png";
                switch (clickButton.Name)
                {
                    case "rotate_free":
                        btnRotate.Tag = "rotate_free";
                        imageSourcePath = "/Icons/Navigation/img_rotate_free.png";
                        btnFreeRotate.IsToggleChecked = true;
                        btnFreeRotate.RaiseEvent(new RoutedEventArgs(ExpandToggleButton.ClickEvent));
                        btnFreeRotate.Visibility = Visibility.Visible;
                        btnRotate.Visibility = Visibility.Collapsed;
                        this.popupBtnRotate.PlacementTarget = this.btnFreeRotate;
                        imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                            SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_ROTATE);
                        break;
                    case "rotate_clockwise90":
                        btnRotate.Tag = "rotate_clockwise90";
                        imageSourcePath = "/Icons/Navigation/img_rotate_clockwise90.png";
                        imageHost.Rotate(-90);
                        btnFreeRotate.IsToggleChecked = false;
                        btnFreeRotate.Visibility = Visibility.Collapsed;
                        btnRotate.Visibility = Visibility.Visible;
                        this.popupBtnRotate.PlacementTarget = this.btnRotate;
                        break;
                    case "rotate_anticlockwise90":
                        btnRotate.Tag = "rotate_anticlockwise90";
                        imageSourcePath = "/Icons/Navigation/img_rotate_anticlockwise90.png";
                        imageHost.Rotate(90);
                        btnFreeRotate.IsToggleChecked = false;
                        btnFreeRotate.Visibility = Visibility.Collapsed;
                        btnRotate.Visibility = Visibility.Visible;
                        this.popupBtnRotate.PlacementTarget = this.btnRotate;
                        break;
                    case "rotate_HorizontalImage":
                        btnRotate.Tag = "rotate_HorizontalImage";
                        imageSourcePath = "/Icons/Navigation/img_rotate_HorizontalImage.png";
                        imageHost.FlipX();
                        btnFreeRotate.IsToggleChecked = false;
                        btnFreeRotate.Visibility = Visibility.Collapsed;
                        btnRotate.Visibility = Visibility.Visible;
                        this.popupBtnRotate.PlacementTarget = this.btnRotate;
                        break;
                    case "rotate_VerticallyImage":
                        btnRotate.Tag = "rotate_VerticallyImage";
                        imageSourcePath = "/Icons/Navigation/img_rotate_VerticallyImage.png";
                        imageHost.FlipY();
                        btnFreeRotate.IsToggleChecked = false;
                        btnFreeRotate.Visibility = Visibility.Collapsed;
                        btnRotate.Visibility = Visibility.Visible;
                        this.popupBtnRotate.PlacementTarget = this.btnRotate;
                        break;
                    default:
                        return;
                }
                // The icon is updated even for free rotation, while btnRotate is collapsed, so it
                // is already correct when another option shows btnRotate again.
                this.btnRotate.ImageSource = new BitmapImage(new Uri(imageSourcePath, UriKind.Relative));
            }
            this.popupBtnRotate.IsOpen = false;
        }

        /// <summary>
        /// Checked turns left-drag into free rotation. Unchecked drops back to no action.
        /// </summary>
        private void btnFreeRotate_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }
            if (this.btnFreeRotate.IsToggleChecked)
            {
                imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                    SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_ROTATE);
            }
            else
            {
                imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                    SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_NONE);
            }
        }

        /// <summary>
        /// Shares popupBtnRotate with btnRotate_Expand. Whichever main button is visible opens the
        /// same popup.
        /// </summary>
        private void btnFreeRotate_Expand(object sender, RoutedEventArgs e)
        {
            this.popupBtnRotate.IsOpen = !this.popupBtnRotate.IsOpen;
        }
        #endregion

        #region 导航栏恢复接口

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            imageHost.ResetView();
        }

        /// <summary>
        /// Both states of the page-turn toggle set the left button to no action. This is the same
        /// mode that the right double-click and the group-toggle handler below switch back to.
        /// </summary>
        private void btnPageTurn_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            if (this.btnPageTurn.IsToggleChecked)
            {
                imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                    SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_NONE);
            }
            else
            {
                imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                    SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_NONE);
            }
        }

        #endregion

        #region 导出图片

        /// <summary>
        /// Saves into the user's Pictures folder under the name: localized prefix, underscore,
        /// timestamp. The timestamp format uses underscores instead of colons, which Windows file
        /// names cannot contain. Two exports in the same second get the same name. When ExportImage
        /// returns false, no tip is shown.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            string fileName = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "\\" + ResourceHelper.FindResource("NAV_Msg_IxreZoCapture") + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss") + ".png";
            var isSuccess = imageHost.ExportImage(imageHost, fileName);
            if (isSuccess)
            {
                this.txtExportContent.Text = ResourceHelper.FindResource("NAV_Msg_CaptureSavedTo") + " " + fileName;
                this.popupBtnExport.IsOpen = true;
                this.HideExportTip();
            }
        }

        /// <summary>
        /// Kept false while the pointer is over the export tip, so a pending timed hide leaves it
        /// open. It is set back to true when the pointer leaves.
        /// </summary>
        private bool canHide = true;

        private void grid_Export_MouseEnter(object sender, MouseEventArgs e)
        {
            this.canHide = false;
        }

        /// <summary>
        /// Leaving the tip schedules a fresh three-second hide. An earlier timer still pending may
        /// also close the tip first if canHide is true when it fires.
        /// </summary>
        private void grid_Export_MouseLeave(object sender, MouseEventArgs e)
        {
            this.canHide = true;
            this.HideExportTip();
        }

        /// <summary>
        /// Sleeps on a background task, then returns to the UI thread through the Dispatcher,
        /// because the popup can only be changed there. canHide is read when the timer fires, not
        /// when it is scheduled. If the pointer enters at 1 s and leaves at 2 s, the first timer
        /// closes the tip at 3 s.
        /// </summary>
        private void HideExportTip()
        {
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(TimeSpan.FromSeconds(3));
                this.Dispatcher.Invoke(() =>
                {
                    if (this.canHide)
                    {
                        this.popupBtnExport.IsOpen = false;
                    }
                });
            });
        }

        /// <summary>
        /// Opens Explorer on the Pictures folder rather than on the saved file itself, then closes
        /// the tip.
        /// </summary>
        private void txtExportContent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            this.popupBtnExport.IsOpen = false;
        }

        #endregion

        #region 2D测量

        /// <summary>
        /// When checked, performs the measurement action stored in the Tag by
        /// grid_2DMeasurement_Click. A null or unknown Tag does nothing. When unchecked, the left
        /// button returns to no action.
        /// </summary>
        private void btn2DMeasurement_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            string tag = btn2DMeasurement.Tag as string;
            if (btn2DMeasurement.IsToggleChecked)
            {
                switch (tag)
                {
                    case "m2Dline":
                        imageHost.CreateRoi(SIEROIType.SIE_ROI_TYPE_LINE);
                        break;
                    case "m2Dellipse":
                        imageHost.CreateRoi(SIEROIType.SIE_ROI_TYPE_CIRCLE);
                        break;
                    case "m2DdeleteSelect":
                        imageHost.RemoveSelectedRoi();
                        break;
                    case "m2DdeleteAll":
                        imageHost.RemoveAllRoi();
                        break;
                }
            }
            else
            {
                imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_NONE);
            }
        }

        private void btn2DMeasurement_Expand(object sender, RoutedEventArgs e)
        {
            popupBtn2DMeasurement.IsOpen = !popupBtn2DMeasurement.IsOpen;
        }

        /// <summary>
        /// The line and ellipse choices only record the Tag and icon, and the check and raised
        /// click below then create the ROI. The delete choices act at once and leave the Tag and
        /// icon unchanged. An unknown name returns and leaves the popup open.
        /// </summary>
        private void grid_2DMeasurement_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            var clickButton = e.Source as Button;
            if (clickButton != null)
            {
                switch (clickButton.Name)
                {
                    case "m2Dline":
                        btn2DMeasurement.Tag = "m2Dline";
                        btn2DMeasurement.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_2Dline.png", UriKind.Relative));
                        break;
                    case "m2Dellipse":
                        btn2DMeasurement.Tag = "m2Dellipse";
                        btn2DMeasurement.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_2DEllipse.png", UriKind.Relative));
                        break;
                    case "m2DdeleteSelect":
                        imageHost.RemoveSelectedRoi();
                        popupBtn2DMeasurement.IsOpen = false;
                        return;
                    case "m2DdeleteAll":
                        imageHost.RemoveAllRoi();
                        popupBtn2DMeasurement.IsOpen = false;
                        return;
                    default:
                        return;
                }

                // Checking the toggle and raising ClickEvent runs btn2DMeasurement_Click. That
                // handler acts on the Tag as it now stands, so the line and ellipse choices update
                // the Tag before this point. The delete choices return before it.
                btn2DMeasurement.IsToggleChecked = true;
                btn2DMeasurement.RaiseEvent(new RoutedEventArgs(ExpandToggleButton.ClickEvent));
            }
            popupBtn2DMeasurement.IsOpen = false;
        }

        #endregion

        #region 文字标志

        private void btnTag_Click(object sender, RoutedEventArgs e)
        {
            popupBtnTag.IsOpen = !popupBtnTag.IsOpen;
        }

        private void btnTag_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnTag.IsOpen = !popupBtnTag.IsOpen;
        }

        /// <summary>
        /// Only tag_text does anything: it starts a mark ROI. Any other button name returns and
        /// leaves the popup open.
        /// </summary>
        private void grid_Tag_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            var clickButton = e.Source as Button;
            if (clickButton != null)
            {
                switch (clickButton.Name)
                {
                    case "tag_text":
                        imageHost.CreateRoi(SIEROIType.SIE_ROI_TYPE_MARK);
                        break;
                    default:
                        return;
                }
            }
            popupBtnTag.IsOpen = false;
        }

        #endregion

        #region MIP

        /// <summary>
        /// Turning MIP on selects the 10 option and a slab of 10. Turning it off clears every
        /// option and sets the slab to 0. Every slab change in this file passes the statistic mode
        /// 1.
        /// </summary>
        private void btnMip_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            if (this.btnMip.IsToggleChecked)
            {
                this.mip_5.IsChecked = false;
                this.mip_10.IsChecked = true;
                this.mip_15.IsChecked = false;
                this.mip_20.IsChecked = false;
                this.mip_custom.IsChecked = false;

                imageHost.SetSlabThickness(10);
                imageHost.SetSlabStatisticMode(1);
            }
            else
            {
                this.mip_5.IsChecked = false;
                this.mip_10.IsChecked = false;
                this.mip_15.IsChecked = false;
                this.mip_20.IsChecked = false;
                this.mip_custom.IsChecked = false;

                imageHost.SetSlabThickness(0);
                imageHost.SetSlabStatisticMode(1);
            }
        }

        private void btnMip_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnMip.IsOpen = !popupBtnMip.IsOpen;
        }

        /// <summary>
        /// The five check boxes work as one exclusive group. Checking one clears the others and
        /// turns btnMip on. Unchecking the last checked box turns btnMip off and sets the slab to
        /// 0. Unchecking while another box stays checked leaves the host as it is.
        /// </summary>
        private void grid_mip_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            var clickButton = e.Source as CheckBox;
            int thickness = 0;
            if (clickButton != null)
            {
                if (clickButton.IsChecked == false)
                {
                    if (this.mip_5.IsChecked == false &&
                        this.mip_10.IsChecked == false && this.mip_15.IsChecked == false &&
                        this.mip_20.IsChecked == false && this.mip_custom.IsChecked == false)
                    {
                        this.btnMip.IsToggleChecked = false;

                        imageHost.SetSlabThickness(0);
                        imageHost.SetSlabStatisticMode(1);
                    }
                }
                else
                {

                    switch (clickButton.Name)
                    {
                        case "mip_5":
                            if (clickButton.IsChecked == true)
                            {
                                thickness = 5;
                                this.mip_10.IsChecked = false;
                                this.mip_15.IsChecked = false;
                                this.mip_20.IsChecked = false;
                                this.mip_custom.IsChecked = false;
                                this.btnMip.IsToggleChecked = true;
                            }
                            break;
                        case "mip_10":
                            if (clickButton.IsChecked == true)
                            {
                                thickness = 10;
                                this.mip_5.IsChecked = false;
                                this.mip_15.IsChecked = false;
                                this.mip_20.IsChecked = false;
                                this.mip_custom.IsChecked = false;
                                this.btnMip.IsToggleChecked = true;
                            }
                            break;
                        case "mip_15":
                            if (clickButton.IsChecked == true)
                            {
                                thickness = 15;
                                this.mip_5.IsChecked = false;
                                this.mip_10.IsChecked = false;
                                this.mip_20.IsChecked = false;
                                this.mip_custom.IsChecked = false;
                                this.btnMip.IsToggleChecked = true;
                            }
                            break;
                        case "mip_20":
                            if (clickButton.IsChecked == true)
                            {
                                thickness = 20;
                                this.mip_5.IsChecked = false;
                                this.mip_10.IsChecked = false;
                                this.mip_15.IsChecked = false;
                                this.mip_custom.IsChecked = false;
                                this.btnMip.IsToggleChecked = true;
                            }
                            break;
                        case "mip_custom":
                            if (clickButton.IsChecked == true)
                            {
                                // int.TryParse writes 0 when parsing fails, so 12 gives a slab of
                                // 12, while 12.5 or empty text gives 0. If a three-state box
                                // reports IsChecked as null, thickness also stays 0 and is sent as
                                // is.
                                int.TryParse(this.txtMip.Text, out thickness);
                                this.mip_5.IsChecked = false;
                                this.mip_10.IsChecked = false;
                                this.mip_15.IsChecked = false;
                                this.mip_20.IsChecked = false;
                                this.btnMip.IsToggleChecked = true;
                            }
                            break;
                        default:
                            return;
                    }

                    imageHost.SetSlabThickness(thickness);
                    imageHost.SetSlabStatisticMode(1);
                }
            }
            this.popupBtnMip.IsOpen = false;
        }

        /// <summary>
        /// Enter in the custom box applies its value as the custom MIP option and closes the popup,
        /// with the same parse rule as grid_mip_Click.
        /// </summary>
        private void txtMip_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var imageHost = this.GetCurrentImageHost();
                if (imageHost == null)
                {
                    return;
                }

                int thickness = 0;
                int.TryParse(this.txtMip.Text, out thickness);
                this.mip_5.IsChecked = false;
                this.mip_10.IsChecked = false;
                this.mip_15.IsChecked = false;
                this.mip_20.IsChecked = false;
                this.mip_custom.IsChecked = true;
                this.btnMip.IsToggleChecked = true;

                imageHost.SetSlabThickness(thickness);
                imageHost.SetSlabStatisticMode(1);
                this.popupBtnMip.IsOpen = false;
            }
        }

        /// <summary>
        /// Losing focus applies the value too, so pressing Enter and then leaving the box sends the
        /// same thickness twice.
        /// </summary>
        private void txtMip_LostFocus(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            int thickness = 0;
            int.TryParse(this.txtMip.Text, out thickness);
            this.mip_5.IsChecked = false;
            this.mip_10.IsChecked = false;
            this.mip_15.IsChecked = false;
            this.mip_20.IsChecked = false;
            this.mip_custom.IsChecked = true;
            this.btnMip.IsToggleChecked = true;

            imageHost.SetSlabThickness(thickness);
            imageHost.SetSlabStatisticMode(1);
            this.popupBtnMip.IsOpen = false;
        }



        /// <summary>
        /// Marks the input as handled, which blocks it, when the typed text has any character other
        /// than a digit, a dot or a minus. For example 5 passes and a is blocked. Text that passes
        /// can still fail int.TryParse later, so 1.5 yields 0, while -5 yields -5.
        /// </summary>
        public void mip_limitnumber(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9.-]+");    //^0-9.-]表示数字0到9。－和。。sender：用户输入的字符串，e.Text：增加的内容。
            e.Handled = re.IsMatch(e.Text);
        }
        #endregion

        #region 回放接口

        /// <summary>
        /// Plays the selected tab from 1 up to its Count. Unlike most handlers it reads the host
        /// straight from the tab without a null check, and it expects the DataContext to be a
        /// MainViewModel.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imageHost = null;
            var mvm = this.DataContext as MainViewModel;
            if (mvm.TabItems == null || mvm.TabItems.Count <= 0)
            {
                return;
            }

            var tabItemWithClose = mvm.TabItems.FirstOrDefault(x => x.IsSelected);
            if(tabItemWithClose == null) return;
            imageHost = tabItemWithClose.ImageHost;
            imageHost.MovieRange(1, tabItemWithClose.Count, 1);
            imageHost.MoviePlay();
        }

        private void btnPlay_Expand(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        #region 设置接口

        private void btnSetup_Click(object sender, RoutedEventArgs e)
        {
            popupBtnSetup.IsOpen = !popupBtnSetup.IsOpen;
        }

        private void btnSetup_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnSetup.IsOpen = !popupBtnSetup.IsOpen;
        }

        /// <summary>
        /// Each known check box passes its state to the matching display option. A null IsChecked
        /// counts as false. Window-size adaptation is set on the tab item rather than on the host.
        /// An unknown box name returns and leaves the popup open.
        /// </summary>
        private void grid_Setup_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            var clickButton = e.Source as CheckBox;
            if (clickButton != null)
            {
                switch (clickButton.Name)
                {
                    case "tag_annotation":
                        if (clickButton.IsChecked == true)
                            imageHost.ShowOverlay(true);
                        else
                            imageHost.ShowOverlay(false);
                        break;
                    case "ww_scale":
                        if (clickButton.IsChecked == true)
                            imageHost.ShowRuler(true);
                        else
                            imageHost.ShowRuler(false);
                        break;
                    case "ww_axis":
                        if (clickButton.IsChecked == true)
                            imageHost.SetMPRAxisVisibility(true);
                        else
                            imageHost.SetMPRAxisVisibility(false);
                        break;
                    case "ww_windowsize":
                        if (clickButton.IsChecked == true)
                        {
                            var tabItemWithClose = this.GetCurrentTabItem();
                            if (tabItemWithClose != null)
                                tabItemWithClose.SetWindowSizeAdaptation(true);
                        }
                        else
                        {
                            var tabItemWithClose = this.GetCurrentTabItem();
                            if (tabItemWithClose != null)
                                tabItemWithClose.SetWindowSizeAdaptation(false);
                        }
                        break;
                    default:
                        return;
                }
            }

            this.popupBtnSetup.IsOpen = false;
        }

        /// <summary>
        /// Sends the first file path of the selected tab with the message key ShowDicomTags.
        /// FilePaths must hold at least one entry, because index 0 is read without a check.
        /// </summary>
        private void ww_tag_Click(object sender, RoutedEventArgs e)
        {
            var imageHost = this.GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            var mvm = this.DataContext as MainViewModel;
            if (mvm.TabItems == null || mvm.TabItems.Count <= 0)
            {
                return;
            }

            var tabItemWithClose = mvm.TabItems.FirstOrDefault(x => x.IsSelected);

            if (tabItemWithClose == null) return;
            MessageManager.SendMsg(tabItemWithClose.FilePaths[0], "ShowDicomTags");
        }

        #endregion

        #region 更多接口

        private void btnTags_Expand(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Applies the newly chosen unit to the host, then resets ColorSilder. SUV, or the first
        /// selection, gives a 0–30 range with the value at 20 for brain PET and 10 otherwise. For
        /// any other unit change, the host converts the slider's current Min and Max from the old
        /// unit, and the value is placed at the converted maximum.
        /// </summary>
        private void PetDostCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


            if (e.AddedItems.Count == 0)
            {
                return;
            }

            var item = e.AddedItems[0] as UnitValue;
            UnitValue oldItem = null;
            if (e.RemovedItems.Count > 0)
            {
                oldItem = e.RemovedItems[0] as UnitValue;
            }

            ImageHost.ImageHost imageHost = this.GetCurrentImageHost();

            var mvm = this.DataContext as MainViewModel;
            if (mvm.TabItems != null && mvm.TabItems.Count > 0)
            {
                TabItemWithClose tabItemWithClose = mvm.TabItems.FirstOrDefault(x => x.IsSelected);
                if (tabItemWithClose == null)
                {
                    return;
                }

                imageHost = tabItemWithClose.ImageHost;
                imageHost.SetPixelWWWLUnit((SIEPixelWWWLUnit)item.Value);


                double min = 0;
                double max = 0;
                double dotSilderValue = 0;
                // oldItem is null only when nothing was selected before, as on the initial
                // SelectedIndex assignment in InitPetDostCombox. That is why the first selection
                // takes the default branch even when the unit is not SUV.
                if (item.Value == (int)SIEPixelWWWLUnit.SIE_PIXEL_WWWL_UNIT_SUV || oldItem == null)
                {
                    //SUV 或首次设置时使用默认值（脑是20 体是10）
                    max = 30;
                    dotSilderValue = tabItemWithClose.IsPetBrain ? 20 : 10;
                }
                else
                {
                    //dose切换为非SUV状态（转化当前界面 然后重新设置界面值）
                    imageHost.ConvertPETDoseRangeByUnit((SIEPixelWWWLUnit)oldItem.Value, ColorSilder.Min, ColorSilder.Max, (SIEPixelWWWLUnit)item.Value, ref min, ref max);//最大值
                    dotSilderValue = max;
                }

                // min stays 0 in the default branch, so the slider range there is 0 to 30.
                this.UpdateColorSliderValues(min, max, dotSilderValue);

                //设置DoseRange使之与界面同步   -->UpdateDoseRange
                imageHost.SetPETDoseRange(this.ColorSilder.Min, this.ColorSilder.Value);
            }



        }

        #region UI修改对应的慢速滑动条值
        /// <summary>
        /// ColorSilder 最小值 最大值 当前值
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="value"></param>
        private void UpdateColorSliderValues(double min, double max, double value)
        {
            // Sets Min, then Max, then Value. Callers pass a value inside [min, max], as in both
            // branches of PetDostCombox_SelectionChanged.
            this.ColorSilder.Min = min;
            this.ColorSilder.Max = max;
            this.ColorSilder.Value = value;
        }
        #endregion

        #endregion

        #region sectionSilder响应

        /// <summary>
        /// ColorSilder（滑动条）修改之后 使用页面值设定(转换)之后的image显示
        /// </summary>
        /// <param name="value"></param>
        private void ColorSilder_OnValueChanged(double value)
        {
            // The dose range runs from the slider's lower bound to its current value. With Min 0
            // and a value of 10, the host receives SetPETDoseRange(0, 10).
            UpdateDoseRange(new DoseRange
            {
                Min = ColorSilder.Min,
                Max = value,
            });
        }

        #endregion
        #region 设置Dose范围

        /// <summary>
        /// Does nothing when no tab or host is current.
        /// </summary>
        private void UpdateDoseRange(DoseRange doseRange)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost != null)
                imageHost.SetPETDoseRange(doseRange.Min, doseRange.Max);
        }

        #endregion

        #region 设置助色

        /// <summary>
        /// Packs the same red, green and blue layout as Clut_OnSelectionChanged, but without
        /// changing the colour-bar icon. It returns when there is no host or the object is not a
        /// ClutProfile.
        /// </summary>
        private void ColorSilder_OnSelectedChanged(object obj)
        {
            ImageHost.ImageHost imageHost = GetCurrentImageHost();
            if (imageHost == null)
            {
                return;
            }

            ClutProfile item = obj as ClutProfile;
            if (item == null)
            {
                return;
            }
            byte[] colors = new byte[768];

            int i = 0;

            foreach (ColorMapping colorMapping in item.Settings)
            {
                if (colorMapping.Color == Color.Red)
                {
                    i = 0;
                    for (int j = 0; j < 256; j++)
                    {
                        colors[i] = (byte)colorMapping.Mapping[j];//Color  0-255
                        i++;
                    }
                }

                if (colorMapping.Color == Color.Green)
                {
                    i = 256;
                    for (int j = 0; j < 256; j++)
                    {
                        colors[i] = (byte)colorMapping.Mapping[j];//Color  0-255
                        i++;
                    }
                }

                if (colorMapping.Color == Color.Blue)
                {
                    i = 512;
                    for (int j = 0; j < 256; j++)
                    {
                        colors[i] = (byte)colorMapping.Mapping[j];//Color  0-255
                        i++;
                    }
                }
            }
            imageHost.SetLookupTable2(colors);
        }

        #endregion

        #region 鼠标右键切换到页面

        /// <summary>
        /// When a toolbar toggle is unchecked and no other group1 ExpandToggleButton among spNav's
        /// direct children is still checked, the bar falls back to page-turn with no left-button
        /// action. The exact-type check skips any subclass of ExpandToggleButton.
        /// </summary>
        private void btnExpandToggleButton_ToggleButtonCheckedChanged(object sender, RoutedEventArgs e)
        {
            var isToggleButtonChecked = ((ExpandToggleButton)sender).IsToggleChecked;
            if (isToggleButtonChecked == false)
            {
                foreach (var item in spNav.Children)
                {
                    if (item.GetType() == typeof(ExpandToggleButton))
                    {
                        var obj = (ExpandToggleButton)item;
                        if (obj.Group == "group1" && obj.IsToggleChecked == true)
                        {
                            return;
                        }
                    }
                }

                this.btnPageTurn.IsToggleChecked = true;

                var imageHost = this.GetCurrentImageHost();
                if (imageHost != null)
                {
                    imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                        SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_NONE);
                }
            }
        }

        /// <summary>
        /// Raised by the host, so the work is marshalled onto the UI thread. If page-turn is not
        /// already on, it unchecks every group1 toggle, checks page-turn and clears the left-button
        /// action. If page-turn is already on, nothing changes.
        /// </summary>
        private void ImageHost_MouseRightDoubleClick()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (this.btnPageTurn.IsToggleChecked != true)
                {
                    foreach (var item in spNav.Children)
                    {
                        if (item.GetType() == typeof(ExpandToggleButton))
                        {
                            var obj = (ExpandToggleButton)item;
                            if (obj.Group == "group1" && obj.IsToggleChecked == true)
                            {
                                obj.IsToggleChecked = false;
                            }
                        }
                    }

                    this.btnPageTurn.IsToggleChecked = true;

                    var imageHost = this.GetCurrentImageHost();
                    if (imageHost != null)
                    {
                        imageHost.SetMPRMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                            SIEMPRMouseAction.SIE_MPR_MOUSEACTION_TYPE_NONE);
                    }
                }
            });
        }

        #endregion
    }
}
