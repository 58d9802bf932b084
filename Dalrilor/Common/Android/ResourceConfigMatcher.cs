using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// Provides methods to find the best match for a <see cref="ResourceConfig"/> in a collection
    /// of <see cref="ResourceConfig"/> instances.
    /// </summary>
    internal static class ResourceConfigMatcher
    {
        /// <summary>
        /// Find the best matching <see cref="ResourceConfig"/> in a collection of <see cref="ResourceConfig"/>
        /// instances.
        /// </summary>
        /// <param name="deviceConfiguration">
        /// The <see cref="ResourceConfig"/> for which to find the best matching <see cref="ResourceConfig"/>.
        /// </param>
        /// <param name="availableConfigurations">
        /// A collection of <see cref="ResourceConfig"/> from which to choose the best match.
        /// </param>
        /// <returns>
        /// The best matching configuration.
        /// </returns>
        public static ResourceConfig Match(
           ResourceConfig deviceConfiguration,
           IEnumerable<ResourceConfig> availableConfigurations)
        {
            // The device configuration is read by every qualifier check below, so a null value is
            // rejected before any candidate is examined.
            if (deviceConfiguration is null)
            {
                throw new ArgumentNullException(nameof(deviceConfiguration));
            }

            if (availableConfigurations is null)
            {
                throw new ArgumentNullException(nameof(availableConfigurations));
            }

            // Count() enumerates the sequence once here, and SelectNonContradicting enumerates it
            // again, so a lazy source is evaluated twice. An empty collection is rejected because
            // there would be nothing to return.
            if (availableConfigurations.Count() == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(availableConfigurations));
            }

            // This drops every candidate that states a qualifier value different from the
            // device's. Candidates that leave a qualifier unset are kept, because an unset value
            // never contradicts.
            List<ResourceConfig> candidates = SelectNonContradicting(deviceConfiguration, availableConfigurations).ToList();

            // The order of this list is the priority order. Each qualifier narrows the set left by
            // the ones before it, so moving an entry changes which candidate wins when candidates
            // differ in several qualifiers.
            var qualifierlist = new List<QualifierEvaluator>()
            {
                new QualifierEvaluator { Name = "Mcc", Evaluator = candidate => Matches(deviceConfiguration.Mcc, candidate.Mcc) },
                new QualifierEvaluator { Name = "Mnc", Evaluator = candidate => Matches(deviceConfiguration.Mnc, candidate.Mnc) },
                new QualifierEvaluator { Name = "Language", Evaluator = candidate => Matches(deviceConfiguration.Language, candidate.Language) },
                new QualifierEvaluator { Name = "Region", Evaluator = candidate => Matches(deviceConfiguration.Region, candidate.Region) },
                new QualifierEvaluator { Name = "SmallestWidth", Evaluator = candidate => MatchesConfigurationMinimum(deviceConfiguration.SmallestWidth, candidate.SmallestWidth) },
                new QualifierEvaluator { Name = "AvailableWidth", Evaluator = candidate => MatchesConfigurationMinimum(deviceConfiguration.AvailableWidth, candidate.AvailableWidth) },
                new QualifierEvaluator { Name = "AvailableHeight", Evaluator = candidate => MatchesConfigurationMinimum(deviceConfiguration.AvailableHeight, candidate.AvailableHeight) },
                new QualifierEvaluator { Name = "ScreenSize", Evaluator = candidate => Matches(deviceConfiguration.ScreenSize, candidate.ScreenSize, ScreenSize.Any) },
                new QualifierEvaluator { Name = "ScreenAspect", Evaluator = candidate => Matches(deviceConfiguration.ScreenAspect, candidate.ScreenAspect, ScreenAspect.Any) },
                new QualifierEvaluator { Name = "ScreenOrientation", Evaluator = candidate => Matches(deviceConfiguration.ScreenOrientation, candidate.ScreenOrientation, ScreenOrientation.Any) },
                new QualifierEvaluator { Name = "NightMode", Evaluator = candidate => Matches(deviceConfiguration.NightMode, candidate.NightMode, NightMode.Any) },
                new QualifierEvaluator { Name = "ScreenPixelDensity", Evaluator = candidate => Matches(deviceConfiguration.ScreenPixelDensity, candidate.ScreenPixelDensity, ScreenPixelDensity.Any) },
                new QualifierEvaluator { Name = "TouchScreenType", Evaluator = candidate => Matches(deviceConfiguration.TouchScreenType, candidate.TouchScreenType, TouchScreenType.Any) },
                new QualifierEvaluator { Name = "PrimaryTextInputMethod", Evaluator = candidate => Matches(deviceConfiguration.PrimaryTextInputMethod, candidate.PrimaryTextInputMethod, PrimaryTextInputMethod.Any) },
                new QualifierEvaluator { Name = "NavigationKeyAvailability", Evaluator = candidate => Matches(deviceConfiguration.NavigationKeyAvailability, candidate.NavigationKeyAvailability, NavigationKeyAvailability.Any) },
                new QualifierEvaluator { Name = "NonTouchNavigationMethod", Evaluator = candidate => Matches(deviceConfiguration.NonTouchNavigationMethod, candidate.NonTouchNavigationMethod, NonTouchNavigationMethod.Any) },
                new QualifierEvaluator { Name = "PlatformVersion", Evaluator = candidate => MatchesConfigurationMinimum(deviceConfiguration.PlatformVersion, candidate.PlatformVersion) },
            };

            // The candidates are narrowed one qualifier at a time. For example, with a device of
            // "en-rUS" and candidates "en", "en-rUS" and "fr", the "fr" candidate was already
            // removed as contradicting. Language keeps "en" and "en-rUS", and Region then keeps
            // only "en-rUS".
            foreach (QualifierEvaluator evaluator in qualifierlist)
            {
                // SelectMatching returns the previous set unchanged when no candidate matches this
                // qualifier. A qualifier that no candidate specifies therefore never empties the
                // set.
                candidates = SelectMatching(deviceConfiguration, candidates, evaluator.Evaluator).ToList();

                // The loop stops as soon as one candidate remains, so later qualifiers are never
                // evaluated for it.
                if (candidates.Count == 1)
                {
                    return candidates.Single();
                }
            }

            // Cannot select a single candidate that best matches the device configuration.
            // Use the candidate with the highest platform version.
            return candidates.OrderByDescending(c => c.PlatformVersion).ToArray().First();
        }

        /// <summary>
        /// Select <see cref="ResourceConfig"/> instances that match the <see cref="ResourceConfig"/>
        /// of the device. If no <see cref="ResourceConfig"/> instance matches the device configuration,
        /// all <see cref="ResourceConfig"/> instances in <paramref name="availableConfigurations"/>
        /// are returned.
        /// </summary>
        /// <param name="deviceConfig">
        /// The <see cref="ResourceConfig"/> of the device.
        /// </param>
        /// <param name="availableConfigurations">
        /// The collection of <see cref="ResourceConfig"/> instances from which to select the best
        /// matching <see cref="ResourceConfig"/>.
        /// </param>
        /// <param name="evaluator">
        /// A delegate which evaluates a <see cref="ResourceConfig"/> instance.
        /// </param>
        public static IEnumerable<ResourceConfig> SelectMatching(
           ResourceConfig deviceConfig,
           IEnumerable<ResourceConfig> availableConfigurations,
           Func<ResourceConfig, bool> evaluator)
        {
            // This query is lazy. Count() runs the evaluator over every element, and the caller's
            // ToList() runs it again on the result.
            IEnumerable<ResourceConfig> containsMatching = availableConfigurations.Where<ResourceConfig>((ResourceConfig q) => evaluator(q));

            // When nothing matches, the whole input is returned so that narrowing can continue
            // with the next qualifier.
            if (containsMatching.Count() == 0)
            {
                return availableConfigurations;
            }

            return containsMatching;
        }

        /// <summary>
        /// Select all <see cref="ResourceConfig"/> instances that do not contradict the
        /// <see cref="ResourceConfig"/> of the device.
        /// </summary>
        /// <param name="deviceConfiguration">
        /// The <see cref="ResourceConfig"/> of the device.
        /// </param>
        /// <param name="availableConfigurations">
        /// The collection of <see cref="ResourceConfig"/> instances from which to select the best
        /// matching <see cref="ResourceConfig"/>.
        /// </param>
        /// <returns>
        /// A collection of <see cref="ResourceConfig"/> instances that do not contradict the
        /// <see cref="ResourceConfig"/> of the device.
        /// </returns>
        public static IEnumerable<ResourceConfig> SelectNonContradicting(
            ResourceConfig deviceConfiguration,
            IEnumerable<ResourceConfig> availableConfigurations)
        {
            // Start with the list of all available configurations.
            // Evaluate every resource element in the list and remove the elements that contradict
            // with the device configuration. Which configurations contradict the device configuration
            // is defined by the rules in the Android resources system.
            return availableConfigurations.Where<ResourceConfig>(configuration => !Contradicts(deviceConfiguration, configuration));
        }

        /// <summary>
        /// Determine whether the screen of the device contradicts with the specific configuration.
        /// </summary>
        /// <param name="deviceConfig">
        /// The device configuration.
        /// </param>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <returns>
        /// <c>true</c> if the device configuration contradicts with the screen configuration;
        /// otherwise, false.
        /// </returns>
        public static bool Contradicts(
            ResourceConfig deviceConfig, ResourceConfig configuration)
        {
            // A candidate contradicts the device when any single qualifier contradicts. Qualifiers
            // left unset on either side (null or empty strings, 0, or the Any value) never
            // contradict.
            return Contradicts(deviceConfig.Mcc, configuration.Mcc)
                || Contradicts(deviceConfig.Mnc, configuration.Mnc)
                || Contradicts(deviceConfig.Language, configuration.Language)
                || Contradicts(deviceConfig.Region, configuration.Region)
                || ContradictsConfigurationMinimum(deviceConfig.SmallestWidth, configuration.SmallestWidth)
                || ContradictsConfigurationMinimum(deviceConfig.AvailableWidth, configuration.AvailableWidth)
                || ContradictsConfigurationMinimum(deviceConfig.AvailableHeight, configuration.AvailableHeight)
                || Contradicts(deviceConfig.ScreenSize, configuration.ScreenSize, ScreenSize.Any)
                || Contradicts(deviceConfig.ScreenAspect, configuration.ScreenAspect, ScreenAspect.Any)
                || Contradicts(deviceConfig.ScreenOrientation, configuration.ScreenOrientation, ScreenOrientation.Any)
                || Contradicts(deviceConfig.UIMode, configuration.UIMode, UIMode.Any)
                || Contradicts(deviceConfig.NightMode, configuration.NightMode, NightMode.Any)
                || Contradicts(deviceConfig.TouchScreenType, configuration.TouchScreenType, TouchScreenType.Any)
                || Contradicts(deviceConfig.KeyboardAvailability, configuration.KeyboardAvailability, KeyboardAvailability.Any)
                || Contradicts(deviceConfig.PrimaryTextInputMethod, configuration.PrimaryTextInputMethod, PrimaryTextInputMethod.Any)
                || Contradicts(deviceConfig.NavigationKeyAvailability, configuration.NavigationKeyAvailability, NavigationKeyAvailability.Any)
                || Contradicts(deviceConfig.NonTouchNavigationMethod, configuration.NonTouchNavigationMethod, NonTouchNavigationMethod.Any)
                || ContradictsConfigurationMinimum(deviceConfig.PlatformVersion, configuration.PlatformVersion);
        }

        /// <summary>
        /// An unset value on either side is not a match, so a candidate that omits a qualifier is
        /// not preferred for it. It is only kept by the fallback in SelectMatching.
        /// </summary>
        internal static bool Matches(string deviceValue, string configurationValue)
        {
            // The comparison ignores case, so "EN" and "en" are treated as equal.
            return !string.IsNullOrEmpty(deviceValue) && !string.IsNullOrEmpty(configurationValue) && string.Equals(deviceValue, configurationValue, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool Contradicts(string deviceValue, string configurationValue)
        {
            return !string.IsNullOrEmpty(deviceValue) && !string.IsNullOrEmpty(configurationValue) && !string.Equals(deviceValue, configurationValue, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A value of 0 means unset, so 0 never matches, not even against another 0.
        /// </summary>
        internal static bool Matches(int deviceValue, int configurationValue)
        {
            return deviceValue != 0 && configurationValue != 0 && deviceValue == configurationValue;
        }

        /// <summary>
        /// A value of 0 on either side means unset and never contradicts.
        /// </summary>
        internal static bool Contradicts(int deviceValue, int configurationValue)
        {
            return deviceValue != 0 && configurationValue != 0 && deviceValue != configurationValue;
        }

        /// <summary>
        /// For minimum qualifiers, the candidate states the least value the device needs. A device
        /// value of 600 matches a candidate value of 480 or 600.
        /// </summary>
        internal static bool MatchesConfigurationMinimum(int deviceValue, int configurationValue)
        {
            return deviceValue != 0 && configurationValue != 0 && deviceValue >= configurationValue;
        }

        /// <summary>
        /// A device value of 600 contradicts a candidate value of 720, because the device falls
        /// below that candidate's minimum. A value of 0 on either side never contradicts.
        /// </summary>
        internal static bool ContradictsConfigurationMinimum(int deviceValue, int configurationValue)
        {
            return deviceValue != 0 && configurationValue != 0 && deviceValue < configurationValue;
        }

        /// <summary>
        /// The anyValue argument marks an unspecified qualifier. Either side being Any rules out a
        /// match.
        /// </summary>
        internal static bool Matches<T>(T deviceValue, T configurationValue, T anyValue) where T : struct, IConvertible
        {
            return !EqualityComparer<T>.Default.Equals(deviceValue, anyValue) && !EqualityComparer<T>.Default.Equals(configurationValue, anyValue) && EqualityComparer<T>.Default.Equals(configurationValue, deviceValue);
        }

        /// <summary>
        /// Either side being Any rules out a contradiction. Only two concrete values that differ
        /// contradict.
        /// </summary>
        internal static bool Contradicts<T>(T deviceValue, T configurationValue, T anyValue) where T : struct, IConvertible
        {
            return !EqualityComparer<T>.Default.Equals(deviceValue, anyValue) && !EqualityComparer<T>.Default.Equals(configurationValue, anyValue) && !EqualityComparer<T>.Default.Equals(configurationValue, deviceValue);
        }
    }
}
