/*
 * Groups ExpandToggleButton instances by an attached group name, held in static registries. When
 * one button is clicked into the checked state, the others in its group are set unchecked and the
 * clicked button's IActionHandler.Do runs. Setting the group name hooks a button's Click, Loaded
 * and Unloaded events. Loaded re-registers the button and its handler, and Unloaded drops both.
 * Three static dictionaries are shared by every button in the process: group name to buttons,
 * button to group name, and button to handler. A button whose group name never changed from its
 * default null has no Click hook, so its handler never runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DicomViewer.UserControls.Common
{
    /// <summary>
    ///  ExpandToggleButtonGroupSelector
    /// </summary>
    public class ExpandToggleButtonGroupSelector
    {
        /// <summary>
        /// Attached string property, null by default, meaning no group. Its change callback moves
        /// the button between groups and hooks its events.
        /// </summary>
        public static readonly DependencyProperty ExpandGroupNameProperty;

        /// <summary>
        /// Attached IActionHandler whose Do runs when the button is clicked into the checked state.
        /// Its change callback keeps the handler registry in step with the property.
        /// </summary>
        public static readonly DependencyProperty ActionHandlerProperty;

        static ExpandToggleButtonGroupSelector()
        {
            // The property-changed callbacks fire only when the effective value changes, so
            // setting the same group name again does not repeat the move and re-hook.
            ExpandToggleButtonGroupSelector.ExpandGroupNameProperty = DependencyProperty.RegisterAttached("ExpandGroupName", typeof(string), typeof(ExpandToggleButtonGroupSelector), new PropertyMetadata(null, new PropertyChangedCallback(ExpandToggleButtonGroupSelector.OnGroupNameChanged)));
            ExpandToggleButtonGroupSelector.ActionHandlerProperty = DependencyProperty.RegisterAttached("ActionHandler", typeof(IActionHandler), typeof(ExpandToggleButtonGroupSelector), new PropertyMetadata(null, new PropertyChangedCallback(ExpandToggleButtonGroupSelector.OnActionHandlerChanged)));
            // The registries must exist before any button sets a property, because every method
            // indexes them directly without a null check.
            ExpandToggleButtonGroupSelector.ToggleButtonGroups = new Dictionary<string, List<ExpandToggleButton>>();
            ExpandToggleButtonGroupSelector.ToogleButtons = new Dictionary<ExpandToggleButton, string>();
            ExpandToggleButtonGroupSelector.ActionHandlers = new Dictionary<ExpandToggleButton, IActionHandler>();
        }


        /// <summary>
        /// 分组 Button集合
        /// </summary>
        private static Dictionary<string, List<ExpandToggleButton>> ToggleButtonGroups { get; set; }

        /// <summary>
        /// Reverse map from a button to the group it was added under. Click handling reads the
        /// group through it, so a button absent here unchecks no siblings.
        /// </summary>
        private static Dictionary<ExpandToggleButton, string> ToogleButtons { get; set; }


        /// <summary>
        /// Handler per button. It is filled from the attached property on change and on Loaded, and
        /// emptied on Unloaded or when the handler becomes null.
        /// </summary>
        private static Dictionary<ExpandToggleButton, IActionHandler> ActionHandlers { get; set; }

        /// <summary>
        /// Adds the button to the named group, creating the list on first use. A null name or
        /// button is ignored. A button already in the list is not added twice, so repeated Loaded
        /// events leave one entry, and the reverse map is written only when the add happens.
        /// </summary>
        private static void AddToogleButtonToGroup(string groupName, ExpandToggleButton button)
        {
            if (button == null || groupName == null)
            {
                return;
            }
            if (!ExpandToggleButtonGroupSelector.ToggleButtonGroups.ContainsKey(groupName))
            {
                ExpandToggleButtonGroupSelector.ToggleButtonGroups[groupName] = new List<ExpandToggleButton>();
            }
            if (!ExpandToggleButtonGroupSelector.ToggleButtonGroups[groupName].Contains(button))
            {
                ExpandToggleButtonGroupSelector.ToggleButtonGroups[groupName].Add(button);
                ExpandToggleButtonGroupSelector.ToogleButtons[button] = groupName;
            }
        }



        /// <summary>
        /// 添加到组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="routedEventArgs"></param>
        private static void ToggleButtonOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Loaded is a direct routed event, so OriginalSource is the button that loaded.
            // Re-reading both attached properties restores what Unloaded removed when the button
            // returns to the visual tree.
            var toggleButton = routedEventArgs.OriginalSource as ExpandToggleButton;
            ExpandToggleButtonGroupSelector.AddToogleButtonToGroup(ExpandToggleButtonGroupSelector.GetExpandGroupName(toggleButton), toggleButton);
            IActionHandler actionHandler = ExpandToggleButtonGroupSelector.GetActionHandler(toggleButton);
            if (actionHandler != null)
            {
                // A null handler is skipped here and leaves any existing entry untouched.
                ExpandToggleButtonGroupSelector.ActionHandlers[toggleButton] = actionHandler;
            }
        }

        /// <summary>
        /// 组移除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ToogleButtonUnloaded(object sender, RoutedEventArgs e)
        {
            ExpandToggleButton toggleButton = e.OriginalSource as ExpandToggleButton;
            if (toggleButton == null)
            {
                return;
            }
            // The handler is removed even for a button in no group, since a button can hold a
            // handler without belonging to any list.
            ExpandToggleButtonGroupSelector.ActionHandlers.Remove(toggleButton);
            if (ExpandToggleButtonGroupSelector.ToogleButtons.ContainsKey(toggleButton))
            {
                // The group is taken from the reverse map, which records the list the button was
                // actually added to.
                string key = ExpandToggleButtonGroupSelector.ToogleButtons[toggleButton];
                ExpandToggleButtonGroupSelector.ToogleButtons.Remove(toggleButton);
                if (ExpandToggleButtonGroupSelector.ToggleButtonGroups.ContainsKey(key) && ExpandToggleButtonGroupSelector.ToggleButtonGroups[key].Contains(toggleButton))
                {
                    ExpandToggleButtonGroupSelector.ToggleButtonGroups[key].Remove(toggleButton);
                }
            }
        }

        private static void ToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            ExpandToggleButton source = e.OriginalSource as ExpandToggleButton;
            if (source == null)
            {
                return;
            }
            // Only a click that leaves the button checked does anything. A click that leaves it
            // unchecked calls no handler.
            if (source.IsToggleChecked)
            {
                // Other buttons are only set unchecked; no handler is called for them. A button
                // whose group name was cleared is in no group and unchecks nothing.
                string groupName;
                if (ExpandToggleButtonGroupSelector.ToogleButtons.TryGetValue(source, out groupName))
                {
                    // The list is indexed directly: a name in the reverse map always has a list,
                    // because lists are created with the entry and never removed from
                    // ToggleButtonGroups.
                    foreach (ExpandToggleButton current in from b in ExpandToggleButtonGroupSelector.ToggleButtonGroups[groupName]
                                                           where !b.Equals(source)
                                                           select b)
                    {
                        current.IsToggleChecked = false;
                    }
                }
                // The action runs after the siblings are unchecked, and only for a button with a
                // registered handler.
                ExpandToggleButtonGroupSelector.DoToggleButtonAction(source);
            }
        }


        private static void DoToggleButtonAction(ExpandToggleButton button)
        {
            // The guards cover a button never given a handler, one whose entry Unloaded removed,
            // and a null entry.
            if (button != null && ExpandToggleButtonGroupSelector.ActionHandlers.ContainsKey(button) && ExpandToggleButtonGroupSelector.ActionHandlers[button] != null)
            {
                ExpandToggleButtonGroupSelector.ActionHandlers[button].Do();
            }
        }


        /// <summary>
        /// A changed group name moves the button out of its old group. Click, Loaded and Unloaded
        /// are detached before they are attached, so each runs once however often the name changes.
        /// </summary>
        private static void OnGroupNameChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The callback fires for any element the property is set on, but only
            // ExpandToggleButton instances are tracked.
            ExpandToggleButton toggleButton = dependencyObject as ExpandToggleButton;
            string newValue = dependencyPropertyChangedEventArgs.NewValue as string;
            if (toggleButton == null)
            {
                return;
            }

            string oldValue = dependencyPropertyChangedEventArgs.OldValue as string;
            // Leaving the old group before joining the new one keeps the button in at most one
            // list. With a null new value the button ends up in no group but keeps its hooks, so
            // clicks still run its handler.
            if (oldValue != null && ExpandToggleButtonGroupSelector.ToggleButtonGroups.ContainsKey(oldValue))
            {
                ExpandToggleButtonGroupSelector.ToggleButtonGroups[oldValue].Remove(toggleButton);
                ExpandToggleButtonGroupSelector.ToogleButtons.Remove(toggleButton);
            }
            ExpandToggleButtonGroupSelector.AddToogleButtonToGroup(newValue, toggleButton);
            toggleButton.Click -= new RoutedEventHandler(ExpandToggleButtonGroupSelector.ToggleButtonChecked);
            toggleButton.Unloaded -= new RoutedEventHandler(ExpandToggleButtonGroupSelector.ToogleButtonUnloaded);
            toggleButton.Loaded -= new RoutedEventHandler(ExpandToggleButtonGroupSelector.ToggleButtonOnLoaded);
            toggleButton.Click += new RoutedEventHandler(ExpandToggleButtonGroupSelector.ToggleButtonChecked);
            toggleButton.Unloaded += new RoutedEventHandler(ExpandToggleButtonGroupSelector.ToogleButtonUnloaded);
            toggleButton.Loaded += new RoutedEventHandler(ExpandToggleButtonGroupSelector.ToggleButtonOnLoaded);
        }



        public static void SetExpandGroupName(UIElement element, string value)
        {
            element.SetValue(ExpandToggleButtonGroupSelector.ExpandGroupNameProperty, value);
        }
        /// <summary>
        /// Returns null for an element with no group name. Loaded passes that to
        /// AddToogleButtonToGroup, which then ignores the button.
        /// </summary>
        public static string GetExpandGroupName(UIElement element)
        {
            return (string)element.GetValue(ExpandToggleButtonGroupSelector.ExpandGroupNameProperty);
        }


        /// <summary>
        /// A null new value removes the previous handler from the registry.
        /// </summary>
        private static void OnActionHandlerChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ExpandToggleButton toggleButton = dependencyObject as ExpandToggleButton;
            IActionHandler actionHandler = dependencyPropertyChangedEventArgs.NewValue as IActionHandler;
            // A handler is registered only on an ExpandToggleButton. It takes effect on click only
            // if a group name change has hooked Click.
            if (toggleButton != null && actionHandler != null)
            {
                ExpandToggleButtonGroupSelector.ActionHandlers[toggleButton] = actionHandler;
            }
            else if (toggleButton != null)
            {
                ExpandToggleButtonGroupSelector.ActionHandlers.Remove(toggleButton);
            }
        }

        public static void SetActionHandler(ExpandToggleButton element, IActionHandler value)
        {
            element.SetValue(ExpandToggleButtonGroupSelector.ActionHandlerProperty, value);
        }
        public static IActionHandler GetActionHandler(ExpandToggleButton element)
        {
            return (IActionHandler)element.GetValue(ExpandToggleButtonGroupSelector.ActionHandlerProperty);
        }
    }
}
