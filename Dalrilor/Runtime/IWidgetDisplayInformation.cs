using System.Drawing;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Contains volatile display information. The contract between a source of <see cref="IWidget"/>s and a consumer.
    /// </summary>
    public interface IWidgetDisplayInformation
    {
        /// <summary>
        /// Gets the on-screen position of the widget.
        /// </summary>
        Rectangle Rectangle { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        bool Visible { get; }
    }
}
