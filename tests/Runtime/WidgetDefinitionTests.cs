/*
 * Tests how element locators become WidgetDefinition chains and back: the XPath and id strategies
 * build definitions, ToXPath writes them out again, and ToUIQuery renders a Calabash query with
 * property types taken from a WidgetClassFactory. The factory is loaded from two inline XML
 * documents, one declaring widget classes with their properties and base classes, the other
 * declaring search properties per class with a scope. Further tests cover which search properties
 * a class inherits and how a Widget picks its class from its list of class names.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Dalrilor.Automation.Calabash;
using Dalrilor.Runtime;
using Dalrilor.WebDriver.Models;
using Dalrilor.WebDriver.Strategies;
using Xunit;

namespace Dalrilor.WebDriver.Tests.Runtime
{
    public class WidgetDefinitionTests
    {
        /// <summary>
        /// android.widget.Button declares no properties itself and takes enabled and text from its
        /// base class android.view.View.
        /// </summary>
        private const string Classes =
            "<WidgetClasses>" +
            "<WidgetClass Name='android.view.View'>" +
            "<Property Name='enabled' Type='bool' HasGetter='true' HasSetter='false' OverridesParentProperty='false' />" +
            "<Property Name='text' Type='string' HasGetter='true' HasSetter='false' OverridesParentProperty='false' />" +
            "</WidgetClass>" +
            "<WidgetClass Name='android.widget.Button' BaseClass='android.view.View' />" +
            "</WidgetClasses>";

        /// <summary>
        /// View's id has Scope 1 and its tag Scope 0; the inheritance test expects only the Scope 1
        /// property to reach Button.
        /// </summary>
        private const string SearchProperties =
            "<SearchProperties>" +
            "<WidgetClass Name='android.view.View'><SearchProperty PropertyName='id' Scope='1' /><SearchProperty PropertyName='tag' Scope='0' /></WidgetClass>" +
            "<WidgetClass Name='android.widget.Button'><SearchProperty PropertyName='text' Scope='0' /></WidgetClass>" +
            "</SearchProperties>";

        /// <summary>
        /// Only the XPath and Id strategies are registered, so any other locator strategy is
        /// expected to be rejected.
        /// </summary>
        private static readonly StrategyFactory Strategies = new StrategyFactory(new IStrategy[] { new XPathStrategy(), new IdStrategy() });

        private static WidgetClassFactory LoadFactory()
        {
            var factory = new WidgetClassFactory();
            factory.Load(new MemoryStream(Encoding.UTF8.GetBytes(Classes)), new MemoryStream(Encoding.UTF8.GetBytes(SearchProperties)));
            return factory;
        }

        [Fact]
        public void XPath_BecomesAChainOfSteps_WithIgnoreVisibilityOnTheRoot()
        {
            // The last argument asks to ignore visibility, which is expected only on the root of
            // the resulting chain.
            var definition = Strategies.GetWidgetDefinition(LocatorStrategy.XPath, "//LinearLayout/Button[@text='OK'][3]", true);

            Assert.Equal("Button", definition.ClassName);
            Assert.Equal("OK", definition.Properties["text"]);
            // The XPath position [3] counts from 1 and is expected to become the 0-based Index
            // "2".
            Assert.Equal("2", definition.Properties["Index"]);
            Assert.Equal("LinearLayout", definition.Parent.ClassName);
            Assert.True(definition.Root().IgnoreVisibility);
            Assert.False(definition.IgnoreVisibility);
        }

        [Fact]
        public void ToXPath_ReadsBackThroughTheXPathStrategy()
        {
            // A "$" in the parent name and an apostrophe in the value check that ToXPath escapes
            // both and that the XPath strategy undoes the escaping.
            var definition = new WidgetDefinition("Button") { Parent = new WidgetDefinition("Outer$Inner") };
            definition.Properties.Add("text", "it's");

            string xpath = definition.ToXPath();
            var parsed = Strategies.GetWidgetDefinition(LocatorStrategy.XPath, "//" + xpath, false);

            // "$" is written as "..", the apostrophe as &apos;, and parent and child are joined by
            // "//".
            Assert.Equal("Outer..Inner//Button[@text='it&apos;s']", xpath);
            Assert.Equal("it's", parsed.Properties["text"]);
            Assert.Equal("Outer$Inner", parsed.Parent.ClassName);
            // An id locator gives a definition of any class, written "*", with a single id
            // property.
            Assert.Equal("*[@id='x']", Strategies.GetWidgetDefinition(LocatorStrategy.Id, "x", false).ToXPath());
        }

        [Fact]
        public void UnregisteredStrategy_IsRejected()
        {
            // CssSelector is a valid LocatorStrategy value, but no strategy for it is registered.
            Assert.Throws<ArgumentOutOfRangeException>(() => Strategies.GetWidgetDefinition(LocatorStrategy.CssSelector, ".Button", false));
        }

        [Fact]
        public void UIQuery_TypesPropertiesThroughTheInheritedWidgetClass()
        {
            var definition = Strategies.GetWidgetDefinition(LocatorStrategy.XPath, "//LinearLayout//Button[@enabled='true' and @text='OK'][2]", false);

            // "//" between the steps becomes "descendant", enabled is unquoted as a bool inherited
            // from View, text is quoted as a string, and [2] becomes index:1.
            string query = definition.ToUIQuery(Dialect.Calabash, LoadFactory());

            Assert.Equal("LinearLayout descendant Button enabled:true text:'OK' index:1", query);
        }

        [Fact]
        public void SearchProperties_AreInheritedOnlyWithDescendantsScope()
        {
            var factory = LoadFactory();

            var names = factory.GetWidgetClass("android.widget.Button").AllSearchPropertyDefinitions.Select(p => p.PropertyName);

            // Button's own text comes first, then the inherited id; tag, with Scope 0, is not
            // inherited.
            Assert.Equal(new[] { "text", "id" }, names);
            // The short name "View" is expected to resolve to android.view.View.
            Assert.Equal(new[] { "id", "tag" }, factory.GetWidgetClass("View").AllSearchPropertyDefinitions.Select(p => p.PropertyName));
        }

        [Fact]
        public void Widget_TakesTheClassOfTheFirstKnownNameInItsHierarchy()
        {
            var factory = LoadFactory();
            // The widget's own class name is unknown to the factory, so its class comes from the
            // next name in ClassNames.
            var widget = new Widget(factory) { ClassName = "com.example.FancyButton" };
            widget.ClassNames.Add("com.example.FancyButton");
            widget.ClassNames.Add("android.widget.Button");

            Assert.Equal("android.widget.Button", widget.Class.Name);
            // With no known name at all, Class is null rather than an error.
            Assert.Null(new Widget(factory) { ClassName = "com.example.Unknown" }.Class);
        }
    }
}
