namespace Dalrilor.Runtime
{
    /// <summary>
    /// Lists the possible locations where a property may be searched for.
    /// </summary>
    public enum SearchPropertyScope
    {
        /// <summary>
        /// Search only the widget itself.
        /// </summary>
        Self,
        /// <summary>
        /// Search the widget's descendants.
        /// </summary>
        Descendants,
        /// <summary>
        /// Do not pass the property on to descendants.
        /// </summary>
        StopInheritance,
    }
}
