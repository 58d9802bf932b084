using System.Runtime.Serialization;

namespace Dalrilor.WebDriver.Models
{
    /// <summary>
    /// Supported element location strategies
    /// </summary>
    public enum LocatorStrategy
    {
        /// <summary>
        /// Locate elements by their CSS class
        /// </summary>
        [EnumMember(Value = "class name")]
        ClassName,
        /// <summary>
        /// Locate elements via a CSS selector
        /// </summary>
        [EnumMember(Value = "css selector")]
        CssSelector,
        /// <summary>
        /// Locate elements by their element ID
        /// </summary>
        [EnumMember(Value = "id")]
        Id,
        /// <summary>
        /// Locate elements by their name attribute
        /// </summary>
        [EnumMember(Value = "name")]
        Name,
        /// <summary>
        /// Locate elements via the text of a anchor tag
        /// </summary>
        [EnumMember(Value = "link text")]
        LinkText,
        /// <summary>
        /// Locate elements via part of the text of an anchor tag
        /// </summary>
        [EnumMember(Value = "partial link text")]
        PartialLinkText,
        /// <summary>
        /// Locate elements via their tag name
        /// </summary>
        [EnumMember(Value = "tag name")]
        TagName,
        /// <summary>
        /// Locate elements via their XPath
        /// </summary>
        [EnumMember(Value = "xpath")]
        XPath,
        /// <summary>
        /// Locate elements via an IOS NSPredicate string
        /// </summary>        
        [EnumMember(Value = "predicate string")]
        PredicateString,
        /// <summary>
        /// Locate elements via an IOS XCTest class chain
        /// </summary>        
        [EnumMember(Value = "class chain")]
        ClassChain
    }
}
