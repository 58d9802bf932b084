namespace Dalrilor.Common.Android
{
    /// <summary>
    /// A container for metadata about an instrumentation node:
    /// http://developer.android.com/guide/topics/manifest/instrumentation-element.html
    /// </summary>
    public class InstrumentationNode
    {
        /// <summary>
        /// Gets or sets the target package of the instrumentation node.
        /// </summary>
        public string TargetPackage { get; set; }

        /// <summary>
        /// Gets or sets the name of the instrumentation node.
        /// </summary>
        public string Name { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Null members are concatenated as empty text, so this never throws.
            return "Instrumentation: target " + this.TargetPackage + ", name: " + this.Name;
        }
    }
}
