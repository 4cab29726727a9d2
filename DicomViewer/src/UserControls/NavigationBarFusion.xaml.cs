/*
 * Drives the fusion view of whichever tab is selected in the MainViewModel held as DataContext.
 * Nearly every handler first resolves that tab's ImageHost through GetCurrentImageHost and stops
 * if there is none, then changes one host setting: the left-button mouse action, layout,
 * orientation, window width/level, slab thickness, overlays or ROIs. Toggle buttons in "group1"
 * fall back to the paging action when none of them is left checked, and a right double-click on
 * the host forces the same fallback. The colour slider holds the CLUT profiles and the PET dose
 * range, and the unit combo rescales that range through the host. Init indexes clutProFiles, so
 * InitComboClut must have run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using DicomViewer.Data.Dicom;
using DicomViewer.ImageHost;
using DicomViewer.Infrastructure;
using DicomViewer.UserControls.Common;
using DicomViewer.View;
using DicomViewer.ViewModel;
using DicomViewerInterop;
using System.Threading.Tasks;

namespace DicomViewer.UserControls
{
    /// <summary>
    ///     NavigationBarFusion.xaml
    /// </summary>
    public partial class NavigationBarFusion
    {
        public Modality Modality;

        /// <summary>
        /// Set on the first Loaded event so the combo setup in UserControl_Loaded runs once, even
        /// though WPF raises Loaded again each time the control re-enters the visual tree.
        /// </summary>
        public bool FirstLoaded = false;

        /// <summary>
        /// Shared by the export-tip mouse handlers and the delayed close in HideExportTip: while
        /// the pointer is over the tip this is false, and a pending timer then leaves the tip open.
        /// </summary>
        private bool canHide = true;

        /// <summary>
        /// Filled by InitComboClut and shared with ColorSilder as its source; Init reads entry 3
        /// directly, so the field must be loaded with at least four profiles before Init runs.
        /// </summary>
        private IList<ClutProfile> clutProFiles;

        public NavigationBarFusion()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Both combos are set up only on the first load, which keeps a user's CLUT and unit
            // choices when the control is reloaded.
            if (!FirstLoaded)
            {
                FirstLoaded = true;
                InitComboClut();

                InitPetDostCombox();
            }
        }

        public void Init()
        {
            // Invoke runs synchronously on the application's UI thread, so Init can be called from
            // a worker thread and still touch the slider and combos.
            App.Current.Dispatcher.Invoke(new Action(delegate
                 {
                     // Resets the host's PET dose window to run from 0 up to the slider's current
                     // thumb value, matching what ColorSilder_OnValueChanged sends later.
                     UpdateDoseRange(new DoseRange() { Min = 0, Max = ColorSilder.Value });
                     ImageHost.ImageHost imageHost = GetCurrentImageHost();
                     if (imageHost != null)
                     {
                         // Each call to Init adds one more subscription to this host's event, so
                         // Init is meant to run once per host.
                         imageHost.MouseRightDoubleClick += ImageHost_MouseRightDoubleClick;
                         imageHost.ShowRuler(false);
                         imageHost.SetFusionCrosslineVisibility(true);
                         // Index 3 matches the SelectedIndex chosen in InitComboClut, so the table
                         // sent to the host agrees with the profile the slider shows.
                         SetFusionLookupTable(clutProFiles[3]);
                     }
                     // Re-running the unit setup here re-applies the unit and dose range to a host
                     // that may not have existed when the control first loaded.
                     InitPetDostCombox();
                 }));
        }

        /// <summary>
        /// Binds the unit list, switches the selected tab's host to the MM pixel unit, then selects
        /// item 2. Changing the selection raises PetDostCombox_SelectionChanged, which applies that
        /// item's unit and resets the slider's dose range; if no earlier item is reported as
        /// removed, that handler uses the fixed 0 to 30 range.
        /// </summary>
        public void InitPetDostCombox()
        {
            List<UnitValue> unitValues = ProfileManager.GetUnitValueList();
            this.PetDostCombox.ItemsSource = unitValues;

            ImageHost.ImageHost currentHost = null;

            // DataContext must already be a MainViewModel here; this lookup, unlike
            // GetCurrentImageHost, does not guard against a null view model.
            var vm = this.DataContext as MainViewModel;
            if (vm.TabItems != null && vm.TabItems.Count > 0)
            {
                TabItemWithClose selected = vm.TabItems.FirstOrDefault(x => x.IsSelected);
                if (selected != null)
                {
                    currentHost = selected.ImageHost;
                    SIEPixelWWWLUnit preUnit = SIEPixelWWWLUnit.SIE_PIXEL_WWWL_UNIT_MM;

                    // The host fills preUnit with its current unit through the ref argument; the
                    // unit is then overwritten with MM below.
                    currentHost.GetPixelWWWLUnit(ref preUnit);

                    if (unitValues != null && currentHost != null)
                    {
                        currentHost.SetPixelWWWLUnit(SIEPixelWWWLUnit.SIE_PIXEL_WWWL_UNIT_MM);
                    }
                }
            }

            // Index 2 is the starting unit; the choice takes effect through the SelectionChanged
            // handler, not through the MM call above.
            this.PetDostCombox.SelectedIndex = 2;
        }

        public void InitComboClut()
        {
            // The profiles become the slider's items; SelectedIndex 3 is the starting CLUT and
            // must stay in step with the clutProFiles[3] used in Init.
            this.clutProFiles = ProfileManager.GetClutProfiles();
            this.ColorSilder.Source = this.clutProFiles;
            this.ColorSilder.SelectedIndex = 3;
        }

        /// <summary>
        /// Handles a CLUT pick: it shows the profile's colour-bar icon, then packs the profile into
        /// a 768-byte RGB table for the host. It ends early when nothing was added or no host
        /// exists. The icon is updated before the host check, so the bar changes even with no tab
        /// open.
        /// </summary>
        private void Clut_OnSelectionChanged(object sender, SourceSelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            var selectedItems = (ClutProfile)e.AddedItems[0];
            // The icon path is built from DisplayName, so every profile needs a same-named png
            // under Icons\ClutColorBar; the URI is relative to the application.
            var imageUri = string.Format("..\\Icons\\ClutColorBar\\{0}.png", selectedItems.DisplayName);

            ColorSilder.ImageSource = new BitmapImage(new Uri(imageUri, UriKind.Relative));

            var imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            // Layout of the table: red fills bytes 0–255, green 256–511 and blue 512–767. For
            // example, green Mapping[10] lands in color[266]. A channel missing from Settings
            // stays all zero, and if a colour appears twice the later setting overwrites the
            // earlier one.
            byte[] color = new byte[3 * 256];
            int i = 0;
            foreach (var selectedValue in selectedItems.Settings)
            {
                if (selectedValue.Color == Infrastructure.Color.Red)
                {
                    i = 0;
                    for (int j = 0; j < 256; j++)
                    {
                        // Each Mapping must hold at least 256 entries, because j runs 0 to 255 for
                        // every channel.
                        color[i] = (byte)selectedValue.Mapping[j];
                        i++;
                    }
                }

                if (selectedValue.Color == Infrastructure.Color.Green)
                {
                    i = 256;
                    for (int j = 0; j < 256; j++)
                    {
                        color[i] = (byte)selectedValue.Mapping[j];
                        i++;
                    }
                }

                if (selectedValue.Color == Infrastructure.Color.Blue)
                {
                    i = 512;
                    for (int j = 0; j < 256; j++)
                    {
                        color[i] = (byte)selectedValue.Mapping[j];
                        i++;
                    }
                }
            }

            imagehost.SetFusionLookupTable2(color);
        }

        /// <summary>
        /// Returns null when DataContext is not a MainViewModel, when there are no tabs, or when no
        /// tab is selected. Otherwise it returns the first selected tab's ImageHost, which callers
        /// still null-check.
        /// </summary>
        private ImageHost.ImageHost GetCurrentImageHost()
        {
            ImageHost.ImageHost currentHost = null;
            var vm = this.DataContext as MainViewModel;
            if (vm == null || vm.TabItems == null || vm.TabItems.Count <= 0)
            {
                return currentHost;
            }

            TabItemWithClose selected = vm.TabItems.FirstOrDefault(x => x.IsSelected);
            if (selected == null)
            {
                return currentHost;
            }

            currentHost = selected.ImageHost;

            return currentHost;
        }

        /// <summary>
        /// Same lookup as GetCurrentImageHost, but it returns the tab itself. It is used where a
        /// setting belongs to the tab rather than the host, and it needs DataContext to be a
        /// MainViewModel.
        /// </summary>
        private TabItemWithClose GetCurrentTabItem()
        {
            TabItemWithClose selected = null;
            var vm = this.DataContext as MainViewModel;
            if (vm.TabItems == null || vm.TabItems.Count <= 0)
            {
                return selected;
            }

            return vm.TabItems.FirstOrDefault(x => x.IsSelected);
        }

        #region  layout

        /// <summary>
        /// The main click and the expand arrow both just toggle the layout popup; the layout choice
        /// itself is made in grid_Layout_OntoggleButtonClick.
        /// </summary>
        private void btnLayout_Click(object sender, RoutedEventArgs e)
        {
            popupBtnLayout.IsOpen = !popupBtnLayout.IsOpen;
        }

        private void btnLayout_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnLayout.IsOpen = !popupBtnLayout.IsOpen;
        }

        /// <summary>
        /// Applies a layout only when the toggle that raised the event ends up checked; unchecking
        /// one just closes the popup. The initial 1x2 values are overwritten by every named case.
        /// </summary>
        private void grid_Layout_OntoggleButtonClick(object sender, RoutedEventArgs e)
        {
            var imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            var button = e.Source as ToggleButton;

            // IsChecked is nullable; a three-state null is treated like unchecked.
            if (button != null && button.IsChecked != null && button.IsChecked.Value)
            {
                var layout = SIELayout.SIE_LAYOUT_1x2;
                var url = "/Icons/Navigation/img_layout_2-1.png";
                switch (button.Name)
                {
                    case "layout1x3":
                        layout = SIELayout.SIE_LAYOUT_1x3;
                        url = "/Icons/Navigation/img_layout_1x3.png";
                        break;
                    case "layout21":
                        layout = SIELayout.SIE_LAYOUT_2_1;
                        url = "/Icons/Navigation/img_layout_2-1.png";
                        break;
                    case "layout3x1":
                        layout = SIELayout.SIE_LAYOUT_3x1;
                        url = "/Icons/Navigation/img_layout_3x1.png";
                        break;
                    // Names outside the three layouts return before closing the popup, so clicks
                    // on other elements inside the popup grid leave it open.
                    default:
                        return;
                }

                btnLayout.ImageSource = new BitmapImage(new Uri(url, UriKind.Relative));
                imagehost.SetLayout(layout);
            }

            popupBtnLayout.IsOpen = false;
        }

        #endregion

        #region head

        private void btnHead_Click(object sender, RoutedEventArgs e)
        {
            popupBtnHead.IsOpen = !popupBtnHead.IsOpen;
        }

        private void btnHead_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnHead.IsOpen = !popupBtnHead.IsOpen;
        }

        /// <summary>
        /// Sets the view orientation and copies the chosen icon onto btnHead. An unrecognised
        /// button name returns with the popup still open, while a source that is not a Button skips
        /// the switch and closes it.
        /// </summary>
        private void grid_Head_Click(object sender, RoutedEventArgs e)
        {
            var imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            var button = e.Source as Button;
            if (button != null)
            {
                switch (button.Name)
                {
                    case "head_Axial":
                        imagehost.SetViewOrientation(SIEViewOrientation.SIE_VIEW_ORIENTATION_AXIAL);
                        btnHead.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_Axial.png", UriKind.Relative));
                        break;
                    case "head_Coronal":
                        imagehost.SetViewOrientation(SIEViewOrientation.SIE_VIEW_ORIENTATION_CORONAL);
                        btnHead.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_Coronal.png", UriKind.Relative));
                        break;
                    case "head_Sagittal":
                        imagehost.SetViewOrientation(SIEViewOrientation.SIE_VIEW_ORIENTATION_SAGITTAL);
                        btnHead.ImageSource = new BitmapImage(new Uri("/Icons/Navigation/img_Sagittal.png", UriKind.Relative));
                        break;
                    default:
                        return;
                }
            }

            popupBtnHead.IsOpen = false;
        }

        #endregion

        #region position

        /// <summary>
        /// Checked means the left button picks the fusion cross point; unchecked falls back to
        /// paging, the default action the other tool buttons also return to.
        /// </summary>
        private void btnPosition_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            if (btnPosition.IsToggleChecked)
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_SELECT_CROSS_POINT);
            }
            else
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_PAGING);
            }
        }

        #endregion

        #region select

        /// <summary>
        /// Always switches the left button to selection, whatever the button's toggle state.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_SELECT);
        }

        #endregion

        #region translation

        /// <summary>
        /// Checked: the left button translates the fusion view; unchecked returns to paging.
        /// </summary>
        private void btnTranslation_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            if (btnTranslation.IsToggleChecked)
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_TRANSLATE);
            }
            else
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_PAGING);
            }
        }

        #endregion

        #region zoom

        /// <summary>
        /// Checked: the left button zooms; unchecked returns to paging.
        /// </summary>
        private void btnZoom_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            if (btnZoom.IsToggleChecked)
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_ZOOM);
            }
            else
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_PAGING);
            }
        }

        #endregion

        #region WW/WL

        /// <summary>
        /// Checked: the left button adjusts window width/level; unchecked returns to paging.
        /// </summary>
        private void btnWW_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            if (btnWW.IsToggleChecked)
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_WINDOW_LEVEL);
            }
            else
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_PAGING);
            }
        }

        private void btnWW_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnWW.IsOpen = !popupBtnWW.IsOpen;
        }

        /// <summary>
        /// Maps the preset button name to a key. "custom" reads both values from a modal dialog,
        /// "default" asks the host for its own default, and any other key is looked up by
        /// DisplayName in the WindowProfiles dictionary entry. An unknown name returns with the
        /// popup open; every other path closes it, including failures.
        /// </summary>
        private void grid_WW_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            var button = e.Source as Button;
            if (button != null)
            {
                string key;

                int ww, wl;

                switch (button.Name)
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
                    // If the dialog is cancelled nothing changes, but the popup still closes
                    // below.
                    if (key == "custom")
                    {
                        CustomWWWL customWWWL = new CustomWWWL();

                        if (customWWWL.ShowDialog() == true)
                        {
                            // Convert.ToInt32 throws on empty or non-numeric text and on values
                            // beyond int range; the catch below reports either one.
                            ww = Convert.ToInt32(customWWWL.txtWW.Text);

                            wl = Convert.ToInt32(customWWWL.txtWl.Text);

                            imagehost.SetWwwl(ww, wl);
                        }
                    }
                    else if (key == "default")
                    {
                        imagehost.SetDefaultWWWL();
                    }
                    else
                    {
                        // If no profile has this DisplayName, windowSetting is null, and the
                        // exception raised on the next line is reported by the catch below.
                        var windowSetting = (DicomDictionaryData.DicomSelectData[SelectType.WWWL] as WindowProfiles).Settings.FirstOrDefault(x => x.DisplayName == key);
                        // If the profile holds fractional values, the int casts truncate toward
                        // zero, e.g. a centre of -600.5 becomes -600.
                        ww = (int)windowSetting.WindowWidth;

                        wl = (int)windowSetting.WindowCenter;

                        imagehost.SetWwwl(ww, wl);
                    }


                }
                catch (Exception ex)
                {
                    // The full exception text, stack included, is shown to the user; the popup
                    // still closes afterwards.
                    MessageBox.Show(ex.ToString());
                }

            }
            popupBtnWW.IsOpen = false;
        }

        #endregion

        #region rotate

        /// <summary>
        /// Repeats the last action picked in grid_Rotate_Click, which it stores in Tag. With no Tag
        /// set, nothing happens. In this mapping clockwise is -90 and anticlockwise +90 in the
        /// host's rotation sign.
        /// </summary>
        private void btnRotate_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            var tag = btnRotate.Tag as string;
            if (tag != null)
            {
                switch (tag)
                {
                    case "rotate_clockwise90":
                        imagehost.Rotate(-90);
                        break;
                    case "rotate_anticlockwise90":
                        imagehost.Rotate(90);
                        break;
                    case "rotate_HorizontalImage":
                        imagehost.FlipX();
                        break;
                    case "rotate_VerticallyImage":
                        imagehost.FlipY();
                        break;
                    case "rotate_free":
                        imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_LEVEL_ROTATE);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Toggles the shared rotate popup; btnFreeRotate_Expand opens the same popup from the
        /// other button.
        /// </summary>
        private void btnRotate_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnRotate.IsOpen = !popupBtnRotate.IsOpen;
        }

        /// <summary>
        /// Each choice stores its name in btnRotate.Tag so the main button can repeat it. Free
        /// rotation swaps the visible button for the toggleable btnFreeRotate, while the one-shot
        /// choices swap back. The popup's PlacementTarget follows whichever button is visible, so
        /// it opens under the button the user actually sees.
        /// </summary>
        private void grid_Rotate_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            var button = e.Source as Button;
            if (button != null)
            {
                // Starting icon value; each case that does not return replaces it before it is
                // used below.
                string url = "/Icons/Navigation/img_rotate_clockwise90.png";
                switch (button.Name)
                {
                    case "rotate_free":
                        btnRotate.Tag = "rotate_free";
                        url = "/Icons/Navigation/img_rotate_free.png";
                        // The toggle is checked before Click is raised, so any Click handler
                        // attached to btnFreeRotate sees the checked state; the left-button action
                        // is also set directly below.
                        btnFreeRotate.IsToggleChecked = true;
                        btnFreeRotate.RaiseEvent(new RoutedEventArgs(ExpandToggleButton.ClickEvent));
                        btnFreeRotate.Visibility = Visibility.Visible;
                        btnRotate.Visibility = Visibility.Collapsed;
                        popupBtnRotate.PlacementTarget = btnFreeRotate;
                        imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_LEVEL_ROTATE);
                        break;
                    case "rotate_clockwise90":
                        btnRotate.Tag = "rotate_clockwise90";
                        url = "/Icons/Navigation/img_rotate_clockwise90.png";
                        // One-shot turns act immediately and clear the free-rotate toggle, so the
                        // left button's current action is left unchanged here.
                        imagehost.Rotate(-90);
                        btnFreeRotate.IsToggleChecked = false;
                        btnFreeRotate.Visibility = Visibility.Collapsed;
                        btnRotate.Visibility = Visibility.Visible;
                        popupBtnRotate.PlacementTarget = btnRotate;
                        break;
                    case "rotate_anticlockwise90":
                        btnRotate.Tag = "rotate_anticlockwise90";
                        url = "/Icons/Navigation/img_rotate_anticlockwise90.png";
                        imagehost.Rotate(90);
                        btnFreeRotate.IsToggleChecked = false;
                        btnFreeRotate.Visibility = Visibility.Collapsed;
                        btnRotate.Visibility = Visibility.Visible;

                        popupBtnRotate.PlacementTarget = btnRotate;
                        break;
                    case "rotate_HorizontalImage":
                        btnRotate.Tag = "rotate_HorizontalImage";
                        url = "/Icons/Navigation/img_rotate_HorizontalImage.png";
                        imagehost.FlipX();
                        btnFreeRotate.IsToggleChecked = false;
                        btnFreeRotate.Visibility = Visibility.Collapsed;
                        btnRotate.Visibility = Visibility.Visible;

                        popupBtnRotate.PlacementTarget = btnRotate;
                        break;
                    case "rotate_VerticallyImage":
                        btnRotate.Tag = "rotate_VerticallyImage";
                        url = "/Icons/Navigation/img_rotate_VerticallyImage.png";
                        imagehost.FlipY();
                        btnFreeRotate.IsToggleChecked = false;
                        btnFreeRotate.Visibility = Visibility.Collapsed;
                        btnRotate.Visibility = Visibility.Visible;

                        popupBtnRotate.PlacementTarget = btnRotate;
                        break;
                    // Unknown names return with the icon and popup unchanged.
                    default:
                        return;
                }

                btnRotate.ImageSource = new BitmapImage(new Uri(url, UriKind.Relative));
            }

            popupBtnRotate.IsOpen = false;
        }

        /// <summary>
        /// Checked: the left button rotates the view freely; unchecked returns to paging.
        /// </summary>
        private void btnFreeRotate_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            if (btnFreeRotate.IsToggleChecked)
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_LEVEL_ROTATE);
            }
            else
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_PAGING);
            }
        }

        private void btnFreeRotate_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnRotate.IsOpen = !popupBtnRotate.IsOpen;
        }

        #endregion

        #region reset

        /// <summary>
        /// Restores the host's view state through ResetView. Tool toggles and popups are left as
        /// they are.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();

            if (imagehost == null)
            {
                return;
            }

            imagehost.ResetView();
        }

        #endregion

        #region turn  page

        /// <summary>
        /// Both branches set paging, so unchecking this button never switches to another tool;
        /// paging is the fallback every other toggle returns to.
        /// </summary>
        private void btnPageTurn_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            if (btnPageTurn.IsToggleChecked)
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_PAGING);
            }
            else
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_PAGING);
            }
        }

        #endregion

        #region export

        /// <summary>
        /// Saves a PNG of the current host to the user's Pictures folder, named from a localized
        /// resource text plus a timestamp of the form yyyy-MM-dd_HH_mm_ss. Two exports in the same
        /// second get the same path. On success it shows the path in the export popup and starts
        /// the auto-hide timer.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            var filePath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "\\" + ResourceHelper.FindResource("NAV_Msg_IxreZoCapture") + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss") + ".png";
            // The host is passed to its own ExportImage call; the tip is shown only when that call
            // reports success.
            if (imagehost.ExportImage(imagehost, filePath))
            {
                txtExportContent.Text = ResourceHelper.FindResource("NAV_Msg_CaptureSavedTo") + " " + filePath;
                popupBtnExport.IsOpen = true;

                HideExportTip();
            }
        }

        /// <summary>
        /// Holding canHide false keeps any pending HideExportTip timer from closing the tip while
        /// the pointer is over it.
        /// </summary>
        private void grid_Export_MouseEnter(object sender, MouseEventArgs e)
        {
            canHide = false;
        }

        /// <summary>
        /// Leaving the tip allows hiding again and starts a fresh three-second timer.
        /// </summary>
        private void grid_Export_MouseLeave(object sender, MouseEventArgs e)
        {
            canHide = true;
            HideExportTip();
        }

        /// <summary>
        /// Waits three seconds on a pool thread, then closes the tip on the control's dispatcher,
        /// but only if canHide is true at that moment. Earlier timers are not cancelled. For
        /// example, export at 0 s, enter at 1 s, leave at 2 s: the first timer fires at 3 s with
        /// canHide true and closes the tip then, not at 5 s.
        /// </summary>
        private void HideExportTip()
        {
            Task.Factory.StartNew(() =>
                                      {
                                          Thread.Sleep(TimeSpan.FromSeconds(3));
                                          // Invoke is needed because popup properties may only be
                                          // changed on the UI thread that owns the control.
                                          this.Dispatcher.Invoke(new Action(() =>
                                                                                {
                                                                                    if (canHide)
                                                                                    {
                                                                                        popupBtnExport.IsOpen = false;
                                                                                    }
                                                                                }));
                                      });
        }

        /// <summary>
        /// Opens Explorer on the Pictures folder, which holds the exported file, and dismisses the
        /// tip.
        /// </summary>
        private void txtExportContent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(@"explorer.exe", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            popupBtnExport.IsOpen = false;
        }

        #endregion

        #region 2DMeasurement

        /// <summary>
        /// When checked, performs the measurement action named in Tag: a distance ROI, an ellipse
        /// ROI, or removing the selected or all ROIs. A null or unknown Tag does nothing. When
        /// unchecked, the left button returns to paging.
        /// </summary>
        private void btn2DMeasurement_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            var tag = btn2DMeasurement.Tag as string;
            if (btn2DMeasurement.IsToggleChecked)
            {
                if (tag != null)
                {
                    switch (tag)
                    {
                        case "m2Dline":
                            imagehost.CreateRoi(SIEROIType.SIE_ROI_DISTANCE);
                            break;
                        case "m2Dellipse":
                            imagehost.CreateRoi(SIEROIType.SIE_ROI_ELLIPSE);
                            break;
                        case "m2DdeleteSelect":
                            imagehost.RemoveSelectedRoi();
                            break;
                        case "m2DdeleteAll":
                            imagehost.RemoveAllRoi();
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_PAGING);
            }
        }

        private void btn2DMeasurement_Expand(object sender, RoutedEventArgs e)
        {
            popupBtn2DMeasurement.IsOpen = !popupBtn2DMeasurement.IsOpen;
        }

        /// <summary>
        /// Line and ellipse become the button's remembered tool and are started at once. The two
        /// delete choices act immediately and return without changing Tag or the toggle, so the
        /// button keeps its last drawing tool.
        /// </summary>
        private void grid_2DMeasurement_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            var source = e.Source as Button;
            if (source != null)
            {
                switch (source.Name)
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
                        imagehost.RemoveSelectedRoi();
                        popupBtn2DMeasurement.IsOpen = false;
                        return;
                    case "m2DdeleteAll":
                        imagehost.RemoveAllRoi();
                        popupBtn2DMeasurement.IsOpen = false;
                        return;
                    default:
                        return;
                }

                // Raising Click after setting the toggle runs btn2DMeasurement_Click, which
                // starts the action now stored in Tag. The delete choices return before it.
                btn2DMeasurement.IsToggleChecked = true;
                btn2DMeasurement.RaiseEvent(new RoutedEventArgs(ExpandToggleButton.ClickEvent));
            }
            popupBtn2DMeasurement.IsOpen = false;
        }

        #endregion

        #region tag

        /// <summary>
        /// Click and expand both toggle the annotation popup; the actual choice is made in
        /// grid_Tag_Click.
        /// </summary>
        private void btnTag_Click(object sender, RoutedEventArgs e)
        {
            popupBtnTag.IsOpen = !popupBtnTag.IsOpen;
        }

        private void btnTag_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnTag.IsOpen = !popupBtnTag.IsOpen;
        }

        /// <summary>
        /// Only the text choice exists: it starts a text ROI on the host. Any other button name
        /// returns with the popup still open.
        /// </summary>
        private void grid_Tag_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            var source = e.Source as Button;
            if (source != null)
            {
                switch (source.Name)
                {
                    case "tag_text":
                        imagehost.CreateRoi(SIEROIType.SIE_ROI_TEXT);
                        break;
                    default:
                        return;
                }
            }
            popupBtnTag.IsOpen = false;
        }

        #endregion

        #region mip

        /// <summary>
        /// Checking the slab button picks the 10 preset by default and applies thickness 10.
        /// Unchecking clears every preset and applies thickness 0. Every slab change in this
        /// control is followed by SetSlabStatisticMode(1).
        /// </summary>
        private void btnMip_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            if (btnMip.IsToggleChecked)
            {
                mip_5.IsChecked = false;
                mip_10.IsChecked = true;
                mip_15.IsChecked = false;
                mip_20.IsChecked = false;
                mip_custom.IsChecked = false;
                imagehost.SetSlabThickness(10);
                imagehost.SetSlabStatisticMode(1);
            }
            else
            {
                mip_5.IsChecked = false;
                mip_10.IsChecked = false;
                mip_15.IsChecked = false;
                mip_20.IsChecked = false;
                mip_custom.IsChecked = false;
                imagehost.SetSlabThickness(0);
                imagehost.SetSlabStatisticMode(1);
            }
        }

        private void btnMip_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnMip.IsOpen = !popupBtnMip.IsOpen;
        }


        /// <summary>
        /// Keeps the five preset check boxes mutually exclusive and mirrors the result in btnMip.
        /// Unchecking the active box leaves all five clear, which turns the slab off with thickness
        /// 0. Checking a box clears the others, turns btnMip on and applies that box's thickness.
        /// </summary>
        private void grid_mip_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            var source = e.Source as CheckBox;
            int thickness = 0;
            if (source != null)
            {
                // A three-state null IsChecked takes the else branch, but then no inner case
                // matches, so thickness stays 0 and the slab is set to 0 while btnMip is left
                // unchanged.
                if (source.IsChecked == false)
                {
                    if ((mip_5.IsChecked == false) && (mip_10.IsChecked == false) && (mip_15.IsChecked == false) && (mip_20.IsChecked == false) && (mip_custom.IsChecked == false))
                    {

                        btnMip.IsToggleChecked = false;
                        imagehost.SetSlabThickness(0);
                        imagehost.SetSlabStatisticMode(1);

                    }
                }
                else
                {
                    switch (source.Name)
                    {
                        case "mip_5":
                            if (source.IsChecked == true)
                            {
                                thickness = 5;
                                mip_10.IsChecked = false;
                                mip_15.IsChecked = false;
                                mip_20.IsChecked = false;
                                mip_custom.IsChecked = false;
                                btnMip.IsToggleChecked = true;
                            }
                            break;
                        case "mip_10":
                            if (source.IsChecked == true)
                            {
                                thickness = 10;
                                mip_5.IsChecked = false;
                                mip_15.IsChecked = false;
                                mip_20.IsChecked = false;
                                mip_custom.IsChecked = false;
                                btnMip.IsToggleChecked = true;
                            }
                            break;
                        case "mip_15":
                            if (source.IsChecked == true)
                            {
                                thickness = 15;
                                mip_5.IsChecked = false;
                                mip_10.IsChecked = false;
                                mip_20.IsChecked = false;
                                mip_custom.IsChecked = false;
                                btnMip.IsToggleChecked = true;
                            }
                            break;
                        case "mip_20":
                            if (source.IsChecked == true)
                            {
                                thickness = 20;
                                mip_5.IsChecked = false;
                                mip_10.IsChecked = false;
                                mip_15.IsChecked = false;
                                mip_custom.IsChecked = false;
                                btnMip.IsToggleChecked = true;
                            }
                            break;
                        case "mip_custom":
                            if (source.IsChecked == true)
                            {
                                // TryParse leaves 0 on bad text, e.g. "12" gives 12 while "",
                                // "abc" or "7.5" give 0. Negative text such as "-5" passes through
                                // as -5.
                                int.TryParse(txtMip.Text, out thickness);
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
                    imagehost.SetSlabThickness(thickness);
                    imagehost.SetSlabStatisticMode(1);
                }
            }
            popupBtnMip.IsOpen = false;
        }

        /// <summary>
        /// Pressing Enter in the custom box applies its number as if mip_custom had been checked,
        /// and turns the slab button on.
        /// </summary>
        private void txtMip_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ImageHost.ImageHost imagehost = GetCurrentImageHost();
                if (imagehost == null)
                {
                    return;
                }

                int thickness = 0;
                // Same parsing as the custom check box: text that is not a whole number yields
                // thickness 0.
                int.TryParse(txtMip.Text, out thickness);
                mip_5.IsChecked = false;
                mip_10.IsChecked = false;
                mip_15.IsChecked = false;
                mip_20.IsChecked = false;
                mip_custom.IsChecked = true;
                btnMip.IsToggleChecked = true;
                imagehost.SetSlabThickness(thickness);
                imagehost.SetSlabStatisticMode(1);
                popupBtnMip.IsOpen = false;
            }
        }

        /// <summary>
        /// Leaving the box applies it in the same way, even if the text was not edited. So focusing
        /// the box and clicking away turns MIP on with the parsed thickness, or 0.
        /// </summary>
        private void txtMip_LostFocus(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            int thickness = 0;
            int.TryParse(txtMip.Text, out thickness);
            mip_5.IsChecked = false;
            mip_10.IsChecked = false;
            mip_15.IsChecked = false;
            mip_20.IsChecked = false;
            mip_custom.IsChecked = true;
            btnMip.IsToggleChecked = true;
            imagehost.SetSlabThickness(thickness);
            imagehost.SetSlabStatisticMode(1);
            popupBtnMip.IsOpen = false;
        }

        /// <summary>
        /// Blocks any typed input that contains a character other than a digit, '.' or '-'. Text
        /// like "1.2.-" can still be entered, and TryParse later turns it into 0.
        /// </summary>
        public void mip_limitnumber(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^0-9.-]+");

            e.Handled = re.IsMatch(e.Text);
        }

        #endregion

        #region play

        /// <summary>
        /// Plays a movie over the selected tab through MovieRange(1, selected.Count, 1) and then
        /// MoviePlay. Unlike the other handlers it finds the tab directly, so DataContext must be a
        /// MainViewModel and the selected tab's ImageHost must be set.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = null;

            var vm = this.DataContext as MainViewModel;
            if (vm.TabItems == null || vm.TabItems.Count <= 0)
            {
                return;
            }

            var selected = vm.TabItems.FirstOrDefault(x => x.IsSelected);
            if (selected == null)
            {
                return;
            }

            imagehost = selected.ImageHost;
            imagehost.MovieRange(1, selected.Count, 1);

            imagehost.MoviePlay();
        }

        /// <summary>
        /// An empty handler, so the expand arrow of the play button does nothing.
        /// </summary>
        private void btnPlay_Expand(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region setup

        /// <summary>
        /// Click and expand both toggle the settings popup; the check boxes in it are handled by
        /// grid_Setup_Click.
        /// </summary>
        private void btnSetup_Click(object sender, RoutedEventArgs e)
        {
            popupBtnSetup.IsOpen = !popupBtnSetup.IsOpen;
        }

        private void btnSetup_Expand(object sender, RoutedEventArgs e)
        {
            popupBtnSetup.IsOpen = !popupBtnSetup.IsOpen;
        }

        /// <summary>
        /// Mirrors each settings check box onto one display option. Overlay, ruler and crosslines
        /// go to the host, while window-size adaptation goes to the selected tab. A null IsChecked
        /// counts as off. Unknown names return with the popup still open.
        /// </summary>
        private void grid_Setup_Click(object sender, RoutedEventArgs e)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            var source = e.Source as CheckBox;
            if (source != null)
            {
                switch (source.Name)
                {
                    case "tag_annotation":
                        if (source.IsChecked == true)
                        {
                            imagehost.ShowOverlay(true);
                        }
                        else
                        {
                            imagehost.ShowOverlay(false);
                        }
                        break;
                    case "ww_scale":
                        if (source.IsChecked == true)
                        {
                            imagehost.ShowRuler(true);
                        }
                        else
                        {
                            imagehost.ShowRuler(false);
                        }
                        break;
                    case "ww_position":
                        if (source.IsChecked == true)
                        {
                            imagehost.SetFusionCrosslineVisibility(true);
                        }
                        else
                        {
                            imagehost.SetFusionCrosslineVisibility(false);
                        }
                        break;
                    case "ww_windowsize":
                        if (source.IsChecked == true)
                        {
                            // Window-size adaptation is stored on the tab rather than the host, so
                            // the tab is looked up separately and skipped when none is selected.
                            var tabitemClose = GetCurrentTabItem();
                            if (tabitemClose != null)
                            {
                                tabitemClose.SetWindowSizeAdaptation(true);
                            }
                        }
                        else
                        {
                            var tabitemClose = GetCurrentTabItem();
                            if (tabitemClose != null)
                            {
                                tabitemClose.SetWindowSizeAdaptation(false);
                            }
                        }
                        break;
                    default:
                        return;
                }
            }

            popupBtnSetup.IsOpen = false;
        }

        #endregion

        #region 头信息

        /// <summary>
        /// Sends two "ShowDicomTags" messages, first FilePaths[0] and then PetFilePaths[0] of the
        /// selected tab. Both lists must be non-empty, because index 0 is read without a check.
        /// </summary>
        private void ww_tag_Click(object sender, RoutedEventArgs e)
        {
            var imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            // The tags shown are always from the first file of each series.

            var vm = this.DataContext as MainViewModel;
            if (vm.TabItems == null || vm.TabItems.Count <= 0)
            {
                return;
            }

            TabItemWithClose selected = vm.TabItems.FirstOrDefault(x => x.IsSelected);
            if (selected == null)
            {
                return;
            }

            MessageManager.SendMsg<string>(selected.FilePaths[0], "ShowDicomTags");
            MessageManager.SendMsg<string>(selected.PetFilePaths[0], "ShowDicomTags");
        }

        #endregion

        /// <summary>
        /// An empty handler, so the expand arrow on the tags button does nothing.
        /// </summary>
        private void btnTags_Expand(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Applies the newly chosen pixel unit to the host and rebuilds the dose slider. Choosing
        /// MM, or a first selection with no previous unit, uses the fixed range 0 to 30. Otherwise
        /// the host converts the slider's old min and max from the old unit to the new one, and the
        /// thumb moves to the new maximum. The host's dose window is then set from the slider.
        /// </summary>
        private void PetDostCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            // newValue must be a UnitValue; a null result from the cast would fail at the Value
            // read below.
            var newValue = e.AddedItems[0] as UnitValue;
            UnitValue oldValue = null;
            if (e.RemovedItems.Count > 0)
            {
                oldValue = e.RemovedItems[0] as UnitValue;
            }

            ImageHost.ImageHost currentHost = GetCurrentImageHost();

            var vm = this.DataContext as MainViewModel;
            if (vm.TabItems != null && vm.TabItems.Count > 0)
            {
                TabItemWithClose selected = vm.TabItems.FirstOrDefault(x => x.IsSelected);
                if (selected != null)
                {
                    currentHost = selected.ImageHost;

                    currentHost.SetPixelWWWLUnit((SIEPixelWWWLUnit)newValue.Value);

                    double minDoseRange = 0;
                    double maxDoseRange = 0;
                    double defaultDoseRange = 0;

                    if (newValue.Value == (int)SIEPixelWWWLUnit.SIE_PIXEL_WWWL_UNIT_MM || oldValue == null)
                    {
                        // IsPetBrain changes only the default value, not the maximum.
                        maxDoseRange = 30;
                        // For example, a brain study starts with the thumb at 20 out of 30, and
                        // any other study at 10 out of 30; the minimum stays 0.
                        defaultDoseRange = selected.IsPetBrain ? 20 : 10;
                    }
                    else
                    {
                        // The conversion reads the slider's range as it is before
                        // UpdateColorSliderValues overwrites it, so this call must come first.
                        // minDoseRange and maxDoseRange come back through the ref arguments.
                        currentHost.ConvertPETDoseRangeByUnit((SIEPixelWWWLUnit)oldValue.Value, ColorSilder.Min, ColorSilder.Max, (SIEPixelWWWLUnit)newValue.Value, ref minDoseRange, ref maxDoseRange);
                        defaultDoseRange = maxDoseRange;
                    }

                    UpdateColorSliderValues(minDoseRange, maxDoseRange, defaultDoseRange);
                    // The upper bound sent is the thumb Value, not the slider's Max, matching
                    // ColorSilder_OnValueChanged.
                    currentHost.SetPETDoseRange(ColorSilder.Min, ColorSilder.Value);
                }
            }
        }

        /// <summary>
        /// Sets the slider's range and thumb in one place, so the unit change and the dose window
        /// sent afterwards read the same values.
        /// </summary>
        private void UpdateColorSliderValues(double min, double max, double value)
        {
            ColorSilder.Min = min;
            ColorSilder.Max = max;
            ColorSilder.Value = value;
        }

        /// <summary>
        /// The dose window runs from the slider's minimum up to the thumb. For example, Min 0 and
        /// thumb 12 send 0 to 12 to the host.
        /// </summary>
        private void ColorSilder_OnValueChanged(double value)
        {
            UpdateDoseRange(new DoseRange() { Min = ColorSilder.Min, Max = value });
        }

        /// <summary>
        /// Does nothing when no tab is selected. The range is passed through unchanged, so a Min
        /// above Max reaches the host as given.
        /// </summary>
        private void UpdateDoseRange(DoseRange doseRange)
        {
            var imagehost = GetCurrentImageHost();
            if (imagehost != null)
            {
                imagehost.SetPETDoseRange(doseRange.Min, doseRange.Max);
            }
        }

        /// <summary>
        /// The object must be a ClutProfile: when a host exists, a null result of the cast reaches
        /// SetFusionLookupTable, which reads its Settings.
        /// </summary>
        private void ColorSilder_OnSelectedChanged(object obj)
        {
            var selectedValue = obj as ClutProfile;
            SetFusionLookupTable(selectedValue);
        }

        /// <summary>
        /// Builds the same 768-byte table as Clut_OnSelectionChanged, with red at 0–255, green at
        /// 256–511 and blue at 512–767, but leaves the icon alone. For example, blue Mapping[0]
        /// goes to color[512]. Missing channels stay zero, each Mapping needs 256 entries, and
        /// nothing is sent when there is no host.
        /// </summary>
        private void SetFusionLookupTable(ClutProfile selectedValue)
        {
            ImageHost.ImageHost imagehost = GetCurrentImageHost();
            if (imagehost == null)
            {
                return;
            }

            byte[] color = new byte[3 * 256];
            int i = 0;
            foreach (var clut in selectedValue.Settings)
            {
                if (clut.Color == Infrastructure.Color.Red)
                {
                    i = 0;
                    for (int j = 0; j < 256; j++)
                    {
                        color[i] = (byte)clut.Mapping[j];
                        i++;
                    }
                }

                if (clut.Color == Infrastructure.Color.Green)
                {
                    i = 256;
                    for (int j = 0; j < 256; j++)
                    {
                        color[i] = (byte)clut.Mapping[j];
                        i++;
                    }
                }

                if (clut.Color == Infrastructure.Color.Blue)
                {
                    i = 512;
                    for (int j = 0; j < 256; j++)
                    {
                        color[i] = (byte)clut.Mapping[j];
                        i++;
                    }
                }
            }


            imagehost.SetFusionLookupTable2(color);
        }

        /// <summary>
        /// When a tool toggle is unchecked, this looks for any other "group1" button still checked
        /// among spNav's direct children. If one is found, that tool stays active; if none is,
        /// paging is re-selected both on the button and on the host, so the left button always has
        /// an action.
        /// </summary>
        private void btnExpandToggleButton_ToggleButtonCheckedChanged(object sender, RoutedEventArgs e)
        {
            if ((sender as ExpandToggleButton).IsToggleChecked == false)
            {
                foreach (var item in spNav.Children)
                {
                    // The exact type comparison skips subclasses of ExpandToggleButton and
                    // anything nested deeper than spNav's direct children.
                    if (item.GetType() == typeof(ExpandToggleButton))
                    {
                        var clickItem = item as ExpandToggleButton;
                        if (clickItem.Group == "group1" && clickItem.IsToggleChecked)
                        {
                            return;
                        }
                    }
                }
                btnPageTurn.IsToggleChecked = true;
                ImageHost.ImageHost imagehost = GetCurrentImageHost();
                if (imagehost != null)
                {
                    imagehost.SetFusionViewMouseAction(SIEMouseButton.SIE_MOUSE_BUTTON_LEFT, SIEFusionMouseAction.SIE_FUSION_MOUSE_ACTION_PAGING);
                }
            }
        }

        /// <summary>
        /// The host raises this event, so the body is marshalled to the UI thread with Invoke. If
        /// paging is not already active, every checked "group1" toggle is cleared, then paging is
        /// checked and set on the host as the left-button action.
        /// </summary>
        private void ImageHost_MouseRightDoubleClick()
        {
            App.Current.Dispatcher.Invoke(new Action(delegate
                                                         {
                                                         if (!btnPageTurn.IsToggleChecked)
                                                             {
                                                                 foreach (var item in spNav.Children)
                                                                 {
                                                                     if (item.GetType() == typeof (ExpandToggleButton))
                                                                     {
                                                                         var clickItem = item as ExpandToggleButton;
                                                                         if (clickItem.Group == "group1" &&
                                                                             clickItem.IsToggleChecked)
                                                                         {
                                                                             clickItem.IsToggleChecked = false;
                                                                         }
                                                                     }
                                                                 }
                                                                 btnPageTurn.IsToggleChecked = true;
                                                                 ImageHost.ImageHost imagehost = GetCurrentImageHost();
                                                                 if (imagehost != null)
                                                                 {
                                                                     imagehost.
                                                                         SetFusionViewMouseAction(
                                                                             SIEMouseButton.SIE_MOUSE_BUTTON_LEFT,
                                                                             SIEFusionMouseAction.
                                                                                 SIE_FUSION_MOUSE_ACTION_PAGING);
                                                                 }
                                                             }
                                                         }));
        }
    }
}
