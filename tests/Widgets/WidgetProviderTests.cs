/*
 * Loads the Android, iOS, HTML and group widget providers into one WidgetClassFactory and checks
 * the classes they register. The checks cover base classes, typed properties with getters and
 * setters, synthetic group classes, short-name lookup, and which search properties a class
 * inherits.
 */
using System.Linq;
using Dalrilor.Runtime;
using Dalrilor.Widgets;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Widgets
{
    public class WidgetProviderTests
    {
        /// <summary>
        /// Each test builds a new factory, so no test sees classes loaded by another.
        /// </summary>
        private static WidgetClassFactory LoadAll()
        {
            WidgetClassFactory factory = new WidgetClassFactory();
            new AndroidWidgetProvider().Load(factory);
            new iOSWidgetProvider().Load(factory);
            new HtmlWidgetProvider().Load(factory);
            new GroupWidgetProvider().Load(factory);
            return factory;
        }

        [Fact]
        public void TheProvidersLoadTheEmbeddedClassesWithTheirBaseClassesAndProperties()
        {
            WidgetClassFactory factory = LoadAll();

            WidgetClass textView = factory.GetWidgetClass("android.widget.TextView");
            // The class is linked to its base class object, not only to a base class name.
            Assert.Equal("android.view.View", textView.BaseClass.Name);
            Assert.Equal(typeof(bool), textView.GetWidgetProperty("focused").Type);
            Assert.Equal("getText", textView.GetWidgetProperty("text").Getter);
            Assert.Equal("setText:", factory.GetWidgetClass("UITextField").GetWidgetProperty("text").Setter);
            Assert.Equal("UIView", factory.GetWidgetClass("WKWebView").BaseClass.Name);
            Assert.Equal("textContent", factory.GetWidgetClass("A").GetWidgetProperty("textContent").Getter);

            WidgetClass group = factory.GetWidgetClass("mobi.dalrilor.group");
            Assert.True(group.IsGroup && group.IsSynthetic);
            Assert.True(factory.GetWidgetClass("mobi.dalrilor.android.activity").IsSynthetic);
        }

        [Fact]
        public void AShortNameFindsTheClassTheCalabashQueryIsTypedAgainst()
        {
            WidgetClassFactory factory = LoadAll();

            // A name without a namespace finds the fully qualified Android class; a name that is
            // already complete finds itself.
            Assert.Equal("android.view.View", factory.GetWidgetClass("View").Name);
            Assert.Equal("UIView", factory.GetWidgetClass("UIView").Name);
            // Everything up to the last dot is dropped.
            Assert.Equal("JellyBeanContentView", factory.GetClassNameWithoutNamespace("org.chromium.content.browser.JellyBeanContentView"));
            // An unknown class gives null rather than an exception.
            Assert.Null(factory.GetWidgetClass("android.widget.Unknown"));
        }

        [Fact]
        public void SearchPropertiesOfTheBaseClassReachItsSubclassesOnlyWhenDeclaredForDescendants()
        {
            WidgetClassFactory factory = LoadAll();

            // WebView lists exactly these three, in this order.
            Assert.Equal(
                new[] { "Id", "ReactNativeId", "ReactTestId" },
                factory.GetWidgetClass("android.webkit.WebView").AllSearchPropertyDefinitions.Select(p => p.PropertyName));
            // The activity class's one search property applies only to itself.
            Assert.Equal(SearchPropertyScope.Self, factory.GetWidgetClass("mobi.dalrilor.android.activity").AllSearchPropertyDefinitions.Single().Scope);
            Assert.Equal(new[] { "id", "textContent" }, factory.GetWidgetClass("A").AllSearchPropertyDefinitions.Select(p => p.PropertyName));
            // The group class has no search properties at all.
            Assert.Empty(factory.GetWidgetClass("mobi.dalrilor.group").AllSearchPropertyDefinitions);
        }
    }
}
