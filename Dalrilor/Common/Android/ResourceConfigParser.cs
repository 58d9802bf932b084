/*
 * Turns a dash-separated Android resource qualifier string into a ResourceConfig by running a
 * fixed, ordered list of small parsers over its components. Each parser looks only at the
 * components not yet consumed, sets its fields on the shared result when the first one is
 * recognised, and reports how many components it used (0, 1 or 2). Parse advances by that count,
 * so qualifiers are only recognised in the order of the parser list. Enumerated qualifiers are
 * looked up in the tables of ResourceConfigFormatter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// Parses an Android resource config identifier to a <see cref="ResourceConfig"/> object.
    /// </summary>
    internal class ResourceConfigParser
    {
        /// <summary>
        /// Ordered pipeline filled once by the static constructor; each function takes the
        /// remaining components and the config being built, and returns how many components it
        /// consumed.
        /// </summary>
        private static List<Func<string[], ResourceConfig, int>> parsers;

        /// <summary>
        /// The order of these additions is the order qualifiers must appear in. Once a parser has
        /// been passed, its qualifier can no longer be matched, so "v21-en" sets PlatformVersion
        /// only if nothing earlier stops it, and "en" after it is never read.
        /// </summary>
        static ResourceConfigParser()
        {
            parsers = new List<Func<string[], ResourceConfig, int>>();
            parsers.Add(ParseMccMnc);
            parsers.Add(ParseLanguageRegion);
            parsers.Add(ParseLayoutDirection);
            parsers.Add(ParseSmallestWidth);
            parsers.Add(ParseAvailableWidth);
            parsers.Add(ParseAvailableHeight);
            parsers.Add(ParseScreenSize);
            parsers.Add(ParseScreenAspect);
            parsers.Add(ParseRoundScreen);
            parsers.Add(ParseScreenOrientation);
            parsers.Add(ParseUIMode);
            parsers.Add(ParseNightMode);
            parsers.Add(ParseScreenPixelDensity);
            parsers.Add(ParseTouchScreenType);
            parsers.Add(ParseKeyboardAvailability);
            parsers.Add(ParsePrimaryTextInputMethod);
            parsers.Add(ParseNavigationKeyAvailability);
            parsers.Add(ParsePrimaryNonTouchNavigationMethod);
            parsers.Add(ParsePlatformVersion);
        }

        /// <summary>
        /// Parses an Android resource config identifier to a <see cref="ResourceConfig"/> object.
        /// </summary>
        /// <param name="value">
        /// The value to parse.
        /// </param>
        /// <returns>
        /// A <see cref="ResourceConfig"/> object which represents the specified value.
        /// </returns>
        public static ResourceConfig Parse(string value)
        {
            // A null input gives null rather than an empty config; an empty or all-dash string
            // gives an empty config below.
            if (value == null)
            {
                return null;
            }

            var result = new ResourceConfig();

            // RemoveEmptyEntries makes "en--v21" behave like "en-v21".
            var components = value.Split(new[] {'-'}, StringSplitOptions.RemoveEmptyEntries);
            if (components.Length == 0)
            {
                return result;
            }

            int componentIndex = 0;
            // Every parser is tried once, in order. A parser returning 0 leaves the index
            // unchanged, so the same component is offered to the next parser.
            foreach (var parser in parsers)
            {
                // Each parser sees a fresh array starting at the first unconsumed component, so it
                // only ever indexes from 0.
                var parserComponents = components.Skip(componentIndex).ToArray();
                componentIndex += parser(parserComponents, result);
                // Stopping as soon as everything is consumed guarantees each parser gets at least
                // one element, which is why none of them check value.Length before reading
                // value[0].
                if (componentIndex >= components.Length)
                {
                    break;
                }
            }

            // Components that no parser recognised in sequence are silently left out of the
            // result.
            return result;
        }

        /// <summary>
        /// Example: "mcc310-mnc004" sets Mcc 310 and Mnc 4 and returns 2; "mcc310-en" sets only Mcc
        /// and returns 1, leaving "en" for the language parser.
        /// </summary>
        private static int ParseMccMnc(string[] value, ResourceConfig config)
        {
            if (!value[0].StartsWith("mcc"))
            {
                return 0;
            }

            // The text after "mcc" goes straight to ushort.Parse, so a component such as "mccx"
            // makes Parse throw rather than be skipped.
            config.Mcc = ushort.Parse(value[0].Substring(3));

            if (value.Length == 1 || !value[1].StartsWith("mnc"))
            {
                return 1;
            }

            config.Mnc = ushort.Parse(value[1].Substring(3));
            return 2;
        }

        /// <summary>
        /// The language must be exactly two letters; "en-rUS" sets Language "en" and Region "US",
        /// with the leading "r" removed.
        /// </summary>
        private static int ParseLanguageRegion(string[] value, ResourceConfig config)
        {
            if (value[0].Length != 2 || !value[0].All(c => char.IsLetter(c)))
            {
                return 0;
            }

            config.Language = value[0];

            // Any following component that starts with "r" is taken as the region.
            if (value.Length == 1 || !value[1].StartsWith("r"))
            {
                return 1;
            }

            config.Region = value[1].Substring(1);
            return 2;
        }

        /// <summary>
        /// This and the other table-driven parsers accept a component only if it equals one of the
        /// strings in the formatter's table, then store the key paired with that string.
        /// </summary>
        private static int ParseLayoutDirection(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.LayoutDirections.ContainsValue(value[0]))
            {
                return 0;
            }

            config.LayoutDirection = ResourceConfigFormatter.LayoutDirections.GetKeyForValueOrNull(value[0]);
            return 1;
        }

        /// <summary>
        /// Example: "sw600dp" has length 7, so the middle Skip(2).Take(3) is "600", all digits, and
        /// SmallestWidth becomes 600.
        /// </summary>
        private static int ParseSmallestWidth(string[] value, ResourceConfig config)
        {
            // The length check rejects "swdp", which has no digits between the prefix and the "dp"
            // suffix.
            if (!value[0].StartsWith("sw") || !value[0].EndsWith("dp") || value[0].Length <= 4 || !value[0].Skip(2).Take(value[0].Length - 4).All(c => char.IsDigit(c)))
            {
                return 0;
            }

            string width = value[0];
            width = width.Substring(2, width.Length - 4);
            config.SmallestWidth = int.Parse(width);
            return 1;
        }

        /// <summary>
        /// Example: "w720dp" has length 6; Skip(1).Take(3) and Substring(1, 3) both give "720".
        /// </summary>
        private static int ParseAvailableWidth(string[] value, ResourceConfig config)
        {
            if (!value[0].StartsWith("w") || !value[0].EndsWith("dp") || value[0].Length <= 3 || !value[0].Skip(1).Take(value[0].Length - 3).All(c => char.IsDigit(c)))
            {
                return 0;
            }

            string width = value[0];
            width = width.Substring(1, width.Length - 3);
            config.AvailableWidth = int.Parse(width);
            return 1;
        }

        /// <summary>
        /// Same shape as the width parser with an "h" prefix; "h480dp" gives AvailableHeight 480.
        /// </summary>
        private static int ParseAvailableHeight(string[] value, ResourceConfig config)
        {
            if (!value[0].StartsWith("h") || !value[0].EndsWith("dp") || value[0].Length <= 3 || !value[0].Skip(1).Take(value[0].Length - 3).All(c => char.IsDigit(c)))
            {
                return 0;
            }

            string height = value[0];
            height = height.Substring(1, height.Length - 3);
            config.AvailableHeight = int.Parse(height);
            return 1;
        }

        private static int ParseScreenSize(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.ScreenSizes.ContainsValue(value[0]))
            {
                return 0;
            }

            config.ScreenSize = ResourceConfigFormatter.ScreenSizes.GetKeyForValueOrNull(value[0]);
            return 1;
        }

        private static int ParseScreenAspect(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.ScreenAspects.ContainsValue(value[0]))
            {
                return 0;
            }

            config.ScreenAspect = ResourceConfigFormatter.ScreenAspects.GetKeyForValueOrNull(value[0]);
            return 1;
        }

        /// <summary>
        /// A recognised round-screen qualifier is consumed so parsing can continue, but nothing is
        /// stored on the config.
        /// </summary>
        private static int ParseRoundScreen(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.RoundScreens.ContainsValue(value[0]))
            {
                return 0;
            }

            return 1;
        }

        private static int ParseScreenOrientation(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.ScreenOrientations.ContainsValue(value[0]))
            {
                return 0;
            }

            config.ScreenOrientation = ResourceConfigFormatter.ScreenOrientations.GetKeyForValueOrNull(value[0]);
            return 1;
        }

        private static int ParseUIMode(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.UiModes.ContainsValue(value[0]))
            {
                return 0;
            }

            config.UIMode = ResourceConfigFormatter.UiModes.GetKeyForValueOrNull(value[0]);
            return 1;
        }

        private static int ParseNightMode(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.NightModes.ContainsValue(value[0]))
            {
                return 0;
            }

            config.NightMode = ResourceConfigFormatter.NightModes.GetKeyForValueOrNull(value[0]);
            return 1;
        }

        private static int ParseScreenPixelDensity(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.ScreenPixelDensities.ContainsValue(value[0]))
            {
                return 0;
            }

            config.ScreenPixelDensity = ResourceConfigFormatter.ScreenPixelDensities.GetKeyForValueOrNull(value[0]);
            return 1;
        }

        private static int ParseTouchScreenType(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.TouchScreenTypes.ContainsValue(value[0]))
            {
                return 0;
            }

            config.TouchScreenType = ResourceConfigFormatter.TouchScreenTypes.GetKeyForValueOrNull(value[0]);
            return 1;
        }

        private static int ParseKeyboardAvailability(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.KeyboardAvailabilities.ContainsValue(value[0]))
            {
                return 0;
            }

            config.KeyboardAvailability = ResourceConfigFormatter.KeyboardAvailabilities.GetKeyForValueOrNull(value[0]);
            return 1;
        }

        private static int ParsePrimaryTextInputMethod(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.PrimaryTextInputMethods.ContainsValue(value[0]))
            {
                return 0;
            }

            config.PrimaryTextInputMethod = ResourceConfigFormatter.PrimaryTextInputMethods.GetKeyForValueOrNull(value[0]);
            return 1;
        }

        private static int ParseNavigationKeyAvailability(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.NavigationKeyAvailabilities.ContainsValue(value[0]))
            {
                return 0;
            }

            config.NavigationKeyAvailability = ResourceConfigFormatter.NavigationKeyAvailabilities.GetKeyForValueOrNull(value[0]);
            return 1;
        }

        private static int ParsePrimaryNonTouchNavigationMethod(string[] value, ResourceConfig config)
        {
            if (!ResourceConfigFormatter.NonTouchNavigationMethods.ContainsValue(value[0]))
            {
                return 0;
            }

            config.NonTouchNavigationMethod = ResourceConfigFormatter.NonTouchNavigationMethods.GetKeyForValueOrNull(value[0]);
            return 1;
        }

        /// <summary>
        /// Last in the list, so a version qualifier is read only after all other recognised
        /// qualifiers.
        /// </summary>
        private static int ParsePlatformVersion(string[] value, ResourceConfig config)
        {
            if (!value[0].StartsWith("v"))
            {
                return 0;
            }

            // "v21" gives 21. A component like "v" or "vx" starts with "v" but makes int.Parse
            // throw.
            config.PlatformVersion = int.Parse(value[0].Substring(1));
            return 1;
        }
    }
}
