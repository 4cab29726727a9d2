/*
 * Gives WPF ToggleButton controls radio-like groups through attached properties. When one button
 * in a named group becomes checked, the others are set unchecked. Each button's IActionHandler
 * gets Do when its button becomes checked and Undo when it becomes unchecked. Setting the group
 * name hooks a button's Checked, Unchecked, Loaded and Unloaded events, while the handler property
 * only fills the registry. Three static dictionaries, keyed by group name and by button, are
 * shared by every button in the process, so equal group names anywhere form one group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DicomViewer.UserControls.Common
{
    public class ToggleButtonGroupSelector
    {
        /// <summary>
        /// Attached group name, null by default. Its change callback regroups the button and hooks
        /// its events.
        /// </summary>
        public static readonly DependencyProperty GroupNameProperty;
        /// <summary>
        /// Attached IActionHandler whose Do and Undo follow the button's checked state.
        /// </summary>
        public static readonly DependencyProperty ActionHandlerProperty;
        static ToggleButtonGroupSelector()
        {
            // Change callbacks run only when the effective value changes, so setting the same
            // value again does nothing.
            ToggleButtonGroupSelector.GroupNameProperty = DependencyProperty.RegisterAttached("GroupName", typeof(string), typeof(ToggleButtonGroupSelector), new PropertyMetadata(null, new PropertyChangedCallback(ToggleButtonGroupSelector.OnGroupNameChanged)));
            ToggleButtonGroupSelector.ActionHandlerProperty = DependencyProperty.RegisterAttached("ActionHandler", typeof(IActionHandler), typeof(ToggleButtonGroupSelector), new PropertyMetadata(null, new PropertyChangedCallback(ToggleButtonGroupSelector.OnActionHandlerChanged)));
            // Every method indexes these maps without null checks. The static constructor builds
            // them, and it runs before any attached property can be set.
            ToggleButtonGroupSelector.ToggleButtonGroups = new Dictionary<string, List<ToggleButton>>();
            ToggleButtonGroupSelector.ToogleButtons = new Dictionary<ToggleButton, string>();
            ToggleButtonGroupSelector.ActionHandlers = new Dictionary<ToggleButton, IActionHandler>();
        }



        /// <summary>
        /// Maps a group name to its buttons. Lists are emptied but never removed, so a name once
        /// used stays a key.
        /// </summary>
        private static Dictionary<string, List<ToggleButton>> ToggleButtonGroups { get; set; }
        /// <summary>
        /// Maps a button to the group it was added under. A button absent here checks without
        /// unchecking any others.
        /// </summary>
        private static Dictionary<ToggleButton, string> ToogleButtons { get; set; }
        /// <summary>
        /// Maps a button to its handler. An entry is set from the attached property on change and
        /// on Loaded, and removed on Unloaded or when the property becomes null.
        /// </summary>
        private static Dictionary<ToggleButton, IActionHandler> ActionHandlers { get; set; }

        /// <summary>
        /// Null names and null buttons are ignored. A button already in the list is not added
        /// again, and the reverse map is written only on an actual add, so repeated Loaded events
        /// leave one entry.
        /// </summary>
        private static void AddToogleButtonToGroup(string groupName, ToggleButton button)
        {
            if (button == null || groupName == null)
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
        /// Loaded re-registers a button and its handler that Unloaded removed, so buttons moved in
        /// and out of the visual tree stay grouped.
        /// </summary>
        private static void ToggleButtonOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Loaded is a direct routed event, so OriginalSource is the loaded button itself.
            ToggleButton toggleButton = routedEventArgs.OriginalSource as ToggleButton;
            ToggleButtonGroupSelector.AddToogleButtonToGroup(ToggleButtonGroupSelector.GetGroupName(toggleButton), toggleButton);
            IActionHandler actionHandler = ToggleButtonGroupSelector.GetActionHandler(toggleButton);
            // Only a non-null handler is stored. A null one leaves the map as it is.
            if (actionHandler != null)
            {
                ToggleButtonGroupSelector.ActionHandlers[toggleButton] = actionHandler;
            }
        }

        /// <summary>
        /// Removes the button from the registries so a later Checked in its group does not touch
        /// an unloaded button, and the static registries do not keep it alive.
        /// </summary>
        private static void ToogleButtonUnloaded(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleButton = e.OriginalSource as ToggleButton;
            if (toggleButton == null)
            {
                return;
            }
            // The handler is removed regardless of group, since a button can hold one without
            // being in any list.
            ToggleButtonGroupSelector.ActionHandlers.Remove(toggleButton);
            if (ToggleButtonGroupSelector.ToogleButtons.ContainsKey(toggleButton))
            {
                // The group comes from the reverse map, which names the list the button was
                // actually added to.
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
            // IsChecked is a nullable bool. Null, the indeterminate state, counts as not checked
            // and does nothing here.
            if (source.IsChecked.HasValue && source.IsChecked.Value)
            {
                // Unchecking the others raises their Unchecked events, so their Undo runs before
                // the new button's Do. An unloaded button is in no group and unchecks nothing.
                string groupName;
                if (ToggleButtonGroupSelector.ToogleButtons.TryGetValue(source, out groupName))
                {
                    // Direct indexing works because a name in the reverse map always has a list.
                    // Only siblings that were checked raise Unchecked, since setting false on one
                    // already false changes nothing.
                    foreach (ToggleButton current in from b in ToggleButtonGroupSelector.ToggleButtonGroups[groupName]
                                                     where !b.Equals(source)
                                                     select b)
                    {
                        current.IsChecked = new bool?(false);
                    }
                }
                // Do runs last, after every affected sibling's Undo.
                ToggleButtonGroupSelector.DoToggleButtonAction(source);
            }
        }

        private static void ToggleButtonUnchecked(object sender, RoutedEventArgs e)
        {
            // Unchecked fires only on a change to false, so moving to the indeterminate null state
            // calls no Undo.
            ToggleButton button = e.OriginalSource as ToggleButton;
            if (button == null)
            {
                return;
            }
            // Undo also runs when the user unchecks the button directly, not only when a sibling
            // becomes checked.
            ToggleButtonGroupSelector.UndoToggleButtonAction(button);
        }

        private static void DoToggleButtonAction(ToggleButton button)
        {
            // Buttons with no handler entry, whether never set or removed on Unloaded, are
            // skipped.
            if (button != null && ToggleButtonGroupSelector.ActionHandlers.ContainsKey(button) && ToggleButtonGroupSelector.ActionHandlers[button] != null)
            {
                ToggleButtonGroupSelector.ActionHandlers[button].Do();
            }
        }

        private static void UndoToggleButtonAction(ToggleButton button)
        {
            // These guards match DoToggleButtonAction, so Do and Undo run only while a handler is
            // registered for the button.
            if (button != null && ToggleButtonGroupSelector.ActionHandlers.ContainsKey(button) && ToggleButtonGroupSelector.ActionHandlers[button] != null)
            {
                ToggleButtonGroupSelector.ActionHandlers[button].Undo();
            }
        }

        /// <summary>
        /// A changed group name moves the button out of its old group. Handlers are detached
        /// before they are attached, so each event runs once however often the name changes.
        /// </summary>
        private static void OnGroupNameChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Other element types can carry the property but are not tracked.
            ToggleButton toggleButton = dependencyObject as ToggleButton;
            string newValue = dependencyPropertyChangedEventArgs.NewValue as string;
            if (toggleButton == null)
            {
                return;
            }

            string oldValue = dependencyPropertyChangedEventArgs.OldValue as string;
            // With a null new value the button leaves its old group and joins none, yet keeps its
            // hooks, so its handler still runs on check and uncheck.
            if (oldValue != null && ToggleButtonGroupSelector.ToggleButtonGroups.ContainsKey(oldValue))
            {
                ToggleButtonGroupSelector.ToggleButtonGroups[oldValue].Remove(toggleButton);
                ToggleButtonGroupSelector.ToogleButtons.Remove(toggleButton);
            }
            ToggleButtonGroupSelector.AddToogleButtonToGroup(newValue, toggleButton);
            toggleButton.Checked -= new RoutedEventHandler(ToggleButtonGroupSelector.ToggleButtonChecked);
            toggleButton.Unchecked -= new RoutedEventHandler(ToggleButtonGroupSelector.ToggleButtonUnchecked);
            toggleButton.Unloaded -= new RoutedEventHandler(ToggleButtonGroupSelector.ToogleButtonUnloaded);
            toggleButton.Loaded -= new RoutedEventHandler(ToggleButtonGroupSelector.ToggleButtonOnLoaded);
            toggleButton.Checked += new RoutedEventHandler(ToggleButtonGroupSelector.ToggleButtonChecked);
            toggleButton.Unchecked += new RoutedEventHandler(ToggleButtonGroupSelector.ToggleButtonUnchecked);
            toggleButton.Unloaded += new RoutedEventHandler(ToggleButtonGroupSelector.ToogleButtonUnloaded);
            toggleButton.Loaded += new RoutedEventHandler(ToggleButtonGroupSelector.ToggleButtonOnLoaded);
        }

        public static void SetGroupName(UIElement element, string value)
        {
            element.SetValue(ToggleButtonGroupSelector.GroupNameProperty, value);
        }
        /// <summary>
        /// Returns null for an element with no group. Loaded passes that on, and
        /// AddToogleButtonToGroup ignores it.
        /// </summary>
        public static string GetGroupName(UIElement element)
        {
            return (string)element.GetValue(ToggleButtonGroupSelector.GroupNameProperty);
        }

        /// <summary>
        /// Setting the handler back to null removes the old handler from the registry.
        /// </summary>
        private static void OnActionHandlerChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ToggleButton toggleButton = dependencyObject as ToggleButton;
            IActionHandler actionHandler = dependencyPropertyChangedEventArgs.NewValue as IActionHandler;
            // Only ToggleButton elements are registered. The handler acts only if a group name
            // change has hooked Checked and Unchecked.
            if (toggleButton != null && actionHandler != null)
            {
                ToggleButtonGroupSelector.ActionHandlers[toggleButton] = actionHandler;
            }
            else if (toggleButton != null)
            {
                ToggleButtonGroupSelector.ActionHandlers.Remove(toggleButton);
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
