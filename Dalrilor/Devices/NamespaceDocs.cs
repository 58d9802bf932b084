using Dalrilor.Devices.Android;
using Dalrilor.Devices.iOS;

namespace Dalrilor.Devices
{
    /// <summary>
    /// Identifies classes implemented in the <see cref="Dalrilor.Devices"/> namespace.
    /// </summary>
    internal partial class NamespaceDoc
    {
    }

    /// <summary>
    /// Identifies classes implemented in the <see cref="Dalrilor.Devices"/> namespace
    /// and its child namespaces.
    /// </summary>
    internal partial class NamespaceGroupDoc
    {
    }
}
