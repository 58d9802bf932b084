namespace Dalrilor.Devices
{
    /// <summary>
    /// <para>
    /// The <see cref="NamespaceDoc"/> namespace groups together all classes
    /// that makes it easier to control devices.
    /// </para>
    /// <para>
    /// The core of the device infrastructure is the <see cref="IDevice"/>
    /// interface, which enables access to all devices. All other classes in
    /// Dalrilor.Core are either based on top op <see cref="IDevice"/>, or facilitate its use
    /// in some way.
    /// </para>
    /// </summary>
    /// <d-onlydoc/>
    /// <memberof>Dalrilor</memberof>
    /// <stage>final</stage>
    internal partial class NamespaceDoc
    {
    }
}
