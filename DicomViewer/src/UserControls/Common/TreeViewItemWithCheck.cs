/*
 * A TreeViewItem with a boolean IsChecked dependency property that defaults to true. It keeps the
 * standard TreeViewItem look by reusing that type's default style.
 */
using System.Windows;
using System.Windows.Controls;

namespace DicomViewer.UserControls.Common
{
    public class TreeViewItemWithCheck : TreeViewItem
    {

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(TreeViewItemWithCheck),
                new PropertyMetadata(true, OnPropertyChanged));

        static TreeViewItemWithCheck()
        {
            // The subclass takes TreeViewItem's default style.
            var metadata = new FrameworkPropertyMetadata(typeof(TreeViewItem));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeViewItemWithCheck), metadata);
        }

        /// <summary>
        /// Writes the new value back as the current value of the same property. Since it equals the
        /// value just set, no second change is raised.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetCurrentValue(e.Property, e.NewValue);
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
