using System;

namespace Dalrilor.Primitives
{
    /// <summary>
    /// Marks a member whose behaviour is not settled yet and may change.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class ExperimentalAttribute : Attribute
    {
    }
}
