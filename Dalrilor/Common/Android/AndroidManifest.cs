/*
 * Reads an Android manifest from a stream through AndroidXmlReader, loads it into an XDocument and
 * copies manifest-level and application-level values into properties in one constructor pass.
 * Attribute lookups go through GetAttribute, which accepts both android-namespaced and unqualified
 * attributes. Package must be read before any name is expanded, because ExpandName qualifies short
 * class names with it. Instrumentation, permission and launcher-activity names all pass through
 * ExpandName. Launcher activities come from activity and activity-alias elements via the lazy
 * GetLauncherActivity query, which runs only when its results are listed.
 */
using AndroidXml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Dalrilor.Common.Android
{
    public class AndroidManifest
    {
        /// <summary>
        /// Namespace URI that GetAttribute and the uses-sdk lookups use to qualify android:
        /// attributes.
        /// </summary>
        public const string AndroidNs = "http://schemas.android.com/apk/res/android";

        public AndroidManifest(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Rewinds so a stream that was already read from is parsed from its start; a non-zero
            // position therefore needs a seekable stream.
            if (stream.Position != 0)
            {
                stream.Position = 0;
            }

            // MoveToContent positions the reader on the root element before XDocument.Load takes
            // it over.
            var reader = new AndroidXmlReader(stream);
            reader.MoveToContent();

            XDocument document = XDocument.Load(reader);

            // The manifest and application elements must both exist: GetAttribute dereferences the
            // element it is given, so a missing one throws NullReferenceException here.
            this.VersionName = GetAttribute(document.Element("manifest"), "versionName");
            this.Label = GetAttribute(document.Element("manifest").Element("application"), "label");
            this.Description = GetAttribute(document.Element("manifest").Element("application"), "description");
            this.Name = GetAttribute(document.Element("manifest").Element("application"), "name");
            this.Icon = GetAttribute(document.Element("manifest").Element("application"), "icon");
            this.Logo = GetAttribute(document.Element("manifest").Element("application"), "logo");

            var metadataElements = document.Element("manifest")?.Element("application")?.Elements("meta-data");
            this.Metadata = new Dictionary<string, string>();

            if (metadataElements != null)
            {
                XName nameXName = XName.Get("name", AndroidNs);
                XName valueXName = XName.Get("value", AndroidNs);

                foreach (var metadataElement in metadataElements)
                {
                    string name = (string)metadataElement.Attribute(nameXName);
                    string value = (string)metadataElement.Attribute(valueXName);

                    // Entries missing either attribute are skipped, and for a repeated name the
                    // first value is kept instead of Add throwing.
                    if (name != null && value != null && !this.Metadata.ContainsKey(name))
                    {
                        this.Metadata.Add(name, value);
                    }
                }
            }

            var versionCode = GetAttribute(document.Element("manifest"), "versionCode");
            // A missing versionCode gives 0; a present but non-numeric one makes int.Parse throw
            // FormatException.
            this.VersionCode = versionCode == null ? 0 : int.Parse(versionCode);
            // Read unqualified, unlike the other attributes, and required, since a missing package
            // attribute throws. It has to be set before the ExpandName calls below, which throw
            // InvalidOperationException while Package is null.
            this.Package = document.Element("manifest").Attribute("package").Value;

            var launcherActivities = GetLauncherActivity(document, "activity", "name");
            // For aliases the name comes from targetActivity, so an alias reports the activity it
            // opens.
            var aliasActivities = GetLauncherActivity(document, "activity-alias", "targetActivity");

            // ToList runs both lazy queries; Union drops entries that LauncherActivity's equality
            // treats as the same.
            this.MainActivities = launcherActivities.Union(aliasActivities).ToList();

            // With zero or several launchers, MainActivity stays null.
            if (this.MainActivities.Count == 1)
            {
                this.MainActivity = this.MainActivities.Single().Name;
            }

            this.Instrumentation = new Collection<InstrumentationNode>();
            foreach (var instrumentationElement in document.Element("manifest").Elements("instrumentation"))
            {
                // Instrumentation class names are expanded; targetPackage is kept as written.
                this.Instrumentation.Add(new InstrumentationNode
                {
                    Name = ExpandName(GetAttribute(instrumentationElement, "name")),
                    TargetPackage = GetAttribute(instrumentationElement, "targetPackage")
                });
            }

            this.UsesPermissions = new Collection<UsesPermission>();
            foreach (var usesPermissionElement in document.Element("manifest").Elements("uses-permission"))
            {
                // Permission names without a dot get the package prefix; maxSdkVersion stays a
                // string and is null when absent.
                this.UsesPermissions.Add(new UsesPermission()
                {
                    Name = ExpandName(GetAttribute(usesPermissionElement, "name")),
                    MaxSdkVersion = GetAttribute(usesPermissionElement, "maxSdkVersion"),
                });
            }

            var usesSdkElement = document.Element("manifest").Element("uses-sdk");

            if (usesSdkElement != null)
            {
                // The int? casts give null for an absent attribute and throw FormatException for a
                // non-integer one. Only the android-namespaced form is looked up here, with no
                // unqualified fallback.
                int? minSdkVersion = (int?)usesSdkElement.Attribute(XName.Get("minSdkVersion", AndroidNs));
                int? targetSdkVersion = (int?)usesSdkElement.Attribute(XName.Get("targetSdkVersion", AndroidNs));
                int? maxSdkVersion = (int?)usesSdkElement.Attribute(XName.Get("maxSdkVersion", AndroidNs));

                if (minSdkVersion.HasValue)
                {
                    this.MinSdkVersion = minSdkVersion.Value;
                }
                else
                {
                    this.MinSdkVersion = 1;
                }

                if (targetSdkVersion.HasValue)
                {
                    this.TargetSdkVersion = targetSdkVersion.Value;
                }
                else
                {
                    // The target defaults to the minimum; for example, minSdkVersion 16 with no
                    // target gives TargetSdkVersion 16.
                    this.TargetSdkVersion = this.MinSdkVersion;
                }

                if (maxSdkVersion.HasValue)
                {
                    this.MaxSdkVersion = maxSdkVersion.Value;
                }
                else
                {
                    // int.MaxValue stands for no upper bound.
                    this.MaxSdkVersion = int.MaxValue;
                }
            }
            else
            {
                // Without uses-sdk, the same defaults apply: minimum and target 1, with no
                // maximum.
                this.MinSdkVersion = 1;
                this.TargetSdkVersion = 1;
                this.MaxSdkVersion = int.MaxValue;
            }
        }

        public string Package { get; protected set; }

        public int VersionCode { get; set; }

        public string VersionName { get; set; }

        public string Description { get; set; }

        public string Label { get; set; }

        public string Icon { get; set; }

        public string Logo { get; set; }

        public string Name { get; set; }

        public Dictionary<string, string> Metadata { get; set; }

        public IReadOnlyList<LauncherActivity> MainActivities { get; protected set; }

        public string MainActivity { get; protected set; }

        public int MinSdkVersion { get; protected set; }

        public int TargetSdkVersion { get; protected set; }

        public int MaxSdkVersion { get; protected set; }

        public Collection<InstrumentationNode> Instrumentation { get; protected set; }

        public Collection<UsesPermission> UsesPermissions { get; protected set; }

        /// <summary>
        /// Qualifies a class name against Package. With Package p.q, ".Main" becomes p.q.Main and
        /// "Main" (no dot) also becomes p.q.Main. A dotted name such as a.b.Main, or null, comes
        /// back unchanged.
        /// </summary>
        protected string ExpandName(string value)
        {
            if (this.Package == null)
            {
                throw new InvalidOperationException();
            }

            if (value != null && value.StartsWith("."))
            {
                return this.Package + value;
            }
            else if (value != null && value.IndexOf('.') == -1)
            {
                return string.Format("{0}.{1}", this.Package, value);
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Maps the enabled attribute to a tri-state. Absent means true, and a value starting with
        /// @ is a resource reference that gives null. Anything else goes to bool.Parse, which
        /// throws unless the value is true or false, ignoring case.
        /// </summary>
        private static bool? ParseEnabled(string enabledValue)
        {
            if (enabledValue == null)
            {
                return true;
            }

            if (enabledValue.StartsWith("@"))
            {
                return null;
            }

            return bool.Parse(enabledValue);
        }

        /// <summary>
        /// Prefers the android-namespaced attribute and falls back to the unqualified one,
        /// returning null when neither exists.
        /// </summary>
        private static string GetAttribute(XElement element, string attribute)
        {
            XAttribute attr = element.Attribute(XName.Get(attribute, AndroidNs));
            attr = attr ?? element.Attribute(attribute);

            if (attr != null)
            {
                return attr.Value;
            }

            return null;
        }

        /// <summary>
        /// Builds a lazy query, so ExpandName and the parsing inside it run only when the result is
        /// enumerated, after Package is set.
        /// </summary>
        private IEnumerable<LauncherActivity> GetLauncherActivity(XDocument document, string elementName, string attributeName)
        {
            // An element qualifies when exactly one of its intent-filters has a LAUNCHER category,
            // compared ignoring case. SingleOrDefault throws if one intent-filter lists that
            // category twice. Elements whose enabled value parses to false are dropped, while
            // absent or @-reference values keep the element.
            return from activity
                   in document.Element("manifest").Element("application").Elements(elementName)
                   let intents
                   = from intent in activity.Elements("intent-filter")
                     let launcherElement = (from categoryElement in intent.Elements("category")
                                            let categoryName = GetAttribute(categoryElement, "name")
                                            where string.Equals(categoryName, "android.intent.category.LAUNCHER", StringComparison.OrdinalIgnoreCase)
                                            select categoryElement).SingleOrDefault()
                     where launcherElement != null
                     select intent
                   let enabledValue = GetAttribute(activity, "enabled")
                   where enabledValue == null
                      || enabledValue.StartsWith("@", StringComparison.OrdinalIgnoreCase)
                      || bool.Parse(GetAttribute(activity, "enabled"))
                   where intents.Count() == 1
                   select new LauncherActivity
                   {
                       // ResourceToken holds the raw @ reference exactly when Enabled is null, and
                       // is null otherwise.
                       Name = ExpandName(GetAttribute(activity, attributeName)),
                       Icon = GetAttribute(activity, "icon"),
                       Enabled = ParseEnabled(enabledValue),
                       ResourceToken = enabledValue != null && enabledValue.StartsWith("@") ? enabledValue : null
                   };
        }
    }
}
