/*
 * Builds two buttons in code. The picture button's image is bound to the ImageSource dependency
 * property. Each inner button marks its own Click handled and then raises this control's bubbling
 * Click or Expand event, so parents see only this control's events. OnClick is the hook through
 * which ExpandToggleButton adds its checked state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DicomViewer.UserControls.Common
{
    /// <summary>
    /// A toolbar button showing ImageSource, with a small arrow beside it: the picture raises
    /// Click, the arrow raises Expand.
    /// </summary>
    public class ExpandButton : UserControl, IExpandElement
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ExpandButton), new PropertyMetadata(null));

        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExpandButton));

        public static readonly RoutedEvent ExpandEvent =
            EventManager.RegisterRoutedEvent("Expand", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExpandButton));

        /// <summary>
        /// Protected so subclasses can change the picture button; ExpandToggleButton sets its
        /// background.
        /// </summary>
        protected readonly Button MainButton;

        public ExpandButton()
        {
            var image = new Image { Width = 24, Height = 24 };
            // The binding's Source is the control itself, so the picture shows without any
            // DataContext.
            image.SetBinding(Image.SourceProperty, new Binding("ImageSource") { Source = this });
            MainButton = new Button { Content = image, Padding = new Thickness(2) };
            MainButton.Click += (s, e) =>
            {
                // Handled stops the inner Button's own routed Click from reaching ancestors; only
                // ClickEvent, raised by OnClick, goes on.
                e.Handled = true;
                OnClick();
            };
            var arrow = new Button { Content = "▾", Width = 12, Padding = new Thickness(0) };
            arrow.Click += (s, e) =>
            {
                e.Handled = true;
                // The arrow raises Expand directly and never goes through OnClick, so overriding
                // OnClick leaves the arrow unchanged.
                RaiseEvent(new RoutedEventArgs(ExpandEvent, this));
            };
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(1) };
            panel.Children.Add(MainButton);
            panel.Children.Add(arrow);
            Content = panel;
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public event RoutedEventHandler Expand
        {
            add { AddHandler(ExpandEvent, value); }
            remove { RemoveHandler(ExpandEvent, value); }
        }

        /// <summary>
        /// Runs only for the picture button; subclasses that override it must call base to keep
        /// Click raised.
        /// </summary>
        protected virtual void OnClick()
        {
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
