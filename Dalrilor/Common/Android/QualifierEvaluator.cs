using System;

namespace Dalrilor.Common.Android
{
    /// <summary>
    /// One qualifier check of <see cref="ResourceConfigMatcher"/>: its name and the test that a
    /// candidate configuration matches the device on that qualifier.
    /// </summary>
    internal class QualifierEvaluator
    {
        /// <summary>
        /// Gets or sets the name of the qualifier.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the test that a candidate configuration matches the device.
        /// </summary>
        public Func<ResourceConfig, bool> Evaluator { get; set; }
    }
}
