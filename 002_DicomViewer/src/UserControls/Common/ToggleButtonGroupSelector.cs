using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DicomViewer.UserControls.Common
{
    /// <summary>
    /// Keeps toggle buttons sharing a GroupName mutually exclusive: checking one unchecks the
    /// others, and each button's IActionHandler gets Do on check and Undo on uncheck.
    /// </summary>
    public class ToggleButtonGroupSelector
    {
        public static readonly DependencyProperty GroupNameProperty;
        public static readonly DependencyProperty ActionHandlerProperty;
        static ToggleButtonGroupSelector()
        {
            ToggleButtonGroupSelector.GroupNameProperty = DependencyProperty.RegisterAttached("GroupName", typeof(string), typeof(ToggleButtonGroupSelector), new PropertyMetadata(null, new PropertyChangedCallback(ToggleButtonGroupSelector.OnGroupNameChanged)));
            ToggleButtonGroupSelector.ActionHandlerProperty = DependencyProperty.RegisterAttached("ActionHandler", typeof(IActionHandler), typeof(ToggleButtonGroupSelector), new PropertyMetadata(null, new PropertyChangedCallback(ToggleButtonGroupSelector.OnActionHandlerChanged)));
            // Registries are static and shared by every window, keyed by button instance.
            ToggleButtonGroupSelector.ToggleButtonGroups = new Dictionary<string, List<ToggleButton>>();
            ToggleButtonGroupSelector.ToogleButtons = new Dictionary<ToggleButton, string>();
            ToggleButtonGroupSelector.ActionHandlers = new Dictionary<ToggleButton, IActionHandler>();
        }



        private static Dictionary<string, List<ToggleButton>> ToggleButtonGroups { get; set; }
        private static Dictionary<ToggleButton, string> ToogleButtons { get; set; }
        private static Dictionary<ToggleButton, IActionHandler> ActionHandlers { get; set; }

        /// <summary>
        /// A button is listed at most once per group; ToogleButtons remembers its group for removal
        /// on unload.
        /// </summary>
        private static void AddToogleButtonToGroup(string groupName, ToggleButton button)
        {
            if (button == null)
            {
                return;
            }
            if (!ToggleButtonGroupSelector.ToggleButtonGroups.ContainsKey(groupName))
            {
                ToggleButtonGroupSelector.ToggleButtonGroups[groupName] = new List<ToggleButton>();
            }
            if (!ToggleButtonGroupSelector.ToggleButtonGroups[groupName].Contains(button))
            {
                ToggleButtonGroupSelector.ToggleButtonGroups[groupName].Add(button);
                ToggleButtonGroupSelector.ToogleButtons[button] = groupName;
            }
        }



        /// <summary>
        /// Loaded re-registers a button that Unloaded removed, so buttons moved in and out of the
        /// visual tree stay grouped.
        /// </summary>
        private static void ToggleButtonOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            ToggleButton toggleButton = routedEventArgs.OriginalSource as ToggleButton;
            ToggleButtonGroupSelector.AddToogleButtonToGroup(ToggleButtonGroupSelector.GetGroupName(toggleButton), toggleButton);
        }

        /// <summary>
        /// Removes the button from both registries so a later Checked in its group does not touch
        /// an unloaded button.
        /// </summary>
        private static void ToogleButtonUnloaded(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleButton = e.OriginalSource as ToggleButton;
            if (toggleButton == null)
            {
                return;
            }
            if (ToggleButtonGroupSelector.ToogleButtons.ContainsKey(toggleButton))
            {
                string key = ToggleButtonGroupSelector.ToogleButtons[toggleButton];
                ToggleButtonGroupSelector.ToogleButtons.Remove(toggleButton);
                if (ToggleButtonGroupSelector.ToggleButtonGroups.ContainsKey(key) && ToggleButtonGroupSelector.ToggleButtonGroups[key].Contains(toggleButton))
                {
                    ToggleButtonGroupSelector.ToggleButtonGroups[key].Remove(toggleButton);
                }
            }
        }

        private static void ToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            ToggleButton source = e.OriginalSource as ToggleButton;
            if (source == null)
            {
                return;
            }
            if (source.IsChecked.HasValue && source.IsChecked.Value)
            {
                // Unchecking the others raises their Unchecked events, so their Undo runs before
                // the new button's Do.
                foreach (ToggleButton current in from b in ToggleButtonGroupSelector.ToggleButtonGroups[ToggleButtonGroupSelector.ToogleButtons[source]]
                                                 where !b.Equals(source)
                                                 select b)
                {
                    current.IsChecked = new bool?(false);
                }
                ToggleButtonGroupSelector.DoToggleButtonAction(source);
            }
        }

        private static void ToggleButtonUnchecked(object sender, RoutedEventArgs e)
        {
            ToggleButton button = e.OriginalSource as ToggleButton;
            if (button == null)
            {
                return;
            }
            ToggleButtonGroupSelector.UndoToggleButtonAction(button);
        }

        private static void DoToggleButtonAction(ToggleButton button)
        {
            if (button != null && ToggleButtonGroupSelector.ActionHandlers.ContainsKey(button) && ToggleButtonGroupSelector.ActionHandlers[button] != null)
            {
                ToggleButtonGroupSelector.ActionHandlers[button].Do();
            }
        }

        private static void UndoToggleButtonAction(ToggleButton button)
        {
            if (button != null && ToggleButtonGroupSelector.ActionHandlers.ContainsKey(button) && ToggleButtonGroupSelector.ActionHandlers[button] != null)
            {
                ToggleButtonGroupSelector.ActionHandlers[button].Undo();
            }
        }

        /// <summary>
        /// Handlers are attached every time the group name changes, so a second change adds them
        /// again and each event then runs once per attachment.
        /// </summary>
        private static void OnGroupNameChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ToggleButton toggleButton = dependencyObject as ToggleButton;
            string newValue = dependencyPropertyChangedEventArgs.NewValue as string;
            if (toggleButton == null)
            {
                return;
            }

            ToggleButtonGroupSelector.AddToogleButtonToGroup(newValue, toggleButton);
            toggleButton.Checked += new RoutedEventHandler(ToggleButtonGroupSelector.ToggleButtonChecked);
            toggleButton.Unchecked += new RoutedEventHandler(ToggleButtonGroupSelector.ToggleButtonUnchecked);
            toggleButton.Unloaded += new RoutedEventHandler(ToggleButtonGroupSelector.ToogleButtonUnloaded);
            toggleButton.Loaded += new RoutedEventHandler(ToggleButtonGroupSelector.ToggleButtonOnLoaded);
        }

        public static void SetGroupName(UIElement element, string value)
        {
            element.SetValue(ToggleButtonGroupSelector.GroupNameProperty, value);
        }
        public static string GetGroupName(UIElement element)
        {
            return (string)element.GetValue(ToggleButtonGroupSelector.GroupNameProperty);
        }

        /// <summary>
        /// Setting the handler back to null leaves the old handler in the registry.
        /// </summary>
        private static void OnActionHandlerChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ToggleButton toggleButton = dependencyObject as ToggleButton;
            IActionHandler actionHandler = dependencyPropertyChangedEventArgs.NewValue as IActionHandler;
            if (toggleButton != null && actionHandler != null)
            {
                ToggleButtonGroupSelector.ActionHandlers[toggleButton] = actionHandler;
            }
        }

        public static void SetActionHandler(ToggleButton element, IActionHandler value)
        {
            element.SetValue(ToggleButtonGroupSelector.ActionHandlerProperty, value);
        }
        public static IActionHandler GetActionHandler(ToggleButton element)
        {
            return (IActionHandler)element.GetValue(ToggleButtonGroupSelector.ActionHandlerProperty);
        }
    }
}
