/*
 * Runs passes over a widget tree, reached through SelfAndDescendants of a root that must have no
 * parent. PopulateClassProperty asks the factory for each widget's class. FilterWidget collapses
 * chains of single-child group widgets, and its loop needs a non-null Class, so it changes nothing
 * until classes are set. CalculateIndices numbers siblings that would otherwise look alike.
 * CalculateSyntheticProperties fills synthetic values for one spied widget and for the widgets
 * that filtering recorded in its FilteredWidgets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrilor.Runtime.Spy;

namespace Dalrilor.Runtime
{
    public static class WidgetProcessor
    {
        public static void PopulateClassProperty(IWidget rootWidget, WidgetClassFactory factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }
            ValidateRootWidget(rootWidget);
            foreach (IWidget descendant in rootWidget.SelfAndDescendants)
            {
                descendant.Class = factory.GetWidgetClass(descendant);
            }
        }
        public static void CalculateIndices(IWidget rootWidget)
        {
            ValidateRootWidget(rootWidget);
            foreach (IWidget selfAndDescendant in rootWidget.SelfAndDescendants)
            {
                // Each widget numbers only its own children, so visiting every node covers every
                // sibling set in the tree.
                WidgetProcessor.CalculateChildIndices(selfAndDescendant);
            }
        }
        public static void CalculateSyntheticProperties(Dalrilor.Runtime.Spy.SpyArea area, WidgetClassFactory factory)
        {
            if (area == null)
            {
                throw new ArgumentNullException(nameof(area));
            }
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }
            // Nothing is computed when there is no widget, when its properties are already loaded
            // (group widgets made by FilterWidget are marked so), when its class is unknown, or
            // when the class is itself synthetic.
            if (area.Widget == null)
            {
                return;
            }
            IWidget widget = area.Widget;
            if (widget.PropertiesLoaded)
            {
                return;
            }
            if (widget.Class == null)
            {
                return;
            }
            if (widget.Class.IsSynthetic)
            {
                return;
            }
            // The widget's own values go into SyntheticProperties. Each filtered widget gets its
            // values written into its ordinary Properties, which are then merged into the widget.
            foreach (WidgetProperty syntheticProperty in factory.SyntheticProperties)
            {
                area.Widget.SyntheticProperties[syntheticProperty.Name] = factory.SyntheticPropertyFunctions[syntheticProperty.Name](area.Widget);
            }
            widget.FilteredWidgets.ToList<IWidget>().ForEach(delegate (IWidget fw)
            {
                foreach (WidgetProperty syntheticProperty in factory.SyntheticProperties)
                {
                    fw.Properties[syntheticProperty.Name] = factory.SyntheticPropertyFunctions[syntheticProperty.Name](fw);
                }
                // The widget's own values are kept; the filtered widget adds the names it lacks.
                foreach (KeyValuePair<string, object> property in fw.Properties)
                {
                    widget.Properties.TryAdd(property.Key, property.Value);
                }
            });
        }
        public static void FilterWidget(IWidget rootWidget, WidgetClassFactory widgetClassFactory)
        {
            if (widgetClassFactory == null)
            {
                throw new ArgumentNullException(nameof(widgetClassFactory));
            }
            ValidateRootWidget(rootWidget);
            WidgetProcessor.FilterWidgetInner(rootWidget, widgetClassFactory);
        }
        /// <summary>
        /// Indices are given only where siblings need telling apart. Children are grouped by
        /// ClassName, and within a class that has two or more children, by their search property
        /// values. Each group that still has two or more members is numbered 0, 1, 2 in Children
        /// order, which GroupBy keeps. For example, three Button children with search strings OK,
        /// OK and Cancel give the two OK buttons indices 0 and 1; the Cancel button keeps whatever
        /// Index it had.
        /// </summary>
        private static void CalculateChildIndices(IWidget widget)
        {
            using (IEnumerator<IGrouping<string, IWidget>> classGroups = (from c in widget.Children
                group c by c.ClassName).GetEnumerator())
            {
                while (classGroups.MoveNext())
                {
                    IGrouping<string, IWidget> classGroup = classGroups.Current;
                    if (classGroup.Count<IWidget>() > 1)
                    {
                        using (IEnumerator<IGrouping<string, IWidget>> searchGroups = (from w in classGroup
                            group w by w.GetSearchPropertyValuesString()).GetEnumerator())
                        {
                            while (searchGroups.MoveNext())
                            {
                                IGrouping<string, IWidget> searchGroup = searchGroups.Current;
                                if (searchGroup.Count<IWidget>() > 1)
                                {
                                    int index = 0;
                                    foreach (IWidget sibling in searchGroup)
                                    {
                                        sibling.Index = index;
                                        index++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        private static void FilterWidgetInner(IWidget widget, WidgetClassFactory widgetClassFactory)
        {
            // The loop runs while this widget is a group whose only child is also a group with
            // children of its own. Each pass lifts that child's children up one level. If A
            // already has the group class name, the chain A, B, C, with C holding x and y,
            // collapses in two passes: first C moves up under A, then x and y do. A ends with B
            // and C in FilteredWidgets and with C's rectangle.
            while (widget.Class != null && widget.Class.IsGroup && widget.Children.Count == 1 && widget.Children[0].Class != null)
            {
                if (!widget.Children[0].Class.IsGroup)
                {
                    break;
                }
                if (widget.Children[0].Children.Count <= 0)
                {
                    break;
                }
                // A widget whose class is not the synthetic group is first replaced in its
                // parent's list by a new "mobi.dalrilor.group" widget. The new widget takes over
                // its rectangle, index and children, and records the original in FilteredWidgets.
                // This needs a parent, so a root is collapsed in place instead.
                if (widget.ClassName != "mobi.dalrilor.group" && widget.Parent != null)
                {
                    int index = widget.Parent.Children.IndexOf(widget);
                    Widget groupWidget = new Widget(widgetClassFactory);
                    groupWidget.ClassName = "mobi.dalrilor.group";
                    groupWidget.Class = widgetClassFactory.GetWidgetClass(groupWidget.ClassName);
                    groupWidget.FilteredWidgets.Add(widget);
                    groupWidget.PropertiesLoaded = true;
                    groupWidget.Rectangle = widget.Rectangle;
                    foreach (IWidget widgetChild in widget.Children)
                    {
                        groupWidget.Children.Add(widgetChild);
                    }
                    groupWidget.Index = widget.Index;
                    groupWidget.Parent = widget.Parent;
                    widget.Parent.Children[index] = groupWidget;
                    // From here the new group widget is the one being collapsed. Its ClassName is
                    // the group name, so this replacement happens at most once per chain.
                    widget = groupWidget;
                }
                IWidget child = widget.Children[0];
                widget.FilteredWidgets.Add(child);
                foreach (IWidget grandchild in child.Children)
                {
                    widget.Children.Add(grandchild);
                    grandchild.Parent = widget;
                }
                widget.Rectangle = child.Rectangle;
                // The lifted grandchildren were appended after the child at index 0, so removing
                // the child last leaves them as the only children, in their original order.
                widget.Children.Remove(child);
            }
            // Children are visited by index after the loop, so nodes lifted into this widget are
            // filtered again as its children.
            for (int i = 0; i < widget.Children.Count; i++)
            {
                WidgetProcessor.FilterWidgetInner(widget.Children[i], widgetClassFactory);
            }
        }
        /// <summary>
        /// Every public pass needs a non-null root with no parent; a widget that has a parent is
        /// rejected with ArgumentOutOfRangeException.
        /// </summary>
        private static void ValidateRootWidget(IWidget rootWidget)
        {
            if (rootWidget == null)
            {
                throw new ArgumentNullException(nameof(rootWidget));
            }
            if (rootWidget.Parent != null)
            {
                throw new ArgumentOutOfRangeException(nameof(rootWidget));
            }
        }
    }
}
