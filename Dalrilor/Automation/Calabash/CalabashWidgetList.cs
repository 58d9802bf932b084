/*
 * Collects Calabash widgets, links them into a parent and child tree by hash code, can hang a
 * synthetic Android activity node over the top-level widgets, and numbers every node reached from
 * a root by depth. AddRange builds the members from WidgetInformation. BuildHierarchy must run
 * once all widgets are in, because parents are looked up only among the current members.
 */
namespace Dalrilor.Automation.Calabash
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Dalrilor.Primitives;
    using Dalrilor.Runtime;
    using System.Numerics;

    internal class CalabashWidgetList : List<CalabashWidget>
    {
        public CalabashWidgetList()
        {
            // Starts empty, so every widget whose parent is absent counts as a root until class
            // names are added here.
            this.FilteredRootElements = new Collection<string>();
        }

        /// <summary>
        /// Class names, matched exactly, that RootElements leaves out; such widgets are neither
        /// placed under the injected activity nor given depths from the root walk.
        /// </summary>
        public Collection<string> FilteredRootElements
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to inject the invisible mobi.dalrilor.android.activity element between
        /// the dummy root element '<root>' and some of the actual root elements.
        /// </summary>
        public bool InjectActivity { get; set; }

        /// <summary>
        /// Gets or sets the activity name.
        /// </summary>
        public string ActivityName { get; set; }

        public IEnumerable<CalabashWidget> RootElements
        {
            get
            {
                // Re-evaluated on every read: a widget is a root when no member has a HashCode
                // equal to its ParentHashCode. Each check scans the whole list, so one read costs
                // time quadratic in the count.
                return this.Where(widget => !this.Any(p => p.HashCode == widget.ParentHashCode) && !this.FilteredRootElements.Contains(widget.ClassName));
            }
        }

        public void BuildHierarchy(WidgetClassFactory widgetClassFactory)
        {
            foreach (CalabashWidget widget in this)
            {
                // A widget whose parent is not in the list gets a null Parent and stays a root.
                widget.Parent = this.GetByHashCode(widget.ParentHashCode);

                if (widget.Parent != null)
                {
                    ((CalabashWidget)widget.Parent).Children.Add(widget);
                }
            }

            if (this.InjectActivity)
            {
                // The synthetic node has hash code 1 and parent hash code 0, so it becomes a root
                // once added, unless some member has hash code 0.
                CalabashWidget mobiDalrilorActivity = new CalabashWidget(
                    hashCode: 1,
                    parentHashCode: 0,
                    operatingSystem: MobileOperatingSystem.Android,
                    widgetClassFactory: widgetClassFactory);
                mobiDalrilorActivity.ClassName = "mobi.dalrilor.android.activity";
                mobiDalrilorActivity.Id = this.ActivityName;
                mobiDalrilorActivity.Properties.Add("Id", this.ActivityName);
                // Its properties are flagged as already loaded, so its Id entry is what it
                // reports.
                mobiDalrilorActivity.PropertiesLoaded = true;
                mobiDalrilorActivity.SearchPropertiesLoaded = true;

                // Roots are taken before the activity is added, so the activity does not adopt
                // itself; setting ParentHashCode to 1 means the moved widgets stop counting as
                // roots once the activity joins the list.
                foreach (CalabashWidget widget in this.RootElements)
                {
                    widget.Parent = mobiDalrilorActivity;
                    widget.ParentHashCode = mobiDalrilorActivity.HashCode;
                    mobiDalrilorActivity.Children.Add(widget);
                }

                this.Add(mobiDalrilorActivity);
            }

            // With injection, this normally leaves the activity as the only unfiltered root, so it
            // gets depth 0 and its former root children depth 1.
            foreach (CalabashWidget widget in this.RootElements)
            {
                widget.Depth = 0;

                this.PopulateDepth(widget);
            }
        }

        public CalabashWidget GetByHashCode(BigInteger hashCode)
        {
            // With duplicate hash codes the first member in list order wins; no match gives null.
            return this.Where(widget => widget.HashCode == hashCode).FirstOrDefault();
        }

        public void AddRange(IEnumerable<WidgetInformation> widgets, MobileOperatingSystem operatingSystem, WidgetClassFactory widgetClassFactory)
        {
            // Adds the converted widgets without copying any identifier properties.
            this.AddRange(widgets, operatingSystem, false, widgetClassFactory);
        }

        public void AddRange(IEnumerable<WidgetInformation> widgets, MobileOperatingSystem operatingSystem, bool copyProperties, WidgetClassFactory widgetClassFactory)
        {
            foreach (WidgetInformation widget in widgets)
            {
                CalabashWidget calabashWidget = CalabashWidget.From(widget, operatingSystem, widgetClassFactory);

                if (copyProperties)
                {
                    // Only non-empty identifiers are copied, so a null or empty Id leaves no Id
                    // entry.
                    if (!string.IsNullOrEmpty(widget.Id))
                    {
                        calabashWidget.Properties.Add("Id", widget.Id);
                    }

                    if (!string.IsNullOrEmpty(widget.ReactNativeId))
                    {
                        calabashWidget.Properties.Add("ReactNativeId", widget.ReactNativeId);
                    }

                    if (!string.IsNullOrEmpty(widget.ReactTestId))
                    {
                        calabashWidget.Properties.Add("ReactTestId", widget.ReactTestId);
                    }

                    // Marked loaded only when copying, so the copied identifiers stand as the
                    // widget's search properties.
                    calabashWidget.SearchPropertiesLoaded = true;
                }

                this.Add(calabashWidget);
            }
        }

        /// <summary>
        /// Walks depth-first from a node whose Depth is already set: a root at 0 gives its children
        /// 1 and grandchildren 2.
        /// </summary>
        private void PopulateDepth(IWidget widget)
        {
            foreach (IWidget child in widget.Children)
            {
                child.Depth = widget.Depth + 1;
                this.PopulateDepth(child);
            }
        }
    }
}
