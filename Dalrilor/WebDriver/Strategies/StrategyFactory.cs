using Dalrilor.Runtime;
using Dalrilor.WebDriver.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.WebDriver.Strategies
{
    /// <summary>
    /// A factory for <see cref="IStrategy"/>.
    /// </summary>
    public class StrategyFactory
    {
        private List<IStrategy> strategies;

        /// <summary>
        /// Initializes a new instance of the <see cref="StrategyFactory"/> class.
        /// </summary>
        /// <param name="strategies">The implementations of the <see cref="IStrategy"/> service to
        /// make available.</param>
        public StrategyFactory(IEnumerable<IStrategy> strategies)
        {
            if (strategies == null)
            {
                throw new ArgumentNullException(nameof(strategies));
            }

            // The sequence is copied, so later changes to the source do not affect the factory.
            this.strategies = strategies.ToList();
        }

        /// <summary>
        /// Gets a list of supported strategies.
        /// </summary>
        public IReadOnlyList<IStrategy> Strategies => this.strategies;

        /// <summary>
        /// Gets a <see cref="IStrategy"/> instance using a strategy.
        /// </summary>
        /// <param name="strategy">The strategy for which to get the
        /// <see cref="IStrategy"/> instance.</param>
        /// <returns>The <see cref="IStrategy"/> instance.</returns>
        public IStrategy GetStrategy(LocatorStrategy strategy) => this.Strategies.SingleOrDefault(s => s.Strategy == strategy);

        /// <summary>
        /// Gets the <see cref="WidgetDefinition"/> corresponding to a given strategy and
        /// value.
        /// </summary>
        /// <param name="strategy">The strategy.</param>
        /// <param name="value">The value.</param>
        /// <param name="ignoreVisibility">A value indicating whether to ignore visibility.</param>
        /// <returns>The <see cref="WidgetDefinition"/>.</returns>
        public WidgetDefinition GetWidgetDefinition(LocatorStrategy strategy, string value, bool ignoreVisibility)
        {
            // SingleOrDefault throws if two registered strategies share a locator strategy, so
            // each must be registered only once.
            var selectorStrategy = this.GetStrategy(strategy);
            if (selectorStrategy == null)
            {
                // An unregistered strategy yields null from the lookup and is reported here as out
                // of range.
                throw new ArgumentOutOfRangeException(nameof(strategy), $"The {strategy} strategy is not supported");
            }

            var widgetDefinition = selectorStrategy.ConvertToWidgetDefinition(value);

            // The flag is set on the root of the definition, so it applies to the whole chain and
            // not only to the last step.
            if (ignoreVisibility)
            {
                widgetDefinition.Root().IgnoreVisibility = true;
            }

            return widgetDefinition;
        }
    }
}
