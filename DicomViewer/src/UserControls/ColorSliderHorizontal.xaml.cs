/*
 * A WPF control that pairs a horizontal slider, plus a second slider read in NM mode, with a
 * minimum label, a maximum button and a colour-bar image. Max and Value write to both sliders, but
 * their getters read sliderNM only after SetModality switches to NM; otherwise they read slider.
 * Clicking the image opens a popup listing the Source profiles, and choosing one raises
 * OnSelectedChanged and loads a matching PNG into the image. The maximum button opens a popup
 * where a preset button or a typed number sets Max, pulling Value down to it when Value is not
 * below it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DicomViewer.Data.Dicom;
using DicomViewer.Infrastructure;
using System.Text.RegularExpressions;

namespace DicomViewer.UserControls
{
    public partial class ColorSliderHorizontal : UserControl
    {
        public event Action<object> OnSelectedChanged;
        public event Action<double> OnValueChanged;

        /// <summary>
        /// While true, Slider_ValueChanged does not raise OnValueChanged, so callers can set Value
        /// without being notified of their own change.
        /// </summary>
        public bool SupressRaiseValueChanged { get; set; }

        /// <summary>
        /// Starts as CR, so the Max and Value getters read slider until SetModality(Modality.NM) is
        /// called.
        /// </summary>
        private Modality Modality = Modality.CR;

        private bool maxEnable = true;

        public ColorSliderHorizontal()
        {
            InitializeComponent();
            minTb.Text = FormatValue(Min);
            btnMaxTb.Content = FormatValue(Max);
            if ((Max - Min) > 0)
            {
                var m = (Value - Min) / (Max - Min);
            }
        }

        public double Min
        {
            get { return slider.Minimum; }
            set
            {
                // Only slider receives the new minimum; sliderNM keeps its own.
                slider.Minimum = value;
                minTb.Text = FormatValue(value);
            }
        }

        public double Max
        {
            get
            {
                 if (this.Modality == Modality.NM)
                 {
                    return sliderNM.Maximum;
                 }
                return slider.Maximum;
            }
            set
            {
                // Both sliders get the maximum, so either one is already current whichever of them
                // the getter reads.
                slider.Maximum = value;
                sliderNM.Maximum = value;
                btnMaxTb.Content = FormatValue(value);
            }
        }

        public double Value
        {
            get
            {
                if (this.Modality == Modality.NM)
                {
                    return sliderNM.Value;
                }
                return slider.Value;
            }
            set
            {
                // Both sliders are written. Each RangeBase coerces the value into its own range,
                // so a value above that slider's Maximum reads back as that Maximum.
                slider.Value = value;
                sliderNM.Value = value;
            }
        }

        private BitmapImage imageSource;

        public BitmapImage ImageSource
        {
            get { return imageSource; }
            set
            {
                imageSource = value;
                image.Source = imageSource;
            }
        }

        public bool MaxEnable
        {
            get { return maxEnable; }
            set
            {
                maxEnable = value;
                btnMaxTb.IsEnabled = value;
            }
        }

        private System.Collections.Generic.IList<ClutProfile> source;

        public System.Collections.Generic.IList<ClutProfile> Source
        {
            get { return source; }
            set
            {
                source = value;
                if (Source != null)
                {
                    // ToArray takes a snapshot, so later edits to the list do not reach the list
                    // box until Source is assigned again.
                    listboxClut.ItemsSource = Source.ToArray();
                }
            }
        }

        private int selectedIndex;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // The index is kept even while Source is null, but assigning Source later does not
                // push it to the list box.
                selectedIndex = value;
                if (Source != null)
                {
                    listboxClut.SelectedIndex = SelectedIndex;
                }
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Reports this.Value, which is read from the slider chosen by Modality rather than
            // from the sender.
            if (OnValueChanged != null && !SupressRaiseValueChanged)
            {
                OnValueChanged(this.Value);
            }
        }

        private string FormatValue(double value)
        {
            // Keeps at most two decimals and drops trailing zeros: 12.345 shows as "12.35" and 5.0
            // as "5".
            return string.Format("{0:0.##}", value);
        }

        private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            popClut.IsOpen = true;
        }

        private void listboxClut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Raised before the null check, so subscribers also receive null when the selection is
            // cleared.
            if (OnSelectedChanged != null)
            {
                OnSelectedChanged(listboxClut.SelectedItem);
            }

            var profile = listboxClut.SelectedItem as ClutProfile;
            if (profile == null)
            {
                return;
            }

            // The DisplayName is the file name; a profile named X loads
            // ..\Icons\ClutColorBar\X.png relative to the application.
            var uri = string.Format(@"..\Icons\ClutColorBar\{0}.png", profile.DisplayName);
            ImageSource = new BitmapImage(new Uri(uri, UriKind.Relative));
            popClut.IsOpen = false;
        }

        private void grid_Head_Click(object sender, RoutedEventArgs e)
        {
            // e.Source is the button that was clicked inside the grid. Any other source, or an
            // unlisted button name, returns early and leaves the popup open.
            var source = e.Source as Button;
            if (source != null)
            {
                double max = 0;
                switch (source.Name)
                {
                    case "value5":
                        {
                            max = 5;
                            break;
                        }
                    case "value10":
                        {
                            max = 10;
                            break;
                        }
                    case "value20":
                        {
                            max = 20;
                            break;
                        }
                    case "value40":
                        {
                            max = 40;
                            break;
                        }
                    default:
                        return;
                }

                // max.ToString() is used here instead of FormatValue, which gives the same text
                // for these whole numbers.
                btnMaxTb.Content = max.ToString();
                // Both branches set Max; the second also lowers Value. With Value 30 and preset
                // 20, Max and Value both become 20.
                if (max > Value)
                {
                    this.Max = max;
                }
                else
                {
                    this.Max = max;
                    this.Value = max;
                }
                popMaxValue.IsOpen = false;
            }
        }

        private void btnMaxTb_Click(object sender, RoutedEventArgs e)
        {
            popMaxValue.IsOpen = true;
        }

        private void txtCustomMax_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                double val = 0;
                var ok = double.TryParse(txtCustomMax.Text, out val);
                // An unparsable entry, or one not above Min, is rejected and the box reverts to
                // the current Max. With Min 0, typing "-3" restores the old maximum and changes
                // nothing.
                if (val <= Min || !ok)
                {
                    txtCustomMax.Text = FormatValue(Max);
                }
                else if (val > Value)
                {
                    this.Max = val;
                }
                else
                {
                    this.Max = val;
                    this.Value = val;
                }
                // The button shows the text exactly as typed, not FormatValue of the parsed
                // number, so "7.500" stays "7.500".
                btnMaxTb.Content = txtCustomMax.Text;
                popMaxValue.IsOpen = false;
            }
        }

        /// <summary>
        /// Repeats the Enter-key rules, so leaving the box commits or reverts the entry in the same
        /// way.
        /// </summary>
        private void txtCustomMax_LostFocus(object sender, RoutedEventArgs e)
        {
            double val = 0;
            var ok = double.TryParse(txtCustomMax.Text, out val);
            if (val <= Min || !ok)
            {
                txtCustomMax.Text = FormatValue(Max);
            }
            else if (val > Value)
            {
                this.Max = val;
            }
            else
            {
                this.Max = val;
                this.Value = val;
            }
            btnMaxTb.Content = txtCustomMax.Text;
            popMaxValue.IsOpen = false;
        }

        public void limitnumber(object sender, TextCompositionEventArgs e)
        {
            Regex NoNum = new Regex("[^0-9.-]+"); //使用正则表达式去匹配非数字
            // Input that has any character other than digits, '.' or '-' is blocked. Strings such
            // as "1-.-" still get through, which is why both max handlers check TryParse.
            e.Handled = NoNum.IsMatch(e.Text);
        }

        public void SetModality(Modality modality)
        {
            this.Modality = modality;
            // Only NM changes the layout. Calling again with another modality updates the getters
            // but leaves these visibilities as they are.
            if (this.Modality == Modality.NM)
            {
                this.btnMaxTb.Visibility = Visibility.Collapsed;
                this.maxTb.Visibility = Visibility.Visible;

                this.spDefault.Visibility = Visibility.Collapsed;
                this.spSPECT.Visibility = Visibility.Visible;
            }
        }
    }

    /// <summary>
    /// Carries a source index along with the added and removed items. SourceIndex is set only by
    /// the constructor, whose parameters list the removed items before the added ones.
    /// </summary>
    public class SourceSelectionChangedEventArgs : RoutedEventArgs
    {
        public int SourceIndex { get; private set; }

        public System.Collections.IList AddedItems { get; set; }

        public System.Collections.IList RemovedItems { get; set; }

        public SourceSelectionChangedEventArgs(RoutedEvent id, System.Collections.IList removedItems, System.Collections.IList addedItems, int sourceIndex) : base(id)
        {
            SourceIndex = sourceIndex;
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }
    }
}
