/*
 * A user control that holds one ComboBox per item source, built afresh each time Sources changes,
 * and shows only the one whose position equals SelectedSourceIndex. Each generated combo takes its
 * display path and item template from the control's own properties, so setting these once applies
 * to every combo. Selection changes and drop-down closes from the child combos are raised again as
 * bubbling routed events on the control, which lets containers listen to one object rather than to
 * each combo.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

#endregion

namespace DicomViewer.UserControls
{
// ReSharper disable once RedundantExtendsListEntry
    public partial class CompositeComboBox : UserControl
    {
        /// <summary>
        /// Bubbling event whose args carry the removed and added items and the position of the
        /// combo that changed, so a handler can tell which source the selection came from.
        /// </summary>
        public static readonly RoutedEvent SourceSelectionChangedEvent =
            EventManager.RegisterRoutedEvent("SourceSelectionChanged", RoutingStrategy.Bubble,
                typeof (SourceSelectionChangedEventHandler), typeof (CompositeComboBox));

        /// <summary>
        /// Each inner enumerable becomes one ComboBox, in order; setting a new value rebuilds every
        /// combo through OnSourcesPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty SourcesProperty =
            DependencyProperty.Register("Sources", typeof (IEnumerable<IEnumerable>), typeof (CompositeComboBox),
                new PropertyMetadata(null, OnSourcesPropertyChanged));

        public static readonly DependencyProperty CustomItemTemplateProperty =
            DependencyProperty.Register("CustomItemTemplate", typeof (DataTemplate), typeof (CompositeComboBox),
                new PropertyMetadata(null));

        /// <summary>
        /// Registered without metadata, so it starts as null and the combos show each item's
        /// default text until a path is set.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof (string), typeof (CompositeComboBox));

        /// <summary>
        /// Defaults to 0, so the first combo shows. An index with no matching combo collapses them
        /// all: with three sources and a value of 5, every converter comparison fails.
        /// </summary>
        public static readonly DependencyProperty SelectedSourceIndexProperty =
            DependencyProperty.Register("SelectedSourceIndex", typeof (int), typeof (CompositeComboBox),
                new PropertyMetadata(0));

        public static readonly RoutedEvent ComboDropDownClosedEvent =
            EventManager.RegisterRoutedEvent("ComboDropDownClosed", RoutingStrategy.Bubble,
                typeof (RoutedEventHandler), typeof (CompositeComboBox));

        public CompositeComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Positions match the order of Sources because combos are added to Panel in that order.
        /// The as-cast gives null for a child that is not a ComboBox.
        /// </summary>
        public ComboBox this[int i]
        {
            get { return Panel.Children[i] as ComboBox; }
        }

        public event SourceSelectionChangedEventHandler SourceSelectionChanged
        {
            // ReSharper disable once ArrangeAccessorOwnerBody
            add { AddHandler(SourceSelectionChangedEvent, value); }
            // ReSharper disable once ArrangeAccessorOwnerBody
            remove { RemoveHandler(SourceSelectionChangedEvent, value); }
        }

        private static void OnSourcesPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var compositeComboBox = dependencyObject as CompositeComboBox;
            var sources = args.NewValue as IEnumerable<IEnumerable>;
            if (compositeComboBox != null)
            {
                // Clearing first means any new value, including null, removes the old combos; null
                // leaves the panel empty.
                compositeComboBox.Panel.Children.Clear();
                if (sources != null)
                {
                    // Materialising the sources gives each one a fixed index i, which the
                    // visibility binding below needs as its parameter.
                    var sourceArray = sources.ToArray();
                    for (var i = 0; i < sourceArray.Length; i++)
                    {
                        // Tag points back to the owning control, and SelectedIndex 0 preselects
                        // each source's first item.
                        var comboBox = new ComboBox
                        {
                            ItemsSource = sourceArray[i],
                            Tag = compositeComboBox,
                            SelectedIndex = 0
                        };
                        comboBox.DropDownClosed += compositeComboBox.OnComboDropDownClosed;
                        // The panel height is copied once at creation, so later changes to
                        // Panel.Height do not resize existing combos.
                        comboBox.Height = compositeComboBox.Panel.Height;
                        // TryFindResource gives null when no such style exists, and the combo then
                        // keeps its default look.
                        var resource = Application.Current.TryFindResource("ComboBoxStyle") as Style;
                        comboBox.Style = resource;
                        // Because this binding is TwoWay, changing DisplayMemberPath on a single
                        // combo writes back to the control and so reaches every combo.
                        var displayMemberPathBinding = new Binding
                        {
                            Source = compositeComboBox,
                            Path = new PropertyPath("DisplayMemberPath"),
                            Mode = BindingMode.TwoWay
                        };
                        BindingOperations.SetBinding(comboBox, ItemsControl.DisplayMemberPathProperty,
                            displayMemberPathBinding);

                        var itemTemplateBinding = new Binding
                        {
                            Source = compositeComboBox,
                            Path = new PropertyPath("CustomItemTemplate"),
                            Mode = BindingMode.TwoWay
                        };
                        BindingOperations.SetBinding(comboBox, ItemsControl.ItemTemplateProperty,
                            itemTemplateBinding);

                        // The loop index is stored as the converter parameter when the binding is
                        // built. For example, with SelectedSourceIndex 1, only the combo built at
                        // i = 1 is Visible and the rest are Collapsed.
                        var isComboVisibleBinding = new Binding
                        {
                            Source = compositeComboBox,
                            Path = new PropertyPath("SelectedSourceIndex"),
                            Mode = BindingMode.TwoWay,
                            Converter = new SelectedSourceIndexToVisibilityConverter(),
                            ConverterParameter = i
                        };
                        BindingOperations.SetBinding(comboBox, VisibilityProperty,
                            isComboVisibleBinding);
                        compositeComboBox.Panel.Children.Add(comboBox);
                    }
                }
            }
        }

        public IEnumerable<IEnumerable> Sources
        {
// ReSharper disable once ArrangeAccessorOwnerBody
            get { return (IEnumerable<IEnumerable>) GetValue(SourcesProperty); }
// ReSharper disable once ArrangeAccessorOwnerBody
            set { SetValue(SourcesProperty, value); }
        }

        public DataTemplate CustomItemTemplate
        {
// ReSharper disable once ArrangeAccessorOwnerBody
            get { return (DataTemplate) GetValue(CustomItemTemplateProperty); }
// ReSharper disable once ArrangeAccessorOwnerBody
            set { SetValue(CustomItemTemplateProperty, value); }
        }

        public string DisplayMemberPath
        {
// ReSharper disable once ArrangeAccessorOwnerBody
            get { return (string) GetValue(DisplayMemberPathProperty); }
// ReSharper disable once ArrangeAccessorOwnerBody
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public int SelectedSourceIndex
        {
// ReSharper disable once ArrangeAccessorOwnerBody
            get { return (int) GetValue(SelectedSourceIndexProperty); }
// ReSharper disable once ArrangeAccessorOwnerBody
            set { SetValue(SelectedSourceIndexProperty, value); }
        }

        /// <summary>
        /// Reports the combo's position among Panel's children. IndexOf gives -1 if the originating
        /// combo is not a direct child of Panel.
        /// </summary>
        private void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = e.OriginalSource as ComboBox;
            if (comboBox != null)
            {
                RaiseEvent(new SourceSelectionChangedEventArgs(SourceSelectionChangedEvent,
                    e.RemovedItems,
                    e.AddedItems,
                    Panel.Children.IndexOf(comboBox)));
            }
        }

        /// <summary>
        /// The combo that closed is passed as the event source, so listeners can read it from
        /// e.Source.
        /// </summary>
        private void OnComboDropDownClosed(object sender, EventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ComboDropDownClosedEvent, sender));
        }

        public event RoutedEventHandler ComboDropDownClosed
        {
            add { AddHandler(ComboDropDownClosedEvent, value); }
            remove { RemoveHandler(ComboDropDownClosedEvent, value); }
        }

        [ValueConversion(typeof (int), typeof (Visibility))]
        private class SelectedSourceIndexToVisibilityConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Both casts throw if the bound value or the parameter is not an int, since
                // unboxing needs the exact type.
                var selectedSourceIndex = (int) value;
                var thisSourceIndex = (int) parameter;
                return (selectedSourceIndex == thisSourceIndex) ?
                    Visibility.Visible :
                    Visibility.Collapsed;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Returning DoNothing means the TwoWay visibility binding never writes a value
                // back into SelectedSourceIndex.
                return Binding.DoNothing;
            }
        }
    }
}
