using Dalrilor.Devices.Android;
using Dalrilor.Devices.iOS;

namespace Dalrilor.Devices
{
    /// <summary>
    /// Identifies classes implemented in the <see cref="Dalrilor.Devices"/> namespace.
    /// </summary>
    internal class NamespaceDoc
    {
    }

    /// <summary>
    /// Identifies classes implemented in the <see cref="Dalrilor.Devices"/> namespace
    /// and its child namespaces.
    /// </summary>
    internal class NamespaceGroupDoc
    {
    }
}
