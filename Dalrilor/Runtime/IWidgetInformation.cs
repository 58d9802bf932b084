using System.Numerics;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Contains immutable information about a widget.
    /// </summary>
    public interface IWidgetInformation
    {
        /// <summary>
        /// Gets a unique hash for the widget.
        /// </summary>
        BigInteger HashCode { get; }

        /// <summary>
        /// Gets the unique identifier for the widget.
        /// </summary>
        /// <value>XML tag name.</value>
        string Id { get; }

        /// <summary>
        /// Gets the text associated with the widget.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Gets the simple class name for the widget.
        /// </summary>
        string ClassName { get; }
    }
}
