namespace Dalrilor.Runtime
{
    /// <summary>
    /// Lists the possible search axis for a <see cref="IWidget"/>.
    /// </summary>
    public enum WidgetAxis
    {
        /// <summary>
        /// All recursive children of a widget.
        /// </summary>
        Descendant,

        /// <summary>
        /// The immediate descendants of a widget.
        /// </summary>
        Child,
    }
}
