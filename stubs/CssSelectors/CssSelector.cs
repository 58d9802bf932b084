// Stand-in for HtmlAgilityPack.CssSelectors.NetCore: the CSS selector parser, with only what this
// project calls (CssSelector.Parse, the parts' types and their Selector text).
using System;
using System.Collections.Generic;
using HtmlAgilityPack.CssSelectors.NetCore.Selectors;

namespace HtmlAgilityPack.CssSelectors.NetCore
{
    /// <summary>
    /// One part of a CSS selector: a simple selector (type, #id, .class, [attr], [attr=value]) or
    /// a combinator (descendant, child).
    /// </summary>
    public abstract class CssSelector
    {
        protected CssSelector(string selector)
        {
            this.Selector = selector;
        }

        /// <summary>
        /// Gets the text of this part without its marker, e.g. "foo" for ".foo".
        /// </summary>
        public string Selector { get; private set; }

        /// <summary>
        /// Splits a selector into its parts, in order; e.g. "div > .a" gives a type selector, a
        /// child combinator and a class selector.
        /// </summary>
        /// <exception cref="FormatException">The selector has a form that is not supported.</exception>
        public static IList<CssSelector> Parse(string selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            var result = new List<CssSelector>();
            string text = selector.Trim();
            int position = 0;

            while (position < text.Length)
            {
                char c = text[position];
                if (char.IsWhiteSpace(c) || c == '>')
                {
                    while (position < text.Length && char.IsWhiteSpace(text[position]))
                    {
                        position++;
                    }

                    bool child = position < text.Length && text[position] == '>';
                    if (child)
                    {
                        position++;
                        while (position < text.Length && char.IsWhiteSpace(text[position]))
                        {
                            position++;
                        }
                    }

                    if (result.Count == 0 || result[result.Count - 1] is Combinator || position == text.Length)
                    {
                        throw new FormatException($"A combinator needs a selector on both sides: '{selector}'.");
                    }

                    result.Add(child ? (CssSelector)new ChildCombinator() : new DescendantCombinator());
                }
                else if (c == '#')
                {
                    result.Add(new IdSelector(ReadName(text, ref position, 1, selector)));
                }
                else if (c == '.')
                {
                    result.Add(new ClassNameSelector(ReadName(text, ref position, 1, selector)));
                }
                else if (c == '*')
                {
                    position++;
                    result.Add(new TagNameSelector("*"));
                }
                else if (c == '[')
                {
                    int end = text.IndexOf(']', position);
                    if (end < 0)
                    {
                        throw new FormatException($"Unclosed attribute selector: '{selector}'.");
                    }

                    result.Add(new AttributeSelector(text.Substring(position + 1, end - position - 1).Trim()));
                    position = end + 1;
                }
                else
                {
                    result.Add(new TagNameSelector(ReadName(text, ref position, 0, selector)));
                }
            }

            return result;
        }

        /// <summary>
        /// Reads a name (letters, digits, '-' and '_') after a marker of <paramref name="skip"/>
        /// characters.
        /// </summary>
        private static string ReadName(string text, ref int position, int skip, string selector)
        {
            int start = position + skip;
            int end = start;
            while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '-' || text[end] == '_'))
            {
                end++;
            }

            if (end == start)
            {
                throw new FormatException($"Unsupported selector at position {position}: '{selector}'.");
            }

            position = end;
            return text.Substring(start, end - start);
        }
    }
}

namespace HtmlAgilityPack.CssSelectors.NetCore.Selectors
{
    /// <summary>A type selector such as "div", or "*" for any element.</summary>
    public class TagNameSelector : CssSelector
    {
        public TagNameSelector(string selector)
            : base(selector)
        {
        }
    }

    /// <summary>An id selector such as "#main".</summary>
    public class IdSelector : CssSelector
    {
        public IdSelector(string selector)
            : base(selector)
        {
        }
    }

    /// <summary>A class selector such as ".button".</summary>
    public class ClassNameSelector : CssSelector
    {
        public ClassNameSelector(string selector)
            : base(selector)
        {
        }
    }

    /// <summary>An attribute selector such as "[name]" or "[name=value]"; the text between the brackets.</summary>
    public class AttributeSelector : CssSelector
    {
        public AttributeSelector(string selector)
            : base(selector)
        {
        }
    }

    /// <summary>A combinator between two compound selectors.</summary>
    public abstract class Combinator : CssSelector
    {
        protected Combinator(string selector)
            : base(selector)
        {
        }
    }

    /// <summary>The descendant combinator (white space).</summary>
    public class DescendantCombinator : Combinator
    {
        public DescendantCombinator()
            : base(" ")
        {
        }
    }

    /// <summary>The child combinator ("&gt;").</summary>
    public class ChildCombinator : Combinator
    {
        public ChildCombinator()
            : base(">")
        {
        }
    }
}
