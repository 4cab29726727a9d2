/*
 * Adds a checked state to ExpandButton. IsToggleChecked colours the picture button. The clicking
 * flag lets OnClick and the property callback agree, so each change raises
 * ToggleButtonCheckedChanged exactly once. Setting Group only passes the name on to
 * ExpandToggleButtonGroupSelector's attached property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DicomViewer.UserControls.Common
{
    /// <summary>
    /// An ExpandButton that stays checked: a click flips IsToggleChecked, raises Click and then
    /// ToggleButtonCheckedChanged; a change made from code raises ToggleButtonCheckedChanged at
    /// once. Buttons of one Group exclude each other through ExpandToggleButtonGroupSelector.
    /// </summary>
    public class ExpandToggleButton : ExpandButton
    {
        public static readonly DependencyProperty IsToggleCheckedProperty =
            DependencyProperty.Register("IsToggleChecked", typeof(bool), typeof(ExpandToggleButton), new PropertyMetadata(false, OnIsToggleCheckedChanged));

        /// <summary>
        /// The callback forwards every new value, null included, so clearing Group also clears the
        /// attached name.
        /// </summary>
        public static readonly DependencyProperty GroupProperty =
            DependencyProperty.Register("Group", typeof(string), typeof(ExpandToggleButton),
                new PropertyMetadata(null, (d, e) => ExpandToggleButtonGroupSelector.SetExpandGroupName((UIElement)d, (string)e.NewValue)));

        public static readonly RoutedEvent ToggleButtonCheckedChangedEvent =
            EventManager.RegisterRoutedEvent("ToggleButtonCheckedChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExpandToggleButton));

        public bool IsToggleChecked
        {
            get { return (bool)GetValue(IsToggleCheckedProperty); }
            set { SetValue(IsToggleCheckedProperty, value); }
        }

        public string Group
        {
            get { return (string)GetValue(GroupProperty); }
            set { SetValue(GroupProperty, value); }
        }

        public event RoutedEventHandler ToggleButtonCheckedChanged
        {
            add { AddHandler(ToggleButtonCheckedChangedEvent, value); }
            remove { RemoveHandler(ToggleButtonCheckedChangedEvent, value); }
        }

        /// <summary>
        /// True only while OnClick runs. It makes the property callback hold back its event, so
        /// OnClick can raise it after Click.
        /// </summary>
        private bool clicking;

        protected override void OnClick()
        {
            clicking = true;
            try
            {
                // The state flips before Click is raised, so Click handlers already see the new
                // value; e.g. an unchecked button is checked by the time they run.
                IsToggleChecked = !IsToggleChecked;
                base.OnClick();
            }
            finally
            {
                // The finally resets the flag even when a Click handler throws, so later changes
                // from code still raise the event.
                clicking = false;
            }
            RaiseEvent(new RoutedEventArgs(ToggleButtonCheckedChangedEvent, this));
        }

        private static void OnIsToggleCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ExpandToggleButton)d;
            if ((bool)e.NewValue)
            {
                button.MainButton.Background = Brushes.LightSkyBlue;
            }
            else
            {
                // ClearValue, rather than setting some brush, restores whatever background the
                // style gives when unchecked.
                button.MainButton.ClearValue(Control.BackgroundProperty);
            }
            // Setting the same value from code never reaches this callback, since a dependency
            // property calls back only on a real change, so no event is raised then.
            if (!button.clicking)
            {
                button.RaiseEvent(new RoutedEventArgs(ToggleButtonCheckedChangedEvent, button));
            }
        }
    }
}
