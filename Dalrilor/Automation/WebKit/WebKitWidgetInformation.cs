using Dalrilor.Runtime;
using System.Numerics;

namespace Dalrilor.Automation.WebKit
{
    /// <summary>
    /// Describes an element of a web page; its <see cref="HashCode"/> is the node ID of the element.
    /// </summary>
    public class WebKitWidgetInformation : IWidgetInformation
    {
        /// <inheritdoc/>
        public BigInteger HashCode { get; set; }

        /// <inheritdoc/>
        public string Id { get; set; }

        /// <inheritdoc/>
        public string Text { get; set; }

        /// <inheritdoc/>
        public string ClassName { get; set; }
    }
}
